/*
 * Drives the store-movement section: a left menu with one main entry listing documents, plus
 * favorite and recent entries rebuilt from KIZSettings at start and written back on close.
 * Opening, creating, saving and cancelling a document all go through frames from
 * CreateNewDocumentFrame. ActiveItem records where navigation is, and PreviousItem records where
 * it returns to. CheckData gates selecting, saving and closing: while the active frame is invalid,
 * these are refused with a warning. Commands handed to child view models send their actions back
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels.Store;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Ninject;
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Store
{
    public class LeftMenuMainViewModel: ViewModelBase<IStoreMovementMainView>,IPrintableViewModel
    {
        private readonly ICommand _newCommand;
        private readonly ICommand _selectCommand;
        private readonly ICommand _saveCommand;
        private readonly ICommand _cancelCommand;
       
        private readonly IDatabase _database;

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get { return closeCommand; }
            set
            {
                if (closeCommand == value)
                {
                    return;
                }

                closeCommand = value;
                RaisePropertyChanged("CloseCommand");
            }
        }

        public LeftMenuMainViewModel(IStoreMovementMainView view, IDatabase database) : base(view)
        {
            _database = database;
            CloseCommand = new RelayCommand<RoutedEventArgs>(OnClose);
            MenuFavoriteItem = ViewModelLocator.Instance.GetInstance<LeftMenuFavoriteViewModel>();
            MenuFavoriteItem.SelectCommand = new RelayCommand<IFavoriteViewItem>(Select);
            // InitMenu runs before the document commands are created, but the list entry's action
            // reads those fields when it runs, not when it is built, so it sees whatever they hold
            // at that moment.
            InitMenu();
            _newCommand = new RelayCommand<Alnotor.RFID.KIZ.DB.Store>(NewDocument);
            _selectCommand = new RelayCommand<StoreMovementDocumentDataModel>(SelectDocument);
           
            _saveCommand = new RelayCommand<Alnotor.RFID.KIZ.DB.Stores.StoreMovementDocument>(SaveDocument);           
            _cancelCommand = new RelayCommand<StoreMovementDocumentDataModel>(CancelDocument);
        }

        private void SaveDocument(Alnotor.RFID.KIZ.DB.Stores.StoreMovementDocument obj)
        {
            // When the data is valid, CheckData has already moved the menu to the main item. The
            // saved document's frame is selected next, and then the menu returns to PreviousItem,
            // which is a main item or null.
            if (CheckData())
            {
                MenuFavoriteItem.Select(CreateNewDocumentFrame(obj.Date.ToShortDateString(), obj.ID.ToString(), new StoreMovementDocumentDataModel(obj)));
                ActiveItem = PreviousItem;   
                MenuFavoriteItem.Select(ActiveItem);            
            }
            else
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
            }
        }

        private void CancelDocument(StoreMovementDocumentDataModel obj)
        {
            // Runs the frame's action again, so Init is called again with the item the frame was
            // built from, before navigation returns to PreviousItem.
            ActiveItem.RefreshInstance();
            MenuFavoriteItem.Select(PreviousItem);
            ActiveItem = PreviousItem;
        }

        private void InitMenu()
        {
            MenuFavoriteItem = ViewModelLocator.Instance.GetInstance<LeftMenuFavoriteViewModel>();
            MenuFavoriteItem.SelectCommand = new RelayCommand<IFavoriteViewItem>(Select);
            var storeDoc=new FavoriteViewItemModel<StoreMovementListViewModel>("Документы", "m1", o =>
                    {
                        o.AddCommand = _newCommand;
                        o.EditCommand = _selectCommand;
                    });
            MenuFavoriteItem.MainItems.Add(storeDoc);

            RestoreSettings();
            Select(MenuFavoriteItem.MainItems.First());
        }


        private void NewDocument(Alnotor.RFID.KIZ.DB.Store obj)
        {
            // PreviousItem keeps this value only if it is a main item. The new frame is made
            // active without Select, so no validity check runs.
            PreviousItem = ActiveItem;
            ActiveItem = CreateNewDocumentFrame("Новый", "",null);
        }

        private void SelectDocument(StoreMovementDocumentDataModel obj)
        {
            if (obj == null) return;
            // The frame name is the document date and the frame Id is its database ID, the same
            // pair that CreateSubMenu rebuilds from the ID that SaveSettings writes.
            var divisionItem = CreateNewDocumentFrame(obj?.Item.Date.ToShortDateString(), obj.Item.ID.ToString(), obj);
                // Goes through Select, so the move is refused while the active frame is invalid.
                Select(divisionItem);
        }

        private FavoriteViewItemModel<AddStoreMovementViewModel> CreateNewDocumentFrame(string name, string Id, StoreMovementDocumentDataModel obj)
        {
            // The action runs on the first read of Instance and on every later one, so the view
            // model is set up again from obj and rewired to the save and cancel commands each
            // time. A null obj passes null to Init.
            return new FavoriteViewItemModel<AddStoreMovementViewModel>(name, Id, o =>
                        {
                            o.Init(obj?.Item);
                            o.SaveCommand = _saveCommand;
                            o.CancelCommand = _cancelCommand;
                        });
            
        }

        private void SaveSettings()
        {
            // Both stores are emptied and rebuilt from the current lists, so entries removed from
            // the menu are dropped from settings.
            ClearStoreDocs(ConfigBase<KIZSettings>.Instance.StoreMovementFavorite);
            ClearStoreDocs(ConfigBase<KIZSettings>.Instance.StoreMovementRecent);

            foreach (var favoriteItem in MenuFavoriteItem.FavoriteItems)
            {
                // The key is the document Id, so each document is kept once even when several
                // share a date.
                if (!ConfigBase<KIZSettings>.Instance.StoreMovementFavorite.ContainsKey(favoriteItem.Id))
                {
                    // The Id must parse as an int. Document frames get their database ID as Id;
                    // for example, ID 42 is stored as key "42" with value 42.
                    ConfigBase<KIZSettings>.Instance.StoreMovementFavorite.Add(favoriteItem.Id, int.Parse(favoriteItem.Id));
                }
            }

            foreach (var recentItem in MenuFavoriteItem.RecentItems)
            {
                if (!ConfigBase<KIZSettings>.Instance.StoreMovementRecent.ContainsKey(recentItem.Id))
                {
                    ConfigBase<KIZSettings>.Instance.StoreMovementRecent.Add(recentItem.Id, int.Parse(recentItem.Id));
                }
            }
            ConfigBase<KIZSettings>.Instance.Save();
        }

        private void ClearStoreDocs(Dictionary<string, int> dic)
        {
            // ToArray takes a snapshot because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            foreach (var kvp in dic.ToArray())
            {
                dic.Remove(kvp.Key);
            }
        }

        private void RestoreSettings()
        {
            // Each call clears its list first. Stored IDs whose document is no longer in the
            // database are skipped, so they never show.
            CreateSubMenu(ConfigBase<KIZSettings>.Instance.StoreMovementRecent, false);
            CreateSubMenu(ConfigBase<KIZSettings>.Instance.StoreMovementFavorite, true);
        }

        private void CreateSubMenu(Dictionary<string, int> dic, Boolean isFavorite)
        {
            if (isFavorite)
            {
                MenuFavoriteItem.FavoriteItems.Clear();                
            }
            else
            {
                MenuFavoriteItem.RecentItems.Clear();
            }

            foreach (var item in dic)
            {
                var doc = _database.StoreMovementDocuments.FirstOrDefault(x => x.ID == item.Value);
                if (doc != null)
                {
                    // Rebuilds the same name and Id pair that SelectDocument and SaveDocument use,
                    // so a restored frame equals a freshly opened one for the same document.
                    var favoriteItem = CreateNewDocumentFrame(doc.Date.ToShortDateString(), item.Value.ToString(), new StoreMovementDocumentDataModel(doc));
                    if (isFavorite)
                    {
                        MenuFavoriteItem.FavoriteItems.Add(favoriteItem);
                    }
                    else
                    {
                        MenuFavoriteItem.RecentItems.Add(favoriteItem);
                    }
                }
            }
        }

        private LeftMenuFavoriteViewModel menuFavoriteItem;
        public LeftMenuFavoriteViewModel MenuFavoriteItem
        {
            get { return menuFavoriteItem; }
            set
            {
                if (menuFavoriteItem == value)
                {
                    return;
                }

                menuFavoriteItem = value;
                RaisePropertyChanged("MenuFavoriteItem");
            }
        }

        private IFavoriteViewItem activeItem;
        public IFavoriteViewItem ActiveItem
        {
            get { return activeItem; }
            set
            {
                if (activeItem == value)
                {
                    return;
                }

                activeItem = value;
                RaisePropertyChanged("ActiveItem");
            }
        }

        private IFavoriteViewItem _previousItem;
        public IFavoriteViewItem PreviousItem
        {
            get { return _previousItem; }
            set
            {
                if (_previousItem == value)
                {
                    return;
                }

                // Only main items are kept. Going from the list to document 42 stores the list,
                // but going on from document 42 to another document leaves PreviousItem on the
                // list. Null is also ignored while the menu exists.
                if (MenuFavoriteItem != null && !MenuFavoriteItem.MainItems.Contains(value))
                {
                    return;
                }

                _previousItem = value;
                RaisePropertyChanged("PreviousItem");
            }
        }

        private void Select(IFavoriteViewItem obj)
        {
            if (CheckData())
            {
                // The menu is updated first; the old active item becomes the previous one only if
                // it is a main item.
                MenuFavoriteItem.Select(obj);
                PreviousItem = ActiveItem;
                ActiveItem = obj;
            }
            else
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
                // Puts the menu highlight back on the frame still being edited if it is a recent
                // or favorite entry, and otherwise on PreviousItem.
                if (MenuFavoriteItem.RecentItems.FirstOrDefault(x => x.Id == ActiveItem.Id) != null ||
                    MenuFavoriteItem.FavoriteItems.FirstOrDefault(x => x.Id == ActiveItem.Id) != null)
                {
                    MenuFavoriteItem.Select(ActiveItem);
                }
                else
                {
                    MenuFavoriteItem.Select(PreviousItem);
                }              
            }
        }

        private bool CheckData()
        {
            if (ActiveItem == null)
            {
                return true;
            }

            if (ActiveItem.IsValid())
            {
                ActiveItem = ActiveItem;
                // A passing check also moves the menu to the main item, which Select and
                // SaveDocument then replace with their own choice.
                MenuFavoriteItem.Select(MenuFavoriteItem.MainItems.First());

                return true;
            }
            return false;
        }

        private void OnClose(RoutedEventArgs obj)
        {
            if (!CheckData())
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
                // Shows the view again as the main content, so the invalid frame stays open
                // instead of the section closing.
                ViewModelLocator.Instance.Get<IShowContentService>().ShowAsMain(View, "Движения");
            }
            else
            {
                SaveSettings();
            }
        }

        public void Print()
        {
            // Each read of Instance runs the frame's action and refresh again.
            if (ActiveItem != null && ActiveItem.Instance != null && ActiveItem.Instance.View is IPrintableView)
            {
                var reportView = ActiveItem.Instance.View as IPrintableView;
                reportView.Print();
            }
        }
        public void NewDocumentAt(Alnotor.RFID.KIZ.DB.Store store, List<KIZEntity> kizList)
        {
            PreviousItem = ActiveItem;
            // The frame gets an empty Id, so it equals no frame built from a saved document.
            var document = new FavoriteViewItemModel<AddStoreMovementViewModel>("Перемещения", "", o =>
            {
                // Init makes the new document and fills the stores from it, so the source store is
                // set after it.
                o.Init(null);
                o.IsNew = true;
                o.SourceStore = store;           
                o.SaveCommand = _saveCommand;
                o.CancelCommand = _cancelCommand;
                // The action reruns on each Instance access: Init starts the document anew, and
                // these positions are added to it again.
                foreach (var kizEntity in kizList)
                {
                    var stmPos = new Alnotor.RFID.KIZ.DB.Stores.StoreMovementPosition()
                    {
                        MovementDocument = o.Item,                   
                        KIZEntity = kizEntity
                    };

                    o.MovementPositions.Add(new StoreMovementPositionDataModel(stmPos) { IsNew = true });
                }
            });
            
            
            // Set directly rather than through Select, so no validity check runs and the menu
            // selection is left unchanged. The view is then shown as a dialog titled with the
            // frame name.
            ActiveItem = document;
            ShowContentService.ShowDialog(ViewCore, ActiveItem.Name);
        }

    }
}
