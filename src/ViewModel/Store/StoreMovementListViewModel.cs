/*
 * Shows store movement documents filtered by a date range and a store. Documents is rebuilt from
 * the store manager on every read, so the setters for StartDate, EndDate and Store raise its
 * notification along with their own, and RefreshData does the same on demand. A placeholder store
 * stands for the warehouse: it heads StoreList and is returned by Store when none is chosen. It is
 * also mapped back to null before filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels.Store;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Store = Alnotor.RFID.KIZ.DB.Store;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Store
{
	public class StoreMovementListViewModel : ViewModelBase<IStoreMovementListView>, IFrameDataViewModel
	{
		private readonly IStoreManager _storeManager;
		/// <summary>
		/// Selecting this entry sets the filter to null instead of a real store.
		/// </summary>
		private readonly Alnotor.RFID.KIZ.DB.Store _nullStore = new Alnotor.RFID.KIZ.DB.Store() { Name = "Склад" }; 
		private Alnotor.RFID.KIZ.DB.Store _store;

		public StoreMovementListViewModel(IStoreMovementListView view, IStoreManager storeManager)
			: base(view)
		{
			StartDate = DateTime.Now;
			// Moves to the first of the month and keeps the time of day: on the 17th, AddDays(-16)
			// gives the 1st. EndDate is the month's last day at midnight, for example the 30th in
			// a 30-day month.
			StartDate = StartDate.AddDays(-StartDate.Day + 1);
			EndDate = new DateTime(StartDate.Year, StartDate.Month, DateTime.DaysInMonth(StartDate.Year, StartDate.Month));

			_storeManager = storeManager;
		}

		private DateTime _startDate;
		private DateTime _endDate;
		private string _searchText;

		public DateTime StartDate
		{
			get { return _startDate; }
			set
			{
				if (DateTime.Equals(_startDate, value))
					return;

				_startDate = value;
				RaisePropertyChanged(() => Documents);
				RaisePropertyChanged(() => StartDate);
			}
		}
		public DateTime EndDate
		{
			get { return _endDate; }
			set
			{
				if (DateTime.Equals(_endDate, value))
					return;

				_endDate = value;
				RaisePropertyChanged(() => Documents);
				RaisePropertyChanged(() => EndDate);
			}
		}

		public string SearchText
		{
			get { return _searchText; }
			set
			{
				if (string.Equals(_searchText, value))
					return;

				_searchText = value;
				RaisePropertyChanged(() => SearchText);
			}
		}
		public Alnotor.RFID.KIZ.DB.Store Store
		{
			get { return _store ?? _nullStore; }
			set
			{
				if (_store == value)
					return;

				// Storing null for the placeholder makes Documents pass null as the store to
				// GetDocuments.
				_store = value == _nullStore ? null : value;

				RaisePropertyChanged(() => Documents);
				RaisePropertyChanged(() => Store);
			}
		}

		#region Commands

		private ICommand _editCommand;
		private ICommand _addCommand;

		public ICommand EditCommand
		{
			get { return _editCommand; }
			set
			{
				if (_editCommand == value)
					return;

				_editCommand = value;
				RaisePropertyChanged(() => EditCommand);
			}
		}
		public ICommand AddCommand
		{
			get { return _addCommand; }
			set
			{
				if (_addCommand == value)
					return;

				_addCommand = value;
				RaisePropertyChanged(() => AddCommand);
			}
		}
		
		#endregion
		
		public IEnumerable<StoreMovementDocumentDataModel> Documents
		{
			get { return _storeManager.GetDocuments(StartDate, EndDate, _store).Select(x => new StoreMovementDocumentDataModel(x)); }
		}
		public ICollection<Alnotor.RFID.KIZ.DB.Store> StoreList
		{
			get
			{
				// Built anew on each read, with the placeholder first and the manager's stores
				// after it.
				var result = new ExtendedObservableCollection<Alnotor.RFID.KIZ.DB.Store> { _nullStore };
				result.AddRange(_storeManager.StoreList);

				return result;
			}
		}

		public void RefreshData()
		{
			RaisePropertyChanged(() => Documents);
		}

		/// <summary>
		/// There is no input to validate, so this always reports valid.
		/// </summary>
		public bool IsValid()
		{
			return true;
		}

	}
}
