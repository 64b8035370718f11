using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DorteTia
{
	/// <summary> Represents an open SNMP session.
	/// Maintains information necessary for agent management but provides no agent
	/// management functions. Use SNMPRemoteAgent to initialize instances of
	/// SNMPSession, and for agent management functions. </summary>
	public class SNMPSession : IDisposable
	{
		/// <summary>
		/// Process-wide count of open sessions, changed under the id map's lock; a session counts
		/// down once, however often it is closed.
		/// </summary>
		internal static int _sessions = 0;
		internal static Dictionary<int,SNMPSession> _sessionsById = new Dictionary<int,SNMPSession>();
		internal static int _lastSessionId = 0;

		/// <summary>
		/// Null means the handle is already released; FreeHSession tests and sets it under a type
		/// lock so SnmpClose runs at most once.
		/// </summary>
		internal unsafe void* _hSession; // handle for this session (IntPtr)
		internal snmpCallBackFunctionDelegate _callbackDelegate;
		internal int _sessionId;

		// remote agents of this session, keyed by their context handle
		public readonly Dictionary<IntPtr,SNMPRemoteAgent> _remoteAgents = new Dictionary<IntPtr,SNMPRemoteAgent>();

		/// <summary> Opens a WinSNMP session whose callback receives the agents' answers, and
		/// registers it with the manager. </summary>
		public unsafe SNMPSession()
		{
			SNMPManager manager = SNMPManager.GetManager();
			_callbackDelegate = new snmpCallBackFunctionDelegate(OnMessage);
			_hSession = WinSnmpNative.SnmpCreateSession(null, 0, _callbackDelegate, null);
			if (_hSession == null)
			{
				SNMPException exc = new SNMPErrorException(SNMPException.Error.GENERIC_ERROR, 0, "Failed to create session", null, "", 0, "", "", "");
				SNMPTracer.GetTracer().Trace(exc.ToString());
				throw exc;
			}
			lock (_sessionsById)
			{
				_sessionId = ++_lastSessionId;
				_sessionsById[_sessionId] = this;
				++_sessions;
			}
			manager.RegisterSession(this);
		}

		/// <summary> Called by WinSNMP when a message waits: receives it, finds its request by id
		/// through the session's agents, adds the variables of an answer without error as results
		/// and completes the request. INTERNAL. </summary>
		internal unsafe uint OnMessage(IntPtr hSession, IntPtr hWnd, uint wMsg, uint wParam, int lParam, void* lpClientData)
		{
			void* hSrcEntity = null, hDstEntity = null, hContext = null, hPdu = null, hVbl = null;
			int pduType, requestId, error, errorIndex;

			if (WinSnmpNative.SnmpRecvMsg((void*)hSession, &hSrcEntity, &hDstEntity, &hContext, &hPdu) != WinSnmpNative.SNMPAPI_SUCCESS)
				return WinSnmpNative.SNMPAPI_SUCCESS;
			try
			{
				WinSnmpNative.SnmpGetPduData(hPdu, &pduType, &requestId, &error, &errorIndex, &hVbl);
				if (SNMPTracer.GetTracer().IsEnabled())
					SNMPTracer.GetTracer().Trace("rx < " + SNMPManager.PduToStr(hDstEntity, hSrcEntity, hContext, pduType, requestId, error, hVbl));

				SNMPRequest request = null;
				foreach (SNMPRemoteAgent agent in new List<SNMPRemoteAgent>(_remoteAgents.Values))
				{
					request = agent.Get(requestId);
					if (request != null)
						break;
				}
				if (request != null)
				{
					uint count = (error == 0) ? WinSnmpNative.SnmpCountVbl(hVbl) : 0;
					for (uint i = 1; i <= count; i++)
					{
						SNMPObject @object = SNMPObject.FromVbl(hVbl, i);
						if (@object != null)
							request.AddToResult(@object);
					}
					request.SetResult(error);
				}
			}
			finally
			{
				WinSnmpNative.SnmpFreeVbl(hVbl);
				WinSnmpNative.SnmpFreePdu(hPdu);
				WinSnmpNative.SnmpFreeContext(hContext);
				WinSnmpNative.SnmpFreeEntity(hDstEntity);
				WinSnmpNative.SnmpFreeEntity(hSrcEntity);
			}
			return WinSnmpNative.SNMPAPI_SUCCESS;
		}

		/// <summary>
		/// Unregistering must come before CloseSession, because the manager keys sessions by
		/// _hSession and FreeHSession nulls it afterwards.
		/// </summary>
		private void DisposeManaged()
		{
			// Calling GetManager here restarts the native subsystem if the manager was already
			// cleaned up.
			SNMPManager manager = SNMPManager.GetManager();
			manager.UnregisterSession(this);
			CloseSession();
		}

		internal unsafe void FreeHSession()
		{
			if (_hSession != null)
			{
				// Double-checked: the outer test skips the lock on the common already-freed path,
				// the inner test stops two threads both closing the handle.
				lock (GetType())
				{
					if (_hSession != null)
					{
						WinSnmpNative.SnmpClose((IntPtr)_hSession);
						_hSession = null;
					}
				}
			}
		}

		/// <summary> Processes an incoming trap request. INTERNAL </summary>
		internal unsafe void ProcessTrap(SNMPObject* @object)
		{
		}

		/// <summary> Closes the session, forgets its remote agents and releases
		/// the hSession handle. </summary>
		public void CloseSession()
		{
			_callbackDelegate = null;
			// The id map is locked on itself, while the handle is guarded by the type lock, so
			// these two pieces of state use separate locks.
			lock (_sessionsById) { if (_sessionsById.Remove(_sessionId)) --_sessions; }

			_remoteAgents.Clear();

			FreeHSession();
		}

		/// <summary> Remove a RemoteAgent from the session. INTERNAL. </summary>
		/// <param name="ragent">The agent to remove from the session's list of agents</param> 
		public unsafe void UnregisterRemoteAgent(SNMPRemoteAgent ragent)
		{
			// Agents are keyed by context handle, so an agent whose handle has changed since
			// registration is not found and stays in the map.
			IntPtr handle = (IntPtr)ragent.GetContextHandle();
			_remoteAgents.Remove(handle);
		}

		/// <summary> Add a RemoteAgent to the session. INTERNAL. </summary>
		/// <param name="ragent">The agent to add to the session's list of agents</param>
		public unsafe void RegisterRemoteAgent(SNMPRemoteAgent ragent)
		{
			IntPtr handle = (IntPtr)ragent.GetContextHandle();
			// The indexer replaces any agent already registered under the same context handle
			// instead of throwing.
			_remoteAgents[handle] = ragent;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				// dispose of managed resources
				DisposeManaged();
		}

		/// <summary> Releases resources and marks object unusable. </summary> 
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
