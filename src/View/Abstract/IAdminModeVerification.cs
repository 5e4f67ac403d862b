namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Dialog that asks for the administrator password and shows the agreement.
    /// </summary>
    public interface IAdminModeVerification : IDialogView
    {
    }
}
