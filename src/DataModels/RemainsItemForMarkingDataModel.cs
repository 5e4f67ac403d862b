/*
 * Wraps one Remain as a selectable row on the marking screen. It shows the model's name, image,
 * size, colour, painted state and unmarked count, and lets an administrator edit or fetch its
 * barcode. The database and the warehouse view model are resolved from ViewModelLocator, so the
 * locator must have them registered before any instance is created or a command runs. Barcode
 * editing follows the same two steps as the stock grid: EditGTINCommand switches on IsGTINEditing,
 * and assigning GTIN switches it off and saves valid values.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
  public class RemainsItemForMarkingDataModel : DataModelBase<Remain>, IHidable
  {
    private ICommand _editGTINCommand;
    private ICommand _getGTINCommand;
    private IDatabase _database;
    private bool _IsSelected;
    private bool _isGTINEditing;

    /// <summary>
    /// Only the select command is passed to the base class; the other base arguments are null.
    /// </summary>
    public RemainsItemForMarkingDataModel(Remain item, ICommand selectCommand) : base(item, null, null, selectCommand, null)
    {
      GetGTINCommand = new RelayCommand(GetGtin);
      EditGTINCommand = new RelayCommand(EditGTIN);
      // The database is resolved once at construction and reused for every barcode save.
      _database = ViewModelLocator.Instance.GetInstance<IDatabase>();
    }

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

    public bool IsSelected
    {
      get => _IsSelected;
      set
      {
        if (_IsSelected == value)
          return;
        SetProperty(ref _IsSelected, value, () => IsSelected);
        RaisePropertyChanged("IsSelected");
      }
    }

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

    /// <summary>
    /// This is the inverse of admin mode, for views that bind to the non-editable state.
    /// </summary>
    public bool NormalMode => !IsGTINEditable;

    public string ImagePath => ImageHelper.GetImagePath(Item.DressModel.ImageName);

    public string ModelName => Item.DressModel.ModelName;

    public string AdditionalCode => Item.DressModel.AdditionalCode;

    public string ModelFullName => Item.DressModel.FullName;

    public string SpecDescription
    {
      get
      {
        var dressModel = Item.DressModel;
        var size = dressModel.Size;
        var color = dressModel.Color;
        // This produces text such as "Red; 42; " followed by the painted or not-painted label; the
        // fourth argument has no placeholder in the format string and does not appear.
        return string.Format("{0}; {1}; {2}", color.Name, size.Name, dressModel.Painted ? "Крашеный" : "Не крашеный", UnmarkedCount);
      }
    }

    public int UnmarkedCount => Item.UnmarkedCount;

    /// <summary>
    /// True only when the stored unmarked count is exactly zero.
    /// </summary>
    public bool UnmarkedEmpty => Item.UnmarkedCount == 0;

    public string ColorName => Item.DressModel.Color.Name;

    public string SizeName => Item.DressModel.Size.Name;

    public string GTIN
    {
      get => Item.DressModel.GTIN;
      set
      {
        if (string.Equals(GTIN, value, StringComparison.Ordinal))
          return;
        // As in the stock grid, editing mode is cleared first, non-admins get
        // NotSupportedException, and only null or values that pass GTINHelper are saved.
        IsGTINEditing = false;
        if (!ConfigBase<KIZSettings>.Instance.AdminMode)
          throw new NotSupportedException();
        if (value == null || GTINHelper.IsValidGtin(value))
        {
          Item.DressModel.GTIN = value;
          _database.SaveChanges();
        }

        // This is raised even when the value was rejected, so the view reverts to the stored
        // barcode.
        RaisePropertyChanged("GTIN");
      }
    }

    public bool IsHide {
      get => Item.IsHide;
      set {
        // Assigning the current value is a no-op; any real change throws NotSupportedException.
        if (IsHide == value)
          return;
        throw new NotSupportedException();
      }
    }

    private void GetGtin()
    {
      // Fetching is delegated to the warehouse view model for this row's model; a null Item sends
      // null.
      ViewModelLocator.Instance.GetInstance<WarehouseViewModel>()
        .GetGtinForModel(Item?.DressModel);
    }

    private void EditGTIN()
    {
      IsGTINEditing = true;
    }
  }
}
