/*
 * Test doubles for the connector and portal client interfaces. FakeJamcService answers from public
 * fields that the test sets, and appends the name of each recorded call to Calls so a test can
 * check which operations ran and in what order. FakeMpsService returns whatever Registration the
 * test assigns and keeps the status passed to UploadHpPrinters. Both Setup methods do nothing, so
 * neither fake needs configuring before use.
 */
using System;
using System.Collections.Generic;
using Explorer.Jam.Model;
using Explorer.Jam.Service;
using log4net;

namespace FleetManager.Tests.Console
{
    /// <summary>
    /// A connector client whose diagnostic and state answers are set by the test, and which
    /// records the calls it is given. A null DiagnosticResult or State throws.
    /// </summary>
    public class FakeJamcService : IJamcService
    {
        /// <summary>
        /// With these defaults the connector reports a healthy diagnostic and a running state until
        /// a test changes them.
        /// </summary>
        public string DiagnosticResult = "OK";
        public string DiagnosticAction = "None";
        public string State = "RunningAsService";
        /// <summary>
        /// One entry is added per recorded call, in call order. DiagnosticApi and Setup add
        /// nothing. UpgradeJamc appends its version after a space, so UpgradeJamc("2.0") records
        /// "UpgradeJamc 2.0".
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public void Setup(string isvApiKey, ProxyInfo proxyInfo, ILog trace, ILocalConfiguration configuration) { }

        public ConnectorState CheckApiState()
        {
            // The call is recorded before the null check, so it still appears in Calls when the
            // method throws.
            Calls.Add("CheckApiState");
            if (State == null)
            {
                throw new InvalidOperationException("no state");
            }
            // The version is always "1.0.0"; only Status follows the test's field.
            return new ConnectorState { Status = State, Version = "1.0.0" };
        }

        public ConnectorDiagnostic DiagnosticApi()
        {
            if (DiagnosticResult == null)
            {
                throw new InvalidOperationException("no diagnostic");
            }
            return new ConnectorDiagnostic { Result = DiagnosticResult, Action = DiagnosticAction };
        }

        /// <summary>
        /// This method always records and then throws, so any registration attempted through this
        /// fake fails.
        /// </summary>
        public Connector RegisterJamc(string regKey) { Calls.Add("RegisterJamc"); throw new InvalidOperationException("refused"); }
        public void SetAuthentication(string jamcRegKey, string jamcApiKey) { Calls.Add("SetAuthentication"); }
        public void UpdateHpPrinterDetails(IList<DeviceIdentifier> hpPrinters, string configItems) { Calls.Add("UpdateHpPrinterDetails"); }
        public void CheckProxyParameters() { Calls.Add("CheckProxyParameters"); }
        public void UpgradeJamc(string toVersion) { Calls.Add("UpgradeJamc " + toVersion); }
        public void EnableJamcAutoUpdate() { Calls.Add("EnableJamcAutoUpdate"); }
        public void DisableJamcAutoUpdate() { Calls.Add("DisableJamcAutoUpdate"); }
    }

    /// <summary>
    /// A portal client holding the registration the test sets and keeping the status uploaded.
    /// </summary>
    public class FakeMpsService : IMpsService
    {
        public Connector Registration;
        public string UploadedStatus;

        public void Setup(string customerCode, string explorerDataIdentifier, ILog trace, ILocalConfiguration configuration, ProxyInfo proxyInfo, string explorerJamVersion, string baseMpsApiUri) { }
        public void LogException(Exception exception) { }
        /// <summary>
        /// A new random value is returned on every call, so two calls never give the same key.
        /// </summary>
        public string GetJamcRegistrationKey() { return Guid.NewGuid().ToString(); }
        /// <summary>
        /// The list always holds exactly one default identifier, so callers never see an empty
        /// list.
        /// </summary>
        public IList<DeviceIdentifier> LoadHpPrinters() { return new List<DeviceIdentifier> { new DeviceIdentifier() }; }
        /// <summary>
        /// Only the Status is kept. A null connectorState throws NullReferenceException here.
        /// </summary>
        public void UploadHpPrinters(IList<DeviceIdentifier> hpPrinters, ConnectorState connectorState, int? connectorId) { UploadedStatus = connectorState.Status; }
        public void UpdateJamcRegistration(Connector connector) { }
        /// <summary>
        /// This returns null until the test assigns Registration.
        /// </summary>
        public Connector GetJamcRegistration() { return Registration; }
    }
}
