/*
 * Stand-in for CrashReporter.NET's ReportCrash: instead of mailing the report it writes it into a
 * new folder CrashReports\<date and time> beside the first attachment (the program attaches its log
 * file first, so the reports land in the program's Logs folder); with no attachment, under
 * <local application data>\<program name>\CrashReports. The folder holds report.txt (the date, the
 * user id, the addresses the mail would have gone from and to, and the exception with its stack
 * trace) and a copy of each attachment. An attachment that cannot be copied (e.g. a database file
 * still open) is named in the report with the reason. No dialog is shown and nothing is sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CrashReporterDotNET
{
    /// <summary>
    /// Writes a crash report.
    /// </summary>
    public class ReportCrash
    {
        private readonly List<string> attachments = new List<string>();

        public string FromEmail { get; set; }

        public string ToEmail { get; set; }

        public string SmtpHost { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Kept for the mail; never written into the report.
        /// </summary>
        public string Password { get; set; }

        public bool EnableSSL { get; set; }

        /// <summary>
        /// Sending to the analysis service; there is none here.
        /// </summary>
        public bool AnalyzeWithDoctorDump { get; set; }

        /// <summary>
        /// The culture the report's date is written in.
        /// </summary>
        public CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// Who the report comes from.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Adds a file to copy along with the report.
        /// </summary>
        public void AddAttachment(string fileName)
        {
            attachments.Add(fileName);
        }

        /// <summary>
        /// Writes the report of the exception and copies the attachments beside it.
        /// </summary>
        public void Send(Exception exception)
        {
            DateTime now = DateTime.Now;
            string baseFolder = attachments.Count > 0
                ? Path.GetDirectoryName(Path.GetFullPath(attachments[0]))
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));
            string reportFolder = Path.Combine(baseFolder, "CrashReports", now.ToString("yyyy-MM-dd_HH-mm-ss-fff", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(reportFolder);

            var report = new StringBuilder();
            report.AppendLine("Дата: " + now.ToString(CurrentCulture));
            report.AppendLine("Пользователь: " + UserId);
            report.AppendLine("Отправитель: " + FromEmail);
            report.AppendLine("Получатель: " + ToEmail);
            report.AppendLine("Почтовый сервер: " + SmtpHost + ":" + Port);
            report.AppendLine("Вложения:");
            foreach (string attachment in attachments)
            {
                try
                {
                    File.Copy(attachment, Path.Combine(reportFolder, Path.GetFileName(attachment)));
                    report.AppendLine("    " + attachment);
                }
                catch (Exception copyError)
                {
                    report.AppendLine("    " + attachment + " (не скопирован: " + copyError.Message + ")");
                }
            }

            report.AppendLine();
            report.AppendLine("Ошибка:");
            report.AppendLine(exception?.ToString());
            File.WriteAllText(Path.Combine(reportFolder, "report.txt"), report.ToString(), Encoding.UTF8);
        }
    }
}
