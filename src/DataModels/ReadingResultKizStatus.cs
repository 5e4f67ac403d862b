namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public enum ReadingResultKizStatus
    {
        /// <summary>
        /// Возвращается когда невозможно определить статус КИЗ.
        /// Например когда КИЗ не из моей базы и он не маркирован (PerhapsFree)
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// КИЗ из моей базы существует и ожидает маркировки
        /// </summary>
        MarkedMe,

        /// <summary>
        /// КИЗ из моей базы существует и ожидает маркировки и указан как остаток
        /// </summary>
        MarkedRemainderMe,

        /// <summary>
        /// Маркированный КИЗ но не из моей базы
        /// </summary>
        MarkedAnother,
        
        /// <summary>
        /// ЭмиссияКодовМаркировки -> ВводВОборот(ЭтотКИЗ.idKIZ, "") -> OperationResult =
        ///    SuccessOperationResult
        ///         ResultObjectIds10 = [{id=774408102335736as10}],
        ///         ResultObjectIds11 = [],
        ///         ResultObjectIds91 = [], 
        ///         ResultObjectIds21 = []
        /// Если КИЗ ни у кого не найден так.
        /// </summary>
        IndividualizedIssuerNotMarked,

        /// <summary>
        /// Если КИЗ найден у контрагента так.
        ///     SuccessOperationResult
        ///         ResultObjectIds10 = [{id=774408102335736as10}],
        ///         ResultObjectIds11 = [],
        ///         ResultObjectIds91 = [{}],
        ///         ResultObjectIds21 = []
        /// </summary>
        IndividualizedIssuerAndMarked,
        
        /// <summary>
        /// В старых УЗ не кидает SOAP-ошибку, то есть не знаем это не XSPos-КИЗ или это XSPos без Issuer-а
        /// </summary>
        PerhapsFree
    }
}
