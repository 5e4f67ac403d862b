/*
 * Shows a progress window on its own background STA thread with its own dispatcher, so the window
 * keeps drawing while the main UI thread is busy. The constructor starts that thread and waits
 * until its dispatcher exists, and every later call to the window is marshalled through that
 * dispatcher. Begin disables all application windows and shows the progress window, and End
 * enables the windows again and hides it. Run pairs the two around an action with a finally block,
 * so the windows are enabled again even if the action throws.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Alnotor.RFID.KIZ.WPF.View.Dialogs;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    using System.Windows.Interop;
    using Alnotor.RFID.KIZ.WPF.Helpers;

    public class WaitingService : IWaitingService, INeedStartup, IDisposable
    {
        private readonly Thread waitThread;
        private Dispatcher waitThreadDispatcher;

        private Waiting window;

        public WaitingService()
        {
            waitThread = new Thread(WaitingThreadMethod);
            // Blocks until the waiting thread's dispatcher is ready, so no member that uses
            // waitThreadDispatcher is ever reached while it is null.
            RunWaitingThread();
        }

        private void Close()
        {
            // Hides rather than closes, so the same window can be shown again by the next Begin.
            waitThreadDispatcher.Invoke(new Action(() => {window?.Hide(); }));
        }

        public void Run(string title, string message, Action<IWaitingService> action, bool canClose = true)
        {
            Begin(title, message, canClose);
            try
            {
                // The action receives this service, so it can update the percent, title, message
                // and info lines while it runs.
                action(this);
            }
            finally
            {
                End();
            }
        }

        public void SetPercent(double value)
        {
            waitThreadDispatcher.Invoke(new Action(() => {window?.SetPercent(value);}));
        }

        private string _title;

        public string Title
        {
            get { return _title; }
            // Invoke blocks until the field is written on the waiting thread, so a read right
            // after the set sees the new value.
            set { waitThreadDispatcher.Invoke(new Action(() =>
            {
                _title = value;
                window?.SetTitle(_title);
})); }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set { waitThreadDispatcher.Invoke(new Action(() =>
            {
                _message = value;
                window?.SetContent(_message);
            })); }
        }

        public void AddInfo(string line)
        {
            waitThreadDispatcher.Invoke(new Action(()=>{window?.AddInfo(line);}));
        }

        public void Begin(string title, string message, bool canClose = true)
        {
            SetEnableAllWindows(false);
            waitThreadDispatcher.Invoke(new Action(() =>
                                            {
                                                // Setting these properties here is safe because
                                                // Invoke on the dispatcher's own thread runs the
                                                // action directly instead of waiting on itself.
                                                Title = title;
                                                Message = message;
                                                window.CanClose = false;
                                                if (!window.IsVisible)
                                                {
                                                    window.Show();
                                                    // Brings the progress window in front of the now
                                                    // disabled application windows.
                                                    SetWindowPosWin32Helper.SetForegroundWindow(window);
                                                }
                                            }));
        }

        public void End()
        {
            SetEnableAllWindows(true);
            Close();
        }

        private void SetEnableAllWindows(bool value)
        {
            Dispatcher dispatcher = Application.Current.Dispatcher;
            Action afterAllWindowBlockAction = () =>
            {
                foreach (Window win in Application.Current.Windows)
                    win.IsEnabled = value;
            };
            // The application windows belong to the main UI thread. Code already on that thread
            // runs the loop directly, and calls from other threads wait on the main dispatcher.
            if (dispatcher.Thread == Thread.CurrentThread)
            {
                afterAllWindowBlockAction();
            }
            else
            {
                dispatcher.Invoke(afterAllWindowBlockAction);
            }
        }

        #region Thread

        public void Dispose()
        {
            if (window != null)
            {
                try
                {
                    // The window lives on the waiting thread, so it is closed through its own
                    // dispatcher. Errors are ignored so that the shutdown below still runs.
                    window.Dispatcher?.Invoke(new Action(() => window.Close()));
                }
                catch {}
            }

            // Ends the dispatcher loop of the waiting thread, so Dispatcher.Run returns and the
            // thread can finish.
            waitThreadDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        private void WaitingThreadMethod()
        {
            // Creating the window on this thread makes the thread its owner and gives the thread a
            // dispatcher that the constructor can find.
            window = new Waiting();
            Dispatcher.Run();
        }

        private void RunWaitingThread()
        {
            // WPF windows need an STA thread, and making it a background thread keeps it from
            // holding the process open.
            waitThread.SetApartmentState(ApartmentState.STA);
            waitThread.IsBackground = true;
            waitThread.Start();

            // Dispatcher.FromThread returns null until the new thread has created its dispatcher,
            // so the loop polls every 100 ms until it appears.
            while (waitThreadDispatcher == null)
            {
                try
                {
                    var dispatcher = Dispatcher.FromThread(waitThread);
                    if (dispatcher != null)
                    {
                        waitThreadDispatcher = dispatcher;
                        break;
                    }
                }
                catch
                {
                }
                Thread.Sleep(100);
            }
        }
        #endregion Thread
    }
}
