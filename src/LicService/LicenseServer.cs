/*
 * The program's client of the licence server. It goes through the SOAP proxy beside it
 * (LicService/LicenseService.cs), whose address is the application setting
 * Alnotor_RFID_KIZ_WPF_LicenseService_LicenseService. It stands in namespace Alnotor.Licensing, which
 * Services/LicenseService.cs imports, in place of the client the maker's licensing library held.
 */
using System.IO;
using System.Linq;
using Alnotor.RFID.KIZ.WPF.LicService;

namespace Alnotor.Licensing
{
    public class LicenseServer
    {
        /// <summary>
        /// The ids of the licence types the activation code is for (e.g. "MEX-KIZ-A"); empty for an
        /// unknown code.
        /// </summary>
        public string[] GetLictypes(string activationCode)
        {
            using (var service = new LicenseService())
            {
                var apps = service.GetAvaibleLicenses(activationCode) ?? new AppInfo[0];
                return apps.Select(x => x.ID).ToArray();
            }
        }

        /// <summary>
        /// Activates the code for the device and returns the licence file text; empty when the
        /// server gives none. A reader licence passes "deviceId;readerId" as the device.
        /// </summary>
        public string GetLicense(string deviceId, string activationCode)
        {
            using (var service = new LicenseService())
                return service.GetLicense(deviceId, activationCode);
        }

        /// <summary>
        /// Asks the server again for the licence it issued to the device and saves it into the
        /// platform licence folder; false when the server knows no such licence.
        /// </summary>
        public bool RestoreExistedLicense(string licenseName, string deviceId)
        {
            string license;
            using (var service = new LicenseService())
                license = service.GetExistedLicense(licenseName, deviceId);

            if (string.IsNullOrEmpty(license))
                return false;

            var fileName = Path.Combine(FolderInfo.GetPlatformLicenseDir(), GetNameForLicense(deviceId, licenseName));
            File.WriteAllText(fileName, license);
            return true;
        }

        /// <summary>
        /// The file name of the licence of a program on a device, e.g. "Name_KIZ-ABC-4600000000000.xml";
        /// characters a file name cannot hold become '_'.
        /// </summary>
        public static string GetNameForLicense(string deviceId, string licenseName)
        {
            var name = licenseName + "_" + deviceId;
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name + ".xml";
        }
    }
}
