// Stands in for the product's search web service (ALServices/ALSearchWS.asmx), a server that is not here.
// It runs in the IIS stand-in host (stubs/IisHost) and hands every call on to the search engine
// Welbeza.Services.Engines.WelbezaSearch over the entity store of the tenant that the search XML names
// (SESSIONINFO TenantName). A null (or empty) return means success; any other return is the error XML.
using System.Web.Services;
using Welbeza.Services.Engines;

namespace Welbeza.StandInServices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "SearchSoap", Namespace = "http://tempuri.org/")]
    public partial class Search : WebService
    {
        [WebMethod]
        public string GetHierarchialData(string InputXML, ref string OutputXML)
        {
            return new WelbezaSearch().GetHierarchialData(InputXML, ref OutputXML);
        }

        [WebMethod]
        public string GetHierarchialDataEx(string InputXML, ref string OutputXML)
        {
            return new WelbezaSearch().GetHierarchialDataEx(InputXML, ref OutputXML);
        }

        [WebMethod]
        public string DoSearch(string InputXML, ref string OutputXML)
        {
            return new WelbezaSearch().DoSearch(InputXML, ref OutputXML);
        }
    }
}
