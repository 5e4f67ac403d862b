/*
 * Lists move documents taken straight from the moves manager's MovesList, with commands to create,
 * open and delete them. New and Select resolve MovesDocumentViewModel from the locator and show
 * it, without a document for a new one or with the chosen document. Delete first asks
 * DocumentsHelper.CanEditDocument. If that refuses, it shows an error that a document already sent
 * to the marking system cannot be deleted. Otherwise it asks the user to confirm, warning that the
 * document's positions go back to the warehouse.
 */
using System.Collections.Generic;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.WPF.DataModels.Moves;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Moves
{
    public class MovesDocumentListViewModel : ViewModelBase<IMovesDocumentListView>
    {
        private readonly IMovesManager _movesManager;

        private readonly IMessageService _messageService;

        private ICommand _selectCommand;

        private ICommand _deleteCommand;

        private ICommand _newCommand;

        private string _searchText;

        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                if (ReferenceEquals(_selectCommand, value)) return;

                _selectCommand = value;

                RaisePropertyChanged(() => SelectCommand);
            }
        }

        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (ReferenceEquals(_deleteCommand, value)) return;

                _deleteCommand = value;

                RaisePropertyChanged(() => DeleteCommand);
            }
        }

        public ICommand NewCommand
        {
            get { return _newCommand; }
            set
            {
                if (ReferenceEquals(_newCommand, value)) return;

                _newCommand = value;

                RaisePropertyChanged(() => NewCommand);
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // The == operator on strings compares ordinally, matching the ordinal checks used
                // in the other list view models.
                if (_searchText == value)
                    return;

                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        /// <summary>
        /// Exposes the manager's list without a wrapper. This class raises no DocumentItems
        /// notification after a delete, so the view's refresh depends on the list itself.
        /// </summary>
        public IEnumerable<MoveDocument> DocumentItems
        {
            get { return _movesManager.MovesList; }
        }

        public MovesDocumentListViewModel(IMovesDocumentListView view, IMovesManager moves, IMessageService messageService)
            : base(view)
        {
            _messageService = messageService;

            _movesManager = moves;
            NewCommand = new RelayCommand(NewDocument);
            SelectCommand = new RelayCommand<MoveDocument>(SelectDocument);
            DeleteCommand = new RelayCommand<MoveDocument>(DeleteDocument);
        }

        private void DeleteDocument(MoveDocument obj)
        {
            // The editability check comes before the confirmation, so a document that cannot be
            // edited never reaches the question.
            if (!DocumentsHelper.CanEditDocument(obj))
            {
                _messageService.ShowError(ViewCore, "Невозможно удалить документ, который был отправлен в систему «Маркировка»!");
                return;
            }

            // The manager deletes the document only when the user answers Yes; No leaves it
            // unchanged.
            if (_messageService.ShowYesNoQuestion(ViewCore, "Все позиции документа будут возвращены на склад! Продолжить удаление документа?"))
                _movesManager.DeleteDocument(obj);
        }

        private void SelectDocument(MoveDocument obj)
        {
            // A null parameter, for example when no row is selected, opens nothing.
            if (obj == null)
                return;

            ViewModelLocator.Instance.GetInstance<MovesDocumentViewModel>().ShowAsMain(obj);
        }

        private void NewDocument()
        {
            // Calling ShowAsMain with no document opens the editor for a new one.
            ViewModelLocator.Instance.GetInstance<MovesDocumentViewModel>().ShowAsMain();
        }
    }
}
