/*
 * Runs a modal RFID write dialog. Write starts the reader with TagReaded as its callback, shows
 * the view, and returns the KIZ record if the view closes with a true result, otherwise null.
 * TagReaded stops reading, works out which KIZ the tag belongs to and checks that the tag is not
 * bound to another KIZ. It then either accepts the SGTIN already on a unified tag or writes a new
 * SGTIN built from the GTIN and the tag's serial. A failed step restarts reading, while success
 * closes the view through the dispatcher. The volatile _continue and _closing flags stop further
 * reading and keep the view from being closed twice.
 */
namespace Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs
{
    #region

    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.IO;
    using Alnotor.RFID.KIZ.WPF.DataModels;
    using Alnotor.RFID.KIZ.WPF.Helpers;
    using Alnotor.RFID.KIZ.WPF.Managers;
    using Alnotor.RFID.KIZ.WPF.Services;
    using Alnotor.RFID.KIZ.WPF.View.Abstract;
    using Alnotor.RFID.KIZ.WPF.ViewModel.Abstract;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Windows.Input;
    using Alnotor.Core.Helpers;
    using Alnotor.Core.Tests;

    #endregion

    /// <summary>
    /// ModelView диалога записи
    /// </summary>
    public class ReaderWritingViewModel : DialogViewModel<IReaderWriting>
    {
        #region Fields

        /// <summary>
        /// Кол-во попыток записи тега
        /// </summary>
        int _writeTriesNumber = 1;
        
        /// <summary>
        /// RFID сервис
        /// </summary>
        private readonly IRfidService _rfidService;

        /// <summary>
        /// Сервис БД
        /// </summary>
        private readonly IDatabase _database;

        /// <summary>
        /// Holds the GTIN requested by the current Write call. TagReaded does no matching or
        /// writing while it is null.
        /// </summary>
        private WritingResult _result;

        /// <summary>
        /// Состояние считывателя
        /// </summary>
        private bool _inReadringState;

        /// <summary>
        /// Потоковый флаг закрытия диалога (исключает die_lock)
        /// </summary>
        private volatile bool _closing;
        /// <summary>
        /// Cleared by Interrupt and by the Closed handler. Once false, TagReaded neither proceeds
        /// to writing nor restarts the reader.
        /// </summary>
        volatile bool _continue = true;
        #endregion

        #region Constructors

        /// <summary>
        /// Создать экземпляр ModelView диалога записи
        /// </summary>
        /// <param name="view">Вид диалога записи</param>
        /// <param name="rfidService">RFID сервис</param>
        /// <param name="database">Хранилище</param>
        public ReaderWritingViewModel(IReaderWriting view, IRfidService rfidService, IDatabase database)
            : base(view)
        {
            _rfidService = rfidService;
            _database = database;

            //команды окна
            InterruptCommand = new RelayCommand(Interrupt);

            // The handler stops the reader however the window closes, whether by success, by
            // interrupt, or by the user.
            view.Closed += View_Closed;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Записать КИЗ
        /// </summary>
        /// <param name="gtin">GTIN </param>
        /// <param name="kiz">КИЗ который нужно записать</param>
        /// <param name="owner">Владелец окна</param>
        /// <returns></returns>
        public KIZEntity Write(string gtin, KIZEntity kiz, object owner)
        {
            // Resets all per-call state before reading starts, so the try counter, flags and
            // result from an earlier call do not carry over.
            Assert.ThatAgrumentNotNull(() => gtin);
            HeaderText = "Идёт запись";
            _writeTriesNumber = 1;
            // kiz may be null. In that case TagReaded looks up the KIZ by the read tag's TID
            // through SearchKiz.
            KIZ = kiz;
            SearchText = getReadingString();
            _continue = true;
            _closing = false;
            _result = new WritingResult
            {
                GTIN = gtin
            };

            // If the reader cannot start, the dialog is never shown and Write returns null.
            var success = _rfidService.StartRead(TagReaded); //Ожидание считывания данных

            if (success)
            {
                // TagReaded ignores every tag until this flag is set.
                _inReadringState = true;

                var dialogResult = ViewCore.ShowDialog(owner);

                // ShowDialog returns a nullable bool. Only true, which TagReaded sets through
                // Close(true), returns the KIZ record, and by then TagReaded has filled in
                // WritedTagId and SGTIN96 and, when it wrote the tag, SignTID.
                if (dialogResult != true)
                {
                    return null;
                }

                return KIZ;
            }

            return null;
        }

        /// <summary>
        /// Builds the prompt. When a KIZ is already known, its SignNum is inserted, followed by a
        /// line break, between the two phrases.
        /// </summary>
        private string getReadingString()
        {
            string textRead = "Поднесите КИЗ";
            if (KIZ != null)
                textRead += " " + KIZ.SignNum +Environment.NewLine;
            textRead += " к считывателю";
            return textRead;
        }

        /// <summary>
        /// Текст поиска
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                // An ordinal comparison skips notification when the text is unchanged.
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged();
            }
        }

