using System.Web.Services;

namespace TordaDor
{
    /// <summary>
    /// The web site's entry point for new leads.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class Service : WebService
    {
        [WebMethod]
        public bool AddLead(RequestData leadRoot, string dealerTitle, int subsidiary)
        {
            return new NetSuiteService().CreateNetSuiteLead(leadRoot, dealerTitle, subsidiary);
        }
    }
}
