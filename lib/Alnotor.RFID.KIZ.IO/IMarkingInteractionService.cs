namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Обмен подписанными документами с системой Маркировка.
    /// </summary>
    public interface IMarkingInteractionService
    {
        /// <summary>
        /// Отправляет документ; ответ - XML с success/input_id и session_ui.
        /// </summary>
        /// <param name="xml">Документ</param>
        /// <param name="certificateThumbprint">Отпечаток сертификата; если сертификат выбран заново, здесь его новый отпечаток</param>
        string CommunicateMessageTX(string xml, ref string certificateThumbprint);

        /// <summary>
        /// Отправляет запрос (квитанция, список входящих, тело входящего документа); ответ - XML
        /// с корнем response.
        /// </summary>
        string CommunicateMessageRX(string xml, ref string certificateThumbprint);
    }
}
