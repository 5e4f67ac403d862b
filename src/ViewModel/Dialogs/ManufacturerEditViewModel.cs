/*
 * Edits a Manufacturer in a dialog window through copies of its name and registered address.
 * ShowDialog loads the given manufacturer, or a new one when none is passed, into Name and
 * AddressRegistreted. It then shows the window with apply and cancel callbacks and returns the
 * result those callbacks set. Edits reach the Manufacturer only in ApplyAction, so cancelling
 * leaves it unchanged.
 */
using System;

using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

using System.ComponentModel.DataAnnotations;
using Alnotor.RFID.KIZ.WPF.Services;


namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
  /// <summary>
  /// Модель предсатавления для диалога добавления или редактирования производителя
  /// </summary>
  public class ManufacturerEditViewModel : DialogViewModel<IManufacturerEditView>
  {
    IManufacturerEditView _view;
    IDatabase _database;
    public ManufacturerEditViewModel(IManufacturerEditView view, IDatabase database) : base(view)
    {
      _view = view;
      _database = database;
    }

    #region Свойства

    [Required(AllowEmptyStrings = false, ErrorMessage = "Требуется указать наименование")]
    public string Name
    {
      get { return name; }
      set
      {
        if (String.Equals(name, value, StringComparison.Ordinal)) return;
        name = value;
        // IsValid is derived from Name, so bindings on IsValid are told to re-read it whenever
        // Name changes.
        RaisePropertyChanged(() => IsValid);
        RaisePropertyChanged(() => Name);
      }
    }
    private string name;

    public string AddressRegistreted
    {
      get { return addressRegistreted; }
      set
      {
        if (String.Equals(addressRegistreted, value, StringComparison.Ordinal)) return;
        addressRegistreted = value;
        RaisePropertyChanged(() => AddressRegistreted);
      }
    }
    private string addressRegistreted;

    /// <summary>
    /// Какой производитель был установлен
    /// </summary>
    public Manufacturer Manufacturer
    {
      // After an apply, this returns the edited object. It is the newly created one when
      // ShowDialog was called without a manufacturer.
      get { return _manufacturer; }
    }
    #endregion

    #region Методы

    public Boolean IsValid
    {
      get
      {
        return !String.IsNullOrEmpty(Name);
      }
    }


    Manufacturer _manufacturer;
    Boolean? _result;
    public Boolean? ShowDialog(Object owner, Manufacturer manufacturer = null)
    {
      // Reset so that a result from an earlier showing is not returned. It stays null if neither
      // callback runs before ShowAsDialogWindow returns.
      _result = null;
      _manufacturer = manufacturer ?? new Manufacturer();
      Name = _manufacturer.Name;
      AddressRegistreted = _manufacturer.AddressRegistered;

      this.ShowAsDialogWindow(owner, ApplyAction, CancelAction);
      return _result;
    }
    private void ApplyAction()
    {
      _manufacturer.Name = Name;
      _manufacturer.AddressRegistered = AddressRegistreted;
      _result = true;
    }
    private void CancelAction()
    {
      _result = false;
    }
    #endregion
  }
}
