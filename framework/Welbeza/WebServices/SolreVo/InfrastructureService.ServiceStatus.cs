// The IsServiceRunning web method of the infrastructure service proxy, called by part 004 (DAM check-in).
namespace Welbeza.WebServices.SolreVo {
    using System.Web.Services.Protocols;

    public partial class InfrastructureService {

        /// <summary>
        /// There are no out or ref parameters, so the reply array holds only the return value. A
        /// SOAP fault or a transport failure surfaces as an exception from Invoke, not as false.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IsServiceRunning", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsServiceRunning(string ServiceName) {
            object[] results = this.Invoke("IsServiceRunning", new object[] {
                        ServiceName});
            return ((bool)(results[0]));
        }
    }
}
