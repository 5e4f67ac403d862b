/*
 * Fetches reference data from the marking system. Each list method calls LoadAll, which pages
 * through a web/ method using signed offset and limit requests sent via Request, then maps every
 * item element into a DTO by element name. A missing string element becomes null. Request finds or
 * selects the certificate through CertificateHelper, which may update the caller's thumbprint
 * along the ref chain. It then signs and posts the XML and turns a request_query_error answer into
 * InvalidOperationException. GetApplicantsHint alone sends an unsigned GET and returns an empty
 * list when communication fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Alnotor.Core;
using Alnotor.RFID.KIZ.IO.Helpers;
using Alnotor.RFID.KIZ.IO.Markirovka;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Клиент справочных методов системы Маркировка (адрес - MarkingServiceUrl + web/...).
    /// Списки читаются страницами: подписанный запрос request/offset, limit; ответ
    /// response/total и response/items/item. Ход загрузки передаётся в setPercent (0..100).
    /// </summary>
    public class MarkingWebInteractionService : IMarkingWebInteractionService
    {
        /// <summary>
        /// This many items are requested per page, and each page is a separate signed POST. A total
        /// of 1200 takes three requests, at offsets 0, 500 and 1000.
        /// </summary>
        private const int PageSize = 500;

        private readonly IExchangeSettings _settings;

        public MarkingWebInteractionService(IExchangeSettings settings)
        {
            _settings = settings;
        }

        public List<KIZFromGISM> LoadAllKIZes(ref string certificateThumbprint, ILog log, Action<double> setPercent)
        {
            // The thumbprint travels by ref into every page request. If a certificate is chosen
            // anew on the first page, the later pages reuse it and the caller receives its
            // thumbprint.
            var items = LoadAll("web/kizes", ref certificateThumbprint, setPercent);
            log.Write($"ГИСМ: получено КИЗ: {items.Count}");
            // Casting a missing is_marked element to bool? gives null, so the state stays unknown.
            // Values such as "true" or "1" parse, and anything else throws FormatException.
            return items.Select(x => new KIZFromGISM
            {
                SignNum = (string)x.Element("sign_num"),
                TID = (string)x.Element("sign_tid"),
                CategoryDescription = (string)x.Element("category_description"),
                ismarked = (bool?)x.Element("is_marked"),
                GTIN = (string)x.Element("gtin"),
                SgtinUri = (string)x.Element("sgtin_uri")
            }).ToList();
        }

        public List<StockedUnmarckedKIZFromGISM> LoadAllStockedUnmarckedKIZ(ref string certificateThumbprint, ILog log, Action<double> setPercent)
        {
            var items = LoadAll("web/stocked_unmarked", ref certificateThumbprint, setPercent);
            log.Write($"ГИСМ: получено немаркированных КИЗ: {items.Count}");
            // A missing personalized_on_emitent becomes false rather than null.
            return items.Select(x => new StockedUnmarckedKIZFromGISM
            {
                kiz = (string)x.Element("sign_num"),
                PeronalizeOnEmitent = (bool?)x.Element("personalized_on_emitent") ?? false,
                GTIN = (string)x.Element("gtin")
            }).ToList();
        }

        public List<StockedMarkedKizFromGism> LoadAllStockedMarkedKiz(ref string certificateThumbprint, ILog log, Action<double> setPercent)
        {
            var items = LoadAll("web/stocked_marked", ref certificateThumbprint, setPercent);
            log.Write($"ГИСМ: получено маркированных КИЗ: {items.Count}");
            return items.Select(x => new StockedMarkedKizFromGism
            {
                Kiz = (string)x.Element("sign_num"),
                Gtin = (string)x.Element("gtin")
            }).ToList();
        }

        public ProductionInfoFromGISM GetProductionInfo(ref string certificateThumbprint, string gtin, ILog log)
        {
            var request = new XElement("request", new XElement("gtin", gtin));
            var response = Request("web/product_info", request, ref certificateThumbprint);
            // A response with no product element means there is no card for this GTIN. Error
            // answers have already been thrown by Request.
            var product = response.Element("product");
            if (product == null)
            {
                log.Write($"ГИСМ: товар с GTIN {gtin} не найден");
                return null;
            }

            return new ProductionInfoFromGISM
            {
                Gtin_13 = (string)product.Element("gtin_13"),
                Name = (string)product.Element("name"),
                Description = (string)product.Element("description"),
                Brand = (string)product.Element("brand"),
                EX_PRODUCT_MODEL = (string)product.Element("model"),
                EX_MANUFACTURER_NAME = (string)product.Element("manufacturer_name"),
                EX_FUR = (string)product.Element("fur"),
                EX_PRODUCT_COLOR = (string)product.Element("color"),
                EX_PRODUCT_SIZE = (string)product.Element("size"),
                EX_PAINTED = (bool?)product.Element("painted") ?? false,
                EX_QUALITY_DOCUMENT_NUMBER = (string)product.Element("quality_document_number"),
                country_name = (string)product.Element("country_name")
            };
        }

        public List<IApplicantFromGISM> LoadAllApplicants(ref string certificateThumbprint, ILog log, Action<double> setPercent)
        {
            var items = LoadAll("web/applicants", ref certificateThumbprint, setPercent);
            log.Write($"ГИСМ: получено участников: {items.Count}");
            return items.Select(ToApplicant).ToList();
        }

        public IEnumerable<IApplicantFromGISM> GetApplicantsHint(string text, ILog log)
        {
            try
            {
                // The text is escaped into the query, and null becomes an empty query. Only
                // CommunicationException is caught; a malformed XML reply, for example, reaches
                // the caller.
                var response = XDocument.Parse(GismHttp.Get(_settings.MarkingServiceUrl, "web/applicants_hint?text=" + Uri.EscapeDataString(text ?? ""))).Root;
                return response.Element("items").Elements("item").Select(ToApplicant).ToList();
            }
            catch (CommunicationException ex)
            {
                // Без связи с системой подсказок нет.
                log.Write("ГИСМ: подсказки участников не получены", ex);
                return new List<IApplicantFromGISM>();
            }
        }

        private static IApplicantFromGISM ToApplicant(XElement x)
        {
            return new ApplicantFromGISM
            {
                GLN = (string)x.Element("gln"),
                Name = (string)x.Element("name"),
                INN = (string)x.Element("inn"),
                KPP = (string)x.Element("kpp"),
                Address = (string)x.Element("address")
            };
        }

        private List<XElement> LoadAll(string method, ref string certificateThumbprint, Action<double> setPercent)
        {
            var result = new List<XElement>();
            int total;
            do
            {
                // The offset equals the number of items already collected, so each page picks up
                // where the previous one ended.
                var request = new XElement("request", new XElement("offset", result.Count), new XElement("limit", PageSize));
                var response = Request(method, request, ref certificateThumbprint);
                // Total is re-read on every page, so a changed total moves the stop condition. If
                // the element is missing, the int cast throws ArgumentNullException.
                total = (int)response.Element("total");
                var page = response.Element("items").Elements("item").ToList();
                result.AddRange(page);
                // With a total of 1200, after two pages this reports 1000 / 1200 * 100 ≈ 83.3. A
                // total of 0 reports 100 instead of dividing by zero.
                setPercent?.Invoke(total == 0 ? 100 : (double)result.Count / total * 100);
                // An empty page ends the loop even when fewer than total items have arrived.
                // Otherwise an overstated total would request the same offset forever.
                if (page.Count == 0)
                {
                    break;
                }
            }
            while (result.Count < total);

            return result;
        }

        private XElement Request(string method, XElement request, ref string certificateThumbprint)
        {
            var certificate = CertificateHelper.GetCerteficate(ref certificateThumbprint, _settings.MarkingCertificateFile);
            var signed = XmlSignature.Sign(request.ToString(), certificate);
            var response = XDocument.Parse(GismHttp.Post(_settings.MarkingServiceUrl, method, signed)).Root;
            // The error element is checked before the root is returned, so callers only ever
            // receive replies without request_query_error. The error code and description are
            // copied into the exception message.
            var error = response.Element("request_query_error");
            if (error != null)
            {
                throw new InvalidOperationException($"Система Маркировка отказала в запросе {method}: {(string)error.Element("error_code")}: {(string)error.Element("error_desc")}");
            }

            return response;
        }
    }
}
