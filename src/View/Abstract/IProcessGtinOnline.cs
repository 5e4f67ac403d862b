/*
 * Dialog exposing its WPF Dispatcher, load state and title, so callers can marshal work onto its
 * UI thread.
 */
using System.IO.Ports;
using System.Waf.Applications;
using System.Windows.Threading;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IProcessGtinOnline : IDialogView
    {
        Dispatcher Dispatcher { get; }

        bool IsLoaded { get; }

        string Title { get; set; }
    }
}
