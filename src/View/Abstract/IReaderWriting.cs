/*
 * Dialog whose single added member is its Dispatcher, used for running work on its UI thread.
 */
using System.IO.Ports;
using System.Waf.Applications;
using System.Windows.Threading;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IReaderWriting : IDialogView
    {
        Dispatcher Dispatcher { get; }
    }
}
