/*
 * Exports clothing models to an Excel workbook built from an embedded template, and imports such
 * workbooks back into the database. Export loads the "Данные" table from the template, turns each
 * model into a row through DressModelToDataRow (with the GTIN added in one variant) and saves the
 * workbook; a model whose conversion throws is logged and left out. Import loads the same table
 * from a user file, checks each row as a SheetRow and matches it to a model by GTIN, then by brand
 * and full name, or else to a model without GTIN or a new one. A separate pass only copies
 * 13-character GTINs onto in-memory model wrappers. TNVED lookups share a per-instance cache that
 * exists only between StartCashFirstFindedTnved and StopCashFirstFindedTnved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Alnotor.RFID.KIZ.WPF.View.Import;
using Alnotor.RFID.KIZ.DB;
using System.Reflection;
using Alnotor.Excel;
using Alnotor.Core;
using System.Linq;
using System.IO;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Alnotor.RFID.KIZ.WPF.Helpers;
using System.Text;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// Сервис, реализующий базовую логику приложения 
    /// </summary>
    public class GS1ExcelService:IGS1ExcelService
    {
        #region Константы

        /// <summary>
        /// Name of the worksheet table that both export and import look for. A workbook without a
        /// table of this name fails import with CriticalExcelServiceException, and the template
        /// overloads return null for it.
        /// </summary>
        private const string TABLE_DATA = "Данные";
        /// <summary>
        /// Manifest resource name of the export template, opened from the executing assembly in
        /// GetDataTableFromTemplate.
        /// </summary>
        private const string EXCEL_TEMPLATE_NAME = "Alnotor.RFID.KIZ.WPF.Template.xlsx";
        /// <summary>
        /// Cell text written for boolean values by GetBoolean. BOOL_FALSE also fills the
        /// certificate date cell when a model has no declaration date.
        /// </summary>
        private const string BOOL_TRUE = "ДА";
        private const string BOOL_FALSE = "НЕТ";
        /// <summary>
        /// Sex cell texts are written verbatim by GetSex. SEX_UNKNOWN covers every Sex value other
        /// than Male and Female.
        /// </summary>
        private const string SEX_MALE = "<1200000001> МУЖСКОЙ";
        private const string SEX_FEMALE = "<1200000002> ЖЕНСКИЙ";
        private const string SEX_UNKNOWN = "<1200000004> БЕЗ УКАЗАНИЯ ПОЛА";
        private const string NAME_UNDEFINED = "НЕ ОПРЕДЕЛЕНО";

        /// <summary>
        /// Zero-based column indexes into the "Данные" table, used both as row indexers and as the
        /// keys CutString switches on to pick a maximum length.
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
        private const int COLUMN_TNVED = 10;
        private const int COLUMN_OKP = 11;
        private const int COLUMN_SIZE = 12;
        private const int COLUMN_RAW_MATERIALS = 13;
        private const int COLUMN_FURTYPE = 14;
        private const int COLUMN_PAINTED = 15;
        private const int COLUMN_MODEL = 16;
        private const int COLUMN_COLOR = 17;
        private const int COLUMN_SEX = 18;
        private const int COLUMN_EAC_SIGN = 19;
        /// <summary>
        /// Indexes 20 to 24 have no constant here, so export leaves those cells untouched.
        /// </summary>
        private const int COLUMN_SLEEVE_TYPE = 25;
        private const int COLUMN_COLLAR_TYPE = 26;
        private const int COLUMN_CERT_NUMBER = 27;
        private const int COLUMN_CERT_ISSUER = 28;
        private const int COLUMN_CERT_OTHER = 29;
        private const int COLUMN_CERT_DATE = 30;
        private const int COLUMN_PROCESS_RESULT = 31;

        #endregion
        #region Поля

        /// <summary>
        /// Gives access to the entity sets, the model and remains managers, and SaveChanges, which
        /// import calls after each row.
        /// </summary>
        private readonly IDatabase _database;
        /// <summary>
        /// TNVED cache keyed by fur type name. While it is null, caching is off and every GetTNVED
        /// call queries FurTypes.
        /// </summary>
        private Dictionary<string, TNVED> _findedTnved;

        #endregion

        public GS1ExcelService(IDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Always returns true. A model that fails conversion is only logged by DressModelToDataRow
        /// and left out of the sheet, so the caller is not told about it. A null list produces a
        /// workbook that holds only the template content.
        /// </summary>
        public bool SilentExport(List<DressModel> models, string exportFileName, DateTime? datePublish = null)
        {
            // An explicit date wins; otherwise the date comes from the application setting, so
            // every row in one export shares the same publication date.
            var publication = datePublish ?? GetGTINActivationDate();
            DataTable data = GetDataTableFromTemplate();
            if (models != null)
                {                     
                foreach (var dressModel in models)
                    {
                        DataRow row = data.NewRow();
                        // The row is created from the table but added only when conversion
                        // succeeds, so partly filled rows from a failed conversion never reach the
                        // workbook.
                        if (DressModelToDataRow(dressModel, ref row, publication))
                            {
                            data.Rows.Add(row);
                        }
                    }
                }

            // пишем данные переданной коллекции DataTable в excel-книгу. 
            var tables = new List<DataTable>();
            tables.Add(data);
            ExcelFile.SaveWorkbook(exportFileName, tables);
            return true;
        }

        /// <summary>
        /// Same flow as SilentExport, except that each row also gets the model's GTIN; a failure in
        /// either step leaves the row out.
        /// </summary>
        public bool SilentExportPresentGtin(List<DressModel> models, string exportFileName, DateTime? datePublish = null)
        {
            var publication = datePublish ?? GetGTINActivationDate();
            DataTable data = GetDataTableFromTemplate();
            if (models != null)
                {
                foreach (var dressModel in models)
                    {
                        DataRow row = data.NewRow();
                        if (DressModelWithGtinToDataRow(dressModel, ref row, publication))
                            {
                            data.Rows.Add(row);
                        }
                    }
                }

            // пишем данные переданной коллекции DataTable в excel-книгу. 
            var tables = new List<DataTable>();
            tables.Add(data);
            ExcelFile.SaveWorkbook(exportFileName, tables);
            return true;
        }

        /// <summary>
        /// Maps the configured activation type to a date. The first three cases keep the current
        /// time of day.
        /// </summary>
        public DateTime GetGTINActivationDate()
        {
            //Вычисляем время активации GTIN
            switch (KIZSettings.Instance.GTINActivationType)
            {
                case GTINActivationDateType.Сегодня:
                    return DateTime.Now;
                case GTINActivationDateType.Завтра:
                    return DateTime.Now.AddDays(1);
                case GTINActivationDateType.ЧерезНеделю:
                    return DateTime.Now.AddDays(7);
                case GTINActivationDateType.КонецГода:
                default:
                    // Builds midnight on December 31 of the current year, because COLUMN_SIZE is
                    // 12 and COLUMN_PROCESS_RESULT is 31. Changing either column constant also
                    // changes this date. Any enum value without its own case lands here too.
                    return new DateTime(DateTime.Now.Year, COLUMN_SIZE, COLUMN_PROCESS_RESULT);
            }
        }

        /// <summary>
        /// Чтение импортируемого файла и запись данных в БД
        /// </summary>
        /// <param name="importFilePath">Путь к файлу для импорта</param>
        /// <param name="processedPercent">CallBack функция для обработки процессов импорта</param>
        /// <param name="errorMessages">Выходно параметр с текстом ошибок</param>
        /// <returns>Признак того что нет ошибок</returns>
        public bool SilentImport(string importFilePath, Action<double> processedPercent, out string errorMessages)
        {
            // Collects one line per problem row. Its text becomes errorMessages; the return value
            // is true whenever the method returns, so callers must inspect the text.
            using (var the_out = new StringWriter())
            {
                // Runs outside the per-row try, so a missing file or a missing "Данные" table
                // propagates to the caller as CriticalExcelServiceException and errorMessages is
                // never assigned.
                DataTable dTable = this.LoadDataTableFromFile(importFilePath);

                int lengthRows = dTable.Rows.Count;

                // The fur dictionary is built from all rows before any row is processed, so every
                // SheetRow sees the same mapping.
                IDictionary<string, string> furDictionary = SheetRow.GenerateFurDictionary(dTable.Rows);

                // With zero rows the loop is skipped, SaveChanges still runs and errorMessages is
                // empty.
                for (int i = 0; i < lengthRows; i++)
            {
                    if (processedPercent != null)  
            {
                        //Сообщение прогресса работы на каждой строке
                        double prepercent = (double)i / (double)lengthRows * 100;
                        // Reported before the row is processed, so the values run from 0 up to
                        // (n-1)/n*100 and 100 is never sent. With 200 rows, row index 50 reports
                        // 25.
                        processedPercent(prepercent);  
                    }

                    var current_line = dTable.Rows[i];

                    try
                {
                        // Exceptions thrown here, in Check or in DataRowToDressModel, including
                        // CriticalExcelServiceException, fall into the generic catch below; the
                        // row is then recorded as failed and the loop goes on.
                        var rowSheet = new SheetRow(current_line, furDictionary);

                        var errors = rowSheet.Check();
                        if (errors.Count > 0)
                {
                            // Row numbers are reported from 1. The messages are joined with "; "
                            // between them.
                            the_out.WriteLine("Ошибка при импорте {0} строки: {1}", i+1, string.Join("; ", errors.Select(item => item.Value)));
                        }
                        else {
                            DataRowToDressModel(rowSheet);
                        }
                    }
                    catch (System.ComponentModel.LicenseException gx)
                    {
                        // A license limit stops the whole import. Rows already processed stay, and
                        // the SaveChanges after the loop still runs.
                        the_out.WriteLine("Лицензионные ограничения: {0}", gx.Message);
                        //накладываются ограничения лицензии
                        break;
                    }
                    catch (Exception ex)
                    {
                        the_out.WriteLine("Ошибка при импорте {0} строки: {1}", i+1, ex.Message);
                    }
                }
                // Each successful row already saved its own changes in DataRowToDressModel; this
                // final call saves whatever remains pending.
                _database.SaveChanges();

                errorMessages = the_out.ToString();
            }

            return true;
        }

        /// <summary>
        /// Finds or creates the model for one checked row, in this order: by GTIN, then by brand
        /// plus full name, then a model without GTIN matching template, color, size and painting,
        /// or a new one. Afterwards it syncs furs, GTIN, full name and manufacturer code and saves.
        /// </summary>
        private DressModel DataRowToDressModel(SheetRow rowSheet)
        {
            DressModel result = null;
            //найти по GTIN
            if(!string.IsNullOrEmpty(rowSheet.GTIN_13))
            {
                // A model found by GTIN gets FromGism cleared. A model found later by brand and
                // name keeps its flag.
                result = _database.DatabaseManagerFactory.DressModelManager.GetModelByGtin(rowSheet.GTIN_13);
                if (result != null)
                    result.FromGism = false;
            }

            //иначе найти по названию и бренду
            if (result == null && rowSheet.BrandName!=null && !string.IsNullOrEmpty(rowSheet.FullName))
            {
                result = _database.DatabaseManagerFactory.DressModelManager.GetModelByBrandAndFullName(rowSheet.BrandName, rowSheet.FullName);
            }

            // Resolved before the update so that a model with no template gets one attached. The
            // template is also needed for the create path below.
            DressModelTemplate template = this.GetTemplate(result, rowSheet);

            if (result != null) 
            {
                //изменить модель
                _database.DatabaseManagerFactory.DressModelManager.UpdateDressModel(result, rowSheet);
            }

            bool flagForRemains = false;

            if (result == null)
            {
                //если ничего не нашли, найти модель без GTIN или создать
                Color color = rowSheet.Color;

                // Color and size are only needed when no existing model matched. Throwing here
                // makes SilentImport report the row as an error.
                if (color == null) throw new CriticalExcelServiceException("Цвет не определён");

                DB.Size size = rowSheet.Size;

                if (size == null) throw new CriticalExcelServiceException("Размер не определён");

                bool painted = rowSheet.Painted;

                // flagForRemains is set by the manager and selects the branch below. When it is
                // true, the model is treated as newly added and gets a zero remains entry.
                result = _database.DatabaseManagerFactory.DressModelManager.GetWithoutGtinOrCreateModel(template, color, size, painted, out flagForRemains);
            }

            if (flagForRemains)
            {
                //добавление новой модели (еще не была добавлена)
                if (!string.IsNullOrEmpty(rowSheet.GTIN_13)) result.GTIN = rowSheet.GTIN_13;
                // The GTIN is set before the remains entry is added, so the new entry refers to a
                // model that already carries the file's GTIN.
                _database.DatabaseManagerFactory.RemainsManager.AddToRemains(result, 0);
            }
            else
            {
                //проверим дополнительные меха
                if (rowSheet.OtherFurs.Count > 0 && result.OtherFurs.Count() != rowSheet.OtherFurs.Count)
                {
                    // Replaces the model's extra furs only when the row lists some and the counts
                    // differ. Lists that differ in names but have equal counts are left unchanged.
                    result.OtherFurs = rowSheet.OtherFurs.Select(x => new DB.HardTypes.FixedItem() { Name = x.Name }).ToList();
                }

                //Обновить GTIN                
                if (!string.IsNullOrEmpty(rowSheet.GTIN_13) && result.GTIN != rowSheet.GTIN_13) result.GTIN = rowSheet.GTIN_13;
            }

            //Устанавливаем полное наименование
            if (!string.IsNullOrEmpty(rowSheet.FullName))
                result.FullName = (rowSheet.FullName ?? "").Trim().TrimSpaces();

            // The manufacturer code from the file only fills an empty AdditionalCode and never
            // overwrites an existing one.
            if (!String.IsNullOrEmpty(rowSheet.ManufacturerCode)
                && String.IsNullOrEmpty(result.AdditionalCode))
                result.AdditionalCode = rowSheet.ManufacturerCode;

            // Saves per row, so earlier rows persist even if a later row throws or the license
            // limit stops the loop.
            _database.SaveChanges();

            return result;
        }

        /// <summary>
        /// Returns the model's own template when it has one; otherwise it searches for a matching
        /// template and, failing that, builds one from the row and adds it to the database. A
        /// template is attached to the model only when it is newly created, and only if a model
        /// exists. In every case it then merges the row's extra furs into the template.
        /// </summary>
        private DressModelTemplate GetTemplate(DressModel dressModel, SheetRow rowSheet)
        {
            DressModelTemplate myTemplate = null;
            if (dressModel == null || dressModel.DressModelTemplate == null)
            {
                //поискать шаблон
                myTemplate = Helpers.ModelsHelper.SearchDressModelTemplate(_database, rowSheet);
                if (myTemplate == null)
                {
                    //если не нашли его, то надо создать.
                    myTemplate = rowSheet.GetDressModelTemplate();
                    if (myTemplate == null)
                    {
                        throw new CriticalExcelServiceException("Не удалось создать шаблон");
                    }

                    // Only added to the set here; it is persisted by a later SaveChanges call in
                    // DataRowToDressModel.
                    _database.DressModelTemplates.Add(myTemplate);

                    if (dressModel != null) dressModel.DressModelTemplate = myTemplate;
                }
            }
            else
            {
                myTemplate = dressModel.DressModelTemplate;
            }

            if (myTemplate != null)
            {
                // A template with no extra furs takes all of the row's furs, skipping duplicates.
                // For example, row furs [Mink, Mink, Fox] give [Mink, Fox].
                if (myTemplate.OtherFurs.Count == 0 && rowSheet.OtherFurs.Count > 0)
                {
                    foreach (var otherFur in rowSheet.OtherFurs)
                    {
                        if(!myTemplate.OtherFurs.Contains(otherFur))
                            myTemplate.OtherFurs.Add(otherFur);
                    }
                }
                else if (myTemplate.OtherFurs.Count == 1 && rowSheet.OtherFurs.Count > 1
                    && myTemplate.OtherFurs.First() == rowSheet.OtherFurs.First())
                {
                    //если по размерам не прешло, то проверим первый единственный дополнительный мех на совпадение с
                    //первым встроеным в основной 
                    for (int i = 1; i < rowSheet.OtherFurs.Count; i++)
                    {
                        // Starts at index 1 because the first fur was checked equal above.
                        // Template [Fox] with row [Fox, Mink, Fox] ends as [Fox, Mink]. Templates
                        // with two or more furs are never extended.
                        if (!myTemplate.OtherFurs.Contains(rowSheet.OtherFurs[i]))
                            myTemplate.OtherFurs.Add(rowSheet.OtherFurs[i]);
                    }
                }
            }

            return myTemplate;
        }

        /// <summary>
        /// Чтение импортируемого файла (для обновления GTIN из файла)
        /// </summary>
        /// <param name="dressModelWrappers">Модели с которыми идет сравнение</param>
        /// <param name="importFilePath">Путь к файлу для импорта</param>
        /// <returns>Признак того что нет ошибок</returns>
        public bool SilentImportFillGTIN(List<DressModelWrapper> dressModelWrappers, string importFilePath)
        {
            // Only updates wrapper objects in memory; nothing is saved to the database here. It
            // always returns true.
            DataTable dTable = this.LoadDataTableFromFile(importFilePath);

            for (int i = 0; i < dTable.Rows.Count; i++)
            {
                DataRow rowData = dTable.Rows[i];

                // Column 4 is read here, and it is checked against the "AlnotorID=" prefix that
                // export writes.
                string labelID = View.Import.Common.GetString(rowData, 4);

                if (labelID != null && labelID.StartsWith("AlnotorID="))
                {
                    labelID = labelID.Replace("AlnotorID=", "");
                    int modelID = -1;
                    // For a cell holding "AlnotorID=57", the remaining "57" parses and selects the
                    // wrapper whose model ID is 57. Text that does not parse, or an ID with no
                    // wrapper, leaves the row ignored.
                    if (int.TryParse(labelID, out modelID))
                    {
                        DressModelWrapper modelWrapper = dressModelWrappers.FirstOrDefault(x => x.DressModel != null && x.DressModel.ID == modelID);
                        if (modelWrapper != null)
                        {
                            string GTIN = GetGTIN(rowData);
                            //меняем только если GTIN подходит под 13-престановку
                            if (GTIN != null && GTIN.Length == 13)
                                modelWrapper.GTIN = GTIN;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the GTIN column when its trimmed value is exactly 13 characters; otherwise it
        /// tries to recover a 13-digit GTIN from a process result message. It returns null when
        /// neither works.
        /// </summary>
        private string GetGTIN(DataRow rowData)
        {
            string result = SheetRow.GetGTIN_13(rowData);
            if (!String.IsNullOrEmpty(result))
            {
                result = result.Trim();
                if (result.Length == 13)
                    return result;
            }
            
            // A message such as "Такая упаковка уже есть: код 1234567890123" yields
            // "1234567890123".
            string processResult = View.Import.Common.GetString(rowData, View.Import.Common.COLUMN_PROCESS_RESULT);
            if (!String.IsNullOrEmpty(processResult)
                && processResult.StartsWith("Такая упаковка уже есть:"))
                {
                //пробуем извлечь GTIN из сообщения и если длина GTIN 13 символов, возвращаем, иначе null
                processResult = processResult.Replace("Такая упаковка уже есть:", "").Trim();
                // After the prefix is removed, the second space-separated word of the message is
                // taken as the GTIN, or the only word when there is just one.
                string[] words = processResult.Split(new char[] { ' ' });
                string gtin = (words.Length > 1 ? words[1] : words[0]).Trim();

                // The fallback also demands digits only. The direct column value above is accepted
                // with any 13 characters.
                if (gtin.Length == 13 && Regex.IsMatch(gtin, "^[0-9]+$")) 
                    return gtin;
            }

            return null;
        }

        /// <summary>
        /// Преобразует модель в строку данных
        /// </summary>
        /// <param name="dressModel">Модель</param>
        /// <param name="row">Выходной параметр</param>
        /// <param name="dtPublication">Дата публикации</param>
        /// <returns></returns>
        public bool DressModelToDataRow(DressModel dressModel, ref DataRow row, DateTime dtPublication)
        {
            // Any exception, such as a null LabelName, BrandName, Manufacturer, Country, Size,
            // MainFur, Color or Declaration, is logged and turns into false, so the caller drops
            // the row. Cells already written stay in the row object.
            try
            {
                row[COLUMN_PUBLICATION_DATE] = dtPublication.ToShortDateString();
                // The "AlnotorID=" prefix is what SilentImportFillGTIN looks for when it maps rows
                // back to model IDs.
                row[COLUMN_INFORMATION_SYSTEM_ID] = CutString(COLUMN_INFORMATION_SYSTEM_ID, string.Format("AlnotorID={0}", dressModel.ID));

                // The description cell can hold at most 80 characters, while the full description
                // cell can hold up to 1024.
                row[COLUMN_DESCRIPTION] = CutString(COLUMN_DESCRIPTION, dressModel.CorrectFullName);
                row[COLUMN_DESCRIPTION_FULL] = CutString(COLUMN_DESCRIPTION_FULL, dressModel.LabelName.Name);
                // The label name is written first and is then replaced by FullName when it is null
                // or empty.
                if (string.IsNullOrEmpty(dressModel.LabelName.Name))
                    row[COLUMN_DESCRIPTION_FULL] = CutString(COLUMN_DESCRIPTION_FULL, dressModel.FullName);
                
                row[COLUMN_BRAND] = CutString(COLUMN_BRAND, dressModel.BrandName.Name);
                row[COLUMN_MANUFACTURER] = CutString(COLUMN_MANUFACTURER, dressModel.Manufacturer.Name);
                row[COLUMN_COUNTRY] = CutString(COLUMN_COUNTRY, dressModel.Country.GS1Value);
                row[COLUMN_SIZE] = CutString(COLUMN_SIZE, dressModel.Size.Name);
                // The combined fur text, for example "Fox+Mink", is cut to 30 characters after
                // joining.
                row[COLUMN_FURTYPE] = CutString(COLUMN_FURTYPE, GetFurType(dressModel.MainFur.Name, dressModel.OtherFurs));
                row[COLUMN_PAINTED] = GetBoolean(dressModel.Painted);
                row[COLUMN_MODEL] = CutString(COLUMN_MODEL, dressModel.ModelName);
                row[COLUMN_COLOR] = CutString(COLUMN_COLOR, dressModel.Color.Name);
                row[COLUMN_SEX] = CutString(COLUMN_SEX, GetSex(dressModel.Sex));
                // The cell receives the TNVED object itself, or null when the main fur name has no
                // FurTypes entry.
                row[COLUMN_TNVED] = GetTNVED(dressModel.MainFur.Name);
                
                // Sleeve and collar cells are written without CutString, and they stay null when
                // the type is missing.
                row[COLUMN_SLEEVE_TYPE] = dressModel.SleeveType?.GS1Value;
                row[COLUMN_COLLAR_TYPE] = dressModel.CollarType?.GS1Value;

                row[COLUMN_CERT_NUMBER] = CutString(COLUMN_CERT_NUMBER, dressModel.Declaration.Name);

                // With no declaration date, the date cell holds the "no" text instead of a date.
                if(dressModel.DeclarationDate != null)
                    row[COLUMN_CERT_DATE] = dressModel.DeclarationDate.Value.ToShortDateString();
                else
                    row[COLUMN_CERT_DATE] = GetBoolean(false);

                return true;
            }
            catch (Exception ex)
            {
            SingletonBase<KIZApp>.Instance.Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the full conversion first; the GTIN cell is written only if that succeeded.
        /// </summary>
        public bool DressModelWithGtinToDataRow(DressModel dressModel, ref DataRow row, DateTime publish)
        {
            if (DressModelToDataRow(dressModel, ref row, publish))
                if (DressModelGtinToDataRow(dressModel, ref row))
                    return true;

            return false;
        }

        public bool DressModelGtinToDataRow(DressModel dressModel, ref DataRow row)
        {
            try
            {
                // Writes the model's GTIN as it is, with no length check and no trimming.
                row[COLUMN_GTIN] = dressModel.GTIN;
                return true;
            }
            catch (Exception ex)
            {
            SingletonBase<KIZApp>.Instance.Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Null becomes empty. Columns with a limit are trimmed and then cut; for example, a
        /// 130-character brand is trimmed and cut to 128. Columns without a case are returned as
        /// they are, with no trimming.
        /// </summary>
        private string CutString(int column, string value)
        {
            if (value == null)
                value = string.Empty;

            //вычисляем максимально-доступную длинну
            int MAXLENGTH = 0;
            switch (column)
            {
                case COLUMN_INFORMATION_SYSTEM_ID:
                case COLUMN_BRAND:
                case COLUMN_MODEL:
                    MAXLENGTH = 128;
                    break;
                case COLUMN_MANUFACTURER_CODE:
                    MAXLENGTH = 50;
                    break;
                case COLUMN_DESCRIPTION:
                    MAXLENGTH = 80;
                    break;
                case COLUMN_COLOR:
                    MAXLENGTH = 80;
                    break;
                case COLUMN_DESCRIPTION_FULL:
                    MAXLENGTH = 1024;
                    break;
                case COLUMN_MANUFACTURER:
                case COLUMN_SIZE:
                    MAXLENGTH = 70;
                    break;
                case COLUMN_FURTYPE:
                    MAXLENGTH = 30;
                    break;
                case COLUMN_CERT_NUMBER:
                case COLUMN_CERT_OTHER:
                    MAXLENGTH = 256;
                    break;
                default:
                    return value;
            }

            if (MAXLENGTH == 0)
                return value;

            value = value.Trim();

            if (value.Length <= MAXLENGTH)
                return value;
            else
                return value.Substring(0, MAXLENGTH);
        }

        /// <summary>
        /// Загрузить темплейт в таблицу для экспорта
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTableFromTemplate(params int[] skipRows)
        {
           // Passing null means no extra columns go in front of the template's own columns.
           return GetDataTableFromTemplate(null, skipRows);
        }

        /// <summary>
        /// Загрузить темплейт в таблицу для экспорта
        /// </summary>
        /// <param name="columnsBefor">Дополнительные колонки для добавления перед ячейками загружаемыми из файла</param>
        /// <returns></returns>
        public DataTable GetDataTableFromTemplate(IEnumerable<DataColumn> columnsBefor, params int[] skipRows)
        {
            List<DataTable> tables = null; 
            // The resource is read from the stream and the stream is disposed right after loading.
            using (Stream excelStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EXCEL_TEMPLATE_NAME))
            {
                tables = ExcelFile.LoadWorkbook(excelStream, 2, columnsBefor, skipRows);
            }

            if (tables == null || tables.Count == 0)
                return null;

            // Returns null when no table has the "Данные" name. SingleOrDefault throws if two
            // tables share that name.
            return tables.SingleOrDefault(x => x.TableName == TABLE_DATA);
        }

        /// <summary>
        /// Загрузить таблицу с импортируемого файла
        /// </summary>
        /// <param name="pathToFile">Путь к импортируемому файлу</param>
        /// <returns>таблица с указанного excel-файла</returns>
        public DataTable LoadDataTableFromFile(string pathToFile)
        {
            // Default extra columns "Статус" and "Остатки" are passed to the loader for every
            // import.
            return LoadDataTableFromFile(pathToFile, new[] { "Статус", "Остатки" });
        }

        public DataTable LoadDataTableFromFile(string pathToFile, string[] columns)
        {
            // Every failure path here throws CriticalExcelServiceException instead of returning
            // null, so callers can rely on a non-null table.
            if (!File.Exists(pathToFile))
                throw new CriticalExcelServiceException("Файл для импорта не существует.");

            // читаем excel файл и записываем данные во временный DataTable.
            List<DataTable> tables = ExcelFile.LoadWorkbook(pathToFile, 2, columns, 0, 1, 2, 3, 4, 5);
            
            if (tables == null || tables.Count == 0)
                throw new CriticalExcelServiceException("Неизвестная ошибка при открытии файла. Вероятно, файл повреждён.");

            // берем таблицу с данными из коллекции
            var data = tables.SingleOrDefault(x => x.TableName == TABLE_DATA);

            if (data == null)
                throw new CriticalExcelServiceException(string.Format("Таблица '{0}' не найдена", TABLE_DATA));
         
            return data;
        }

        /// <summary>
        ///  Получить ТНВЭД из базы по строке
        /// </summary>
        /// <param name="strFurType"></param>
        /// <returns></returns>
        private TNVED GetTNVED(string strFurType)
        {
            // The cache is consulted only while caching is on and the name is non-empty. A cached
            // null answers a repeated miss without querying FurTypes again.
            if (ValidUseCashTnved(strFurType) && _findedTnved.ContainsKey(strFurType))
            {
                return _findedTnved[strFurType];
            }

            // Exact, case-sensitive name match against FurTypes. The first match wins.
            var fur = _database.FurTypes.FirstOrDefault(x => x.Name == strFurType);

            if (fur == null)
            {
                AddToCash(strFurType, null);
                return null;
            }
                
            AddToCash(strFurType, fur.TNVED);

            return fur.TNVED;
        }

        private bool ValidUseCashTnved(string strFurType)
        {
            // Both caching helpers share this condition, so empty names are neither read from nor
            // written to the cache.
            return _findedTnved != null && !String.IsNullOrEmpty(strFurType);
        }

        private void AddToCash(string strFurType, TNVED tnved)
        {
            // Reached only after the ContainsKey check in GetTNVED failed, so the key is new when
            // Add runs.
            if (ValidUseCashTnved(strFurType))
                _findedTnved.Add(strFurType, tnved);
        }

        /// <summary>
        /// Инициализировать кеширование ТНВЭД
        /// </summary>
        public void StartCashFirstFindedTnved()
        {
            // Calling it again while caching is on empties the cache instead of keeping earlier
            // results.
            if (_findedTnved == null)
            {
                _findedTnved = new Dictionary<string, TNVED>();
            }
            else
            {
                _findedTnved.Clear();
            }
        }

        /// <summary>
        /// Сбросить кеширование ТНВЭД
        /// </summary>
        public void StopCashFirstFindedTnved()
        {
            if (_findedTnved != null)
                _findedTnved.Clear();

            // Setting the field to null turns caching off until the next StartCashFirstFindedTnved
            // call.
            _findedTnved = null;
        }

        private string GetFurType(string strMainFur, IEnumerable<DB.HardTypes.FixedItem> listOthers)
        {
            // The main fur comes first and each extra fur is appended after a plus sign; "Fox"
            // with [Mink, Rabbit] gives "Fox+Mink+Rabbit".
            StringBuilder sb = new StringBuilder(strMainFur);

            if (listOthers != null)
            {
                foreach (var fixedItem in listOthers)
                {
                    sb.AppendFormat("+{0}", fixedItem.Name);
                }
            }

            return sb.ToString();
        }

        private string GetBoolean(bool fValue)
        {
            return fValue ? GS1ExcelService.BOOL_TRUE : GS1ExcelService.BOOL_FALSE;
        }

        private string GetSex(Sex sex)
        {
            if (sex == Sex.Male)
                return SEX_MALE;
            else if(sex == Sex.Female)
                return SEX_FEMALE;
            
            return SEX_UNKNOWN;
        }
    }

    /// <summary>
    /// Исключение для критических ошибок сервиса
    /// </summary>
    public class CriticalExcelServiceException : Exception
    {
        /// <summary>
        /// Raised for problems that stop a whole file, such as a missing file or table, or a whole
        /// row, such as an undefined color or size, or a template that cannot be built. Inside
        /// SilentImport's row loop it is caught and reported as a row error.
        /// </summary>
        public CriticalExcelServiceException()
        {
        }

        public CriticalExcelServiceException(string message)
            : base(message)
        {
        }
    }
}
