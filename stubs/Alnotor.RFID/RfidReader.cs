/*
 * Stand-in for the maker's RFID reader driver: a simulated reader. Its URL is "sim://<path>", where
 * <path> is a file (see SimulatedTagsFile) that holds the tags in the reader's field: TID, EPC bank,
 * lock state. The reader's Id is the file's name without extension.
 *
 * While connected, the reader looks at its file every 100 ms. During a lookup (LookupTagsBegin ...
 * LookupTagsEnd) TagRead reports each tag of the file once, when it is first seen; a new lookup
 * reports them again. WriteEPCUIIforTID writes the EPC into the file, and locks the tag if asked;
 * a locked tag refuses the write with RfidMemoryLockedException. ButtonPressed is raised (Pressed,
 * then Released) each time ButtonPresses in the file has gone up by one.
 *
 * LookupLocalReaders finds one reader per *.json file in the folder named by the environment
 * variable RFID_SIM_DIR, else in %LOCALAPPDATA%\Alnotor\RfidSimulator.
 *
 * IsLicensed is the licence check of a reader, and it answers no: no licence exists here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alnotor.RFID.GS1;
using Newtonsoft.Json;

namespace Alnotor.RFID
{
    public class RfidReader : IDisposable
    {
        private const string UrlPrefix = "sim://";
        private const int PollInterval = 100;

        private readonly object _sync = new object();
        private readonly string _file;
        private Timer _timer;
        private int _buttonPresses;
        private HashSet<string> _reported;

        private RfidReader(string url)
        {
            Url = url;
            _file = url.Substring(UrlPrefix.Length);
            Id = Path.GetFileNameWithoutExtension(_file);
        }

        /// <summary>
        /// Raised on the reader's thread with the tags a lookup has found.
        /// </summary>
        public event EventHandler<RfidReadEventArgs> TagRead;

        /// <summary>
        /// Raised on the reader's thread when the reader's trigger button is pressed and released.
        /// </summary>
        public event EventHandler<RfidButtonEventArgs> ButtonPressed;

        /// <summary>
        /// The reader's serial number; the reader licence is bound to it.
        /// </summary>
        public string Id { get; }

        public string Url { get; }

        public string DisplayName
        {
            get { return "Симулятор считывателя " + Id; }
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// The reader at the URL, not yet connected.
        /// </summary>
        public static RfidReader GetReader(string url)
        {
            if (url == null || !url.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Неизвестный адрес считывателя: " + url + ". Ожидается " + UrlPrefix + "<путь к файлу меток>");
            return new RfidReader(url);
        }

        /// <summary>
        /// The readers present on this computer, not connected.
        /// </summary>
        public static IList<RfidReader> LookupLocalReaders()
        {
            var dir = Environment.GetEnvironmentVariable("RFID_SIM_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Alnotor", "RfidSimulator");
            if (!Directory.Exists(dir))
                return new List<RfidReader>();

            return Directory.GetFiles(dir, "*.json")
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .Select(x => new RfidReader(UrlPrefix + x))
                .ToList();
        }

        /// <summary>
        /// Whether the reader with this Id has a licence: never here.
        /// </summary>
        public static bool IsLicensed(string readerId)
        {
            return false;
        }

        public void Connect()
        {
            lock (_sync)
            {
                if (IsConnected)
                    return;
                if (!File.Exists(_file))
                    throw new FileNotFoundException("Файл симулятора считывателя не найден", _file);

                _buttonPresses = SimulatedTagsFile.Read(_file).ButtonPresses;
                IsConnected = true;
                _timer = new Timer(Poll, null, PollInterval, Timeout.Infinite);
            }
        }

        public void Disconnect()
        {
            lock (_sync)
            {
                IsConnected = false;
                _reported = null;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Sets the transmit power of the antenna; a simulated reader has no radio, so it changes
        /// nothing.
        /// </summary>
        public void SetTransmitPower(int antenna, int power)
        {
        }

        /// <summary>
        /// Starts a lookup that runs until LookupTagsEnd. The arguments are the driver's inventory
        /// settings (antennas, session, banks to read, Q range, duration); the simulated reader reads
        /// both banks of every tag of its file whatever they say.
        /// </summary>
        public void LookupTagsBegin(int antenna, int session, bool readTid, bool readUser, bool readReserved,
            int target, int qMin, int qMax, int duration)
        {
            lock (_sync)
            {
                if (!IsConnected)
                    throw new InvalidOperationException("Считыватель не подключен");
                _reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
        }

        public void LookupTagsEnd()
        {
            lock (_sync)
                _reported = null;
        }

        /// <summary>
        /// Writes <paramref name="epc"/> into the EPC bank of the tag with this EPC
        /// (<paramref name="tagId"/>) and TID, with the flags of <paramref name="basePC"/>, and locks the
        /// bank if <paramref name="lockAfter"/>. A locked tag throws RfidMemoryLockedException.
        /// </summary>
        public void WriteEPCUIIforTID(string tagId, RfidTag.TID_BANK tid, RfidTag.EPCUII_BANK.PC_FIELD basePC, Epc epc,
            int accessPassword, bool lockAfter)
        {
            lock (_sync)
            {
                if (!IsConnected)
                    throw new InvalidOperationException("Считыватель не подключен");

                var file = SimulatedTagsFile.Read(_file);
                var tag = file.Tags.FirstOrDefault(x => string.Equals(x.Tid, tid.BinaryString, StringComparison.OrdinalIgnoreCase)
                                                       && string.Equals(x.Epc ?? string.Empty, tagId, StringComparison.OrdinalIgnoreCase));
                if (tag == null)
                    throw new InvalidOperationException("Метка с TID " + tid.BinaryString + " не найдена в поле считывателя");
                if (tag.Locked)
                    throw new RfidMemoryLockedException("Память метки с TID " + tid.BinaryString + " заблокирована для записи");

                tag.Epc = epc.BinaryString;
                tag.Pc = RfidTag.EPCUII_BANK.PC_FIELD.ForEpc(epc.BinaryString, basePC).ToString();
                tag.Locked = lockAfter;
                file.Write(_file);
            }
        }

        /// <summary>
        /// One look at the file: reports the tags the running lookup has not reported yet and the
        /// button presses since the last look. The events are raised outside the lock, so that their
        /// handlers may stop, start or write while the caller's thread waits for this one.
        /// </summary>
        private void Poll(object state)
        {
            List<RfidTag> found = null;
            var presses = 0;
            try
            {
                lock (_sync)
                {
                    if (!IsConnected)
                        return;
                    var file = SimulatedTagsFile.Read(_file);
                    if (_reported != null)
                        found = file.Tags.Where(x => _reported.Add(x.Tid ?? string.Empty)).Select(x => new RfidTag(x)).ToList();
                    presses = file.ButtonPresses - _buttonPresses;
                    _buttonPresses = file.ButtonPresses;
                }

                for (var i = 0; i < presses; i++)
                {
                    ButtonPressed?.Invoke(this, new RfidButtonEventArgs(ButtonState.Pressed));
                    ButtonPressed?.Invoke(this, new RfidButtonEventArgs(ButtonState.Released));
                }
                if (found != null && found.Count > 0)
                    TagRead?.Invoke(this, new RfidReadEventArgs(found));
            }
            catch (IOException)
            {
                // The file is being written (or has gone); the next look reads it again.
            }
            catch (JsonException)
            {
            }
            finally
            {
                lock (_sync)
                {
                    if (_timer != null)
                        _timer.Change(PollInterval, Timeout.Infinite);
                }
            }
        }
    }
}
