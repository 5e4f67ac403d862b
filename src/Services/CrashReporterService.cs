/*
 * Runs work so that any exception becomes an emailed crash report instead of propagating, and
 * builds that report. CrashTransaction wraps an action and hands any exception to ReportCrash.
 * ReportCrash configures a CrashReporterDotNET sender, attaches the application log and, when a
 * profile is set, the database file. It then tags the report with the configured GLN values and
 * sends it.
 */
using System;
using System.Globalization;
using System.IO;
using Alnotor.Core;
using CrashReporterDotNET;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public static class CrashReporterService
    {
        /// <summary>
        /// Any exception is reported and then swallowed, so the caller carries on as if the action
        /// had finished.
        /// </summary>
        public static void CrashTransaction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                ReportCrash(exception);
            }
        }

        public static void ReportCrash(Exception exception)
        {
            var reporter = new ReportCrash()
            {
                FromEmail = "crash-reports@mail.example",
                ToEmail = "support@mail.example",
                SmtpHost = "smtp.gmail.com",
                Port = 587,
                UserName = "crash-reports@mail.example",
                Password = "<SMTP_PASSWORD>",
                EnableSSL = true,
                AnalyzeWithDoctorDump = false,
                CurrentCulture = new CultureInfo("ru-RU")
            };
            if (File.Exists(SingletonBase<KIZApp>.Instance.LogFile))
            {
                reporter.AddAttachment(SingletonBase<KIZApp>.Instance.LogFile);
            }
            if (!string.IsNullOrEmpty(SingletonBase<KIZApp>.Instance.Profile) &&
                File.Exists(SingletonBase<KIZApp>.Instance.DatabaseFile))
            {
                reporter.AddAttachment(SingletonBase<KIZApp>.Instance.DatabaseFile);
            }
            // Reading settings may throw; the empty catch lets the report go out without a UserId
            // rather than fail.
            try
            {
                string gln = ConfigBase<KIZSettings>.Instance.GLN == null ? "null" : ConfigBase<KIZSettings>.Instance.GLN;
                string glnMarking = ConfigBase<KIZSettings>.Instance.GLNForMarking == null ? "null" : ConfigBase<KIZSettings>.Instance.GLNForMarking;
                reporter.UserId = $"GLN = {gln} GLN_Mark = {glnMarking}";
            }
            catch (Exception)
            {
            }
            reporter.Send(exception);
        }
    }
}
