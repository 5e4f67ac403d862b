using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Alnotor.RFID.KIZ.IO.Markirovka
{
    /// <summary>
    /// Подпись XML-запроса к системе Маркировка: вложенная (enveloped) подпись XMLDSig в конце
    /// корневого элемента, с сертификатом в KeyInfo, по которому сервер проверяет подпись и
    /// узнаёт участника. Настоящая система требует ГОСТ-алгоритмы (КриптоПро CSP); здесь
    /// подписывается ключом RSA (RSA-SHA256) тем же кодом SignedXml.
    /// </summary>
    internal static class XmlSignature
    {
        public static string Sign(string xml, X509Certificate2 certificate)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);

            try
            {
                var key = certificate.GetRSAPrivateKey();
                if (key == null)
                {
                    throw new CryptographicException($"Ключ сертификата {certificate.Subject} не поддерживается для подписи");
                }

                var signedXml = new SignedXml(document) { SigningKey = key };
                signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

                var reference = new Reference("") { DigestMethod = SignedXml.XmlDsigSHA256Url };
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signedXml.AddReference(reference);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificate));
                signedXml.KeyInfo = keyInfo;

                signedXml.ComputeSignature();
                document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            }
            catch (CryptographicException ex)
            {
                throw new CriptoPROCSPWrapperException("Ошибка подписи запроса к системе Маркировка: " + ex.Message, ex);
            }

            return document.OuterXml;
        }
    }
}
