/*
 * Message window exposed through IMessageBoxWithCheckBoxView. Every interface member forwards
 * directly to the matching Window member.
 */
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class MessageBoxWithCheckBoxView : IMessageBoxWithCheckBoxView {
    public MessageBoxWithCheckBoxView () {
      InitializeComponent();
    }

    /// <summary>
    /// The owner argument is not used. Window.ShowDialog blocks until the window closes and then
    /// returns its DialogResult.
    /// </summary>
    public bool? ShowDialog(Object owner) {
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
