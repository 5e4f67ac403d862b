using System;

namespace Alnotor.RFID.KIZ.IO.Helpers
{
    /// <summary>
    /// Итог выбора сертификата: Ok и отпечаток выбранного, или Ok = false, если сертификат не
    /// выбран и не найден.
    /// </summary>
    public class CertificateEventArgs : EventArgs
    {
        public CertificateEventArgs(bool ok, string thumbprint)
        {
            Ok = ok;
            Thumbprint = thumbprint;
        }

        public bool Ok { get; }

        public string Thumbprint { get; }
    }
}
