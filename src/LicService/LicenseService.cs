namespace Alnotor.RFID.KIZ.WPF.LicService {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="licensingSoap", Namespace="http://tempuri.org/")]
    public class LicenseService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetExistedLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAvaibleLicensesOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsOEMActivationCodeOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicenseForOEMOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public LicenseService() {
            this.Url = global::Alnotor.RFID.KIZ.WPF.Properties.Settings.Default.Alnotor_RFID_KIZ_WPF_LicenseService_LicenseService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event GetExistedLicenseCompletedEventHandler GetExistedLicenseCompleted;
        
        public event GetLicenseCompletedEventHandler GetLicenseCompleted;
        
        public event GetAvaibleLicensesCompletedEventHandler GetAvaibleLicensesCompleted;
        
        public event IsOEMActivationCodeCompletedEventHandler IsOEMActivationCodeCompleted;
        
        public event GetLicenseForOEMCompletedEventHandler GetLicenseForOEMCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetExistedLicense", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetExistedLicense(string app, string deviceId) {
            object[] results = this.Invoke("GetExistedLicense", new object[] {
                        app,
                        deviceId});
            return ((string)(results[0]));
        }
        
        public void GetExistedLicenseAsync(string app, string deviceId) {
            this.GetExistedLicenseAsync(app, deviceId, null);
        }
        
        public void GetExistedLicenseAsync(string app, string deviceId, object userState) {
            if ((this.GetExistedLicenseOperationCompleted == null)) {
                this.GetExistedLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetExistedLicenseOperationCompleted);
            }
            this.InvokeAsync("GetExistedLicense", new object[] {
                        app,
                        deviceId}, this.GetExistedLicenseOperationCompleted, userState);
        }
        
        private void OnGetExistedLicenseOperationCompleted(object arg) {
            if ((this.GetExistedLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetExistedLicenseCompleted(this, new GetExistedLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLicense", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLicense(string deviceId, string activationCode) {
            object[] results = this.Invoke("GetLicense", new object[] {
                        deviceId,
                        activationCode});
            return ((string)(results[0]));
        }
        
        public void GetLicenseAsync(string deviceId, string activationCode) {
            this.GetLicenseAsync(deviceId, activationCode, null);
        }
        
        public void GetLicenseAsync(string deviceId, string activationCode, object userState) {
            if ((this.GetLicenseOperationCompleted == null)) {
                this.GetLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicenseOperationCompleted);
            }
            this.InvokeAsync("GetLicense", new object[] {
                        deviceId,
                        activationCode}, this.GetLicenseOperationCompleted, userState);
        }
        
        private void OnGetLicenseOperationCompleted(object arg) {
            if ((this.GetLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicenseCompleted(this, new GetLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAvaibleLicenses", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AppInfo[] GetAvaibleLicenses(string activationCode) {
            object[] results = this.Invoke("GetAvaibleLicenses", new object[] {
                        activationCode});
            return ((AppInfo[])(results[0]));
        }
        
        public void GetAvaibleLicensesAsync(string activationCode) {
            this.GetAvaibleLicensesAsync(activationCode, null);
        }
        
        public void GetAvaibleLicensesAsync(string activationCode, object userState) {
            if ((this.GetAvaibleLicensesOperationCompleted == null)) {
                this.GetAvaibleLicensesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAvaibleLicensesOperationCompleted);
            }
            this.InvokeAsync("GetAvaibleLicenses", new object[] {
                        activationCode}, this.GetAvaibleLicensesOperationCompleted, userState);
        }
        
        private void OnGetAvaibleLicensesOperationCompleted(object arg) {
            if ((this.GetAvaibleLicensesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAvaibleLicensesCompleted(this, new GetAvaibleLicensesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsOEMActivationCode", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsOEMActivationCode(string activationCode) {
            object[] results = this.Invoke("IsOEMActivationCode", new object[] {
                        activationCode});
            return ((bool)(results[0]));
        }
        
        public void IsOEMActivationCodeAsync(string activationCode) {
            this.IsOEMActivationCodeAsync(activationCode, null);
        }
        
        public void IsOEMActivationCodeAsync(string activationCode, object userState) {
            if ((this.IsOEMActivationCodeOperationCompleted == null)) {
                this.IsOEMActivationCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsOEMActivationCodeOperationCompleted);
            }
            this.InvokeAsync("IsOEMActivationCode", new object[] {
                        activationCode}, this.IsOEMActivationCodeOperationCompleted, userState);
        }
        
        private void OnIsOEMActivationCodeOperationCompleted(object arg) {
            if ((this.IsOEMActivationCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsOEMActivationCodeCompleted(this, new IsOEMActivationCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLicenseForOEM", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLicenseForOEM(string deviceId, string activationCode, string selectedAppId) {
            object[] results = this.Invoke("GetLicenseForOEM", new object[] {
                        deviceId,
                        activationCode,
                        selectedAppId});
            return ((string)(results[0]));
        }
        
        public void GetLicenseForOEMAsync(string deviceId, string activationCode, string selectedAppId) {
            this.GetLicenseForOEMAsync(deviceId, activationCode, selectedAppId, null);
        }
        
        public void GetLicenseForOEMAsync(string deviceId, string activationCode, string selectedAppId, object userState) {
            if ((this.GetLicenseForOEMOperationCompleted == null)) {
                this.GetLicenseForOEMOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicenseForOEMOperationCompleted);
            }
            this.InvokeAsync("GetLicenseForOEM", new object[] {
                        deviceId,
                        activationCode,
                        selectedAppId}, this.GetLicenseForOEMOperationCompleted, userState);
        }
        
        private void OnGetLicenseForOEMOperationCompleted(object arg) {
            if ((this.GetLicenseForOEMCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicenseForOEMCompleted(this, new GetLicenseForOEMCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1067.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class AppInfo {
        
        private string idField;
        
        private string displayNameField;
        
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
    }
}
