/*
 * Runs GS1 and marking-system exchanges behind a modal progress dialog. Each public entry point
 * checks credentials where the operation needs them. It then starts an asynchronous exchange with
 * ChangeStatus, OkResult and ErrorResult as callbacks, arms a one-shot timer and blocks in
 * ViewCore.ShowDialog until a callback closes the view. OkResult simply closes the view.
 * ErrorResult, the timer and the cancel command close the view and then open the break dialog for
 * the current models. _showManualExchangeInResult decides whether that break dialog offers manual
 * exchange, and _canClose, exposed as CanClose, is set true before every close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using System.Waf.Applications.Services;
using System.Windows;
using System.Windows.Input;
using Alnotor.RFID.KIZ.DB.Abstract;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class ProcessGtinOnlineViewModel : DialogViewModel<IProcessGtinOnline>
    {
        /// <summary>
        /// 180000 ms, or three minutes, is used as the timer's due time.
        /// </summary>
        private const int _timeout = 180000;

        /// <summary>
        /// The timer is created without a due time, so it fires only after Change or Set arms it.
        /// </summary>
        private readonly Timer _timeoutTimer;

        private readonly IGS1ExchangeService _gs1ExchangeService;
        private readonly IDatabase _database;
        private readonly IMessageService _messageService;
        private readonly INotificationService _notificationService;
        private readonly IMarkingExchangeService _markingExchangeService;

        private IEnumerable<DressModel> _models;

        private string _exchangeMessage;
        private ICommand _cancelExchangeCommand;

        /// <summary>
        /// ChangeStatus sets this on every status update; while it is false, a timer tick re-arms
        /// the timer instead of failing the exchange.
        /// </summary>
        bool _needTimeoutInThisOperation = true;
        bool _canClose = true;

        public ProcessGtinOnlineViewModel(IProcessGtinOnline view, IGS1ExchangeService gs1ExchangeService, IDatabase database, IMessageService messageService
            , IMarkingExchangeService markingExchangeService, INotificationService notificationService)
            : base(view)
        {
            ExchangeMessage = "Операция выполняется";
            _gs1ExchangeService = gs1ExchangeService;
            _database = database;
            _messageService = messageService;
            _markingExchangeService = markingExchangeService;
            _notificationService = notificationService;
            CancelExchangeCommand = new RelayCommand(CancelExchange);
            _timeoutTimer = new Timer(TimeoutTimerTick);
        }

        /// <summary>
        /// This flag is static, so every instance shares it: the missing-credentials warning
        /// appears once until repeatWarning, GetAllModelsFromGS1 or SendDocToGISM resets it.
        /// </summary>
        private static bool _warningShowed = false;
        private bool _showManualExchangeInResult;
        #region Управление импортом

        /// <summary>
        /// Получение и показ GTIN для моделей, у которых GTIN не задан
        /// </summary>
        public void ShowDialog(bool repeatWarning = false)
        {
            _showManualExchangeInResult = true;
            // Only visible models with a null GTIN are selected; the follow-up call passes
            // repeatWarning true, so the credentials warning can show again.
            var models = _database.DressModels.Where(model => model.GTIN == null && !model.IsHide).ToList();
            if (models.Count == 0)
            {
                _messageService.ShowMessage("Изделия с отсутствующим GTIN отсутствуют");
                return;
            }
            string msg = $"Найдено {models.Count} изделий с отсутствующим GTIN. Получить для них GTIN?";
            bool result = _messageService.ShowOKCancelQuestion(msg);
            if(result)
                ShowDialog(models, true);
        }

        public void ShowDialog(IEnumerable<DressModel> models, bool repeatWarning = false, bool withNoCheckDialog = true)
        {
            _showManualExchangeInResult = true;
            if (repeatWarning)
                _warningShowed = false;

            _models = models;
            var gln = ConfigBase<KIZSettings>.Instance.GLN;
            var password = ConfigBase<KIZSettings>.Instance.GS1Password;
            if (!TestGLNAndPassword(gln, password))
                return;

            // The three callbacks receive the exchange's progress, success and failure; the
            // returned task is inspected only after the dialog closes.
            var task = _gs1ExchangeService.ProduceGtinAsync(models, ChangeStatus, OkResult, ErrorResult, withNoCheckDialog);

            // A period of Timeout.Infinite makes the timer fire once, three minutes from now,
            // unless ChangeStatus keeps re-arming it.
            _timeoutTimer.Change(_timeout, Timeout.Infinite);

            ViewCore.ShowDialog(Application.Current.MainWindow);

            // With withNoCheckDialog false, the task status after the dialog closes decides the
            // next step: Sent opens the import training dialog, and any other status shows an
            // error.
            if (!withNoCheckDialog)
            {
                if (task.Status == GS1ExchangeTask.Statuses.Sent)
                    GetInstance<ImportDressModelsViewModel>().ShowTrainDialog(task);
                else
                    _messageService.ShowError("Невозможно получить данные для импорта!");
            }
        }

        public void GetAllModelsFromGS1(string gln, string password, bool canClose = true, bool withNoCheckDialog = true, Action completed = null)
        {
            _canClose = canClose;
            _showManualExchangeInResult = false;
            _warningShowed = false;
            if (!TestGLNAndPassword(gln, password))
                return;

            var task = _gs1ExchangeService.LoadAllAsync(gln, password, ChangeStatus, OkResult, ErrorResult, withNoCheckDialog);

            _timeoutTimer.Set(_timeout);

            ViewCore.ShowDialog(Application.Current.MainWindow);

            if (!withNoCheckDialog)
            {
                if (task.Status == GS1ExchangeTask.Statuses.Sent)
                {
                    var im = GetInstance<ImportDressModelsViewModel>();
                    // The callback is stored and invoked once from Im_ImportCompleted, which also
                    // unsubscribes itself so that a later import does not fire it again.
                    _allModelsGetCompleted = completed;
                    im.ImportCompleted += Im_ImportCompleted;
                    im.ShowTrainDialog(task, true);
                }
                else
                    _messageService.ShowError("Невозможно получить данные для импорта!");
            }
        }

        private void Im_ImportCompleted(object sender, EventArgs e)
        {
            var vm = sender as ImportDressModelsViewModel;
            if (vm != null)
                vm.ImportCompleted -= Im_ImportCompleted;
            _allModelsGetCompleted?.Invoke();
            _allModelsGetCompleted = null;
        }

        private Action _allModelsGetCompleted;

        public void PublishModels(IEnumerable<DressModel> publishModels, DateTime publishDate)
        {
            // Count() enumerates the sequence; a null or empty sequence does nothing at all.
            if (publishModels != null && publishModels.Count() > 0)
            {
                _showManualExchangeInResult = true;
                _models = publishModels;
                var gln = ConfigBase<KIZSettings>.Instance.GLN;
                var password = ConfigBase<KIZSettings>.Instance.GS1Password;
                if (!TestGLNAndPassword(gln, password))
                    return;

                var res = ViewModelLocator.Instance.GetInstance<MessageBoxWithCheckBoxViewModel>().ShowDialog(View, "Публикация всех моделей",
                    "После публикации всех моделей данные о них попадут в GS1 и в ФНС, и Вы больше не сможете отредактировать их!",
                    "Опубликовать", "Отмена");
                // The dialog result is a nullable bool, so only an explicit true publishes; false
                // or null cancels.
                if (res == true)
                {
                    _gs1ExchangeService.UpdateDateTo(publishModels, publishDate, ChangeStatus, OkResult, ErrorResult);

                    _timeoutTimer.Change(_timeout, Timeout.Infinite);

                    ViewCore.ShowDialog(Application.Current.MainWindow);
                }
            }
        }

        public void SendDocToGISM(string xmlQuery, ICanExchangeWithGism parent)
        {
            ViewCore.Title = "Обмен с системой \"Маркировка\"";
            _canClose = true;
            _showManualExchangeInResult = false;
            _warningShowed = false;

            // Unlike the GS1 paths, this path performs no credentials check before sending.
            _markingExchangeService.CreateAndSendDocument(xmlQuery, parent, true,
                ChangeStatus, OkResult, ErrorResult);

            _timeoutTimer.Set(_timeout);

            ViewCore.ShowDialog(Application.Current.MainWindow);
        }

        private void ErrorResult(string message)
        {
            if (!string.IsNullOrEmpty(message))
                _notificationService.AddNotify("Ошибка", message, NotifyLevel.Warning, TimeSpan.FromSeconds(30));
            // If the view is no longer loaded, for example because an earlier callback or the
            // timeout already closed it, only the notification is posted and the break dialog is
            // not opened again.
            if (ViewCore.IsLoaded)
            {
                _canClose = true;
                ViewCore.Close();
                GetInstance<ProcessGtinOnlineBreakViewModel>().ShowDialog(null, _models, _showManualExchangeInResult);
            }
        }

        private void OkResult()
        {
            _canClose = true;
            ViewCore.Close();
        }

        private bool TestGLNAndPassword(string gln, string password)
        {
            if (string.IsNullOrEmpty(gln) || string.IsNullOrEmpty(password))
            {
                if (!_warningShowed)
                {
                    _messageService.ShowWarning("Внимание! Не указан логин и/или пароль для GS1. Автоматическое получение GTIN невозможно.");
                    _warningShowed = true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The exchange sets needTimeout with each status. Dispatcher.BeginInvoke posts the message
        /// update to the view's UI thread without waiting for it.
        /// </summary>
        private void ChangeStatus(string newStatus, bool needTimeout)
        {
            _needTimeoutInThisOperation = needTimeout;
            ViewCore.Dispatcher.BeginInvoke((Action) (() => ExchangeMessage = newStatus));
        }

        #endregion

        public string ExchangeMessage
        {
            get { return _exchangeMessage; }
            private set
            {
                if (string.Equals(_exchangeMessage, value, StringComparison.Ordinal))
                    return;
                _exchangeMessage = value;
                RaisePropertyChanged(() => ExchangeMessage);
            }
        }

        public ICommand CancelExchangeCommand
        {
            get { return this._cancelExchangeCommand; }
            private set
            {
                if (_cancelExchangeCommand == value)
                    return;
                _cancelExchangeCommand = value;
                RaisePropertyChanged(() => CancelExchangeCommand);
            }
        }

        public bool CanClose => _canClose;

        #region Таймер

        /// <summary>
        /// A System.Threading.Timer calls this on a thread-pool thread, so ErrorResult is run
        /// synchronously on the UI thread through Dispatcher.Invoke; when the current step needs no
        /// timeout, the timer is armed for another three minutes instead.
        /// </summary>
        private void TimeoutTimerTick(Object state)
        {
            if (_needTimeoutInThisOperation)
                ViewCore.Dispatcher.Invoke((Action) (() => ErrorResult(null)));
            else
                _timeoutTimer.Set(_timeout);
        }
        #endregion

        #region Команды

        private void CancelExchange()
        {
            // Cancelling is handled the same way as a failure with no message: the dialog closes
            // and the break dialog opens.
            ErrorResult(null);
        }

        #endregion
    }
}
