using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Moves
{
    /// <summary>
    /// A wholesale shipment.
    /// </summary>
    public interface IMovesDocumentView : IView
    {
    }
}
