/*
 * Modal window with a DevExpress grid, exposed through IGismKizSyncItemView. Each interface member
 * forwards to the matching Window member, so a view model can show the window, close it and read
 * its result without using WPF types.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs {
  public partial class GismKizSyncItemView : IGismKizSyncItemView {
    

    public GismKizSyncItemView() {
      InitializeComponent();
   
    }

    /// <summary>
    /// The value returned by DialogHelper goes back to the caller unchanged.
    /// </summary>
    public bool? ShowDialog(object owner) {
      return DialogHelper.ShowDialog(this, owner);
    }

    void Abstract.IDialogView.Close() {
      base.Close();
    }

    Nullable<bool> Abstract.IDialogView.DialogResult {
      get { return base.DialogResult; }
      set { base.DialogResult = value; }
    }

    event EventHandler Abstract.IDialogView.Closed {
      add { base.Closed += value; }
      remove { base.Closed -= value; }
    }

    object System.Waf.Applications.IView.DataContext {
      get { return this.DataContext; }
      set { this.DataContext = value; }
    }
  }
}
