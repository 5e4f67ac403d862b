namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// КИЗ участника по данным системы Маркировка.
    /// </summary>
    public class KIZFromGISM
    {
        public string SignNum { get; set; }

        public string TID { get; set; }

        /// <summary>
        /// Описание категории КИЗ (вид, происхождение, размер) текстом системы.
        /// </summary>
        public string CategoryDescription { get; set; }

        /// <summary>
        /// Промаркирован ли КИЗ; null - система не сообщила.
        /// </summary>
        public bool? ismarked { get; set; }

        public string GTIN { get; set; }

        /// <summary>
        /// SGTIN-96 метки в виде EPC URI (urn:epc:tag:sgtin-96:...), если известен.
        /// </summary>
        public string SgtinUri { get; set; }
    }

    /// <summary>
    /// Немаркированный КИЗ на складе участника.
    /// </summary>
    public class StockedUnmarckedKIZFromGISM
    {
        public string kiz { get; set; }

        /// <summary>
        /// КИЗ персонализирован эмитентом (выпущен сразу с GTIN).
        /// </summary>
        public bool PeronalizeOnEmitent { get; set; }

        public string GTIN { get; set; }
    }

    /// <summary>
    /// Промаркированный КИЗ на складе участника.
    /// </summary>
    public class StockedMarkedKizFromGism
    {
        public string Kiz { get; set; }

        public string Gtin { get; set; }
    }

    /// <summary>
    /// Карточка товара по GTIN (из каталога GS1, которым пользуется система Маркировка).
    /// </summary>
    public class ProductionInfoFromGISM
    {
        public string Gtin_13 { get; set; }

        /// <summary>
        /// Краткое наименование (для этикетки).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Полное наименование.
        /// </summary>
        public string Description { get; set; }

        public string Brand { get; set; }

        public string EX_PRODUCT_MODEL { get; set; }

        public string EX_MANUFACTURER_NAME { get; set; }

        public string EX_FUR { get; set; }

        public string EX_PRODUCT_COLOR { get; set; }

        public string EX_PRODUCT_SIZE { get; set; }

        public bool EX_PAINTED { get; set; }

        public string EX_QUALITY_DOCUMENT_NUMBER { get; set; }

        public string country_name { get; set; }
    }

    /// <summary>
    /// Участник оборота (заявитель) из системы Маркировка.
    /// </summary>
    public interface IApplicantFromGISM
    {
        string GLN { get; }

        string Name { get; }

        string INN { get; }

        string KPP { get; }

        string Address { get; }
    }

    internal class ApplicantFromGISM : IApplicantFromGISM
    {
        public string GLN { get; set; }

        public string Name { get; set; }

        public string INN { get; set; }

        public string KPP { get; set; }

        public string Address { get; set; }
    }
}
