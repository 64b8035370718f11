using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace DorteTia
{
  /// <summary> Provides services for open sessions and to manage overall library
  /// functions. </summary>
  public partial class SNMPManager : IDisposable
  {
    /// <summary>
    /// PDU tag values; PduTypeToStr maps any other value to "?".
    /// </summary>
    internal const int SNMP_PDU_GET = 0xA0;
    internal const int SNMP_PDU_GETNEXT = 0xA1;
    private const int SNMP_PDU_RESPONSE = 0xA2;
    internal const int SNMP_PDU_SET = 0xA3;
    private const int SNMP_PDU_V1TRAP = 0xA4;
    private const int SNMP_PDU_GETBULK = 0xA5;
    private const int SNMP_PDU_INFORM = 0xA6;
    private const int SNMP_PDU_TRAP = 0xA7;

    /// <summary>
    /// Error-status codes 0 to 18; PduErrorToStr maps anything outside this range, including
    /// negatives, to "?".
    /// </summary>
    private const int SNMP_PDU_ERROR_NOERROR = 0;
    private const int SNMP_PDU_ERROR_TOOBIG = 1;
    internal const int SNMP_PDU_ERROR_NOSUCHNAME = 2;
    private const int SNMP_PDU_ERROR_BADVALUE = 3;
    private const int SNMP_PDU_ERROR_READONLY = 4;
    private const int SNMP_PDU_ERROR_GENERR = 5;
    private const int SNMP_PDU_ERROR_NOACCESS = 6;
    private const int SNMP_PDU_ERROR_WRONGTYPE = 7;
    private const int SNMP_PDU_ERROR_WRONGLENGTH = 8;
    private const int SNMP_PDU_ERROR_WRONGENCODING = 9;
    private const int SNMP_PDU_ERROR_WRONGVALUE = 10;
    private const int SNMP_PDU_ERROR_NOCREATION = 11;
    private const int SNMP_PDU_ERROR_INCONSISTENTVALUE = 12;
    private const int SNMP_PDU_ERROR_RESOURCEUNAVAILABLE = 13;
    private const int SNMP_PDU_ERROR_COMMITFAILED = 14;
    private const int SNMP_PDU_ERROR_UNDOFAILED = 15;
    private const int SNMP_PDU_ERROR_AUTHORIZATIONERROR = 16;
    private const int SNMP_PDU_ERROR_NOTWRITABLE = 17;
    private const int SNMP_PDU_ERROR_INCONSISTENTNAME = 18;

    /// <summary>
    /// Created in the static initializer, so the constructor's reset of the static _isInitialized
    /// flag runs once, before any GetManager call.
    /// </summary>
    internal static SNMPManager _snmpManager = new SNMPManager(); // singleton instance
	internal static bool _isInitialized = false;
	internal uint _nMajorVersion = 0, _nMinorVersion = 0, _nLevel = 0;
	/// <summary>
	/// Keyed by the native session handle, so a session must be registered after its handle is set
	/// and unregistered before it is freed.
	/// </summary>
	internal Dictionary<IntPtr,SNMPSession> _sessions = new Dictionary<IntPtr,SNMPSession>(); // dictionary of sessions, using hSession key

    /// <summary> Cleanup manager SNMP system functions. </summary>
	internal void Cleanup()
	{
		// Clearing the flag first makes a second Cleanup a no-op; the next GetManager will run
		// Startup again.
		if (_isInitialized)
		{
			_isInitialized = false;
			// Only the manager's lookup table is cleared; the sessions and their native handles
			// are not closed here.
			lock (GetType()) { _sessions.Clear(); }

			WinSnmpNative.SnmpCleanup();
		}
    }

    internal static string PduTypeToStr(int type)
    {
      switch (type)
      {
      case SNMP_PDU_GET: return "GET";
      case SNMP_PDU_GETNEXT: return "GETNEXT";
      case SNMP_PDU_RESPONSE: return "RESPONSE";
      case SNMP_PDU_SET: return "SET";
      case SNMP_PDU_V1TRAP: return "V1TRAP";
      case SNMP_PDU_GETBULK: return "GETBULK";
      case SNMP_PDU_INFORM: return "INFORM";
      case SNMP_PDU_TRAP: return "TRAP";
      default: return "?";
      }
    }

    /// <summary> Convert a SNMP error to a string. </summary>
    internal static string PduErrorToStr(int error)
    {
      switch (error)
      {
      case SNMP_PDU_ERROR_NOERROR: return "No error";
      case SNMP_PDU_ERROR_TOOBIG: return "Too big";
      case SNMP_PDU_ERROR_NOSUCHNAME: return "No such name";
      case SNMP_PDU_ERROR_BADVALUE: return "Bad value";
      case SNMP_PDU_ERROR_READONLY: return "Read only";
      case SNMP_PDU_ERROR_GENERR: return "Generic error";
      case SNMP_PDU_ERROR_NOACCESS: return "No access";
      case SNMP_PDU_ERROR_WRONGTYPE: return "Wrong type";
      case SNMP_PDU_ERROR_WRONGLENGTH: return "Wrong length";
      case SNMP_PDU_ERROR_WRONGENCODING: return "Wrong coding";
      case SNMP_PDU_ERROR_WRONGVALUE: return "Wrong value";
      case SNMP_PDU_ERROR_NOCREATION: return "No creation";
      case SNMP_PDU_ERROR_INCONSISTENTVALUE: return "Inconsistent value";
      case SNMP_PDU_ERROR_RESOURCEUNAVAILABLE: return "Resource unavailable";
      case SNMP_PDU_ERROR_COMMITFAILED: return "Commit failed";
      case SNMP_PDU_ERROR_UNDOFAILED: return "Undo failed";
      case SNMP_PDU_ERROR_AUTHORIZATIONERROR: return "Authorization error";
      case SNMP_PDU_ERROR_NOTWRITABLE: return "Not writable";
      case SNMP_PDU_ERROR_INCONSISTENTNAME: return "Inconsistent name";
      default: return "?";
      }
    }

    /// <summary> Convert the SNMP PDU fields to a human-readable string, such as
    /// "GET(12) [1.3.6.1.2.1.1.5.0 = NULL: ]"; without withValues only the OIDs are listed. </summary>
    internal static unsafe string PduToStr(void *hDstEntity, void *hSrcEntity, void *hContext, int pduType, int pduId, int pduError, void *hVbl, bool withValues)
    {
      System.Text.StringBuilder s = new System.Text.StringBuilder();
      s.Append(PduTypeToStr(pduType)).Append("(").Append(pduId).Append(")");
      if (pduError != SNMP_PDU_ERROR_NOERROR)
        s.Append(" ").Append(PduErrorToStr(pduError));
      s.Append(" [");
      uint count = (hVbl != null) ? WinSnmpNative.SnmpCountVbl(hVbl) : 0;
      for (uint i = 1; i <= count; i++)
      {
        SNMPObject @object = SNMPObject.FromVbl(hVbl, i);
        if (i > 1)
          s.Append(", ");
        if (@object != null)
          s.Append(withValues ? @object.GetDisplayInformation() : @object.OID);
      }
      return s.Append("]").ToString();
    }

    /// <summary> Convert the SNMP PDU fields to a human-readable string. </summary>
    internal static unsafe string PduToStr(void *hDstEntity, void *hSrcEntity, void *hContext, int pduType, int pduId, int pduError, void *hVbl)
    {
      // Forwards to the overload with a trailing flag of true.
      return PduToStr(hDstEntity, hSrcEntity, hContext, pduType, pduId, pduError, hVbl, true);
    }

	/// <summary> Creates the manager and resets the initialized state. INTERNAL. </summary>
	public SNMPManager()
	{
		_isInitialized = false;
	}

	private void DisposeManaged()
	{
		Cleanup();
	}

	/// <summary> Starts WinSNMP and keeps the version and level it reports. INTERNAL. </summary>
	internal unsafe void Startup()
	{
		uint nMajorVersion, nMinorVersion, nLevel, nTranslateMode, nRetransmitMode;

		if (WinSnmpNative.SnmpStartup(&nMajorVersion, &nMinorVersion, &nLevel, &nTranslateMode, &nRetransmitMode) != WinSnmpNative.SNMPAPI_SUCCESS)
		{
			SNMPException exc = new SNMPErrorException(SNMPException.Error.GENERIC_ERROR, 0, "Failed to start WinSNMP", null, "", 0, "", "", "");
			SNMPTracer.GetTracer().Trace(exc.ToString());
			throw exc;
		}
		_nMajorVersion = nMajorVersion;
		_nMinorVersion = nMinorVersion;
		_nLevel = nLevel;
		_isInitialized = true;
	}

	/// <summary> Get the session for a specific hSession handle.  </summary> 
	/// <param name="handle">The hSession handle</param>
	/// <returns>The SNMPSession object corresponding to the handle</returns> 
	public SNMPSession GetSession(IntPtr handle)
	{
		// Throws KeyNotFoundException for a handle that is not registered, including one already
		// unregistered or cleared by Cleanup.
		lock (GetType()) { return _sessions[handle]; }
	}

	/// <summary> This function initializes and returns the single manager class for
	/// the program. The singleton manager reference will be obtained from other
	/// classes for shared resource management. </summary>
	public static SNMPManager GetManager()
	{
		// Unlocked check: two threads arriving together can both call Startup.
		if (!_isInitialized)
        	_snmpManager.Startup();

		return _snmpManager;
	}

	/// <summary> Remove a session from the list of active sessions. INTERNAL. </summary>
	public unsafe void UnregisterSession(SNMPSession session)
	{
		// A session whose handle is already null is looked up under IntPtr.Zero, so its original
		// entry is not removed.
		lock (GetType()) { _sessions.Remove((IntPtr)session._hSession); }
	}

	/// <summary> Add a session to the list of active sessions. INTERNAL. </summary>
	public unsafe void RegisterSession(SNMPSession session)
	{
		// Re-registering under the same handle replaces the earlier session.
		lock (GetType()) { _sessions[(IntPtr)session._hSession] = session; }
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
