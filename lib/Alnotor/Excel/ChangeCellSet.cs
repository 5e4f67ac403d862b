using System.Collections.Generic;

namespace Alnotor.Excel
{
    /// <summary>
    /// Значения для ячеек листа, построчно начиная со строки StartRowIdx: i-й словарь каждого
    /// списка относится к строке StartRowIdx + i; ключ словаря - номер колонки. Номера с нуля.
    /// </summary>
    public class ChangeCellSet
    {
        public int StartRowIdx { get; set; }

        public List<Dictionary<int, string>> ValuesString { get; } = new List<Dictionary<int, string>>();

        public List<Dictionary<int, double>> ValuesDouble { get; } = new List<Dictionary<int, double>>();
    }
}
