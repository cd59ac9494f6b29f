namespace HL7MappingApplication.ActivationWS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void ActivateCompletedEventHandler(object sender, ActivateCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void ActivateEvaluationLicenseCompletedEventHandler(object sender, ActivateEvaluationLicenseCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3062.0")]
    public delegate void ActivateWithLegacyCompletedEventHandler(object sender, ActivateWithLegacyCompletedEventArgs e);
}
