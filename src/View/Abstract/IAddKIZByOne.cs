/*
 * Dialog view contract that adds one operation clearing its masked text box.
 */
using System.IO.Ports;
using System.Waf.Applications;
using System.Windows;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IAddKIZByOne : IDialogView, IView
    {
        void ClearMaskedTextbox();
    }
}
