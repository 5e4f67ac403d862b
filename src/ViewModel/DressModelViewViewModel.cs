/*
 * Shows the model name and KIZ code of the latest RFID reading and can clear them again after a
 * delay. The NewRfid command hands each ReadingResult to NewRfidTag. NewRfidTag stops any running
 * timer, stores the result and, when IsAutoClear is set, starts a System.Timers.Timer whose
 * Elapsed handler clears the result. The Timer field is shared with that handler, which runs on a
 * thread-pool thread, so every access goes through _timerLock. ShowDialog opens the view only when
 * a reader URL is configured and a reader can be obtained, and closes the reader afterwards on
 * every path.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel
{
    using System;
    using System.Waf.Applications;
    using System.Waf.Applications.Services;
    using System.Waf.Presentation;
    using System.Windows;
    using System.Windows.Input;

    using Alnotor.RFID.KIZ.WPF.DataModels;
    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.Managers;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;

    using GalaSoft.MvvmLight.Command;
    using System.Timers;

    public class DressModelViewViewModel : DialogViewModel<IDressModelView>
    {
        public DressModelViewViewModel(IDressModelView view) : base(view)
        {
            this.NewRfid = new RelayCommand<ReadingResult>(this.NewRfidTag);
        }

        #region Clean-up
        /// <summary>
        /// Does the same clean-up as OnClose, for an instance that is collected without having been
        /// closed.
        /// </summary>
        ~DressModelViewViewModel()
        {
            StopTimer();
            this.IsRfidEnable = false;
        }

        protected override void OnClose()
        {
            StopTimer();
            this.IsRfidEnable = false;
        }
        #endregion

        #region Commands
        private ICommand _newRfid;

        public ICommand NewRfid
        {
            get
            {
                return this._newRfid;
            }
            private set
            {
                if (object.Equals(this._newRfid, value))
                {
                    return;
                }

                this._newRfid = value;
                this.RaisePropertyChanged("NewRfid");
            }
        }
        #endregion

        #region Setting
        public ReadingResult ReadingResult
        {
            get
            {
                return this._readingResult;
            }

            set
            {
                // Compared by reference, so assigning the same instance again raises nothing.
                // ModelName and KIZ are raised here as well because both are computed from this
                // value.
                if (object.ReferenceEquals(this._readingResult, value))
                {
                    return;
                }

                this._readingResult = value;
                this.RaisePropertyChanged("ModelName");
                this.RaisePropertyChanged("KIZ");
                this.RaisePropertyChanged("ReadingResult");
            }
        }

        public string Interval
        {
            get
            {
                return this._interval;
            }

            set
            {
                if (object.Equals(this._interval, value))
                {
                    return;
                }

                this._interval = value;
                this.RaisePropertyChanged("Interval");
            }
        }

        public bool IsAutoClear
        {
            get
            {
                return this._isAutoClear;
            }

            set
            {
                if (object.Equals(this._isAutoClear, value))
                {
                    return;
                }

                this._isAutoClear = value;
                this.RaisePropertyChanged("IsAutoClear");
            }
        }

        /// <summary>
        /// Starts true. In this class only OnClose and the finalizer turn it off.
        /// </summary>
        private bool _isRfidEnable = true;

        private ReadingResult _readingResult;

        /// <summary>
        /// Read by NewRfidTag as a number of seconds.
        /// </summary>
        private string _interval = "5";

        private bool _isAutoClear = true;

        public bool IsRfidEnable
        {
            get
            {
                return _isRfidEnable;
            }
            set
            {
                if (_isRfidEnable == value)
                {
                    return;
                }

                _isRfidEnable = value;
                RaisePropertyChanged("IsRfidEnable");
            }
        }

        /// <summary>
        /// Returns null while no reading is shown. When a reading has no Model, it returns a
        /// not-found message that includes the GTIN, or a missing-GTIN message when the GTIN is
        /// null or empty.
        /// </summary>
        public string ModelName
        {
            get
            {
                if (this.ReadingResult == null)
                {
                    return null;
                }

                if (this.ReadingResult.Model == null)
                {
                    if (!string.IsNullOrEmpty(this.ReadingResult.GTIN))
                    {
                        return string.Format("Модель по ШК = {0} не найдена", ReadingResult.GTIN);
                    }
                    else
                    {
                        return "Отсутствует GTIN (пустая метка)";
                    }
                }

                return this.ReadingResult.Model.ModelName;
            }
        }

        /// <summary>
        /// Returns null while no reading is shown, a fixed message when the reading has no KIZ, and
        /// otherwise that KIZ's SignNum.
        /// </summary>
        public string KIZ
        {
            get
            {
                if (this.ReadingResult == null)
                {
                    return null;
                }

                if (this.ReadingResult.KIZ == null)
                {
                    return "Отсутствует соответствующий КИЗ";
                }

                return this.ReadingResult.KIZ.SignNum;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Stopping the old timer first means each new tag restarts the countdown, and the previous
        /// tag's timer cannot clear it. StopTimer takes the same lock again, which is allowed
        /// because a C# lock can be re-entered on the same thread.
        /// </summary>
        private void NewRfidTag(ReadingResult obj)
        {
            lock (_timerLock)
            {
                StopTimer();
                ReadingResult = obj;
                this.RaisePropertyChanged(() => ReadingResult);
                this.RaisePropertyChanged(() => ModelName);
                this.RaisePropertyChanged(() => KIZ);

                if (IsAutoClear)
                {
                    // The delay is taken from the Interval property in seconds; 5 seconds is used
                    // when it is not a positive whole number.
                    var interval = 5;
                    int parsed;
                    if (int.TryParse(Interval, out parsed) && parsed > 0)
                    {
                        interval = parsed;
                    }
                    // Timer.Interval is in milliseconds. For example, Interval "3" gives 3000.0,
                    // and "0" or "abc" falls back to 5000.0. A fresh Timer is created for every
                    // tag.
                    Timer = new Timer { Interval = interval * 1000.0 };
                    Timer.Elapsed += TimerElapsed;
                    Timer.Start();
                }
            }
        }

        /// <summary>
        /// Does nothing when no timer exists. Unsubscribing and nulling the field lets TimerElapsed
        /// recognise events that come from a timer already dropped.
        /// </summary>
        private void StopTimer()
        {
            lock (_timerLock)
            {
                if (Timer != null)
                {
                    Timer.Stop();
                    Timer.Elapsed -= TimerElapsed;
                    Timer = null;
                }
            }
        }

        private readonly object _timerLock = new object();

        internal Timer Timer;

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_timerLock)
            {
                // An Elapsed event may already be queued when its timer is stopped or replaced. It
                // arrives here with a sender that is no longer Timer and is ignored, so it cannot
                // clear a newer reading.
                if (!object.ReferenceEquals(sender, Timer))
                {
                    return;
                }

                StopTimer();
                ReadingResult = null;
            }
            // These notifications are raised after the lock is released, on the timer's
            // thread-pool thread.
            this.RaisePropertyChanged(() => ReadingResult);
            this.RaisePropertyChanged(() => ModelName);
            this.RaisePropertyChanged(() => KIZ);
        }

        /// <summary>
        /// GetReader(true) is used here only to check that a reader can be obtained. CloseReader
        /// runs after every branch, including the two error branches where no dialog is shown.
        /// </summary>
        public void ShowDialog(IView owner)
        {
            if (!string.IsNullOrEmpty(KIZSettings.Instance.RfidReaderUrl))
            {
                var reader = ViewModelLocator.Instance.GetInstance<IRfidService>().GetReader(true);
                if (null == reader)
                {
                    var message = string.Format("Ошибка при подключении к ридеру по URL: {0}", KIZSettings.Instance.RfidReaderUrl);
                    ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(message);
                }
                else
                {
                    ViewCore.ShowDialog(owner);
                }
            }
            else
            {
                var message = string.Format("Необходимо указать ридер в настройках приложения");
                ViewModelLocator.Instance.GetInstance<IMessageService>().ShowError(message);
            }

            ViewModelLocator.Instance.GetInstance<IRfidService>().CloseReader();            
        }
        #endregion
    }    
}
