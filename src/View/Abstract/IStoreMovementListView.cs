using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// List of the movement documents.
    /// </summary>
    public interface IStoreMovementListView : IView
    {
    }
}
