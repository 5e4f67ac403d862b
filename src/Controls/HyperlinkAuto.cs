/*
 * Hyperlink that handles its own RequestNavigate by starting a process for the link's absolute
 * URI, so the link opens outside WPF navigation.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using Alnotor.Reporting;

namespace Alnotor.RFID.KIZ.WPF.Controls
{
    public class HyperlinkAuto : Hyperlink
    {
        public HyperlinkAuto()
        {
            this.RequestNavigate += HyperlinkAuto_RequestNavigate;
        }

        private void HyperlinkAuto_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled keeps it from reaching an outer navigation host.
            e.Handled = true;
        }
    }
}
