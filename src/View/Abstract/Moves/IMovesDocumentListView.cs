using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Moves
{
    /// <summary>
    /// List of the wholesale shipments.
    /// </summary>
    public interface IMovesDocumentListView : IView
    {
    }
}
