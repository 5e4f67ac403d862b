/*
 * Builds a table of dress models to publish to GS1 for a chosen date and lets the user choose rows
 * from it. Every change of Date rebuilds Lines from the Excel service template, with one row per
 * listed model. It also records in _rowDressModelLink which model each row came from. SelectedRows
 * holds the chosen row views, and its CollectionChanged event keeps IsSelection current.
 * PublishAllModels maps the selected rows back to their models and hands them, with the date, to
 * ProcessGtinOnlineViewModel.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using System.Waf.Applications;
    using System.Waf.Applications.Services;
    using System.Windows.Input;

    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;

    using GalaSoft.MvvmLight.Command;

    public class PublicAllModelsViewModel : DialogViewModel<IPublicAllModels>
    {
        public PublicAllModelsViewModel(
            IPublicAllModels view,
            IGS1ExchangeService gs1ExchangeService,
            IGS1ExcelService gs1ExcelService,
            IDatabase dataBase,
            IMessageService messageService)
            : base(view)
        {
            _gs1ExchangeService = gs1ExchangeService;
            _gs1ExcelService = gs1ExcelService;
            _database = dataBase;
            _messageService = messageService;

            this.PublishAllModelsCommand = new RelayCommand(this.PublishAllModels);
            _models = new List<DressModel>();
            // Keyed by DataRow reference; 512 is only the initial capacity of the dictionary.
            _rowDressModelLink = new Dictionary<DataRow, DressModel>(512);

            this.SelectedRows = new ExtendedObservableCollection<DataRowView>();
            // IsSelection is computed from this collection, so each change to it must raise
            // IsSelection.
            this.SelectedRows.CollectionChanged += SelectedRows_CollectionChanged;

            // _datePublish starts at default(DateTime), so assigning Now counts as a change and
            // the setter runs UpdateLines. That is what builds Lines before the selection below is
            // filled.
            this.Date = DateTime.Now;
            this.SelectedRows.Clear();
            // All rows start selected; with no template table Lines is null and nothing is
            // selected.
            if (this.Lines != null)
            {
                this.SelectedRows.AddRange(this.Lines.DefaultView.Cast<DataRowView>());
            }
        }

        #region Form fields

        public DateTime Date
        {
            get
            {
                return _datePublish;
            }

            set
            {
                if (DateTime.Equals(_datePublish, value))
                {
                    return;
                }

                var before = _datePublish;
                _datePublish = value;
                this.RaisePropertyChanged("Date");

                if (before != _datePublish)
                {
                    // Each date change discards the previous table and link map and builds new
                    // ones, because the row contents depend on the date.
                    this.UpdateLines();
                }
            }
        }

        public DataTable Lines
        {
            get
            {
                return this._lines;
            }

            set
            {
                if (object.Equals(this._lines, value))
                {
                    return;
                }

                this._lines = value;
                this.RaisePropertyChanged("Lines");
            }
        }

        public ExtendedObservableCollection<DataRowView> SelectedRows
        {
            get
            {
                return this._selectedRows;
            }

            set
            {
                if (object.ReferenceEquals(this._selectedRows, value))
                {
                    return;
                }

                this._selectedRows = value;
                this.RaisePropertyChanged("IsSelection");
                this.RaisePropertyChanged("SelectedRows");
            }
        }

        public bool IsSelection
        {
            get
            {
                // False when the collection is null or empty.
                return this.SelectedRows != null && this.SelectedRows.Count > 0;
            }
        }

        private void SelectedRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsSelection");
        }

        #endregion

        #region Commands

        public ICommand PublishAllModelsCommand
        {
            get
            {
                return this._publishAllModelsCommand;
            }

            set
            {
                if (object.Equals(this._publishAllModelsCommand, value))
                {
                    return;
                }

                this._publishAllModelsCommand = value;
                this.RaisePropertyChanged("PublishAllModelsCommand");
            }
        }

        #endregion

        #region Dialog

        /// <summary>
        /// The callbacks and title text are handed to ShowAsTrainDialog, which controls how the
        /// dialog is shown.
        /// </summary>
        internal void ShowDialog()
        {
            this.ShowAsTrainDialog(
                this.ResultShowDialog,
                this.CancelShowDialog,
                "Опубликовать все модели в ГС1");
        }

        private void ResultShowDialog()
        {
        }

        private void CancelShowDialog()
        {
        }

        private void ErrorShowDialog(string msg)
        {
        }

        #endregion Dialog

        #region Methods

        /// <summary>
        /// Refills _models from the current selection before every publish. The same list instance
        /// is passed each time, together with the current Date.
        /// </summary>
        private void PublishAllModels()
        {
            this.UpdateChoosedModels();
            var gtinPublishVm = ViewModelLocator.Instance.GetInstance<ProcessGtinOnlineViewModel>();

            gtinPublishVm.PublishModels(_models, this.Date);
        }

        /// <summary>
        /// Обновление списка для публикации
        /// </summary>
        private void UpdateLines()
        {
            _rowDressModelLink.Clear();

            // Lines is replaced by a new template table on every call. If the service returns
            // null, Lines stays null and the link map stays empty.
            this.Lines = _gs1ExcelService.GetDataTableFromTemplate(new[] { -1 });

            if (null != this.Lines)
            {
                // Only models that are not hidden and not FromGism are listed. ToList takes a
                // snapshot of them before any rows are built.
                var dressModels = _database.FilteredDressModels.Where(dm => !dm.IsHide && !dm.FromGism).ToList();

                foreach (var dressModel in dressModels)
                {
                    var dataRow = this.Lines.NewRow();

                    // The row joins the table only when the service reports success, but its link
                    // is recorded either way. Rows that were not added never appear in the
                    // DefaultView, so they can never be selected.
                    if (_gs1ExcelService.DressModelWithGtinToDataRow(dressModel, ref dataRow, this.Date))
                    {
                        this.Lines.Rows.Add(dataRow);
                    }

                    _rowDressModelLink.Add(dataRow, dressModel);
                }
            }
        }

        /// <summary>
        /// Looks up each selected view's underlying DataRow in _rowDressModelLink. The rows must
        /// come from the current Lines table, because the map is cleared on every rebuild. A row
        /// from an earlier table is not found, and the indexer throws KeyNotFoundException.
        /// </summary>
        private void UpdateChoosedModels()
        {
            _models.Clear();

            foreach (DataRowView selectedRow in this.SelectedRows)
            {
                _models.Add(_rowDressModelLink[selectedRow.Row]);
            }
        }

        #endregion Methods

        /// <summary>
        /// Дата публикации моделей
        /// </summary>
        private DateTime _datePublish;        

        #region Field default

        private DataTable _lines;

        private ExtendedObservableCollection<DataRowView> _selectedRows;

        private ICommand _publishAllModelsCommand;

        #endregion

        private List<DressModel> _models;

        private Dictionary<DataRow, DressModel> _rowDressModelLink;

        private IGS1ExchangeService _gs1ExchangeService;

        private IGS1ExcelService _gs1ExcelService;
        private IDatabase _database;
        private IMessageService _messageService;
    }
}
