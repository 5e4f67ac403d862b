/*
 * The event arguments of the asynchronous calls of the SOAP proxy in LicenseService.cs (their
 * delegates stand in Reference3.cs), in the form the proxy generator writes them.
 */
namespace Alnotor.RFID.KIZ.WPF.LicService
{
    using System;
    using System.ComponentModel;

    public class GetExistedLicenseCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetExistedLicenseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }

    public class GetLicenseCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetLicenseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }

    public class GetAvaibleLicensesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetAvaibleLicensesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public AppInfo[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (AppInfo[])this.results[0];
            }
        }
    }

    public class IsOEMActivationCodeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal IsOEMActivationCodeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public bool Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (bool)this.results[0];
            }
        }
    }

    public class GetLicenseForOEMCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetLicenseForOEMCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
