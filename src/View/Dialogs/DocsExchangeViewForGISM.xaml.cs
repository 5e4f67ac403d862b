/*
 * Modal window listing exchange documents in a DevExpress grid. Beyond the dialog members, it can
 * print that grid through PrintHelper.
 */
using System.Windows;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using System;

namespace Alnotor.RFID.KIZ.WPF.View.Dialogs
{
  /// <summary>
  /// Extends IPrintableView with an owner-taking ShowDialog, so callers can both show and print the
  /// window through one interface.
  /// </summary>
  public interface IDocsExchangeViewForGISM : IPrintableView, IDialogView
  {
    bool? ShowDialog(Object owner);
  }
  /// <summary>
  /// Логика взаимодействия для DocsExchangeViewForGISM.xaml
  /// </summary>
  public partial class DocsExchangeViewForGISM : IDocsExchangeViewForGISM
  {
    public DocsExchangeViewForGISM ()
    {
      InitializeComponent();
    }
    public bool? ShowDialog (Object owner)
    {
      return DialogHelper.ShowDialog(this, owner);
    }

    /// <summary>
    /// The grid's current view is passed along with a fixed caption. Printing therefore follows
    /// whatever columns and rows that view shows at the time of the call.
    /// </summary>
    public void Print ()
    {
      PrintHelper.PrintGrid((grid.View), "Документы обмена");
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
