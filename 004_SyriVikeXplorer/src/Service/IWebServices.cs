namespace SyriVik.eXplorer.Service
{
  public interface IWebServices
  {
    /// <summary>
    /// Has the same parameters as Request.DoRequest, so implementations can pass them straight
    /// through.
    /// </summary>
    string DoRequest(string type, string url, string proxyServer, string fileName, string user, string password, bool impersonate, string boundaryHeader, byte[] bytes);
  }
}
