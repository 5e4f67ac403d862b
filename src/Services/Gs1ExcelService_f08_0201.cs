/*
 * Reads and writes the F08_0201 GS1 nomenclature workbook for dress models. Export builds a blank
 * table from the embedded template, maps each model into a row by fixed column index, trimming and
 * truncating text and turning flags and sex into the form's strings, then saves it. A row that
 * fails to map is logged and skipped. Import loads the Данные sheet from a user file, checks each
 * row, then finds or creates the matching model and template in the database and collects per-row
 * errors as text. SilentImportFillGTIN reads GTINs back, matching rows to models by the AlnotorID=
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Alnotor.Core;
using Alnotor.Excel;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using Alnotor.RFID.KIZ.WPF.View.Import;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public class Gs1ExcelService_f08_0201 : IGS1ExcelService
    {
        /// <summary>
        /// Sheet name that both the template and imported files must contain; lookups select it
        /// with SingleOrDefault.
        /// </summary>
        private const string TABLE_DATA = "Данные";
        /// <summary>
        /// Manifest resource name of the embedded template workbook opened by
        /// GetDataTableFromTemplate.
        /// </summary>
        private const string EXCEL_TEMPLATE_NAME = "Alnotor.RFID.KIZ.WPF.Template_F08_0201.xlsx";
        
        private const string BOOL_TRUE = "ДА";
        private const string BOOL_FALSE = "НЕТ";

        private const string SEX_MALE = "<1200000001> МУЖСКОЙ";
        private const string SEX_FEMALE = "<1200000002> ЖЕНСКИЙ";
        private const string SEX_UNKNOWN = "<1200000004> БЕЗ УКАЗАНИЯ ПОЛА";

        private const string NAME_UNDEFINED = "НЕ ОПРЕДЕЛЕНО";

        /// <summary>
        /// Zero-based column positions in the Данные table. Indices 11 and 17 have no constant. The
        /// values differ from NomenclatureIndexes (size is 10 here and 12 there), so the two sets
        /// can't be swapped.
        /// </summary>
        private const int COLUMN_COMMENT = 0;
        private const int COLUMN_GTIN = 1;
        private const int COLUMN_INFORMATION_SYSTEM_ID = 2;
        private const int COLUMN_MANUFACTURER_CODE = 3;
        private const int COLUMN_PUBLICATION_DATE = 4;
        private const int COLUMN_DESCRIPTION = 5;
        private const int COLUMN_DESCRIPTION_FULL = 6;
        private const int COLUMN_BRAND = 7;
        private const int COLUMN_MANUFACTURER = 8;
        private const int COLUMN_COUNTRY = 9;
        private const int COLUMN_SIZE = 10;
        private const int COLUMN_RAW_MATERIALS = 12;
        private const int COLUMN_COMBINED_PRODUCT = 13;
        private const int COLUMN_FURTYPE = 14;
        private const int COLUMN_TNVED = 15;
        private const int COLUMN_FURTYPE_ANOTHER = 16;
        private const int COLUMN_PAINTED = 18;
        private const int COLUMN_MODEL = 19;
        private const int COLUMN_COLOR = 20;
        private const int COLUMN_SEX = 21;
        private const int COLUMN_CERT_NUMBER = 22;
        private const int COLUMN_CERT_TYPE = 23;
        private const int COLUMN_CERT_ISSUER = 24;
        private const int COLUMN_CERT_OTHER = 25;
        private const int COLUMN_CERT_DATE = 26;

        /// <summary>
        /// Used by import for lookups, creation and SaveChanges, and by export for the TNVED
        /// lookup.
        /// </summary>
        private readonly IDatabase _database;
        
        public Gs1ExcelService_f08_0201(IDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Автоматическая экспорт
        /// </summary>
        /// <param name="models"></param>
        /// <param name="exportFileName"></param>
        /// <param name="datePublish"></param>
        /// <returns></returns>
        public bool SilentExport(List<DressModel> models,string exportFileName, DateTime? datePublish=null)
        {
            // With no date passed, the publication date comes from the configured activation rule.
            var pulishDate = !datePublish.HasValue? GetGTINActivationDate():datePublish.Value;
            var table = GetDataTableFromTemplate();
            if (models != null)
            {
                foreach (var model in models)
                {
                    DataRow dataRow = table.NewRow();

                    // NewRow gives a detached row with the table's schema. It is added only when
                    // mapping succeeds, so a model whose mapping throws is left out of the file
                    // without stopping the export.
                    if (DressModelToDataRow(model, ref dataRow, pulishDate))
                    {
                        table.Rows.Add(dataRow);
                    }
                }
            }
            var workbook = new List<DataTable> { table };
            // The result of SaveWorkbook is not checked; the method returns true whenever it gets
            // here.
            ExcelFile.SaveWorkbook(exportFileName, workbook);
            return true;
        }

        /// <summary>
        /// Автоматическая экспорт
        /// </summary>
        /// <param name="models"></param>
        /// <param name="exportFileName"></param>
        /// <param name="datePublish"></param>
        /// <returns></returns>
        public bool SilentExportPresentGtin(List<DressModel> models, string exportFileName, DateTime? datePublish = null)
        {
            var pulishDate = !datePublish.HasValue ? GetGTINActivationDate() : datePublish.Value;
            var table = GetDataTableFromTemplate();
            if (models != null)
            {
                foreach (var model in models)
                {
                    DataRow dataRow = table.NewRow();

                    // Same flow as SilentExport, except each row must also take the model's GTIN;
                    // a model whose GTIN write fails is left out.
                    if (DressModelWithGtinToDataRow(model, ref dataRow, pulishDate))
                    {
                        table.Rows.Add(dataRow);
                    }
                }
            }
            var workbook = new List<DataTable> { table };
            ExcelFile.SaveWorkbook(exportFileName, workbook);
            return true;
        }

        /// <summary>
        /// Получить дату актвации для GTIN
        /// </summary>
        public DateTime GetGTINActivationDate()
        {
            // The today, tomorrow and week cases keep the current time of day; the year-end case
            // and any unlisted setting give midnight of 31 December of the current year. For
            // example, Завтра gives now plus one day.
            switch (ConfigBase<KIZSettings>.Instance.GTINActivationType)
            {
                case GTINActivationDateType.Сегодня:
                    return DateTime.Now;
                case GTINActivationDateType.Завтра:
                    return DateTime.Now.AddDays(1);
                case GTINActivationDateType.ЧерезНеделю:
                    return DateTime.Now.AddDays(7);
                case GTINActivationDateType.КонецГода:
                    return new DateTime(DateTime.Now.Year, 12, 31);
                default:
                    return new DateTime(DateTime.Now.Year, 12, 31);
            }
        }

        /// <summary>
        /// Загрузка данных из excel
        /// </summary>
        /// <param name="importFilePath"></param>
        /// <param name="processedPercent"> Выполнено в процетах </param>
        /// <param name="errorMessages">Ошибки при импорте</param>
        /// <returns></returns>
        public bool SilentImport(string importFilePath, Action<double> processedPercent, out string errorMessages)
        {
            using (var sw = new StringWriter())
            {
                // A missing or unreadable file throws CriticalExcelServiceException here, before
                // any row is handled, and the exception leaves the method.
                var sheetData = LoadDataTableFromFile(importFilePath);
                var count = sheetData.Rows.Count;

                // One dictionary is built from all rows up front and passed to every SheetRow.
                var furs = SheetRow.GenerateFurDictionary(sheetData.Rows);

                for (int i = 0; i < count; i++)
                {
                    if (processedPercent != null)
                    {
                        // Progress is reported before each row, from 0 to (count-1)/count*100.
                        // With 4 rows the calls get 0, 25, 50 and 75, and 100 is never sent; an
                        // empty sheet makes no calls.
                        var percet = ((double)i / count) * 100;
                        processedPercent(percet);
                    }

                    var rowData = sheetData.Rows[i];
                    try
                    {
                        var sheetRow = new SheetRow(rowData: rowData,furTypes:furs);
                        var errors = sheetRow.Check();
                        if (errors.Count > 0)
                        {
                            // Row numbers in messages are 1-based within the loaded data, not
                            // Excel row numbers. The messages are joined with "; " between them.
                            sw.WriteLine("Ошибка при импорте {0} строки: {1}", i + 1, string.Join("; ", errors.Select(item => item.Value)));
                        }
                        else
                        {
                            // Only rows whose Check returned no errors reach the database; the
                            // returned model isn't used here.
                            DataRowToDressModel(sheetRow);
                        }
                    }
                    catch (LicenseException ex)
                    {
                        sw.WriteLine("Лицензионные ограничения: {0}", ex.Message);
                        // A license limit stops the loop at that row. Rows already processed are
                        // kept and still saved below.
                        break;
                    }
                    catch (Exception err)
                    {
                        // Any other exception, including CriticalExcelServiceException from
                        // DataRowToDressModel, is recorded for that row and the loop goes on.
                        sw.WriteLine("Ошибка при импорте {0} строки: {1}", i + 1, err.Message);
                    }
                }

                // Saved once more after the loop even when rows failed. errorMessages is empty
                // when every row succeeded, and the method returns true whenever it doesn't throw.
                _database.SaveChanges();

                errorMessages = sw.ToString();
            }
            return true;
        }

        /// <summary>
        /// Конвертация строки из экселя в модель.
        /// </summary>
        /// <param name="rowSheet"></param>
        /// <returns></returns>
        private DressModel DataRowToDressModel(SheetRow rowSheet)
        {
            DressModel dressModel = null;
            // Lookup by GTIN comes first, and a GTIN match clears FromGism.
            if (!string.IsNullOrEmpty(rowSheet.GTIN_13))
            {
                dressModel = _database.DatabaseManagerFactory.DressModelManager.GetModelByGtin(rowSheet.GTIN_13);
                if (dressModel != null)
                {
                    dressModel.FromGism = false;
                }
            }
            // Brand plus full name is tried only when the GTIN lookup found nothing, and only with
            // a brand and a non-empty name.
            if (dressModel == null && rowSheet.BrandName != null && !string.IsNullOrEmpty(rowSheet.FullName))
            {
                dressModel = _database.DatabaseManagerFactory.DressModelManager.GetModelByBrandAndFullName(rowSheet.BrandName, rowSheet.FullName);
            }

            // The template is resolved before the update and is also the base for creating a model
            // below.
            DressModelTemplate template = GetTemplate(dressModel, rowSheet);
            if (dressModel != null)
            {
                _database.DatabaseManagerFactory.DressModelManager.UpdateDressModel(dressModel, rowSheet);
            }

            bool newDressModel = false;
            // No model found: color and size are required, otherwise the row fails with a
            // CriticalExcelServiceException. The manager returns a model, and newDressModel tells
            // whether it was created.
            if (dressModel == null)
            {
                Color color = rowSheet.Color;
                if (color == null)
                {
                    throw new CriticalExcelServiceException("Цвет не определён");
                }
                Size size = rowSheet.Size;
                if (size == null)
                {
                    throw new CriticalExcelServiceException("Размер не определён");
                }
                var painted = rowSheet.Painted;

                dressModel = _database.DatabaseManagerFactory.DressModelManager.GetWithoutGtinOrCreateModel(template, color,size, painted, out newDressModel);

            }
            if (newDressModel)
            {

                if (!string.IsNullOrEmpty(rowSheet.GTIN_13))
                {
                    dressModel.GTIN = rowSheet.GTIN_13;
                }

                // A newly created model is also passed to RemainsManager.AddToRemains.
                _database.DatabaseManagerFactory.RemainsManager.AddToRemains(dressModel, 0, null, null, false, "");
            }
            else
            {

                // Other furs are replaced only when the sheet lists some and the counts differ.
                // The same count with different names leaves them unchanged.
                if (rowSheet.OtherFurs.Count > 0 && dressModel.OtherFurs.Count() != rowSheet.OtherFurs.Count)
                {
                    dressModel.OtherFurs = rowSheet.OtherFurs.Select(x => new DB.HardTypes.FixedItem() { Name = x.Name }).ToList();
                }

                // A non-empty sheet GTIN overwrites the model's GTIN when the two differ.
                if (!string.IsNullOrEmpty(rowSheet.GTIN_13) && dressModel.GTIN != rowSheet.GTIN_13)
                {
                    dressModel.GTIN = rowSheet.GTIN_13;
                }
            }

            if (!string.IsNullOrEmpty(rowSheet.FullName))
            {
                dressModel.FullName = (rowSheet.FullName ?? "").Trim().TrimSpaces();

            }
            // The manufacturer code fills AdditionalCode only when that is empty, so an existing
            // code is never overwritten.
            if (!string.IsNullOrEmpty(rowSheet.ManufacturerCode) && string.IsNullOrEmpty(dressModel.AdditionalCode))
            {

                dressModel.AdditionalCode = rowSheet.ManufacturerCode;
            }
            // Saves for each row, on top of the save at the end of SilentImport.
            _database.SaveChanges();
            return dressModel;
        }

        private DressModelTemplate GetTemplate(DressModel dressModel, SheetRow rowSheet)
        {
            DressModelTemplate result = null;

            // A model with its own template keeps it. Otherwise a stored template matching the row
            // is searched for, and only when none is found is a new one built from the row, added
            // to the context and attached to the model.
            if (dressModel == null || dressModel.DressModelTemplate == null)
            {
                result = Helpers.ModelsHelper.SearchDressModelTemplate(_database, rowSheet);

                if (result == null)
                {
                    result = rowSheet.GetDressModelTemplate();

                    if (result == null)
                    {
                        throw new CriticalExcelServiceException("Не удалось создать шаблон");
                    }

                    _database.DressModelTemplates.Add(result);

                    if (dressModel != null)
                    {
                        dressModel.DressModelTemplate = result;
                    }
                }
            }
            else
            {
                result = dressModel.DressModelTemplate;
            }

            if (result != null)
            {
                // Fur merge: a template with no furs takes all the row's furs, skipping
                // duplicates; a template with exactly one fur takes the rest only when the row's
                // first fur equals it under ==. For example, template [A] with row [A,B,C] gives
                // [A,B,C], and template [B] with row [A,B] stays [B]. Templates with two or more
                // furs are not changed.
                if (result.OtherFurs.Count == 0 && rowSheet.OtherFurs.Count > 0)
                {
                    foreach (var furType in rowSheet.OtherFurs)
                    {
                        if (!result.OtherFurs.Contains(furType))
                        {
                            result.OtherFurs.Add(furType);
                        }
                    }
                }
                else if (result.OtherFurs.Count == 1 &&
                         rowSheet.OtherFurs.Count > 1 &&
                         result.OtherFurs.First() == rowSheet.OtherFurs.First())
                {
                    for (int i = 1; i < rowSheet.OtherFurs.Count; i++)
                    {
                        if (!result.OtherFurs.Contains(rowSheet.OtherFurs[i]))
                        {
                            result.OtherFurs.Add(rowSheet.OtherFurs[i]);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Matches each sheet row to a wrapper through the "AlnotorID=&lt;id&gt;" text written on
        /// export, then sets its GTIN or its error.
        /// </summary>
        public bool SilentImportFillGTIN(List<DressModelWrapper> dressModelWrappers, string importFilePath)
        {
            var loadTable = LoadDataTableFromFile(importFilePath);
            int i = 0;
            while (i < loadTable.Rows.Count)
            {
                var row = loadTable.Rows[i];
                var commentValue = View.Import.Common.GetString(row, 4);
                if (commentValue != null && commentValue.StartsWith("AlnotorID="))
                {
                    commentValue = commentValue.Replace("AlnotorID=", "");
                    int index = -1;
                    if (int.TryParse(commentValue, out index))
                    {
                        // Wrappers with a null DressModel are skipped, and the first wrapper with
                        // that model ID is the one updated.
                        var dmw = dressModelWrappers.FirstOrDefault(x => x.DressModel != null && x.DressModel.ID == index);
                        if (dmw != null)
                        {
                            string error;
                            var gtin = GetGTIN(row, out error);
                            // GetGTIN returns only a 13-character value or null, so either the
                            // GTIN or the error is set; the error may itself be null when the
                            // process result cell is empty.
                            if (gtin != null && gtin.Length == 13)
                            {
                                dmw.GTIN = gtin;
                            }
                            if (string.IsNullOrEmpty(gtin))
                            {
                                dmw.Error = error;
                            }
                        }
                    }

                }

                i++;
            }
            // Rows without a parsable AlnotorID or a matching wrapper are passed over, and the
            // method returns true.
            return true;
        }

        private string GetGTIN(DataRow rowData, out string error)
        {
            error = null;
            // The GTIN column is used when it trims to exactly 13 characters; no digit check is
            // made on it.
            var gtin13 = SheetRow.GetGTIN_13(rowData);
            if (!string.IsNullOrEmpty(gtin13))
            {
                gtin13 = gtin13.Trim();
                if (gtin13.Length == 13)
                {
                    return gtin13;
                }
            }

            var proccesResult = View.Import.Common.GetString(rowData, View.Import.Common.COLUMN_PROCESS_RESULT);
            error = proccesResult;
            // Otherwise the process result text becomes the error. When it reports an existing
            // packing, the second space-separated word after that prefix is taken if it is 13
            // digits. For example, "Такая упаковка уже есть: X 4601234567890" becomes "X
            // 4601234567890" and gives 4601234567890.
            if (!string.IsNullOrEmpty(proccesResult) && proccesResult.StartsWith("Такая упаковка уже есть:"))
            {

                proccesResult = proccesResult.Replace("Такая упаковка уже есть:", "").Trim();
                // When the rest of the reply has no second word, the pattern is empty and no
                // GTIN is returned.
                var regularPattern = (proccesResult.Split(' ').ElementAtOrDefault(1) ?? "").Trim();
                if (regularPattern.Length == 13 && Regex.IsMatch(regularPattern, "^[0-9]+$"))
                {
                    return regularPattern;
                }

            }

            return null;
        }


        /// <summary>
        /// Any exception, such as a null LabelName, BrandName, Manufacturer or DressModelTemplate,
        /// is logged and turned into false, leaving the row partly filled.
        /// </summary>
        public bool DressModelToDataRow(DressModel dressModel, ref DataRow row, DateTime dtPublication)
        {
            try
            { 
                row[COLUMN_PUBLICATION_DATE] = dtPublication.ToShortDateString(); //ОБЯЗАТЕЛЬНЫЙ. Дата с которой должен будет печататься GTIN для данного товара 

                // This "AlnotorID=<id>" text is the marker SilentImportFillGTIN parses to find the
                // model again.
                row[COLUMN_INFORMATION_SYSTEM_ID] = CutString(COLUMN_INFORMATION_SYSTEM_ID, string.Format("AlnotorID={0}", dressModel.ID));

                row[COLUMN_DESCRIPTION] = CutString(COLUMN_DESCRIPTION, dressModel.CorrectFullName); //ОБЯЗАТЕЛЬНЫЙ
                row[COLUMN_DESCRIPTION_FULL] = CutString(COLUMN_DESCRIPTION_FULL, dressModel.LabelName.Name); //ОБЯЗАТЕЛЬНЫЙ
 
                // Falls back to FullName when the label name is empty; LabelName itself must be
                // non-null because it was read just above.
                if (string.IsNullOrEmpty(dressModel.LabelName.Name))
                {
                    row[COLUMN_DESCRIPTION_FULL] = CutString(COLUMN_DESCRIPTION_FULL, dressModel.FullName);
                }

                row[COLUMN_BRAND] = CutString(COLUMN_BRAND, dressModel.BrandName.Name); //ОБЯЗАТЕЛЬНЫЙ
                row[COLUMN_MANUFACTURER] = CutString(COLUMN_MANUFACTURER, dressModel.Manufacturer.Name); //ОБЯЗАТЕЛЬНЫЙ
                row[COLUMN_COUNTRY] = CutString(COLUMN_COUNTRY, dressModel.Country.GS1Value); //ОБЯЗАТЕЛЬНЫЙ
                row[COLUMN_SIZE] = CutString(COLUMN_SIZE, dressModel.Size.Name); //ОБЯЗАТЕЛЬНЫЙ
                // Not passed through CutString, so the fur name is written untrimmed at any
                // length.
                row[COLUMN_FURTYPE] = dressModel.MainFur.Name; //ОБЯЗАТЕЛЬНЫЙ

                // The combined-product flag is ДА when the first other fur is non-null, and then
                // all other fur names are joined with '+'.
                var checkOtherFurs =dressModel.OtherFurs.FirstOrDefault() != null;

                row[COLUMN_COMBINED_PRODUCT] = GetBoolean(checkOtherFurs);
                
                if (checkOtherFurs)
                {
                    row[COLUMN_FURTYPE_ANOTHER] = CutString(COLUMN_FURTYPE_ANOTHER, GetFurType(dressModel.OtherFurs));
                }
 
                row[COLUMN_PAINTED] = GetBoolean(dressModel.Painted); //ОБЯЗАТЕЛЬНЫЙ
                row[COLUMN_MODEL] = CutString(COLUMN_MODEL, dressModel.ModelName); //ОБЯЗАТЕЛЬНЫЙ
                row[COLUMN_COLOR] = CutString(COLUMN_COLOR, dressModel.Color.Name); //ОБЯЗАТЕЛЬНЫЙ ТОЛЬКО ДЛЯ ЭКСПОРТ


                row[COLUMN_SEX] = CutString(COLUMN_SEX, GetSex(dressModel.Sex)); //ОБЯЗАТЕЛЬНЫЙ ТОЛЬКО ДЛЯ ЭКСПОРТ
                // The cell gets the TNVED object found by the main fur's name, or null.
                row[COLUMN_TNVED] = GetTNVED(dressModel.MainFur.Name);
                row[COLUMN_CERT_NUMBER] = CutString(COLUMN_CERT_NUMBER, dressModel.Declaration.Name); //ОБЯЗАТЕЛЬНЫЙ ТОЛЬКО ДЛЯ ЭКСПОРТ
                
                // The certificate type comes from the template's declaration, not the model's own.
                row[COLUMN_CERT_TYPE] = dressModel.DressModelTemplate.Declaration.DeclarationType;

                if (dressModel.DeclarationDate.HasValue)
                {
                    row[COLUMN_CERT_DATE] = dressModel.DeclarationDate.Value.ToShortDateString(); //ОБЯЗАТЕЛЬНЫЙ ТОЛЬКО ДЛЯ ЭКСПОРТ
                }
                else
                {
                    // With no declaration date the date cell gets the НЕТ flag text.
                    row[COLUMN_CERT_DATE] = GetBoolean(false);
                }
                return true;
            }
            catch(Exception err)
            {
                SingletonBase<KIZApp>.Instance.Log.Write(err);
                return false;
            }          
        }

        /// <summary>
        /// Экспорт модели формирования жтин
        /// </summary>
        /// <param name="dressModel"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public bool DressModelWithGtinToDataRow(DressModel dressModel, ref DataRow row,DateTime publish)
        {
            // The GTIN is written only after the main mapping succeeded; a failed main mapping
            // skips it.
            if (DressModelToDataRow(dressModel, ref row, publish) && DressModelGtinToDataRow(dressModel, ref row))
            {
                return true;


            }
            return false;
          
        }

        /// <summary>
        /// Экспорт модели для печати GTin
        /// </summary>
        /// <param name="dressModel"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public bool DressModelGtinToDataRow(DressModel dressModel, ref DataRow row)
        {
            try
            {
                row[COLUMN_GTIN] = dressModel.GTIN;
                return true;
            }
            catch (Exception err)
            {
                SingletonBase<KIZApp>.Instance.Log.Write(err);
                return false;
            }
        }

        /// <summary>
        /// Null becomes empty. Listed columns are trimmed, then cut to their limit; for example, a
        /// 100-character description becomes its first 80 characters after trimming. Any other
        /// column returns the value untrimmed.
        /// </summary>
        private string CutString(int column, string value)
        {
            if (value == null)
            {
                value = "";
            }

            int maxLength = 0;

            switch (column)
            {
                case COLUMN_INFORMATION_SYSTEM_ID:
                    maxLength = 128;
                    break;
                case COLUMN_MANUFACTURER_CODE:
                    maxLength = 50;
                    break;     
                case COLUMN_DESCRIPTION:
                    maxLength = 80;
                    break;
                case COLUMN_DESCRIPTION_FULL:
                    maxLength = 1024;
                    break;
                case COLUMN_BRAND:
                    maxLength = 128; //в ГИСМТ 128
                    break;
                case COLUMN_MANUFACTURER:
                    maxLength = 70;
                    break;
                case COLUMN_SIZE:
                    maxLength = 70;
                    break;
                case COLUMN_FURTYPE_ANOTHER:
                    maxLength = 256; 
                    break;
                case COLUMN_MODEL:
                    maxLength = 128; //в ГИСМТ 128
                    break;
                case COLUMN_COLOR:
                    maxLength = 80; //в ГИСМТ 128
                    break;               
                case COLUMN_CERT_NUMBER:
                    maxLength = 256;
                    break;
                case COLUMN_CERT_OTHER:
                    maxLength = 256;
                    break;
                default:
                    return value;
            }
            if (maxLength==0)
            {                
                return value;
            }

            value = value.Trim();

            if (value.Length<=maxLength)
            {
                return value;
            }
            else
            {
                return value.Substring(0, maxLength);                
            }
        }
     
        /// <summary>
        /// Получить шаблон из ресурсов
        /// </summary>
        /// <param name="skipRows">Пропустить колонки строк</param>
        /// <returns></returns>
        public DataTable GetDataTableFromTemplate(params int[] skipRows)
        {
            return GetDataTableFromTemplate(null, skipRows);
        }
        public DataTable GetDataTableFromTemplate(IEnumerable<DataColumn> columnsBefor, params int[] skipRows)
        {
            List<DataTable> workbook = null;
            // The resource stream is read and disposed here, before the table is picked from the
            // loaded workbook.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EXCEL_TEMPLATE_NAME))
            {
                workbook = ExcelFile.LoadWorkbook(stream, 2, columnsBefor, skipRows);
            }
            if (workbook == null || workbook.Count == 0)
            {
                return null;
            }

            // Returns null when no table is named Данные; SingleOrDefault throws if more than one
            // is.
            return workbook.SingleOrDefault(x => x.TableName == TABLE_DATA);
        }
        public DataTable LoadDataTableFromFile(string pathToFile)
        {
            // The default overload passes the Статус and Остатки column names to the loader.
            return LoadDataTableFromFile(pathToFile, new string[] { "Статус", "Остатки" });
        }
        public DataTable LoadDataTableFromFile(string pathToFile, string[] columns)
        {
            // Each failure here (missing file, empty workbook, no Данные sheet) throws
            // CriticalExcelServiceException rather than returning null, unlike
            // GetDataTableFromTemplate.
            if (!File.Exists(pathToFile))
            {
                throw new CriticalExcelServiceException("Файл для импорта не существует.");

            }
            //используем столбцы, если есть такие на выбор, либо пропускаем
            var workbook = ExcelFile.LoadWorkbook(pathToFile, 2, columns, new int[] { 0, 1, 2, 3, 4, 5 });

            if (workbook == null || workbook.Count == 0)
            {
                throw new CriticalExcelServiceException("Неизвестная ошибка при открытии файла. Вероятно, файл повреждён.");
            }

            var sheetData = workbook.SingleOrDefault(x => x.TableName == TABLE_DATA);
            if (sheetData == null)
            {
                throw new CriticalExcelServiceException(string.Format("Таблица '{0}' не найдена", TABLE_DATA));
            }

            return sheetData;
        }

        /// <summary>
        /// Получить ТН ВЭД
        /// </summary>
        /// <param name="strFurType"></param>
        /// <returns></returns>
        private TNVED GetTNVED(string strFurType)
        {

            // Takes the first fur type with that exact name and returns null when none matches.
            FurType ftype = _database.FurTypes.FirstOrDefault(x => x.Name == strFurType);

            if (ftype == null)
            {
                return null;
            }
            else
            {
                return ftype.TNVED;
            }
        }

        /// <summary>
        /// Получить комбинированые меха
        /// </summary>
        /// <param name="listOthers"></param>
        /// <returns></returns>
        private string GetFurType(IEnumerable<DB.HardTypes.FixedItem> listOthers)
        {
            // Joins names with '+'; for example, [Норка, Песец] gives "Норка+Песец", and a null or
            // empty list gives "". TrimEnd also strips any '+' at the end of the last name.
            StringBuilder sb = new StringBuilder();
            if (listOthers != null)
            {
                foreach (var other in listOthers)
                {
                    sb.AppendFormat("{0}+", other.Name);
                }
            }
            return sb.ToString().TrimEnd(new char[] { '+' });
        }
        /// <summary>
        /// Получить флаг
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        private string GetBoolean(bool fValue)
        {
            if (fValue == false)
            {
                return BOOL_FALSE;
            }
            return BOOL_TRUE;
        }
        /// <summary>
        /// Получить пол
        /// </summary>
        /// <param name="sex"></param>
        /// <returns></returns>
        private string GetSex(Sex sex)
        {

            // Any value other than Male or Female maps to the no-sex code.
            if (sex == Sex.Male)
            {
                return SEX_MALE;
            }
            else if (sex == Sex.Female)
            {
                return SEX_FEMALE;
            }
            else
            {
                return SEX_UNKNOWN;
            }
        }

        /// <summary>
        /// Both cache methods have empty bodies, so calling them has no effect.
        /// </summary>
        public void StartCashFirstFindedTnved()
        {
        }

        public void StopCashFirstFindedTnved()
        {
        }
    }
}
