using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace Alnotor.Excel
{
    /// <summary>
    /// Чтение и запись книг xlsx: каждый лист - DataTable с именем листа, каждая строка листа -
    /// строка таблицы, колонки - по порядку колонок листа. Номера строк и колонок - с нуля.
    /// </summary>
    public static class ExcelFile
    {
        /// <summary>
        /// Читает книгу из потока (например, шаблон из ресурсов сборки).
        /// </summary>
        /// <param name="stream">книга xlsx; null - книги нет</param>
        /// <param name="headerRows">сколько первых строк листа составляют заголовок: из их текста
        /// складываются имена колонок</param>
        /// <param name="columnsBefore">колонки, которые ставятся перед колонками листа (копии), или null</param>
        /// <param name="skipRows">номера строк листа, которые не попадают в таблицу; отрицательный
        /// номер - ни одна строка (читаются только колонки)</param>
        /// <returns>таблицы листов; null, если книгу не удалось прочитать</returns>
        public static List<DataTable> LoadWorkbook(Stream stream, int headerRows, IEnumerable<DataColumn> columnsBefore, int[] skipRows)
        {
            if (stream == null)
                return null;
            try
            {
                using (var package = new ExcelPackage(stream))
                    return Load(package, headerRows, columnsBefore, skipRows);
            }
            catch (Exception ex)
            {
                Alnotor.Log.Write("Не удалось прочитать книгу Excel", ex);
                return null;
            }
        }

        /// <summary>
        /// Читает книгу из файла; columns - имена строковых колонок, которые ставятся перед
        /// колонками листа. Остальное - как у чтения из потока.
        /// </summary>
        public static List<DataTable> LoadWorkbook(string path, int headerRows, string[] columns, params int[] skipRows)
        {
            try
            {
                using (var package = new ExcelPackage(new FileInfo(path)))
                    return Load(package, headerRows, columns?.Select(x => new DataColumn(x, typeof(string))), skipRows);
            }
            catch (Exception ex)
            {
                Alnotor.Log.Write("Не удалось прочитать книгу Excel " + path, ex);
                return null;
            }
        }

        /// <summary>
        /// Записывает таблицы в новую книгу, по листу на таблицу, строки - с первой строки листа
        /// (имена колонок не пишутся: заголовок, если он нужен, - это первые строки таблицы).
        /// </summary>
        /// <returns>false, если записывать нечего</returns>
        public static bool SaveWorkbook(string fileName, List<DataTable> sheets)
        {
            if (sheets == null || sheets.Count == 0)
                return false;

            using (var package = new ExcelPackage())
            {
                foreach (var table in sheets)
                {
                    string name = string.IsNullOrEmpty(table.TableName) ? "Лист" + (package.Workbook.Worksheets.Count + 1) : table.TableName;
                    var sheet = package.Workbook.Worksheets.Add(name);
                    for (int r = 0; r < table.Rows.Count; r++)
                    {
                        var row = table.Rows[r];
                        if (row.RowState == DataRowState.Deleted)
                            continue;
                        for (int c = 0; c < table.Columns.Count; c++)
                            SetCell(sheet.Cells[r + 1, c + 1], row[c]);
                    }
                }
                SaveAs(package, fileName);
            }
            return true;
        }

        /// <summary>
        /// Заполняет книгу-шаблон и сохраняет её в новый файл.
        /// </summary>
        /// <param name="template">книга-шаблон; null - шаблона нет</param>
        /// <param name="changesBySheet">значения по именам листов; листа, которого нет в шаблоне,
        /// делается копией листа templateSheetName</param>
        /// <param name="newFileName">файл результата</param>
        /// <param name="sheetsToDelete">листы, удаляемые из результата</param>
        /// <param name="templateSheetName">лист-образец для новых листов</param>
        /// <returns>false, если шаблона нет</returns>
        public static bool ChangeWorkBook(Stream template, Dictionary<string, IEnumerable<ChangeCellSet>> changesBySheet,
            string newFileName, List<string> sheetsToDelete, string templateSheetName)
        {
            if (template == null)
                return false;

            using (var package = new ExcelPackage(template))
            {
                var sheets = package.Workbook.Worksheets;
                foreach (var changes in changesBySheet)
                {
                    var sheet = sheets[changes.Key] ?? sheets.Add(changes.Key, sheets[templateSheetName]);
                    foreach (var set in changes.Value)
                    {
                        for (int i = 0; i < set.ValuesString.Count; i++)
                            foreach (var value in set.ValuesString[i])
                                sheet.Cells[set.StartRowIdx + i + 1, value.Key + 1].Value = value.Value;
                        for (int i = 0; i < set.ValuesDouble.Count; i++)
                            foreach (var value in set.ValuesDouble[i])
                                sheet.Cells[set.StartRowIdx + i + 1, value.Key + 1].Value = value.Value;
                    }
                }

                if (sheetsToDelete != null)
                    foreach (string name in sheetsToDelete.Where(x => sheets[x] != null))
                        sheets.Delete(name);

                SaveAs(package, newFileName);
            }
            return true;
        }

        static List<DataTable> Load(ExcelPackage package, int headerRows, IEnumerable<DataColumn> columnsBefore, int[] skipRows)
        {
            bool skipAll = skipRows != null && skipRows.Any(x => x < 0);
            var skip = new HashSet<int>(skipRows ?? new int[0]);
            var result = new List<DataTable>();

            foreach (var sheet in package.Workbook.Worksheets)
            {
                var table = new DataTable(sheet.Name);
                foreach (var column in columnsBefore ?? Enumerable.Empty<DataColumn>())
                    table.Columns.Add(new DataColumn(UniqueName(table, column.ColumnName), column.DataType));
                int before = table.Columns.Count;

                int lastRow = sheet.Dimension?.End.Row ?? 0;
                int lastColumn = sheet.Dimension?.End.Column ?? 0;

                for (int c = 1; c <= lastColumn; c++)
                {
                    var header = Enumerable.Range(1, Math.Min(headerRows, lastRow))
                        .Select(r => CellText(sheet.Cells[r, c].Value))
                        .Where(x => !string.IsNullOrWhiteSpace(x));
                    string name = string.Join(" ", header).Trim();
                    table.Columns.Add(UniqueName(table, name.Length > 0 ? name : "Колонка " + c), typeof(string));
                }

                if (!skipAll)
                {
                    for (int r = 1; r <= lastRow; r++)
                    {
                        if (skip.Contains(r - 1))
                            continue;
                        var row = table.NewRow();
                        for (int c = 1; c <= lastColumn; c++)
                        {
                            string text = CellText(sheet.Cells[r, c].Value);
                            if (text != null)
                                row[before + c - 1] = text;
                        }
                        table.Rows.Add(row);
                    }
                }

                result.Add(table);
            }
            return result;
        }

        /// <summary>
        /// Текст значения ячейки: числа и даты - в текущей культуре (даты - без нулевого времени),
        /// пустая ячейка - null.
        /// </summary>
        static string CellText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case DateTime date:
                    return date.TimeOfDay == TimeSpan.Zero ? date.ToShortDateString() : date.ToString(CultureInfo.CurrentCulture);
                default:
                    return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        static void SetCell(ExcelRange cell, object value)
        {
            switch (value)
            {
                case DBNull _:
                case null:
                    return;
                case string text:
                    cell.Value = text;
                    break;
                case DateTime date:
                    cell.Value = date;
                    cell.Style.Numberformat.Format = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
                    break;
                case bool _:
                case byte _:
                case short _:
                case int _:
                case long _:
                case float _:
                case double _:
                case decimal _:
                    cell.Value = value;
                    break;
                default:
                    cell.Value = value.ToString();
                    break;
            }
        }

        static string UniqueName(DataTable table, string name)
        {
            string unique = name;
            for (int i = 2; table.Columns.Contains(unique); i++)
                unique = name + " (" + i + ")";
            return unique;
        }

        static void SaveAs(ExcelPackage package, string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);
            package.SaveAs(new FileInfo(fileName));
        }
    }
}
