using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// Register of the sale returns.
    /// </summary>
    public interface ISalesReturnReestrView : IView
    {
    }
}
