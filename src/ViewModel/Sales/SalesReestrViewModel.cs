/*
 * Backs the sales register screen, which lists sale documents filtered by a store chosen from a
 * list that starts with two sentinel entries, one for all stores and one for no store. The
 * selected store drives DocumentItems, which queries the sales manager again on every read, so
 * raising its change notification is how the grid is refreshed. Creating a new document is
 * forwarded through NewDocCommand with the selected store as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnotor.RFID.KIZ.DB.Documents;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using System.Windows.Input;
using System.Linq.Expressions;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;


namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    public class SalesReestrViewModel : ViewModelBase<ISalesReestrView>, IFrameDataViewModel
    {
        private readonly ISalesManager _salesManager;
        private readonly Store _nullStore = new Store { Name = "Склад" };
        /// <summary>
        /// Holds null for the no-store choice; the Store getter shows _nullStore instead, and the
        /// setter maps _nullStore back to null.
        /// </summary>
        private Store _store;
        private readonly Store _allStore = new Store { Name = "Все" };
        private IDatabaseManagerFactory _factory;

        public SalesReestrViewModel(ISalesReestrView view, ISalesManager salesManager, IDatabaseManagerFactory factory) : base(view)
        {
            _salesManager = salesManager;
            _factory = factory;
            // StoreList reads _factory, so _factory must be assigned first; its first entry is
            // _allStore, so the register opens showing all stores.
            Store = StoreList.FirstOrDefault();
            NewCommand = new RelayCommand(NewDoc);
        }

        private void NewDoc()
        {
            // With all stores selected no store is passed, and the no-store choice also passes
            // null because _store is null then; if NewDocCommand is unset, nothing happens.
            NewDocCommand?.Execute(_store == _allStore ? null : _store);
        }

        #region Bindings

        #region Commands

        private ICommand select;

        public ICommand SelectCommand
        {
            get { return select; }
            set
            {
                if (select == value) return;
                select = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }

        private ICommand delete;

        public ICommand DeleteCommand
        {
            get { return delete; }
            set
            {
                if (delete == value) return;
                delete = value;
                RaisePropertyChanged(() => DeleteCommand);
            }
        }

        private ICommand _new;

        public ICommand NewCommand
        {
            get { return _new; }
            set
            {
                if (_new == value) return;
                _new = value;
                RaisePropertyChanged(() => NewCommand);
            }
        }

        RelayCommand<Store> _newDocCommand;
        public RelayCommand<Store> NewDocCommand
        {
            get { return _newDocCommand; }
            set
            {
                if (_newDocCommand == value) return;
                _newDocCommand = value;
                RaisePropertyChanged(() => NewDocCommand);
            }
        }

        #endregion

        public Store Store
        {
            get { return _store ?? _nullStore; }
            set
            {
                if (_store == value) return;
                _store = value == _nullStore ? null : value;
                // Changing the store raises DocumentItems again so the bound grid reads the newly
                // filtered list.
                RaisePropertyChanged(() => DocumentItems);
                RaisePropertyChanged(() => Store);
            }
        }

        public ICollection<Store> StoreList
        {
            get
            {
                // A new collection is built on each read, with both sentinels first and then the
                // stores from the store manager.
                var collection = new ExtendedObservableCollection<Store> { _allStore, _nullStore };
                collection.AddRange(_factory.StoreManager.StoreList);
                return collection;
            }
        }

        private string searchValue;

        public string SearchText
        {
            get { return searchValue; }
            set
            {
                if (string.Equals(searchValue, value, StringComparison.Ordinal))
                    return;

                searchValue = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        public IEnumerable<SalesDocumentDataModel> DocumentItems
        {
            get
            {
                // Any choice other than all stores uses the filtered overload, which gets null for
                // the no-store entry; each document is wrapped in a new data model.
                if (_store != _allStore)
                    return _salesManager.GetSaleDocuments(_store).Select(x => new SalesDocumentDataModel() { Item = x });
                return _salesManager.GetSaleDocuments().Select(x => new SalesDocumentDataModel() { Item = x }); ;
            }
        }

        #endregion

        #region Frame bindings and Methods

        public void RefreshData()
        {
            // Clears the search text and makes the bound document list query the sales manager
            // again.
            SearchText = "";
            RaisePropertyChanged(() => DocumentItems);
        }

        public bool IsValid()
        {
            return true;
        }

        #endregion
    }
}
