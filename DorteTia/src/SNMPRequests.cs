/*
 * Groups SNMP requests so they can be executed against one remote agent, cancelled and waited on
 * together. Add stores what each request's Clone returns, and Clear, also reached through Dispose,
 * disposes every stored request before emptying the list. Wait gathers each request's wait handle
 * and blocks on them in one native wait. It then cleans up every request: it resets its event,
 * cancels it on its agent, calls FreeHPdu and FreeHVbl, and settles its final state. A failed wait
 * marks all requests as errors and throws only after that cleanup.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorteTia
{
    public class SNMPRequests : IDisposable
    {
        /// <summary>
        /// Matches the Win32 limit on handles that one WaitForMultipleObjects call accepts, so Wait
        /// throws before waiting on a batch of, for example, 65 requests.
        /// </summary>
        private const int MAXIMUM_WAIT_OBJECTS = 64;
        internal const uint INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// Has the same value as INFINITE, but Wait compares it only against the wait result and
        /// never against a timeout.
        /// </summary>
        internal const uint WAIT_FAILED = 0xFFFFFFFF;

        // Data members
        protected List<SNMPRequest> _requests;

        public SNMPRequests()
        {
            _requests = new List<SNMPRequest>();
        }

        private void OnDispose()
        {
            Clear();
        }

        public void Add(SNMPRequest request)
        {
            // Stores what request.Clone() returns rather than the argument itself, and that stored
            // object is what Clear later disposes.
            _requests.Add(request.Clone());
        }

        public int Count()
        {
            return _requests.Count;
        }

        public SNMPRequest Get(int i)
        {
            return _requests[i];
        }

        public void Clear()
        {
            foreach (SNMPRequest request in _requests)
            {
                if (null != request)
                {
                    request.Dispose();
                }
            }
            _requests.Clear();
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect Execute, Wait and Clear.
        /// </summary>
        public List<SNMPRequest> Requests
        {
            get
            {
                return _requests;
            }
        }

        /// <summary>
        /// Calls Execute on each request in list order, all against the same agent.
        /// </summary>
        public void Execute(SNMPRemoteAgent remoteAgent)
        {
            foreach (SNMPRequest request in _requests)
            {
                request.Execute(remoteAgent);
            }
        }

        // Specific methods.
        public void Cancel()
        {
            foreach (SNMPRequest request in _requests)
            {
                request.Cancel();
            }
        }

        public unsafe void Wait(uint timeout)
        {
            SNMPException notSupportedEx = null;
            StringBuilder buf = null;
            SNMPException ex = null;
            int count = _requests.Count;
            IntPtr[] hWaits = new IntPtr[count];
            int index = 0;
            // Checked before any waiting, so an oversized batch leaves every request untouched;
            // the error is traced and written to the event log before it is thrown.
            if (_requests.Count > MAXIMUM_WAIT_OBJECTS)
            {
                notSupportedEx = new SNMPErrorException(SNMPException.Error.GENERIC_ERROR, 0, "Cannot wait for that many requests", null, "SNMPRequests.cpp", 60, "Oct  5 2022", "09:53:59", "0.5");
                SNMPTracer.GetTracer().Trace(notSupportedEx.ToString());
                System.Diagnostics.EventLog.WriteEntry("SNMPAGENT:Core", notSupportedEx.ToString(), System.Diagnostics.EventLogEntryType.Error);
                throw notSupportedEx;
            }
            foreach (SNMPRequest r in _requests)
            {
                hWaits[index++] = r._hWait;
            }
            // Waits for all handles at once, so this returns only when every request has signalled
            // or the timeout expires; an empty batch has nothing to wait for.
            if (count == 0)
            {
                return;
            }
            // Passing true waits for all handles. The result is WAIT_FAILED on failure; any other
            // value, a timeout included, lets the loop below settle each request by its current
            // state.
            uint idx = WinSnmpNative.WaitForMultipleObjects((uint)_requests.Count, hWaits, true, timeout);
            foreach (SNMPRequest r in _requests)
            {
                // Cleanup runs for every request whatever the wait result, so each one leaves with
                // its event reset, its id cancelled on its agent and its handles freed.
                WinSnmpNative.ResetEvent((void*)r._hWait);
                r._remoteAgent.Cancel(r._requestId);
                r.FreeHPdu();
                r.FreeHVbl();
                // Checked before the PENDING test, so a failed wait marks requests as ERROR rather
                // than TIMEOUT.
                if (idx == WAIT_FAILED)
                {
                    r._state = SNMPRequest.RequestState.ERROR;
                    r._error = SNMPException.Error.GENERIC_ERROR;
                }

                // A request still PENDING after the wait never completed, so it is marked TIMEOUT
                // with NO_ERROR rather than as a failure; the trace line records its id and the
                // timeout used.
                if (r._state == SNMPRequest.RequestState.PENDING)
                {
                    r._state = SNMPRequest.RequestState.TIMEOUT;
                    r._error = SNMPException.Error.NO_ERROR;
                    if (SNMPTracer.GetTracer().IsEnabled())
                    {
                        buf = new StringBuilder();
                        buf.Append("rx < timeout(").Append(r).AppendFormat("{0}, {1}", r._requestId, timeout);
                        buf.Append(")");
                        SNMPTracer.GetTracer().Trace(buf.ToString());
                    }
                }
                // Zeroed after the cancel, so the request no longer holds the cancelled id.
                r._requestId = 0;
            }
            // Thrown only after every request has been cleaned up, so a caller that catches it
            // still finds settled request states.
            if (idx == WAIT_FAILED)
            {
                ex = new SNMPErrorException(SNMPException.Error.GENERIC_ERROR, 0, "Wait failed", null, "SNMPRequests.cpp", 110, "Oct  5 2022", "09:53:59", "0.5");
                SNMPTracer.GetTracer().Trace(ex.ToString());
                System.Diagnostics.EventLog.WriteEntry("SNMPAGENT:Core", ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                throw ex;
            }
        }

        public void Wait()
        {
            // INFINITE makes the wait block until every request signals.
            Wait(INFINITE);
        }

        public bool IsTerminated()
        {
            // Starts true, so an empty collection counts as terminated; the loop stops at the
            // first request that is not yet terminated.
            bool retVal = true;
            foreach (SNMPRequest request in _requests)
            {
                if (request.IsTerminated() == false)
                {
                    retVal = false;
                    break;
                }
            }
            return retVal;
        }

        public String GetDisplayInformation()
        {
            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free your managed resources.
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
