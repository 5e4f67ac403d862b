/*
 * Shows a printed report as pages in a viewer below a print button. Setting Report changes both
 * the document shown and what the button prints, and while Report is null the button does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alnotor.Reporting
{
    /// <summary>
    /// Предварительный просмотр документа по страницам и кнопка печати.
    /// </summary>
    public class ReportPreviewControl : UserControl
    {
        readonly FlowDocumentPageViewer _viewer = new FlowDocumentPageViewer();
        FlowDocumentPrintedReport _report;

        public ReportPreviewControl()
        {
            var print = new Button { Content = "Печать...", Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            print.Click += (s, e) => _report?.Print();

            var panel = new DockPanel();
            DockPanel.SetDock(print, Dock.Top);
            panel.Children.Add(print);
            panel.Children.Add(_viewer);
            Content = panel;
        }

        public FlowDocumentPrintedReport Report
        {
            get => _report;
            set
            {
                _report = value;
                // Setting Report to null also clears the viewer, so no old document stays on
                // screen.
                _viewer.Document = value?.Document;
            }
        }
    }
}
