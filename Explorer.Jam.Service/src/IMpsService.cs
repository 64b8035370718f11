/*
 * Contract for the MPS cloud side, implemented by MpsService. Setup stores identity, configuration
 * and proxy settings; the other members fetch and update the connector registration, read HP
 * printers from CSV and upload them.
 */
using Explorer.Jam.Model;
using log4net;
using System;
using System.Collections.Generic;

namespace Explorer.Jam.Service
{
	public interface IMpsService
	{
		void Setup(string customerCode, string explorerDataIdentifier, ILog trace, ILocalConfiguration configuration, ProxyInfo proxyInfo, string explorerJamVersion, string baseMpsApiUri);

		void LogException(Exception exception);

		string GetJamcRegistrationKey();

		IList<DeviceIdentifier> LoadHpPrinters();

		void UploadHpPrinters(IList<DeviceIdentifier> hpPrinters, ConnectorState connectorState, int? connectorId);
		
		void UpdateJamcRegistration(Connector connector);

		Connector GetJamcRegistration();
	}
}
