/*
 * Shows one marking session's items in a dialog and lets the user export the session to XML, print
 * labels for its items, and add or remove items while the session is still editable. ShowAsMain
 * must be called first: it stores the session, builds List from the session's marking items, and
 * only then opens the dialog. Every edit command and the CanEdit check read that stored session.
 * Adding goes through a tag-selection dialog and the marking manager. Removing deletes the item
 * from both the session and the database and saves. Both end by rebuilding List, whose setter also
 * notifies PrintingLabels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Marking;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Ninject;
using System.Windows.Controls;
using Alnotor.Core;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Marking
{
    /// <summary>
    /// Модель конкретной маркировочной сессии, содержащей список маркированных КИЗ
    /// Также управляет функциями экспорта в XML и выводом печати этикеток
    /// </summary>
    public class MarkingPositionsViewModel : DialogViewModel<IMarkingPositionsView>
    {
        /// <summary>
        ///Ссылка на сессию
        /// </summary>
        private MarkingSession _session;

        /// <summary>
        /// Holds a deferred Select projection over the session items, so each enumeration (Any,
        /// printing, binding) runs it again and creates new MarkingItemDataModel wrappers.
        /// </summary>
        private IEnumerable<MarkingItemDataModel> _list;

        private string _searchText;

        private RelayCommand _exportXmlCommand;

        private RelayCommand _printAllLabelsCommand;

        private RelayCommand _addMarkingPositionCommand;

        private RelayCommand _removeMarkingPositionCommand;

        private MarkingItemDataModel _selectedMarkedItem;
        private IDatabase _database;

        /// <summary>
        /// Коллекция маркированных KIZ для отображения в списке
        /// </summary>
        public IEnumerable<MarkingItemDataModel> List
        {
            get { return _list; }
            private set
            {
                // UpdateList always assigns a new query object, so in practice this check never
                // stops a rebuild from notifying.
                if (ReferenceEquals(_list, value)) return;

                _list = value;

                // PrintingLabels is notified together with List because its menu entries print and
                // enable based on the current List.
                RaisePropertyChanged(() => PrintingLabels);
                RaisePropertyChanged(() => List);
            }
        }

        /// <summary>
        /// Текст на который нужно выполнить быстрый поиск
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;

                _searchText = value;

                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// Экспортирует сессию в XML и открывает полученный файл
        /// </summary>
        private void ExportXmlAndOpenFile()
        {
            MarkingHelper.ExportXmlAndOpenFile(_session);
        }

        /// <summary>
        /// Выводит все позиции на печать
        /// </summary>
        private void PrintAllLabels()
        {
            // Passes null as the first argument, where the PrintingLabels entries pass the value
            // their own callback receives.
            PrintLabelHelper.PrintAllLabels(null, List);
        }

        public RelayCommand ExportXmlCommand
        {
            get { return _exportXmlCommand; }
            private set
            {
                if (Equals(_exportXmlCommand, value)) return;

                _exportXmlCommand = value;

                RaisePropertyChanged(() => ExportXmlCommand);
            }
        }
        public RelayCommand PrintAllLabelsCommand
        {
            get { return _printAllLabelsCommand; }
            private set
            {
                if (Equals(_printAllLabelsCommand, value)) return;

                _printAllLabelsCommand = value;

                RaisePropertyChanged(() => PrintAllLabelsCommand);
            }
        }

        public RelayCommand AddMarkingPositionCommand
        {
            get { return _addMarkingPositionCommand; }
            private set
            {
                if (Equals(_addMarkingPositionCommand, value)) return;

                _addMarkingPositionCommand = value;

                RaisePropertyChanged(() => AddMarkingPositionCommand);
            }
        }

        public RelayCommand RemoveMarkingPositionCommand
        {
            get { return _removeMarkingPositionCommand; }
            private set
            {
                if (Equals(_removeMarkingPositionCommand, value)) return;

                _removeMarkingPositionCommand = value;

                RaisePropertyChanged(() => RemoveMarkingPositionCommand);
            }
        }

        /// <summary>
        /// Признак того, что сервер в режиме работы с административными функциями
        /// </summary>
        public bool IsAdminMode
        {
            // Read from the global settings singleton on each access; this class raises no change
            // notification for it.
            get { return KIZSettings.Instance.AdminMode; }
        }

        protected override void OnClose()
        {
            base.OnClose();
        }

        /// <summary>
        /// Выбранный маркированный item
        /// </summary>
        public MarkingItemDataModel SelectedMarkedItem
        {
            get { return _selectedMarkedItem; }
            set
            {
                if (ReferenceEquals(_selectedMarkedItem, value)) return;

                _selectedMarkedItem = value;

                RaisePropertyChanged(() => SelectedMarkedItem);
            }
        }

        /// <summary>
        /// The CanExecute predicates built here dereference _session, so they can only be evaluated
        /// after ShowAsMain has stored a session.
        /// </summary>
        public MarkingPositionsViewModel(IMarkingPositionsView view, IDatabase database)
            : base(view)
        {
            _database = database;
            ExportXmlCommand = new RelayCommand(ExportXmlAndOpenFile);
            // Printing is offered only when List has at least one element; Any() runs the
            // projection to find out.
            PrintAllLabelsCommand = new RelayCommand(PrintAllLabels, () => List != null && List.Any());
            AddMarkingPositionCommand = new RelayCommand(AddMarkedItem, CanEdit);
            RemoveMarkingPositionCommand = new RelayCommand(RemoveSelectedMarkedItem, () => CanEdit() && SelectedMarkedItem != null);
        }

        public void ShowAsMain(MarkingSession session)
        {
            _session = session;

            UpdateList();

            // The dialog title comes from the session's DocumentTitle; the first two arguments are
            // passed as null.
            ShowAsTrainDialog(null, null, session.DocumentTitle);
        }

        /// <summary>
        /// Обновляет список позиций документа
        /// </summary>
        private void UpdateList()
        {
            List = _session.MarkingItems.Select(x => new MarkingItemDataModel(x));
        }

        private List<MenuItem> _printItems;

        public List<MenuItem> PrintingLabels
        {
            // Built once and cached; the lambdas read List when they run, so later list rebuilds
            // take effect without recreating the menu items.
            get { return _printItems ?? (_printItems =
MarkingHelper.GetPrintingLabelsList(d => PrintLabelHelper.PrintAllLabels(d, List), ds => List != null && List.Any())); }
        }

        /// <summary>
        /// When the session has a last exchange document, its state decides and IsLocked is
        /// ignored. Example: IsLocked true, IsHide false, state Correct gives true. With no
        /// exchange document, the session must be neither locked nor hidden.
        /// </summary>
        private bool CanEdit()
        {
            // The state becomes null when there is no exchange document, which selects the
            // lock-based branch below.
            var lastExchangeDocumentState = _session.LastExchangeDocument == null ? (MarkirovkaExchangeDocumentStates?)null : _session.LastExchangeDocument.State;
            if (lastExchangeDocumentState.HasValue)
                return !_session.IsHide && (lastExchangeDocumentState == MarkirovkaExchangeDocumentStates.BlockNotApplied ||
                    lastExchangeDocumentState == MarkirovkaExchangeDocumentStates.Correct ||
                    lastExchangeDocumentState == MarkirovkaExchangeDocumentStates.NonCorrect);
            return !_session.IsLocked && !_session.IsHide;
        }

        private void AddMarkedItem()
        {
            var exciseViewModel = ViewModelLocator.Instance.Get<KizSelectViewModel>();
            // Left out of the offered tags are those not marked, those marked but flagged false in
            // GISM, and those already tied to any marking item.
            var kizCollection = _database.KIZEntities
                .Where(k => k.IsMarked == false || k.IsMarkedInGISM.HasValue && k.IsMarkedInGISM.Value == false || 
                    _database.MarkingItems.Any(m=> m.KIZEntity == k));
            // The loop below reads SelectedKizes once this call returns.
            exciseViewModel.ShowDialogForMarked(ViewCore, kizCollection, null);
            foreach (var kiz in exciseViewModel.SelectedKizes)
            {
                // A tag without an owner is skipped because the new item is built from the owner's
                // DressModel.
                if (kiz.Owner == null)
                    continue;

                // Only the concrete Entity Framework MarkingManager is used; with any other
                // manager type every selected tag is skipped without a message.
                var markingManager = _database.DatabaseManagerFactory.MarkingManager as Managers.EntityFramework.MarkingManager;
                if (markingManager == null)
                    continue;
                var markingItem = new MarkingItem(kiz, kiz.Owner.DressModel);
                markingManager.AddToMovementsAndSession(_session, markingItem);
            }
            // The List setter already raises List after UpdateList, so this second notification
            // repeats it.
            UpdateList();
            RaisePropertyChanged(() => List);
        }

        private void RemoveSelectedMarkedItem()
        {
            // Without a selection nothing is deleted, but the list is still rebuilt.
            if (SelectedMarkedItem != null && SelectedMarkedItem.Item != null)
            {
                // The item is removed from the session's collection and from the database set
                // before saving, so both views of the data agree.
                _session.MarkingItems.Remove(SelectedMarkedItem.Item);
                _database.MarkingItems.Remove(SelectedMarkedItem.Item);
                _database.SaveChangeAndRejectInvalidChanges(true, false);
            }
            UpdateList();
            RaisePropertyChanged(() => List);
        }
    }
}
