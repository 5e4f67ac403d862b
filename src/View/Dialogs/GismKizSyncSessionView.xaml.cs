/*
 * Modal grid window behind IGismKizSyncSessionView, with every interface member forwarding to the
 * matching Window member.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class GismKizSyncSessionView : IGismKizSyncSessionView {
    public GismKizSyncSessionView() {
      InitializeComponent();
    }

    public bool? ShowDialog(object owner) {
      return DialogHelper.ShowDialog(this, owner);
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

    /// <summary>
    /// Setting DataContext through the WAF IView interface replaces the window's binding source, so
    /// every grid binding re-evaluates against the new view model.
    /// </summary>
    object System.Waf.Applications.IView.DataContext {
      get { return this.DataContext; }
      set { this.DataContext = value; }
    }
  }
}
