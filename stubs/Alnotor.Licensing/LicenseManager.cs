/*
 * Stand-in for LicenseManager of the maker's licensing library. The real one checks the signature of
 * the licence files in the licence folder with the maker's key. No such key exists here and none is
 * made, so no file can pass: CheckLicense finds no licence, ever, and VerifyLicense refuses every
 * file. The program then runs in demo mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Alnotor.Licensing
{
    public static class LicenseManager
    {
        /// <summary>
        /// What a licence is bound to.
        /// </summary>
        public enum DeviceType
        {
            Computer,
            RfidReader
        }

        /// <summary>
        /// The valid licences named <paramref name="licenseName"/> for the device
        /// <paramref name="deviceId"/> in <paramref name="licenseDir"/>: always none here.
        /// </summary>
        public static List<LicensingInfo> CheckLicense(string licenseDir, string deviceId, string licenseName, DeviceType type)
        {
            return new List<LicensingInfo>();
        }

        /// <summary>
        /// Whether the file is a licence with a valid signature: never here.
        /// </summary>
        public static bool VerifyLicense(string licenseFile)
        {
            return false;
        }

        /// <summary>
        /// The build time of the calling program (the time its assembly file was written), which is
        /// compared with the support date of a licence; null when the assembly has no file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime? GetAssemblyCreateTime()
        {
            var location = Assembly.GetCallingAssembly().Location;
            if (string.IsNullOrEmpty(location))
                return null;
            return File.GetLastWriteTime(location);
        }
    }
}
