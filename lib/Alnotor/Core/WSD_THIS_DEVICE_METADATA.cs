namespace Alnotor.Core
{
    /// <summary>
    /// Сведения об устройстве по WSDAPI. Программа берёт от него только сборку:
    /// дата её сборки показывается как дата сборки программы (см. RetrieveAssemblyTimestamp).
    /// </summary>
    public struct WSD_THIS_DEVICE_METADATA
    {
    }
}
