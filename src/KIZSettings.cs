/*
 * Settings of one profile (one company). They are kept as JSON in the profile folder, so the file
 * that Path names follows KIZApp.Profile at the moment it is read: SelectProfile switches the
 * profile to look at each folder's file, and after the start every read goes to the chosen one.
 */
using System;
using System.Collections.Generic;
using Alnotor.Core;
using Alnotor.RFID.KIZ.IO;

namespace Alnotor.RFID.KIZ.WPF
{
    public class KIZSettings : ConfigBase<KIZSettings>, IExchangeSettings
    {
        public KIZSettings()
        {
            SalesFavorite = new Dictionary<string, int>();
            SalesRecent = new Dictionary<string, int>();
            StoreMovementFavorite = new Dictionary<string, int>();
            StoreMovementRecent = new Dictionary<string, int>();
            WarehouseItemVisibility = new Dictionary<string, bool>();
            PathToExport = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RFID.KIZ");
        }

        public override string AppName
        {
            get { return ""; }
        }

        /// <summary>
        /// The file sits in the profile folder, named SettingsFileName plus ".json".
        /// </summary>
        public override string Path { get { return System.IO.Path.Combine(KIZApp.Instance.ProfileFolder, SettingsFileName + ".json"); } }

        #region company

        /// <summary>
        /// GLN юридического лица; по нему называется профиль.
        /// </summary>
        public string GLN { get; set; }

        /// <summary>
        /// GLN для обмена с системой Маркировка, если он отличается от GLN юридического лица.
        /// </summary>
        public string GLNForMarking { get; set; }

        public string GS1Password { get; set; }

        /// <summary>
        /// Ставка НДС в процентах.
        /// </summary>
        public decimal NDS { get; set; } = 20;

        public string PathToExport { get; set; }

        public string DefaultModelDeclaration { get; set; }

        public bool IncludeSecondFurInLabelName { get; set; }

        #endregion

        #region exchange

        public bool GS1AutoExchange { get; set; }

        public bool GISMAutoExchange { get; set; }

        public bool SkipReceiptIncomeDocBeforeSend { get; set; }

        public GTINActivationDateType GTINActivationType { get; set; } = GTINActivationDateType.Сегодня;

        public int SleepBeforeDownloadFromGS1 { get; set; } = 5000;

        /// <summary>
        /// Адрес системы Маркировка; по умолчанию stubs/Hosts на этой машине.
        /// </summary>
        public string MarkingServiceUrl { get; set; } = "http://127.0.0.1:8765/gism/";

        /// <summary>
        /// Адрес сервиса GS1 (присвоение GTIN); по умолчанию stubs/Hosts на этой машине.
        /// </summary>
        public string GS1ServiceUrl { get; set; } = "http://127.0.0.1:8765/gs1/";

        /// <summary>
        /// Адрес описания новой версии программы.
        /// </summary>
        public string UpdateServiceUrl { get; set; } = "http://127.0.0.1:8765/update/version.xml";

        public string MarkingCertificateThumbprint { get; set; }

        /// <summary>
        /// Файл .pfx с сертификатом для подписи, если его нет в хранилище сертификатов.
        /// </summary>
        public string MarkingCertificateFile { get; set; }

        public DateTime? LastExchangeWithGISM { get; set; }

        public string MobileSmartsConnectionString { get; set; }

        public bool Gs1Template_f08_0201_Use { get; set; }

        /// <summary>
        /// The f08_0201 template is used for the reference lists only.
        /// </summary>
        public bool Gs1Template_f08_0201_OnlyReferences { get; set; }

        /// <summary>
        /// The f08_0201 template is applied by itself when it is in use for more than the
        /// reference lists.
        /// </summary>
        public bool Gs1Template_f08_0201_CheckAutoApply()
        {
            return Gs1Template_f08_0201_Use && !Gs1Template_f08_0201_OnlyReferences;
        }

        #endregion

        #region marking and reader

        public string RfidReaderUrl { get; set; }

        public string RfidReaderDescription { get; set; }

        public bool RfidTagLockAfterMarking { get; set; }

        public bool IsSimpleMarking { get; set; }

        public bool IsSimpleMarkingRest { get; set; }

        public bool IsPrintLabelAfteMarking { get; set; }

        public bool FirstTimeMarkingMessage { get; set; }

        public string MarkingFilterStringRemain { get; set; }

        /// <summary>
        /// Пауза сканера штрихкодов между символами, мс.
        /// </summary>
        public int ScanerTimeOut { get; set; } = 100;

        #endregion

        #region administration

        public bool AdminMode { get; set; }

        public string AdminModePassword { get; set; }

        public bool ShowHided { get; set; }

        public bool LogTrackerEnabled { get; set; }

        #endregion

        #region printing

        public string PrintServerName { get; set; }

        public string PrinterName { get; set; }

        public string PrintSettings { get; set; }

        public string PrintTicketXml { get; set; }

        #endregion

        #region views

        public Dictionary<string, int> SalesFavorite { get; set; }

        public Dictionary<string, int> SalesRecent { get; set; }

        public Dictionary<string, int> StoreMovementFavorite { get; set; }

        public Dictionary<string, int> StoreMovementRecent { get; set; }

        public Dictionary<string, bool> WarehouseItemVisibility { get; set; }

        public string ModelsBookGridView { get; set; }

        public string WarehouseGridView { get; set; }

        public string KizListGridView { get; set; }

        public bool ModelIsTableMode { get; set; } = true;

        public WarehouseViewMode ModelViewMode { get; set; }

        public bool WarehouseIsTableMode { get; set; } = true;

        public WarehouseViewMode WarehouseViewMode { get; set; }

        public bool WarehouseIsGroupByModel { get; set; }

        public bool WarehouseSelectionNotNull { get; set; }

        #endregion
    }
}
