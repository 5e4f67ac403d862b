/*
 * Runs GS1 exchange tasks that move dress models through a staged pipeline: write an Excel export
 * file, upload it or request a full export, download the response, then parse it back into GTINs
 * or import it whole. Tasks are kept in the database's GS1ExchangeTasks collection, and the
 * upload, download and parse stages pick tasks by Status and advance them. A task that fails a
 * stage keeps its status and gains one attempt, so a later pass resumes it. Foreground calls queue
 * work on the thread pool, and a ProcessCollectionWatcher built once the database is loaded hands
 * pending tasks to TasksProcess. One lock serializes all of these runs.
 */
using Alnotor.Core;
using Alnotor.Core.Collections;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.DataModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Waf.Applications.Services;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// Сервис обмена с GS1
    /// </summary>
    public class GS1ExchangeService : IGS1ExchangeService, INeedStartup
    {
        #region constants
        /// <summary>
        /// Milliseconds, so one minute; used both as the watcher's interval and as the delay before
        /// its first automatic start.
        /// </summary>
        private const int BackgroundTimerInterval = 60000;
        /// <summary>
        /// Retry bound for the connection test and for each task's upload and download; with 200 ms
        /// sleeps between failures, one stage can sleep about 1000 × 0.2 s = 200 s per task.
        /// </summary>
        private const int MaxNumberOfAttemptsForConnection = 1000;
        /// <summary>
        /// TasksProcess cancels a task once NumberOfAttempts exceeds this, so 301 failed stage
        /// passes cancel it and 300 do not.
        /// </summary>
        private const int MaxNumberOfAttemptsForTask = 300; 
        #endregion
        #region fields
        private readonly IGS1ExcelService _gs1ExcelService;
        private readonly IGs1LowLevelInteractionService _gs1LowLevelInteractionService;
        private readonly IDatabase _database;
        private readonly IDispatcherService _dispatcherService;
        private readonly INotificationService _notificationService;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Shared by the three foreground methods and TasksProcess, so only one pipeline run
        /// touches tasks and the GS1 connection at a time.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Compared with DateTime.Now - CreationTime in TasksProcess; a task older than seven days
        /// is canceled even if it never failed.
        /// </summary>
        private readonly TimeSpan TTL = TimeSpan.FromDays(7);

        /// <summary>
        /// Turned off only by the user answering No in ChechRepeatShowErrors; after that OnError
        /// shows nothing for the rest of this instance's life.
        /// </summary>
        private bool _showErrors = true;

        private readonly ILog _log = KIZApp.Instance.Log;

        /// <summary>
        /// Null until DatabaseLoaded runs, because it needs the loaded GS1ExchangeTasks collection.
        /// </summary>
        private ProcessCollectionWatcher<GS1ExchangeTask> _watcher; 
        #endregion

        #region ctor
        [ImportingConstructor]
        public GS1ExchangeService(
            IGS1ExcelService gs1ExcelService,
            IGs1LowLevelInteractionService gs1LowLevelInteractionService,
            IDatabase database,
            IDispatcherService dispatcherService,
            INotificationService notificationService,
            IMessageService messageService)
        {
            _gs1ExcelService = gs1ExcelService;
            _gs1LowLevelInteractionService = gs1LowLevelInteractionService;
            // Read from settings once here, so a later change of the setting does not reach this
            // instance.
            _gs1LowLevelInteractionService.SleepBeforeDownload = KIZSettings.Instance.SleepBeforeDownloadFromGS1;
            _database = database;
            _dispatcherService = dispatcherService;
            _notificationService = notificationService;
            _messageService = messageService;
            // Either builds the watcher at once or defers it to the Loaded event, so the watcher
            // is never created over a collection that is not loaded yet.
            if (_database.IsLoaded)
            {
                DatabaseLoaded(_database, EventArgs.Empty);
            }
            else
            {
                _database.Loaded += DatabaseLoaded;
            }
        }
        /// <summary>
        /// The watcher gets the task collection, the one-minute interval, a filter keeping tasks
        /// that are neither canceled nor OK, and TasksProcess as handler; it is started only when
        /// GS1AutoExchange is set, otherwise it is built but left idle here.
        /// </summary>
        private void DatabaseLoaded(object sender, EventArgs e)
        {
            _watcher = new ProcessCollectionWatcher<GS1ExchangeTask>(
                _database.GS1ExchangeTasks,
                BackgroundTimerInterval,
                t => !t.Canceled && t.Status != GS1ExchangeTask.Statuses.OK,
                TasksProcess);
            if (KIZSettings.Instance.GS1AutoExchange)
            {
                _watcher.BeginStartAfter(BackgroundTimerInterval);
            }
        } 
        #endregion

        #region public methods
        /// <summary>
        /// Взять задачу в длительный процесс
        /// После завершения, последует вызов одного из коллбэков
        /// </summary>
        public GS1ExchangeTask ProduceGtinAsync(IEnumerable<DressModel> models, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction, bool withParse = true)
        {
            // The task is added and saved before the worker is queued, so its record exists even
            // if the worker fails at once.
            GS1ExchangeTask task = new GS1ExchangeTask(models);
            _database.GS1ExchangeTasks.Add(task);
            _database.SaveChanges();
            ThreadPool.QueueUserWorkItem(x =>
            {
                // Blocks until any running background pass or other foreground request has
                // finished.
                lock (_lockObject)
                {
                    try
                    {
                        // Credentials come from settings at run time, not when the request was
                        // made.
                        string gln = KIZSettings.Instance.GLN;
                        string password = KIZSettings.Instance.GS1Password;
                        ProcessTasks(gln, password, new List<GS1ExchangeTask>() { task }, changeStatus, withParse);

                        // Success is judged only from the Status the task reached, not from
                        // whether ProcessTasks threw.
                        CheckOkTask(okResultAction, errorResultAction, withParse, task);
                    }
                    catch (Exception ex)
                    {
                        // The task keeps whatever Status it had reached when the exception
                        // escaped; the caller only gets the message.
                        _log.Write(ex);
                        _dispatcherService.InvokeSilent(() =>
                        {
                            errorResultAction(ex.Message);
                        });
                    }



                }
            });

            // Returned before the worker runs; the caller holds the same object the worker
            // mutates.
            return task;
        }

        private void CheckOkTask(Action okResultAction, Action<string> errorResultAction, bool withParse, GS1ExchangeTask task)
        {
            if (withParse && task.Status == GS1ExchangeTask.Statuses.OK ||
                                !withParse && task.Status == GS1ExchangeTask.Statuses.Parsing)
            {
                string title = withParse ? "Обновление базы данных" : "Подготовка данных";
                string message = withParse ? "Идёт обновление данных, полученых из ГС1..." : "Идёт подготовка данных, полученых из ГС1...";

                _dispatcherService.Invoke(title, message, okResultAction);
            }
            else
            {
                _dispatcherService.InvokeSilent(() =>
                {
                    errorResultAction("Задача не выполнена");
                });
            }
        }

        /// <summary>
        /// Like ProduceGtinAsync but writes the file with the present-GTIN export and the new date,
        /// returns nothing, and always requires the task to reach OK.
        /// </summary>
        public void UpdateDateTo(IEnumerable<DressModel> models, DateTime dateNew, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction)
        {
            GS1ExchangeTask task = new GS1ExchangeTask(models);
            _database.GS1ExchangeTasks.Add(task);
            _database.SaveChanges();
            ThreadPool.QueueUserWorkItem(x =>
            {
                lock (_lockObject)
                {
                    try
                    {
                        string gln = KIZSettings.Instance.GLN;
                        string password = KIZSettings.Instance.GS1Password;
                        ProcessTasksUploadUpdateToDate(gln, password, new List<GS1ExchangeTask>() { task }, changeStatus, dateNew);

                        CheckOkTask(okResultAction, errorResultAction, true, task);
                    }
                    catch (Exception ex)
                    {
                        _log.Write(ex);
                        _dispatcherService.InvokeSilent(() =>
                        {
                            errorResultAction(ex.Message);
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Загрузка всех моделей из ГС1.
        /// </summary>
        public GS1ExchangeTask LoadAllAsync(string gln, string password, Action<string, bool> changeStatus, Action okResultAction, Action<string> errorResultAction, bool withParse = true)
        {
            // The backup is taken before the LoadAll task is even recorded.
            _database.DoBackup();
            // LoadAll tasks start at ToUpload and skip file creation; their upload stage asks GS1
            // for an export and stores the returned file name.
            GS1ExchangeTask task = new GS1ExchangeTask() { Type = GS1ExchangeTask.Types.LoadAll, Status = GS1ExchangeTask.Statuses.ToUpload };
            _database.GS1ExchangeTasks.Add(task);
            _database.SaveChanges();
            ThreadPool.QueueUserWorkItem(x =>
            {
                lock (_lockObject)
                {
                    try
                    {
                        // Unlike the other entry points, the GLN and password are the caller's
                        // arguments rather than settings.
                        ProcessTasks(gln, password, new List<GS1ExchangeTask>() { task }, changeStatus, withParse);

                        // Same success rule as CheckOkTask, written inline.
                        if (withParse && task.Status == GS1ExchangeTask.Statuses.OK ||
                                !withParse && task.Status == GS1ExchangeTask.Statuses.Parsing)
                        {
                            string title = withParse ? "Обновление базы данных" : "Подготовка данных";
                            string message = withParse ? "Идёт обновление данных, полученых из ГС1..." : "Идёт подготовка данных, полученых из ГС1...";

                            _dispatcherService.Invoke(title, message, okResultAction);
                        }
                        else
                        {
                            _dispatcherService.InvokeSilent(() =>
                            {
                                errorResultAction("Задача не выполнена");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Write(ex);
                        _dispatcherService.InvokeSilent(() =>
                        {
                            errorResultAction(ex.Message);
                        });
                    }
                }
            });

            return task;
        }
        /// <summary>
        /// Отправить модели за GTIN в фоне
        /// </summary>
        public void ProduceGtinSilentInBackground(IEnumerable<DressModel> models)
        {
            // Only records the task; in this class nothing but TasksProcess, fed by the watcher,
            // will process it.
            GS1ExchangeTask task = new GS1ExchangeTask(models);
            _database.GS1ExchangeTasks.Add(task);
            _database.SaveChanges();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Background handler. Under the lock it first cancels expired or over-tried tasks on the
        /// dispatcher, then runs the full pipeline with settings credentials and parsing on. For
        /// example, a task created eight days ago or one with 301 attempts is marked Canceled,
        /// saved and counted in one notification.
        /// </summary>
        private void TasksProcess(List<GS1ExchangeTask> tasks)
        {
            lock (_lockObject)
            {
                _dispatcherService.InvokeSilent(() =>
                {
                    var cancelTasks = tasks.Where(x => (DateTime.Now - x.CreationTime > TTL) || (x.NumberOfAttempts > MaxNumberOfAttemptsForTask)).ToList();
                    if (cancelTasks.Any())
                    {
                        foreach (var task in cancelTasks)
                        {
                            task.Canceled = true;
                        }
                        _database.SaveChanges();
                        string message = string.Format("Обмен с GS1: {0} заданий было отменено, время ожидания или число попыток было превышено", cancelTasks.Count);
                        OnError(message);
                        _log.Write(message);
                    }
                    // Also drops tasks canceled before this pass, such as a LoadAll task cancelled
                    // by a critical import error; the passed-in list is changed in place.
                    tasks.RemoveAll(x => x.Canceled);
                });
                // Nothing left after cancelling means no connection attempt at all.
                if (tasks.IsNullOrEmpty())
                {
                    return;
                }
                try
                {
                    string gln = KIZSettings.Instance.GLN;
                    string password = KIZSettings.Instance.GS1Password;
                    // The status callback does nothing, since there is no user waiting on this
                    // run.
                    ProcessTasks(gln, password, tasks, (s, f) => { });
                }
                catch (WebException ex)
                {
                    const string message = "Ошибка в процессе получения GTIN";
                    _log.Write("Ошибка в процессе получения GTIN", ex);
                    _dispatcherService.InvokeSilent(() =>
                    {
                        OnError(message + ": " + ex.Message);
                    });
                }
                catch (Exception ex)
                {
                    // Unlike the web case, the notification includes the whole exception text, not
                    // just its Message.
                    const string message = "Неизвестная ошибка в процессе получения GTIN";
                    _log.Write("Неизвестная ошибка в процессе получения GTIN", ex );
                    _dispatcherService.InvokeSilent(() =>
                    {
                        OnError(message + ": " + ex);
                    });
                }
            }
        }
        /// <summary>
        /// Обработать задачи
        /// </summary>
        private void ProcessTasks(string gln, string password, List<GS1ExchangeTask> tasks, Action<string, bool> changeStatus, bool withParse = true)
        {
            
            var exportTasks = tasks.Where(x => x.Type == GS1ExchangeTask.Types.Export).Where(x => x.Status == GS1ExchangeTask.Statuses.ToSend).ToList();
            // Созадние файлов в исходящих из сериалов
            ProcessTasksCreateFileAndConnect(gln, password, exportTasks, changeStatus, _gs1ExcelService.SilentExport);

            // Отправка файлов
            ProcessTasksUpload(gln, password, tasks, changeStatus);

            // Получаем нужные файлы
            ProcessTasksDownload(gln, password, tasks, changeStatus, withParse);
        }

        /// <summary>
        /// Files are written for every Export task whatever its status, with publishDate passed to
        /// the export; upload sees only those tasks, but download and parse get the whole list with
        /// parsing on.
        /// </summary>
        private void ProcessTasksUploadUpdateToDate(string gln, string password, List<GS1ExchangeTask> tasks, Action<string, bool> changeStatus, DateTime? publishDate = null)
        {
            var updateTasks = tasks.Where(t => t.Type == GS1ExchangeTask.Types.Export).ToList();

            // Созадние файлов в исходящих из сериалов
            ProcessTasksCreateFileAndConnect(gln, password, updateTasks, changeStatus, _gs1ExcelService.SilentExportPresentGtin, publishDate);

            // Отправка файлов
            ProcessTasksUpload(gln, password, updateTasks, changeStatus);

            // Получаем нужные файлы
            ProcessTasksDownload(gln, password, tasks, changeStatus);
        }

        /// <summary>
        /// exportFunc gets the task's models, the full export path and the date, and must return
        /// true for the task to advance. The connection test runs after file creation even when the
        /// list is empty.
        /// </summary>
        private void ProcessTasksCreateFileAndConnect(string gln, string password, List<GS1ExchangeTask> tasks, Action<string, bool> changeStatus, Func<List<DressModel>, string, DateTime?, bool> exportFunc, DateTime? publishDate = null)
        {
            // Созадние файлов в исходящих из сериалов
            if (changeStatus != null) changeStatus("...Формируем файл для ГС1...", false);
            if (CreateFiles(tasks, exportFunc, publishDate))
            {
                // CreateFiles returns false only for an empty list, so the save is skipped only
                // when there was nothing to write.
                SaveChanges();
            }
            if (changeStatus != null) changeStatus("...Соединяемся с порталом GS1...", true);
            // A failed connection only notifies and logs; the following stages still run and hit
            // their own retries.
            ConnectToGS1(gln, password);
        }
        private void ProcessTasksUpload(string gln, string password, List<GS1ExchangeTask> tasks, Action<string, bool> changeStatus)
        {
            // Отправка файлов
            if (changeStatus != null) changeStatus("...Отправляем данные...", true);
            // Only tasks at ToUpload go out, which includes ones just written by CreateFiles in
            // the same call.
            if (Upload(tasks.Where(x => x.Status == GS1ExchangeTask.Statuses.ToUpload).ToList(), gln, password))
            {
                SaveChanges();
            }
        }

        private void ProcessTasksDownload(string gln, string password, List<GS1ExchangeTask> tasks, Action<string, bool> changeStatus, bool withParse = true)
        {
            // Получаем нужные файлы
            if (changeStatus != null) changeStatus("...Получаем данные...", true);
            if (Download(tasks.Where(x => x.Status == GS1ExchangeTask.Statuses.ToDownload).ToList(), gln, password))
            {
                SaveChanges();
            }
            // Without parsing, tasks stop at Parsing, which is what the callers' withParse false
            // rule treats as success.
            if (withParse)
            {
                if (changeStatus != null) changeStatus("...Анализируем файл ответа из ГС1...", false);
                if (Parse(tasks.Where(x => x.Status == GS1ExchangeTask.Statuses.Parsing).ToList()))
                {
                    SaveChanges();
                }
            }

        }

        /// <summary>
        /// Пробуем соединиться с сервисом ГС1
        /// </summary>
        private void ConnectToGS1(string gln, string password)
        {
            // Up to 1000 tests 200 ms apart, so at most about 200 s of sleeping before giving up.
            for (int i = 0; i < MaxNumberOfAttemptsForConnection; i++)
            {
                if (_gs1LowLevelInteractionService.Test(gln, password))
                {
                    return;
                }
                Thread.Sleep(200);
            }
            const string message = "Не удалось подключиться к серверу GS1";
            OnError(message);
            _log.Write(message);
        }

        /// <summary>
        /// Разбор полученных данных
        /// </summary>
        private bool Parse(List<GS1ExchangeTask> tasks)
        {
            if (tasks.Count == 0) return false;
            foreach (var task in tasks)
            {
                bool ok = false;
                // Both task types read the same "<FileName>_out.xlsx" response path.
                string pathToImportFile = GetPathToImportFile(task.FileName);
                // Only Export and LoadAll are handled; a task of another type stays at Parsing.
                switch (task.Type)
                {
                    case GS1ExchangeTask.Types.Export:
                        ParseOfExchangeTask(task, pathToImportFile, ref ok);
                        break;
                    case GS1ExchangeTask.Types.LoadAll:
                        ParseOfLoadAllTask(task, pathToImportFile, ref ok);
                        break;
                }
            }
            return true;
        }

        private void ParseOfLoadAllTask(GS1ExchangeTask task, string pathToImportFile, ref bool ok)
        {
            // A ref parameter cannot be used inside a lambda in C#, so the flag is copied into a
            // local, set inside the dispatched action, and written back after Invoke returns.
            var localOk = ok;
            _dispatcherService.Invoke("Обновление базы данных", "Выполняется импорт файлов, полученых из ГС1...", () =>
            {
                try
                {
                    string unableModelNames;
                    // Progress from the import is forwarded to the dispatcher's percent display.
                    _gs1ExcelService.SilentImport(pathToImportFile, (percent) => _dispatcherService.SetPercent(percent), out unableModelNames);
                    localOk = true;
                }
                catch (CriticalExcelServiceException ex)
                {
                    // A critical import error cancels the task outright, so TasksProcess drops it
                    // next pass, and shows a one-minute error notification.
                    task.Canceled = true;
                    _notificationService.AddNotify("Ошибка при обмене с ГС1. Задание отменено.", ex.Message, NotifyLevel.Error, TimeSpan.FromMinutes(1));
                    _log.Write(ex);
                }
                catch (Exception ex)
                {
                    // Any other error is only logged, leaving the task at Parsing with one more
                    // attempt, so it is retried later.
                    _log.Write(ex);
                }
            });
            ok = localOk;
            if (ok)
            {
                task.Status = GS1ExchangeTask.Statuses.OK;
            }
            else
            {
                task.NumberOfAttempts++;
            }
            // Saved directly here, not through the dispatcher-based SaveChanges.
            _database.SaveChanges();
        }

        private void ParseOfExchangeTask(GS1ExchangeTask task, string pathToImportFile, ref bool ok)
        {
            // Wrappers receive the GTINs and errors read from the response file; the models
            // themselves are not changed until the dispatched loop below.
            var wrappedModels = task.DressModels.Select(x => new DressModelWrapper(x)).ToList();
            try
            {
                // Any exception from filling counts as a failed parse and is not logged.
                ok = _gs1ExcelService.SilentImportFillGTIN(wrappedModels, pathToImportFile);
            }
            catch (Exception)
            { }

            if (ok)
            {
                _dispatcherService.Invoke("Обновление базы данных", "Выполняется импорт файлов, полученых из ГС1...", () =>
                {
                    List<DressModel> models = new List<DressModel>();
                    int count = wrappedModels.Count;
                    int i = 0;
                    foreach (var wrappedModel in wrappedModels)
                    {

                        // The counter is read before it increments, so with 4 models the bar shows
                        // 0, 25, 50 and 75 percent; an empty list never enters the loop, so count
                        // 0 causes no division.
                        double percent = (double)i++ / count * 100;
                        _dispatcherService.SetPercent(percent);

                        string newGtin = wrappedModel.GTIN;
                        var async = wrappedModel.DressModel;
                        var error = wrappedModel.Error; // выгружаем значения, на которые нужно будет обратить внимание после сохранения
                        // A model that already holds this same GTIN is skipped without any notice.
                        if (!string.IsNullOrEmpty(async.GTIN) && async.GTIN == newGtin)
                        {
                            continue;
                        }
                        if (DressModelWrapper.IsError(newGtin, error))
                        {
                            // Failed GTINs show a 120-second warning naming the model and the
                            // error text from the file.
                            OnError("Не получен GTIN для '" + async.FullName + "' по причине '" + error + "'", 120);
                        }
                        else if (_database.DressModels.Any(x => x.GTIN == newGtin))
                        {
                            var message = $"Получен уже существующий ГТИН {newGtin}. Вероятно, используется та же модель. ГТИН для модели [{async.ModelName}] не присвоен.";
                            _log.Write(message);
                            OnError(message);
                        }
                        else
                        {
                            async.GTIN = newGtin;
                            models.Add(async);
                        }
                    }
                    // The task becomes OK even when some models got no GTIN; those are only
                    // reported, not retried.
                    task.Status = GS1ExchangeTask.Statuses.OK;
                    _database.SaveChanges();
                    // Only models that actually received a GTIN are listed, and an empty list
                    // still produces a notification.
                    OnNewGTINsAppears(models);
                });
            }
            else
            {
                // The task stays at Parsing, so the next pass re-parses the same response file.
                var message = "Разбор завершен неудачно для файла " + task.FileName;
                _log.Write(message);
                task.NumberOfAttempts++;
            }
        }

        /// <summary>
        /// Загрузка данных из сервиса ГС1
        /// </summary>
        private bool Download(List<GS1ExchangeTask> tasks, string gln, string password)
        {
            if (tasks.Count == 0) return false;
            foreach (var task in tasks)
            {
                bool ok = false;
                Exception exception = null;
                try
                {
                    int count = 0;
                    do
                    {
                        try
                        {
                            var fileName = task.FileName;
                            var pathToImportFile = GetPathToImportFile(fileName);
                            if (task.Type == GS1ExchangeTask.Types.Export)
                            {
                                // Only the import download is given the application log.
                                ok = _gs1LowLevelInteractionService.DownloadImport(gln, password, fileName, pathToImportFile, KIZApp.Instance.Log);
                            }
                            else
                            {
                                ok = _gs1LowLevelInteractionService.DownloadExport(gln, password, fileName, pathToImportFile);
                            }
                        }
                        catch (WebException ex)
                        {
                            _log.Write(ex);
                        }
                        if (!ok)
                        {
                            Thread.Sleep(200);
                        }
                        count++;

                    } while (!ok && count < MaxNumberOfAttemptsForConnection);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                if (ok)
                {
                    // Parsing marks a downloaded response waiting to be read.
                    task.Status = GS1ExchangeTask.Statuses.Parsing;
                }
                else
                {
                    var message = "GS1 DownloadImport завершён неудачно для файла " + task.FileName;
                    _log.Write(message);
                    if (exception != null)
                    {
                        _log.Write(exception);
                    }
                    task.NumberOfAttempts++;
                }
            }
            // True for any non-empty list, so the caller saves even if every task failed, which
            // persists the raised attempt counts.
            return true;
        }

        /// <summary>
        /// Выгрузка задач в сервис ГС1
        /// </summary>
        private bool Upload(List<GS1ExchangeTask> tasks, string gln, string password)
        {
            if (tasks.Count == 0) return false;
            foreach (var task in tasks)
            {
                bool ok = false;
                Exception exception = null;
                try
                {
                    int count = 0;
                    do
                    {
                        try
                        {
                            if (task.Type == GS1ExchangeTask.Types.Export)
                            {
                                var pathToExportFile = GetPathToExportFile(task.FileName);
                                ok = _gs1LowLevelInteractionService.UploadImport(gln, password, pathToExportFile);
                            }
                            else if (task.Type == GS1ExchangeTask.Types.LoadAll)
                            {
                                var newFileNmame = _gs1LowLevelInteractionService.RequestExportAndReturnFileName(gln, password);
                                // An empty returned name counts as a failed attempt and is retried
                                // after the sleep.
                                if (!string.IsNullOrEmpty(newFileNmame))
                                {
                                    // The name from GS1 replaces the task's FileName so Download
                                    // can fetch it.
                                    task.FileName = newFileNmame;
                                    ok = true;
                                }
                            }
                        }
                        catch (WebException ex)
                        {
                            _log.Write(ex);
                        }
                        if (!ok)
                        {
                            Thread.Sleep(200);
                        }
                        count++;

                    } while (!ok && count < MaxNumberOfAttemptsForConnection);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                if (ok)
                {
                    task.Status = GS1ExchangeTask.Statuses.ToDownload;
                }
                else
                {
                    var message = "GS1 UploadImport завершён неудачно для файла " + task.FileName;
                    _log.Write(message);
                    if (exception != null)
                    {
                        _log.Write(exception);
                    }
                    task.NumberOfAttempts++;
                }
            }
            return true;
        }

        /// <summary>
        /// Выгрузка задачи в файл из модели
        /// </summary>
        private bool CreateFiles(List<GS1ExchangeTask> tasks, Func<List<DressModel>, string, DateTime?, bool> exportFunc, DateTime? datePublish = null)
        {
            if (tasks.Count == 0) return false;
            string fileName = null;
            string newFileName = null;
            foreach (var task in tasks)
            {
                bool ok = false;
                bool first = false;
                while (newFileName == fileName)
                {
                    if (first)
                    {
                        Thread.Sleep(500);
                    }
                    fileName = "Markirator_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    first = true;
                }
                newFileName = fileName;
                Exception exception = null;
                try
                {
                    // The export gets a snapshot list of the task's models.
                    var models = task.DressModels.ToList();
                    var pathToExportFile = GetPathToExportFile(fileName);
                    ok = exportFunc(models, pathToExportFile, datePublish);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                if (ok)
                {
                    // FileName is stored only on success, so a failed task keeps its old name and
                    // gets a new one on the next try.
                    task.FileName = newFileName;
                    task.Status = GS1ExchangeTask.Statuses.ToUpload;
                }
                else
                {
                    // The attempt is counted but the status stays, so ProcessTasks retries only
                    // tasks still at ToSend.
                    var message = "SilentExport завершён неудачно для файла " + fileName;
                    _log.Write(message);
                    if (exception != null)
                    {
                        _log.Write(exception);
                    }
                    task.NumberOfAttempts++;
                }
            }
            return true;
        }

        /// <summary>
        /// Имя файла для выгрузки в ГС1 с расширением
        /// </summary>
        private string GetPathToExportFile(string fileName)
        {
            return Path.Combine(KIZApp.Instance.GS1ExchangeFolder, fileName + ".xlsx");
        }

        /// <summary>
        /// Имя файла полученного из ГС1
        /// </summary>
        public static string GetPathToImportFile(string fileName)
        {
            return Path.Combine(KIZApp.Instance.GS1ExchangeFolder, fileName + "_out.xlsx");
        }


        /// <summary>
        /// Saves through the dispatcher's silent invoke, unlike the direct saves made in the parse
        /// and cancel paths.
        /// </summary>
        private void SaveChanges()
        {
            _dispatcherService.InvokeSilent(_database.SaveChanges);
        }

        protected void OnNewGTINsAppears(ICollection<DressModel> models)
        {
            // Lists each model as "ModelName : GTIN", comma separated.
            string message = "Получены новые GTIN номера: " + string.Join(", ", models.Select(x => x.ModelName + " : " + x.GTIN));
            _notificationService.AddNotify("Получены GTIN номера", message, NotifyLevel.OK, TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Silent once _showErrors is off; the default display time is 20 seconds, and
        /// ChechRepeatShowErrors is handed to the notification as its callback.
        /// </summary>
        protected void OnError(string message, double timeoutShowSec = 20)
        {
            if (_showErrors)
            {
                _notificationService.AddNotify("Автоматический обмен с GS1.", message, NotifyLevel.Warning, TimeSpan.FromSeconds(timeoutShowSec), ChechRepeatShowErrors);
            }
        }

        /// <summary>
        /// Asks the user only while errors are still shown; answering No turns off every later
        /// OnError notice, and Yes leaves them on.
        /// </summary>
        private void ChechRepeatShowErrors()
        {
            if (_showErrors)
            {
                _showErrors = _messageService.ShowYesNoQuestion("Уведомлять о дальнейших ошибках и предупреждениях при получении GTIN?");
            }
        }
        #endregion
    }
}
