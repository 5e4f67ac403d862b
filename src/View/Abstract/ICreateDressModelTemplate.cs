namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Editor of a model template.
    /// </summary>
    public interface ICreateDressModelTemplate : IDialogView
    {
    }
}
