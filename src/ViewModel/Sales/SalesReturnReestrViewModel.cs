/*
 * Backs a register of sales return documents that can be filtered by store. Two placeholder stores
 * head the store list: "Все" selects documents from every store, and "Склад" stands for a null
 * store. The Store property converts between the "Склад" placeholder and null. Changing Store or
 * calling RefreshData makes bound views re-read DocumentItems, which queries the sales manager
 * again on each read. New-document requests pass through NewCommand to whatever NewDocCommand is
 * assigned from outside.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    public class SalesReturnReestrViewModel : ViewModelBase<ISalesReturnReestrView>, IFrameDataViewModel
    {
        private readonly IDatabaseManagerFactory _factory;
        /// <summary>
        /// Stands for "no store". Store returns it when _store is null, and it is stored as null
        /// when selected.
        /// </summary>
        private readonly Store _nullStore = new Store() {Name = "Склад"};
        /// <summary>
        /// Selects documents across all stores; it is kept in _store as itself, unlike _nullStore.
        /// </summary>
        private readonly Store _allStore = new Store() {Name = "Все"};
        private ICommand _selectCommand;
        private RelayCommand<Store> _newDocCommand;
        private ICommand _newCommand;
        private ICommand _deleteCommand;
        private Store _store;
        private string _searchText;

        public SalesReturnReestrViewModel(ISalesReturnReestrView view, IDatabaseManagerFactory factory) : base(view)
        {
            _factory = factory;
            // This must follow the _factory assignment because StoreList reads the factory. The
            // first item is always _allStore, so the register starts unfiltered.
            Store = StoreList.FirstOrDefault();
            InitCommands();
        }

        private void InitCommands()
        {
            NewCommand = new RelayCommand(NewDoc);
        }

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (ReferenceEquals(_selectCommand, value))
                {
                    return;
                }

                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        public RelayCommand<Store> NewDocCommand
        {
            get { return _newDocCommand; }
            set
            {
                if (ReferenceEquals(_newDocCommand, value))
                {
                    return;
                }

                _newDocCommand = value;
                RaisePropertyChanged("NewDocCommand");
            }
        }

        public ICommand NewCommand
        {
            get { return _newCommand; }
            set
            {
                if (ReferenceEquals(_newCommand, value))
                {
                    return;
                }

                _newCommand = value;
                RaisePropertyChanged("NewCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (ReferenceEquals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        private void NewDoc()
        {
            // Both "Все" and "Склад" hand null to the command, because "Склад" is already null in
            // _store. Nothing happens while NewDocCommand is unassigned.
            NewDocCommand?.Execute(_store == _allStore ? null : _store);
        }

        public Store Store
        {
            get { return _store ?? _nullStore; }
            set
            {
                if (ReferenceEquals(_store, value))
                {
                    return;
                }

                // For example, choosing "Склад" leaves _store null, so the getter shows _nullStore
                // again and DocumentItems queries with a null store.
                _store = value == _nullStore ? null : value;
                // Raising DocumentItems makes bound lists re-query with the new filter.
                RaisePropertyChanged("DocumentItems");
                RaisePropertyChanged("Store");
            }
        }

        public ICollection<Store> StoreList
        {
            get
            {
                // A new collection is built on every read, with both placeholders first and the
                // manager's stores after them.
                var result = new ExtendedObservableCollection<Store>
                {
                    _allStore,
                    _nullStore
                };
                result.AddRange(_factory.StoreManager.StoreList);
                return result;
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        public IEnumerable<SalesReturnDocumentDataModel> DocumentItems
        {
            get
            {
                // Any selection other than _allStore, including null from "Склад", goes to the
                // store-specific query. Each read runs a fresh query and wraps every result in a
                // new data model.
                return _store != _allStore
                    ? _factory.SalesManager.GetSaleReturnDocuments(_store).Select(x => new SalesReturnDocumentDataModel {Item = x})
                    : _factory.SalesManager.GetSaleReturnDocuments().Select(x => new SalesReturnDocumentDataModel {Item = x});
            }
        }

        public void RefreshData()
        {
            // The search text is cleared before the list is re-queried.
            SearchText = "";
            RaisePropertyChanged(() => DocumentItems);
        }

        /// <summary>
        /// This view model always reports itself as valid.
        /// </summary>
        public bool IsValid() {return true;}
    }
}
