/*
 * Implements IWebServices by passing all nine arguments unchanged to the static Request.DoRequest
 * and returning its string.
 */
using SyriVik.eXplorer.Configuration;

namespace SyriVik.eXplorer.Service
{
    public class WebServices : IWebServices
    {
        public string DoRequest(string type, string url, string proxyServer, string fileName, string user, string password, bool impersonate, string boundaryHeader, byte[] bytes)
        {
            return Request.DoRequest(type, url, proxyServer, fileName, user, password, impersonate, boundaryHeader, bytes);
        }
    }
}
