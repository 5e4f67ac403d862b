/*
 * Wraps one stock record (a Remain and its DressModel) for a grid row, exposing its store, size,
 * colour and counts, and writing edits to prices, the additional code and the barcode straight
 * back to the database. Each edit calls SaveChanges at once, so there is no separate save step.
 * Changes to the unmarked count go through the remains manager and then trigger the injected
 * warehouse refresh callback. Barcode editing is a two-step flow: EditGTINCommand sets
 * IsGTINEditing, and assigning GTIN clears it. Barcode fetching is handed to the injected
 * getGtinAction.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
  /// <summary>
  /// The caller supplies the database and both callbacks, and they are used without null checks, so
  /// all four constructor arguments must be non-null.
  /// </summary>
  public class RemainsDataModel : ObservableObject
  {
    private readonly IDatabase _database;
    private readonly Action<DressModel> _getGtinAction;
    private readonly Remain _remain;
    private readonly Action _updateWarehouseList;
    private ICommand _editGTINCommand;
    private ICommand _getGTINCommand;
    private bool _isGTINEditing;

    public ICommand GetGTINCommand
    {
      get => _getGTINCommand;
      private set
      {
        if (_getGTINCommand == value)
          return;
        _getGTINCommand = value;
        RaisePropertyChanged("GetGTINCommand");
      }
    }

    public ICommand EditGTINCommand
    {
      get => _editGTINCommand;
      private set
      {
        if (_editGTINCommand == value)
          return;
        _editGTINCommand = value;
        RaisePropertyChanged("EditGTINCommand");
      }
    }

    public RemainsDataModel(Remain remain, IDatabase database, Action<DressModel> getGtinAction,
      Action updateWarehouseList)
    {
      _remain = remain;
      _database = database;
      _getGtinAction = getGtinAction;
      _updateWarehouseList = updateWarehouseList;

      EditGTINCommand = new RelayCommand(EditGTIN);
      GetGTINCommand = new RelayCommand(GetGTIN);
    }

    /// <summary>
    /// The length limit is declared here for validation; the setter below writes whatever value it
    /// receives.
    /// </summary>
    [StringLength(50, ErrorMessage = "Требуется строка < 50")]
    public string AdditionalCode
    {
      get => _remain.DressModel.AdditionalCode;
      set
      {
        // Unchanged values return early, so rebinding the same text causes no database write.
        if (string.Equals(AdditionalCode, value, StringComparison.Ordinal))
          return;
        _remain.DressModel.AdditionalCode = value;
        _database.SaveChanges();
        RaisePropertyChanged("AdditionalCode");
      }
    }

    public decimal DiscountPrice
    {
      get => _remain.DressModel.DiscountPrice;
      set
      {
        if (decimal.Equals(DiscountPrice, value))
          return;
        _remain.DressModel.DiscountPrice = value;
        _database.SaveChanges();
        RaisePropertyChanged("DiscountPrice");
      }
    }

    public decimal Price
    {
      get => _remain.DressModel.Price;
      set
      {
        if (decimal.Equals(Price, value))
          return;
        _remain.DressModel.Price = value;
        _database.SaveChanges();
        RaisePropertyChanged("Price");
      }
    }

    public string GTIN
    {
      get => _remain.DressModel.GTIN;
      set
      {
        if (string.Equals(GTIN, value, StringComparison.Ordinal))
          return;
        // Editing mode is cleared before the admin check, so a non-admin edit still leaves edit
        // mode before the NotSupportedException is thrown.
        IsGTINEditing = false;
        if (!ConfigBase<KIZSettings>.Instance.AdminMode)
          throw new NotSupportedException();
        // Null is accepted to clear the barcode; a non-null value is stored only if GTINHelper
        // accepts it.
        if (value == null || GTINHelper.IsValidGtin(value))
        {
          _remain.DressModel.GTIN = value;
          _database.SaveChanges();
        }

        // This is raised even when an invalid value was rejected, so the bound view rereads the
        // stored barcode and drops the rejected text.
        RaisePropertyChanged("GTIN");
      }
    }

    public int UnmarkedCount
    {
      get => _remain.UnmarkedCount;
      set
      {
        if (UnmarkedCount == value)
          return;
        // Negative counts are ignored, but the change notification below still fires, so the view
        // shows the stored count again.
        if (value >= 0)
        {
          // The manager receives the difference, not the new total: stored 3 and entered 5 gives
          // num 2, and entered 1 gives -2.
          var num = value - _remain.UnmarkedCount;
          if (num != 0)
          {
            _database.DatabaseManagerFactory.RemainsManager.AddToRemains(_remain.DressModel, num, _remain.Store, null, true, "");
            // The warehouse list is refreshed only after a real adjustment.
            _updateWarehouseList();
          }
        }

        RaisePropertyChanged("UnmarkedCount");
      }
    }

    public int MarkedCount => _remain.MarkedCount;

    public string Color => _remain.DressModel.Color.Name;

    public string FullName => _remain.DressModel.CorrectFullName;

    public string Size => _remain.DressModel.Size.Name;

    public int Id => _remain.ID;

    public bool Painted => _remain.DressModel.Painted;

    public string Store
    {
      get
      {
        // A missing store or a store with an empty name shows the fixed fallback label.
        if (!string.IsNullOrEmpty(_remain.Store?.Name))
          return _remain.Store.Name;
        return "Склад";
      }
    }

    public DressModel DressModel => _remain.DressModel;

    public Remain Remain => _remain;

    public bool IsGTINEditing
    {
      get => _isGTINEditing;
      set
      {
        if (_isGTINEditing == value)
          return;
        _isGTINEditing = value;
        RaisePropertyChanged("IsGTINEditing");
      }
    }

    public bool IsGTINEditable => ConfigBase<KIZSettings>.Instance.AdminMode;

    private void GetGTIN()
    {
      _getGtinAction(_remain.DressModel);
      // After the callback runs, the view is told to reread GTIN so it picks up whatever value the
      // callback stored.
      RaisePropertyChanged(() => GTIN);
    }

    private void EditGTIN()
    {
      IsGTINEditing = true;
    }
  }
}
