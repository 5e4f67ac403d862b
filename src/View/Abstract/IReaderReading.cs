/*
 * Dialog exposing its Dispatcher plus Loaded and Unloaded routed events, so a caller can hook the
 * view's loading and unloading.
 */
using System.IO.Ports;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Threading;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IReaderReading : IDialogView
    {
        event RoutedEventHandler Loaded;
        event RoutedEventHandler Unloaded;
        Dispatcher Dispatcher { get; }
    }
}
