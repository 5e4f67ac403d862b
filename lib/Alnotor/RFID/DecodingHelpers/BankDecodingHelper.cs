using System;
using System.Globalization;
using Alnotor.RFID.GS1;

namespace Alnotor.RFID.DecodingHelpers
{
    /// <summary>
    /// Результат разбора: метка SGTIN-96 или null, если разобрать не удалось.
    /// </summary>
    public class BankDecodingResult
    {
        public Epc.Sgtin ResultSgtin { get; set; }
    }

    /// <summary>
    /// Перевод идентификаторов из текстового вида в содержимое EPC-банка.
    /// </summary>
    public class BankDecodingHelper
    {
        public static BankDecodingHelper Instance { get; } = new BankDecodingHelper();

        const string SgtinTagUriPrefix = "urn:epc:tag:sgtin-96:";

        /// <summary>
        /// Разбирает URI метки SGTIN-96 (urn:epc:tag:sgtin-96:фильтр.префикс.товар.серийный,
        /// так его отдаёт ГИСМ) в метку, EPC которой вычисляется по GS1 Tag Data Standard.
        /// </summary>
        /// <param name="tagUri">URI метки</param>
        /// <param name="silent">true - ошибка разбора даёт пустой ResultSgtin, false - исключение</param>
        public BankDecodingResult DecodeEPCTagIdGs1ISO(string tagUri, bool silent)
        {
            try
            {
                if (!tagUri.StartsWith(SgtinTagUriPrefix, StringComparison.OrdinalIgnoreCase))
                    throw new FormatException("Не URI метки SGTIN-96: " + tagUri);

                string[] parts = tagUri.Substring(SgtinTagUriPrefix.Length).Split('.');
                if (parts.Length != 4)
                    throw new FormatException("Не URI метки SGTIN-96: " + tagUri);

                var sgtin = Epc.Sgtin.Create(
                    byte.Parse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture),
                    parts[1],
                    parts[2],
                    ulong.Parse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture));
                return new BankDecodingResult { ResultSgtin = sgtin };
            }
            catch (Exception) when (silent)
            {
                return new BankDecodingResult();
            }
        }
    }
}
