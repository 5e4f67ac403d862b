using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// Register of the sales.
    /// </summary>
    public interface ISalesReestrView : IView
    {
    }
}
