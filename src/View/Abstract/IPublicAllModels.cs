namespace Alnotor.RFID.KIZ.WPF.View.Abstract
{
    /// <summary>
    /// Picks the models to publish in GS1.
    /// </summary>
    public interface IPublicAllModels : IDialogView
    {
    }
}
