using System;
using System.Windows;
using System.Windows.Threading;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// Сервис управления UI потоком
    /// </summary>
    public class DispatcherService : IDispatcherService
    {
        /// <summary>
        /// Supplies the waiting indicator for Invoke and receives the progress values passed to
        /// SetPercent.
        /// </summary>
        private IWaitingService _waitingService;

        public DispatcherService(IWaitingService  waitingService)
        {
            _waitingService = waitingService;
        }

        /// <summary>
        /// Read on every call and can be null when no WPF Application exists, for example during
        /// shutdown or outside the UI host; each caller checks for null before using it.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get
            {
                return Application.Current?.Dispatcher;
            }
        }

        /// <summary>
        /// Выполнение действия в UI потоке с индикатором ожидания
        /// </summary>
        public void Invoke(string title, string message, Action action)
        {
            // The action is handed to the waiting service with cancellation allowed, and
            // InvokeSilent then moves it onto the UI thread, so the indicator stays up while it
            // runs.
            _waitingService.Run(title, message, ws =>
            {

                InvokeSilent(action);

            },
            canClose: true);
        }

        /// <summary>
        /// Безусловное выполнение действия в UI потоке
        /// </summary>
        public void BeginInvoke(Action action)
        {
            // With no application dispatcher the action is dropped without being run and without
            // an error.
            if (Dispatcher == null)
                return;

            // On the UI thread the action runs at once and synchronously; from any other thread it
            // is only queued, so the caller cannot rely on it having run when this method returns.
            if (Dispatcher.CheckAccess())
                //если мы находимся уже в UI потоке 
                action();
            else
                //выполняем асинхронно
                Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Выполнение действия в UI потоке
        /// </summary>
        public void InvokeSilent(Action action)
        {
            // Wraps the void action so both overloads share one dispatch path; the null result is
            // discarded.
            InvokeSilent<object>(() => { action(); return null; });
        }

        /// <summary>
        /// Установка индикатора прогресса
        /// </summary>
        public void SetPercent(double value)
        {
            _waitingService.SetPercent(value);
        }

        /// <summary>
        /// Выполнение действия в UI потоке поверх текущего
        /// </summary>
        public T InvokeSilent<T>(Func<T> action)
        {
            // With no dispatcher the action is not run and default(T) comes back, so a null or
            // zero result can also mean nothing ran.
            if (Dispatcher == null)
                return default(T);

            // Calling Dispatcher.Invoke from the UI thread itself would re-enter the dispatcher,
            // so the action is called directly here instead.
            if (Dispatcher.CheckAccess())
                //если мы находимся уже в UI потоке 
                return action();

            // The exception is captured inside the dispatched delegate and rethrown on the calling
            // thread, so callers see the action's own exception type.
            Exception lastEx = null;
            T result = default(T);

            Dispatcher.Invoke((Action)(() =>
            {
                                        //выполняем с ожиданием в UI потоке
                                        try
                {
                    result = action();
                }
                catch (Exception ex)
                {
                    lastEx = ex;
                }
            }));
            if (lastEx != null)
                throw lastEx;
            return result;
        }
    }
}
