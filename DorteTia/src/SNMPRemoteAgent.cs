using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorteTia;
using Microsoft.VisualC;

namespace DorteTia
{
    /// <summary>
    /// A target agent: holds the native entity and context handles, the session, and a map of
    /// pending requests by request id.
    /// </summary>
    public class SNMPRemoteAgent : IDisposable
    {
        /// <summary>
        /// Resolves the agent's entity and its community's context in the session, which is a new
        /// one owned by this agent when none is given, and registers with the session.
        /// </summary>
        public unsafe SNMPRemoteAgent(string name, string community, uint port, SNMPSession session)
        {
            SNMPException exc = null;
            WinSnmpNative.smiOCTETS octets;

            _requests = new Dictionary<int, SNMPRequest>();
            _name = name;
            _community = community;
            _port = port;
            _mySession = (session == null);
            _session = _mySession ? new SNMPSession() : session;

            _hEntity = WinSnmpNative.SnmpStrToEntity(_session._hSession, name);
            if (_hEntity != null && 0 != port) {
                WinSnmpNative.SnmpSetPort(_hEntity, port);
            }
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(community);
            fixed (byte* text = bytes) {
                octets.len = (uint)bytes.Length;
                octets.ptr = text;
                _hContext = WinSnmpNative.SnmpStrToContext(_session._hSession, &octets);
            }
            if (_hEntity == null || _hContext == null) {
                exc = new SNMPErrorException(SNMPException.Error.GENERIC_ERROR, 0, "Cannot reach " + GetDisplayInformation(), null, "", 0, "", "", "");
                SNMPTracer.GetTracer().Trace(exc.ToString());
                OnDispose();
                throw exc;
            }
            _isInitialized = true;
            _session.RegisterRemoteAgent(this);
        }

        internal unsafe void* GetCommunityHandle()
        {
            return _hEntity;
        }

        internal unsafe void* GetContextHandle()
        {
            return _hContext;
        }

        internal SNMPSession GetSession()
        {
            return _session;
        }

        /// <summary>
        /// Adding to or removing from the map takes the map's lock, as Get and OnDispose do.
        /// </summary>
        internal void AddToRequestMap(int id, SNMPRequest request)
        {
            lock (_requests) { _requests[id] = request; }
        }

        internal void RemoveFromRequestMap(int id)
        {
            lock (_requests) { _requests.Remove(id); }
        }

        internal SNMPRequest Get(int id)
        {
            SNMPRequest rv = null;

            lock (_requests) {
                if (_requests.ContainsKey(id)) {
                    rv = _requests[id];
                }
            }
            return rv;
        }

        /// <summary>
        /// Only ids still present in the map are cancelled with the session, so repeated cancels of
        /// the same id are harmless; once an owned session is disposed, its messages went with it.
        /// </summary>
        internal unsafe void Cancel(int id)
        {
            SNMPRequest request = Get(id);
            if (request != null) {
                if (this._session != null) {
                    WinSnmpNative.SnmpCancelMsg(this._session._hSession, id);
                }
                RemoveFromRequestMap(id);
            }
        }

        /// <summary>
        /// Releases native handles once, disposes the session only if this agent owns it, then
        /// cancels pending requests.
        /// </summary>
        unsafe void OnDispose()
        {
            if (_isInitialized) {
                _session.UnregisterRemoteAgent(this);
                WinSnmpNative.SnmpFreeContext(_hContext);
                WinSnmpNative.SnmpFreeEntity(_hEntity);
                _isInitialized = false;
            }
            if ((_mySession) && (_session != null)) {
                _session.Dispose();
                _session = null;
            }
            // Monitor is reentrant, so Cancel's Get can take the same lock while this loop holds
            // it; the loop runs over a copy, as Cancel removes each id from the map.
            lock (_requests) {
                foreach (KeyValuePair<int, SNMPRequest> entry in new Dictionary<int, SNMPRequest>(_requests)) {
                    Cancel(entry.Key);
                }
            }
        }

        public string Name()
        {
            return _name;
        }

        public string Community()
        {
            return _community;
        }

        public string GetDisplayInformation()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            // Port 0 is left out of the display text.
            if (0 != this._port) {
                s.Append("Remote Agent ").Append(_name).Append(":").Append(_port.ToString()).Append(" ").Append(_community);
            }
            else {
                s.Append("Remote Agent ").Append(_name).Append(" ").Append(_community);
            }
            return s.ToString();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                this.OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal string _name;
        internal string _community;
        internal uint _port;
        internal bool _isInitialized;
        internal bool _mySession;
        internal SNMPSession _session;
        internal unsafe void* _hEntity;
        internal unsafe void* _hContext;
        internal Dictionary<int, SNMPRequest> _requests;
    }
}
