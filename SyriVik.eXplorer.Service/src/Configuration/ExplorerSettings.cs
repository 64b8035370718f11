namespace SyriVik.eXplorer.Configuration
{
  using System;
  using System.Collections.Generic;
  using System.Configuration;
  using System.Linq;
  using System.ServiceProcess;

  /// <summary>
  /// Settings for the eXplorer Agent
  /// </summary>
  public class ExplorerSettings
  {
    #region Constants
    /// <summary>
    /// Name of the Service
    /// </summary>
    public const string ServiceName = "SyriVik.eXplorer.Service";

    /// <summary>
    /// Name of the Config File associated to the service
    /// </summary>
    public const string ServiceConfigFileName = "SyriVik.eXplorer.Service.exe.config";

    /// <summary>
    /// Default Polling Interval (5 Minutes)
    /// </summary>
    public const int DefaultPollingIntervalInMinutes = 5;

    #endregion

    #region Web server and user identifiers
    /// <summary>
    /// Gets or sets the web server URL.
    /// </summary>
    /// <value>
    /// The web server URL.
    /// </value>
    public string WebServerUrl { get; set; }

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public string Identifier { get; set; }

    /// <summary>
    /// Gets or sets the customers.
    /// </summary>
    /// <value>
    /// The customers.
    /// </value>
    public List<string> Customers { get; set; }
    #endregion

    #region Service account

    /// <summary>
    /// Gets or sets a value indicating whether this instance is local system.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is local system; otherwise, <c>false</c>.
    /// </value>
    public bool IsLocalSystem { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is account.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is account; otherwise, <c>false</c>.
    /// </value>
    public bool IsAccount { get { return !IsLocalSystem; } set { IsLocalSystem = !value; } }

    /// <summary>
    /// Gets or sets the service account.
    /// </summary>
    /// <value>
    /// The service account.
    /// </value>
    public string ServiceAccount { get { return _serviceAccount; } set { _serviceAccount = value; } }

    /// <summary>
    /// Sets the service account.
    /// </summary>
    /// <param name="serviceAccount">The service account.</param>
    public void SetServiceAccount(string serviceAccount)
    {
      ServiceAccount = serviceAccount;
      // "LocalSystem" is stored as an empty account with IsLocalSystem set; any other value, empty
      // included, clears IsLocalSystem.
      if (ServiceAccount == "LocalSystem")
      {
        ServiceAccount = "";
        IsLocalSystem = true;
      }
      else
      {
        IsLocalSystem = false;
      }
    }

    /// <summary>
    /// Gets the domain service account slash.
    /// </summary>
    /// <value>
    /// The domain service account slash.
    /// </value>
    public string DomainServiceAccountSlash
    {
      // Adds a ".\" local-machine prefix when there is no domain part, so "svc" becomes ".\svc";
      // throws if the account is null.
      get
      {
        if (!_serviceAccount.Contains("\\"))
        {
          return string.Format(@".\{0}", _serviceAccount);
        }
        return _serviceAccount;
      }
    }

    /// <summary>
    /// Gets the domain service account slash no dot.
    /// </summary>
    /// <value>
    /// The domain service account slash no dot.
    /// </value>
    public string DomainServiceAccountSlashNoDot
    {
      // Removes a ".\" prefix and keeps a real domain, so ".\svc" becomes "svc" and "CORP\svc"
      // stays as it is.
      get
      {
        string result = _serviceAccount;

        if (!_serviceAccount.Contains("\\"))
        {
          return result;
        }

        string[] splitProxyUserName = _serviceAccount.Split(new char[] { '\\' });
        if (splitProxyUserName.Length > 1)
        {
          // Only the first two parts are kept, so "A\B\C" becomes "A\B".
          result = splitProxyUserName[0] == "." ? splitProxyUserName[1] : string.Format(@"{0}\{1}", splitProxyUserName[0], splitProxyUserName[1]);
        }

        return result;
      }
    }

    /// <summary>
    /// Gets or sets the service password.
    /// </summary>
    /// <value>
    /// The service password.
    /// </value>
    public string ServicePassword { get; set; }

    private string _serviceAccount;

    private string _proxyPassword;

    #endregion

    #region Proxy settings

    /// <summary>
    /// Gets or sets a value indicating whether this instance has proxy.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has proxy; otherwise, <c>false</c>.
    /// </value>
    public bool HasProxy { get; set; }

    /// <summary>
    /// Gets or sets the proxy server.
    /// </summary>
    /// <value>
    /// The proxy server.
    /// </value>
    public string ProxyServer { get; set; }

    /// <summary>
    /// Gets or sets the proxy port.
    /// </summary>
    /// <value>
    /// The proxy port.
    /// </value>
    public string ProxyPort { get; set; }

    /// <summary>
    /// Gets the proxy server and port.
    /// </summary>
    /// <value>
    /// The proxy server and port.
    /// </value>
    public string ProxyServerAndPort
    {
      get
      {
        if (string.IsNullOrEmpty(ProxyServer) && string.IsNullOrEmpty(ProxyPort))
          return "";

        // Joins server and port with a colon, for example "host:8080"; with no port only the
        // server is returned.
        return string.IsNullOrEmpty(ProxyPort) ? ProxyServer : string.Format("{0}:{1}", ProxyServer, ProxyPort);
      }
    }

    /// <summary>
    /// Gets the proxy server and port legacy.
    /// </summary>
    /// <value>
    /// The proxy server and port legacy.
    /// </value>
    public string ProxyServerAndPortLegacy
    {
      get
      {
        if (string.IsNullOrEmpty(ProxyServer) && string.IsNullOrEmpty(ProxyPort))
          return "";

        // Uses a dash instead of a colon, for example "host-8080"; BuildWebClient splits the proxy
        // string on the last dash to get the port.
        return string.IsNullOrEmpty(ProxyPort) ? ProxyServer : string.Format("{0}-{1}", ProxyServer, ProxyPort);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance has proxy authentication.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance has proxy authentication; otherwise, <c>false</c>.
    /// </value>
    public bool HasProxyAuth { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is service user.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is service user; otherwise, <c>false</c>.
    /// </value>
    public bool IsServiceUser { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is proxy account.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is proxy account; otherwise, <c>false</c>.
    /// </value>
    public bool IsProxyAccount { get { return !IsServiceUser; } set { IsServiceUser = !value; } }

    /// <summary>
    /// Gets or sets the proxy username.
    /// </summary>
    /// <value>
    /// The proxy username.
    /// </value>
    public string ProxyUsername { get; set; }

    /// <summary>
    /// Gets or sets the proxy password.
    /// </summary>
    /// <value>
    /// The proxy password.
    /// </value>
    public string ProxyPassword
    {
      // Decrypts on every read from ProxyPasswordEncrypted, which is the value that gets
      // persisted; _proxyPassword only caches the last result.
      get
      {
        if (string.IsNullOrEmpty(ProxyPasswordEncrypted))
          return "";

        _proxyPassword = CryptoHelper.DecryptStringAES(ProxyPasswordEncrypted);
        return _proxyPassword;
      }

      set
      {
        _proxyPassword = value;
        // Setting the password re-encrypts it at once, so ProxyPasswordEncrypted always follows
        // the plain value.
        ProxyPasswordEncrypted = string.IsNullOrEmpty(value) ? "" : CryptoHelper.EncryptStringAES(_proxyPassword);
      }
    }

    /// <summary>
    /// Gets or sets the proxy password encrypted.
    /// </summary>
    /// <value>
    /// The proxy password encrypted.
    /// </value>
    public string ProxyPasswordEncrypted { get; set; }

    #endregion

    #region Polling Interval
    /// <summary>
    /// Gets or sets the polling interval.
    /// </summary>
    /// <value>
    /// The polling interval.
    /// </value>
    public int PollingInterval { get; set; }
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ExplorerSettings"/> class.
    /// </summary>
    public ExplorerSettings()
    {
      Customers = new List<string>();
      PollingInterval = DefaultPollingIntervalInMinutes;
      IsLocalSystem = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExplorerSettings"/> class.
    /// </summary>
    /// <param name="args">The args.</param>
    public ExplorerSettings(IEnumerable<string> args)
      : this()
    {
      // Parses switches such as "-sa:value" or "/hasproxy:true"; names are case-insensitive, and
      // arguments that start with neither "/" nor "-" are skipped.
      foreach (string arg in args)
      {
        if (arg.StartsWith("/") || arg.StartsWith("-"))
        {
          string arg1 = arg.Substring(1);
          // The index is taken on the full argument, so the value is everything after the first
          // colon; a value may therefore contain further colons.
          int indexofSep = arg.IndexOf(":");
          string param = indexofSep >= 0 ? arg1.Split(':')[0] : arg1;

          string value = "";
          if (indexofSep >= 0)
          {
            // A switch without a colon keeps the empty value.
            value = arg.Substring(arg.IndexOf(":") + 1);
          }

          switch (param.ToLower())
          {
            case "islocalsystem":
              if (value != null)
              {
                IsLocalSystem = value.ToLower().Equals("true");
              }

              break;
            case "sa":
              ServiceAccount = value;
              break;
            case "sp":
              // Encrypted, as ToArgs writes it.
              ServicePassword = CryptoHelper.DecryptStringAES(value);
              break;
            case "hasproxy":
              if (value != null)
              {
                HasProxy = value.ToLower().Equals("true");
              }

              break;
            case "s":
              ProxyServer = value;
              break;
            case "pp":
              ProxyPort = value;
              break;
            case "hasproxyauth":
              if (value != null)
              {
                HasProxyAuth = value.ToLower().Equals("true");
              }

              break;
            case "isserviceuser":
              if (value != null)
              {
                IsServiceUser = value.ToLower().Equals("true");
              }

              break;
            case "u":
              ProxyUsername = value;
              break;
            case "p":
              // The -p switch carries the already-encrypted password, as ToArgs writes it, so it
              // sets the encrypted form directly.
              ProxyPasswordEncrypted = value;
              break;
          }
        }
      }
    }
    #endregion

    #region load
    /// <summary>
    /// Loads this instance.
    /// </summary>
    public void Load()
    {
      // Reads the service's config file rather than this process's own; if a key is missing, its
      // Value lookup throws.
      AppSettingsSection settings = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ServiceConfigFileName }, ConfigurationUserLevel.None).GetSection("appSettings") as AppSettingsSection;

      if (settings != null)
      {
        WebServerUrl = settings.Settings["webServerUrl"].Value;

        // A trailing slash is added so relative paths can be appended to the URL.
        if (!WebServerUrl.EndsWith("/"))
          WebServerUrl += "/";

        Identifier = settings.Settings["identifier"].Value;

        string customer = settings.Settings["customers"].Value;

        // Customers are added to the existing list, so calling Load twice duplicates them.
        if (!string.IsNullOrEmpty(customer))
        {
          foreach (string c in customer.Split(','))
          {
            Customers.Add(c);
          }
        }

        HasProxy = settings.Settings["hasProxy"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        ProxyServer = settings.Settings["proxyServer"].Value;
        ProxyPort = settings.Settings["proxyPort"].Value;
        HasProxyAuth = settings.Settings["hasProxyAuth"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        IsServiceUser = settings.Settings["isServiceUser"].Value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        ProxyUsername = settings.Settings["proxyUsername"].Value;
        ProxyPasswordEncrypted = settings.Settings["proxyPassword"].Value;
        SetPollingInterval(settings.Settings["pollingIntervalInMinutes"].Value);
      }
    }

    /// <summary>
    /// Sets the polling interval.
    /// </summary>
    /// <param name="pollingIntervalInMinutes">The polling interval in minutes.</param>
    public void SetPollingInterval(string pollingIntervalInMinutes)
    {
      try
      {
        int polling;

        if (int.TryParse(pollingIntervalInMinutes, out polling))
        {
          PollingInterval = polling;
          // Only values from 1 to 1000 minutes are accepted, so 0 or 5000 fall back to 5; text
          // that does not parse leaves the current value unchanged.
          if (PollingInterval < 1 || PollingInterval > 1000)
            PollingInterval = DefaultPollingIntervalInMinutes;
        }
      }
      catch (Exception)
      {
        PollingInterval = DefaultPollingIntervalInMinutes;
      }
    }

    #endregion

    #region save
    /// <summary>
    /// Saves the customer.
    /// </summary>
    /// <param name="customerCode">The customer code.</param>
    public void SaveCustomer(string customerCode)
    {
      Configuration localConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ServiceConfigFileName }, ConfigurationUserLevel.None);
      AppSettingsSection settings = localConfig.GetSection("appSettings") as AppSettingsSection;

      if (settings != null)
      {
        settings.Settings["customers"].Value = customerCode;
        // Minimal mode writes only the changed settings back to the service config file.
        localConfig.Save(ConfigurationSaveMode.Minimal);
      }
    }

    /// <summary>
    /// Saves this instance.
    /// </summary>
    public void Save()
    {
      // Only proxy settings are written back; the URL, identifier, service account and polling
      // interval are not saved.
      Configuration localConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ServiceConfigFileName }, ConfigurationUserLevel.None);
      AppSettingsSection settings = localConfig.GetSection("appSettings") as AppSettingsSection;

      if (settings != null)
      {
        settings.Settings["hasProxy"].Value = HasProxy ? "true" : "false";
        settings.Settings["proxyServer"].Value = ProxyServer;
        settings.Settings["proxyPort"].Value = ProxyPort;
        settings.Settings["hasProxyAuth"].Value = HasProxyAuth ? "true" : "false";
        settings.Settings["isServiceUser"].Value = IsServiceUser ? "true" : "false";
        settings.Settings["proxyUsername"].Value = ProxyUsername;
        settings.Settings["proxyPassword"].Value = ProxyPasswordEncrypted;
        localConfig.Save(ConfigurationSaveMode.Minimal);
      }
    }
    #endregion

    /// <summary>
    /// Checks the identifier.
    /// </summary>
    public void CheckIdentifier()
    {
      Configuration localConfig = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ServiceConfigFileName }, ConfigurationUserLevel.None);
      AppSettingsSection settings = localConfig.GetSection("appSettings") as AppSettingsSection;

      // A new identifier is created only when the key exists and is empty, so an identifier
      // already written is never replaced.
      if (settings != null && settings.Settings["identifier"] != null && string.IsNullOrEmpty(settings.Settings["identifier"].Value))
      {
        Identifier = Guid.NewGuid().ToString("");
        settings.Settings["identifier"].Value = Identifier;
        localConfig.Save(ConfigurationSaveMode.Minimal);
      }
    }
  }
}