        string _searchText;

        /// <summary>
        /// Информация о статусе записи
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                if (string.Equals(_headerText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _headerText = value;
                // HeaderTextWithTryInfo is derived from this value, so it is notified too.
                RaisePropertyChanged(nameof(HeaderTextWithTryInfo));
                RaisePropertyChanged();
            }
        }

        string _headerText;

        /// <summary>
        /// Информация о статусе записи и попытках записи
        /// </summary>
        public string HeaderTextWithTryInfo
        {
            get
            {
                // For example, on the third try it shows the header followed by " - попытка №3".
                // On the first try it shows the header alone.
                if (_writeTriesNumber == 1)
                    return HeaderText;
                else
                    return $"{HeaderText} - попытка №{_writeTriesNumber}";
            }
        }

        /// <summary>
        /// A blocking countdown. With seconds = 3 it shows 3, 2 and 1, sleeping one second each,
        /// for about three seconds, then restores the reading prompt. Called inside TagReaded's
        /// lock, it holds that thread for the whole wait.
        /// </summary>
        private void Wait(int seconds)
        {
            var firstPart = $"Найден КИЗ - {KIZ?.SignNum}{Environment.NewLine}Не убирайте изделие до завершения записи";
            for (int i = seconds; i > 00; i--)
            {
                SearchText = firstPart+Environment.NewLine+$"Запись через {i.ToString()} сек";
                Thread.Sleep(1000);
            }

            SearchText = getReadingString();
        }

