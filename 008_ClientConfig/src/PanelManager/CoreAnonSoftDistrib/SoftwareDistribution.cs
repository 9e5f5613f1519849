namespace PanelManager.CoreAnonSoftDistrib {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SoftwareDistributionSoap", Namespace="http://tempuri.org/")]
    public partial class SoftwareDistribution : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback CoreFQDNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListAvailableScriptsOperationCompleted;
        
        private System.Threading.SendOrPostCallback SynchronizeDirectoryWithDbOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public SoftwareDistribution() {
            this.Url = global::PanelManager.Properties.Settings.Default.PanelManager_CoreAnonSoftDistrib_SoftwareDistribution;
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
        
        /// <remarks/>
        public event CoreFQDNameCompletedEventHandler CoreFQDNameCompleted;
        
        /// <remarks/>
        public event ListAvailableScriptsCompletedEventHandler ListAvailableScriptsCompleted;
        
        /// <remarks/>
        public event SynchronizeDirectoryWithDbCompletedEventHandler SynchronizeDirectoryWithDbCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CoreFQDName", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CoreFQDName() {
            object[] results = this.Invoke("CoreFQDName", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CoreFQDNameAsync() {
            this.CoreFQDNameAsync(null);
        }
        
        /// <remarks/>
        public void CoreFQDNameAsync(object userState) {
            if ((this.CoreFQDNameOperationCompleted == null)) {
                this.CoreFQDNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCoreFQDNameOperationCompleted);
            }
            this.InvokeAsync("CoreFQDName", new object[0], this.CoreFQDNameOperationCompleted, userState);
        }
        
        private void OnCoreFQDNameOperationCompleted(object arg) {
            if ((this.CoreFQDNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CoreFQDNameCompleted(this, new CoreFQDNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ListAvailableScripts", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] ListAvailableScripts(int consoleUserIdn, bool showOsd) {
            object[] results = this.Invoke("ListAvailableScripts", new object[] {
                        consoleUserIdn,
                        showOsd});
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void ListAvailableScriptsAsync(int consoleUserIdn, bool showOsd) {
            this.ListAvailableScriptsAsync(consoleUserIdn, showOsd, null);
        }
        
        /// <remarks/>
        public void ListAvailableScriptsAsync(int consoleUserIdn, bool showOsd, object userState) {
            if ((this.ListAvailableScriptsOperationCompleted == null)) {
                this.ListAvailableScriptsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListAvailableScriptsOperationCompleted);
            }
            this.InvokeAsync("ListAvailableScripts", new object[] {
                        consoleUserIdn,
                        showOsd}, this.ListAvailableScriptsOperationCompleted, userState);
        }
        
        private void OnListAvailableScriptsOperationCompleted(object arg) {
            if ((this.ListAvailableScriptsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListAvailableScriptsCompleted(this, new ListAvailableScriptsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SynchronizeDirectoryWithDb", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SynchronizeDirectoryWithDb() {
            this.Invoke("SynchronizeDirectoryWithDb", new object[0]);
        }
        
        /// <remarks/>
        public void SynchronizeDirectoryWithDbAsync() {
            this.SynchronizeDirectoryWithDbAsync(null);
        }
        
        /// <remarks/>
        public void SynchronizeDirectoryWithDbAsync(object userState) {
            if ((this.SynchronizeDirectoryWithDbOperationCompleted == null)) {
                this.SynchronizeDirectoryWithDbOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSynchronizeDirectoryWithDbOperationCompleted);
            }
            this.InvokeAsync("SynchronizeDirectoryWithDb", new object[0], this.SynchronizeDirectoryWithDbOperationCompleted, userState);
        }
        
        private void OnSynchronizeDirectoryWithDbOperationCompleted(object arg) {
            if ((this.SynchronizeDirectoryWithDbCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SynchronizeDirectoryWithDbCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CoreFQDNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CoreFQDNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ListAvailableScriptsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal ListAvailableScriptsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string[])(this.results[0]));
            }
        }
    }
}
