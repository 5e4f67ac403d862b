/*
 * Modal window exposed through IGetObject, with interface members forwarding to Window.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;


namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
  public partial class GetObject : IGetObject
  {
    public GetObject()
    {
      InitializeComponent();
    }
    /// <summary>
    /// The owner is handed to DialogHelper, and its result is returned to the caller unchanged.
    /// </summary>
    public bool? ShowDialog(object owner)
    {
      return DialogHelper.ShowDialog(this, owner);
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
