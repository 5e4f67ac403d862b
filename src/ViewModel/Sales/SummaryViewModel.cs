/*
 * Presents a summary of sales grouped by dress model, for a date range and a store filter. The
 * range defaults to the current month. Two in-memory Store sentinels stand for "all stores" and
 * "warehouse without a store". Each change to the range or the store raises a change notification
 * for Positions, which queries ISalesManager again on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    public class SummaryViewModel : ViewModelBase<ISummaryView>, IFrameDataViewModel
    {
        private readonly ISalesManager _salesManager;
        /// <summary>
        /// Sentinel for "no store": the setter stores it as null, and the getter shows it whenever
        /// the field is null.
        /// </summary>
        private readonly Store _nullStore = new Store {Name = "Склад"};
        /// <summary>
        /// Sentinel for "all stores": Positions calls the overload without a store argument when
        /// this is selected.
        /// </summary>
        private readonly Store _allStore = new Store {Name = "Все"};
        private Store _store;
        private IDatabaseManagerFactory _factory;
        private DateTime _startDate;
        private DateTime _endDate;

        public SummaryViewModel(ISummaryView view, ISalesManager salesManager, IDatabaseManagerFactory factory) : base(view)
        {
            _salesManager = salesManager;
            StartDate = DateTime.Now;
            // Subtracts Day minus one days to reach the first of the month while keeping the time
            // of day. For example, day 17 goes back 16 days.
            StartDate = StartDate.AddDays(-(StartDate.Day - 1));
            // The last calendar day of the start month at midnight, for example 30 for a 30-day
            // month.
            EndDate = new DateTime(StartDate.Year, StartDate.Month, DateTime.DaysInMonth(StartDate.Year, StartDate.Month));
            // The factory must be assigned before the next line, because StoreList reads it.
            _factory = factory;
            // StoreList always begins with the all-stores entry, so the summary starts unfiltered.
            Store = StoreList.FirstOrDefault();
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (DateTime.Equals(_startDate, value)) return;
                _startDate = value;
                RaisePropertyChanged("Positions");
                RaisePropertyChanged();
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (DateTime.Equals(_endDate, value)) return;
                _endDate = value;
                RaisePropertyChanged("Positions");
                RaisePropertyChanged();
            }
        }

        public Store Store
        {
            get { return _store ?? _nullStore; }
            set
            {
                if (_store == value) return;
                _store = value == _nullStore ? (Store) null : value;
                RaisePropertyChanged("Positions");
                RaisePropertyChanged();
            }
        }

        public ICollection<Store> StoreList
        {
            get
            {
                // Rebuilt on every read, so the entries come from the store manager's current
                // list.
                var list = new ExtendedObservableCollection<Store>
                {
                    _allStore, _nullStore
                };
                list.AddRange(_factory.StoreManager.StoreList);
                return list;
            }
        }

        public IEnumerable<SummaryItemDataModel> Positions
        {
            get
            {
                if (_store == _allStore)
                    return _salesManager
                        .GetGroupedByDressModelPositions(StartDate, EndDate)
                        .Select(x => new SummaryItemDataModel(x));
                // For the warehouse sentinel, _store is null here and is passed on as null.
                return _salesManager
                    .GetGroupedByDressModelPositions(StartDate, EndDate, _store)
                    .Select(x => new SummaryItemDataModel(x));
            }
        }

        public void RefreshData()
        {
            RaisePropertyChanged(() => Positions);
        }

        public bool IsValid()
        {
            // The summary has no input to check, so this step always passes.
            return true;
        }
    }
}
