using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Waf.Applications.Services;
using System.Windows.Controls;
using Alnotor.Core;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using GalaSoft.MvvmLight.Command;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Export of a marking session to the XML of the marking system, and the menu of label
    /// templates of the marking screens.
    /// </summary>
    public static class MarkingHelper
    {
        /// <summary>
        /// A GTIN received less than this time ago may not have reached the marking system yet.
        /// </summary>
        private static readonly TimeSpan GtinDeliveryTime = TimeSpan.FromDays(1);

        /// <summary>
        /// Writes the session into the export folder and returns the file; null when there is
        /// nothing to write or no GLN for marking.
        /// </summary>
        public static string ExportXml(MarkingSession session)
        {
            if (session == null || session.RowCount == 0)
                return null;

            string gln;
            if (!GlnHelper.TryGetGlnForMarking(out gln))
                return null;

            var exportService = ViewModelLocator.Instance.GetInstance<IExportService>();
            return exportService.Export(gln, KIZApp.Instance.ExportTemplatesFolder, KIZApp.Instance.PathToExport, session);
        }

        public static void ExportXmlAndOpenFile(MarkingSession session)
        {
            var messageService = ViewModelLocator.Instance.GetInstance<IMessageService>();
            try
            {
                var file = ExportXml(session);
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    messageService.ShowWarning("Документ не выгружен: в нём нет позиций или не задан GLN для системы Маркировка.");
                    return;
                }
                Process.Start(file);
            }
            catch (Exception ex)
            {
                Log.Write("Выгрузка документа маркировки в XML", ex);
                messageService.ShowError("Ошибка выгрузки документа: " + ex.Message);
            }
        }

        /// <summary>
        /// True when the session can be sent now: none of its models got its GTIN from GS1 within
        /// the last day, or the user wants to send it anyway.
        /// </summary>
        public static bool GtinWasNewButUserWantSendNowMarkingDocument(MarkingSession session)
        {
            if (session == null)
                return false;

            var models = session.MarkingItems.Select(x => x.DressModel).Where(x => x != null).ToList();
            var database = ViewModelLocator.Instance.GetInstance<IDatabase>();
            var newModels = database.GS1ExchangeTasks
                .Where(t => t.Status == GS1ExchangeTask.Statuses.OK && DateTime.Now - t.CreationTime < GtinDeliveryTime)
                .SelectMany(t => t.DressModels)
                .Where(models.Contains)
                .Distinct()
                .ToList();
            if (newModels.Count == 0)
                return true;

            var names = string.Join(Environment.NewLine, newModels.Select(x => x.GTIN + " " + x.FullName));
            return ViewModelLocator.Instance.GetInstance<IMessageService>().ShowYesNoQuestion(
                "GTIN этих моделей получены из GS1 меньше суток назад и могут быть ещё неизвестны системе Маркировка:"
                + Environment.NewLine + names + Environment.NewLine + "Отправить документ сейчас?");
        }

        /// <summary>
        /// A menu item for each label template; the template is the command's parameter.
        /// </summary>
        public static List<MenuItem> GetPrintingLabelsList(Action<object> print, Func<object, bool> canPrint)
        {
            var command = new RelayCommand<object>(print, canPrint);
            return KIZApp.Instance.ScanForTemplates()
                .Select(t => new MenuItem { Header = t.Name, Command = command, CommandParameter = t })
                .ToList();
        }
    }
}
