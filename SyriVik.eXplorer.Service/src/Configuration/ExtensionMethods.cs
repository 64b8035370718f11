namespace SyriVik.eXplorer.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Extension methods
  /// </summary>
  public static class ExtensionMethods
  {
    /// <summary>
    /// Converts the specified es.
    /// </summary>
    /// <param name="es">The es.</param>
    /// <returns></returns>
    public static string ToArgs(this ExplorerSettings es)
    {
      // Builds switches in the format the ExplorerSettings(args) constructor parses; the account
      // and proxy user are quoted so that spaces survive, and both passwords go encrypted.
      return string.Format(
        "-islocalsystem:{0} " +
        "-sa:\"{1}\" " +
        "-sp:{2} " +
        "-hasproxy:{3} " +
        "-s:{4} " +
        "-pp:{5} " +
        "-hasproxyauth:{6} " +
        "-u:\"{7}\" " +
        "-p:{8} " +
        "-isserviceuser:{9}",
        es.IsLocalSystem ? "true" : "false",
        es.ServiceAccount,
        CryptoHelper.EncryptStringAES(es.ServicePassword),
        es.HasProxy ? "true" : "false",
        es.ProxyServer,
        es.ProxyPort,
        es.HasProxyAuth ? "true" : "false",
        es.ProxyUsername,
        es.ProxyPasswordEncrypted,
        es.IsServiceUser ? "true" : "false");
    }

    /// <summary>
    /// To the agent args.
    /// </summary>
    /// <param name="es">The es.</param>
    /// <returns></returns>
    public static string ToAgentArgs(this ExplorerSettings es)
    {
      string args = "";

      if (es.HasProxy)
      {
        // The dash form "host-port" is used here, the form that BuildWebClient expects.
        args += string.Format(" -proxyServer:{0} ", es.ProxyServerAndPortLegacy);
      }

      if (es.HasProxyAuth)
      {
        if (es.IsServiceUser)
        {
          args += " -CurrentUserProxyAuthentication:true ";
        }
        else
        {
          // The password is passed still encrypted; DoRequest decrypts strings that look like its
          // output.
          args += string.Format(" -U:{0} -s:{1}", es.ProxyUsername, es.ProxyPasswordEncrypted);
        }
      }

      return args;
    }

    /// <summary>
    /// Converts the specified es.
    /// </summary>
    /// <param name="es">The es.</param>
    /// <returns></returns>
    public static string ToExplorerJamArgs(this ExplorerSettings es)
    {
      // Requires at least one customer, because First throws on an empty list; "explorer/" is
      // removed from the lowercased URL to get the base address.
      string args = string.Format("-c {0} -i {1} -v yes --mpsurl {2}", es.Customers.First(), es.Identifier, es.WebServerUrl.ToLower().Replace("explorer/", ""));

      if (es.HasProxy)
      {
        args += string.Format(" --proxyhost {0}", es.ProxyServer);
        args += string.Format(" --proxyport {0}", es.ProxyPort);
      }

      if (es.HasProxyAuth)
      {
        if (es.IsProxyAccount)
        {
          args += string.Format(" --proxyusername {0} --proxypassword {1}", es.ProxyUsername, es.ProxyPasswordEncrypted);
        }
        else
        {
          args += string.Format(" --proxyserviceuser 1");
        }
      }

      return args;
    }
    /// <summary>
    /// Converts the specified es.
    /// </summary>
    /// <param name="es">The es.</param>
    /// <returns></returns>
    public static string ToIdentityArgs(this ExplorerSettings es)
    {
      // The identifier is quoted; the proxy port switch is left out when the port is empty.
      string args = string.Format("-c:{0} -i:\"{1}\"", es.Customers.First(), es.Identifier);

      if (es.HasProxy)
      {
        args += string.Format(" -proxyhost:{0}", es.ProxyServer);
        if (!string.IsNullOrEmpty(es.ProxyPort))
          args += string.Format(" -proxyport:{0}", es.ProxyPort);
      }

      if (es.HasProxyAuth)
      {
        if (es.IsProxyAccount)
        {
          args += string.Format(" -proxyusername:\"{0}\" -proxypassword:\"{1}\"", es.ProxyUsername, es.ProxyPasswordEncrypted);
        }
        else
        {
          args += string.Format(" -proxyserviceuser:1");
        }
      }

      return args;
    }

    /// <summary>
    /// Joins the values, each one followed by a pipe.
    /// </summary>
    /// <param name="value">The values.</param>
    /// <returns></returns>
    public static string ToPipedString(this IList<string> value)
    {
      // Every item gets a trailing pipe, so ["a","b"] becomes "a|b|", and an empty list gives "".
      return value.Aggregate("", (current, s) => current + s + "|");
    }
  }
}
