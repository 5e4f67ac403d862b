using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// A retail sale document.
    /// </summary>
    public interface INewSalesDocument : IView
    {
    }
}
