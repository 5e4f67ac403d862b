/*
 * Coordinates the sales section: a left-hand menu with four fixed entries (the sales registry, the
 * returns registry, today's transactions and the summary), favorite and recent document entries,
 * and the document pages opened from them. The constructor builds the menu, restores the favorite
 * and recent entries from KIZSettings, and then creates the commands that the registries and
 * document pages invoke. Navigation goes through Select, which validates the active page with
 * CheckData before it moves ActiveItem. Select also records a main menu entry in PreviousItem, so
 * that saving or cancelling a document can return there. Sale and return documents follow parallel
 * create, open, save, save-and-send, cancel and delete paths, and closing the section writes the
 * favorite and recent lists back to settings.
 */
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Sales;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.Managers;
using System.Windows.Input;
using System.Windows;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Sales
{
    using Store = Alnotor.RFID.KIZ.DB.Store;
    /// <summary>
    /// Print forwards to whichever of the active page's view model or view can print, so this
    /// section can be printed like any other printable view model.
    /// </summary>
    public class SalesMainViewModel : ViewModelBase<ISalesView>, IPrintableViewModel
    {
        private readonly IDatabase _database;

        private ICommand _deleteCommand;
        private ICommand _deleteReturnCommand;
        private RelayCommand<Store> _newCommand;
        private RelayCommand<Store> _newReturnCommand;
        /// <summary>
        /// Backing field for PreviousItem; it holds null or one of the menu's main entries, because
        /// the setter rejects every other value.
        /// </summary>
        private IFavoriteViewItem _previousItem;
        private ICommand _selectCommand;
        private ICommand _selectReturnCommand;
        private ICommand _selectPositionCommand;

        public SalesMainViewModel(ISalesView view, IDatabase database) : base(view)
        {
            _database = database;
            
            // InitMenu runs before InitCommands, so the command fields are still null at that
            // point; the registry configuration lambdas read those fields only when they are
            // invoked, not when they are written.
            InitMenu();
            InitCommands();
        }


        #region

        private ICommand closeCommand;

        public ICommand CloseCommand
        {
            get { return closeCommand; }
            set
            {
                if (closeCommand == value) return;
                closeCommand = value;
                RaisePropertyChanged("CloseCommand");
            }
        }

        #endregion
        #region

        private LeftMenuFavoriteViewModel menuFavoriteItem;

        public LeftMenuFavoriteViewModel MenuFavoriteItem
        {
            get { return menuFavoriteItem; }
            set
            {
                if (menuFavoriteItem == value) return;
                menuFavoriteItem = value;
                RaisePropertyChanged("MenuFavoriteItem");
            }
        }

        #endregion
        #region

        private IFavoriteViewItem activeItem;

        public IFavoriteViewItem ActiveItem
        {
            get { return activeItem; }
            set
            {
                // Assigning the same item again returns early and raises no PropertyChanged, so
                // reassigning ActiveItem to itself does not refresh anything bound to it.
                if (activeItem == value) return;
                activeItem = value;
                RaisePropertyChanged("ActiveItem");
            }
        }

        #endregion
        #region

        public IFavoriteViewItem PreviousItem
        {
            get { return _previousItem; }
            set
            {
                if (_previousItem == value)
                    return;
                // Values outside MainItems are ignored. For example, if NewDocument copies an open
                // document page into PreviousItem, the earlier main entry is kept, so Cancel
                // returns to that registry and not to the page.
                if (MenuFavoriteItem == null || !MenuFavoriteItem.MainItems.Contains(value))
                    return;
                _previousItem = value;
                RaisePropertyChanged("PreviousItem");
            }
        }
        #endregion

        /// <summary>
        /// The parameter type of each RelayCommand decides which data model its handler receives;
        /// the Store passed to the New commands goes straight into the new document model.
        /// </summary>
        private void InitCommands()
        {
            _newCommand = new RelayCommand<Store>(NewDocument);
            _selectCommand = new RelayCommand<SalesDocumentDataModel>(SelectDocument);
            _deleteCommand = new RelayCommand<SalesDocumentDataModel>(DeleteDocument);
            _selectPositionCommand = new RelayCommand<SalePosition>(SelectPosition);
            CloseCommand = new RelayCommand<RoutedEventArgs>(OnClose);

            _newReturnCommand = new RelayCommand<Store>(NewReturnDocument);
            _selectReturnCommand = new RelayCommand<SalesReturnDocumentDataModel>(SelectReturnDocument);
            _deleteReturnCommand = new RelayCommand<SalesReturnDocumentDataModel>(DeleteReturnDocument);
        }

        private void DeleteReturnDocument(SalesReturnDocumentDataModel obj)
        {
            // Documents already sent to the marking system cannot be deleted; the return path
            // casts the item to IParentDocument, while the sale path casts it to
            // ICanExchangeWithGism.
            if (!DocumentsHelper.CanEditDocument((IParentDocument)obj.Item))
            {
                ViewModelLocator.Instance.Get<IMessageService>().
                    ShowError(ViewCore, "Невозможно удалить документ, который был отправлен в систему «Маркировка»!");
                return;
            }

            // Only after confirmation is the record deleted, its favorite or recent menu entry
            // removed by document Id, and the active registry refreshed.
            if (ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore,
                "Все позиции документа будут возвращены на склад! Продолжить удаление документа?"))
            {
                obj.Delete(_database);
                MenuFavoriteItem.Remove(obj.Item.Id.ToString());
                ActiveItem.RefreshInstance();
            }
        }

        private void SelectReturnDocument(SalesReturnDocumentDataModel obj)
        {
            // A null parameter is ignored, so nothing is opened.
            if (obj == null) return;
            // The Вз_ prefix marks return documents in menu labels; CreateSubMenu relies on it to
            // decide which table a saved entry is reloaded from.
            var item = CreateNewReturnDocumentFrame("Вз_" + obj.Item.DocNumber + " - " + obj.Item.CreateDateTime.ToShortDateString(), obj.Item.Id.ToString(), obj);
            Select(item);
        }

        private void NewReturnDocument(Store obj)
        {
            // This is recorded before the switch so that Cancel and Save can come back to it, but
            // the setter keeps it only when ActiveItem is a main menu entry.
            PreviousItem = ActiveItem;
            var name = "Новый";
            // An empty Id marks the page as unsaved; the number comes from
            // GenerateNewReturnDocNum, the return counterpart of GenerateNewDocNum used for sales.
            var id = "";
            var model = new SalesReturnDocumentDataModel()
                {
                    IsNew = true,
                    Item = new SalesReturnDocument(),
                    Store = obj,
                    DocNumber = ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().SalesManager.GenerateNewReturnDocNum().ToString()
                };
            // ActiveItem is set directly rather than through Select, so CheckData does not run and
            // the menu selection stays unchanged.
            ActiveItem = CreateNewReturnDocumentFrame(name, id, model);
        }

        private void CancelReturnDocument(SalesReturnDocumentDataModel obj)
        {
            // Only stored documents are rolled back; a new model was never stored, so leaving its
            // page discards it.
            if (!obj.IsNew)
                obj.RollBack();

            MenuFavoriteItem.Select(PreviousItem);
            ActiveItem = PreviousItem;
        }

        private void SaveReturnDocument(SalesReturnDocumentDataModel obj)
        {
            // CheckData validates the active page, and when the page is valid it also selects the
            // first main menu entry as a side effect.
            if (CheckData())
            {
                // Child documents are created with false here and with true in
                // SaveAndSendReturnDocument; that flag is the only difference in this call.
                obj.CreateChildrenDocs(false);
                refreshAfterSave(obj);
            }
            else
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
        }

        void refreshAfterSave(SalesReturnDocumentDataModel obj)
        {
            // A fresh frame, labelled the same way as in SelectReturnDocument (Вз_ number - date,
            // Id as a string), is selected in the menu so the saved document appears under its
            // real label; the view then switches back to PreviousItem.
            MenuFavoriteItem.Select(CreateNewReturnDocumentFrame("Вз_" +
                                                            obj.Item.DocNumber + " - " +
                                                            obj.Item.CreateDateTime.ToShortDateString(),
                                                            obj.Item.Id.ToString(), obj));
            ActiveItem = PreviousItem;
            MenuFavoriteItem.Select(ActiveItem);
        }

        private void SaveAndSendReturnDocument(SalesReturnDocumentDataModel obj)
        {
            if (CheckData())
            {
                // Here the menu refresh runs before CreateChildrenDocs(true), the reverse of the
                // order in SaveReturnDocument.
                refreshAfterSave(obj);
                obj.CreateChildrenDocs(true);
            }
            else
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
        }

        private FavoriteViewItemModel<SalesReturnDocumentViewModel> CreateNewReturnDocumentFrame(string name, string Id,
            SalesReturnDocumentDataModel obj)
        {
            // The lambda wires the page's view model to the captured data model and to this
            // class's handlers; every frame built for the same model shares that model's edits.
            return new FavoriteViewItemModel<SalesReturnDocumentViewModel>(name, Id, o =>
            {
                o.DocumentViewModel = obj;
                // Save and Save-and-send are enabled only while obj.CanEdit is true, and the check
                // is repeated each time the command is queried.
                o.SaveCommand = new RelayCommand<SalesReturnDocumentDataModel>(SaveReturnDocument,
                    doc => obj.CanEdit);
                o.SaveAndSendCommand = new RelayCommand<SalesReturnDocumentDataModel>(SaveAndSendReturnDocument,
                    doc => obj.CanEdit);
                o.CancelCommand = new RelayCommand<SalesReturnDocumentDataModel>(CancelReturnDocument);
            });
        }

        private void OnClose(RoutedEventArgs args)
        {
            // Closing is refused with a warning while the active page has missing required fields;
            // settings are written only once validation passes.
            if (!CheckData())
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
                return;
            }
            SaveSettings();
        }

        private void InitMenu()
        {
            // The menu view model comes from the locator and must be assigned before any entries
            // are added to it.
            MenuFavoriteItem = ViewModelLocator.Instance.GetInstance<LeftMenuFavoriteViewModel>();
            MenuFavoriteItem.SelectCommand = new RelayCommand<IFavoriteViewItem>(Select);

            // The ids m1 to m4 identify the fixed entries; SelectMenuItemReturnedDocument finds
            // the returns registry by m2.
            var item1 = new FavoriteViewItemModel<SalesReestrViewModel>("Продажи", "m1",
                o =>
                {
                    // These fields are read when the lambda runs, so the registry receives
                    // whatever commands InitCommands has assigned by then.
                    o.NewDocCommand = _newCommand;
                    o.SelectCommand = _selectCommand;
                    o.DeleteCommand = _deleteCommand;
                });
            MenuFavoriteItem.MainItems.Add(item1);

            var item2 = new FavoriteViewItemModel<SalesReturnReestrViewModel>("Возврат", "m2",
                o =>
                {
                    o.NewDocCommand = _newReturnCommand;
                    o.SelectCommand = _selectReturnCommand;
                    o.DeleteCommand = _deleteReturnCommand;
                });
            MenuFavoriteItem.MainItems.Add(item2);

            // The date is captured once, during construction, so the today page keeps that start
            // date however long the section stays open.
            var date = DateTime.Now;
            MenuFavoriteItem.MainItems.Add(new FavoriteViewItemModel<TodaysTransactionsViewModel>("Сегодня", "m3",
                o =>
                {
                    o.StartDate = date;
                    o.SelectCommand = _selectPositionCommand;
                }));
            MenuFavoriteItem.MainItems.Add(new FavoriteViewItemModel<SummaryViewModel>("Сводная таблица", "m4",
                    o =>
                    {
                    }));
            
            // Settings are restored only after the fixed entries exist. Select then runs with no
            // ActiveItem: CheckData returns true, PreviousItem stays null, and the first entry
            // becomes ActiveItem.
            RestoreSettings();
            var first = MenuFavoriteItem.MainItems.First();
            Select(first);
        }

        private void SaveSettings()
        {
            // Both dictionaries are emptied and rebuilt from the menu, so entries the user removed
            // also disappear from settings.
            ClearStoreDocs(KIZSettings.Instance.SalesFavorite);
            ClearStoreDocs(KIZSettings.Instance.SalesRecent);
            // Labels are the dictionary keys, so of two entries with the same label only the first
            // is stored; each Id is parsed as an int document Id.
            foreach (var item in MenuFavoriteItem.FavoriteItems)
                if (!KIZSettings.Instance.SalesFavorite.ContainsKey(item.Name))
                    KIZSettings.Instance.SalesFavorite.Add(item.Name, int.Parse(item.Id));
            foreach (var item in MenuFavoriteItem.RecentItems)
                if (!KIZSettings.Instance.SalesRecent.ContainsKey(item.Name))
                    KIZSettings.Instance.SalesRecent.Add(item.Name, int.Parse(item.Id));
            KIZSettings.Instance.Save();
        }

        private void ClearStoreDocs(Dictionary<string, int> dic)
        {
            // Iterating a ToArray snapshot lets keys be removed inside the loop; enumerating the
            // dictionary directly while removing from it would throw.
            foreach (var item in dic.ToArray())
            {
                dic.Remove(item.Key);
            }
        }

        private void RestoreSettings()
        {
            // Recent entries are rebuilt first and favorites second, and each call clears its own
            // list before filling it.
            CreateSubMenu(KIZSettings.Instance.SalesRecent, false);
            CreateSubMenu(KIZSettings.Instance.SalesFavorite, true);
        }

        private void CreateSubMenu(Dictionary<string, int> dic, bool isFavorite)
        {
            if (isFavorite)
                MenuFavoriteItem.FavoriteItems.Clear();
            else
                MenuFavoriteItem.RecentItems.Clear();
            foreach (var item in dic)
            {
                // Keys with the Вз_ prefix are return documents, and their labels are rebuilt from
                // the database record rather than taken from the stored key, so they show the
                // current number and date.
                if (item.Key.StartsWith("Вз_"))
                {
                    var dbitem = _database.SaleReturnDocuments.FirstOrDefault(x => x.Id == item.Value);
                    // Documents deleted since the settings were saved are skipped.
                    if (dbitem == null) continue;
                    var obj = CreateNewReturnDocumentFrame("Вз_" + dbitem.DocNumber + " - " +
                                                         dbitem.CreateDateTime.ToShortDateString(), item.Value.ToString(),
                                                         new SalesReturnDocumentDataModel {Item = dbitem});
                    if (isFavorite)
                        MenuFavoriteItem.FavoriteItems.Add(obj);
                    else
                        MenuFavoriteItem.RecentItems.Add(obj);
                    continue;
                }

                // Any key without the prefix is looked up as a sale document.
                var dbitem1 = _database.SaleDocuments.FirstOrDefault(x => x.Id == item.Value);
                if (dbitem1 == null) continue;
                var obj1 = CreateNewSaleDocumentFrame(dbitem1.DocNumber + " - " + dbitem1.CreateDateTime.ToShortDateString(),
                    item.Value.ToString(), new SalesDocumentDataModel {Item = dbitem1});
                if (isFavorite)
                    MenuFavoriteItem.FavoriteItems.Add(obj1);
                else
                    MenuFavoriteItem.RecentItems.Add(obj1);
            }
        }

        private void SelectPosition(SalePosition obj)
        {
            if (obj == null) return;

            // A position from today's transactions opens the sale document that owns it, wrapped
            // in a new data model.
            var item = CreateNewSaleDocumentFrame(obj.SaleDocument.DocNumber + " - " + obj.SaleDocument.CreateDateTime.ToShortDateString(),
                        obj.SaleDocument.Id.ToString(), new SalesDocumentDataModel { Item = obj.SaleDocument });
            Select(item);
        }

        private void DeleteDocument(SalesDocumentDataModel obj)
        {
            // This is the same guard as for returns: a document already sent to the marking system
            // cannot be deleted.
            if (!DocumentsHelper.CanEditDocument((ICanExchangeWithGism)obj.Item))
            {
                ViewModelLocator.Instance.Get<IMessageService>().
                    ShowError(ViewCore, "Невозможно удалить документ, который был отправлен в систему «Маркировка»!");
                return;
            }

            if (ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore,
                "Все позиции документа будут возвращены на склад! Продолжить удаление документа?"))
            {
                // Only after confirmation is the document deleted, its menu entry removed by Id,
                // and the active registry refreshed.
                obj.Delete(_database);
                MenuFavoriteItem.Remove(obj.Item.Id.ToString());
                ActiveItem.RefreshInstance();
            }
        }

        private void SelectDocument(SalesDocumentDataModel obj)
        {
            if (obj == null) return;

            var item = CreateNewSaleDocumentFrame(obj.Item.DocNumber + " - " + obj.Item.CreateDateTime.ToShortDateString(),
                obj.Item.Id.ToString(), obj);
            Select(item);
        }

        private void CancelDocument(SalesDocumentDataModel obj)
        {
            // Mirrors CancelReturnDocument: only a stored document is rolled back, and then the
            // view returns to PreviousItem.
            if (!obj.IsNew)
                obj.RollBack();

            MenuFavoriteItem.Select(PreviousItem);
            ActiveItem = PreviousItem;
        }

        private void SaveDocument(SalesDocumentDataModel obj)
        {
            if (CheckData())
            {
                // Unlike the return path, no child documents are created; saving only refreshes
                // the menu and returns to PreviousItem.
                RefreshSaleDocAfterSave(obj);
            }
            else
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
        }

        private void RefreshSaleDocAfterSave(SalesDocumentDataModel obj)
        {
            MenuFavoriteItem.Select(CreateNewSaleDocumentFrame(obj.Item.DocNumber + " - " +
                                                                obj.Item.CreateDateTime.ToShortDateString(),
                                                                obj.Item.Id.ToString(), obj));
            ActiveItem = PreviousItem;
            MenuFavoriteItem.Select(ActiveItem);
        }

        private void SaveAndSendDocument(SalesDocumentDataModel obj)
        {
            if (CheckData())
            {
                // The document is sent before the menu is refreshed and the view returns to
                // PreviousItem.
                ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>().SendDocument(obj.Item);
                RefreshSaleDocAfterSave(obj);
            }
            else
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
        }

        private void NewDocument(Store store)
        {
            PreviousItem = ActiveItem;
            var name = "Новый";
            var id = "";
            var model = new SalesDocumentDataModel
                {
                    IsNew = true,
                    Item = new SaleDocument(),
                    Store = store,
                    DocNumber = ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().SalesManager.GenerateNewDocNum().ToString()
                };
            // As with returns, ActiveItem is set directly, which bypasses CheckData and leaves the
            // menu selection unchanged.
            ActiveItem = CreateNewSaleDocumentFrame(name, id, model);
        }

        private FavoriteViewItemModel<NewSalesDocumentViewModel> CreateNewSaleDocumentFrame(string name, string Id, SalesDocumentDataModel obj)
        {
            return new FavoriteViewItemModel<NewSalesDocumentViewModel>(name, Id, o =>
            {
                o.DocumentViewModel = obj;
                // The enabling check reads obj?.Item each time it is queried, so once the document
                // can no longer be edited, Save and Save-and-send are disabled.
                o.SaveCommand = new RelayCommand<SalesDocumentDataModel>(SaveDocument, doc => DocumentsHelper.CanEditDocument((ICanExchangeWithGism)obj?.Item));
                o.SaveAndSendCommand = new RelayCommand<SalesDocumentDataModel>(SaveAndSendDocument, doc => DocumentsHelper.CanEditDocument((ICanExchangeWithGism)obj?.Item));
                o.CancelCommand = new RelayCommand<SalesDocumentDataModel>(CancelDocument);
            });
        }

        private bool CheckData()
        {
            // With no active page there is nothing to validate, so navigation is allowed.
            if (ActiveItem == null) return true;

            // A valid page also makes the menu select its first main entry, and Select then
            // replaces that selection with its target. An invalid page returns false and changes
            // nothing.
            if (ActiveItem.IsValid())
            {
                ActiveItem = ActiveItem;
                MenuFavoriteItem.Select(MenuFavoriteItem.MainItems.First());
                return true;
            }

            return false;
        }

        private void Select(IFavoriteViewItem obj)
        {
            if (CheckData())
            {
                MenuFavoriteItem.Select(obj);
                // After a successful check, the old ActiveItem becomes PreviousItem only if it is
                // a main menu entry.
                PreviousItem = ActiveItem;
                ActiveItem = obj;
            }
            else
            {
                // On failure ActiveItem stays as it is, and the menu highlight is restored: to the
                // active page if it is listed in recent or favorites, otherwise to PreviousItem.
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
                if (MenuFavoriteItem.RecentItems.FirstOrDefault(x => x.Id == ActiveItem.Id) != null ||
                    MenuFavoriteItem.FavoriteItems.FirstOrDefault(x => x.Id == ActiveItem.Id) != null)
                    MenuFavoriteItem.Select(ActiveItem);
                else
                    MenuFavoriteItem.Select(PreviousItem);
            }
        }

        public void Print()
        {
            // A printable view model takes precedence; the view is tried only when the view model
            // is not printable, and without an active instance nothing happens.
            if (ActiveItem != null && ActiveItem.Instance != null && ActiveItem.Instance is IPrintableViewModel)
                (ActiveItem.Instance as IPrintableViewModel).Print();
            else
            if (ActiveItem != null && ActiveItem.Instance != null && ActiveItem.Instance.View is IPrintableView)
                (ActiveItem.Instance.View as IPrintableView).Print();
        }

        /// <summary>
        /// Builds an unsaved retail sale from the given codes: one position per code, priced from
        /// the owning model's Price with its NDS amount. It opens as a dialog instead
        /// of a menu item. PreviousItem is not updated here.
        /// </summary>
        public void NewDocumentAt(Store store, IEnumerable<KIZEntity> kizList)
        {
            var model = new SalesDocumentDataModel
            {
                IsNew = true,
                DocNumber = ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().SalesManager.GenerateNewDocNum().ToString()
            };
            // Store is set on the SaleDocument rather than on the data model, and the same
            // generated number is copied into both.
            var doc = new SaleDocument
            {
                Store = store,
                DocNumber = model.DocNumber
            };
            foreach (var item in kizList)
            {
                var position = new SalePosition();
                position.Kiz = item;
                // The price is read through the code's Owner and its DressModel, so every code in
                // the list needs both.
                position.Price = item.Owner.DressModel.Price;
                // NDS is computed for each position from its price by ISalesManager.
                position.Nds = GetInstance<ISalesManager>().GetNDS(position.Price);
                doc.Positions.Add(position);
            }
            model.Item = doc;
            ActiveItem = CreateNewSaleDocumentFrame("Продажа в розницу", "", model);
            // The page is shown as a dialog titled with the frame's name.
            ShowContentService.ShowDialog (ViewCore, ActiveItem.Name);
            // PropertyChanged for ActiveItem is raised again after ShowDialog returns, in addition
            // to the notification raised by the setter.
            RaisePropertyChanged("ActiveItem");
        }

        public void SelectMenuItemReturnedDocument()
        {
            // The returns registry is found by its fixed id m2; Select validates the current page
            // first, so the switch can be refused.
            var selectedItem = MenuFavoriteItem.MainItems.FirstOrDefault(f => f.Id == "m2");
            Select(selectedItem);
        }
    }
}
