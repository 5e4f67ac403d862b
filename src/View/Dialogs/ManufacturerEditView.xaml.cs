/*
 * Modal editor window with a single DevExpress text field, exposed through IManufacturerEditView,
 * with interface members forwarding to Window.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class ManufacturerEditView : IManufacturerEditView {
    public ManufacturerEditView () {
      InitializeComponent();
    }

    public bool? ShowDialog(object owner) {
      return DialogHelper.ShowDialog(this, owner);
    }

    void IDialogView.Close() {
      Close();
    }

    /// <summary>
    /// On a window opened with Window.ShowDialog, setting DialogResult closes it and makes
    /// ShowDialog return that value. WPF throws if the window was not opened modally.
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
