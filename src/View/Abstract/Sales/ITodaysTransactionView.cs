using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// Positions sold on a day.
    /// </summary>
    public interface ITodaysTransactionView : IView
    {
    }
}
