/*
 * Shows the fur dress models that are in stock and not hidden as rows of a DataTable, filtered by
 * whether they have a GTIN, and exports that table to an Excel file or to a chosen Mobile Smarts
 * instance. ShowTrainDialog must run first. It picks a GS1 Excel service, loads the table's
 * columns from that service's template, reads the activation date and then fills the rows. After
 * that, changing any filter, the date or ExportToTSD clears the table and rebuilds it through
 * FillTemplate. Both export commands hand the same Lines table to an ExportNomenclatureService
 * subclass, and ExportAt runs the export and reports the result.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.Infrastructure;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.Services;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class ExportDressModelsViewModel : ViewModel<IExportDressModels>
    {
        /// <summary>
        /// Service that FillTemplate and DressModelToDataRow use. It stays null until
        /// DetermineGs1ExcelService assigns one of the two fields below.
        /// </summary>
        IGS1ExcelService _gs1ExcelService;
        /// <summary>
        /// Both candidate services are built when the object is created, before the constructor
        /// body runs.
        /// </summary>
        IGS1ExcelService _gs1ExcelService_AtLocator = ViewModelLocator.Instance.GetInstance<IGS1ExcelService>();
        IGS1ExcelService _gs1ExcelService_OldTemplate = new GS1ExcelService(ViewModelLocator.Instance.GetInstance<IDatabase>());
        private bool _needGtin;
        /// <summary>
        /// The default filter lists only models without a GTIN, matching ExportToTSD starting as
        /// false.
        /// </summary>
        private bool _noNeedGtin = true;
        private bool _allModels;
        private IDatabase _database;
        private readonly IShowContentService _showContentService;
        private DateTime? _selectedDate;
        private bool _exportToTsd;

        public ExportDressModelsViewModel(IExportDressModels view, IShowContentService showContentService) : base(view)
        {
            _showContentService = showContentService;
            _database = ViewModelLocator.Instance.Database;
            // _exportToTsd is already false, so this setter returns at once and nothing is filled
            // here.
            ExportToTSD = false;
            ExportCommand = new RelayCommand(ExportToExcel);
            ExportToMobileSmartsCommand = new RelayCommand(ExportToMobilSmarts);
            ReloadMobileSmartsCommand = new RelayCommand(ReloadMobileSmartsInstance);
            CanSetDate = true;
            // The manager supplies the instance list for ReloadMobileSmartsInstance. The list
            // starts empty until that command runs.
            _managerMS_Apps = new AppsManager();
            MobileSmartsInstanceList = new ObservableCollection<AppInstance>();
        }

        public ICommand ExportCommand
        {
            get { return exportCommand; }
            set
            {
                if (exportCommand == value) return;
                exportCommand = value;
                RaisePropertyChanged("ExportCommand");
            }
        }

        public ICommand ExportToMobileSmartsCommand
        {
            get { return exportToMobileSmartsCommand; }
            set
            {
                if (exportToMobileSmartsCommand == value) return;
                exportToMobileSmartsCommand = value;
                RaisePropertyChanged("ExportToMobileSmartsCommand");
            }
        }

        public ICommand ReloadMobileSmartsCommand
        {
            get { return reloadMobileSmartsCommand; }
            set
            {
                if (reloadMobileSmartsCommand == value) return;
                reloadMobileSmartsCommand = value;
                RaisePropertyChanged("ReloadMobileSmartsCommand");
            }
        }

        public DataTable Lines
        {
            get { return lines; }
            set
            {
                if (lines == value) return;
                lines = value;
                RaisePropertyChanged("Lines");
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                if (string.Equals(status, value, StringComparison.Ordinal)) return;
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        public bool CanExport
        {
            get { return canExport; }
            set
            {
                if (canExport == value) return;
                canExport = value;
                RaisePropertyChanged("CanExport");
            }
        }

        public bool CanSetDate
        {
            get { return _canSetDate; }
            set
            {
                if (_canSetDate == value) return;
                _canSetDate = value;
                RaisePropertyChanged("CanSetDate");
            }
        }

        /// <summary>
        /// The three filter flags are not kept mutually exclusive here. Each change only refills
        /// the table, and FillTemplate reads only IsNeedGtin and IsNoNeedGtin.
        /// </summary>
        public bool IsNeedGtin
        {
            get { return _needGtin; }
            set
            {
                if (_needGtin == value) return;
                _needGtin = value;
                RaisePropertyChanged("IsNeedGtin");
                FillTemplate();
            }
        }

        public bool IsNoNeedGtin
        {
            get { return _noNeedGtin; }
            set
            {
                if (_noNeedGtin == value) return;
                _noNeedGtin = value;
                RaisePropertyChanged("IsNoNeedGtin");
                FillTemplate();
            }
        }

        /// <summary>
        /// This flag never enters the row filter itself. Setting it only triggers a refill, so all
        /// models appear when the other two flags are false.
        /// </summary>
        public bool IsAllNeedGtin
        {
            get { return _allModels; }
            set
            {
                if (_allModels == value) return;
                _allModels = value;
                RaisePropertyChanged("IsAllNeedGtin");
                FillTemplate();
            }
        }

        public DateTime? SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                if (_selectedDate == value) return;
                _selectedDate = value;
                RaisePropertyChanged("SelectedDate");
                FillTemplate();
            }
        }

        /// <summary>
        /// A date is only required for the Excel export. In TSD mode FillTemplate runs without one
        /// and uses the current time.
        /// </summary>
        public bool NeedDate
        {
            get { return !ExportToTSD; }
        }

        /// <summary>
        /// Turning TSD export on selects only models that have a GTIN. Turning it off selects only
        /// models without one. The table is refilled as choosing a filter does.
        /// </summary>
        public bool ExportToTSD
        {
            get { return _exportToTsd; }
            set
            {
                if (_exportToTsd == value) return;
                _exportToTsd = value;
                RaisePropertyChanged("NeedDate");
                RaisePropertyChanged("ExportToTSD");
                // Each assignment that changes a flag runs FillTemplate, so one toggle can rebuild
                // the table twice.
                IsNeedGtin = value;
                IsNoNeedGtin = !value;
            }
        }

        public string Title
        {
            // For example, if the fixed caption plus the file name is 90 characters long, the
            // title shows the first 70 followed by "...".
            get { return Truncate("Экспорт моделей в Excel файл" + FileName, 70); }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                if (string.Equals(fileName, value, StringComparison.Ordinal)) return;
                fileName = value;
                RaisePropertyChanged("Title");
                RaisePropertyChanged("FileName");
            }
        }

        public ObservableCollection<AppInstance> MobileSmartsInstanceList
        {
            get { return mobileSmartsInstanceList; }
            private set
            {
                if (mobileSmartsInstanceList == value) return;
                mobileSmartsInstanceList = value;
                RaisePropertyChanged("MobileSmartsInstanceList");
            }
        }

        public AppInstance CurrentInstance
        {
            get
            {
                return _currentInstance;
            }
            set
            {
                if (_currentInstance == value)
                {
                    return;
                }
                _currentInstance = value;
                RaisePropertyChanged("CurrentInstance");
                // Every change is persisted straight away, so the selection is restored after the
                // next reload. A null instance clears the stored connection string.
                KIZSettings.Instance.MobileSmartsConnectionString = _currentInstance == null ? null : _currentInstance.ConnectionString;
                KIZSettings.Instance.Save();
            }
        }

        public static string Truncate(string value, int maxChars)
        {
            // The suffix is added after cutting, so a truncated result is maxChars + 3 characters
            // long.
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        private void FillTemplate()
        {
            try
            {
                CursorHelper.SetWaitCursor();
                // Without a date in Excel mode the method does nothing, and the existing rows and
                // CanExport are left as they are.
                if (!NeedDate || SelectedDate.HasValue)
                {
                    // Export stays disabled while the table is rebuilt, and it is re-enabled only
                    // if the loop finishes without throwing.
                    CanExport = false;
                    Lines.Rows.Clear();

                    var dressModels = _database.Remains
                        .Where(r => !r.DressModel.IsHide)
                        .Select(r => r.DressModel);
                    int iCount = 0;
                    // The Start and Stop calls bracket the whole loop so the service can reuse the
                    // TNVED lookups it finds across all models in one pass.
                    _gs1ExcelService.StartCashFirstFindedTnved();

                    foreach (DressModel dressModel in dressModels)
                    {
                        // A model passes when each set flag is met. IsNeedGtin requires a
                        // non-empty GTIN and IsNoNeedGtin requires an empty one. With both false,
                        // every model passes.
                        if ((!IsNeedGtin || !String.IsNullOrEmpty(dressModel.GTIN)) && (!IsNoNeedGtin || String.IsNullOrEmpty(dressModel.GTIN)))
                        {
                            DataRow row = Lines.NewRow();
                            // If a model fails to convert, its row is dropped and not counted, so
                            // iCount can be smaller than the number of models that passed the
                            // filter.
                            if (DressModelToDataRow(dressModel, ref row, SelectedDate.HasValue ? SelectedDate.Value : DateTime.Now))
                            {
                                Lines.Rows.Add(row);
                                iCount++;
                            }
                        }
                    }
                    _gs1ExcelService.StopCashFirstFindedTnved();

                    CanExport = true;
                    Status = String.Format("Заполнено {0} строк", iCount);
                }
            }
            catch (Exception e)
            {
                // Errors are shown in a message box, not rethrown, and the finally block always
                // restores the cursor.
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, e.Message);
            }
            finally
            {
                CursorHelper.ResetCursor();
            }
        }

        public void ReloadMobileSmartsInstance()
        {
            // The list is rebuilt in place so that bindings to the same ObservableCollection see
            // the change.
            MobileSmartsInstanceList.Clear();
            foreach (var appInstance in _managerMS_Apps.GetAppInstances(true))
            {
                MobileSmartsInstanceList.Add(appInstance);
            }
            // After the reload the saved selection is matched again by connection string against
            // the new instances.
            SetCurrentMS_Instance(KIZSettings.Instance.MobileSmartsConnectionString);
        }
        private void SetCurrentMS_Instance(string connectionString)
        {
            AppInstance findedInstance = null;
            if (!String.IsNullOrEmpty(connectionString))
            {
                // The match is an exact, case-sensitive string comparison, and the first match
                // wins.
                findedInstance = MobileSmartsInstanceList.Where(ai => ai.ConnectionString == connectionString).FirstOrDefault();
            }
            // If nothing matches, CurrentInstance keeps its previous value, which may be an object
            // that is no longer in the list.
            if (findedInstance != null)
                CurrentInstance = findedInstance;
        }

        private void ExportToExcel()
        {
            var exportController = new ExportToExcelFileService();
            // The service is chosen again at export time, so the current ExportToTSD value decides
            // which template service the exporter gets.
            DetermineGs1ExcelService();
            exportController.GS1_ExcelService = _gs1ExcelService;
            ExportAt(exportController);
        }

        /// <summary>
        /// CurrentInstance has to be selected first; without one nothing is exported.
        /// </summary>
        private void ExportToMobilSmarts()
        {
            if (CurrentInstance == null)
                return;
            var exportController = new ExportToMobileSmartsService();
            exportController.DbId = CurrentInstance.Id;
            ExportAt(exportController);
        }
        /// <summary>
        /// Shared by both export targets. It passes the current table and TSD flag to the exporter,
        /// then reports success or the exception message.
        /// </summary>
        private void ExportAt(ExportNomenclatureService exportController)
        {
            try
            {
                exportController.Source = Lines;
                exportController.IsTSDExport = ExportToTSD;
                CanExport = false;
                CursorHelper.SetWaitCursor();
                exportController.Export();
                Status = "Экспортировано успешно!";
                CanExport = true;
                // After a successful export the date can no longer be changed. No code in this
                // class sets CanSetDate back to true.
                CanSetDate = false;

                // The count comes from the table as exported, not from the last FillTemplate
                // status.
                ViewModelLocator.Instance.Get<IMessageService>().ShowMessage(ViewCore, "Экспортирование " + Lines.Rows.Count + " записей завершено!");
            }
            catch (Exception e)
            {
                CanExport = true;
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, e.Message);
            }
            finally
            {
                CursorHelper.ResetCursor();
            }
        }

        internal void ShowTrainDialog()
        {
            // The service has to be chosen before the template is read, because the template and
            // activation date come from it.
            DetermineGs1ExcelService();
            try
            {
                CursorHelper.SetWaitCursor();
                // With -1 passed, the service returns the template's table layout. The rows are
                // added later by FillTemplate.
                Lines = _gs1ExcelService.GetDataTableFromTemplate(-1);
            }
            catch (Exception e)
            {
                ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, e.Message);
            }
            finally
            {
                CursorHelper.ResetCursor();
            }
            // The backing field is written directly so that the setter does not fill the table
            // before the view is shown. The explicit FillTemplate call below then fills it once.
            _selectedDate = _gs1ExcelService.GetGTINActivationDate();
            _showContentService.ShowAsMain(ViewCore, "Экспорт моделей");
            FillTemplate();
        }

        private void DetermineGs1ExcelService()
        {
            // TSD mode uses the directly constructed service over the database. Otherwise the
            // instance registered in ViewModelLocator is used.
            if (ExportToTSD)
                _gs1ExcelService = _gs1ExcelService_OldTemplate;
            else
                _gs1ExcelService = _gs1ExcelService_AtLocator;
        }

        /// <summary>
        /// Writes model fields into fixed column indexes itself, trimming and cutting each text
        /// value through CutString. Any exception is logged and reported as false.
        /// </summary>
        private bool DressModelToDataRow_old(DressModel dressModel, ref DataRow row, DateTime dtPublication)
        {
            try
            {
                // The date is written as a short date string in the current culture.
                row[4] = dtPublication.ToShortDateString();
                row[2] = CutString(2, String.Format("AlnotorID={0}", dressModel.ID));
                row[NomenclatureIndexes.COLUMN_GTIN] = dressModel.GTIN;
                row[5] = CutString(5, dressModel.CorrectFullName);

                // A model without a label name is rejected here, before the remaining columns are
                // written.
                if (String.IsNullOrEmpty(dressModel.LabelName.Name))
                {
                    Log.Write(String.Format("У модели с ид ='{0}' не задано полное наименование.", dressModel.ID));
                    return false;
                }
                row[6] = CutString(6, dressModel.LabelName.Name);
                if (ExportToTSD)
                {
                    if (String.IsNullOrEmpty(dressModel.FullName))
                    {
                        row[5] = CutString(5, dressModel.CorrectFullName);
                    }
                    else
                    {
                        row[5] = CutString(5, dressModel.FullName);
                    }
                }
                row[7] = CutString(7, dressModel.BrandName.Name);
                row[8] = CutString(8, dressModel.Manufacturer.Name);
                row[9] = CutString(9, dressModel.Country.GS1Value);
                row[12] = CutString(12, dressModel.Size.Name);
                // The fur column joins the main fur and the other furs, then cuts the result to 30
                // characters.
                row[14] = CutString(14, GetFurType(dressModel.MainFur.Name, dressModel.OtherFurs));
                row[15] = GetBoolean(dressModel.Painted);
                row[16] = CutString(16, dressModel.ModelName);
                row[17] = CutString(17, dressModel.Color.Name);
                row[18] = CutString(18, GetSex(dressModel.Sex));
                row[10] = GetTNVED(dressModel.MainFur.Name);
                row[25] = dressModel.SleeveType?.GS1Value;
                row[26] = dressModel.CollarType?.GS1Value;
                row[27] = CutString(27, dressModel.Declaration.Name);
                if (dressModel.DeclarationDate.HasValue)
                {
                    row[30] = dressModel.DeclarationDate.Value.ToShortDateString();
                }
                else
                {
                    // When there is no declaration date, the column gets the "no" word from
                    // GetBoolean instead of a date.
                    row[30] = GetBoolean(false);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Write("DressModelToDataRow", e);
                return false;
            }
        }

        /// <summary>
        /// The GS1 service fills the row. This method then applies the TSD name rule and rejects
        /// models that have no label name.
        /// </summary>
        private bool DressModelToDataRow(DressModel dressModel, ref DataRow row, DateTime dtPublication)
        {
            try
            {
                // The service's result is kept and returned only if the label-name check below
                // passes.
                bool toRet = _gs1ExcelService.DressModelWithGtinToDataRow(dressModel, ref row, dtPublication);
                if (ExportToTSD)
                {
                    // In TSD mode the name column is overwritten. FullName is preferred,
                    // CorrectFullName is the fallback, and either is cut to 80 characters.
                    if (String.IsNullOrEmpty(dressModel.FullName))
                    {
                        row[5] = CutString(5, dressModel.CorrectFullName);
                    }
                    else
                    {
                        row[5] = CutString(5, dressModel.FullName);
                    }
                }
                // This check runs after the row has been written, but a false result keeps the
                // caller from adding the row.
                if (String.IsNullOrEmpty(dressModel.LabelName.Name))
                {
                    Log.Write(String.Format("У модели с ид ='{0}' не задано полное наименование.", dressModel.ID));
                    return false;
                }
                return toRet;
            }
            catch (Exception e)
            {
                Log.Write("DressModelToDataRow", e);
                // A failure for one model is only logged, so FillTemplate continues with the next
                // model.
                return false;
            }
        }
        
        private TNVED GetTNVED(string strFurType)
        {
            // Fur types are matched by exact name, and a fur with no matching type gives a null
            // TNVED.
            FurType type = _database.FurTypes.FirstOrDefault(x => x.Name == strFurType);
            if (type == null)
                return null;
            return type.TNVED;
        }

        private string GetFurType(string strMainFur, System.Collections.Generic.IEnumerable<IDirectoryItemBase> listOthers)
        {
            // For example, main fur "Mink" with others "Fox" and "Sable" gives "Mink+Fox+Sable". A
            // null main fur starts the builder empty.
            var strFurType = new StringBuilder(strMainFur);
            if (listOthers != null)
            {
                foreach (var fur in listOthers)
                {
                    strFurType.AppendFormat("+{0}", fur.Name);
                }
            }
            return strFurType.ToString();
        }

        private string GetBoolean(bool fValue)
        {
            // Returns the fixed words for yes and no used in the exported columns.
            return fValue ? "ДА" : "НЕТ";
        }

        private string GetSex(Sex sex)
        {
            // Male and Female each get their own fixed label. Every other Sex value falls to the
            // third label.
            switch (sex)
            {
                case Sex.Male:
                    return "<1200000001> МУЖСКОЙ";
                case Sex.Female:
                    return "<1200000002> ЖЕНСКИЙ";
                default:
                    return "<1200000004> БЕЗ УКАЗАНИЯ ПОЛА";
            }
        }
        public string CutString(int column, string value)
        {
            // Null is treated as an empty string, so callers can pass missing names without
            // checking them.
            if (value == null)
                value = "";
            int iLimit=0;
           // Only the listed columns have a limit. Any other column gets the value back unchanged
           // and untrimmed.
           switch (column)
           {
               case 2:
                   iLimit = 128;
                   break;
               case 3:
                   iLimit = 50;
                   break;
               case 5:
                   iLimit = 80;
                   break;
               case 6:
                   iLimit = 1024;
                   break;
               case 8:
               case 12:
                    iLimit = 70;
                    break;
                case 7:
                case 16:
                   iLimit = 128;
                   break;
               case 14:
                   iLimit = 30;
                   break;
               case 17:
                   iLimit = 80;
                   break;
               case 27:
               case 29:
                   iLimit = 256;
                   break;
               default:
                   return value;
           }
            if (iLimit == 0)
                return value;
            // Listed columns are trimmed before the length check. For column 14, a 40-character
            // value with surrounding spaces is trimmed to 40 characters and then cut to 30.
            value = value.Trim();
            if (value.Length <= iLimit)
            return value;
            return value.Substring(0, iLimit);
        }

        ICommand exportCommand;
        ICommand exportToMobileSmartsCommand;
        ICommand reloadMobileSmartsCommand;
        /// <summary>
        /// This table holds the export rows. ShowTrainDialog creates it, FillTemplate refills it
        /// and ExportAt reads it.
        /// </summary>
        DataTable lines;
        string status;
        bool canExport;
        bool _canSetDate;
        string fileName;
        ObservableCollection<AppInstance> mobileSmartsInstanceList;
        /// <summary>
        /// This is the selected Mobile Smarts instance. Its connection string is mirrored into
        /// KIZSettings by the CurrentInstance setter.
        /// </summary>
        AppInstance _currentInstance;
        private AppsManager _managerMS_Apps;
    }
}
