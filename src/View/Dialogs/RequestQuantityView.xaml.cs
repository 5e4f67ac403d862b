/*
 * Window exposed through IRequestQuantityView. Its interface members forward to Window so a view
 * model can show it modally and read its result.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class RequestQuantityView : IRequestQuantityView {
    public RequestQuantityView () {
      InitializeComponent();
    }

    /// <summary>
    /// The owner is ignored. The call blocks in Window.ShowDialog and returns whatever DialogResult
    /// the window holds when it closes.
    /// </summary>
    public bool? ShowDialog(object owner) {
      return ShowDialog();
    }

    void IDialogView.Close() {
      Close();
    }

    bool? IDialogView.DialogResult {
      get { return DialogResult; }
      set { DialogResult = value; }
    }

    event EventHandler IDialogView.Closed {
      add { base.Closed += value; }
      remove { base.Closed -= value; }
    }

    object System.Waf.Applications.IView.DataContext {
      get { return this.DataContext; }
      set { this.DataContext = value; }
    }
  }
}
