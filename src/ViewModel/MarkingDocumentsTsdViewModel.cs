using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Marking;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Loads the marking documents of the data-collection terminal from the terminal database
    /// chosen in the settings; each valid document becomes a marking document, which can be opened.
    /// </summary>
    public class MarkingDocumentsTsdViewModel : DialogViewModel<IMarkingDocumentsTsd>
    {
        private readonly Services.IDatabase _database;
        private readonly IImportTsdMarkingDocumentService _importService;
        private readonly IMessageService _messageService;
        private IList<MarkingSession> _documents = new List<MarkingSession>();
        private MarkingSession _selectedDocument;

        public MarkingDocumentsTsdViewModel(IMarkingDocumentsTsd view, Services.IDatabase database,
            IImportTsdMarkingDocumentService importService, IMessageService messageService)
            : base(view)
        {
            _database = database;
            _importService = importService;
            _messageService = messageService;
            ImportCommand = new RelayCommand(Import);
            OpenCommand = new RelayCommand(Open, () => SelectedDocument != null);
        }

        /// <summary>
        /// База терминала сбора данных, из которой загружаются документы.
        /// </summary>
        public string ConnectionString
        {
            get { return KIZSettings.Instance.MobileSmartsConnectionString; }
        }

        /// <summary>
        /// Документы маркировки, созданные последней загрузкой.
        /// </summary>
        public IList<MarkingSession> Documents
        {
            get { return _documents; }
            private set
            {
                _documents = value;
                RaisePropertyChanged("Documents");
            }
        }

        public MarkingSession SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                _selectedDocument = value;
                RaisePropertyChanged("SelectedDocument");
            }
        }

        public ICommand ImportCommand { get; }

        public ICommand OpenCommand { get; }

        internal void ShowDialog()
        {
            Documents = new List<MarkingSession>();
            RaisePropertyChanged("ConnectionString");
            ShowAsTrainDialog(null, null, "Документы маркировки ТСД");
        }

        private void Import()
        {
            if (string.IsNullOrEmpty(ConnectionString))
            {
                _messageService.ShowWarning("Не выбрана база терминала сбора данных. Укажите её в настройках.");
                return;
            }

            // The service tells the result of each document in the notifications; the documents
            // it saved are the sessions that were not there before.
            var before = _database.MarkingSessions.ToList();
            _importService.Import();
            Documents = _database.MarkingSessions.Except(before).ToList();
        }

        private void Open()
        {
            ViewModelLocator.Instance.GetInstance<MarkingPositionsViewModel>().ShowAsMain(SelectedDocument);
        }
    }
}
