/*
 * Backs the editing screen for a single document. Its positions sit in DocumentViewModel, and the
 * parent chain leads to the outer documents screen (Parent.Parent), which handles menu navigation
 * and validation. Save, save-and-send and delete are enabled only while
 * DocumentsHelper.CanEditDocument accepts the current item. IsValid, reached through the outer
 * screen's validation, saves the document only when every position and the form-level IsDataValid
 * flag pass. RefreshData discards edits by rolling back, and it shares a lock with IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Abstract;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.WPF.DataModels.KIZ;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract.KIZ;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Sales;
using GalaSoft.MvvmLight.Command;
using Ninject;




namespace Alnotor.RFID.KIZ.WPF.ViewModel.KIZ
{
    /// <summary>
    /// Описывает взаимодействие с контролом «УпОтвКЗ»
    /// </summary>
    public class UnMarkingRejectDocumentViewModel : ViewModelBase<IUnMarkingRejectDocumentView>, IFrameDataViewModel
    {
        /// <summary>
        /// Shared by RefreshData and IsValid, so a rollback and a save of the same document cannot
        /// run at the same time.
        /// </summary>
        private readonly object _lockObject = new object();

        public UnMarkingRejectDocumentViewModel(IUnMarkingRejectDocumentView view) : base(view)
        {
            // The can-execute checks use the null-conditional operator, so before
            // DocumentViewModel is assigned they pass null to the helper instead of throwing.
            SaveCommand = new RelayCommand(SaveDocument, () => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
            SaveAndSendCommand = new RelayCommand(SaveAndSendDocument, () => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
            CancelCommand = new RelayCommand(CancelDocument);
            AddPositionCommand = new RelayCommand(AddPosition);
            // The add-KIZ and add-position commands have no can-execute check, so they stay
            // available whatever the edit state is.
            AddKiz = new RelayCommand<UnMarkingRejectPositionDataModel>(AddKizToRow);
            DeleteCommand = new RelayCommand<UnMarkingRejectPositionDataModel>(DeletePosition, p => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item));
        }

        /// <summary>
        /// This is derived from DocumentViewModel, so the DocumentViewModel setter raises its
        /// change notification as well.
        /// </summary>
        public bool IsDocumentEditable => DocumentsHelper.CanEditDocument(DocumentViewModel?.Item);

        /// <summary>
        /// Opens the KIZ picker for one row and writes the chosen number into that row's KIZString.
        /// If nothing is chosen, the row is left unchanged.
        /// </summary>
        void AddKizToRow(UnMarkingRejectPositionDataModel obj)
        {
            var selectDialog = ViewModelLocator.Instance.Get<KizSelectViewModel>();

            //Сборка списка номеров КиЗ, которые уже были отмечены в документе сканироавинием
            var existingKizArray =
                DocumentViewModel.Positions.Select(x => x.Kiz)
                                 .ToArray();

            //Сборка списка номеров КиЗ, которые уже были отмечены в документе сканироавинием и были удалены 
                            var existingKizDeletedArray =
                DocumentViewModel.GetDeletedPositions()
                                 .Select(x => x.Kiz)
                                 .ToArray();
            // The dialog runs later through the dispatcher, so this method returns before a choice
            // is made. The two arrays are taken beforehand and do not change while the dialog is
            // open.
            Application.Current.Dispatcher.BeginInvoke((Action) (() =>
            {
                // Both the numbers already in the document and those in deleted positions go to
                // the picker, so the dialog knows about both sets.
                selectDialog.ShowDialogForUnmarked(ViewCore, existingKizArray, existingKizDeletedArray);

                if (selectDialog.SelectedKiz != null)
                {
                    obj.KIZString = selectDialog.SelectedKiz.SignNum;
                }
            }));
        }

        void AddPosition()
        {
            // New rows are flagged IsNew, which lets DeletePosition drop them without asking for
            // confirmation.
            DocumentViewModel.Positions.Add(new UnMarkingRejectPositionDataModel(DocumentViewModel)
            {
                Item = new RejectKizDocumentPosition(),
                IsNew = true
            });
        }

        void DeletePosition(UnMarkingRejectPositionDataModel position)
        {
            // Positions that were already stored cannot be removed once the document is no longer
            // editable. Only rows added in this session are exempt from that rule.
            if (!position.IsNew && !IsDocumentEditable)
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, "Невозможно удалить позицию, т.к. документ был отправлен в систему «Маркировка»!");

                return;
            }

            // Short-circuit evaluation means the yes/no question appears only for stored
            // positions; a new row is removed straight away.
            if (position.IsNew || ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion(ViewCore, "Удалить позицию?"))
            {
                DocumentViewModel.Positions.Remove(position);
            }
        }

        private bool _isDataValid;

        /// <summary>
        /// This flag is checked together with per-position validation in IsValid. Setting it does
        /// not trigger a save by itself.
        /// </summary>
        public bool IsDataValid
        {
            get { return _isDataValid; }
            set
            {
                if (_isDataValid == value) return;
                _isDataValid = value;
                RaisePropertyChanged(@"IsDataValid");
                RaisePropertyChanged(() => IsDataValid);
            }
        }

        private ICommand _saveCommand;

        /// <summary>
        /// Сохранить документ
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (_saveCommand == value)
                    return;

                _saveCommand = value;
                RaisePropertyChanged(@"SaveCommand");
            }
        }

        private ICommand _saveAndSendCommand;

        /// <summary>
        /// Сохранить и отправить  документ
        /// </summary>
        public ICommand SaveAndSendCommand
        {
            get { return _saveAndSendCommand; }
            set
            {
                if (_saveAndSendCommand == value) return;
                _saveAndSendCommand = value;
                RaisePropertyChanged(@"SaveAndSendCommand");
            }
        }

        private ICommand _cancelCommand;

        /// <summary>
        /// Отменить изменения
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (_cancelCommand == value)
                    return;

                _cancelCommand = value;
                RaisePropertyChanged(@"CancelCommand");
            }
        }

        private ICommand _addPositionCommand;

        /// <summary>
        /// Добавить новую строку
        /// </summary>
        public ICommand AddPositionCommand
        {
            get { return _addPositionCommand; }
            set
            {
                if (_addPositionCommand == value)
                    return;

                _addPositionCommand = value;
                RaisePropertyChanged(@"AddPositionCommand");
            }
        }

        private ICommand _addKiz;

        /// <summary>
        /// Добавить КиЗ в строку
        /// </summary>
        public ICommand AddKiz
        {
            get { return _addKiz; }
            set
            {
                if (_addKiz == value)
                    return;

                _addKiz = value;
                RaisePropertyChanged(@"AddKiz");
            }
        }

        private ICommand _deleteCommand;

        /// <summary>
        /// Удалить позицию
        /// </summary>
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (_deleteCommand == value)
                    return;

                _deleteCommand = value;
                RaisePropertyChanged(@"DeleteCommand");
            }
        }

        private UnMarkingRejectDataModel _documentViewModel;

        /// <summary>
        /// Документ, находящийся в визуальной оболочке
        /// </summary>
        public UnMarkingRejectDataModel DocumentViewModel
        {
            get { return _documentViewModel; }
            set
            {
                if (_documentViewModel == value) return;
                _documentViewModel = value;
                // IsDocumentEditable is raised here because it is computed from
                // DocumentViewModel.Item and has no setter of its own.
                RaisePropertyChanged(@"IsDocumentEditable");
                RaisePropertyChanged(@"DocumentViewModel");
            }
        }

        private UnMarkingRejectViewModel _parent;
        /// <summary>
        /// Ссылка на родительскую модель представления
        /// </summary>
        public UnMarkingRejectViewModel Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value) return;
                _parent = value;
                RaisePropertyChanged(() => Parent);
            }
        }

        /// <summary>
        /// A new document has nothing stored to roll back to, so only existing documents are
        /// reverted. Either way, the outer screen goes back to its previously open menu item.
        /// </summary>
        void CancelDocument()
        {
            if (!DocumentViewModel.IsNew)
            {
                DocumentViewModel.RollBack();
            }

            // The menu is selected directly here, not through the outer screen's Select, so no
            // validation happens when leaving.
            Parent.Parent.MenuFavoriteItem.Select(Parent.Parent.PreviousItem);
            Parent.Parent.ActiveItem = Parent.Parent.PreviousItem;
        }

        void SaveDocument()
        {
            // CheckData validates the outer screen's active item and, on success, selects the
            // first main menu entry. The steps below then replace that selection.
            if (Parent.Parent.CheckData())
            {
                // Adds a frame for the saved document to the menu. For example, a document
                // numbered "15" with Id 42 gets the id "U42" and the title "15 - " followed by its
                // short creation date.
                Parent.Parent.MenuFavoriteItem.Select(Parent.CreateDocumentFrame(DocumentViewModel.Item.DocNumber + " - " + DocumentViewModel.Item.CreateDateTime.ToShortDateString(), "U" + DocumentViewModel.Item.Id.ToString(), DocumentViewModel));
                // After the frame is added, the outer screen returns to its previous item, and
                // that item is selected again in the menu.
                Parent.Parent.ActiveItem = Parent.Parent.PreviousItem;
                Parent.Parent.MenuFavoriteItem.Select(Parent.Parent.ActiveItem);
            }
            else
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
            }
        }

        void SaveAndSendDocument()
        {
            if (Parent.Parent.CheckData())
            {
                // Sending happens only after the outer validation passes. The document is not sent
                // if any required field is missing.
                ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>().SendDocument(DocumentViewModel.Item);
            }
            else
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowWarning("Не заполнены обязательные поля!");
            }
        }

        public void RefreshData()
        {
            lock (_lockObject)
            {
                // Reverts the document to its stored state and then tells bindings to reread the
                // whole document object.
                DocumentViewModel.RollBack();
                RaisePropertyChanged(() => DocumentViewModel);
            }
        }

        public bool IsValid()
        {
            lock (_lockObject)
            {
                // Every position must pass its own check, and the form flag must be set. If either
                // fails, nothing is saved and false is returned.
                if (DocumentViewModel.Positions.All(item => item.IsModelValid())
                    && IsDataValid)
                {
                    // Validation and saving happen together here, so a successful check always
                    // persists the document before returning true.
                    DocumentViewModel.Save();
                    return true;
                }

                return false;
            }
        }
    }
}
