using System;

namespace Alnotor.RFID.KIZ.IO.Markirovka
{
    /// <summary>
    /// Ошибка криптопровайдера при подписи запроса к системе Маркировка: у сертификата нет
    /// закрытого ключа, ключ не подходит для подписи и т.п. Документ с такой ошибкой не
    /// отправить, пока не выбран другой сертификат.
    /// </summary>
    public class CriptoPROCSPWrapperException : Exception
    {
        public CriptoPROCSPWrapperException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
