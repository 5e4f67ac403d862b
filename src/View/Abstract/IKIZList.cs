/*
 * Printable list view that can refresh itself and can save or restore its grid layout as a string.
 */
using System.IO.Ports;
using System.Waf.Applications;
using System.Windows.Controls;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    public interface IKIZList : IView, IPrintableView
    {
        void RefreshList();
        void LoadView(string warehouseGridView);
        string SaveView();
    }
}
