/*
 * Declares a single request method whose parameters carry the action, URL, proxy, credentials and
 * upload data.
 */
namespace SyriVik.eXplorer.Service
{
  public interface IWebServices
  {
    string DoRequest(string action, string requestUrl, string proxyServerAndPort, string fileName, string proxyUsername, string proxyPassword, bool useServiceCredentials, string boundaryHeader, byte[] bytes);
  }
}
