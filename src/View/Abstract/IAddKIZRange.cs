/*
 * Dialog view contract that also accepts a barcode string inserted from outside.
 */
using System.IO.Ports;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IAddKIZRange : IDialogView, IView
    {
        void InsertBarcode(string barcode);
    }
}
