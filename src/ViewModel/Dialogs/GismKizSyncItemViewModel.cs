/*
 * Shows the items of one synchronization session in a dialog. ShowAsMain stores the session, wraps
 * each of its sync items in a GismKizSyncItemDataModel for ItemList, and opens the dialog with the
 * session's document title. SearchText is a bindable string that raises a change notification only
 * when its ordinal value changes.
 */
using Alnotor.RFID.KIZ.DB;

using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

using GalaSoft.MvvmLight.Command;


using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Alnotor.RFID.KIZ.WPF.DataModels;


namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
  /// <summary>
  /// Модель представления для диалога, который используется для отображения позиций сессии синхронизации
  /// </summary>
  public class GismKizSyncItemViewModel : DialogViewModel<IGismKizSyncItemView>
  {
   
    /// <summary>
    /// Список, который используется для отображения
    /// </summary>
    public IEnumerable<GismKizSyncItemDataModel> ItemList
    {
      get { return itemList; }
      private set
      {
        if (ReferenceEquals(itemList, value)) return;
        itemList = value;
        RaisePropertyChanged("ItemList");
      }
    }
    private IEnumerable<GismKizSyncItemDataModel> itemList;
    GismStokedMarkedKizSyncSession _session;

    public GismKizSyncItemViewModel(IGismKizSyncItemView view) : base(view)
    {

    }

    public void ShowAsMain(GismStokedMarkedKizSyncSession session)
    {
      _session = session;
      // Select is deferred, so ItemList holds a query over the session's collection, and each
      // enumeration builds fresh wrapper objects. A null session fails here with a
      // NullReferenceException.
      ItemList = _session.SyncItemCollection.Select(x => new GismKizSyncItemDataModel(x));
      ShowAsTrainDialog(null, null, session.DocumentTitle);
    }


    public String SearchText
    {
      get { return searchText; }
      set
      {
        if (String.Equals(searchText, value, StringComparison.Ordinal)) return;
        searchText = value;
        RaisePropertyChanged("SearchText");
      }
    }
    private String searchText;
  }
}
