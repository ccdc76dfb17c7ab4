// Part 011's web method of the infrastructure service proxy (generated style).
namespace Welbeza.WebServices.SolreVo {
    using System.Web.Services;
    using System.Web.Services.Protocols;

    public partial class InfrastructureService {

        /// <summary>
        /// Invoke returns the return value at index 0 and the ref parameter at index 1. The
        /// caller's NextID is also sent in the request, and is then overwritten with the value the
        /// service sends back.
        /// </summary>
        [System.Web.Services.Protocols.SoapHeaderAttribute("ALServiceHeaderValue")]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetNextIDInSeries", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetNextIDInSeries(string SeriesName, ref string NextID) {
            object[] results = this.Invoke("GetNextIDInSeries", new object[] {
                        SeriesName,
                        NextID});
            NextID = ((string)(results[1]));
            return ((string)(results[0]));
        }
    }
}
