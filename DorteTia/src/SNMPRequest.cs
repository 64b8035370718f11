/*
 * Carries one SNMP request from build to answer. The constructor takes the request objects and
 * creates a manual-reset event. Execute builds the variable list and the PDU, registers the
 * request id with the agent and sends it; Wait blocks on the event, then drops the id and frees
 * the native handles. An answer arrives through SetResult, which records the outcome and signals
 * the event, and Cancel does the same for an abandoned request. Dispose frees everything,
 * including the request objects and the results list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DorteTia;
using Microsoft.VisualC;

namespace DorteTia 
{
    public class SNMPRequest : IDisposable
    {
        /// <summary>
        /// The values of _state that have names; 0 is none, 4 succeeded and 6 cancelled.
        /// </summary>
        public static class RequestState
        {
            /// <summary>
            /// IsTerminated counts every state but PENDING as finished, including 0 for a request
            /// never executed, so Cancel and Free do not cancel such a request.
            /// </summary>
            public const int PENDING = 1;
            public const int TIMEOUT = 3;
            public const int ERROR = 5;
        }

        internal unsafe void FreeHPdu()
        {
            if (_hPdu != System.IntPtr.Zero) {
                // The handle is tested again under the lock, so two threads racing here free it
                // only once; the lock object is the runtime type, which every request of that type
                // shares.
                lock (this.GetType()) {
                    if (_hPdu != System.IntPtr.Zero) {
                        WinSnmpNative.SnmpFreePdu((void*)_hPdu);
                        _hPdu = System.IntPtr.Zero;
                    }
                }
            }
        }

        internal unsafe void FreeHVbl()
        {
            // Zeroing the field makes repeat calls no-ops, as when Free runs after Wait has
            // already freed the handles.
            if (_hVbl != System.IntPtr.Zero) {
                WinSnmpNative.SnmpFreeVbl((void*)_hVbl);
                _hVbl = System.IntPtr.Zero;
            }
        }

        internal unsafe void FreeHWait()
        {
            if (_hWait != System.IntPtr.Zero) {
                WinSnmpNative.CloseHandle((void*)_hWait);
                _hWait = System.IntPtr.Zero;
            }
        }

        internal unsafe SNMPRequest(int pduType, List<SNMPObject> objects, SNMPRemoteAgent remoteAgent)
        {
            SNMPException exc = null;
            int i;

            _results = new List<SNMPObject>();
            _requests = new List<SNMPObject>();
            _pduType = pduType;
            _state = 0;
            _error = SNMPException.Error.NO_ERROR;
            _requestId = 0;

            // The event is manual-reset and starts unsignaled: once set, it stays signaled until
            // ResetEvent, which is why Execute and Wait reset it.
            _hWait = (System.IntPtr)WinSnmpNative.CreateEventW(null, 1, 0, null);
            // Without an event no wait is possible, so construction fails with a generic error after
            // tracing and logging.
            if (_hWait == System.IntPtr.Zero) {
                _error = SNMPException.Error.GENERIC_ERROR;
                exc = new SNMPErrorException(_error, 0, "Failed to create event", null, "SNMPRequest.cpp", 21, "Oct  5 2022", "09:53:59", "0.5");
                SNMPTracer.GetTracer().Trace(exc.ToString());
                EventLog.WriteEntry("SNMPAGENT:Core", exc.ToString(), EventLogEntryType.Error);
                throw exc;
            }

            // The agent may be null here; Execute must then be given one, since with neither it
            // throws NullReferenceException at GetSession.
            _remoteAgent = remoteAgent;
            if (objects != null) {
                for (i = 0; i < objects.Count; i = i + 1) {
                    _requests.Add(objects[i]);
                    // Objects are kept by reference and point back at this request; Free disposes
                    // them, so the request owns them from here on.
                    objects[i].Request = this;
                }
            }
        }

        internal void AddToResult(SNMPObject @object)
        {
            _results.Add(@object);
            // Results point back at this request too; Execute and Dispose clear the list.
            @object.Request = this;
        }

        internal unsafe void SetResult(int error, bool traceIt)
        {
            StringBuilder s = null;

            // Only a pending request takes an outcome, so a late answer after a timeout, cancel or
            // error is ignored and the first outcome wins.
            if (!IsTerminated()) {
                FreeHPdu();
                FreeHVbl();
                _error = error;
                if (_error != SNMPException.Error.NO_ERROR) {
                    _state = RequestState.ERROR;
                    if ((traceIt) && (SNMPTracer.GetTracer().IsEnabled())) {
                        s = new System.Text.StringBuilder();
                        s.Append("rx < error(").Append(_requestId).Append(", ").Append(")");
                        SNMPTracer.GetTracer().Trace(s.ToString());
                    }
                }
                else {
                    _state = 4;
                }
                // Signalling wakes a thread in Wait, or lets a later Wait return at once.
                WinSnmpNative.SetEvent((void*)_hWait);
            }
        }

        internal void SetResult(int error)
        {
            SetResult(error, true);
        }

        internal void SetResult()
        {
            SetResult(0, true);
        }

        internal int GetRequestCount()
        {
            return _requests.Count;
        }

        internal SNMPObject Get(int i)
        {
            return _requests[i];
        }

        void OnDispose()
        {
            // Results are cleared here, so callers copy Results before Dispose, as the helper
            // methods do.
            Free();
            _results.Clear();
        }

        public void Free()
        {
            // A still-pending request is cancelled first, so the agent drops its id before the
            // handles are freed.
            if (!IsTerminated()) {
                Cancel();
            }
            FreeHPdu();
            FreeHVbl();
            FreeHWait();

            // The finally empties the list even if an object's Dispose throws.
            try {
                foreach (SNMPObject @object in _requests) {
                    if (@object != null) {
                        @object.Dispose();
                    }
                }
            }
            finally {
                _requests.Clear();
            }
        }

        /// <summary>
        /// Sends the request objects to the agent in one PDU, values only for a set; Wait collects
        /// the answer. A request made without an agent takes this one.
        /// </summary>
        public unsafe void Execute(SNMPRemoteAgent remoteAgent)
        {
            SNMPException exc = null;
            List<System.IntPtr> allocated = new List<System.IntPtr>();
            int requestId;

            if (remoteAgent != null) {
                _remoteAgent = remoteAgent;
            }
            void* hSession = _remoteAgent.GetSession()._hSession;
            try {
                void* hVbl = WinSnmpNative.SnmpCreateVbl(hSession, null, null);
                foreach (SNMPObject @object in _requests) {
                    WinSnmpNative.smiOID oid = SNMPObject.ToOid(@object.OID, allocated);
                    // Only a set sends real values; get and get-next send NULL for each OID.
                    WinSnmpNative.smiVALUE value = (_pduType == SNMPManager.SNMP_PDU_SET) ? @object.ToValue(allocated) : new WinSnmpNative.smiVALUE { syntax = WinSnmpNative.SNMP_SYNTAX_NULL };
                    // Index 0 makes WinSNMP append a new variable binding, so the list follows the
                    // order of the request objects.
                    WinSnmpNative.SnmpSetVb(hVbl, 0, &oid, &value);
                }
                // A request id of 0 lets WinSNMP assign one; it is read back from the PDU and used
                // as the key in the agent map.
                void* hPdu = WinSnmpNative.SnmpCreatePdu(hSession, _pduType, 0, 0, 0, hVbl);
                WinSnmpNative.SnmpGetPduData(hPdu, null, &requestId, null, null, null);
                _hVbl = (nint)hVbl;
                _hPdu = (nint)hPdu;
                _requestId = requestId;
                // State is reset for a fresh round (pending, no error, no results and an
                // unsignaled event), so an earlier signal cannot end the next Wait.
                _error = SNMPException.Error.NO_ERROR;
                _state = RequestState.PENDING;
                _results.Clear();
                WinSnmpNative.ResetEvent((void*)_hWait);
                // Registered before sending, as the answer may come back at once.
                _remoteAgent.AddToRequestMap(requestId, this);
                if (SNMPTracer.GetTracer().IsEnabled()) {
                    SNMPTracer.GetTracer().Trace("tx > " + SNMPManager.PduToStr(_remoteAgent._hEntity, null, _remoteAgent._hContext, _pduType, requestId, 0, hVbl));
                }
                if (WinSnmpNative.SnmpSendMsg(hSession, null, _remoteAgent._hEntity, _remoteAgent._hContext, hPdu) != WinSnmpNative.SNMPAPI_SUCCESS) {
                    // On a failed send the id is removed at once; the PDU and list handles stay
                    // stored for Free or Dispose to release.
                    _remoteAgent.RemoveFromRequestMap(requestId);
                    _state = RequestState.ERROR;
                    _error = SNMPException.Error.GENERIC_ERROR;
                    exc = new SNMPErrorException(_error, 0, "Failed to send request to " + _remoteAgent.GetDisplayInformation(), null, "", 0, "", "", "");
                    SNMPTracer.GetTracer().Trace(exc.ToString());
                    throw exc;
                }
            }
            finally {
                // Memory allocated while converting OIDs and values is released once the send has
                // returned or failed.
                foreach (System.IntPtr memory in allocated) {
                    Marshal.FreeHGlobal(memory);
                }
            }
        }

        public List<SNMPObject> Results
        {
            // This is the live list, not a copy: the next Execute or Dispose empties it.
            get { return _results; }
        }
            
        /// <summary>
        /// No-op unless ongoing; removes the id from the agent map and signals the event, so a
        /// thread in Wait, or a later Wait, returns.
        /// </summary>
        public unsafe void Cancel()
        {
            StringBuilder s = null;

            if (!IsTerminated()) {
                // The agent cancels the id with the session and removes it from its map, if it is
                // still there.
                _remoteAgent.Cancel(_requestId);
                if (SNMPTracer.GetTracer().IsEnabled()) {
                    s = new System.Text.StringBuilder();
                    s.Append("rx < cancelled(").Append(_requestId).Append(")");
                    SNMPTracer.GetTracer().Trace(s.ToString());
                }
                _requestId = 0;
                FreeHPdu();
                FreeHVbl();
                _error = SNMPException.Error.NO_ERROR;
                // State 6 is cancelled, with NO_ERROR, so neither Succeeded nor TimedOut is true.
                _state = 6;
                WinSnmpNative.SetEvent((void*)_hWait);
            }
        }

        public unsafe void Wait(uint timeout)
        {
            SNMPException exc = null;
            StringBuilder s = null;
            uint r;

            // The timeout is in milliseconds, as WaitForSingleObject takes it.
            r = WinSnmpNative.WaitForSingleObject((void*)_hWait, timeout);
            WinSnmpNative.ResetEvent((void*)_hWait);

            // The id is dropped even after success, so a later answer for it finds no request in
            // the agent map; the agent's Cancel does nothing for an id already removed.
            _remoteAgent.Cancel(_requestId);
            FreeHPdu();
            FreeHVbl();
            // The event is closed as well, so a request supports one Execute and Wait round; Walk
            // builds a new request for each step.
            FreeHWait();
            // A failed wait marks the request as a generic error and throws.
            if (r == SNMPRequests.WAIT_FAILED) {
                _state = RequestState.ERROR;
                _error = SNMPException.Error.GENERIC_ERROR;
                _requestId = 0;
                exc = new SNMPErrorException(_error, 0, "Wait failed", null, "SNMPRequest.cpp", 262, "Oct  5 2022", "09:53:59", "0.5");
                SNMPTracer.GetTracer().Trace(exc.ToString());
                EventLog.WriteEntry("SNMPAGENT:Core", exc.ToString(), EventLogEntryType.Error);

                throw exc;
            }
            // 0x102 is WaitForSingleObject's timeout result, and a request still pending after the
            // wait counts as timed out as well. Either way the error is NO_ERROR, so callers check
            // TimedOut rather than GetError.
            if ((r == 0x102L) || (_state == RequestState.PENDING)) {
                _state = RequestState.TIMEOUT;
                _error = SNMPException.Error.NO_ERROR;
                if (SNMPTracer.GetTracer().IsEnabled()) {
                    s = new System.Text.StringBuilder();
                    s.Append("rx < timeout(").Append(_requestId).Append(", ").Append(timeout).Append(")");
                    SNMPTracer.GetTracer().Trace(s.ToString());
                }
            }
            // Any other outcome recorded by SetResult or Cancel is kept as it is.
            _requestId = 0;
        }

        public void Wait()
        {
            Wait(SNMPRequests.INFINITE);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsTerminated()
        {
            return _state != RequestState.PENDING;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool TimedOut()
        {
            return _state == RequestState.TIMEOUT;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Succeeded()
        {
            return _state == 4;
        }

        public int GetError()
        {
            return _error;
        }

        public string GetErrorAsString()
        {
            return SNMPManager.PduErrorToStr(_error);
        }

        public int GetResultCount()
        {
            return _results.Count;
        }

        public SNMPObject GetResult(int i)
        {
            return _results[i];
        }

        public string GetDisplayInformation()
        {
            StringBuilder s = null;
            int i;

            s = new System.Text.StringBuilder();
            // The text gives the type, state, error, request OIDs and results, for example "<type>
            // Request: SUCCEEDED(0) [1.3.6.1.2.1.1.5.0] = [<result>]", with the type text taken
            // from SNMPManager.
            s.Append(SNMPManager.PduTypeToStr(_pduType)).Append(" Request: ");
            switch (_state) {
            case 0:
                s.Append("NONE");
                break;
            case RequestState.PENDING:
                s.Append("ONGOING");
                break;
            case RequestState.TIMEOUT:
                s.Append("TIMEDOUT");
                break;
            case 4:
                s.Append("SUCCEEDED");
                break;
            case RequestState.ERROR:
                s.Append("ERROR");
                break;
            case 6:
                s.Append("CANCELLED");
                break;
            // State 2 has no name and shows as "?", like any value outside 0 to 6.
            case 2:
            default:
                s.Append("?");
                break;
            }
            s.Append("(").Append(_error).Append(") [");
            i = 0;
            foreach (SNMPObject @object in _requests) {
                if (i++ > 0) {
                    s.Append(", ");
                }
                s.Append(@object.OID);
            }
            s.Append("] = [");
            i = 0;
            foreach (SNMPObject @object in _results) {
                if (i++ > 0) {
                    s.Append(", ");
                }
                s.Append(@object.GetDisplayInformation());
            }
            s.Append("]");
            return s.ToString();
        }

        public SNMPRequest Clone()
        {
            // The clone keeps the PDU type and the agent and gets copies of the request objects,
            // made with SNMPObject's copy constructor; its results, state and request id start
            // fresh, and it has its own event.
            SNMPRequest re = new SNMPRequest(_pduType, null, _remoteAgent);

            foreach (SNMPObject @object in _requests) {
                re._requests.Add(new SNMPObject(@object));
            }
            return re;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal nint _hPdu;
        internal nint _hVbl;
        internal nint _hWait;
        internal List<SNMPObject> _results;
        internal List<SNMPObject> _requests;
        /// <summary>
        /// This is the id of the message in flight, used as the key in the agent map; it is 0 when
        /// there is none.
        /// </summary>
        internal int _requestId;
        internal int _error;
        /// <summary>
        /// Execute moves it to PENDING, and SetResult, Cancel, Wait or a failed send moves it out
        /// again.
        /// </summary>
        internal int _state;
        internal int _pduType;
        internal SNMPRemoteAgent _remoteAgent;
    }
}
