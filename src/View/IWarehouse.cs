using System.Waf.Applications;
using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View
{
    /// <summary>
    /// Warehouse stock screen.
    /// </summary>
    public interface IWarehouse : IView, IPrintableView
    {
    }
}
