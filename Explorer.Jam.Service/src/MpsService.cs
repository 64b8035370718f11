/*
 * Connects the local printer export to an MPS REST API. Setup stores the customer identity, CSV
 * folder, API base address and proxy settings, and must run before any other member. Each API call
 * builds its own RestClient and routes it through SetProxy. Any non-OK status, or an OK body
 * flagged invalid, becomes an InvalidOperationException. LoadHpPrinters reads HP devices from the
 * newest CSV export, and UploadHpPrinters posts them together with connector state; the
 * registration methods get the key, read the stored connector record and update it.
 */
using Explorer.Jam.Model;
using Explorer.Jam.Model.Mps;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Explorer.Jam.Service
{
	public class MpsService : IMpsService
	{
		#region Private fields

		/// <summary>
		/// This field and _configuration and _proxyInfo are static, so every MpsService instance
		/// shares the logger, configuration and proxy from the most recent Setup call.
		/// </summary>
		private static ILog _trace;

		private static ILocalConfiguration _configuration;

		/// <summary>
		/// Copied from the configuration in Setup; LoadHpPrinters looks in this folder for the
		/// newest .csv file.
		/// </summary>
		private string _csvPath;

		private string _baseMpsApiUri;

		private string _customerCode;

		private string _explorerDataIdentifier;

		private static ProxyInfo _proxyInfo;

		private string _explorerJamVersion;

		#endregion Private fields

		/// <summary>
		/// All other members read the fields set here, and SetProxy reads _proxyInfo, so this runs
		/// first. Setting ServicePointManager.SecurityProtocol to TLS 1.2 and 1.1 affects every
		/// request in the process, not only this service's requests.
		/// </summary>
		public void Setup(string customerCode, string explorerDataIdentifier,
			ILog trace, ILocalConfiguration configuration, ProxyInfo proxyInfo, string explorerJamVersion, string baseMpsApiUri)
		{
			_configuration = configuration;
			_trace = trace;
			_trace.DebugFormat("MpsService.Setup with arguments (c: {0}, i: {1}, ejv: {2}",
				customerCode, explorerDataIdentifier, explorerJamVersion);
			_csvPath = _configuration.CsvPath;
			_baseMpsApiUri = baseMpsApiUri;
			_customerCode = customerCode;
			_explorerDataIdentifier = explorerDataIdentifier;
			_proxyInfo = proxyInfo;
			_explorerJamVersion = explorerJamVersion;
			
			if (IsNet45OrLaterInstalled())
			{
				_trace.DebugFormat("Net450");
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11;
			}
		}
		/// <summary>
		/// Reads the Release value under the .NET 4 Full setup key in the 32-bit registry view.
		/// Values at or above the threshold count as 4.5 or later. A missing key or value returns
		/// false, and Setup then leaves the protocol setting unchanged.
		/// </summary>
		private static bool IsNet45OrLaterInstalled()
		{
			using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
				Microsoft.Win32.RegistryHive.LocalMachine,
				Microsoft.Win32.RegistryView.Registry32)
				.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
			{

				if (ndpKey != null && ndpKey.GetValue("Release") != null)
				{
					return ((int)ndpKey.GetValue("Release")) >= 378389;
				}

				// .NET Framework 4.5 was not detected.
				return false;
			}
		}

		#region Public methods

		public void LogException(Exception exception)
		{
			_trace.ErrorFormat("Exception thrown: {0}", exception.Message);
		}

		/// <summary>
		/// Sends customer code and data identifier as query parameters. There are three failure
		/// cases, each throwing InvalidOperationException: a non-OK status carries the transport
		/// error, an invalid body carries its serialized errors, and a valid body with a null or
		/// empty ReturnValue is also rejected.
		/// </summary>
		public string GetJamcRegistrationKey()
		{
			_trace.DebugFormat("MpsService.GetJamcRegistrationKey");
			var restClient = new RestClient(_baseMpsApiUri);
			SetProxy(restClient);
			var request = new RestRequest("/Explorer/GetJamcRegistrationKey", Method.GET);
			request.AddQueryParameter("customerCode", _customerCode);
			request.AddQueryParameter("explorerDataIdentifier", _explorerDataIdentifier);

			var response = restClient.Execute<BaseResponse>(request);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				if (!response.Data.IsValid)
					throw new InvalidOperationException(string.Format("Unable to check MpsService.GetJamcRegistrationKey: {0}, ", JsonConvert.SerializeObject(response.Data.Errors)));

				string result = response.Data.ReturnValue;
				if (string.IsNullOrEmpty(result))
					throw new InvalidOperationException("MpsService.GetJamcRegistrationKey: Get null key");

				_trace.DebugFormat("MpsService.GetJamcRegistrationKey: RegistrationKey downloaded from cloud");
				return result;
			}
			throw new InvalidOperationException(string.Format("Unable to check MpsService.GetJamcRegistrationKey: {0}, ", response.ErrorMessage));
		}

		public IList<DeviceIdentifier> LoadHpPrinters()
		{
			_trace.DebugFormat("MpsService.LoadHpPrinters");
			var directory = new DirectoryInfo(_csvPath);
			// Picks the .csv file with the latest write time; the extension test is
			// case-sensitive, so ".CSV" files are skipped. If no file matches, a
			// FileNotFoundException is thrown.
			var lastCsv = directory.GetFiles().Where(f => f.Extension == ".csv").OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
			if (lastCsv == null)
				throw new FileNotFoundException();

			var hpPrinters = new List<DeviceIdentifier>();
			using (StreamReader sr = File.OpenText(lastCsv.FullName))
			{
				string s;
				while ((s = sr.ReadLine()) != null)
				{
					var deviceColumns = s.Split('|');
					if (deviceColumns[0].Trim().ToLower() == "hp")
					{
						hpPrinters.Add(new DeviceIdentifier
						{
							Addressing = new Addressing()
							{
								IPAddress = deviceColumns[5].Trim().ToLower(),
								SerialNumber = deviceColumns[2].Trim().ToLower(),
								MacAddress = deviceColumns[4].Trim().ToLower()
							}
						});
					}
				}
			}
			// If the newest file has no HP rows, an empty list is returned.
			return hpPrinters;
		}

		/// <summary>
		/// A null connectorId is sent as a null JamConnectorId. connectorState must not be null,
		/// because its Version and Status are read.
		/// </summary>
		public void UploadHpPrinters(IList<DeviceIdentifier> hpPrinters, ConnectorState connectorState, int? connectorId)
		{
			_trace.DebugFormat("MpsService.UploadHpPrinters");
			// Identity, connector state and the printers with what was collected for them are sent.
			var uploadHpPrintersData = new UploadHpPrintersRequest
			{
				HpPrinters = hpPrinters,
				CustomerCode = _customerCode,
				ExplorerDataIdentifier = _explorerDataIdentifier,
				JamConnectorId = connectorId.HasValue ? connectorId.Value.ToString() : null,
				JamConnectorVersion = connectorState.Version,
				JamConnectorStatus = connectorState.Status,
				ExplorerJamVersion = _explorerJamVersion
			};
			// The whole payload, including every printer, goes to the debug log before validation.
			_trace.DebugFormat("UploadHpPrintersData: {0}", JsonConvert.SerializeObject(uploadHpPrintersData));

			// Validation is done locally first, so an invalid payload throws before any network
			// call.
			if (!uploadHpPrintersData.IsValid)
				throw new InvalidOperationException("Error when call MpsService.UploadHpPrinters: Body payload not valid");

			var restClient = new RestClient(_baseMpsApiUri);
			SetProxy(restClient);
			var request = new RestRequest("/Explorer/UploadJamcHpPrinters", Method.POST);
            request.RequestFormat = DataFormat.Json;
			request.AddBody(uploadHpPrintersData);

            var response = restClient.Execute<BaseResponse>(request);

			// Success needs both an OK status and a body flagged valid.
			if (response.StatusCode == HttpStatusCode.OK)
			{
				if (response.Data.IsValid)
					return;

				throw new InvalidOperationException(
					string.Format("Error when call MpsService.UploadHpPrinters: {0}", 
						JsonConvert.SerializeObject(response.Data.Errors)));
			}
			throw new InvalidOperationException(string.Format("Unable to upload on MpsService.UploadHpPrinters: {0}, ", response.ErrorMessage));
		}

		/// <summary>
		/// Posts the connector id and API key under this customer's identity as JSON. An OK status
		/// with a valid body returns without a value. On a non-OK status, the message uses the
		/// body's errors if a body was deserialized, and otherwise the transport error.
		/// </summary>
		public void UpdateJamcRegistration(Connector connector)
		{
			_trace.DebugFormat("MpsService.UpdateJamcRegistration");
			var request = new RestRequest("/Explorer/UpdateJamcRegistration", Method.POST);
			var requestObj = new UploadRegistrationRequest
			{
				CustomerCode = _customerCode,
				ExplorerDataIdentifier = _explorerDataIdentifier,
				ConnectorId = connector.ConnectorId,
				ApiKey = connector.ApiKey 
			};
			request.RequestFormat = DataFormat.Json;
			request.AddBody(requestObj);

			var restClient = new RestClient(_baseMpsApiUri);
			SetProxy(restClient);
			var response = restClient.Execute<BaseResponse>(request);

			if (response.StatusCode == HttpStatusCode.OK)
			{
				if (!response.Data.IsValid)
					throw new InvalidOperationException(string.Format("Unable to updated MpsService.UpdateJamcRegistration: {0}, ", JsonConvert.SerializeObject(response.Data.Errors)));

			}
			else
			{
				throw new InvalidOperationException(string.Format("Unable to updated MpsService.UpdateJamcRegistration, status code: {0}, error: {1} ", response.StatusCode,
					response.Data != null ? JsonConvert.SerializeObject(response.Data.Errors) : response.ErrorMessage));
			}
		}

		/// <summary>
		/// Returns the Connector from a valid OK response. A non-OK status, or an invalid body,
		/// throws InvalidOperationException.
		/// </summary>
		public Connector GetJamcRegistration()
		{
			_trace.DebugFormat("MpsService.GetJamcRegistration");

			var restClient = new RestClient(_baseMpsApiUri);
			SetProxy(restClient);
            var request = new RestRequest("/Explorer/GetJamcRegistration", Method.GET);
            request.AddQueryParameter("customerCode", _customerCode);
			request.AddQueryParameter("explorerDataIdentifier", _explorerDataIdentifier);

			var response = restClient.Execute<GetJamcRegistrationResponse>(request);

			if (response.StatusCode == HttpStatusCode.OK)
			{
				if (!response.Data.IsValid)
					throw new InvalidOperationException(string.Format("Unable to check MpsService.GetJamcRegistration: {0}, ", JsonConvert.SerializeObject(response.Data.Errors)));
				_trace.DebugFormat("MpsService.GetJamcRegistration: Registration data downloaded from cloud");
				return response.Data.Connector;
			}
			throw new InvalidOperationException(string.Format("Unable to check MpsService.GetJamcRegistration, response status code: {0}, Error: {1}, ", response.StatusCode, response.ErrorMessage));
		}

		#region Proxy setup

		/// <summary>
		/// When UseProxy is false, the client's proxy is left unset. Otherwise ProxyPort goes
		/// through Convert.ToInt32. If credentials are enabled, ProxyServiceUser picks the process
		/// account's default credentials; otherwise the stored user name is used with the password
		/// decrypted by CryptoUtils.DecryptStringAES.
		/// </summary>
		private void SetProxy(RestClient client)
		{
			if (_proxyInfo.UseProxy)
			{
				client.Proxy = new System.Net.WebProxy(_proxyInfo.ProxyHost, Convert.ToInt32(_proxyInfo.ProxyPort));

				if (_proxyInfo.UseProxyCredentials)
				{
					if (_proxyInfo.ProxyServiceUser)
					{
						client.Proxy.Credentials = CredentialCache.DefaultCredentials;
					}
					else
					{
						client.Proxy.Credentials = new NetworkCredential(
							_proxyInfo.ProxyUserName,
							CryptoUtils.DecryptStringAES(_proxyInfo.ProxyPassword));
					}
				}
			}
		}

		#endregion Proxy setup

		#endregion Public methods
	}
}
