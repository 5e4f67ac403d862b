namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Адреса сервисов обмена и сертификат для подписи. Реализуется настройками программы
    /// (KIZSettings); значения читаются при каждом обращении, так что изменённая настройка
    /// действует со следующего запроса.
    /// </summary>
    public interface IExchangeSettings
    {
        /// <summary>
        /// Адрес системы Маркировка (ГИСМ), например http://127.0.0.1:8765/gism/. От него
        /// отсчитываются send и receive (обмен документами) и web/... (справочные данные).
        /// </summary>
        string MarkingServiceUrl { get; }

        /// <summary>
        /// Файл .pfx с сертификатом для подписи, если сертификата нет в хранилище
        /// CurrentUser\My. Пусто - только хранилище.
        /// </summary>
        string MarkingCertificateFile { get; }

        /// <summary>
        /// Адрес сервиса GS1 (присвоение GTIN), например http://127.0.0.1:8765/gs1/.
        /// </summary>
        string GS1ServiceUrl { get; }
    }
}
