/*
 * Calls a connector's REST API through RestSharp: each public method builds a new RestClient on
 * the base URL, applies the proxy through SetProxy and, in most cases, the optional configured
 * timeout, then sends one request and checks its status code. Setup must run first, because it
 * sets the trace log, configuration, base URL, ISV key and proxy info that the other methods read;
 * without it the first _trace call throws NullReferenceException. SetAuthentication must run
 * before the calls that send X-API-KEY, because it decrypts and stores that key. RegisterJamc
 * returns a Connector whose ApiKey is AES-encrypted, the form SetAuthentication tries first. Most
 * failures throw InvalidOperationException, but CheckProxyParameters only logs, and
 * UpdateHpPrinterDetails writes errors onto each printer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Explorer.Jam.Model;
using log4net;
using Newtonsoft.Json;
using RestSharp;

namespace Explorer.Jam.Service
{
  public class JamcService : IJamcService
  {
    /// <summary>
    /// Set from configuration in Setup. Every resource path below, such as "api/state", is relative
    /// to it.
    /// </summary>
    private string _baseJamcApiUri;
    private string _isvApiKey;
    /// <summary>
    /// Holds the decrypted key after SetAuthentication. Until then it is null, and the requests
    /// that send it carry no usable key.
    /// </summary>
    private string _jamcApiKey;
    /// <summary>
    /// Used as the key for the fallback decrypt in SetAuthentication, and sent as RegistrationKey
    /// by CheckProxyParameters.
    /// </summary>
    private string _jamcRegKey;
    /// <summary>
    /// Read on every call by SetProxy and copied into the registration bodies. ProxyPassword is
    /// held encrypted and is decrypted at each use.
    /// </summary>
    private ProxyInfo _proxyInfo;
    private ILog _trace;
    private ILocalConfiguration _configuration;

    public void Setup(string isvApiKey, ProxyInfo proxyInfo, ILog trace, ILocalConfiguration configuration)
    {
      _configuration = configuration;
      _trace = trace;
      _trace.DebugFormat("JamcService.Setup");
      _baseJamcApiUri = _configuration.JamcApiUrl;
      _isvApiKey = isvApiKey;
      _proxyInfo = proxyInfo;
    }

    /// <summary>
    /// Sends GET api/state and returns the deserialized state only on 200 OK. Any other status
    /// throws with RestSharp's ErrorMessage, which may be empty when the server answered with an
    /// error code.
    /// </summary>
    public ConnectorState CheckApiState()
    {
      _trace.DebugFormat("JamcService.CheckApiState");

      var restClient = new RestClient(_baseJamcApiUri);
      SetProxy(restClient);
      // The configured timeout is text. A non-numeric value makes Convert.ToInt32 throw
      // FormatException, and a blank value leaves the client at RestSharp's default.
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) restClient.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);


      var restRequest = new RestRequest("api/state", Method.GET);
      // The request carries its own fixed 5000 ms timeout alongside the client's.
      restRequest.Timeout = 5000;

      var connectorStateResponse = restClient.Execute<ConnectorState>(restRequest);

      if (connectorStateResponse.StatusCode == System.Net.HttpStatusCode.OK)
      {
        _trace.DebugFormat("JamcService.CheckApiState: Status: {0}", JsonConvert.SerializeObject(connectorStateResponse.Data));
        return connectorStateResponse.Data;
      }

      throw new InvalidOperationException(string.Format("Unable to check JamcService.CheckApiState: {0}, ", connectorStateResponse.ErrorMessage));
    }

    /// <summary>
    /// Same pattern as CheckApiState, but on api/diagnostics/ConnectionTest with a 10000 ms request
    /// timeout.
    /// </summary>
    public ConnectorDiagnostic DiagnosticApi()
    {
      _trace.DebugFormat("JamcService.DiagnosticApi");

      var restClient = new RestClient(_baseJamcApiUri);
      SetProxy(restClient);
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) restClient.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);

      var restRequest = new RestRequest("api/diagnostics/ConnectionTest", Method.GET);
      restRequest.Timeout = 10000;

      var connectorDiagnosticResponse = restClient.Execute<ConnectorDiagnostic>(restRequest);

      if (connectorDiagnosticResponse.StatusCode == System.Net.HttpStatusCode.OK)
      {
        _trace.DebugFormat("JamcService.DiagnosticApi: Status: {0}", JsonConvert.SerializeObject(connectorDiagnosticResponse.Data));
        return connectorDiagnosticResponse.Data;
      }

      throw new InvalidOperationException(string.Format("Unable to check JamcService.DiagnosticApi: {0}, ", connectorDiagnosticResponse.ErrorMessage));
    }

    /// <summary>
    /// Registers with the connector by posting the registration key, the ISV key and the current
    /// proxy settings to api/settings/isv. It returns the new registration, with the API key
    /// encrypted for storage.
    /// </summary>
    public Connector RegisterJamc(string regKey)
    {
      _trace.DebugFormat("JamcService.RegisterJamc");

      var client = new RestClient(_baseJamcApiUri);
      // A fixed 300000 ms, that is five minutes; the configured timeout is not applied here.
      client.Timeout = 300000;
      SetProxy(client);

      var request = new RestRequest("api/settings/isv", Method.POST);
      var connectorRegistrationInfo = new RegistrationRequest
      {
        RegistrationKey = regKey,
        IsvApiKey = _isvApiKey
      };

      if (_proxyInfo.UseProxy)
      {
        connectorRegistrationInfo.UseProxy = true;
        connectorRegistrationInfo.ProxyHost = _proxyInfo.ProxyHost;
        connectorRegistrationInfo.ProxyPort = _proxyInfo.ProxyPort;

        if (_proxyInfo.UseProxyCredentials)
        {
          connectorRegistrationInfo.UseProxyCredentials = true;

          // With ProxyServiceUser no name or password goes into the body, while SetProxy uses the
          // process's default credentials for this client.
          if (!_proxyInfo.ProxyServiceUser)
          {
            connectorRegistrationInfo.ProxyUserName = _proxyInfo.ProxyUserName;
            connectorRegistrationInfo.ProxyPassword = CryptoUtils.DecryptStringAES(_proxyInfo.ProxyPassword);
          }
        }
      }

      request.RequestFormat = DataFormat.Json;
      request.AddBody(connectorRegistrationInfo);

      var jamcApiResponse = client.Execute<RegistrationResponse>(request);

      if (jamcApiResponse.StatusCode == System.Net.HttpStatusCode.OK)
      {
        _trace.DebugFormat("JamcService.RegisterJamc ConnectorId: {0}", jamcApiResponse.Data.ConnectorId);
        // Guid.Parse throws FormatException for a regKey that is not a GUID, and this happens
        // after the connector has already accepted the registration.
        var connector = new Connector
        {
          RegKey = Guid.Parse(regKey),
          ApiKey = CryptoUtils.EncryptStringAES(jamcApiResponse.Data.ApiKey)
        };

        var connectorId = 0;
        // ConnectorId arrives as text: "42" gives 42, while "abc" or null leaves ConnectorId null.
        if (int.TryParse(jamcApiResponse.Data.ConnectorId, out connectorId))
        {
          connector.ConnectorId = connectorId;
        }

        return connector;
      }
      throw new InvalidOperationException(string.Format("Unable to check JamcService.RegisterJamc. Response Error: {0} #### Response Status Code: {1} ##### Response Content: {2} ", jamcApiResponse.ErrorMessage, jamcApiResponse.StatusCode, jamcApiResponse.Content));
    }

    /// <summary>
    /// Stores the registration key and decrypts the API key. It tries the current AES scheme first
    /// and falls back to the older Decrypt, keyed by the registration key. If both fail,
    /// _jamcRegKey has already changed but _jamcApiKey keeps its earlier value.
    /// </summary>
    public void SetAuthentication(string jamcRegKey, string jamcApiKey)
    {
      _trace.DebugFormat("JamcService.SetAuthentication");

      // Must be assigned before the decrypt, because the fallback reads _jamcRegKey.
      _jamcRegKey = jamcRegKey;

      try
      {
        _jamcApiKey = CryptoUtils.DecryptStringAES(jamcApiKey);
      }
      catch (Exception)
      {
        _trace.ErrorFormat("JamcService.SetAuthentication - New decrypt failed");
        try
        {
          _jamcApiKey = CryptoUtils.Decrypt(_jamcRegKey, jamcApiKey);
        }
        catch (Exception)
        {
          _trace.ErrorFormat("JamcService.SetAuthentication - Obsolete decrypt failed");
          // Rethrows the fallback's exception; the first exception is only logged.
          throw;
        }
      }
    }

    /// <summary>
    /// Posts the current proxy settings to api/settings under the stored registration key, with no
    /// X-API-KEY header. A non-200 answer is logged but not thrown, so callers get no signal of
    /// failure.
    /// </summary>
    public void CheckProxyParameters()
    {
      _trace.DebugFormat("JamcService.CheckProxyParameters");

      var restClient = new RestClient(_baseJamcApiUri);
      SetProxy(restClient);
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) restClient.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);
      var restRequest = new RestRequest("api/settings", Method.POST);

      var proxyInfo = new UpdateRegistrationRequest { RegistrationKey = _jamcRegKey };

      // Set to false explicitly, so turning the proxy off is also sent to the connector.
      proxyInfo.UseProxy = false;
      if (_proxyInfo.UseProxy)
      {
        proxyInfo.UseProxy = true;
        proxyInfo.ProxyHost = _proxyInfo.ProxyHost;
        proxyInfo.ProxyPort = _proxyInfo.ProxyPort;

        if (_proxyInfo.UseProxyCredentials)
        {
          proxyInfo.UseProxyCredentials = true;

          if (!_proxyInfo.ProxyServiceUser)
          {
            proxyInfo.ProxyUserName = _proxyInfo.ProxyUserName;
            proxyInfo.ProxyPassword = CryptoUtils.DecryptStringAES(_proxyInfo.ProxyPassword);
          }
        }
      }

      restRequest.RequestFormat = DataFormat.Json;
      restRequest.AddBody(proxyInfo);

      var executeResult = restClient.Execute(restRequest);
      if (executeResult.StatusCode == System.Net.HttpStatusCode.OK)
      {
        //NOP
      }
      else
      {
        _trace.ErrorFormat("JamcService.CheckProxyParameters. Error: " + executeResult.StatusCode + ", Content: " + executeResult.Content);
      }
    }

    /// <summary>
    /// Asks the connector for each printer's config data and writes the outcome onto the given
    /// DeviceIdentifier objects; nothing is returned. A 200 answer with a DeviceId sets
    /// DeviceIdentity and stores the Base64 response in SerializedCounters. A non-200 answer or an
    /// exception stores a Base64 error in ErrorsMessage. A second pass retries the printers that
    /// got neither.
    /// </summary>
    public void UpdateHpPrinterDetails(IList<DeviceIdentifier> hpPrinters, String configItems)
    {
      _trace.DebugFormat("JamcService.UpdateHpPrinterDetails");
      var client = new RestClient(_baseJamcApiUri);
      SetProxy(client);
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) client.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);

      IList<String> innerConfigItems = new List<String>();
      // An empty or null list asks only for "DeviceName". Otherwise the text is split on commas
      // without trimming, so "A, B" gives "A" and " B".
      if (String.IsNullOrEmpty(configItems))
      {
        innerConfigItems.Add("DeviceName");
      }
      else
      {
        foreach (var configItem in configItems.Split(','))
        {
          innerConfigItems.Add(configItem);
        }
      }

      _trace.DebugFormat("JamcService.UpdateHpPrinterDetails X-API-KEY set: {0}", !string.IsNullOrEmpty(_jamcApiKey));

      var deviceRequests = new List<DeviceRequest>();
      foreach (var printer in hpPrinters)
      {
        _trace.DebugFormat("JamcService.UpdateHpPrinterDetails FirstPass -> Start device: " + printer.Addressing.IPAddress);

        // ConfigItems is a lazy Select, so fresh ConfigItem objects are produced whenever the body
        // is serialized.
        deviceRequests.Add(new DeviceRequest
        {
          DeviceIdentifier = printer,
          ConfigItems = innerConfigItems.Select(name => new ConfigItem { Name = name }),
        });

        var request = new RestRequest("api/deviceConfigData", Method.POST);
        request.AddHeader("X-API-KEY", _jamcApiKey);

        request.RequestFormat = DataFormat.Json;
        // The body is always a list, but because of the Clear at the end of each iteration it
        // holds only the current printer.
        request.AddBody(deviceRequests);

        // Stays null unless the status was 200, so the catch log shows the body only when
        // deserializing or reading the answer failed.
        string responseContent = null;
        try
        {
          var executeResult = client.Execute(request);

          if (executeResult.StatusCode == System.Net.HttpStatusCode.OK)
          {
            responseContent = executeResult.Content;

            var deviceConfigDataResponse = JsonConvert.DeserializeObject<DeviceConfigDataResponse>(responseContent);

            // A missing Results list, an empty list, or any missing level yields null. In that
            // case the printer is left untouched, and the second pass will select it.
            var deviceId = deviceConfigDataResponse.Results?.FirstOrDefault()?.DeviceIdentifier?.DeviceIdentity?.DeviceId;
            if (deviceId != null)
            {
              printer.DeviceIdentity = new DeviceIdentity { DeviceId = deviceId };
              printer.SerializedCounters = Base64Encode(executeResult.Content);
            }
          }
          else
          {
            // The message is JSON-serialized before Base64, so decoding gives a quoted JSON string
            // literal, not bare text.
            printer.ErrorsMessage = Base64Encode(JsonConvert.SerializeObject(string.Format("First Pass: Response Status Code: {0}, Error Message: {1}", executeResult.StatusCode, executeResult.ErrorMessage)));
          }

          _trace.DebugFormat("JamcService.UpdateHpPrinterDetails FirstPass -> Response Status Code: {0}, Error Message: {1}, FullResponse: {2}", executeResult.StatusCode, executeResult.ErrorMessage, executeResult.Content);
        }
        catch (Exception e)
        {
          _trace.DebugFormat("JamcService.UpdateHpPrinterDetails FirstPass -> Error retrieve serialized counters for device: {0} response content: {1}", printer.Addressing.IPAddress, responseContent);
          printer.ErrorsMessage = Base64Encode(JsonConvert.SerializeObject(e.Message));
        }
        deviceRequests.Clear();
      }

      // A lazy filter, evaluated as the second loop runs. It picks printers with both fields still
      // empty, which after the first pass means a 200 answer without a DeviceId.
      var failedIPs = hpPrinters.Where(p => String.IsNullOrEmpty(p.SerializedCounters) && String.IsNullOrEmpty(p.ErrorsMessage));

      foreach (var printer in failedIPs)
      {
        _trace.DebugFormat("JamcService.UpdateHpPrinterDetails -> SecondPass Start device: " + printer.Addressing.IPAddress);

        deviceRequests.Add(new DeviceRequest
        {
          DeviceIdentifier = printer,
          ConfigItems = innerConfigItems.Select(name => new ConfigItem { Name = name }),
        });

        var request = new RestRequest("api/deviceConfigData", Method.POST);
        request.AddHeader("X-API-KEY", _jamcApiKey);

        request.RequestFormat = DataFormat.Json;
        request.AddBody(deviceRequests);

        string responseContent = null;
        try
        {
          var executeResult = client.Execute(request);

          if (executeResult.StatusCode == System.Net.HttpStatusCode.OK)
          {
            responseContent = executeResult.Content;

            var deviceId = JsonConvert.DeserializeObject<DeviceConfigDataResponse>(responseContent).Results?.FirstOrDefault()?.DeviceIdentifier?.DeviceIdentity?.DeviceId;
            if (deviceId != null)
            {
              printer.DeviceIdentity = new DeviceIdentity { DeviceId = deviceId };
              printer.SerializedCounters = Base64Encode(executeResult.Content);
            }
          }
          else
          {
            // Labelled "Second Pass" to tell it apart from first-pass errors. A printer that again
            // gets 200 without a DeviceId is left with both fields empty.
            printer.ErrorsMessage = Base64Encode(JsonConvert.SerializeObject(string.Format("Second Pass: Response Status Code: {0}, Error Message: {1}", executeResult.StatusCode, executeResult.ErrorMessage)));
          }

          _trace.DebugFormat("JamcService.UpdateHpPrinterDetails SecondPass -> Response Status Code: {0}, Error Message: {1}, FullResponse: {2}", executeResult.StatusCode, executeResult.ErrorMessage, executeResult.Content);
        }
        catch (Exception e)
        {
          _trace.DebugFormat("JamcService.UpdateHpPrinterDetails -> SecondPass Error retrieve serialized counters for device: " + printer.Addressing.IPAddress + " response content: " + responseContent);
          printer.ErrorsMessage = Base64Encode(JsonConvert.SerializeObject(e.Message));
        }
        deviceRequests.Clear();
      }
    }

    /// <summary>
    /// Encodes the text's UTF-8 bytes as Base64, for example "ab" becomes "YWI="; null input throws
    /// from GetBytes.
    /// </summary>
    private static string Base64Encode(string plainText)
    {
      var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
      return System.Convert.ToBase64String(plainTextBytes);
    }

    /// <summary>
    /// Without UseProxy the client keeps its default proxy. ProxyPort is text passed through
    /// Convert.ToInt32, so a non-numeric port throws FormatException on every call.
    /// </summary>
    private void SetProxy(RestClient client)
    {
      if (_proxyInfo.UseProxy)
      {
        _trace.DebugFormat("JamcService.SetProxy");
        client.Proxy = new System.Net.WebProxy(_proxyInfo.ProxyHost, Convert.ToInt32(_proxyInfo.ProxyPort));

        if (_proxyInfo.UseProxyCredentials)
        {
          if (_proxyInfo.ProxyServiceUser)
          {
            client.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
          }
          else
          {
            client.Proxy.Credentials = new System.Net.NetworkCredential(_proxyInfo.ProxyUserName, CryptoUtils.DecryptStringAES(_proxyInfo.ProxyPassword));
          }
        }
      }
    }

    /// <summary>
    /// Sends PUT api/customerPreferences with {"autoUpdate":true}. Only 204 NoContent counts as
    /// success, so even a 200 answer throws.
    /// </summary>
    public void EnableJamcAutoUpdate()
    {
      _trace.DebugFormat("JamcService.EnableJamcAutoUpdate");
      var client = new RestClient(_baseJamcApiUri);
      SetProxy(client);
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) client.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);
      var request = new RestRequest("api/customerPreferences", Method.PUT);
      request.AddHeader("X-API-KEY", _jamcApiKey);

      // The anonymous type's property name is serialized exactly as written, giving the lower-case
      // JSON key autoUpdate.
      var settings = new { autoUpdate = true };
      request.RequestFormat = DataFormat.Json;
      request.AddBody(settings);

      var executeResult = client.Execute(request);

      //Http Status Codes: https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
      if (executeResult.StatusCode == System.Net.HttpStatusCode.NoContent)
      {
        _trace.DebugFormat("JamcService.EnableJamcAutoUpdate -> Jamc autoupdate enabled");
        return;
      }
      throw new InvalidOperationException(string.Format("Unable to enable autoupdate on Jamc. Response Error: {0} #### Response Content: {1} ", executeResult.ErrorMessage, executeResult.Content));
    }

    /// <summary>
    /// Mirrors EnableJamcAutoUpdate with autoUpdate false, and likewise accepts only 204.
    /// </summary>
    public void DisableJamcAutoUpdate()
    {
      _trace.DebugFormat("JamcService.DisableJamcAutoUpdate");
      var client = new RestClient(_baseJamcApiUri);
      SetProxy(client);
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) client.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);
      var request = new RestRequest("api/customerPreferences", Method.PUT);
      request.AddHeader("X-API-KEY", _jamcApiKey);

      var settings = new { autoUpdate = false };
      request.RequestFormat = DataFormat.Json;
      request.AddBody(settings);

      var executeResult = client.Execute(request);

      //Http Status Codes: https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
      if (executeResult.StatusCode == System.Net.HttpStatusCode.NoContent)
      {
        _trace.DebugFormat("JamcService.DisableJamcAutoUpdate -> Jamc autoupdate disabled");
        return;
      }
      throw new InvalidOperationException(string.Format("Unable to disable autoupdate on Jamc. Response Error: {0} #### Response Content: {1} ", executeResult.ErrorMessage, executeResult.Content));
    }

    /// <summary>
    /// Posts the target version to api/queueUpgradeConnector. A 204 answer means the upgrade was
    /// queued, not that it has finished; any other status throws.
    /// </summary>
    public void UpgradeJamc(string toVersion)
    {
      _trace.DebugFormat("JamcService.UpgradeJamc");
      var client = new RestClient(_baseJamcApiUri);
      SetProxy(client);
      if (!string.IsNullOrWhiteSpace(_configuration.JamcApiTimeout)) client.Timeout = Convert.ToInt32(_configuration.JamcApiTimeout);
      var request = new RestRequest("api/queueUpgradeConnector", Method.POST);
      request.AddHeader("X-API-KEY", _jamcApiKey);

      var settings = new { Version = toVersion };
      request.RequestFormat = DataFormat.Json;
      request.AddBody(settings);

      var executeResult = client.Execute(request);

      //Http Status Codes: https://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
      if (executeResult.StatusCode == System.Net.HttpStatusCode.NoContent)
      {
        _trace.DebugFormat("JamcService.UpgradeJamc -> Jamc Upgrade queued");
        return;
      }
      throw new InvalidOperationException(string.Format("Unable to upgrade Jamc. Response Error: {0} #### Response Content: {1} ", executeResult.ErrorMessage, executeResult.Content));
    }

  }
}
