namespace SyriVik.eXplorer.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Text;
  using Microsoft.Win32;

  /// <summary>
  /// Holds no state: every member is static, and each request builds and disposes its own
  /// WebClient.
  /// </summary>
  public class Request
  {
    /// <summary>
    /// Does the request.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="destination">The destination.</param>
    /// <param name="proxyServer">The proxy server.</param>
    /// <param name="file">The file.</param>
    /// <param name="user">The user.</param>
    /// <param name="password">The password.</param>
    /// <param name="impersonate">if set to <c>true</c> [impersonate].</param>
    /// <param name="boundaryHeader">The boundary header.</param>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    /// <exception cref="System.Exception">Bad web request type:  + type</exception>
    public static string DoRequest(string type, string destination, string proxyServer = "", string file = "", string user = "", string password = "", bool impersonate = false, string boundaryHeader = "", byte[] data = null)
    {
      // Lowercasing lets callers pass "Upload" or "REQUEST". A null or blank type is left as it is
      // and reaches SendRequest's default branch, which throws.
      if (!string.IsNullOrWhiteSpace(type))
      {
        type = type.ToLower();
      }

      // A password of at least 48 characters that begins with "EAAA" is taken as CryptoHelper
      // output and decrypted; any other value is passed on unchanged as plain text.
      if (!String.IsNullOrEmpty(password) && password.Length >= 48 && password.StartsWith("EAAA"))
      {
        password = CryptoHelper.DecryptStringAES(password);
      }

      try
      {
        using (WebClient client = BuildWebClient(false, user, password, proxyServer, impersonate))
        {
          byte[] bytes = SendRequest(type, destination, file, data, boundaryHeader, client);
          // The response body is decoded as UTF-8. For "downloadfile" SendRequest returns an empty
          // array, so the result is "".
          return Encoding.UTF8.GetString(bytes);
        }
      }
      catch (Exception ex)
      {
        if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password))
        {
          if (user.IndexOf("\\") > 0)
          {
            try
            {
              using (WebClient client = BuildWebClient(true, user, password, proxyServer, impersonate))
              {
                byte[] bytes = SendRequest(type, destination, file, data, boundaryHeader, client);
                return Encoding.UTF8.GetString(bytes);
              }
            }
            catch (Exception ex2)
            {
              throw ex2;
            }
          }
          else
          {
            throw ex;
          }
        }
        else
        {
          throw ex;
        }
      }
    }

    /// <summary>
    /// Follows the same flow as DoRequest, including the domain retry, but returns the raw response
    /// bytes instead of a UTF-8 string.
    /// </summary>
    public static byte[] DoRequestBytes(string type, string destination, string proxyServer = "", string file = "", string user = "", string password = "", bool impersonate = false, string boundaryHeader = "", byte[] data = null)
    {
      if (!string.IsNullOrWhiteSpace(type))
      {
        type = type.ToLower();
      }

      if (!String.IsNullOrEmpty(password) && password.Length >= 48 && password.StartsWith("EAAA"))
      {
        password = CryptoHelper.DecryptStringAES(password);
      }

      try
      {
        using (WebClient client = BuildWebClient(false, user, password, proxyServer, impersonate))
        {
          return SendRequest(type, destination, file, data, boundaryHeader, client);
        }
      }
      catch (Exception ex)
      {
        if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password))
        {
          if (user.IndexOf("\\") > 0)
          {
            try
            {
              using (WebClient client = BuildWebClient(true, user, password, proxyServer, impersonate))
              {
                return SendRequest(type, destination, file, data, boundaryHeader, client);
              }
            }
            catch (Exception ex2)
            {
              throw ex2;
            }
          }
          else
          {
            throw ex;
          }
        }
        else
        {
          throw ex;
        }
      }
    }

    /// <summary>
    /// Maps the lowercased type to one WebClient call against destination, which must be an
    /// absolute URI or the Uri constructor throws.
    /// </summary>
    private static byte[] SendRequest(string type, string destination, string file, byte[] data, string boundaryHeader, WebClient client)
    {
      byte[] bytes = null;
      switch (type)
      {
        case "uploaddata":
          // For "uploaddata" the content type carries the multipart boundary built by GetAllBytes,
          // so the server can split the body.
          client.Headers.Add("Content-type", boundaryHeader);
          bytes = client.UploadData(new Uri(destination, UriKind.Absolute), "POST", data);
          break;
        case "upload":
          bytes = client.UploadFile(new Uri(destination, UriKind.Absolute), file);
          break;
        case "request":
          bytes = client.DownloadData(new Uri(destination, UriKind.Absolute));
          break;
        case "downloadfile":
          // DownloadFile writes to the local path in file and returns no body, so an empty array
          // stands in for the response.
          bytes = new byte[0];
          client.DownloadFile(new Uri(destination, UriKind.Absolute), file);
          break;
        default:
          throw new Exception("Bad web request type: " + type);
      }

      return bytes;
    }

    /// <summary>
    /// Reads the Release value under the 32-bit registry view of the NDP v4 Full key. A missing
    /// key, a missing value or any exception, including a failed int cast, gives false.
    /// </summary>
    public static bool IsNet45OrLaterInstalled()
    {
      try
      {
        using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
        {
          if (ndpKey != null && ndpKey.GetValue("Release") != null)
          {
            // .NET 4.5 is 378389. 4.5.1 is 378758
            return ((int) ndpKey.GetValue("Release") >= 378389);
          }
          else
          {
            // anything less than 378389 is not 4.5
            return false;
          }
        }
      }
      catch
      {
        return false;
      }
    }

    private static WebClient BuildWebClient(bool UseDomain, string UserName = "", string Password = "", string proxyServer = "", bool impersonate = false)
    {

      WebClient client = new WebClient();

      if (IsNet45OrLaterInstalled())
      {
        // ServicePointManager is process-wide, so these protocols apply to every later request in
        // the process, not only to this client.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; 
      }

      if (String.IsNullOrEmpty(proxyServer))
      {
        client.Proxy = WebRequest.DefaultWebProxy;
      }
      else
      {
        // proxyServer is expected as "host-port", the form ProxyServerAndPortLegacy builds. For
        // example, "proxy.local-8080" gives the port "8080", and the host is the first 16 - 4 - 1
        // = 11 characters, "proxy.local". Convert.ToInt32 throws if the last part is not a number.
        string port = proxyServer.Split('-').LastOrDefault();
        client.Proxy = new WebProxy(proxyServer.Substring(0, proxyServer.Length - port.Length - 1), Convert.ToInt32(port));
      }

      // With impersonate set, the proxy gets the process's default credentials, and UserName and
      // Password are ignored.
      if (impersonate)
      {
        Uri uri = new Uri("http://tempuri.org/");
        NetworkCredential credential = CredentialCache.DefaultCredentials.GetCredential(uri, "Basic");
        client.Proxy.Credentials = credential;
      }
      else if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(Password))
      {
        // IndexOf > 0 requires some text before the backslash. UseDomain decides whether that text
        // becomes the credential domain or is dropped.
        if (UserName.IndexOf("\\") > 0)
        {
          if (UseDomain)
          {
            client.Proxy.Credentials = new NetworkCredential(UserName.Split('\\')[1], Password, UserName.Split('\\')[0]);
          }
          else
          {
            client.Proxy.Credentials = new NetworkCredential(UserName.Split('\\')[1], Password);
          }
        }
        else
        {
          client.Proxy.Credentials = new NetworkCredential(UserName, Password);
        }
      }

      return client;
    }

    /// <summary>
    /// Uploads the bytes as a multipart file.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="destination">The destination.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="proxyServer">The proxy server.</param>
    /// <param name="user">The user.</param>
    /// <param name="password">The password.</param>
    /// <param name="impersonate">if set to <c>true</c> [impersonate].</param>
    /// <returns></returns>
    public static bool Upload(byte[] bytes, string destination, string fileName, string proxyServer, string user, string password, bool impersonate)
    {
      bool result = false;

      string boundaryHeader = string.Empty;
      byte[] data = GetAllBytes(bytes, fileName, out boundaryHeader);

      // The server reply counts as success only when it starts with "1". An empty reply gives
      // false, and request failures propagate as exceptions.
      string response = Request.DoRequest("uploaddata", destination, proxyServer, "", user, password, impersonate, boundaryHeader, data);

      if (!string.IsNullOrEmpty(response))
      {
        result = response.StartsWith("1");
      }

      return result;
    }

    private static byte[] GetAllBytes(byte[] bytes, string fileName, out string boundaryHeader)
    {
      // The boundary is the current tick count in hex, so calls made at different ticks get
      // different boundaries.
      string boundary = DateTime.Now.Ticks.ToString("x");

      boundaryHeader = @"multipart/form-data; boundary=---------------------------" + boundary;

      // Delimiters in the body put two extra dashes in front of the boundary declared in the
      // header, and the closing delimiter also ends with "--".
      string start = string.Format("-----------------------------{0}\r\n", boundary);

      List<byte> allBytes = new List<byte>();

      string data = start +
                    string.Format("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", fileName);

      // The body is laid out in this order: opening delimiter, part headers naming the field
      // "file" and the given file name, a blank line, the raw bytes, CRLF, then the closing
      // delimiter.
      allBytes.AddRange(Encoding.UTF8.GetBytes(data));
      allBytes.AddRange(bytes);
      allBytes.AddRange(Encoding.UTF8.GetBytes("\r\n"));
      allBytes.AddRange(Encoding.UTF8.GetBytes(string.Format("-----------------------------{0}--\r\n", boundary)));

      return allBytes.ToArray();
    }
  }
}
