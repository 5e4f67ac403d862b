/*
 * Exports the Source table to an Excel workbook at a path the user picks. Initialization first
 * asks for the target path with a save dialog, then takes an empty table from the GS1 Excel
 * service's template. Export copies each source row into that table and saves it as the workbook's
 * only sheet. Cancelling the dialog or leaving GS1_ExcelService unset makes Export return false
 * without writing a file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alnotor.Core;
using Alnotor.Excel;
using Alnotor.RFID.KIZ.WPF.Helpers;
using System.Windows.Forms;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Import;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class ExportToExcelFileService : ExportNomenclatureService
    {
        public IGS1ExcelService GS1_ExcelService { get; set; }
        protected DataTable Template { get; set; }

        protected string FileName { get; set; }

        protected override bool OnInitializing()
        {
            // The dialog runs before the template check, so with no GS1 service set the user still
            // picks a file before the export returns false.
            if (LoadFile() && LoadTempalte())
            {
                return true;
            }
            return false;
        }

        protected override bool OnExport(DataTable data)
        {
            if (Template != null)
            {
                foreach (DataRow dataRow in data.Rows)
                {
                    foreach (DataColumn dataColumn in data.Columns)
                    {
                        // String columns holding DBNull get an empty string before the copy, so
                        // the sheet gets empty text rather than nulls; other column types keep
                        // DBNull. The assignment changes the Source rows themselves.
                        if (dataColumn.DataType == typeof (string) && dataRow[dataColumn] is DBNull)
                        {
                            dataRow[dataColumn] = String.Empty;
                        }
                    }
                    // ImportRow copies the row's values into Template, matching columns by name.
                    Template.ImportRow(dataRow);
                }
                return ExcelFile.SaveWorkbook(FileName, new List<DataTable> {Template});
            }
            return false;
        }
        private bool LoadFile()
        {
            var screen = new SaveFileDialog
                {
                    Title = "Выберите файл для экспорта...",
                };
            if (IsTSDExport)
            {
                screen.DefaultExt = "xlsx";
                screen.FileName = "Номенклатура.xlsx";
                screen.Filter = "Excel (*.xlsx;*.xls)|*.xlsx;*.xls|All files (*.*)|*.*";
            }
            else
            {
                screen.DefaultExt = "xlsx";
                // The GS1 export suggests a name that carries the current local time in
                // yyyyMMddTHHmmss form, so repeated exports suggest distinct names.
                screen.FileName = "ВыгрузкаGS1_" + DateTime.Now.ToString("yyyyMMddTHHmmss") + ".xlsx";
                 screen.Filter = "Excel (*.xlsx;*.xls)|*.xlsx;*.xls|All files (*.*)|*.*";
            }

            if (screen.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            FileName = screen.FileName;

            return true;
        }

        private bool LoadTempalte()
        {
            if (GS1_ExcelService != null)
            {

                DataTable table = GS1_ExcelService.GetDataTableFromTemplate();
                if (table == null)
                {
                    // A missing data table in the template throws instead of returning false, so
                    // the exception leaves Export.
                    throw new Exception(string.Format("Таблица '{0}' не найдена в шаблоне", NomenclatureIndexes.TABLE_DATA));
                }
                Template = table;
                return true;
                
            }
            return false;
        }
    }
}
