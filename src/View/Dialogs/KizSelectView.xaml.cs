/*
 * Modal window for picking codes, exposed through IKizSelectView, with interface members
 * forwarding to Window.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
  public partial class KizSelectView : IKizSelectView
  {
    public KizSelectView()
    {
      InitializeComponent();
    }
    /// <summary>
    /// The owner argument is ignored. The application's main window is always passed instead, so
    /// the dialog is parented to it even when opened from another window.
    /// </summary>
    public bool? ShowDialog(object owner)
    {
      return DialogHelper.ShowDialog(this, System.Windows.Application.Current.MainWindow);
    }
    void IDialogView.Close()
    {
      Close();
    }
    bool? IDialogView.DialogResult
    {
      get { return DialogResult; }
      set { DialogResult = value; }
    }
    event EventHandler IDialogView.Closed
    {
      add
      {
        base.Closed += value;
      }
      remove
      {
        base.Closed -= value;
      }
    }
    object System.Waf.Applications.IView.DataContext
    {
      get { return this.DataContext; }
      set { this.DataContext = value; }
    }
  }
}
