using Alnotor.Core;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Keeps the thumbprint of the certificate chosen for the marking system in the settings.
    /// </summary>
    public static class ThumbprintHelper
    {
        /// <summary>
        /// Saves the thumbprint when it differs from the one in the settings.
        /// </summary>
        public static void TestSaveThumbprint(string thumbprint)
        {
            var settings = ConfigBase<KIZSettings>.Instance;
            if (string.IsNullOrEmpty(thumbprint) || settings.MarkingCertificateThumbprint == thumbprint)
                return;
            settings.MarkingCertificateThumbprint = thumbprint;
            settings.Save();
        }
    }
}
