/*
 * Contract for a service that works with a Jamc connector. Setup takes an API key, proxy settings,
 * a logger and the local configuration. The other members check connector state and diagnostics,
 * register with a key, set authentication, send HP printer details and control connector upgrades
 * and automatic updates.
 */
using Explorer.Jam.Model;
using log4net;
using System.Collections.Generic;

namespace Explorer.Jam.Service
{
    public interface IJamcService
    {
        void Setup(string isvApiKey, ProxyInfo proxyInfo, ILog trace, ILocalConfiguration configuration);

        ConnectorState CheckApiState();

        ConnectorDiagnostic DiagnosticApi();

        Connector RegisterJamc(string regKey);

        void SetAuthentication(string jamcRegKey, string jamcApiKey);

        void UpdateHpPrinterDetails(IList<DeviceIdentifier> hpPrinters, string configItems);

		void CheckProxyParameters();

		void UpgradeJamc(string toVersion);

        void EnableJamcAutoUpdate();
        void DisableJamcAutoUpdate();
    }
}
