/*
 * Lists stores for a view and wires its add, edit and delete actions through relay commands
 * created once in the constructor. Stores and IsAdmin are read from the database manager and the
 * global settings on every access. OnLoad and Edit refresh them by raising change notifications
 * rather than holding copies. Edit and Add open the store dialog resolved from the view-model
 * locator, and Delete first asks for confirmation.
 */
using System.Collections.Generic;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Store;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Store
{
	public class StoreListViewModel : ViewModel<IStoreList>
	{
		private readonly IDatabaseManagerFactory _database;

		private ICommand _deleteCommand;
		private ICommand _editCommand;
		private ICommand _addCommand;
		private ICommand _loadCommand;
		private ICommand _closeCommand;

		/// <summary>
		/// The factory is kept, and its StoreManager is asked for the list on each read of Stores.
		/// </summary>
		public StoreListViewModel(IStoreList view, IDatabaseManagerFactory database)
			: base(view)
		{
			_database = database;

			InitCommands();
		}

		private void InitCommands()
		{
			AddCommand = new RelayCommand(Add);
			// Delete and Edit receive the target store as the command parameter.
			DeleteCommand = new RelayCommand<DB.Store>(Delete);
			EditCommand = new RelayCommand<DB.Store>(Edit);
			LoadCommand = new RelayCommand(OnLoad);
			CloseCommand = new RelayCommand(OnClose);
		}

		#region Commands

		public ICommand DeleteCommand
		{
			get { return this._deleteCommand; }
			set
			{
				if (_deleteCommand == value)
				{
					return;
				}

				this._deleteCommand = value;
				this.RaisePropertyChanged("DeleteCommand");
			}
		}
		public ICommand EditCommand
		{
			get { return this._editCommand; }
			set
			{
				if (_editCommand == value)
				{
					return;
				}

				this._editCommand = value;
				this.RaisePropertyChanged("EditCommand");
			}
		}
		public ICommand AddCommand
		{
			get { return this._addCommand; }
			set
			{
				if (_addCommand == value)
				{
					return;
				}

				this._addCommand = value;
				this.RaisePropertyChanged("AddCommand");
			}
		}

		public ICommand LoadCommand
		{
			get { return _loadCommand; }
			private set
			{
				if (_loadCommand == value)
				{
					return;
				}

				_loadCommand = value;
				RaisePropertyChanged("LoadCommand");
			}
		}

		public ICommand CloseCommand
		{
			get { return _closeCommand; }
			private set
			{
				if (_closeCommand == value)
				{
					return;
				}

				_closeCommand = value;
				RaisePropertyChanged("CloseCommand");
			}
		}

		#endregion

		/// <summary>
		/// Not cached, so the view only sees a changed admin mode after OnLoad raises this
		/// notification.
		/// </summary>
		public bool IsAdmin
		{
			get { return KIZSettings.Instance.AdminMode; }
		}
		public ICollection<DB.Store> Stores
		{
			get { return _database.StoreManager.StoreList; }
		}

		private void OnClose()
		{

		}

		private void OnLoad()
		{
			RaisePropertyChanged(() => Stores);
			RaisePropertyChanged(() => IsAdmin);
		}

		private void Delete(DB.Store obj)
		{
			// Nothing is deleted unless the user answers yes.
			var res = ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion("Все остатки переместятся на склад. Продолжить удаление магазина?");
			if (res)
			{
				_database.StoreManager.DeleteStore(obj);
			}
		}
		private void Edit(DB.Store obj)
		{
			// The dialog gets this view as owner and the existing store, so it edits that record
			// in place. The list is then re-read through the Stores notification.
			var dialog = ViewModelLocator.Instance.GetInstance<AddStoreViewModel>();
			dialog.ShowDialog(ViewCore, obj);

			RaisePropertyChanged(() => Stores);
		}
		private void Add()
		{
			var dialog = ViewModelLocator.Instance.GetInstance<AddStoreViewModel>();
			dialog.ShowDialog(ViewCore);

		}
	}
}
