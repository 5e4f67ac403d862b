/*
 * Wraps the GS1 HTTP service. Every public call goes through Send, which builds the address from
 * GS1ServiceUrl plus a relative method path, adds Basic credentials made from the GLN and
 * password, writes a body if one is given, and returns the response. An upload posts an xlsx file,
 * and the file's name without its extension names the job. The two download calls first wait
 * SleepBeforeDownload milliseconds, then save the import or export result to a file through
 * Download, which reports a 404 as false. Only Test absorbs other WebExceptions; the other calls
 * pass them on to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Alnotor.Core;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Клиент сервиса GS1 по HTTP (адрес - GS1ServiceUrl). Вход - заголовок Authorization: Basic
    /// с GLN и паролем. Методы: GET test; POST import/{имя} (тело - xlsx); GET import/{имя}
    /// (результат, 404 - ещё нет); POST export (ответ - имя файла выгрузки); GET export/{имя}.
    /// </summary>
    public class GS1IOLowLevelInteractionService : IGs1LowLevelInteractionService
    {
        private const string XlsxContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        private readonly IExchangeSettings _settings;

        public GS1IOLowLevelInteractionService(IExchangeSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// This is in milliseconds and is handed to Thread.Sleep before each download. The default
        /// of 0 only yields the thread, and -1 would block forever.
        /// </summary>
        public int SleepBeforeDownload { get; set; }

        public bool Test(string gln, string password)
        {
            try
            {
                // The response is disposed at once. Reaching this body means the server answered
                // with a success status, because GetResponse throws WebException for error
                // statuses.
                using (Send("test", "GET", gln, password, null, null))
                {
                    return true;
                }
            }
            catch (WebException)
            {
                // Недоступен сервис или не подошёл вход: вызывающий повторяет проверку.
                return false;
            }
        }

        public bool UploadImport(string gln, string password, string pathToExportFile)
        {
            // The job name for "models.xlsx" is "models". It is escaped so that spaces or slashes
            // cannot change the path; for example, "a b" becomes "a%20b".
            var name = Path.GetFileNameWithoutExtension(pathToExportFile);
            using (Send("import/" + Uri.EscapeDataString(name), "POST", gln, password, File.ReadAllBytes(pathToExportFile), XlsxContentType))
            {
                return true;
            }
        }

        public bool DownloadImport(string gln, string password, string fileName, string pathToImportFile, ILog log)
        {
            // The wait runs before every attempt, so a caller that polls until true pays
            // SleepBeforeDownload on each try.
            Thread.Sleep(SleepBeforeDownload);
            var ok = Download("import/" + Uri.EscapeDataString(fileName), gln, password, pathToImportFile);
            if (!ok)
            {
                log.Write($"GS1: результат обработки файла {fileName} ещё не готов");
            }

            return ok;
        }

        public string RequestExportAndReturnFileName(string gln, string password)
        {
            // The body is an empty array, not null, so the POST goes out with Content-Length 0 and
            // content type application/octet-stream. The reply is trimmed so that a trailing
            // newline does not end up in the name later passed to DownloadExport.
            using (var response = Send("export", "POST", gln, password, new byte[0], null))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd().Trim();
            }
        }

        public bool DownloadExport(string gln, string password, string fileName, string pathToImportFile)
        {
            Thread.Sleep(SleepBeforeDownload);
            return Download("export/" + Uri.EscapeDataString(fileName), gln, password, pathToImportFile);
        }

        private bool Download(string method, string gln, string password, string destination)
        {
            try
            {
                // The destination file is created only after a successful response, so a 404
                // leaves any existing file untouched. Once the response arrives, an existing file
                // is overwritten.
                using (var response = Send(method, "GET", gln, password, null, null))
                using (var file = File.Create(destination))
                {
                    response.GetResponseStream().CopyTo(file);
                    return true;
                }
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // Only 404 means the result is not ready. Any other WebException, including one
                // with no response at all, propagates.
                return false;
            }
        }

        private HttpWebResponse Send(string method, string verb, string gln, string password, byte[] body, string contentType)
        {
            var serviceUrl = _settings.GS1ServiceUrl ?? "";
            // The trailing slash makes the method path append rather than replace the last
            // segment: base path /svc/gs1 with "test" resolves to /svc/gs1/test instead of
            // /svc/test.
            var address = new Uri(new Uri(serviceUrl.EndsWith("/") ? serviceUrl : serviceUrl + "/"), method);
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = verb;
            // The header is "gln:password" encoded as UTF-8, then Base64. For example, GLN "123"
            // with password "x" gives "Basic MTIzOng=".
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(gln + ":" + password));
            if (body != null)
            {
                request.ContentType = contentType ?? "application/octet-stream";
                // The length is declared before the request stream is opened, and exactly
                // body.Length bytes are then written, as HttpWebRequest requires.
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            return (HttpWebResponse)request.GetResponse();
        }
    }
}
