/*
 * Edits a store record in a dialog: ShowDialog loads either a fresh store or the given one into
 * Name and Address, shows the view, and returns the store only if Add ran to completion, otherwise
 * null. Add copies the fields back onto the record, inserts it when the store set lacks it, and
 * saves. GetError supplies per-property validation messages, checking only Name.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Store;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Store
{
	/// <summary>
	/// Дата контекст для диалога добавления магазина
	/// </summary>
	public class AddStoreViewModel : DialogViewModel<IStoreAddView>
	{
		private Alnotor.RFID.KIZ.DB.Store _store;
		private readonly IDatabase _database;

		private ICommand _addCommand;

		private string _name;
		private string _address;
		private bool _isValid;
		/// <summary>
		/// Set only by Add; ShowDialog clears it before showing the view and reads it after the
		/// view's ShowDialog returns to choose between the store and null.
		/// </summary>
		private bool isSaved;

		public ICommand AddCommand
		{
			get { return _addCommand; }
			private set
			{
				if (_addCommand == value)
					return;

				_addCommand = value;
				RaisePropertyChanged("AddCommand");
			}
		}


		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = false, ErrorMessage = "Требуется указать наименование")]
		public string Name
		{
			get { return _name; }
			set
			{
				if(string.Equals(_name, value))
					return;

				_name = value;
				RaisePropertyChanged("Name");
			}
		}
		public string Address
		{
			get { return _address; }
			set
			{
				if (string.Equals(_address, value))
					return;

				_address = value;
				RaisePropertyChanged("Address");
			}
		}
		public bool IsValid
		{
			get { return _isValid; }
			set
			{
				if(_isValid == value)
					return;

				_isValid = value;
				RaisePropertyChanged("IsValid");
			}
		}

		public AddStoreViewModel(IStoreAddView view, IDatabase database)
			: base(view)
		{
			_database = database;
			AddCommand = new RelayCommand(Add);
		}

		public Alnotor.RFID.KIZ.DB.Store ShowDialog(object owner, Alnotor.RFID.KIZ.DB.Store store = null)
		{
			isSaved = false;
			if (store == null)
			{
				_store = new Alnotor.RFID.KIZ.DB.Store();
				// Clearing both fields drops values left over from an earlier call on this same
				// instance.
				Name = null;
				Address = null;
			}
			else
			{
				_store = store;
				Name = _store.Name;
				Address = _store.Address;
			}

			
			ViewCore.ShowDialog(owner);

			if (isSaved)
				return _store;

			return null;
		}


		private void Add()
		{
			if (string.IsNullOrEmpty(Name))
				return;
			
			_store.Name = Name;
			_store.Address = Address;

			// A store opened for editing is already in the set, so only a new one is added before
			// saving.
			if (!_database.Stores.Contains(_store))
				_database.Stores.Add(_store);

			_database.SaveChanges();

			isSaved = true;

			ViewCore.Close();
		}

		protected override string GetError(string memberName)
		{
			string result = "";
		
			// Only Name is checked. The duplicate test ignores case and skips the record with this
			// store's own ID, so saving a store under its current name passes. An empty result
			// means no error.
			if (memberName == "Name")
			{
				if (string.IsNullOrEmpty(Name))
					result = "Требуется указать наименование";
				else if (_database.Stores.Any(x => x.Name.EqualsIgnoreCase(Name) && x.ID != _store.ID))
					result = "Такой магазин уже был добавлен";
			}

			return result;
		}
	}
}
