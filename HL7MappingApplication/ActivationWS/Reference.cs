namespace HL7MappingApplication.ActivationWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// Client of the vendor's activation web service. Its address is the appSettings key
    /// "ActivationWS.ActivationService", by default the stand-in on this machine.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ActivationServiceSoap", Namespace="http://tempuri.org/")]
    public partial class ActivationService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private SendOrPostCallback ActivateOperationCompleted;

        private SendOrPostCallback ActivateEvaluationLicenseOperationCompleted;

        public ActivationService() {
            this.Url = System.Configuration.ConfigurationManager.AppSettings["ActivationWS.ActivationService"]
                ?? "http://127.0.0.1:8731/ActivationService.asmx";
        }

        public event ActivateCompletedEventHandler ActivateCompleted;

        public event ActivateEvaluationLicenseCompletedEventHandler ActivateEvaluationLicenseCompleted;

        /// <summary>Returns the activation code for a registration code.</summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Activate", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Activate(string registrationCode) {
            object[] results = this.Invoke("Activate", new object[] {
                        registrationCode});
            return ((string)(results[0]));
        }

        public void ActivateAsync(string registrationCode) {
            this.ActivateAsync(registrationCode, null);
        }

        public void ActivateAsync(string registrationCode, object userState) {
            if ((this.ActivateOperationCompleted == null)) {
                this.ActivateOperationCompleted = new SendOrPostCallback(this.OnActivateOperationCompleted);
            }
            this.InvokeAsync("Activate", new object[] {
                        registrationCode}, this.ActivateOperationCompleted, userState);
        }

        private void OnActivateOperationCompleted(object arg) {
            if ((this.ActivateCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.ActivateCompleted(this, new ActivateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>Returns the activation code of an evaluation licence for a registration code.</summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ActivateEvaluationLicense", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ActivateEvaluationLicense(string registrationCode) {
            object[] results = this.Invoke("ActivateEvaluationLicense", new object[] {
                        registrationCode});
            return ((string)(results[0]));
        }

        public void ActivateEvaluationLicenseAsync(string registrationCode) {
            this.ActivateEvaluationLicenseAsync(registrationCode, null);
        }

        public void ActivateEvaluationLicenseAsync(string registrationCode, object userState) {
            if ((this.ActivateEvaluationLicenseOperationCompleted == null)) {
                this.ActivateEvaluationLicenseOperationCompleted = new SendOrPostCallback(this.OnActivateEvaluationLicenseOperationCompleted);
            }
            this.InvokeAsync("ActivateEvaluationLicense", new object[] {
                        registrationCode}, this.ActivateEvaluationLicenseOperationCompleted, userState);
        }

        private void OnActivateEvaluationLicenseOperationCompleted(object arg) {
            if ((this.ActivateEvaluationLicenseCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.ActivateEvaluationLicenseCompleted(this, new ActivateEvaluationLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void ActivateCompletedEventHandler(object sender, ActivateCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void ActivateEvaluationLicenseCompletedEventHandler(object sender, ActivateEvaluationLicenseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void ActivateWithLegacyCompletedEventHandler(object sender, ActivateWithLegacyCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ActivateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ActivateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ActivateEvaluationLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ActivateEvaluationLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ActivateWithLegacyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {

        private object[] results;

        internal ActivateWithLegacyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
