using System;

namespace Alnotor.RFID.KIZ.IO.Markirovka
{
    /// <summary>
    /// Сертификат для подписи не найден по отпечатку и не выбран пользователем.
    /// </summary>
    public class CertificateNotFoundedException : Exception
    {
        public CertificateNotFoundedException(string message)
            : base(message)
        {
        }
    }
}
