/*
 * Modal window with a DevExpress table grid, exposed through IPublicAllModels, with interface
 * members forwarding to Window.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class PublicAllModelsView : IPublicAllModels {
    public PublicAllModelsView() {
      InitializeComponent();
    }

    public bool? ShowDialog(object owner) {
      return DialogHelper.ShowDialog(this, owner);
    }

    void IDialogView.Close() {
      Close();
    }

    /// <summary>
    /// This property reads and writes the Window's own DialogResult, so a value set by the view
    /// model becomes the result that the modal call returns.
    /// </summary>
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
