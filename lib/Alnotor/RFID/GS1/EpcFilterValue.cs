namespace Alnotor.RFID.GS1
{
    /// <summary>
    /// Значение фильтра SGTIN (3 бита после заголовка), по GS1 EPC Tag Data Standard.
    /// </summary>
    public enum EpcFilterValue : byte
    {
        SGTIN_AllOthers = 0,
        /// <summary>
        /// Товар для розничной продажи.
        /// </summary>
        SGTIN_PointOfSaleTradeItem = 1,
        SGTIN_FullCaseForTransport = 2,
        SGTIN_InnerPackTradeItemGrouping = 4,
        SGTIN_UnitLoad = 6,
        SGTIN_ComponentInsideProduct = 7,
    }
}
