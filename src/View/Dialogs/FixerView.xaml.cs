/*
 * Modal window exposed through IFixerView, with interface members forwarding to Window.
 */
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
  /// <summary>
  /// Логика взаимодействия для FixerView.xaml
  /// </summary>
  public partial class FixerView : IFixerView
  {
    public FixerView()
    {

      InitializeComponent();
    }

    public bool? ShowDialog (object owner)
    {

      return DialogHelper.ShowDialog(this, owner);
    }

    void IDialogView.Close ()
    {
      Close();
    }

    bool? IDialogView.DialogResult
    {
      get
      {
        return DialogResult;
      }
      set
      {
        DialogResult = value;
      }
    }

    /// <summary>
    /// Inside this accessor, "Closed" binds to the Window event rather than recursing into this
    /// interface event. Subscribers are therefore raised by Window when it closes.
    /// </summary>
    event EventHandler IDialogView.Closed
    {
      add
      {
        Closed += value;
      }
      remove
      {
        Closed -= value;
      }
    }

    object System.Waf.Applications.IView.DataContext
    {
      get
      {
        return this.DataContext;
      }
      set
      {
        this.DataContext = value;
      }
    }
  }
}
