namespace Alnotor.RFID.KIZ.WPF.DataModels.Moves
{
    using System.ComponentModel;

    public enum IncomingDocumentStatus
    {
        /// <summary>
        ///     Новый, не принят
        /// </summary>
        [Description("Новый, не принят")]
        NEW = 0,

        /// <summary>
        ///     Отменен
        /// </summary>
        [Description("Отменен")]
        CANCELED = 1,

        /// <summary>
        ///     Принят частично
        /// </summary>
        [Description("Принят частично")]
        PARTIALLY = 2,

        /// <summary>
        ///     Закрыт
        /// </summary>
        [Description("Закрыт")]
        DONE = 3
    }
}
