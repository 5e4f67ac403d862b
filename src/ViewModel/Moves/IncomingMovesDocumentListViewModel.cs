/*
 * Lists incoming move documents that stay in step with the moves manager's IncomingMovesList. A
 * SynchronizingCollection wraps each document in a data model. GetIncomings runs an exchange with
 * GISM through a service resolved at call time and then re-raises DocumentItems. Selecting a
 * document opens its own view model and hands it UpdateDocumentsList as a callback, which also
 * re-raises DocumentItems so bindings re-read the collection.
 */
using System.Waf.Applications;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract.Moves;
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Ninject;
using Alnotor.RFID.KIZ.WPF.DataModels.Moves;
using Alnotor.RFID.KIZ.WPF.Managers;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Moves
{
    public class IncomingMovesDocumentListViewModel : ViewModelBase<IIncomingMovesDocumentListView>
    {
        private readonly IMovesManager _movesManager;

        private SynchronizingCollection<IncomingMoveDocumentDataModel, IncomingMoveDocument> _docs;

        private ICommand _selectCommand;

        private ICommand _getIncomingsCommand;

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

        public ICommand GetIncomingsCommand
        {
            get { return _getIncomingsCommand; }
            set
            {
                if (ReferenceEquals(_getIncomingsCommand, value)) return;

                _getIncomingsCommand = value;

                RaisePropertyChanged(() => GetIncomingsCommand);
            }
        }

        private string _searchText;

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

        public IEnumerable<IncomingMoveDocumentDataModel> DocumentItems
        {
            get { return _docs; }
        }

        public IncomingMovesDocumentListViewModel(IIncomingMovesDocumentListView view, IMovesManager moves)
            : base(view)
        {
            _movesManager = moves;

            GetIncomingsCommand = new RelayCommand(GetIncomings);
            SelectCommand = new RelayCommand<IncomingMoveDocumentDataModel>(SelectDocument);

            // The collection mirrors the manager's list and creates one
            // IncomingMoveDocumentDataModel per document. DocumentItems always returns this same
            // instance.
            _docs = new SynchronizingCollection<IncomingMoveDocumentDataModel, DB.MoveCommits.IncomingMoveDocument>(_movesManager.IncomingMovesList,
                d => new IncomingMoveDocumentDataModel(d));
        }

        private void SelectDocument(IncomingMoveDocumentDataModel obj)
        {
            // A null parameter, for example when no row is selected, opens nothing.
            if (obj == null)
                return;

            // UpdateDocumentsList is passed as a callback so the opened document can make this
            // list notify its view again.
            ViewModelLocator.Instance.GetInstance<IncomingMovesDocumentViewModel>().ShowAsMain(obj.Item, UpdateDocumentsList);
        }

        private void GetIncomings()
        {
            ViewModelLocator.Instance.GetInstance<IDocumentWhichCanExchangeProcessService>().ExchangeWithGISM();

            // The instance behind DocumentItems does not change, so this notification only makes
            // the bound view re-read it after the exchange.
            RaisePropertyChanged((() => DocumentItems));
        }

        private void UpdateDocumentsList()
        {
            RaisePropertyChanged((() => DocumentItems));
        }
    }
}
