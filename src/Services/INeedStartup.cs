namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// A service that is created when the container starts (ViewModelLocator.OnStartup), so that
    /// it can begin its own work, such as the background exchange.
    /// </summary>
    public interface INeedStartup
    {
    }
}
