namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Marking documents of the data-collection terminal.
    /// </summary>
    public interface IMarkingDocumentsTsd : IDialogView
    {
    }
}
