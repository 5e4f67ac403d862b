/*
 * Builds a TORG-12 Excel workbook for a move document from a template embedded in the assembly.
 * Each non-null position becomes one row with the KIZ sign number, model name, price, VAT from
 * settings and quantity 1. Invalid rows are dropped and the rest are sorted by that number. Rows
 * are laid out in blocks: up to 9 on sheet "1" from row 30, up to 12 on sheet "1" from row 45,
 * and, past 21 rows, extra sheets "2", "3", … of up to 27 rows from row 3. A shared counter
 * numbers the rows and stops every block. ExcelFile.ChangeWorkBook writes the result, and the
 * returned list holds the new path only when that call reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Alnotor.Core;
using Alnotor.Excel;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.Warehouse;

namespace Alnotor.RFID.KIZ.WPF.Services {
    public class ExcelService : IExcelService {
        private const string EXCEL_TEMPLATE_TORG_12 = "Alnotor.RFID.KIZ.WPF.Template_Torg12_19981225.xlsx";
        private const string EXCEL_TEMPLATE_TORG_12_SHEET_1 = "1";
        private const string EXCEL_TEMPLATE_TORG_12_SHEET_TMPL = "tmpl";
        private const string UNIT = "шт.";

        private const int MAX_COUNT_POSITION_A_1 = 9;
        private const int MAX_COUNT_POSITION_A_2 = 12;
        /// <summary>
        /// 9 + 12 = 21 rows fit on sheet "1"; beyond that the overflow sheets are used.
        /// </summary>
        private const int MAX_COUNT_POSITION_A = MAX_COUNT_POSITION_A_1 +
                                                 MAX_COUNT_POSITION_A_2;
        private const int MAX_COUNT_POSITION_B_1 = 27;
        private const int MAX_COUNT_POSITION = MAX_COUNT_POSITION_A +
                                               MAX_COUNT_POSITION_B_1;
        
        private const int IDX_ROW_A_1 = 30;
        private const int IDX_ROW_A_2 = 45;
        private const int IDX_ROW_B = 3;

        private const int IDX_ROW_DOC_DATA = 25;
        private const int IDX_COLUMN_NUM = 0;
        private const int IDX_COLUMN_LABELNAME = 3;
        private const int IDX_COLUMN_GTIN = 19;
        private const int IDX_COLUMN_UNIT_MES = 23;
        /// <summary>
        /// Evaluates to column 53.
        /// </summary>
        private const int IDX_COLUMN_MODEL_COUNT = 36 + 17;
        private const int IDX_COLUMN_PRICE = 59;
        private const int IDX_COLUMN_NDS = 75;
        private const int IDX_COLUMN_DOC_NAME = 49;
        private const int IDX_COLUMN_DOC_DATA = 60;

        /// <summary>
        /// Puts a row with a null or null-Id x first. After the IsValid filter every Id is
        /// non-null, so sorting uses the culture-sensitive string CompareTo.
        /// </summary>
        private int CompareTorg12RowAtKiz(Torg12Row x, Torg12Row y) {
            if (x == null || x.Id == null) {
                return -1;
            }

            if (y == null || y.Id == null) {
                return 1;
            }

            return x.Id.CompareTo(y.Id);
        }

        public IEnumerable<string> ExportTorg12(MoveDocument moveDocument) {
            var documentList = new List<string>();
            if (moveDocument == null) {
                // A null move document yields an empty list and no file.
                return documentList;
            }

            var torg12Rows = new List<Torg12Row>();


            foreach (var position in moveDocument.Positions) {
                if (position == null) continue;

                var t12Row = new Torg12Row {
                    Id = position.Kiz?.SignNum,
                    Model = position.Kiz?.Owner?.DressModel?.FullName,
                    Price = (double) position.Price,
                    Nds = (double) KIZSettings.Instance.NDS,
                    Amount = 1
                };

                torg12Rows.Add(t12Row);
            }


            var validTorg12RowList = torg12Rows.Where(t => t.IsValid).ToList();
            validTorg12RowList.Sort(CompareTorg12RowAtKiz);

            // The first 8 characters of a new Guid keep two exports of the same title in the same
            // minute from sharing a file name.
            var documentGuideId = Guid.NewGuid().ToString().Substring(0, 8);
            var normalizedFileName = FileNameNormalizer.NormalizeFileNameString($"Torg12_{moveDocument.DocumentTitle}_{DateTime.Now:dd.MM.yyyy_HH.mm}_{documentGuideId}");
            var newFileName = Path.Combine(KIZApp.Instance.PathToExport, $"{normalizedFileName}.xlsx");

            var excelWorkbookDictionary = new Dictionary<string, IEnumerable<ChangeCellSet>>();

            var countValidRows = validTorg12RowList.Count();
            var countHandled = 0;

            #region Формируем страницу 1

            // Takes up to 9 rows off the front of the list and advances countHandled by that many.
            var cellSett1 = Fill_Main_A1(validTorg12RowList, countValidRows, ref countHandled);
            var cellSettDocData = new ChangeCellSet {
                StartRowIdx = IDX_ROW_DOC_DATA
            };

            var valDic = new Dictionary<int, string>();
            valDic.Add(IDX_COLUMN_DOC_NAME, moveDocument.MoveDocNum);
            valDic.Add(IDX_COLUMN_DOC_DATA, moveDocument.MoveDate.ToString("dd.MM.yyyy"));
            cellSettDocData.ValuesString.Add(valDic);

            cellSett1.Add(cellSettDocData);

            excelWorkbookDictionary.Add(EXCEL_TEMPLATE_TORG_12_SHEET_1, cellSett1);

            // With 21 rows or fewer, the rest go to the lower block of sheet "1". With 9 or fewer,
            // this block is added empty because the counter has already reached the total.
            if (countValidRows <= MAX_COUNT_POSITION_A) {
                var cellSett2 = CreateCellSet(validTorg12RowList, IDX_ROW_A_2, Part_A_2, countValidRows,
                    ref countHandled);

                cellSett1.Add(cellSett2);
            }
            else {
                var sheetId = 2;

                // Example with 45 rows: sheet "1" top gets 1–9, sheet "2" gets 10–36, and the 9
                // left go to the lower block of sheet "1" as 37–45. With 50 rows, sheet "3" gets
                // 37–50 and the lower block of sheet "1" is never added.
                while (ContinueAll(countValidRows, countHandled)) {
                    // Counts the rows still left in the shrinking list, not the original total.
                    if (validTorg12RowList.Count() <= MAX_COUNT_POSITION_A_2) {
                        var cellSett2 = CreateCellSet(validTorg12RowList, IDX_ROW_A_2, Part_A_2, countValidRows,
                            ref countHandled);

                        cellSett1.Add(cellSett2);
                        break;
                    }

                    var torg12RowToExcel = validTorg12RowList.Take(MAX_COUNT_POSITION_B_1).ToList();
                    var cellSett = CreateCellSet(torg12RowToExcel, IDX_ROW_B, Part_B, countValidRows, ref countHandled);

                    excelWorkbookDictionary.Add(sheetId.ToString(), new List<ChangeCellSet> {cellSett});

                    // Removing the written rows keeps the list in step with countHandled, because
                    // CreateCellSet always reads from index 0.
                    validTorg12RowList.RemoveRange(0, torg12RowToExcel.Count());

                    sheetId++;
                }
            }

            #endregion Формирование страницы 1

            // The "tmpl" sheet is listed for deletion and is also passed as the last argument to
            // ChangeWorkBook.
            var listToDelete = new List<string> {EXCEL_TEMPLATE_TORG_12_SHEET_TMPL};

            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EXCEL_TEMPLATE_TORG_12)) {
                if (ExcelFile.ChangeWorkBook(stream, excelWorkbookDictionary, newFileName, listToDelete,
                    EXCEL_TEMPLATE_TORG_12_SHEET_TMPL)) {
                    documentList.Add(newFileName);
                }
            }

            return documentList;
        }


        #region Fill

        /// <summary>
        /// Mutates the caller's list by removing the rows it wrote, so later blocks start after
        /// them.
        /// </summary>
        private static List<ChangeCellSet> Fill_Main_A1(List<Torg12Row> validTorg12RowList, int count,
            ref int countHandled) {
            var torg12RowToExcel = validTorg12RowList.Take(MAX_COUNT_POSITION_A_1).ToList();

            var list = new List<ChangeCellSet>();

            var cellSett_1 = CreateCellSet(torg12RowToExcel, IDX_ROW_A_1, Part_A_1, count, ref countHandled);

            list.Add(cellSett_1);

            validTorg12RowList.RemoveRange(0, torg12RowToExcel.Count());

            return list;
        }

        /// <summary>
        /// conditionLocal caps rows per block by local index, and ContinueAll caps the total.
        /// Because countHandled is shared by ref, serial numbers continue across blocks and sheets.
        /// </summary>
        private static ChangeCellSet CreateCellSet(List<Torg12Row> torg12RowList, int idRow,
            Func<int, bool> conditionLocal, int count, ref int countHandled) {
            var cellSett = new ChangeCellSet {StartRowIdx = idRow};

            var index = 0;
            while (conditionLocal(index) && ContinueAll(count, countHandled)) {
                var t12Row = torg12RowList[index];
                index++;
                countHandled++;

                var serNum = countHandled.ToString();

                AddRow(cellSett, t12Row, serNum);
            }

            return cellSett;
        }

        /// <summary>
        /// Text cells and numeric cells are stored in separate dictionaries keyed by column index,
        /// one pair per row.
        /// </summary>
        private static void AddRow(ChangeCellSet cellSett_1, Torg12Row t12Row, string serNum) {
            var valDic = new Dictionary<int, string> {
                                                         {IDX_COLUMN_NUM, serNum},
                                                         {IDX_COLUMN_LABELNAME, t12Row.Model},
                                                         {IDX_COLUMN_GTIN, t12Row.Id},
                                                         {IDX_COLUMN_UNIT_MES, UNIT}
                                                     };
            cellSett_1.ValuesString.Add(valDic);

            var valIntDic = new Dictionary<int, double> {
                                                            {IDX_COLUMN_MODEL_COUNT, t12Row.Amount},
                                                            {IDX_COLUMN_PRICE, t12Row.Price},
                                                            {IDX_COLUMN_NDS, t12Row.Nds}
                                                        };
            cellSett_1.ValuesDouble.Add(valIntDic);
        }

        #endregion Fill

        private static bool ContinueAll(int count, int countHandled) {
            return countHandled < count;
        }

        #region Conditions

        private static bool Part_A_1(int countHandled) {
            return ContinueAll(MAX_COUNT_POSITION_A_1, countHandled);
        }

        private static bool Part_A_2(int countHandled) {
            return ContinueAll(MAX_COUNT_POSITION_A_2, countHandled);
        }

        private static bool Part_B(int countHandled) {
            return ContinueAll(MAX_COUNT_POSITION_B_1, countHandled);
        }

        #endregion

        private class Torg12Row {
            public string Id { get; set; }
            public string Model { get; set; }
            public double Price { get; set; }
            public int Amount { get; set; }
            public double Nds { get; set; }

            /// <summary>
            /// Drops rows whose position has no KIZ sign number or model name, or whose price or
            /// VAT is negative.
            /// </summary>
            public bool IsValid => (Id != null && Model != null && Price >= 0 && Amount > 0 && Nds >= 0);
        }
    }
}
