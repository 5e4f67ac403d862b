using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// Sales workspace.
    /// </summary>
    public interface ISalesView : IView
    {
    }
}
