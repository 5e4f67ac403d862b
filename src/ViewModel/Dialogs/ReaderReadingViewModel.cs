/*
 * A modal dialog waits for one RFID tag and resolves it to a GTIN, a KIZ record and a dress model.
 * Read stores four requirement flags, hooks Loaded and Unloaded and blocks on the view. Loaded
 * starts reading, and Unloaded unhooks the handlers and stops reading. TagReaded stops reading for
 * each tag and builds a ReadingResult. It then either restarts reading with an explanatory message
 * when a requirement fails, or closes the dialog with true. _inReadringState records whether the
 * RFID service is reading, and both TagReaded and Interrupt lock on the instance so that a tag and
 * an interrupt are never processed at the same time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Alnotor.Core;
using static Alnotor.RFID.GS1.Epc;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View.Abstract;
using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
using GalaSoft.MvvmLight.Command;
using System.Waf.Applications.Services;

namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    public class ReaderReadingViewModel : DialogViewModel<IReaderReading>
    {
        readonly IRfidService _rfidService;
        readonly IDatabase _database;
        IMessageService _messageService;
        IDispatcherService _dispatcherService;

        private bool _needGtin;
        private bool _needKIZ;
        private bool _searchKizByTID;
        private bool _canHasModel;
        /// <summary>
        /// This flag keeps Start and Stop from calling StartRead or StopRead twice, and makes
        /// TagReaded ignore tags that arrive after reading has stopped.
        /// </summary>
        bool _inReadringState;


        private string _searchText = "Поднесите КИЗ к считывателю";
        private string _headerText = "Идёт чтение";
        private ReadingResult _result;
        private ICommand _interruptCommand;


        public ReaderReadingViewModel(IReaderReading view, IRfidService rfidService, IDatabase database, IMessageService messageService, IDispatcherService dispatcherService) : base(view)
        {
            this._rfidService = rfidService;
            this._database = database;
            _messageService = messageService;
            _dispatcherService = dispatcherService;

            InterruptCommand = new RelayCommand(Interrupt);
        }


        public ReadingResult Read(object owner, bool needGtin, bool needKIZ, bool searchKizByTID, bool canHasModel)
        {
            _needGtin = needGtin;
            _needKIZ = needKIZ;
            _searchKizByTID = searchKizByTID;
            _canHasModel = canHasModel;

            // The handlers are attached on every Read call and removed in Unloaded, so repeated
            // calls do not stack them.
            ViewCore.Loaded += ViewCore_Loaded;
            ViewCore.Unloaded += ViewCore_Unloaded;

            bool? dialogResult = ViewCore.ShowDialog(owner);
            // Only a true dialog result returns the result; an interrupt, a start failure or an
            // exception closes with false, and Read returns null.
            if (dialogResult == true)
                return _result;

            return null;
        }

        void ViewCore_Loaded(object sender, RoutedEventArgs e)
        {
            _result = null;
            Start();
        }

        void ViewCore_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewCore.Loaded -= ViewCore_Loaded;
            ViewCore.Unloaded -= ViewCore_Unloaded;
            Stop(false, false);
        }

        void TagReaded(RfidTag tag)
        {
            lock (this)
            {
                if (!_inReadringState)
                {
                    SingletonBase<KIZApp>.Instance.Log.Write("ReaderReadingViewModel.TagReaded() while _inReadringState == false");
                    return;
                }

                // Reading is stopped before the lookups, and every rejecting branch below calls
                // Start again so that the user can present another tag.
                Stop(false, false);
                string gtin = null;
                try
                {
                    // Only an SGTIN identifier yields a GTIN; a NullReferenceException from
                    // missing EPC data is logged and leaves gtin null.
                    var idt = tag.EPCUIIBANK.EPCUII;
                    if (idt is Sgtin)
                        gtin = (idt as Sgtin).EAN13;
                }
                catch (NullReferenceException nre)
                {
                    SingletonBase<KIZApp>.Instance.Log.Write(nre);
                }
                try
                {
                    _result = new ReadingResult();
                    _result.RfidTag = tag;

                    // A missing GTIN rejects the tag only when _needGtin is set; otherwise
                    // processing continues, and the assignment below sets GTIN to the null or
                    // empty value just read.
                    if (string.IsNullOrEmpty(gtin))
                    {
                        _result.GTIN = "";
                        _result.KIZ = null;
                        _result.Model = null;
                        if (_needGtin)
                        {
                            HeaderText = "Поднесите другой КИЗ";
                            SearchText = "Не удалось определить штрихкод (GTIN) данной метки";
                            Start();
                            return;
                        }
                    }
                    _result.GTIN = gtin;

                    KIZEntity kiz;
                    // The KIZ record is matched either on its signed TID or on its written tag id,
                    // depending on the flag given to Read.
                    if (_searchKizByTID)
                    {
                        kiz = _database.KIZEntities.FirstOrDefault(x => x.SignTID.EqualsIgnoreCase(tag.TID.BinaryString));
                    }
                    else
                        kiz = _database.KIZEntities.FirstOrDefault(x => x.WritedTagId == tag.TagId);

                    _result.KIZ = kiz;

                    DressModel model;
                    // When the KIZ is linked to an item, the model is taken from that item;
                    // otherwise it is looked up by GTIN.
                    if (kiz?.Owner != null)
                    {
                        model = kiz.Owner.DressModel;
                    }
                    else
                        model = _database.DressModels.FirstOrDefault(x => x.GTIN.EqualsIgnoreCase(gtin));

                    if (_needKIZ && kiz == null)
                    {
                        HeaderText = "Не найден КИЗ!";
                        SearchText = "По метке с TID = " + tag?.TID?.BinaryString + " не найден номер KIZ." 
                            + Environment.NewLine + "Получите все КИЗ с портала \"Маркировка\"";
                        Start();
                        return;
                    }

                    // With _canHasModel false, a KIZ already linked to an item is rejected, and
                    // the message names that item's model.
                    if (!_canHasModel && kiz?.Owner != null)
                    {
                        HeaderText = "Неверный КИЗ! Поднесите другой КИЗ";
                        SearchText = "КИЗ промаркирован товаром - " + Environment.NewLine + kiz?.Owner?.DressModel?.CorrectFullName;
                        Start();
                        return;
                    }

                    _result.Model = model;
                    Finish(true);
                }
                catch (Exception e)
                {
                    SingletonBase<KIZApp>.Instance.Log.Write(e);
                    // Any other failure during the lookups is logged, and the dialog closes with
                    // false.
                    Finish(false);
                }
            }
        }

        void Finish(bool? dialogResult)
        {
            // Closing is routed through the dispatcher service so that Finish can be called from
            // the tag callback and from Start alike.
            _dispatcherService.InvokeSilent((Action) (() =>
            {
                ViewCore.DialogResult = dialogResult;
                ViewCore.Close();
            }));
        }

        #region Biding

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                    return;

                _searchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                if (string.Equals(_headerText, value, StringComparison.Ordinal))
                    return;

                _headerText = value;
                RaisePropertyChanged(() => HeaderText);
            }
        }

        public ICommand InterruptCommand
        {
            get { return _interruptCommand; }
            private set
            {
                if (_interruptCommand == value)
                    return;
                _interruptCommand = value;
                RaisePropertyChanged(() => InterruptCommand);
            }
        }

        #endregion

        void Start()
        {
            if (!_inReadringState)
            {
                _inReadringState = true;
                // If StartRead fails, the state is reset and the dialog closes with false, so Read
                // returns null.
                if (!_rfidService.StartRead(TagReaded, false))
                {
                    _inReadringState = false;
                    Finish(false);
                }
            }
        }

        void Stop(bool? result, bool close)
        {
            if (_inReadringState)
            {
                _rfidService.StopRead(false);
                _inReadringState = false;
                // Only Interrupt passes close as true; if reading has already stopped, the call
                // does nothing, so Interrupt then leaves the dialog open.
                if (close)
                    Finish(result);
            }
        }

        private void Interrupt()
        {
            lock (this)
            {
                Stop(false, true);
            }
        }

    }
}
