/*
 * Lists reject documents for marked KIZ and lets the user open, create or delete them inside the
 * parent KIZDocumentsViewModel. Each opened or created document becomes a FavoriteViewItemModel
 * frame whose initializer hands the data model and this list to the document view model. Frames
 * opened from the list use the key "M" plus the document Id. Deletion removes that same key from
 * the parent's favorite menu, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using System.Windows.Interop;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Sales;
using System.Waf.Applications.Services;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels.KIZ;
using Alnotor.RFID.KIZ.DB.Exceptions;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.KIZ
{
    public class MarkingRejectViewModel : ViewModelBase<IMarkingRejectView>, IFrameDataViewModel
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
        public MarkingRejectViewModel(IMarkingRejectView view, IKIZManager kizManager) : base(view)
        {
            _kizManager = kizManager;
            SelectCommand = new RelayCommand<MarkingRejectDataModel>(SelectDocument);
            NewCommand = new RelayCommand(NewDocument);
            DeleteCommand = new RelayCommand<MarkingRejectDataModel>(DeleteDocument);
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

        private void SelectDocument(MarkingRejectDataModel obj)
        {
            if (obj == null)
                return;
            // Example: a document with DocNumber "12" and Id 7 gets the caption "12 - " plus its
            // short creation date, and the key "M7".
            var item = CreateDocumentFrame(
                    obj.Item.DocNumber + " - " + obj.Item.CreateDateTime.ToShortDateString(),
                    "M" + obj.Item.Id, obj);
            Parent?.Select(item);
        }

        private void NewDocument()
        {
            // Must run before ActiveItem is reassigned below, or PreviousItem would receive the
            // new frame.
            Parent.PreviousItem = Parent.ActiveItem;
            var document = new MarkingRejectDataModel()
            {
                IsNew = true,
                Item = new RejectMarkedKizDocument()
            };
            // The number comes from the KIZ manager of the factory resolved through the locator,
            // not from the injected _kizManager, and is stored as text.
            document.DocNumber = ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().KIZManager.MarkingRejectDocNum().ToString();
            // A new document gets a fixed caption and an empty key, unlike the Id-based key used
            // when opening a listed document.
            Parent.ActiveItem = CreateDocumentFrame("Новый", "", document);
        }

        private void DeleteDocument(MarkingRejectDataModel obj)
        {
            // As in SelectDocument, nothing selected deletes nothing.
            if (obj == null)
                return;
            // Documents that CanEditDocument rejects are only reported with an error and left
            // untouched.
            if (
                !DocumentsHelper.CanEditDocument(obj.Item))
            {
                ViewModelLocator.Instance.Get<IMessageService>()
                    .ShowError((ViewCore),
                        "Невозможно удалить документ, который был отправлен в систему «Маркировка»!");
                return;
            }

            // Deletion runs only when the user answers yes to the confirmation.
            if (
                    ViewModelLocator.Instance.Get<IMessageService>()
                        .ShowYesNoQuestion((ViewCore),
                            "Все позиции документа будут возвращены на склад! Продолжить удаление документа?"))
            {
                obj.Delete();
                // Same "M" + Id key that SelectDocument gave the frame.
                Parent.MenuFavoriteItem.Remove("M" + obj.Item.Id);
                Parent.ActiveItem.RefreshInstance();
            }
        }

        /// <summary>
        /// The delegate runs on the document view model the frame creates, wiring it to the chosen
        /// data model and back to this list.
        /// </summary>
        public FavoriteViewItemModel<MarkingRejectDocumentViewModel> CreateDocumentFrame(string name, string Id, MarkingRejectDataModel obj)
        {
            return new FavoriteViewItemModel<MarkingRejectDocumentViewModel>(name, Id,
                delegate(MarkingRejectDocumentViewModel o)
                {
                    o.DocumentViewModel = obj;
                    o.Parent = this;
                }, true);
        }

        /// <summary>
        /// Re-queries the manager on each read and wraps each entity in a new data model, so every
        /// read yields fresh objects.
        /// </summary>
        public IEnumerable<MarkingRejectDataModel> DocumentItems =>

            _kizManager.GetRejectMarkedKizDocument().Select(x => new MarkingRejectDataModel() {Item = x});

        /// <summary>
        /// Clears the search text and raises a change for DocumentItems, so bindings read it again
        /// and a new query runs.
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
