/*
 * Exports dress models to GS1 Excel files and imports GTINs and data back. It works through
 * DataTables built from a template or loaded from a file.
 */
namespace Alnotor.RFID.KIZ.WPF.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.DataModels;

    public interface IGS1ExcelService
    {
        bool SilentExport(List<DressModel> models, string exportFilePath, DateTime? datePublish = null);
        bool SilentExportPresentGtin(List<DressModel> models, string exportFileName, DateTime? datePublish = null);
        bool SilentImportFillGTIN(List<DressModelWrapper> dressModelWrappers, string importFilePath);
        /// <summary>
        /// Fills a DataRow passed by ref from a dress model and a publication date, returning a
        /// bool.
        /// </summary>
        bool DressModelToDataRow(DressModel dressModel, ref DataRow row, DateTime dtPublication);
        bool DressModelWithGtinToDataRow(DressModel dressModel, ref DataRow row, DateTime publish);
        DataTable GetDataTableFromTemplate(IEnumerable<DataColumn> columnsBefor, params int[] skipRows);
        DataTable GetDataTableFromTemplate(params int[] skipRows);
        DataTable LoadDataTableFromFile(string pathToFile);
        DataTable LoadDataTableFromFile(string pathToFile, string[] columns);
        DateTime GetGTINActivationDate();

        /// <summary>
        /// Progress arrives as a double through processedPercent. Error text comes back through the
        /// out parameter beside the bool result.
        /// </summary>
        bool SilentImport(string importFilePath, Action<double> processedPercent, out string errorMessages);
        void StartCashFirstFindedTnved();
        void StopCashFirstFindedTnved();
    }
}
