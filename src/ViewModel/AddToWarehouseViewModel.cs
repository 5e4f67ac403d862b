/*
 * Shows the dress model templates from the database's filtered list as row wrappers and lets the
 * user edit, copy, delete or recover them, one at a time or as a multi-selection. The focused row
 * (Current), the selected item (Selected) and the multi-selection (SelectedRows) decide which
 * template an action targets: CanExec decides whether a single target exists, and GetCurrent picks
 * it. Any change to the selection re-raises the CanExec flags and Status, so the view's buttons
 * and status bar stay current. SelectCommand either opens the editor (IsDialog true) or makes sure
 * the template has a declaration, saves, asks for concrete models, and closes with OK so the
 * ShowDialog callback gets them. The grid layout and view mode are kept in the settings and
 * restored on load.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.Managers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using Ninject;

namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    public class AddToWarehouseViewModel : DialogViewModel<IAddToWarehouse>
    {
        /// <summary>
        /// Names raised together by RaiseCanExec; they must match the CanExec, CanExecDelete and
        /// CanExecRecover property names or bindings on those properties will not refresh.
        /// </summary>
        private readonly string CanExecPropertyName = "CanExec";
        private readonly string CanExecDeletePropertyName = "CanExecDelete";
        private readonly string CanExecRecoverPropertyName = "CanExecRecover";

        private readonly INotificationService _notifyService;
        private readonly IDatabase _database;
        /// <summary>
        /// Mirrors databaseService.FilteredDressModelTemplates, wrapping each template in a row
        /// data model; its Count is the total shown in Status.
        /// </summary>
        private readonly SynchronizingCollection<DressModelTemplateDataModel, DressModelTemplate> dressModelTemplates;
        /// <summary>
        /// Selected is the chosen item and Current is the row holding input focus; GetCurrent
        /// prefers Selected when both are set.
        /// </summary>
        private DressModelTemplateDataModel selected;
        private DressModelTemplateDataModel current;
        private ICommand selectCommand;
        private ICommand newModelCommand;
        /// <summary>
        /// Result of the last successful SelectCommand; ShowDialog's callback reads it when
        /// invoked.
        /// </summary>
        private IList<DressModelDataModel> _createdDressModels;
        /// <summary>
        /// The four row commands take the raw template and are handed to every row wrapper, so one
        /// instance serves all rows.
        /// </summary>
        private readonly ICommand editCommand;
        private readonly ICommand deleteCommand;
        private readonly ICommand recoverCommand;
        private readonly ICommand copyCommand;
        private ICommand deleteRangeCommand;
        private ICommand recoverRangeCommand;
        private ICommand editFocusedCommand;
        private ICommand copyFocusedCommand;
        private ICommand _importCommand;
        /// <summary>
        /// Switches Title and makes SelectCommand edit instead of create.
        /// </summary>
        private bool isDialog;
        private string searchText;
        private ExtendedObservableCollection<DressModelTemplateDataModel> selectedRows;

        /// <summary>
        /// Создает модель представления с заданным представлением.
        /// </summary>
        /// <param name="view">Представление модели представления, не должно быть null.</param>
        /// <param name="databaseService">Сервис базы данных.</param>  
        /// <param name="notifyService">Сервис нотификации.</param>  
        public AddToWarehouseViewModel(IAddToWarehouse view, IDatabase databaseService, INotificationService notifyService) : base(view)
        {
            _notifyService = notifyService;

            _database = databaseService;

            // Commands ending in Focused and the range commands work on the focused or selected
            // rows, while editCommand, copyCommand, deleteCommand and recoverCommand receive a
            // template from a row.
            editCommand = new RelayCommand<DressModelTemplate>(Edit);
            EditFocusedCommand = new RelayCommand<DressModelTemplateDataModel>(EditFocused);

            CopyFocusedCommand = new RelayCommand(CopyCurrent);
            copyCommand = new RelayCommand<DressModelTemplate>(Copy);

            deleteCommand = new RelayCommand<DressModelTemplate>(Delete);
            recoverCommand = new RelayCommand<DressModelTemplate>(Recover);

            DeleteRangeCommand = new RelayCommand(DeleteRange);
            RecoverRangeCommand = new RelayCommand(RecoverRange);

            // The row commands are assigned above, before this collection is built, so every
            // wrapper gets non-null commands.
            dressModelTemplates = new SynchronizingCollection<DressModelTemplateDataModel, DressModelTemplate>(databaseService.FilteredDressModelTemplates, x => new DressModelTemplateDataModel(x, editCommand, deleteCommand, copyCommand, recoverCommand));
            // Adding or removing templates changes the total in Status.
            dressModelTemplates.CollectionChanged += DressModelTemplates_CollectionChanged;

            // The field is already false, so this setter returns early and raises nothing.
            IsDialog = false;

            SelectedRows = new ExtendedObservableCollection<DressModelTemplateDataModel>();
            // Every change to the multi-selection refreshes IsSelection, the three CanExec flags
            // and Status.
            SelectedRows.CollectionChanged += SelectedRows_CollectionChanged;
        }

        private void DressModelTemplates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Status");
        }

        private void SelectedRows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("IsSelection");

            RaiseCanExec();

            RaisePropertyChanged("Status");
        }

        /// <summary>
        /// Called after any change that can alter which row is targeted or whether it can be
        /// deleted or recovered.
        /// </summary>
        private void RaiseCanExec()
        {
            RaisePropertyChanged(CanExecPropertyName);
            RaisePropertyChanged(CanExecDeletePropertyName);
            RaisePropertyChanged(CanExecRecoverPropertyName);
        }

        /// <summary>
        /// Команда удалить выделенные.
        /// </summary>
        public ICommand DeleteRangeCommand
        {
            get { return deleteRangeCommand; }
            private set
            {
                if (deleteRangeCommand == value)
                    return;

                deleteRangeCommand = value;
                RaisePropertyChanged("DeleteRangeCommand");
            }
        }

        /// <summary>
        /// Команда восстановить выделенные.
        /// </summary>
        public ICommand RecoverRangeCommand
        {
            get { return recoverRangeCommand; }
            private set
            {
                if (recoverRangeCommand == value)
                    return;

                recoverRangeCommand = value;
                RaisePropertyChanged("RecoverRangeCommand");
            }
        }

        /// <summary>
        /// Команда редактирования в фокусе.
        /// </summary>
        public ICommand EditFocusedCommand
        {
            get { return editFocusedCommand; }
            private set
            {
                if (editFocusedCommand == value)
                    return;

                editFocusedCommand = value;
                RaisePropertyChanged("EditFocusedCommand");
            }
        }

        /// <summary>
        /// Команда копирования в фокусе.
        /// </summary>
        public ICommand CopyFocusedCommand
        {
            get { return copyFocusedCommand; }
            private set
            {
                if (copyFocusedCommand == value)
                    return;

                copyFocusedCommand = value;
                RaisePropertyChanged("CopyFocusedCommand");
            }
        }

        /// <summary>
        /// Режим отображения.
        /// </summary>
        public WarehouseViewMode ViewMode
        {
            get
            {
                // One-time migration from the obsolete boolean: if it is still set, the mode
                // becomes Table, the flag is cleared and saved, so later reads skip this branch.
                if (ConfigBase<KIZSettings>.Instance.ModelIsTableMode)
                {
                    ConfigBase<KIZSettings>.Instance.ModelViewMode = WarehouseViewMode.Table;
                    ConfigBase<KIZSettings>.Instance.ModelIsTableMode = false;
                    ConfigBase<KIZSettings>.Instance.Save();
                }

                return ConfigBase<KIZSettings>.Instance.ModelViewMode;
            }
            set
            {
                // Comparing through the getter may itself run the migration above before the new
                // value is stored.
                if (ViewMode == value)
                    return;

                ConfigBase<KIZSettings>.Instance.ModelViewMode = value;
                ConfigBase<KIZSettings>.Instance.Save();

                RaisePropertyChanged(() => ViewMode);
                RaisePropertyChanged("ViewMode");
            }
        }

        /// <summary>
        /// Могут ли быть выполнены действия с выделенными строками
        /// </summary>
        public bool CanExec
        {
            // Single target exists when exactly one row is selected, or none is selected but a row
            // has focus. Example: 2 selected rows give false even with focus; 0 rows and Current
            // null give false. Selected is not consulted here.
            get
            {
                var selectedItem = Current;
                var rows = SelectedRows;

                if (rows.Count == 1)
                    return true;

                // Если есть фокус и нет выделения
                if (selectedItem != null && rows.Count == 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Могут ли быть удалены выделенные строки.
        /// </summary>
        public bool CanExecDelete
        {
            // For a single target, asks that row whether it can be deleted; otherwise true
            // whenever anything is selected, leaving DeleteRange to filter row by row. Example: 3
            // selected rows give CanExec false, so the result is IsSelection, true.
            get { return CanExec ? CanDelete(GetCurrent()) : IsSelection; }
        }

        /// <summary>
        /// Могут ли быть восстановлены выделенные строки.
        /// </summary>
        public bool CanExecRecover
        {
            // Same rule as CanExecDelete, using each row's recover flag.
            get { return CanExec ? CanRecover(GetCurrent()) : IsSelection; }
        }

        /// <summary>
        /// Строка статус бара.
        /// </summary>
        public string Status
        {
            // Example: 2 selected rows out of 10 listed templates give "Выбрано 2 из 10.".
            get { return "Выбрано " + SelectedRows.Count + " из " + dressModelTemplates.Count + "."; }
        }

        protected override void OnLoad()
        {
            // Restores the grid layout that OnClose saved into the settings.
            ViewCore.LoadView(ConfigBase<KIZSettings>.Instance.ModelsBookGridView);
        }

        /// <summary>
        /// Вызывается при закрытии формы.
        /// </summary>
        protected override void OnClose()
        {
            ConfigBase<KIZSettings>.Instance.ModelsBookGridView = ViewCore.SaveView();
            ConfigBase<KIZSettings>.Instance.Save();
        }

        /// <summary>
        /// Clears the previous selection and leaves selection mode before showing; the callback
        /// hands whatever _createdDressModels holds at invocation to the caller.
        /// </summary>
        public void ShowDialog(Action<IList<DressModelDataModel>> result, string title)
        {
            Selected = null;
            IsDialog = false;

            ShowAsTrainDialog(() => result.Invoke(_createdDressModels), null, title);
        }

        private IList<DressModelDataModel> CreateDressModels(DressModelTemplate dressModelTemplate)
        {
            // Asks the specific-model dialog for concrete models built from the template;
            // SelectCommand treats a null result as nothing created.
            return ViewModelLocator.Instance.GetSpecificModelFromTemplate.ShowDialog(ViewCore, dressModelTemplate);
        }

        /// <summary>
        /// With no selected rows, acts on the single target from GetCurrent; otherwise deletes each
        /// deletable row and lists the rest by name in one warning.
        /// </summary>
        private void DeleteRange()
        {
            // Iterates over a copy so changes to SelectedRows while deleting cannot disturb the
            // loop.
            var list = SelectedRows.ToList();

            if (list.Count == 0)
            {
                DeleteCurrent();
            }
            else
            {
                string notExecuted = string.Empty;
                foreach (DressModelTemplateDataModel model in list)
                {
                    if (CanDelete(model))
                    {
                        Delete(model.Item);
                    }
                    else
                    {
                        // Example: rows A (deletable) and B (already deleted) delete A and collect
                        // "B; " for the warning.
                        notExecuted += model.ModelName + "; ";
                    }
                }

                NotifyNotExecuted("Эти модели были удалены ранее: ", notExecuted);
            }

            // Deleting changes row states, so the button flags are recomputed.
            RaiseCanExec();
        }

        private void Delete(DressModelTemplate dressModelTemplate)
        {
            // The template name and view go to QuestionHelper.DoDelete, and the actual removal is
            // passed as the callback it runs.
            QuestionHelper.DoDelete(dressModelTemplate.ModelName, ViewCore, () =>
            {
                DoDelete(dressModelTemplate);
            });
        }

        private void DoDelete(DressModelTemplate dressModelTemplate)
        {
            // Removal errors are shown as a message instead of propagating, so a batch in
            // DeleteRange goes on to the next row.
            try
            {
                var managerFactory = ViewModelLocator.Instance.Get<IDatabaseManagerFactory>();   
                managerFactory.DressModelTemplateManager.RemoveTemplate(dressModelTemplate);
            }
            catch (Exception ex)
            {
                var msgService = ViewModelLocator.Instance.Get<IMessageService>();
                msgService.ShowError(ViewCore, "Ошибка удаления: " + ex.Message);
            }
        }

        /// <summary>
        /// Null-tolerant because GetCurrent returns null when there is no single target.
        /// </summary>
        private bool CanDelete(DressModelTemplateDataModel dressDataModel)
        {
            return dressDataModel != null && dressDataModel.CanDelete;
        }

        /// <summary>
        /// Mirror of DeleteRange for recovery; rows that are not deleted are listed in the warning.
        /// </summary>
        private void RecoverRange()
        {
            var list = SelectedRows.ToList();

            if (list.Count == 0)
            {
                RecoveryCurrent();
            }
            else
            {
                string notExecuted = string.Empty;
                foreach (var model in list)
                {
                    if (CanRecover(model))
                    {
                        Recover(model.Item);
                    }
                    else
                    {
                        notExecuted += model.ModelName + "; ";
                    }
                }

                NotifyNotExecuted("Эти модели не были удаленными: ", notExecuted);
            }

            RaiseCanExec();
        }

        /// <summary>
        /// Unlike Delete, recovery asks no question and catches no exception.
        /// </summary>
        private void Recover(DressModelTemplate dressModelTemplate)
        {
            var managerFactory = ViewModelLocator.Instance.Get<IDatabaseManagerFactory>();
            managerFactory.DressModelTemplateManager.RecoverTemplate(dressModelTemplate);
        }

        private bool CanRecover(DressModelTemplateDataModel dressDataModel)
        {
            return dressDataModel != null && dressDataModel.CanRecover;
        }

        private void NotifyNotExecuted(string header, string notExecuted)
        {
            // Warns only when at least one row was skipped.
            if (!string.IsNullOrEmpty(notExecuted))
            {
                _notifyService.AddNotify(header, notExecuted, NotifyLevel.Warning);
            }    
        }

        private void Copy(DressModelTemplate dressModelTemplate)
        {
            // Works on a clone so the source template is untouched; SelectMe selects the copy
            // after the dialog calls back.
            var newDressModelTemplate = (DressModelTemplate)dressModelTemplate.Clone();
            ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(View, newDressModelTemplate, SelectMe);
        }

        private void SelectMe(DressModelTemplate templateForSelecting)
        {
            // Matches by reference on the wrapped template; if the template is not in the filtered
            // list, Selected stays as it was.
            var firstOrDefault = DressModelTemplates.FirstOrDefault(x => x.Item == templateForSelecting);
            if (firstOrDefault != null)
                Selected = firstOrDefault;
        }

        private void EditFocused(DressModelTemplateDataModel dressModelTemplate)
        {
            if (dressModelTemplate != null)
            {
                Edit(dressModelTemplate.Item);
                // After editing, the focused row becomes the selected one.
                Selected = Current;
            }
        }

        private void CopyCurrent()
        {
            var focusedItem = GetCurrent();
            if (focusedItem != null)
                Copy(focusedItem.Item);
        }

        private void DeleteCurrent()
        {
            var focusedItem = GetCurrent();
            if (CanDelete(focusedItem))
                Delete(focusedItem.Item);
        }

        private void RecoveryCurrent()
        {
            var focusedItem = GetCurrent();
            if (CanRecover(focusedItem))
                Recover(focusedItem.Item);
        }

        /// <summary>
        /// Returns a target only when CanExec holds, preferring Selected over Current. Example: one
        /// row in SelectedRows, Selected null and Current X give X.
        /// </summary>
        private DressModelTemplateDataModel GetCurrent()
        {
            if (CanExec)
            {
                DressModelTemplateDataModel selectedItem = Selected;
                DressModelTemplateDataModel focusedItem = Current;
                if (selectedItem != null) return selectedItem;

                if (focusedItem != null) return focusedItem;
            }

            return null;
        }

        private void Edit(DressModelTemplate dressModelTemplate)
        {
            ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(View, dressModelTemplate, SelectMe);
        }

        /// <summary>
        /// Команда создания нового экземпляра (для каждого выделенного)
        /// </summary>
        public ICommand SelectCommand
        {
            get
            {
                return selectCommand ?? (selectCommand = new RelayCommand(() =>
                {
                    var item = GetCurrent();
                    // Does nothing without a single target.
                    if (item == null || item.Item == null) return;

                    if (IsDialog)
                    {
                        Edit(item.Item);
                        // In selection mode the command only edits, then refreshes the list
                        // binding.
                        RaisePropertyChanged(() => DressModelTemplates);
                        return;
                    }
                    var createParams = item.Item;
                    // A template without a declaration borrows one from its first instance that
                    // has a GTIN, reusing a stored declaration with the same name and issue date
                    // or adding a new one typed from its name.
                    if (createParams.Declaration == null)
                    {
                        var dmWithGtin = createParams.DressModelInstants.FirstOrDefault(dm => dm.GTIN != null);
                        if (dmWithGtin != null)
                        {
                            var dec = _database.Declarations.FirstOrDefault(d =>
                                d.Name == dmWithGtin.Declaration.Name && d.DateOfIssue == dmWithGtin.DeclarationDate);
                            if (dec == null)
                            {
                                var type = DeclarationService.DetermineTypeAtName(dmWithGtin.Declaration.Name);
                                dec = new Declaration(dmWithGtin.Declaration.Name, type, dmWithGtin.DeclarationDate, false);
                                _database.Declarations.Add(dec);
                            }
                            createParams.Declaration = dec;
                        }
                        else
                        {
                            // No instance has a GTIN: the user is warned and the template editor
                            // opens on the main window so a declaration can be set.
                            _notifyService.AddNotify("Не указана декларация для " + createParams.ModelName, "Для моделей без декларации невозможно будет выписать GTIN.", NotifyLevel.Warning);
                            ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(Application.Current.MainWindow, createParams);
                        }
                    }
                    // Checked again because the editor above may have set a declaration; if it is
                    // still null, nothing further happens.
                    if (createParams.Declaration != null)
                    {
                        // Saves the declaration assignment before the creation dialog uses the
                        // template.
                        _database.SaveChanges();
                        _createdDressModels = CreateDressModels(createParams);
                        // A null result means creation was cancelled, so this dialog stays open.
                        if (_createdDressModels != null)
                        {
                            OK();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Команда создания новой модели
        /// </summary>
        public ICommand NewModelCommand
        {
            get
            {
                return newModelCommand ?? (newModelCommand = new RelayCommand(() =>
                {
                    // After the new template is saved, SelectMe selects it in the list.
                    ViewModelLocator.Instance.CreateDressModelTemplate.ShowDialog(View, SelectMe);
                }));
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                return _importCommand ?? (_importCommand = new RelayCommand(() =>
                {
                    ViewModelLocator.Instance.ImportDressModels.ShowTrainDialog();
                }));
            }
        }

        /// <summary>
        /// Является ли модель диалогом выбора из списка.
        /// </summary>
        public bool IsDialog
        {
            get { return isDialog; }
            set
            {
                if (isDialog == value)
                    return;

                isDialog = value;
                // Title and the meaning of SelectCommand depend on this flag, so both are
                // re-raised.
                RaisePropertyChanged("SelectCommand");
                RaisePropertyChanged("Title");
                RaisePropertyChanged("IsDialog");
            }
        }

        /// <summary>
        /// Заголовок окна.
        /// </summary>
        public string Title
        {
            get { return IsDialog ? "Справочник моделей" : "Добавить на склад"; }
        }

        /// <summary>
        /// Строка поиска в гриде.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Ordinal comparison skips the notification when the text is unchanged character
                // for character.
                if (String.Equals(searchText, value, StringComparison.Ordinal))
                    return;

                searchText = value;
                RaisePropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Режим таблицы или блоков
        /// </summary>
        [Obsolete("Использовать ViewMode")]
        public bool IsTableMode
        {
            // Obsolete flag; setting it true makes the next ViewMode read switch to Table and
            // clear it.
            get { return ConfigBase<KIZSettings>.Instance.ModelIsTableMode; }
            set
            {
                if (IsTableMode == value)
                    return;

                ConfigBase<KIZSettings>.Instance.ModelIsTableMode = value;
                ConfigBase<KIZSettings>.Instance.Save();

                RaisePropertyChanged(() => IsTableMode);
                RaisePropertyChanged("IsTableMode");
            }
        }

        /// <summary>
        /// Текущий выделенный элемент.
        /// </summary>
        public DressModelTemplateDataModel Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                    return;

                selected = value;

                // CanExecDelete and CanExecRecover are raised here and again by RaiseCanExec
                // below.
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("SelectCommand");
                RaisePropertyChanged("Selected");

                RaiseCanExec();
            }
        }

        /// <summary>
        /// Текущий фокус ввода строки.
        /// </summary>
        public DressModelTemplateDataModel Current
        {
            get { return current; }
            set
            {
                if (current == value)
                    return;

                current = value;

                // The focused row feeds CanExec and GetCurrent, so all dependent flags and
                // SelectCommand are re-raised.
                RaisePropertyChanged("CanExec");
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");

                RaisePropertyChanged("SelectCommand");

                RaisePropertyChanged("Current");

                RaiseCanExec();
            }
        }

        /// <summary>
        /// Выводимые модели одежды.
        /// </summary>
        public ICollection<DressModelTemplateDataModel> DressModelTemplates
        {
            get { return dressModelTemplates; }
        }

        /// <summary>
        /// Выделенные строки модели.
        /// </summary>
        public ExtendedObservableCollection<DressModelTemplateDataModel> SelectedRows
        {
            get { return selectedRows; }
            set
            {
                if (selectedRows == value)
                    return;

                // Replacing the collection re-raises every property computed from it.
                selectedRows = value;

                RaisePropertyChanged("CanExec");
                RaisePropertyChanged("CanExecDelete");
                RaisePropertyChanged("CanExecRecover");
                RaisePropertyChanged("SelectCommand");
                RaisePropertyChanged("Status");
                RaisePropertyChanged("IsSelection");
                RaisePropertyChanged("SelectedRows");
            }
        }

        /// <summary>
        /// Есть ли выделенные строки.
        /// </summary>
        public bool IsSelection
        {
            // Null-tolerant, so it holds before SelectedRows is first assigned.
            get { return SelectedRows != null && SelectedRows.Count > 0; }
        }
    }
}
