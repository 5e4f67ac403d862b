/*
 * Declares license state as read-only properties, with separate flags for the main device, the
 * RFID device and the full license. It also offers operations to activate, restore, install and
 * refresh. Changed is its only notification member.
 */
using System;
using Alnotor.Licensing;
using Alnotor.Reporting;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface ILicenseService
    {
        LicensingInfo CurrentLicense { get; }

        bool IsLicensed { get; }

        string LastError { get; }

        bool IsDemo { get; }

        string DeviceId { get; }

        event EventHandler Changed;

        bool IsSomethingDemo { get; }

        bool IsReaderSetted { get; }

        /// <summary>
        /// Activate reports success only as a bool, and LastError is the interface's only member
        /// carrying error text.
        /// </summary>
        bool Activate(string activationCode);

        void RestoreLicense();

        void InstallFile();

        string RfidDeviceId { get; }

        bool IsRfidDeviceLicensed { get; }

        bool IsRfidDeviceDemo { get; }

        bool HasValidSupportDate();

        string FullId { get; }

        bool IsFullLicensed { get; }

        void Refresh();
    }
}
