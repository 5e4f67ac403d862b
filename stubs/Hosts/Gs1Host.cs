/*
 * Stand-in for the GS1 GTIN service, under http://127.0.0.1:<port>/gs1/. A participant signs in with
 * its GLN and password (HTTP Basic; the first sign-in of a GLN with a valid check digit registers
 * the password). It takes the model workbook that the program uploads (xlsx, sheet "Данные", as
 * GS1ExcelService writes it: column B the GTIN, column C "AlnotorID=<model id>"), gives each model
 * row a GTIN-13 of the GLN's company prefix (its first 7 digits) with a correct check digit (the
 * same model keeps its GTIN), keeps the rows as the participant's catalogue and returns the same
 * workbook with the GTINs filled in. The catalogue can be downloaded whole, and GISM reads product
 * cards from it. Data: gs1/accounts.xml, gs1/<gln>/catalogue.xml, template.xlsx, import/, export/.
 *
 *   GET test                   sign-in check
 *   POST import/<name>         the workbook (body); the result is ready at once
 *   GET import/<name>          the result workbook (404 if there is none)
 *   POST export                makes a catalogue workbook, answers its name
 *   GET export/<name>          the catalogue workbook
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using OfficeOpenXml;

namespace Hosts
{
    /// <summary>
    /// Handle reads the Basic credentials, then, under one lock it shares with FindProduct, signs
    /// the caller in, creates its import and export folders and dispatches on path and HTTP method.
    /// Import fills the GTIN column of the uploaded workbook and rewrites catalogue.xml and
    /// template.xlsx. Export later rebuilds a workbook from those two files, so an export before
    /// any import gives a sheet with no model rows. Each card keeps the cells of its model row in
    /// column order, and FindProduct tells the F08_0201 layout from the older one to choose which
    /// columns it reads.
    /// </summary>
    internal class Gs1Host
    {
        private const int CompanyPrefixLength = 7;
        private const string IdPrefix = "AlnotorID=";
        private const string SheetName = "Данные";

        private readonly string _folder;
        private readonly object _lock = new object();

        public Gs1Host(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        public void Handle(HttpListenerContext context, string path)
        {
            var request = context.Request;
            if (!TryGetCredentials(request, out var gln, out var password))
            {
                HostServer.Reply(context, 401, "text/plain", "Нужен вход: GLN и пароль");
                return;
            }

            lock (_lock)
            {
                if (!SignIn(gln, password))
                {
                    HostServer.Reply(context, 401, "text/plain", "Неверный GLN или пароль");
                    return;
                }

                var participantFolder = Path.Combine(_folder, gln);
                Directory.CreateDirectory(Path.Combine(participantFolder, "import"));
                Directory.CreateDirectory(Path.Combine(participantFolder, "export"));

                if (path == "test")
                {
                    HostServer.Reply(context, 200, "text/plain", "OK");
                }
                else if (path.StartsWith("import/") && request.HttpMethod == "POST")
                {
                    var name = FileName(path);
                    var result = Import(gln, participantFolder, HostServer.ReadBody(request));
                    File.WriteAllBytes(Path.Combine(participantFolder, "import", name + ".xlsx"), result);
                    HostServer.Reply(context, 200, "text/plain", "OK");
                }
                else if (path == "export" && request.HttpMethod == "POST")
                {
                    var name = "Export_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    File.WriteAllBytes(Path.Combine(participantFolder, "export", name + ".xlsx"), Export(participantFolder));
                    HostServer.Reply(context, 200, "text/plain", name);
                }
                else if ((path.StartsWith("import/") || path.StartsWith("export/")) && request.HttpMethod == "GET")
                {
                    var file = Path.Combine(participantFolder, path.Substring(0, 6), FileName(path) + ".xlsx");
                    if (File.Exists(file))
                    {
                        HostServer.Reply(context, 200, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", File.ReadAllBytes(file));
                    }
                    else
                    {
                        HostServer.Reply(context, 404, "text/plain", "Файла нет: " + path);
                    }
                }
                else
                {
                    HostServer.Reply(context, 404, "text/plain", "Нет такого метода: " + path);
                }
            }
        }

        /// <summary>
        /// Карточка товара по GTIN из каталогов участников (для ГИСМ); null - нет такого.
        /// </summary>
        public XElement FindProduct(string gtin)
        {
            lock (_lock)
            {
                var card = Directory.GetFiles(_folder, "catalogue.xml", SearchOption.AllDirectories)
                    .SelectMany(f => XElement.Load(f).Elements("card"))
                    .FirstOrDefault(c => (string)c.Attribute("gtin") == gtin);
                if (card == null)
                {
                    return null;
                }

                var cells = card.Elements("c").Select(c => c.Value).ToArray();
                string Cell(int i) => i < cells.Length ? cells[i] : "";
                bool IsBool(string value) => value == "ДА" || value == "НЕТ";
                // Шаблон F08_0201: признак окраски в колонке 18, в прежнем - в 15.
                var f08 = !IsBool(Cell(15)) && IsBool(Cell(18));
                return new XElement("product",
                    new XElement("gtin_13", gtin),
                    new XElement("name", Cell(6)),
                    new XElement("description", Cell(5)),
                    new XElement("brand", Cell(7)),
                    new XElement("manufacturer_name", Cell(8)),
                    new XElement("country_name", Cell(9)),
                    new XElement("size", Cell(f08 ? 10 : 12)),
                    new XElement("fur", Cell(14)),
                    new XElement("painted", Cell(f08 ? 18 : 15) == "ДА"),
                    new XElement("model", Cell(f08 ? 19 : 16)),
                    new XElement("color", Cell(f08 ? 20 : 17)),
                    new XElement("quality_document_number", Cell(f08 ? 22 : 27)));
            }
        }

        /// <summary>
        /// Присваивает GTIN строкам моделей и возвращает книгу с заполненной колонкой GTIN.
        /// </summary>
        private byte[] Import(string gln, string participantFolder, byte[] workbook)
        {
            var catalogueFile = Path.Combine(participantFolder, "catalogue.xml");
            var catalogue = File.Exists(catalogueFile) ? XElement.Load(catalogueFile) : new XElement("catalogue");
            var prefix = gln.Substring(0, CompanyPrefixLength);

            using (var package = new ExcelPackage(new MemoryStream(workbook)))
            {
                var sheet = package.Workbook.Worksheets[SheetName] ?? package.Workbook.Worksheets.First();
                if (sheet.Dimension != null)
                {
                    for (int row = 1; row <= sheet.Dimension.End.Row; row++)
                    {
                        var id = sheet.Cells[row, 3].Text.Trim();
                        if (!id.StartsWith(IdPrefix))
                        {
                            continue;
                        }

                        var given = sheet.Cells[row, 2].Text.Trim();
                        var card = catalogue.Elements("card").FirstOrDefault(c => given.Length > 0 && (string)c.Attribute("gtin") == given)
                                   ?? catalogue.Elements("card").FirstOrDefault(c => (string)c.Attribute("id") == id);
                        if (card == null)
                        {
                            // GTIN, присвоенный раньше этому участнику, принимается; иначе - новый.
                            var gtin = given.Length == 13 && given.StartsWith(prefix) && IsValidGtin(given) ? given : NewGtin(prefix, catalogue);
                            card = new XElement("card", new XAttribute("gtin", gtin));
                            catalogue.Add(card);
                        }

                        sheet.Cells[row, 2].Value = (string)card.Attribute("gtin");
                        card.SetAttributeValue("id", id);
                        card.ReplaceNodes(Enumerable.Range(1, sheet.Dimension.End.Column).Select(c => new XElement("c", sheet.Cells[row, c].Text)));
                    }
                }

                catalogue.Save(catalogueFile);
                File.WriteAllBytes(Path.Combine(participantFolder, "template.xlsx"), workbook);
                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Весь каталог участника в книге последней присланной формы: строки над первой строкой
        /// модели остаются, ниже - по строке на товар.
        /// </summary>
        private byte[] Export(string participantFolder)
        {
            var catalogueFile = Path.Combine(participantFolder, "catalogue.xml");
            var templateFile = Path.Combine(participantFolder, "template.xlsx");
            var cards = File.Exists(catalogueFile) ? XElement.Load(catalogueFile).Elements("card").ToList() : new System.Collections.Generic.List<XElement>();

            using (var package = File.Exists(templateFile) ? new ExcelPackage(new MemoryStream(File.ReadAllBytes(templateFile))) : new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets[SheetName] ?? package.Workbook.Worksheets.Add(SheetName);
                var firstRow = 1;
                if (sheet.Dimension != null)
                {
                    while (firstRow <= sheet.Dimension.End.Row && !sheet.Cells[firstRow, 3].Text.Trim().StartsWith(IdPrefix))
                    {
                        firstRow++;
                    }

                    if (firstRow <= sheet.Dimension.End.Row)
                    {
                        sheet.DeleteRow(firstRow, sheet.Dimension.End.Row - firstRow + 1);
                    }
                }

                var row = firstRow;
                foreach (var card in cards)
                {
                    var column = 1;
                    foreach (var cell in card.Elements("c"))
                    {
                        sheet.Cells[row, column++].Value = cell.Value;
                    }

                    row++;
                }

                return package.GetAsByteArray();
            }
        }

        private static string NewGtin(string prefix, XElement catalogue)
        {
            var itemReference = catalogue.Elements("card").Count(c => ((string)c.Attribute("gtin")).StartsWith(prefix)) + 1;
            string gtin;
            do
            {
                var digits = prefix + itemReference++.ToString().PadLeft(12 - CompanyPrefixLength, '0');
                if (digits.Length > 12)
                {
                    throw new InvalidOperationException("Исчерпаны номера товаров для префикса " + prefix);
                }

                gtin = digits + CheckDigit(digits);
            }
            while (catalogue.Elements("card").Any(c => (string)c.Attribute("gtin") == gtin));

            return gtin;
        }

        /// <summary>
        /// Контрольная цифра GS1 (mod 10): цифры справа налево с весами 3, 1, 3, ...
        /// </summary>
        private static int CheckDigit(string digits)
        {
            var sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }

            return (10 - sum % 10) % 10;
        }

        private static bool IsValidGtin(string gtin)
        {
            return gtin.All(char.IsDigit) && CheckDigit(gtin.Substring(0, gtin.Length - 1)) == gtin[gtin.Length - 1] - '0';
        }

        /// <summary>
        /// Первый вход GLN задаёт его пароль; дальше пароль должен совпадать.
        /// </summary>
        private bool SignIn(string gln, string password)
        {
            if (gln.Length != 13 || !IsValidGtin(gln) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            var accountsFile = Path.Combine(_folder, "accounts.xml");
            var accounts = File.Exists(accountsFile) ? XElement.Load(accountsFile) : new XElement("accounts");
            var account = accounts.Elements("account").FirstOrDefault(a => (string)a.Attribute("gln") == gln);
            if (account == null)
            {
                accounts.Add(new XElement("account", new XAttribute("gln", gln), new XAttribute("password", password)));
                accounts.Save(accountsFile);
                return true;
            }

            return (string)account.Attribute("password") == password;
        }

        private static bool TryGetCredentials(HttpListenerRequest request, out string gln, out string password)
        {
            gln = password = null;
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
            {
                return false;
            }

            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            var colon = pair.IndexOf(':');
            if (colon < 0)
            {
                return false;
            }

            gln = pair.Substring(0, colon);
            password = pair.Substring(colon + 1);
            return true;
        }

        private static string FileName(string path)
        {
            return Path.GetFileName(path.Substring(path.IndexOf('/') + 1));
        }
    }
}
