using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.IO.Markirovka;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Подписывает документ или запрос сертификатом, найденным по отпечатку, и отправляет его в
    /// систему Маркировка по адресу из настроек: документы - методом send, запросы - receive.
    /// Ошибки связи - CommunicationException, ошибки подписи - CriptoPROCSPWrapperException,
    /// нет сертификата - CertificateNotFoundedException.
    /// </summary>
    public class MarkingInteractionService : IMarkingInteractionService
    {
        private readonly IExchangeSettings _settings;

        public MarkingInteractionService(IExchangeSettings settings)
        {
            _settings = settings;
        }

        public string CommunicateMessageTX(string xml, ref string certificateThumbprint)
        {
            return Communicate("send", xml, ref certificateThumbprint);
        }

        public string CommunicateMessageRX(string xml, ref string certificateThumbprint)
        {
            return Communicate("receive", xml, ref certificateThumbprint);
        }

        private string Communicate(string method, string xml, ref string certificateThumbprint)
        {
            var certificate = CertificateHelper.GetCerteficate(ref certificateThumbprint, _settings.MarkingCertificateFile);
            var signed = XmlSignature.Sign(xml, certificate);
            return GismHttp.Post(_settings.MarkingServiceUrl, method, signed);
        }
    }
}
