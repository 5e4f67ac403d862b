using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications.Services;
using Alnotor.Reporting;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;

namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    /// <summary>
    /// Prints one label per item with a label template: the one chosen in the menu, or else the
    /// first template found.
    /// </summary>
    public static class PrintLabelHelper
    {
        /// <param name="commandParameter">the template (FlowDocumentReportTemplateDescriptor) or null</param>
        /// <param name="items">the label data</param>
        /// <param name="preview">show the labels first; without it they go to the printer of the
        /// print settings at once</param>
        public static void PrintAllLabels(object commandParameter, IEnumerable<IPrintLabelData> items, bool preview = true)
        {
            var messageService = ViewModelLocator.Instance.GetInstance<IMessageService>();
            var template = commandParameter as FlowDocumentReportTemplateDescriptor
                           ?? KIZApp.Instance.ScanForTemplates().FirstOrDefault();
            if (template == null)
            {
                messageService.ShowError("Не найден ни один шаблон этикетки.");
                return;
            }

            var source = items.Cast<object>().ToArray();
            if (source.Length == 0)
                return;

            try
            {
                var printingService = ViewModelLocator.Instance.GetInstance<ILabelPrintingService>();
                if (preview)
                {
                    printingService.Preview(source, template.FileName);
                }
                else
                {
                    var settings = KIZSettings.Instance;
                    var args = string.IsNullOrEmpty(settings.PrinterName)
                        ? null
                        : new PrintArgs
                        {
                            Name = settings.PrintSettings,
                            ServerName = settings.PrintServerName,
                            PrinterName = settings.PrinterName,
                            PrintTicketXml = settings.PrintTicketXml
                        };
                    ((ILabelPrintingServiceArgs)printingService).Print(source, template.FileName, args);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Печать этикеток", ex);
                messageService.ShowError("Ошибка печати этикеток: " + ex.Message);
            }
        }
    }
}
