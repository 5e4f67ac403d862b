using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// A sale return document.
    /// </summary>
    public interface ISalesReturnDocument : IView
    {
    }
}