        /// <summary>
        /// Считан tag
        /// В случае успешной записи закрывает диалог
        /// </summary>
        /// <param name="tag"></param>
        private void TagReaded(RfidTag tag)
        {
            // The lock serialises reader callbacks, and the state check drops any tag that arrives
            // after reading has stopped for this attempt.
            lock (this)
            {
                if (!_inReadringState)
                {
                    return;
                }

                // The reader is stopped before the tag is handled, so no further callbacks arrive
                // while the write is in progress. The finally block restarts it when needed.
                _rfidService.StopRead(false);
                _inReadringState = false;

                var tid = tag.TID;
                var readerCommandResult = false;

                try
                {
                    if (tag != null && tid != null && _result != null)
                    {
                        // The TID's MCS serial becomes the serial number of the SGTIN written in
                        // the non-unified branch.
                        var serialE = tag.TID.McsSerialValue;
                        // == null - режим работы записи по 1 этикетке. через пролив - старый алгоритм

                        if (KIZ == null && SearchKiz(tag.TID.BinaryString)) /*Поиск КИЗ для индивидуализации*/
                        {
                            // After a KIZ is found by TID, a three-second countdown runs before
                            // processing continues.
                            Wait(3);
                        }
                        // Processing goes on only if the dialog was not interrupted and a KIZ is
                        // known, either passed to Write or found by SearchKiz.
                        bool tagIndianAndToAdd = _continue && KIZ != null;
                        if (tagIndianAndToAdd)
                        {
                            //проверка есть ли этикетка уже в базе данных
                            var alreadyKiz = checkTidInDB(tag.TID.BinaryString);
                            // The tag's TID is already recorded for a different KIZ, so the tag is
                            // rejected. readerCommandResult stays false, and the finally block
                            // restarts reading.
                            if ((alreadyKiz != null) && (alreadyKiz != KIZ))
                            {
                                HeaderText = "Неверный КИЗ!";
                                SearchText = $"Метка принадлежит КИЗ - {alreadyKiz.SignNum}{Environment.NewLine}";
                                SearchText += getReadingString();
                            }
                            else if (!string.IsNullOrEmpty(KIZ.SignTID) && KIZ.SignTID != tag.TID.BinaryString)
                            {
                                HeaderText = "Неверный КИЗ!";
                                SearchText = getReadingString();
                            }
                            else
                                //индивидуализация только в случае когда считанный GTIN отличается от выбранного
                                if (KIZ.IsUnify)
                                {
                                    // A unified tag already carries an SGTIN. Its EAN13 is
                                    // compared case-insensitively with the requested GTIN.
                                    var readedSgtin = tag.EPCUIIBANK.EPCUII as Alnotor.RFID.GS1.Epc.Sgtin;
                                    var JsonReadedGTIN = readedSgtin?.EAN13;


                                    if (JsonReadedGTIN.IsNullOrEmpty())
                                    {
                                        HeaderText = "КИЗ индивидуализирован эмитентом" + Environment.NewLine +
                                                     "Но не удалось расшифровать записанный в нём GTIN";
                                        SearchText = $"Поднесите другой КИЗ";
                                    }
                                    else
                                    {
                                        // On a mismatch, the message names the model that owns the
                                        // read GTIN when one exists in the database, otherwise
                                        // just the GTIN. Nothing is written.
                                        if (!JsonReadedGTIN.EqualsIgnoreCase(_result.GTIN))
                                        {
                                            DressModel infoModel = SearchModel(JsonReadedGTIN);
                                            string noFoundModelInfo = "Для модели с GTIN = " + JsonReadedGTIN;
                                            if (infoModel != null)
                                                noFoundModelInfo =
                                                    $"Для модели {infoModel.CorrectFullName} [GTIN = {infoModel.GTIN}]";
                                            HeaderText = "КИЗ индивидуализирован эмитентом" + Environment.NewLine +
                                                         noFoundModelInfo;
                                            SearchText = $"Поднесите другой КИЗ или выберите другую модель";
                                        }
                                        else
                                        {
                                            // On a match, the existing EPC is recorded on the KIZ,
                                            // and readerCommandResult is set to true without any
                                            // write command being sent.
                                            KIZ.WritedTagId = tag.EPCUIIBANK.EPCUII.BinaryString;
                                            if (KIZ != null) KIZ.SGTIN96 = HEXHelper.HexToBinaryString(KIZ.WritedTagId);
                                            readerCommandResult = true; //записали уже как нужно
                                        }
                                    }
                                }
                                else
                                {
                                    // Builds an SGTIN with the point-of-sale filter value, the
                                    // requested GTIN and the TID serial. It is written with the
                                    // tag id, TID and the current PC word from the EPC bank.
                                    var Sgtin = Alnotor.RFID.GS1.Epc.FromSGTIN((byte) RFID.GS1.EpcFilterValue.SGTIN_PointOfSaleTradeItem, _result.GTIN,
                                        serialE);
                                    var writedEpcTag = Sgtin.BinaryString;

                                    var pcValue = tag.EPCUIIBANK.PC; //hex

                                    if (!string.IsNullOrWhiteSpace(writedEpcTag))
                                    {
                                        readerCommandResult = _rfidService.Write(tag.TagId, tid, pcValue, Sgtin);

                                        // Only a successful write binds the KIZ to this TID and
                                        // stores the written EPC and its SGTIN96 form.
                                        if (readerCommandResult)
                                        {
                                            KIZ.SignTID = tag.TID.BinaryString;
                                            KIZ.WritedTagId = writedEpcTag;
                                            if (KIZ != null) KIZ.SGTIN96 = HEXHelper.HexToBinaryString(KIZ.WritedTagId);
                                        }
                                    }
                                }
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception counts as a failed attempt. The try counter is bumped on the
                    // view's dispatcher, the header refreshes with the attempt number, and the
                    // finally block then restarts reading.
                    ViewCore.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _writeTriesNumber++;
                        RaisePropertyChanged(() => HeaderTextWithTryInfo);
                    }));
                }
                finally
                {
                    if (!readerCommandResult)
                    {
                        // On failure, the reader is re-armed unless the dialog was interrupted. If
                        // StartRead fails, _inReadringState stays false and later tags are
                        // ignored.
                        if (_continue && _rfidService.StartRead(TagReaded))
                        {
                            _inReadringState = true;
                        }
                    }
                    else
                    {
                        Close(readerCommandResult);
                    }
                }
            }
        }

        private void Close(bool result)
        {
            // Posts to the view's dispatcher so it can be called from the reader callback. The
            // _closing check means only the first queued result is applied, for example when an
            // interrupt and a success both call Close.
            ViewCore.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_closing)
                {
                    _closing = true;
                    ViewCore.DialogResult = result;
                    ViewCore.Close();
                }
            }));
        }

        private DressModel SearchModel(String gtin)
        {
            // Case-insensitive GTIN match that returns the first model found, or null.
            return _database.DressModels.FirstOrDefault(x => x.GTIN.EqualsIgnoreCase(gtin));
        }

        private bool SearchKiz(string tid)
        {
            // First looks among unmarked KIZ records for an exact TID match. A match becomes the
            // current KIZ, and the method returns true.
            KIZ = ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().KIZManager.UnmarkedKIZList
                .FirstOrDefault(x => x.SignTID == tid);
            if (KIZ != null)
            {
                return true;
            }
            // Otherwise the full KIZ list is searched only to explain the rejection. This path
            // always returns false.
            var founded = checkTidInDB(tid);
            if (founded != null)
            {
                HeaderText = "Неверный КИЗ! Поднесите другой КИЗ";
                // A null or false IsMarkedInGISM gives the owning model's name. The
                // null-propagating chain yields just the prefix when any link is missing. A true
                // value reports marking in another system.
                SearchText = (!founded.IsMarkedInGISM.HasValue || !founded.IsMarkedInGISM.Value)
                    ? $"КИЗ промаркирован товаром - {Environment.NewLine}" + founded?.Owner?.DressModel?.CorrectFullName
                    : $"КИЗ промаркирован в другой системе";
            }
            else
            {
                HeaderText = "Неверный КИЗ! Поднесите другой КИЗ";
                SearchText = $"Данный КИЗ не найден в системе.";
            }

            return false;
        }

        private KIZEntity checkTidInDB(string tid)
        {
            // Exact TID equality on SignTID, returning the first record or null.
            return ViewModelLocator.Instance.GetInstance<IDatabaseManagerFactory>().KIZManager.KIZList.FirstOrDefault(x => x.SignTID == tid);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Команда прервать запись
        /// </summary>
        public ICommand InterruptCommand
        {
            get { return _interruptCommand; }
            private set
            {
                if (_interruptCommand == value)
                {
                    return;
                }

                _interruptCommand = value;
                RaisePropertyChanged();
            }
        }

        ICommand _interruptCommand;
        
        private void Interrupt()
        {
            // _continue is cleared before closing, so a callback already running neither writes
            // nor restarts the reader.
            _continue = false;
            Close(false);
        }

        private void StopReading()
        {
            _rfidService.StopRead(false);
            _inReadringState = false;
        }

        private void View_Closed(object sender, EventArgs e)
        {
            //искдючает утечку памяти, дальше вероятнее всего память высвободится GC
            ViewCore.Closed -= View_Closed;
            // Clearing _continue stops the finally block in TagReaded from restarting reading
            // after the window is gone.
            _continue = false;
            StopReading();
        }

        #endregion

        public KIZEntity KIZ
        {
            get { return _kiz; }
            // Private setter: only Write and SearchKiz replace the record. Write returns the
            // current value once the view closes with a true result.
            private set
            {
                if (_kiz == value)
                {
                    return;
                }

                _kiz = value;
                RaisePropertyChanged();
            }
        }

        private KIZEntity _kiz;
    }
}
