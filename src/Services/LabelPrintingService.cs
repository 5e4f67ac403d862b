/*
 * Builds a report from a sequence of objects through the flow-document template at the given path.
 * The report is then shown in a modal preview dialog through the injected content service, or
 * printed directly. A third variant prints with caller-supplied print arguments and returns what
 * the report's PrintArgs call gives back.
 */
using System.Collections.Generic;
using System.Linq;


using Alnotor.Reporting;
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.Services
{
   public class LabelPrintingService: ILabelPrintingService, ILabelPrintingServiceArgs
   {
      readonly IShowContentService _showContentService;

      public LabelPrintingService(IShowContentService showContentService)
      {
         _showContentService = showContentService;
      }

      public void Preview(IEnumerable<object> source, string pathToTemplate)
      {
         // The source is turned into an array before the report is built, so a lazy sequence is
         // enumerated once, here.
         var report = new FlowDocumentReportTemplateDescriptor(pathToTemplate)
            .ReportTemplate.BuildAndPrepareReports(source.ToArray());

         var reportPreviewControl = new ReportPreviewControl();
         reportPreviewControl.Report = report;

         _showContentService.ShowDialog(reportPreviewControl, "Печать: Предварительный просмотр");
      }

      public void Print(IEnumerable<object> source, string pathToTemplate)
      {
         new FlowDocumentReportTemplateDescriptor(pathToTemplate).
            ReportTemplate.BuildAndPrepareReports(source.ToArray()).Print();
      }

      /// <summary>
      /// The template is loaded again on every call, as in the other two methods.
      /// </summary>
      public PrintArgs Print(IEnumerable<object> source, string pathToTemplate, PrintArgs  args)
      {
         return new FlowDocumentReportTemplateDescriptor(pathToTemplate).
            ReportTemplate.BuildAndPrepareReports(source.ToArray()).PrintArgs(args);
      }
   }
}
