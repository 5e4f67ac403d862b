using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// A list with search and adding.
    /// </summary>
    public interface IListViewEdit : IView
    {
    }
}
