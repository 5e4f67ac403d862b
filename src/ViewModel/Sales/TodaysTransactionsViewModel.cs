/*
 * Backs the today's transactions screen, which lists sale positions for one day and one store
 * selection. Store selection works as in the sales register, with sentinel entries for all stores
 * and for no store. Positions queries the sales manager again on each read, so changing StartDate
 * or Store, or calling RefreshData, raises its notification to reload the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using System.Linq.Expressions;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB.Sales;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    public class TodaysTransactionsViewModel : ViewModelBase<ITodaysTransactionView>, IFrameDataViewModel
    {
        private readonly ISalesManager _salesManager;
        private readonly Store _nullStore = new Store { Name = "Склад" };
        private Store _store;
        private readonly Store _allStore = new Store { Name = "Все" };
        private readonly IDatabaseManagerFactory _factory;

        public TodaysTransactionsViewModel(ITodaysTransactionView view, ISalesManager salesManager, IDatabaseManagerFactory factory)
            : base(view)
        {
            _salesManager = salesManager;
            _factory = factory;
            // _factory is set before this line because StoreList uses it; the first entry,
            // _allStore, becomes the initial selection.
            Store = StoreList.FirstOrDefault();
        }
        
        /// <summary>
        /// Holds the default DateTime until the view sets it, and Positions uses only its date
        /// part.
        /// </summary>
        private DateTime startDate;

        public ICollection<Store> StoreList
        {
            get
            {
                var collection = new ExtendedObservableCollection<Store> {_allStore, _nullStore};
                collection.AddRange(_factory.StoreManager.StoreList);
                return collection;
            }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                if (DateTime.Equals(startDate, value)) 
                    return;

                startDate = value;
                // A new date makes the bound position list reload for that day.
                RaisePropertyChanged(() => Positions);
                RaisePropertyChanged(() => StartDate);
            }
        }

        private ICommand select;

        public ICommand SelectCommand
        {
            get { return select; }
            set
            {
                if (select == value) 
                    return;

                select = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }

        public Store Store
        {
            get { return _store ?? _nullStore; }
            set
            {
                if (_store == value) 
                    return;

                // Null stands for the no-store entry, and the getter maps it back to _nullStore
                // for display.
                _store = value == _nullStore ? null : value;
                RaisePropertyChanged(() => Positions);
                RaisePropertyChanged(() => Store);
            }
        }

        public IEnumerable<SalePosition> Positions
        {
            get
            {
                // The time of day is dropped with Date; any choice but all stores uses the store
                // overload, which gets null for the no-store entry.
                if (_store != _allStore)
                    return _salesManager.GetTodayPositions(StartDate.Date, _store);
                return _salesManager.GetTodayPositions(StartDate.Date);
            }
        }

        public void RefreshData()
        {
            RaisePropertyChanged(() => Positions);
        }

        public bool IsValid()
        {
            return true;
        }
    }
}
