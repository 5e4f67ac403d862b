using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Alnotor.RFID.KIZ.IO.Markirovka;

namespace Alnotor.RFID.KIZ.IO.Helpers
{
    /// <summary>
    /// Сертификат для подписи документов системы Маркировка. Ищется по отпечатку в хранилище
    /// CurrentUser\My, затем в файле .pfx из настроек. Если по отпечатку ничего не найдено,
    /// берётся сертификат из файла, а без файла пользователь выбирает его из хранилища; итог
    /// выбора сообщается событием CertificateSelected (программа сохраняет выбранный отпечаток).
    /// </summary>
    public static class CertificateHelper
    {
        /// <summary>
        /// Выбран новый сертификат (Ok, Thumbprint) или сертификат не выбран и не найден (!Ok).
        /// </summary>
        public static event EventHandler<CertificateEventArgs> CertificateSelected;

        /// <summary>
        /// Находит сертификат с закрытым ключом по отпечатку, а если его нет - выбирает новый и
        /// возвращает его отпечаток в thumbprint.
        /// </summary>
        /// <param name="thumbprint">Отпечаток; пустой - выбрать сертификат</param>
        /// <param name="certificateFile">Файл .pfx (без пароля), если сертификата нет в хранилище</param>
        /// <exception cref="CertificateNotFoundedException">Сертификат не найден и не выбран</exception>
        public static X509Certificate2 GetCerteficate(ref string thumbprint, string certificateFile = null)
        {
            var certificate = Find(thumbprint, certificateFile);
            if (certificate != null)
            {
                return certificate;
            }

            certificate = !string.IsNullOrEmpty(certificateFile) ? LoadFile(certificateFile) : SelectFromStore();
            if (certificate == null || !certificate.HasPrivateKey)
            {
                OnCertificateSelected(new CertificateEventArgs(false, thumbprint));
                throw new CertificateNotFoundedException("Не выбран или не найден сертификат для подписи документов системы Маркировка");
            }

            thumbprint = certificate.Thumbprint;
            OnCertificateSelected(new CertificateEventArgs(true, thumbprint));
            return certificate;
        }

        private static X509Certificate2 Find(string thumbprint, string certificateFile)
        {
            thumbprint = Normalize(thumbprint);
            if (thumbprint.Length == 0)
            {
                return null;
            }

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false)
                    .Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
                if (found != null)
                {
                    return found;
                }
            }
            catch (CryptographicException)
            {
                // Хранилища нет - остаётся файл.
            }
            finally
            {
                store.Close();
            }

            if (!string.IsNullOrEmpty(certificateFile) && File.Exists(certificateFile))
            {
                var fromFile = LoadFile(certificateFile);
                if (string.Equals(fromFile.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase) && fromFile.HasPrivateKey)
                {
                    return fromFile;
                }
            }

            return null;
        }

        private static X509Certificate2 LoadFile(string certificateFile)
        {
            if (!File.Exists(certificateFile))
            {
                return null;
            }

            try
            {
                return new X509Certificate2(certificateFile, "", X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException ex)
            {
                throw new CriptoPROCSPWrapperException($"Не удалось открыть файл сертификата {certificateFile}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Окно выбора сертификата из CurrentUser\My (только сертификаты с закрытым ключом).
        /// Где окна нет (не Windows), сертификат не выбирается.
        /// </summary>
        private static X509Certificate2 SelectFromStore()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                var candidates = new X509Certificate2Collection(store.Certificates.Cast<X509Certificate2>().Where(c => c.HasPrivateKey).ToArray());
                if (candidates.Count == 0)
                {
                    return null;
                }

                return ShowSelectionDialog(candidates);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is NotImplementedException || ex is TypeLoadException
                                       || ex is MissingMethodException || ex is PlatformNotSupportedException)
            {
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static X509Certificate2 ShowSelectionDialog(X509Certificate2Collection candidates)
        {
            var selected = X509Certificate2UI.SelectFromCollection(candidates, "Сертификат для системы Маркировка",
                "Выберите сертификат для подписи документов", X509SelectionFlag.SingleSelection);
            return selected.Count > 0 ? selected[0] : null;
        }

        /// <summary>
        /// Отпечаток, скопированный из свойств сертификата, несёт пробелы и невидимые символы.
        /// </summary>
        private static string Normalize(string thumbprint)
        {
            return new string((thumbprint ?? "").Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant();
        }

        private static void OnCertificateSelected(CertificateEventArgs e)
        {
            CertificateSelected?.Invoke(null, e);
        }
    }
}
