namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// A question with a check box.
    /// </summary>
    public interface IMessageBoxWithCheckBoxView : IDialogView
    {
    }
}
