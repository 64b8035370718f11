/*
 * Talks to a local connector over HTTP on port 12350 with JSON bodies. CheckApiState asks for the
 * connector's state and always returns an object, encoding failures as status names. RegisterJamc
 * posts a registration and returns null on any failure.
 */
using System;
using System.IO;

namespace SyriVik.eXplorer.Service.Modules.Jamc
{
    class JamcService
    {
        /// <summary>
        /// Both methods build their URLs from this base.
        /// </summary>
        public const string jamcurl = "http://localhost:12350";
        /// <summary>
        /// Sent as IsvApiKey in every registration request.
        /// </summary>
        public const string isvApiKey = "IsvApiKey01234567890123456789012";

        /// <summary>
        /// Returns the JamcNotAvailable status when the request fails with a WebException.
        /// GetResponse throws that for an unreachable host and for error HTTP statuses alike. Any
        /// other failure, such as an unreadable reply, yields Unknown.
        /// </summary>
        public Dtos.ConnectorState CheckApiState()
        {
            LoggingService.Log.Debug("JamcService.CheckApiState");

            try
            {
                var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new Uri(string.Format("{0}/api/state", jamcurl)));
                request.Accept = "application/json";
                request.ContentType = "application/json";
                request.Method = "GET";

                using (var response = request.GetResponse())
                {
                    var result = JsonHelper.Deserialize<Dtos.ConnectorState>(
                      new StreamReader(response.GetResponseStream()).ReadToEnd());

                    return result;
                }
            }
            catch (System.Net.WebException)
            {
                LoggingService.Log.Debug("JamcService.CheckApiState - Service not available");
                
                // ritorno lo stato in errore dalla service
                return new Dtos.ConnectorState { Status = JamcHelper.ExplorerDataJamStatusEnum.JamcNotAvailable.ToString() };
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error("JamcService.CheckApiState", ex);
            }

            // ritorno lo stato in errore locale - unknow.
            return new Dtos.ConnectorState { Status = JamcHelper.ExplorerDataJamStatusEnum.Unknown.ToString() };
        }

        /// <summary>
        /// Posts the registration and builds a Connector from the reply. Guid.Parse runs only after
        /// the post, so a regKey that is not a GUID throws FormatException after the connector has
        /// received the request, and null is returned.
        /// </summary>
        public Dtos.Connector RegisterJamc(string regKey, string proxyHost, string proxyPort, string proxyUsername, string proxyPassword)
        {
            LoggingService.Log.Debug("JamcService.RegisterJamc");

            try
            {
                var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(new Uri(string.Format("{0}/api/settings/isv", jamcurl)));
                request.Accept = "application/json";
                request.ContentType = "application/json";
                request.Method = "POST";
                // 300 000 ms (five minutes) applies to obtaining the request stream and to the
                // response.
                request.Timeout = 300000;//5min

                var regInfo = new Dtos.RegistrationRequest 
                { 
                  RegistrationKey = regKey,
                  IsvApiKey = JamcService.isvApiKey
                };
                // Proxy members are sent only when a host is given, and credentials only when a
                // user name is also given.
                if (!string.IsNullOrEmpty(proxyHost))
                {
                    regInfo.UseProxy = true;
                    regInfo.ProxyHost = proxyHost;
                    regInfo.ProxyPort = proxyPort;
                  
                    if (!string.IsNullOrEmpty(proxyUsername))
                    {
                        regInfo.UseProxyCredentials = true;
                        regInfo.ProxyUserName = proxyUsername;
                        regInfo.ProxyPassword = proxyPassword;
                    }
                }
                var data = JsonHelper.Serialize(regInfo);

                // The JSON is encoded as UTF-8 and written in full before the response is
                // requested.
                var streamData = new System.Text.UTF8Encoding().GetBytes(data);
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(streamData, 0, streamData.Length);
                requestStream.Close();

                Dtos.RegistrationResponse result;
                using (var response = request.GetResponse())
                {
                    result = JsonHelper.Deserialize<Dtos.RegistrationResponse>(
                       new StreamReader(response.GetResponseStream()).ReadToEnd());
                }

                return new Dtos.Connector 
                { 
                   RegKey = Guid.Parse(regKey),
                   ApiKey = result.ApiKey,         
                   ConnectorId = result.ConnectorId,   
                   Version = result.Version      
                };
            }
            catch (System.Net.WebException ex)
            {
                LoggingService.Log.ErrorFormat("JamcService.RegisterJamc - WebException fired with status: {0}", ex.Message);
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error("JamcService.RegisterJamc", ex);
            }

            return null;
        }
    }
}
