// The ALServiceHeader SOAP header that the product's service proxies send (session, user, tenant, language),
// as the stand-in services read it.
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Welbeza.StandInServices
{
    [XmlRoot("ALServiceHeader", Namespace = "http://tempuri.org/")]
    [XmlType("ALServiceHeader", Namespace = "http://tempuri.org/")]
    public class ALServiceHeader : SoapHeader
    {
        public ulong SessionID;
        public ulong UserID;
        public string TenantName;
        public string Language;
    }
}
