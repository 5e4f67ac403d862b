using Alnotor.RFID.KIZ.WPF.View.Abstract;

namespace Alnotor.RFID.KIZ.WPF.View.Abstract.Marking
{
    /// <summary>
    /// Positions of a marking session.
    /// </summary>
    public interface IMarkingPositionsView : IDialogView
    {
    }
}
