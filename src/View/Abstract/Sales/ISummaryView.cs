using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// Summary of the sales.
    /// </summary>
    public interface ISummaryView : IView
    {
    }
}
