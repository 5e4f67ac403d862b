/*
 * Application settings of the program (not of a profile). The licence web-service address is read
 * by the SOAP proxy in LicService/LicenseService.cs; by default it points at this machine, where
 * stubs/Hosts serves the licence service; App.config may set another address.
 */
namespace Alnotor.RFID.KIZ.WPF.Properties
{
    using System.Configuration;

    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("http://127.0.0.1:8765/license/LicenseService.asmx")]
        public string Alnotor_RFID_KIZ_WPF_LicenseService_LicenseService
        {
            get { return (string)this["Alnotor_RFID_KIZ_WPF_LicenseService_LicenseService"]; }
        }
    }
}
