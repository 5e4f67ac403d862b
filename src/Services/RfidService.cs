/*
 * Owns one lazily created radio-tag reader and runs all reading and writing through it. On first
 * use, GetReader builds the reader from the URL in the settings, connects it and sets its transmit
 * power. It also reconnects the reader if the link drops and refreshes the licence service
 * afterwards. StartRead subscribes to TagRead and starts a lookup that passes each tag to the
 * caller's callback until StopRead ends it, while Write puts a product code onto one tag. Both
 * check the reader's licence first and show an error instead of working when it is missing.
 */
using System.Linq;
using System.Waf.Applications.Services;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    using System;
    using Alnotor.RFID.KIZ.WPF.ViewModel;
    using Alnotor.RFID;
    using Alnotor.RFID.KIZ.WPF.DataModels;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
    using Alnotor.RFID.GS1;
    using Alnotor.Core;

    public interface IRfidService
    {
        Alnotor.RFID.KIZ.WPF.DataModels.ReaderDataModel FindReader();

        void CloseReader();

        bool StartRead(Action<RfidTag> callback, bool silent = false);

        void StopRead(bool silent = false);

        bool Write(string tagId, RfidTag.TID_BANK tid, RfidTag.EPCUII_BANK.PC_FIELD basePC, Alnotor.RFID.GS1.Epc epc);

        RfidReader GetReader(bool silent);
    }

    public class RfidService : IRfidService
    {
        /// <summary>
        /// The callback that receives tags seen while reading; StartRead replaces it on each call.
        /// </summary>
        private Action<RfidTag> _readedAction;
        private RfidReader _reader;
        private readonly IMessageService _messageService;

        private Action<bool> writeResult;
        /// <summary>
        /// Lets a second StartRead first stop the running lookup and drop the old event
        /// subscription.
        /// </summary>
        private bool _inReadMode;

        public RfidService(IMessageService messageService)
        {
            _messageService = messageService;
        }

        /// <summary>
        /// Every access goes through GetReader in non-silent mode, so it may create or reconnect
        /// the reader and show errors.
        /// </summary>
        private RfidReader Reader
        {
            get { return GetReader(false); }
        }

        public ReaderDataModel FindReader()
        {
            return ViewModelLocator.Instance.GetInstance<ReaderSearchingViewModel>().Search(null, true);
        }

        public void CloseReader()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                // Cleared so that the next GetReader call builds and connects a new reader.
                _reader = null;
            }
        }

        private RfidReader CreateReader(bool silent = false)
        {
            var url = ConfigBase<KIZSettings>.Instance.RfidReaderUrl;
            if (string.IsNullOrWhiteSpace(url))
            {
                var errorDescr = $"Необходимо указать ридер в настройках приложения";
                if (!silent)
                    _messageService.ShowError(errorDescr);
            }

            // With no URL configured there is no reader, so callers get null and only see the
            // error shown above when not silent.
            if(string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            RfidReader reader = null;
            try
            {
                reader = RfidReader.GetReader(url);
                // Connecting and setup happen inside the try, so any failure is logged, shown
                // unless silent, and turned into a null return instead of an exception.
                InitReader(reader);
            }
            catch (Exception e)
            {
                var errorDescription = $"Ошибка при подключении к ридеру по URL: {url} Подробности:{e.Message}";
                if (!silent)
                    _messageService.ShowError(errorDescription);

                KIZApp.Instance.Log.Write(errorDescription, e);
                reader?.Dispose();
                return null;
            }

            return reader;
        }

        private void InitReader(RfidReader reader)
        {
            reader.Connect();
            Setup(reader);
        }

        private void Setup(RfidReader reader)
        {
            // The transmit power is chosen by the reader type named in the URL, ignoring case. A
            // URL that matches none of the names keeps the reader's own setting.
            if(reader.Url.Contains("RRU9816", StringComparison.InvariantCultureIgnoreCase))
            {
                reader.SetTransmitPower(1, 35);
            }
            else if (reader.Url.Contains("IQRFID", StringComparison.InvariantCultureIgnoreCase))
            {
                reader.SetTransmitPower(1, 0);
            }
            else if (reader.Url.Contains("RFD8500", StringComparison.InvariantCultureIgnoreCase))
            {
                reader.SetTransmitPower(1, 60);
            }
        }

        public bool StartRead(Action<RfidTag> callback, bool silent = false)
        {
            if(_inReadMode)
                StopRead(silent);

            _inReadMode = true;
            RfidReader reader = GetReader(silent);
            _readedAction = callback;
            // A missing reader or licence returns false, and the callback has already been stored
            // but is not subscribed to any tags.
            if (reader != null && CheckLicense())
            {
                reader.TagRead += this.Reader_TagRead;
                // The lookup keeps running until LookupTagsEnd in StopRead, and the tags it finds
                // arrive through TagRead.
                reader.LookupTagsBegin(-1, 0, true, false, false, 0, 1, 8, 0);
                return true;
            }

            return false;
        }

        public void StopRead(bool silent = false)
        {
            RfidReader reader = GetReader(silent);

            if (reader != null)
            {
                // The lookup is ended before the handler is removed, and the handler is removed
                // even if nothing was subscribed.
                reader.LookupTagsEnd();
                reader.TagRead -= this.Reader_TagRead;
            }

            _inReadMode = false;
        }

        private bool CheckLicense()
        {
            var lic = RfidReader.IsLicensed(Reader.Id);
            if(lic != true)
            {
                string errorDescription = $"Считыватель {Reader.Id} не лицензирован. Для работы со считывателем необходимо приобрести лицензию.";
                _messageService.ShowError(errorDescription);
                return false;
            }

            return true;
        }

        private void Reader_TagRead(object sender, RfidReadEventArgs e)
        {
            if (_readedAction != null)
            {
                // One event can carry several tags, and the callback is called once for each, in
                // the order given.
                foreach (RfidTag tag in e.Tags)
                {
                    _readedAction(tag);
                }
            }
        }

        public bool Write(string tagId, RfidTag.TID_BANK tid, RfidTag.EPCUII_BANK.PC_FIELD basePC, Alnotor.RFID.GS1.Epc epc)
        {
            bool isSucceed = false;

            try
            {
                if (Reader != null)
                {
                    if(!CheckLicense())
                    {
                        return isSucceed;
                    }

                    // The settings decide whether the tag's memory is locked after the code is
                    // written.
                    var isLock = ConfigBase<KIZSettings>.Instance.RfidTagLockAfterMarking;
                    Reader.WriteEPCUIIforTID(tagId, tid, basePC, epc, 0, isLock);
                    isSucceed = true;
                }
            }
            catch (RfidMemoryLockedException e)
            {
                // A locked tag only shows a message, is logged, and makes the method return false.
                // Any other error is logged and rethrown to the caller.
                _messageService.ShowError("Метка заблокирована для записи. Вероятно, она уже была использована.");
                KIZApp.Instance.Log.Write(e);
            }
            catch (Exception e)
            {
                KIZApp.Instance.Log.Write(e);
                throw;
            }

            return isSucceed;
        }

        public RfidReader GetReader(bool silent)
        {
            if (_reader == null)
                _reader = CreateReader(silent);

            // When not silent, this message is shown in addition to any error CreateReader already
            // showed.
            if(_reader == null && !silent)
                    _messageService.ShowError("Невозможно найти считыватель");


            // A reader that lost its connection is connected and set up again, and the licence
            // service is refreshed. Errors from this step are not caught here.
            if ((_reader != null) && (!_reader.IsConnected))
            {
                InitReader(_reader);
                ViewModelLocator.Instance.GetInstance<ILicenseService>().Refresh();
            }
            return _reader;
        }
    }
}
