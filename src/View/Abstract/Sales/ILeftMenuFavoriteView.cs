using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Sales
{
    /// <summary>
    /// Left menu with the recent and favourite documents.
    /// </summary>
    public interface ILeftMenuFavoriteView : IView
    {
    }
}
