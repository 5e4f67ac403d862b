/*
 * Loads an Excel sheet of garment models into a DataTable for display, lets the user select rows,
 * and imports the selected rows into the database. One of the Show entry points loads the workbook
 * first. After that, rows are added to SelectedLines, either by the user or by the GS1 task
 * overload. Import then hands the work to a thread-pool worker, which validates each row, finds or
 * creates the matching DressModel and template, and merges furs, GTIN, name, manufacturer code and
 * remains. The worker saves once at the end and raises ImportCompleted. Because the worker runs
 * off the UI thread, it changes row cells, row errors, Status and CanImport only through the
 * application dispatcher.
 */
using System;
using System.Linq;
using System.Collections;
using System.Windows.Input;
using System.Threading;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Forms;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using GalaSoft.MvvmLight.Command;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Application = System.Windows.Application;
using Alnotor.RFID.KIZ.WPF.View.Import;
using Alnotor.RFID.KIZ.DB.Helpers;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    /// <summary>
    /// Drives the IImportDressModels view. It holds the loaded table, the current selection and the
    /// import options that the worker thread reads.
    /// </summary>
    public class ImportDressModelsViewModel : ViewModel<IImportDressModels>
    {
        private readonly IShowContentService _showContentService;
        /// <summary>
        /// Resolved from the locator when the field is initialised, not passed in through the
        /// constructor like the other services.
        /// </summary>
        private readonly IGS1ExcelService _gs1ExcelService = ViewModelLocator.Instance.GetInstance<IGS1ExcelService>();
        private readonly IDatabase _database;

        /// <summary>
        /// The next five values are fixed choices offered to the view through the Painted and Sexes
        /// lists.
        /// </summary>
        private const string BOOL_TRUE = "ДА";
        private const string BOOL_FALSE = "НЕТ";
        private const string SEX_MALE = "<1200000001> МУЖСКОЙ";
        private const string SEX_FEMALE = "<1200000002> ЖЕНСКИЙ";
        private const string SEX_UNKNOWN = "<1200000004> БЕЗ УКАЗАНИЯ ПОЛА";

        private static readonly List<string> ListBooleans = new List<string> { BOOL_TRUE, BOOL_FALSE };
        private static readonly List<string> ListSexes = new List<string> { SEX_MALE, SEX_FEMALE, SEX_UNKNOWN };
        /// <summary>
        /// Remembers the user's yes/no answer about adding remains to models that already exist. It
        /// stays null until the first existing model with a positive remains value is imported.
        /// Nothing here resets it, so one answer applies to every later row and every later import
        /// by this instance.
        /// </summary>
        private bool? isAddOST;

        private readonly IRemainsManager _remainsManager;
        /// <summary>
        /// The commands are created here. LoadCommand ignores its parameter and goes through
        /// ShowDialog, which suppresses any failure, including a cancelled file dialog.
        /// </summary>
        public ImportDressModelsViewModel(IImportDressModels view, IShowContentService showContentService, IRemainsManager remainsManager)
            : base(view)
        {
            _remainsManager = remainsManager;
            _showContentService = showContentService;
            Title = "Импорт моделей из Excel файла";

            ImportCommand = new RelayCommand(Import);
            LoadCommand = new RelayCommand(() => ShowDialog(null));
            AddCommand = new RelayCommand(Add);
            _database = ViewModelLocator.Instance.Database;

            // The selection collection is created once, and every change to it refreshes the
            // status line.
            _selected = new ExtendedObservableCollection<DataRowView>();
            _selected.CollectionChanged += Selected_CollectionChanged;
        }

        private void Selected_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Counts against DefaultView, so the total is the number of visible rows. For example,
            // 3 selected rows in a 10-row sheet gives "выбрано 3 из 10". This needs Lines to be
            // loaded already.
            Status = $"Импорт: выбрано {_selected.Count} из {Lines.DefaultView.Count}.";
        }

        private string title;
        /// <summary>
        /// Like every property below, the setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value)) return;
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private ICommand importCommand;
        public ICommand ImportCommand
        {
            get { return importCommand; }
            set
            {
                if (ReferenceEquals(importCommand, value)) return;
                importCommand = value;
                RaisePropertyChanged(nameof(ImportCommand));
            }
        }

        private ICommand loadCommand;
        public ICommand LoadCommand
        {
            get { return loadCommand; }
            set
            {
                if (ReferenceEquals(loadCommand, value)) return;
                loadCommand = value;
                RaisePropertyChanged(nameof(LoadCommand));
            }
        }

        private ICommand addCommand;
        public ICommand AddCommand
        {
            get { return addCommand; }
            set
            {
                if (ReferenceEquals(addCommand, value)) return;
                addCommand = value;
                RaisePropertyChanged(nameof(AddCommand));
            }
        }

        /// <summary>
        /// Stays false until a workbook loads. Import sets it to false while the worker runs, and
        /// the worker's finally block sets it back to true.
        /// </summary>
        private bool canImport = false;
        public bool CanImport
        {
            get { return canImport; }
            set
            {
                if (canImport == value) return;
                canImport = value;
                RaisePropertyChanged(nameof(CanImport));
            }
        }

        /// <summary>
        /// When this is false, the sheet's remains value is never parsed and new models get remains
        /// of 0.
        /// </summary>
        private bool withOST;
        public bool WithOST
        {
            get { return withOST; }
            set
            {
                if (withOST == value) return;
                withOST = value;
                RaisePropertyChanged(nameof(WithOST));
            }
        }

        /// <summary>
        /// When true, models found by GTIN or by name are overwritten from the row, and the row
        /// statuses saying a model was found are not written.
        /// </summary>
        private bool updateExisted = false;
        public bool UpdateExisted
        {
            get { return updateExisted; }
            set
            {
                if (updateExisted == value) return;
                updateExisted = value;
                RaisePropertyChanged(nameof(UpdateExisted));
            }
        }

        private DataTable lines;
        public DataTable Lines
        {
            get { return lines; }
            set
            {
                if (ReferenceEquals(lines, value)) return;
                lines = value;
                RaisePropertyChanged(nameof(Lines));
            }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set
            {
                if (string.Equals(status, value)) return;
                status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }


        /// <summary>
        /// These lists are projected from the database sets. Each enumeration by the view queries
        /// the set again, so they reflect whatever is stored at that moment.
        /// </summary>
        public IEnumerable<string> Brands => ViewModelLocator.Instance.Database.Brands.Select(x => x.Name);
        public IEnumerable<string> Manufacturers => ViewModelLocator.Instance.Database.Manufacturers.Select(x => x.Name);
        public IEnumerable<string> Countries => ViewModelLocator.Instance.Database.Countries.Select(x => x.GS1Value);
        public IEnumerable<string> Sexes => ListSexes;
        public IEnumerable<string> TNVEDes => ViewModelLocator.Instance.Database.TNVEDes.Select(x => x.GS1Value);
        public IEnumerable<string> CertNumbers => ViewModelLocator.Instance.Database.Declarations.Select(x => x.Name);
        public IEnumerable<string> FurTypes => ViewModelLocator.Instance.Database.FurTypes.Select(x => x.Name);
        public IEnumerable<string> Colors => ViewModelLocator.Instance.Database.Colors.Select(x => x.Name);
        public IEnumerable<string> Painted => ListBooleans;

        /// <summary>
        /// Asks the declaration view for a new declaration. A null result means nothing was created
        /// and nothing is saved. Otherwise the declaration is added and saved on the UI thread.
        /// </summary>
        private void Add()
        {
            var _declaration = DeclarationView.CreateNew();
            if (_declaration == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _database.Declarations.Add(_declaration);
                _database.SaveChanges();
            }));
            
        }
        /// <summary>
        /// Throws when the dialog is not confirmed. Every caller catches this, so cancelling simply
        /// aborts the load with nothing shown.
        /// </summary>
        private void Load()
        {
            var openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = @"Выберите файл для импорта...";
            openFileDialog1.DefaultExt = "xlsx";
            openFileDialog1.Filter = @"Excel (*.xlsx;*.xls)|*.xlsx;*.xls|All files (*.*)|*.*";
            openFileDialog1.CheckFileExists = true;

            if (openFileDialog1.ShowDialog() != DialogResult.OK)
            {
                throw new Exception("Не выбран файл");
            }
            // The file name is appended to the title and the whole string is cut to 70 characters
            // by Truncate.
            Title = Truncate("Импорт моделей из Excel файла -" + openFileDialog1.SafeFileName, 70);
            LoadWorkbook(openFileDialog1.FileName);
        }

        private ExtendedObservableCollection<DataRowView> _selected;

        public ExtendedObservableCollection<DataRowView> SelectedLines => _selected;

        /// <summary>
        /// Takes an object so the path can be passed as a generic state argument; it is cast
        /// straight to string. Any failure is logged and shown as an error instead of being
        /// rethrown. As a result, callers go on and show the view even if the load failed.
        /// </summary>
        private void LoadWorkbook(object state)
        {
            CursorHelper.SetWaitCursor();
            try
            {
                var strFilePath = (string)state;
                // The service receives the two extra column names to include alongside the sheet's
                // own columns.
                Lines = _gs1ExcelService.LoadDataTableFromFile(strFilePath, new[] { "Статус", "Остатки" });
                for (var i = 0; i < Lines.Rows.Count; i++)
                {
                    // Sets column 1 of every row to 1 before anything is selected.
                    Lines.Rows[i][1] = 1;
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Marks every row with the initial "not imported" status and enables
                        // importing.
                        SetStatus("Не импортировалось");
                        CanImport = true;
                    }));
            }
            catch (Exception ex)
            {
                SingletonBase<KIZApp>.Instance.Log.Write(ex);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, ex.Message);
                }));
            }
            finally
            {
                // Runs on both paths, so the wait cursor set above is always cleared.
                CursorHelper.ResetCursor();
            }
        }

        /// <summary>
        /// Returns false when the row fails its own validation, after the errors are attached to
        /// the row and logged. The clear and set operations are queued with BeginInvoke. Because
        /// the dispatcher runs equal-priority work in order, the clear runs before the new errors
        /// are set.
        /// </summary>
        private bool RowCheck(int rowId, DataRowView viewRow, SheetRow rowSheet)
        {
            Action _dGetRow_Invoke1 = () => { viewRow.Row.ClearErrors(); };
            Application.Current.Dispatcher.BeginInvoke(_dGetRow_Invoke1);
            // Each entry maps a column to its message.
            var errDictionary = rowSheet.Check();
            if (errDictionary.Count > 0)
            {
                foreach (var kvp in errDictionary)
                {
                    // The deferred delegate captures this local copy of the entry.
                    var sci = kvp;

                    Action _dSetError_Invoke1 = () =>
                    {
                        string oldError = viewRow.Row.GetColumnError(0);
                        // Column 0 collects all messages joined by "|". For example, errors "A"
                        // then "B" leave column 0 as "A|B". The message is also set on the column
                        // it belongs to.
                        viewRow.Row.SetColumnError(0, oldError + (string.IsNullOrEmpty(oldError) ? "" : "|") + sci.Value);
                        viewRow.Row.SetColumnError(sci.Key, sci.Value);
                    };
                    Application.Current.Dispatcher.BeginInvoke(_dSetError_Invoke1);
                   

                    // Logs the row's position in the full table, not its position in the
                    // selection.
                    SingletonBase<KIZApp>.Instance.Log.Write("Импорт из файла: Ошибка в строке " + Lines.Rows.IndexOf(viewRow.Row) + " столбец " + sci.Key + " - " + sci.Value);
                }
                return false;   //Есть ошибки - прерываем импорт
            }
            return true;    //Ошибок нет - продолжаем
        }

        /// <summary>
        /// Looks for an existing template that matches the row, using the shared models helper.
        /// </summary>
        private DressModelTemplate GetDressModelTemplate(SheetRow rowSheet)
        {
            return Helpers.ModelsHelper.SearchDressModelTemplate(_database, rowSheet);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The whole batch shares one context and is saved once after
        /// the loop. Each row's failure is caught and counted, so the loop continues with the next
        /// row.
        /// </summary>
        private void ImportWorkbookThread(object objParam)
        {
            try
            {
                // Enabled only while the import runs. The finally block always turns it off again.
                _database.IsSingleInstanceCollection = true;
                int innerErrors = 0;
                // Built from every loaded row, not only the selected ones, and passed to each
                // SheetRow.
                var furDictionary = SheetRow.GenerateFurDictionary(Lines.Rows);
                // The selection is copied to an array, so changes to it during the import do not
                // affect the loop.
                var lstRows = SelectedLines.ToArray();
                for (var index = 0; index < lstRows.Length; index++)
                {
                    var sheetRow = lstRows[index].Row;
                    var rowSheet = new SheetRow(sheetRow, furDictionary);
                    var viewRow = lstRows[index];

                    {
                        try
                        {
                            // These copies freeze the values for the queued status update. For
                            // example, index 4 with 2 errors so far shows "строка 5 из N, с
                            // ошибками 2".
                            int iErrors = innerErrors;
                            int i = index;
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Status = $"Импорт: строка {i + 1} из {lstRows.Length}, с ошибками {iErrors}";
                            }));

                            // A row that fails validation is counted as an error and skipped
                            // without touching the database.
                            if (!RowCheck(index, viewRow, rowSheet))
                            {
                                SetStatus(viewRow, "Ошибки в строке");
                                innerErrors++;
                                continue;
                            }

                            var hasTemplate = false;
                            DressModel dressModel = null;
                            // Looks up the model by GTIN first. SingleOrDefault throws if more
                            // than one model has the same GTIN. The general catch below records
                            // that as a row error.
                            if (!string.IsNullOrEmpty(rowSheet.GTIN_13))
                            {
                                dressModel = _database.DressModels.SingleOrDefault(x => x.GTIN == rowSheet.GTIN_13);
                                if (dressModel != null)
                                {
                                    // hasTemplate is true only for a GTIN match. It later decides
                                    // whether a zero remains value is still added for an existing
                                    // model.
                                    hasTemplate = true;
                                    dressModel.FromGism = false;
                                    if (!UpdateExisted)
                                        SetStatus(viewRow, "Модель найдена по GTIN");
                                }
                            }

                            // Falls back to brand plus label name only when there is no GTIN match
                            // and both values are present.
                            if (dressModel == null && rowSheet.BrandName != null && !string.IsNullOrEmpty(rowSheet.FullName))
                            {
                                dressModel = _database.DatabaseManagerFactory.DressModelManager.GetModelByBrandAndFullName(rowSheet.BrandName, rowSheet.FullName);
                                if (!UpdateExisted)
                                    SetStatus(viewRow, "Модель найдена по Наименованию на этикетке");
                            }

                            DressModelTemplate dressModelTemplate;
                            // With no existing model, a stored template is reused if one matches.
                            // Otherwise a template is built from the row and added on the UI
                            // thread.
                            if (dressModel == null)
                            {
                                dressModelTemplate = GetDressModelTemplate(rowSheet);
                                if (dressModelTemplate == null)
                                {
                                    dressModelTemplate = rowSheet.GetDressModelTemplate();
                                    var isDemo = false;
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        try
                                        {
                                            _database.DressModelTemplates.Add(dressModelTemplate);
                                        }
                                        catch (LicenseException)
                                        {
                                            // A LicenseException from the add is treated as demo
                                            // mode.
                                            isDemo = true;
                                        }
                                    }));
                                    // In demo mode the worker returns at once. The finally block
                                    // still re-enables importing and resets the cursor. The final
                                    // save, the summary message and ImportCompleted are all
                                    // skipped.
                                    if (isDemo)
                                        return;
                                }
                            }
                            else
                            {
                                // An existing model without a template cannot be imported. The row
                                // is marked as an error and skipped.
                                dressModelTemplate = dressModel.DressModelTemplate;
                                if (dressModelTemplate == null)
                                {
                                    innerErrors++;
                                    SetStatus(viewRow, "Не удалось однозначно определить модель");
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        viewRow.Row.SetColumnError(0, "Модель найдена по GTIN, но в БД модель не найдена!");
                                    }));
                                    continue;
                                }
                            }

                            //Если в шаблоне отсутствует последний мех, а он есть в строке - добавляем
                            if (dressModelTemplate.OtherFurs.Count == 0 && rowSheet.OtherFurs.Count > 0)
                            {
                                // A template with no other furs receives every fur from the row,
                                // with duplicates skipped.
                                foreach (var fur in rowSheet.OtherFurs)
                                {
                                    if (!dressModelTemplate.OtherFurs.Contains(fur))
                                    {
                                        dressModelTemplate.OtherFurs.Add(fur);
                                    }
                                }
                            }
                            else
                            if (dressModelTemplate.OtherFurs.Count == 1 && rowSheet.OtherFurs.Count > 1 &&
                                dressModelTemplate.OtherFurs.First() == rowSheet.OtherFurs.First())
                            {
                                // A template with one fur that matches the row's first fur
                                // receives the row's remaining furs. For example, template [A] and
                                // row [A,B,C] gives [A,B,C]. Template [B] and row [A,C] is left
                                // unchanged.
                                for (var k = 1; k < rowSheet.OtherFurs.Count; k++)
                                {
                                    if (!dressModelTemplate.OtherFurs.Contains(rowSheet.OtherFurs[k]))
                                        dressModelTemplate.OtherFurs.Add(rowSheet.OtherFurs[k]);
                                }
                            }

                            // The update runs on the UI thread. A failure only changes the row
                            // status, and the rest of the row processing continues.
                            if (UpdateExisted && dressModel != null)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    try
                                    {
                                        _database.DatabaseManagerFactory.DressModelManager.UpdateDressModel(dressModel, rowSheet);
                                        SetStatus(viewRow, "Модель обновлена");
                                    }
                                    catch
                                    {
                                        SetStatus(viewRow, "Ошибка при обновлении");
                                    }
                                }));
                            }
                            var isCreated = false;
                            if (dressModel == null)
                            {
                                // Reuses a model for this template, colour, size and painted flag
                                // that has no GTIN, or creates one. isCreated reports which of
                                // these happened.
                                dressModel = _database.DatabaseManagerFactory.DressModelManager.GetWithoutGtinOrCreateModel(dressModelTemplate, rowSheet.Color, rowSheet.Size, rowSheet.Painted, out isCreated);
                            }

                            if (isCreated)
                            {
                                //если создалась модель, проставляем остаток
                                SetStatus(viewRow, "Добавлена новая модель");

                                if (!string.IsNullOrEmpty(rowSheet.ManufacturerCode))
                                {
                                    dressModel.AdditionalCode = rowSheet.ManufacturerCode;
                                }

                                // Stays 0 when WithOST is off or the remains text does not parse
                                // as an integer.
                                var ost = 0;
                                if (WithOST)
                                {
                                    int.TryParse(rowSheet.OST, out ost);
                                }
                                // A new model always gets a remains entry, even when the amount is
                                // 0.
                                _remainsManager.AddToRemains(dressModel, ost, null, null, false, "");
                                //если прилетел GTIN, подставляем
                                if (!string.IsNullOrEmpty(rowSheet.GTIN_13))
                                {
                                    dressModel.GTIN = rowSheet.GTIN_13;
                                }
                                if (!string.IsNullOrEmpty(rowSheet.FullName))
                                {
                                    dressModel.FullName = (rowSheet.FullName ?? "").Trim().TrimSpaces();
                                }
                            }
                            else
                            {
                                //если добавляется еще какой-то мех, а он еще остался - добавляем
                                if (rowSheet.OtherFurs.Count > 0 && dressModel.OtherFurs.Count() != rowSheet.OtherFurs.Count)
                                {
                                    dressModel.OtherFurs = rowSheet.OtherFurs.Select(x => new DB.HardTypes.FixedItem { Name = x.Name }).ToList();
                                }

                                if (!UpdateExisted)
                                    SetStatus(viewRow, "Модель уже существует");
                                var ost = 0;
                                if (WithOST)
                                {
                                    int.TryParse(rowSheet.OST, out ost);
                                }

                                // The first positive remains value on an existing model asks the
                                // user once. The answer is then reused through isAddOST.
                                if (ost > 0 && !isAddOST.HasValue)
                                {
                                    if (ViewModelLocator.Instance.Get<IMessageService>().ShowYesNoQuestion("Модель уже существует. Обновить остатки для всех существующих моделей?"))
                                    {
                                        isAddOST = true;
                                    }
                                    else
                                    {
                                        isAddOST = false;
                                    }
                                }

                                // Remains are added when the value is 0 and the model was not
                                // found by GTIN, or when the user agreed. For example, a value of
                                // 5 after a "no" adds nothing, and a value of 0 on a GTIN match
                                // adds nothing.
                                if ((ost == 0 && !hasTemplate) || (isAddOST.HasValue && isAddOST.Value))
                                {

                                    _remainsManager.AddToRemains(dressModel, ost, null, null, false, "");
                                }
                                // A differing GTIN from the row overwrites the stored one, and the
                                // row is marked accordingly.
                                if (!string.IsNullOrEmpty(rowSheet.GTIN_13) && dressModel.GTIN != rowSheet.GTIN_13)
                                {
                                    dressModel.GTIN = rowSheet.GTIN_13;
                                    isCreated = true;
                                    SetStatus(viewRow, "Проставлен GTIN");
                                }
                                if (!string.IsNullOrEmpty(rowSheet.FullName))
                                {
                                    dressModel.FullName = (rowSheet.FullName ?? "").Trim().TrimSpaces();
                                }

                                // For existing models the manufacturer code only fills an empty
                                // AdditionalCode. New models take it unconditionally.
                                if (!string.IsNullOrEmpty(rowSheet.ManufacturerCode) && string.IsNullOrEmpty(dressModel.AdditionalCode))
                                {
                                    dressModel.AdditionalCode = rowSheet.ManufacturerCode;

                                }
                            }
                        }
                        catch (DbEntityValidationException dbEx)
                        {
                            // Collects the names of the properties that failed validation,
                            // comma-joined. Each failing entry is then reverted: added entries are
                            // detached, modified entries get their original values back and become
                            // unchanged, and deleted entries become unchanged. This keeps them out
                            // of the final SaveChanges.
                            string mess = "";
                            foreach (var validationErrors in dbEx.EntityValidationErrors)
                            {
                                mess = validationErrors.ValidationErrors.Select(x => x.PropertyName).Aggregate((current, next) => current + ", " + next);
                                switch (validationErrors.Entry.State)
                                {
                                    case EntityState.Added:
                                        validationErrors.Entry.State = EntityState.Detached;
                                        break;
                                    case EntityState.Modified:
                                        validationErrors.Entry.CurrentValues.SetValues(validationErrors.Entry.OriginalValues);
                                        validationErrors.Entry.State = EntityState.Unchanged;
                                        break;
                                    case EntityState.Deleted:
                                        validationErrors.Entry.State = EntityState.Unchanged;
                                        break;
                                }
                            }

                            Action _dSetError_Invoke = () =>
                            {
                                var oldError = viewRow.Row.GetColumnError(0);
                                // Appends to column 0 with the same "|" joining used by RowCheck.
                                viewRow.Row.SetColumnError(0, oldError + (string.IsNullOrEmpty(oldError) ? "" : "|") + "Не заполнены обязательные поля: " + mess);
                            };
                            Application.Current.Dispatcher.BeginInvoke(_dSetError_Invoke);
                            // The logged index is the position in the selection, unlike RowCheck,
                            // which logs the position in the table.
                            SingletonBase<KIZApp>.Instance.Log.Write("Импорт из файла: Ошибка в строке " + index + " - " + mess);
                            SetStatus(viewRow, "Ошибки в строке");
                            innerErrors++;
                        }
                        catch (Exception ex)
                        {
                            SetStatus(viewRow, "Ошибка:" + ex.Message);
                            SingletonBase<KIZApp>.Instance.Log.Write("Импорт из файла: Ошибка в строке " + index + " - " + ex.Message, ex);
                            innerErrors++;
                        }
                    }
                }

                // The only save of the batch. If it fails, the outer catch shows the error instead
                // of the summary.
                _database.SaveChanges();
                // For example, 2 failed rows produce "Импорт завершен c 2 ошибками!".
                var msg = innerErrors == 0 ? "Импорт завершен!" : "Импорт завершен c " + innerErrors + " ошибками!";
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.Instance.Get<IMessageService>().ShowMessage(ViewCore, msg);
                }));
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModelLocator.Instance.Get<IMessageService>().ShowError(ViewCore, ex.Message);
                }));
                SingletonBase<KIZApp>.Instance.Log.Write("Импорт из файла: Ошибка - " + ex.Message, ex);
            }
            finally
            {
                // Runs on every exit path, including the demo-mode return, so importing is
                // re-enabled.
                _database.IsSingleInstanceCollection = false;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CanImport = true;
                    }));
                CursorHelper.ResetCursor();
            }
            // Raised on the UI thread after the finally block. This line is not reached after the
            // demo-mode return.
            Application.Current.Dispatcher.Invoke(new Action(() => RaisImportCompleted()));
        }

        /// <summary>
        /// Returns the value unchanged when it is at most maxChars long. Otherwise it returns the
        /// first maxChars characters followed by "...", so a 75-character title becomes 70
        /// characters plus "...".
        /// </summary>
        public static string Truncate(string value, int maxChars)
        {
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }

        public event EventHandler ImportCompleted;

        private void RaisImportCompleted()
        {
            ImportCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Disables importing and shows the wait cursor before queuing the worker. The worker's
        /// finally block undoes both.
        /// </summary>
        private void Import()
        {
            CanImport = false;

            CursorHelper.SetWaitCursor();
            ThreadPool.UnsafeQueueUserWorkItem(ImportWorkbookThread, null);
        }

        /// <summary>
        /// Writes the same status into every row through the default view.
        /// </summary>
        private void SetStatus(string strStatus)
        {
            for (var i = 0; i < Lines.Rows.Count; i++)
            {
                SetStatus(Lines.DefaultView[i], strStatus);
            }
        }

        /// <summary>
        /// Writes the status into column 0 synchronously on the UI thread, so the worker waits for
        /// each write. A failed write is logged and not rethrown.
        /// </summary>
        private void SetStatus(DataRowView nRow, string strStatus)
        {
            Action _dSetStatus_Invoke = () =>
                {
                    try
                    {
                        nRow.Row[0] = strStatus;
                    }
                    catch (Exception e)
                    {
                        SingletonBase<KIZApp>.Instance.Log.Write("Импорт из файла: Ошибка в инициализации строки " + nRow + " - " + e.Message, e);
                    }
                };
            Application.Current.Dispatcher.Invoke(_dSetStatus_Invoke);
        }

        /// <summary>
        /// Shows the view only after a file is picked and loaded. Cancelling or any other failure
        /// is suppressed, and nothing is shown.
        /// </summary>
        internal void ShowTrainDialog()
        {
            try
            {
                Load();
                _showContentService.ShowAsMain(ViewCore, Title);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the given path directly. LoadWorkbook reports its own errors, so the view is still
        /// shown after a failed load.
        /// </summary>
        internal void ShowTrainDialog(string fileName)
        {
            try
            {
                Title = "Импорт моделей";
                LoadWorkbook(fileName);
                _showContentService.ShowAsMain(ViewCore, Title);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks the exchange task as in progress and saves before loading its file. It then
        /// selects every visible row, so Import processes the whole sheet.
        /// </summary>
        internal void ShowTrainDialog(GS1ExchangeTask task, bool updateExisted = false)
        {
            try
            {
                UpdateExisted = updateExisted;
                Title = "Импорт моделей";
                var fileName = GS1ExchangeService.GetPathToImportFile(task.FileName);
                task.Status = GS1ExchangeTask.Statuses.InProgress;
                _database.SaveChanges();
                LoadWorkbook(fileName);
                SelectedLines.AddRange(Lines.DefaultView.Cast<DataRowView>());

                _showContentService.ShowAsMain(ViewCore, Title);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only loads a file; the owner argument is not used, and any failure, including cancel, is
        /// suppressed.
        /// </summary>
        internal void ShowDialog(object owner)
        {
            try
            {
                Load();
            }
            catch
            {
            }
        }
    }
}
