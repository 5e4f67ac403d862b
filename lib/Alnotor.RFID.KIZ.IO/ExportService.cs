/*
 * Each Export method builds one operation element from a document and hands it to Save, which
 * wraps it in a query root, writes it to a new file in the target folder and returns that file's
 * full path. Dates and amounts pass through Date and Money, so the text does not depend on the
 * culture of the machine. Signs are written in the order of the document's positions. LINQ to XML
 * skips null content, so optional elements are given as null when absent, while an element whose
 * value is null, such as a missing GTIN, is still written, empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.KIZ;
using Alnotor.RFID.KIZ.DB.MoveCommits;
using Alnotor.RFID.KIZ.DB.Moves;
using Alnotor.RFID.KIZ.DB.Sales;
using Alnotor.RFID.KIZ.DB.Sales.GISM;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Строит документы для системы Маркировка из данных базы: корень query, в нём одна операция
    /// с GLN отправителя (sender_gln) и знаками (sign/sign_num). Файл называется по операции и
    /// времени выгрузки, например mark_signs_20240101_120000_1a2b3c4d.xml. Документ строится
    /// кодом, шаблоны из exportTemplatesFolder не нужны.
    /// </summary>
    public class ExportService : IExportService
    {
        /// <summary>
        /// marking_rest is added only when MarkingRest is true; false or no value leaves it out.
        /// </summary>
        public string Export(string gln, string exportTemplatesFolder, string pathToExport, MarkingSession document)
        {
            return Save(pathToExport, new XElement("mark_signs",
                new XElement("sender_gln", gln),
                new XElement("doc_date", Date(document.CreateDateTime)),
                // Marking, RepeatMarking или Recode
                new XElement("marking_type", document.DocumentType.ToString()),
                document.MarkingRest == true ? new XElement("marking_rest", true) : null,
                new XElement("signs", document.MarkingItems.Select(i => new XElement("sign",
                    new XElement("sign_num", i.KIZEntity.SignNum),
                    new XElement("sign_tid", i.KIZEntity.SignTID),
                    new XElement("gtin", i.DressModel?.GTIN),
                    new XElement("sgtin", i.KIZEntity.SGTIN96),
                    new XElement("product_type", i.ProductType.ToString()))))));
        }

        /// <summary>
        /// Every position is sent with its own sale date, price, VAT and the name and number of the
        /// sale paper.
        /// </summary>
        public string ExportSales(string gln, string exportTemplatesFolder, string pathToExport, SaleDocument document)
        {
            return Save(pathToExport, new XElement("retail_sale",
                new XElement("sender_gln", gln),
                new XElement("doc_num", document.DocNumber),
                new XElement("doc_date", Date(document.CreateDateTime)),
                new XElement("signs", document.Positions.Select(p => new XElement("sign",
                    new XElement("sign_num", p.Kiz.SignNum),
                    new XElement("sale_date", Date(p.SaleDate)),
                    new XElement("price", Money(p.Price)),
                    new XElement("vat_value", Money(p.Nds)),
                    new XElement("doc_name", p.DocName),
                    new XElement("doc_num", p.DocNumber))))));
        }

        /// <summary>
        /// turnover_type is the enum's number, e.g. Commission gives 2; cost and VAT are attributes
        /// of each sign, the KIZ data its child elements.
        /// </summary>
        public string ExportMoves(string gln, string exportTemplatesFolder, string pathToExport, MoveDocument document)
        {
            // Та же форма move_order, что получатель видит во входящей очереди (действие 30).
            return Save(pathToExport, new XElement("move_order",
                new XElement("sender_gln", gln),
                new XElement("receiver_gln", document.Receiver?.GLN),
                new XElement("move_date", Date(document.MoveDate)),
                new XElement("move_doc_num", document.MoveDocNum),
                new XElement("move_doc_date", Date(document.MoveDocDate)),
                new XElement("turnover_type", (int)document.TurnoverType),
                new XElement("order_details", document.Positions.Select(p => new XElement("sign",
                    new XAttribute("cost", Money(p.Price)),
                    new XAttribute("vat_value", Money(p.Nds)),
                    new XElement("sign_num", p.Kiz.SignNum),
                    new XElement("sign_tid", p.Kiz.SignTID),
                    new XElement("sign_sgtin", p.Kiz.SGTIN96))))));
        }

        /// <summary>
        /// This confirmation and the order commit below differ only in the root name: both send the
        /// parent's order id and the bare sign numbers through Signs.
        /// </summary>
        public string ExportMoveCommitSigns(string gln, string exportTemplatesFolder, string pathToExport, MoveCommitSignsDocument document)
        {
            return Save(pathToExport, new XElement("move_commit_signs",
                new XElement("sender_gln", gln),
                new XElement("order_id", document.Parent.OrderId),
                Signs(document.Positions.Select(p => p.Kiz.SignNum))));
        }

        public string ExportMoveOrderCommit(string gln, string exportTemplatesFolder, string pathToExport, MoveOrderCommitDocument document)
        {
            return Save(pathToExport, new XElement("move_order_commit",
                new XElement("sender_gln", gln),
                new XElement("order_id", document.Parent.OrderId),
                Signs(document.Positions.Select(p => p.Kiz.SignNum))));
        }

        /// <summary>
        /// Cancelling carries only the order id, no signs.
        /// </summary>
        public string ExportMoveOrderCancel(string gln, string exportTemplatesFolder, string pathToExport, MoveOrderCancelDocument document)
        {
            return Save(pathToExport, new XElement("move_order_cancel",
                new XElement("sender_gln", gln),
                new XElement("order_id", document.Parent.OrderId)));
        }

        /// <summary>
        /// Each item is sent with the GTIN of the returned model, written empty when the position
        /// has no model.
        /// </summary>
        public string ExportSignDetail(string gln, string exportTemplatesFolder, string pathToExport, SignDetail document)
        {
            return Save(pathToExport, new XElement("remark_signs",
                new XElement("sender_gln", gln),
                new XElement("doc_date", Date(document.CreateDateTime)),
                new XElement("signs", document.Positions.Select(p => new XElement("sign",
                    new XElement("sign_num", p.Kiz.SignNum),
                    new XElement("gtin", p.Model?.GTIN))))));
        }

        /// <summary>
        /// emit_order_id appears only when EmitId has a value; reject_type is written as the enum's
        /// name.
        /// </summary>
        public string ExportKIZReject(string gln, string exportTemplatesFolder, string pathToExport, RejectKizDocument document)
        {
            return Save(pathToExport, new XElement("reject_signs",
                new XElement("sender_gln", gln),
                new XElement("doc_num", document.DocNumber),
                new XElement("doc_date", Date(document.CreateDateTime)),
                document.EmitId.HasValue ? new XElement("emit_order_id", document.EmitId.Value) : null,
                new XElement("comment", document.RejectComment),
                new XElement("signs", document.Positions.Select(p => new XElement("sign",
                    new XElement("sign_num", p.Kiz.SignNum),
                    new XElement("reject_type", p.RejectType.ToString()))))));
        }

        /// <summary>
        /// Dated by DocDate, unlike the plain write-off above, which uses CreateDateTime.
        /// </summary>
        public string ExportKIZRejectMarked(string gln, string exportTemplatesFolder, string pathToExport, RejectMarkedKizDocument document)
        {
            return Save(pathToExport, new XElement("reject_marked_signs",
                new XElement("sender_gln", gln),
                new XElement("doc_num", document.DocNumber),
                new XElement("doc_date", Date(document.DocDate)),
                new XElement("signs", document.Positions.Select(p => new XElement("sign",
                    new XElement("sign_num", p.Kiz.SignNum),
                    new XElement("reject_type", p.RejectType.ToString()))))));
        }

        /// <summary>
        /// The return is dated by ReturnDate and each sign carries the return price, not the sale
        /// price.
        /// </summary>
        public string ExportSaleReturn(string gln, string exportTemplatesFolder, string pathToExport, ReturnSigns document)
        {
            return Save(pathToExport, new XElement("return_signs",
                new XElement("sender_gln", gln),
                new XElement("doc_num", document.DocNumber),
                new XElement("return_date", Date(document.ReturnDate)),
                new XElement("signs", document.Positions.Select(p => new XElement("sign",
                    new XElement("sign_num", p.Kiz.SignNum),
                    new XElement("price", Money(p.ReturnPrice)))))));
        }

        /// <summary>
        /// Builds a signs list holding only the sign numbers.
        /// </summary>
        private static XElement Signs(IEnumerable<string> numbers)
        {
            return new XElement("signs", numbers.Select(n => new XElement("sign", new XElement("sign_num", n))));
        }

        private static string Save(string pathToExport, XElement operation)
        {
            // CreateDirectory makes missing folders and does nothing when the folder exists, so
            // the target need not be made beforehand.
            Directory.CreateDirectory(pathToExport);
            // The name joins the root element name, local time to the second and the first 8 hex
            // digits of a new GUID ("N" drops hyphens), so two exports of one operation within the
            // same second still get different files.
            var fileName = $"{operation.Name.LocalName}_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid().ToString("N").Substring(0, 8)}.xml";
            var path = Path.Combine(pathToExport, fileName);
            // The declaration names UTF-8 and omits standalone; Save writes in that encoding and
            // replaces any file at the same path.
            new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("query", operation)).Save(path);
            return path;
        }

        private static string Date(DateTime date)
        {
            // T is no format specifier and is copied as is; the result has whole seconds and no
            // time zone.
            return date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string Money(decimal value)
        {
            // Two decimals with a point, rounding half away from zero: 12.345 gives "12.35", 7
            // gives "7.00".
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
