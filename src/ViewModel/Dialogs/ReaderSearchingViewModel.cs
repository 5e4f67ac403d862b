/*
 * Searches for local RFID readers on a thread-pool thread while a modal dialog is shown. Search
 * blocks in ShowDialog until the background work closes the dialog through the Dispatcher. It then
 * returns the first reader's URL and name, or null if none was found. A static flag and lock allow
 * one search at a time across all instances. Interrupt closes the dialog early.
 */
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Waf.Applications.Services;
using System.Windows.Input;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class ReaderSearchingViewModel : DialogViewModel<IReaderSearching>
    {
        public IMessageService _messageService;

        public ReaderSearchingViewModel(IReaderSearching view, IMessageService messageService)
            : base(view)
        {
            _messageService = messageService;
            InterruptCommand = new RelayCommand(Interrupt);
        }

        /// <summary>
        /// Both statics are shared by every instance, so a search in one dialog blocks searches in
        /// the others.
        /// </summary>
        public static object _lockObj = new object();
        public static bool _inSearchingState = false;
        public bool _silent = false;
        private ReaderDataModel _result;
        public ReaderDataModel Search(System.Waf.Applications.IView owner)
        {
            return Search(owner, false);
        }
        /// <summary>
        /// silent suppresses the "not found" error message.
        /// </summary>
        public ReaderDataModel Search(System.Waf.Applications.IView owner, bool silent)
        {
            _silent = silent;
            _interrupted = false;
            // Queued before ShowDialog because ShowDialog blocks until the background work closes
            // the dialog.
            ThreadPool.QueueUserWorkItem(SearchingAsync);
            ViewCore.ShowDialog(owner);
            return _result;
        }


        private void SearchingAsync(object state)
        {
            // Checked once without the lock and again inside it; a second queued search that loses
            // the race closes its dialog and returns without searching.
            if (!_inSearchingState)
            {
                lock (_lockObj)
                {
                    if (_inSearchingState)
                    {
                        // Closing goes through the Dispatcher because this code runs on a pool
                        // thread.
                        ViewCore.Dispatcher.BeginInvoke(new Action(() => ViewCore.Close()));
                        return;
                    }

                    _inSearchingState = true;
                    // The lookup runs while holding the lock, so a competing search waits here and
                    // then finds the flag still set.
                    SearchingReader();
                    // The flag is reset in SearchingEnd on the UI thread, after the lock has
                    // already been released.
                    ViewCore.Dispatcher.BeginInvoke(new Action(SearchingEnd));
                }
            }
            else
            {
                ViewCore.Dispatcher.BeginInvoke(new Action(() => ViewCore.Close()));
            }
        }

        private void SearchingEnd()
        {
            // If the search was interrupted, the dialog is already closed, so only the flag is
            // reset.
            if (!_interrupted)
            {
                if (_result == null && !_silent)
                {
                    _messageService.ShowError(ViewCore, "Считыватели не найдены");
                }
                ViewCore.Close();
            }
            _inSearchingState = false;
        }

        private ICommand _interruptCommand;
        public ICommand InterruptCommand
        {
            get
            {
                return _interruptCommand;
            }
            private set
            {
                if (_interruptCommand == value) { return; }
                _interruptCommand = value;
                RaisePropertyChanged("InterruptCommand");
            }
        }

        private bool _interrupted;

        private void Interrupt()
        {
            // Acts only during a search. Setting _interrupted stops SearchingEnd from showing the
            // error or closing the dialog a second time.
            if (_inSearchingState && !_interrupted)
            {
                _interrupted = true;
                ViewCore.Close();
            }
        }

        private void SearchingReader()
        {
            try
            {
                var readerCollection = RfidReader.LookupLocalReaders();
                if (readerCollection != null && readerCollection.Count > 0)
                {
                    // Only the first reader's URL and name are kept. Every found reader is then
                    // disconnected and disposed, and any errors from that are ignored.
                    var theReader = readerCollection[0];
                    var url = theReader.Url;
                    var name = theReader.DisplayName;
                    _result = new ReaderDataModel(url, name);
                    foreach (var item in readerCollection)
                    {
                        try
                        {
                            item.Disconnect();
                            item.Dispose();
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged. _result stays unchanged, so SearchingEnd reports "not
                // found" if it is still null and silent is off.
                KIZApp.Instance.Log.Write("Ошибка в процессе поиска считывателя", e);
            }
        }
    }
}
