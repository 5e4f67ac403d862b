/*
 * Printable dialog view whose layout is saved to a string and loaded back from one.
 */
using System.IO.Ports;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IAddToWarehouse : IDialogView, IPrintableView
    {
        string SaveView();

        void LoadView(string view);
    }
}
