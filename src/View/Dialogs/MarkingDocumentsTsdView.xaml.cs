/*
 * Modal window exposed through IMarkingDocumentsTsd, whose interface members forward to Window.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class MarkingDocumentsTsdView : IMarkingDocumentsTsd {
    public MarkingDocumentsTsdView() {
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

    /// <summary>
    /// Handlers attach to Window.Closed, which fires after the window has closed. This lets
    /// listeners react once the dialog is gone, whatever way it was closed.
    /// </summary>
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
