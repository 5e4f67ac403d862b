/*
 * Stand-in for the marking system GISM ("Маркировка"), under http://127.0.0.1:<port>/gism/.
 * It keeps its registry in gism/state.xml (participants, the certificates they sign with, the
 * control marks (KIZ) and their state, accepted documents with their tickets, move orders and the
 * incoming queue) and every accepted document in gism/documents/<input_id>.xml.
 *
 *   POST send      a signed document (<query><operation>...</operation><Signature/></query>): the
 *                  signature is checked, the document kept and processed at once; the answer is
 *                  <response><success><input_id/><session_ui/></success></response>.
 *   POST receive   a signed request: query_result (the ticket of a document: success/object_id or
 *                  query_error; 307 for an unknown one), unreceived_list (the incoming queue: each
 *                  output_id is listed once), unreceived_body (the body of a queue item).
 *   POST web/kizes, web/stocked_unmarked, web/stocked_marked, web/applicants (paged: request/offset,
 *                  limit), web/product_info (request/gtin; the card comes from the GS1 catalogue):
 *                  signed; the participant is the one whose documents the certificate signed (the
 *                  list of all participants, web/applicants, needs only a valid signature).
 *   GET  web/applicants_hint?text=...
 *   POST queue?gln=...&action_id=12|30|31   puts an <item_body> into that participant's queue
 *                  (12 registers the emitted marks, 30 an incoming move order).
 *   POST participants   registers a participant: <participant><gln/><name/><inn/><kpp/><address/></participant>.
 *
 * Documents (as Alnotor.RFID.KIZ.IO.ExportService writes them): mark_signs, retail_sale,
 * return_signs, move_order (queues action 30 for the receiver), move_commit_signs,
 * move_order_commit, move_order_cancel (queues action 31 for the sender), reject_signs,
 * reject_marked_signs, remark_signs. A document with a mark in the wrong state gets a ticket with
 * query_error listing those marks; otherwise success, and the registry changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace Hosts
{
    /// <summary>
    /// Serves each request under one lock and writes state.xml back once the request is answered
    /// without an early 400 or 404, so requests run one at a time and the registry file follows the
    /// in-memory XML. Input_id, object_id and output_id all come from the one next_id counter; each
    /// sent document uses two numbers even when it fails. Process checks every mark first and
    /// collects the registry changes as actions, which run only if no error was found, so a
    /// document is applied whole or not at all. Send answers success with an input_id even for a
    /// rejected document; the outcome is only in the ticket that query_result returns. The web
    /// methods other than applicants work only after a send or receive carrying sender_gln has tied
    /// the certificate to a participant.
    /// </summary>
    internal class GismHost
    {
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// Тексты категорий КИЗ по кодам системы: вид (sign_type), происхождение (origin_id: зелёный
        /// КИЗ - товар ЕАЭС, красный - ввезённый), размер (sign_size_type).
        /// </summary>
        private static readonly Dictionary<string, string> SignTypes = new Dictionary<string, string> { ["1"] = "Вшивной", ["2"] = "Навесной", ["3"] = "Клеевой" };
        private static readonly Dictionary<string, string> Origins = new Dictionary<string, string> { ["1"] = "зеленый", ["2"] = "красный" };
        private static readonly Dictionary<string, string> Sizes = new Dictionary<string, string> { ["1"] = "стандартный", ["2"] = "длинный" };

        private readonly string _folder;
        private readonly string _stateFile;
        private readonly Func<string, XElement> _findProduct;
        private readonly object _lock = new object();
        private readonly XElement _state;

        /// <param name="folder">Папка данных</param>
        /// <param name="findProduct">Карточка товара по GTIN из каталога GS1 (null - нет такого)</param>
        public GismHost(string folder, Func<string, XElement> findProduct)
        {
            _folder = folder;
            _findProduct = findProduct;
            Directory.CreateDirectory(Path.Combine(folder, "documents"));
            _stateFile = Path.Combine(folder, "state.xml");
            _state = File.Exists(_stateFile)
                ? XElement.Load(_stateFile)
                : new XElement("state", new XAttribute("next_id", 1), new XElement("participants"), new XElement("certificates"),
                    new XElement("signs"), new XElement("documents"), new XElement("orders"), new XElement("queue"));
        }

        private XElement Participants => _state.Element("participants");
        private XElement Certificates => _state.Element("certificates");
        private XElement Signs => _state.Element("signs");
        private XElement Documents => _state.Element("documents");
        private XElement Orders => _state.Element("orders");
        private XElement Queue => _state.Element("queue");

        public void Handle(HttpListenerContext context, string path)
        {
            var request = context.Request;
            XElement reply;
            lock (_lock)
            {
                if (path == "web/applicants_hint")
                {
                    reply = ApplicantsHint(request.QueryString["text"] ?? "");
                }
                else if (path == "queue" && request.HttpMethod == "POST")
                {
                    var gln = request.QueryString["gln"];
                    if (!int.TryParse(request.QueryString["action_id"], out var actionId) || string.IsNullOrEmpty(gln))
                    {
                        HostServer.Reply(context, 400, "text/plain", "Нужны параметры gln и action_id");
                        return;
                    }

                    reply = Enqueue(gln, actionId, XElement.Parse(HostServer.ReadText(request)));
                }
                else if (path == "participants" && request.HttpMethod == "POST")
                {
                    var participant = XElement.Parse(HostServer.ReadText(request));
                    RegisterParticipant((string)participant.Element("gln"), (string)participant.Element("name"), (string)participant.Element("inn"),
                        (string)participant.Element("kpp"), (string)participant.Element("address"));
                    reply = new XElement("response", new XElement("success"));
                }
                else if (request.HttpMethod == "POST" && (path == "send" || path == "receive" || path.StartsWith("web/")))
                {
                    var text = HostServer.ReadText(request);
                    var document = ReadSigned(text, out var certificate);
                    if (certificate == null)
                    {
                        reply = RequestError("401", "Подпись отсутствует или не прошла проверку");
                    }
                    else if (path == "send")
                    {
                        reply = Send(document, text, certificate);
                    }
                    else if (path == "receive")
                    {
                        reply = Receive(document, certificate);
                    }
                    else
                    {
                        reply = Web(path.Substring("web/".Length), document, certificate);
                    }
                }
                else
                {
                    HostServer.Reply(context, 404, "text/plain", "Нет такого метода: " + path);
                    return;
                }

                _state.Save(_stateFile);
            }

            HostServer.Reply(context, reply);
        }

        #region Подпись и участники

        /// <summary>
        /// Проверяет вложенную подпись XMLDSig по сертификату из KeyInfo. Возвращает документ без
        /// подписи; certificate - подписавший сертификат или null, если подписи нет или она неверна.
        /// </summary>
        private static XElement ReadSigned(string text, out X509Certificate2 certificate)
        {
            certificate = null;
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml(text);
            var signatures = xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 1)
            {
                var signedXml = new SignedXml(xml);
                signedXml.LoadXml((XmlElement)signatures[0]);
                var signer = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
                if (signer != null && signedXml.CheckSignature(signer, true))
                {
                    certificate = signer;
                }
            }

            var document = XDocument.Parse(text).Root;
            document.Elements(XName.Get("Signature", SignedXml.XmlDsigNamespaceUrl)).Remove();
            return document;
        }

        /// <summary>
        /// Запоминает, какому участнику (GLN отправителя) принадлежит сертификат.
        /// </summary>
        private void Remember(X509Certificate2 certificate, string gln)
        {
            if (string.IsNullOrEmpty(gln))
            {
                return;
            }

            var known = Certificates.Elements("certificate").FirstOrDefault(c => (string)c.Attribute("thumbprint") == certificate.Thumbprint);
            if (known == null)
            {
                Certificates.Add(new XElement("certificate", new XAttribute("thumbprint", certificate.Thumbprint), new XAttribute("gln", gln)));
            }
            else
            {
                known.SetAttributeValue("gln", gln);
            }

            if (FindParticipant(gln) == null)
            {
                RegisterParticipant(gln, certificate.GetNameInfo(X509NameType.SimpleName, false), null, null, null);
            }
        }

        private string ParticipantOf(X509Certificate2 certificate)
        {
            return (string)Certificates.Elements("certificate").FirstOrDefault(c => (string)c.Attribute("thumbprint") == certificate.Thumbprint)?.Attribute("gln");
        }

        private XElement FindParticipant(string gln)
        {
            return Participants.Elements("participant").FirstOrDefault(p => (string)p.Attribute("gln") == gln);
        }

        private void RegisterParticipant(string gln, string name, string inn, string kpp, string address)
        {
            var participant = FindParticipant(gln);
            if (participant == null)
            {
                participant = new XElement("participant", new XAttribute("gln", gln));
                Participants.Add(participant);
            }

            if (name != null) participant.SetAttributeValue("name", name);
            if (inn != null) participant.SetAttributeValue("inn", inn);
            if (kpp != null) participant.SetAttributeValue("kpp", kpp);
            if (address != null) participant.SetAttributeValue("address", address);
        }

        #endregion

        #region Документы и квитанции

        private XElement Send(XElement document, string signedText, X509Certificate2 certificate)
        {
            var operation = document.Elements().FirstOrDefault();
            var senderGln = (string)operation?.Element("sender_gln");
            Remember(certificate, senderGln);

            var inputId = NextId();
            var sessionUi = Guid.NewGuid().ToString();
            File.WriteAllText(Path.Combine(_folder, "documents", inputId + ".xml"), signedText);

            var objectId = NextId();
            XElement result;
            if (operation == null || string.IsNullOrEmpty(senderGln))
            {
                result = QueryError(new[] { Error("100", "В документе нет операции или GLN отправителя", null) });
            }
            else
            {
                result = Process(operation, senderGln, objectId);
            }

            var ticket = new XElement("response",
                new XElement("result", new XAttribute("session_ui", sessionUi), new XAttribute("accept_time", DateTime.Now.ToString(TimeFormat)), result));
            Documents.Add(new XElement("document", new XAttribute("input_id", inputId), new XAttribute("session_ui", sessionUi),
                new XAttribute("sender_gln", senderGln ?? ""), new XAttribute("kind", operation?.Name.LocalName ?? ""), ticket));

            return new XElement("response", new XElement("success", new XElement("input_id", inputId), new XElement("session_ui", sessionUi)));
        }

        private XElement Receive(XElement query, X509Certificate2 certificate)
        {
            var request = query.Elements().FirstOrDefault();
            var senderGln = (string)request?.Element("sender_gln");
            Remember(certificate, senderGln);

            switch (request?.Name.LocalName)
            {
                case "query_result":
                    var document = Documents.Elements("document").FirstOrDefault(d =>
                        (string)d.Attribute("input_id") == ((string)request.Element("input_id"))?.Trim()
                        && (string)d.Attribute("session_ui") == ((string)request.Element("session_ui"))?.Trim());
                    if (document == null)
                    {
                        return RequestError("307", "Не найден документ с указанным идентификатором");
                    }

                    return new XElement(document.Element("response"));

                case "unreceived_list":
                    var items = Queue.Elements("item").Where(i => (string)i.Attribute("gln") == senderGln && !(bool)i.Attribute("listed")).ToList();
                    foreach (var item in items)
                    {
                        item.SetAttributeValue("listed", true);
                    }

                    return new XElement("response", new XElement("item_list",
                        new XElement("unreceived_count", items.Count),
                        new XElement("list", items.Select(i => new XElement("items",
                            new XElement("action_id", (string)i.Attribute("action_id")),
                            new XElement("output_id", (string)i.Attribute("output_id")),
                            new XElement("process_date", (string)i.Attribute("process_date")))))));

                case "unreceived_body":
                    var outputId = ((string)request.Element("output_id"))?.Trim();
                    var body = Queue.Elements("item").FirstOrDefault(i => (string)i.Attribute("output_id") == outputId && (string)i.Attribute("gln") == senderGln);
                    if (body == null)
                    {
                        return RequestError("307", "Не найден документ с указанным идентификатором");
                    }

                    return new XElement("response", new XElement(body.Element("item_body")));

                default:
                    return RequestError("400", "Неизвестный запрос: " + request?.Name.LocalName);
            }
        }

        /// <summary>
        /// Проверяет документ по реестру КИЗ и, если ошибок нет, проводит его. Возвращает
        /// содержимое квитанции: success/object_id или query_error.
        /// </summary>
        private XElement Process(XElement operation, string senderGln, long objectId)
        {
            var errors = new List<XElement>();
            var numbers = operation.Descendants("sign_num").Select(x => x.Value.Trim()).ToList();
            var changes = new List<Action>();

            switch (operation.Name.LocalName)
            {
                case "mark_signs":
                    var repeat = (string)operation.Element("marking_type") != "Marking";
                    foreach (var sign in operation.Descendants("sign"))
                    {
                        var number = ((string)sign.Element("sign_num")).Trim();
                        var known = FindSign(number);
                        if (known != null && (string)known.Attribute("owner") != senderGln)
                            errors.Add(Error("201", "КИЗ принадлежит другому участнику", number));
                        else if (known != null && (string)known.Attribute("state") != "stock")
                            errors.Add(Error("202", "КИЗ выбыл из оборота", number));
                        else if (known != null && (bool)known.Attribute("marked") && !repeat)
                            errors.Add(Error("203", "КИЗ уже промаркирован", number));
                        else
                            changes.Add(() =>
                            {
                                var record = known ?? AddSign(number, senderGln);
                                record.SetAttributeValue("marked", true);
                                record.SetAttributeValue("gtin", (string)sign.Element("gtin") ?? "");
                                if (!string.IsNullOrEmpty((string)sign.Element("sign_tid"))) record.SetAttributeValue("tid", (string)sign.Element("sign_tid"));
                                if (!string.IsNullOrEmpty((string)sign.Element("sgtin"))) record.SetAttributeValue("sgtin", (string)sign.Element("sgtin"));
                            });
                    }

                    break;

                case "remark_signs":
                    CheckSigns(numbers, senderGln, errors, s => true, "");
                    changes.Add(() =>
                    {
                        foreach (var sign in operation.Descendants("sign"))
                        {
                            var record = FindSign(((string)sign.Element("sign_num")).Trim());
                            record.SetAttributeValue("marked", true);
                            record.SetAttributeValue("state", "stock");
                            if (!string.IsNullOrEmpty((string)sign.Element("gtin"))) record.SetAttributeValue("gtin", (string)sign.Element("gtin"));
                        }
                    });
                    break;

                case "retail_sale":
                    CheckSigns(numbers, senderGln, errors, s => (bool)s.Attribute("marked") && (string)s.Attribute("state") == "stock", "КИЗ не промаркирован или не на складе");
                    changes.Add(() => SetState(numbers, "sold"));
                    break;

                case "return_signs":
                    CheckSigns(numbers, senderGln, errors, s => (string)s.Attribute("state") == "sold", "КИЗ не был продан");
                    changes.Add(() => SetState(numbers, "stock"));
                    break;

                case "reject_signs":
                    CheckSigns(numbers, senderGln, errors, s => !(bool)s.Attribute("marked") && (string)s.Attribute("state") == "stock", "КИЗ промаркирован или выбыл");
                    changes.Add(() => SetState(numbers, "rejected"));
                    break;

                case "reject_marked_signs":
                    CheckSigns(numbers, senderGln, errors, s => (bool)s.Attribute("marked") && (string)s.Attribute("state") != "rejected", "КИЗ не промаркирован или выбыл");
                    changes.Add(() => SetState(numbers, "rejected"));
                    break;

                case "move_order":
                    var receiverGln = ((string)operation.Element("receiver_gln"))?.Trim();
                    if (string.IsNullOrEmpty(receiverGln) || receiverGln == senderGln)
                    {
                        errors.Add(Error("301", "Не указан получатель", null));
                    }

                    CheckSigns(numbers, senderGln, errors, s => (bool)s.Attribute("marked") && (string)s.Attribute("state") == "stock", "КИЗ не промаркирован или не на складе");
                    changes.Add(() =>
                    {
                        SetState(numbers, "transit");
                        Orders.Add(new XElement("order", new XAttribute("id", objectId), new XAttribute("sender", senderGln), new XAttribute("receiver", receiverGln),
                            new XAttribute("state", "open"), numbers.Select(n => new XElement("sign", new XAttribute("num", n)))));
                        var sender = FindParticipant(senderGln);
                        AddToQueue(receiverGln, 30, new XElement("item_body",
                            new XElement("order_id", objectId),
                            new XElement("move_order", operation.Elements().Where(e => e.Name != "receiver_gln")),
                            new XElement("sender_info",
                                new XElement("organisation_name", (string)sender?.Attribute("name") ?? ""),
                                new XElement("ul", new XElement("inn", (string)sender?.Attribute("inn") ?? ""), new XElement("kpp", (string)sender?.Attribute("kpp") ?? "")))));
                    });
                    break;

                case "move_commit_signs":
                case "move_order_commit":
                case "move_order_cancel":
                    var order = Orders.Elements("order").FirstOrDefault(o => (string)o.Attribute("id") == ((string)operation.Element("order_id"))?.Trim());
                    if (order == null || (string)order.Attribute("receiver") != senderGln)
                    {
                        errors.Add(Error("307", "Не найден заказ на перемещение для этого получателя", null));
                        break;
                    }

                    var orderSigns = order.Elements("sign").Select(s => (string)s.Attribute("num")).ToList();
                    if (operation.Name.LocalName == "move_order_cancel")
                    {
                        if ((string)order.Attribute("state") != "open")
                        {
                            errors.Add(Error("302", "Заказ уже принят или отменён", null));
                            break;
                        }

                        changes.Add(() =>
                        {
                            order.SetAttributeValue("state", "cancelled");
                            SetState(orderSigns, "stock");
                            AddToQueue((string)order.Attribute("sender"), 31, new XElement("item_body",
                                new XElement("move_order_cancel", new XElement("move_order_id", (string)order.Attribute("id")))));
                        });
                    }
                    else if ((string)order.Attribute("state") == "open")
                    {
                        changes.Add(() =>
                        {
                            order.SetAttributeValue("state", "committed");
                            foreach (var number in orderSigns)
                            {
                                var record = FindSign(number);
                                record.SetAttributeValue("owner", senderGln);
                                record.SetAttributeValue("state", "stock");
                            }
                        });
                    }
                    else if ((string)order.Attribute("state") == "cancelled")
                    {
                        errors.Add(Error("302", "Заказ отменён", null));
                    }

                    break;

                default:
                    errors.Add(Error("100", "Неизвестный тип документа: " + operation.Name.LocalName, null));
                    break;
            }

            if (errors.Count > 0)
            {
                return QueryError(errors);
            }

            changes.ForEach(c => c());
            return new XElement("success", new XElement("object_id", objectId));
        }

        private void CheckSigns(IEnumerable<string> numbers, string senderGln, List<XElement> errors, Func<XElement, bool> allowed, string notAllowed)
        {
            foreach (var number in numbers)
            {
                var sign = FindSign(number);
                if (sign == null)
                    errors.Add(Error("200", "КИЗ не зарегистрирован в системе", number));
                else if ((string)sign.Attribute("owner") != senderGln)
                    errors.Add(Error("201", "КИЗ принадлежит другому участнику", number));
                else if (!allowed(sign))
                    errors.Add(Error("204", notAllowed, number));
            }
        }

        private XElement FindSign(string number)
        {
            return Signs.Elements("sign").FirstOrDefault(s => string.Equals((string)s.Attribute("num"), number, StringComparison.OrdinalIgnoreCase));
        }

        private XElement AddSign(string number, string owner)
        {
            var sign = new XElement("sign", new XAttribute("num", number), new XAttribute("owner", owner), new XAttribute("tid", ""),
                new XAttribute("sign_type", ""), new XAttribute("origin_id", ""), new XAttribute("size_type", ""),
                new XAttribute("gtin", ""), new XAttribute("sgtin", ""), new XAttribute("unify", false), new XAttribute("marked", false), new XAttribute("state", "stock"));
            Signs.Add(sign);
            return sign;
        }

        private void SetState(IEnumerable<string> numbers, string state)
        {
            foreach (var number in numbers)
            {
                FindSign(number).SetAttributeValue("state", state);
            }
        }

        private static XElement Error(string code, string description, string signNum)
        {
            return new XElement("error", new XElement("error_code", code), new XElement("error_desc", description),
                signNum == null ? null : new XElement("sign_num", signNum));
        }

        private static XElement QueryError(IEnumerable<XElement> errors)
        {
            return new XElement("query_error", errors);
        }

        private static XElement RequestError(string code, string description)
        {
            return new XElement("response", new XElement("request_query_error", new XElement("error_code", code), new XElement("error_desc", description)));
        }

        #endregion

        #region Входящая очередь

        private XElement Enqueue(string gln, int actionId, XElement body)
        {
            if (body.Name != "item_body")
            {
                return RequestError("400", "Тело документа очереди должно быть элементом item_body");
            }

            if (actionId == 12)
            {
                RegisterEmit(gln, body);
            }
            else if (actionId == 30)
            {
                RegisterIncomingMove(gln, body);
            }

            return new XElement("response", new XElement("success", new XElement("output_id", AddToQueue(gln, actionId, body))));
        }

        private long AddToQueue(string gln, int actionId, XElement body)
        {
            var outputId = NextId();
            Queue.Add(new XElement("item", new XAttribute("output_id", outputId), new XAttribute("gln", gln), new XAttribute("action_id", actionId),
                new XAttribute("process_date", DateTime.Now.ToString(TimeFormat)), new XAttribute("listed", false), body));
            return outputId;
        }

        /// <summary>
        /// Выпуск КИЗ (действие 12): знаки регистрируются за участником, немаркированными.
        /// </summary>
        private void RegisterEmit(string gln, XElement body)
        {
            foreach (var group in body.Descendants("by_sign_type"))
            {
                foreach (var sign in group.Element("signs").Elements())
                {
                    var number = ((string)sign.Element("sign_num")).Trim();
                    var record = FindSign(number) ?? AddSign(number, gln);
                    record.SetAttributeValue("owner", gln);
                    record.SetAttributeValue("tid", ((string)sign.Element("sign_tid") ?? "").Trim());
                    record.SetAttributeValue("sign_type", (string)group.Element("sign_type"));
                    record.SetAttributeValue("origin_id", (string)group.Element("origin_id"));
                    record.SetAttributeValue("size_type", (string)group.Element("sign_size_type"));
                    record.SetAttributeValue("tnved", (string)group.Element("tnved_code"));
                    var unify = sign.Name == "unify";
                    record.SetAttributeValue("unify", unify);
                    if (unify)
                    {
                        record.SetAttributeValue("gtin", (string)sign.Element("sign_gtin") ?? "");
                        record.SetAttributeValue("sgtin", (string)sign.Element("gs1_sgtin") ?? "");
                    }
                }
            }
        }

        /// <summary>
        /// Входящее перемещение (действие 30), положенное в очередь со стороны: заказ
        /// регистрируется, знаки отправителя - в пути к получателю.
        /// </summary>
        private void RegisterIncomingMove(string gln, XElement body)
        {
            var moveOrder = body.Element("move_order");
            var senderGln = (string)moveOrder.Element("sender_gln");
            var senderInfo = body.Element("sender_info");
            RegisterParticipant(senderGln, (string)senderInfo?.Element("organisation_name"), (string)senderInfo?.Element("ul")?.Element("inn"),
                (string)senderInfo?.Element("ul")?.Element("kpp"), null);

            var numbers = moveOrder.Descendants("sign_num").Select(x => x.Value.Trim()).ToList();
            foreach (var number in numbers)
            {
                var record = FindSign(number) ?? AddSign(number, senderGln);
                record.SetAttributeValue("marked", true);
                record.SetAttributeValue("state", "transit");
            }

            Orders.Add(new XElement("order", new XAttribute("id", (string)body.Element("order_id")), new XAttribute("sender", senderGln), new XAttribute("receiver", gln),
                new XAttribute("state", "open"), numbers.Select(n => new XElement("sign", new XAttribute("num", n)))));
        }

        #endregion

        #region Справочные данные

        private XElement Web(string method, XElement request, X509Certificate2 certificate)
        {
            // Реестр участников открыт любому, кто подписал запрос; остальное - только своё.
            if (method == "applicants")
            {
                return Page(request, Participants.Elements("participant").Select(Applicant));
            }

            var gln = ParticipantOf(certificate);
            if (gln == null)
            {
                return RequestError("403", "Сертификат не связан ни с одним участником: сначала отправьте документ или запрос с GLN");
            }

            var own = Signs.Elements("sign").Where(s => (string)s.Attribute("owner") == gln).ToList();
            switch (method)
            {
                case "kizes":
                    return Page(request, own.Where(s => (string)s.Attribute("state") != "rejected").Select(s => new XElement("item",
                        new XElement("sign_num", (string)s.Attribute("num")),
                        new XElement("sign_tid", (string)s.Attribute("tid")),
                        new XElement("category_description", CategoryDescription(s)),
                        new XElement("is_marked", (bool)s.Attribute("marked")),
                        new XElement("gtin", (string)s.Attribute("gtin")),
                        new XElement("sgtin_uri", ((string)s.Attribute("sgtin")).StartsWith("urn:epc:") ? (string)s.Attribute("sgtin") : ""))));

                case "stocked_unmarked":
                    return Page(request, own.Where(s => (string)s.Attribute("state") == "stock" && !(bool)s.Attribute("marked")).Select(s => new XElement("item",
                        new XElement("sign_num", (string)s.Attribute("num")),
                        new XElement("personalized_on_emitent", (bool)s.Attribute("unify")),
                        new XElement("gtin", (string)s.Attribute("gtin")))));

                case "stocked_marked":
                    return Page(request, own.Where(s => (string)s.Attribute("state") == "stock" && (bool)s.Attribute("marked")).Select(s => new XElement("item",
                        new XElement("sign_num", (string)s.Attribute("num")),
                        new XElement("gtin", (string)s.Attribute("gtin")))));

                case "product_info":
                    var product = _findProduct(((string)request.Element("gtin"))?.Trim());
                    return new XElement("response", product);

                default:
                    return RequestError("400", "Неизвестный метод: " + method);
            }
        }

        private XElement ApplicantsHint(string text)
        {
            bool Matches(XElement p) => new[] { "gln", "name", "inn", "kpp" }.Any(a => ((string)p.Attribute(a) ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            return new XElement("response", new XElement("items", Participants.Elements("participant").Where(Matches).Take(20).Select(Applicant)));
        }

        private static XElement Applicant(XElement participant)
        {
            return new XElement("item",
                new XElement("gln", (string)participant.Attribute("gln")),
                new XElement("name", (string)participant.Attribute("name") ?? ""),
                new XElement("inn", (string)participant.Attribute("inn") ?? ""),
                new XElement("kpp", (string)participant.Attribute("kpp") ?? ""),
                new XElement("address", (string)participant.Attribute("address") ?? ""));
        }

        private static XElement Page(XElement request, IEnumerable<XElement> items)
        {
            var all = items.ToList();
            var offset = (int?)request.Element("offset") ?? 0;
            var limit = (int?)request.Element("limit") ?? all.Count;
            return new XElement("response", new XElement("total", all.Count), new XElement("items", all.Skip(offset).Take(limit)));
        }

        private static string CategoryDescription(XElement sign)
        {
            // Категория знака, выпущенного не через очередь (неизвестна), - пустая строка.
            string Text(Dictionary<string, string> names, string code) => names.TryGetValue(code ?? "", out var name) ? name : null;
            return string.Join(", ", new[] { Text(SignTypes, (string)sign.Attribute("sign_type")), Text(Origins, (string)sign.Attribute("origin_id")),
                Text(Sizes, (string)sign.Attribute("size_type")) }.Where(x => x != null));
        }

        #endregion

        private long NextId()
        {
            var id = (long)_state.Attribute("next_id");
            _state.SetAttributeValue("next_id", id + 1);
            return id;
        }
    }
}
