/*
 * Lists unmarking reject documents and lets the user open, create or delete them inside the parent
 * KIZDocumentsViewModel. Each opened or created document becomes a FavoriteViewItemModel frame
 * whose initializer passes the data model and this list to the document view model. Listed
 * documents are opened under the key "U" plus their Id, which keeps them apart from the "M" keys
 * of marked rejects. Deletion removes that same key from the parent's favorite menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.DataModels.KIZ;
using Alnotor.RFID.KIZ.WPF.DataModels.Sales;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using System.Waf.Applications.Services;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.KIZ
{
    public class UnMarkingRejectViewModel : ViewModelBase<IUnMarkinRejectView>, IFrameDataViewModel
    {
        private readonly IKIZManager _kizManager;
        /// <summary>
        /// Must be set before New or a confirmed delete runs, since those use it directly; only
        /// SelectDocument tolerates null.
        /// </summary>
        private KIZDocumentsViewModel _parent;
        private string _searchText;
        private ICommand _selectCommand;
        private ICommand _deleteCommand;
        private ICommand _newCommand;

        public KIZDocumentsViewModel Parent
        {

            get { return _parent; }
            set
            {
                if (_parent == value)
                    return;
                _parent = value;
                RaisePropertyChanged("Parent");
            }
        }

        public UnMarkingRejectViewModel(IUnMarkinRejectView view, IKIZManager kizManager) : base(view)
        {
            _kizManager = kizManager;
            SelectCommand = new RelayCommand<UnMarkingRejectDataModel>(SelectDocument);
            NewCommand = new RelayCommand(NewDocument);
            DeleteCommand = new RelayCommand<UnMarkingRejectDataModel>(DeleteDocument);
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;
                _searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (_selectCommand == value)
                    return;
                _selectCommand = value;
                RaisePropertyChanged("SelectCommand");
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (_deleteCommand == value)
                    return;
                _deleteCommand = value;
                RaisePropertyChanged("DeleteCommand");
            }
        }

        public ICommand NewCommand
        {
            get { return _newCommand; }
            set
            {
                if (_newCommand == value)
                    return;
                _newCommand = value;
                RaisePropertyChanged("NewCommand");
            }
        }

        private void SelectDocument(UnMarkingRejectDataModel obj)
        {
            if (obj == null)
                return;
            // Example: a document with DocNumber "30" and Id 4 gets the caption "30 - " plus its
            // short creation date, and the key "U4".
            var item = CreateDocumentFrame(
                    obj.Item.DocNumber + " - " + obj.Item.CreateDateTime.ToShortDateString(),
                    "U" + obj.Item.Id, obj);
            Parent?.Select(item);
        }

        private void NewDocument()
        {
            // Has to come before ActiveItem is reassigned, or PreviousItem would hold the new
            // frame instead of the old one.
            Parent.PreviousItem = Parent.ActiveItem;
            var document = new UnMarkingRejectDataModel()
            {
                IsNew = true,
                Item = new RejectKizDocument()
            };
            // The number is taken from the factory's KIZ manager resolved through the locator, not
            // from the injected _kizManager, and stored as text.
            document.DocNumber = ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().KIZManager.UnMarkingRejectDocNum().ToString();
            // The new document's frame has a fixed caption and an empty key, unlike frames opened
            // from the list.
            Parent.ActiveItem = CreateDocumentFrame("Новый", "", document);
        }

        private void DeleteDocument(UnMarkingRejectDataModel obj)
        {
            // As in SelectDocument, nothing selected deletes nothing.
            if (obj == null)
                return;
            // A document that CanEditDocument rejects only produces an error message and is not
            // deleted.
            if (
                !DocumentsHelper.CanEditDocument(obj.Item))
            {
                ViewModelLocator.Instance.Get<IMessageService>()
                    .ShowError((ViewCore),
                        "Невозможно удалить документ, который был отправлен в систему «Маркировка»!");
                return;
            }

            // Nothing is deleted unless the user confirms with yes.
            if (
                    ViewModelLocator.Instance.Get<IMessageService>()
                        .ShowYesNoQuestion((ViewCore),
                            "Все позиции документа будут возвращены на склад! Продолжить удаление документа?"))
            {
                obj.Delete();
                // Uses the same "U" + Id key that SelectDocument assigned, so the matching
                // favorite entry is removed.
                Parent.MenuFavoriteItem.Remove("U" + obj.Item.Id);
                Parent.ActiveItem.RefreshInstance();
            }
        }

        /// <summary>
        /// The delegate is applied to the document view model the frame creates, giving it the
        /// chosen data model and this list as its parent.
        /// </summary>
        public FavoriteViewItemModel<UnMarkingRejectDocumentViewModel> CreateDocumentFrame(string name, string id, UnMarkingRejectDataModel obj)
        {
            return new FavoriteViewItemModel<UnMarkingRejectDocumentViewModel>(name, id,
                delegate(UnMarkingRejectDocumentViewModel o)
                {
                    o.DocumentViewModel = obj;
                    o.Parent = this;
                }, true);
        }

        /// <summary>
        /// Runs a new manager query on every read and wraps each entity in a fresh data model.
        /// </summary>
        public IEnumerable<UnMarkingRejectDataModel> DocumentItems =>

            _kizManager.GetRejectKizDocuments().Select(x => new UnMarkingRejectDataModel() {Item = x});

        /// <summary>
        /// Empties the search text and raises a change for DocumentItems, so bound views re-read it
        /// and trigger a new query.
        /// </summary>
        public void RefreshData()
        {
            SearchText = "";
            RaisePropertyChanged(() => DocumentItems);
        }

        public bool IsValid()
        {
            return true;
        }
    }
}
