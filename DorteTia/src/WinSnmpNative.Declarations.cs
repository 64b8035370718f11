/*
 * Declares the native surface the library drives: WinSNMP syntax codes, blittable mirrors of the
 * smi value structures, and P/Invoke entry points in wsnmp32, kernel32 and ws2_32. A caller starts
 * WinSNMP, opens a session, resolves entities and a context, builds a variable binding list into a
 * PDU, and sends it. Replies come back through SnmpRecvMsg, SnmpGetPduData and SnmpGetVb. Kernel32
 * events give threads something to wait on, and ws2_32 swaps byte order.
 */
using System;
using System.Runtime.InteropServices;

namespace DorteTia
{
	/// <summary> The WinSNMP constants and data structures, and the WinSNMP, kernel32 and ws2_32
	/// entry points the library calls besides closing and cleaning up. INTERNAL. </summary>
	internal static unsafe partial class WinSnmpNative
	{
		/// <summary>
		/// Status-returning WinSNMP calls report success as this value, so compare results with it
		/// rather than testing for zero.
		/// </summary>
		internal const uint SNMPAPI_SUCCESS = 1;

		/// <summary>
		/// WinSNMP value syntaxes; they are the BER tags of the values on the wire.
		/// </summary>
		internal const uint SNMP_SYNTAX_INT = 0x02;
		internal const uint SNMP_SYNTAX_OCTETS = 0x04;
		internal const uint SNMP_SYNTAX_NULL = 0x05;
		internal const uint SNMP_SYNTAX_OID = 0x06;
		internal const uint SNMP_SYNTAX_IPADDR = 0x40;
		internal const uint SNMP_SYNTAX_CNTR32 = 0x41;
		internal const uint SNMP_SYNTAX_GAUGE32 = 0x42;
		internal const uint SNMP_SYNTAX_TIMETICKS = 0x43;
		internal const uint SNMP_SYNTAX_OPAQUE = 0x44;
		internal const uint SNMP_SYNTAX_NSAPADDR = 0x45;
		/// <summary>
		/// Counter64 is the syntax that fills the hNumber member of the union.
		/// </summary>
		internal const uint SNMP_SYNTAX_CNTR64 = 0x46;
		internal const uint SNMP_SYNTAX_UINT32 = 0x47;
		/// <summary>
		/// Tags from 0x80 are SNMPv2 exception values; they carry no data.
		/// </summary>
		internal const uint SNMP_SYNTAX_NOSUCHOBJECT = 0x80;
		internal const uint SNMP_SYNTAX_NOSUCHINSTANCE = 0x81;
		internal const uint SNMP_SYNTAX_ENDOFMIBVIEW = 0x82;

		[StructLayout(LayoutKind.Sequential)]
		internal struct smiOID
		{
			internal uint len;
			internal uint* ptr;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct smiOCTETS
		{
			/// <summary>
			/// len is a byte count, so the octets need no terminator and may hold zeros.
			/// </summary>
			internal uint len;
			internal byte* ptr;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct smiCNTR64
		{
			/// <summary>
			/// hipart comes first, so the value is ((ulong)hipart &lt;&lt; 32) | lopart; hipart 1
			/// and lopart 5 give 4294967301.
			/// </summary>
			internal uint hipart;
			internal uint lopart;
		}

		/// <summary> The value union of smiVALUE; which member is set follows the syntax. </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct smiVALUEunion
		{
			/// <summary>
			/// Every member sits at offset 0, so reading one that the syntax did not select
			/// reinterprets the same bytes.
			/// </summary>
			[FieldOffset(0)] internal int sNumber;
			[FieldOffset(0)] internal uint uNumber;
			[FieldOffset(0)] internal smiCNTR64 hNumber;
			[FieldOffset(0)] internal smiOCTETS @string;
			[FieldOffset(0)] internal smiOID oid;
			[FieldOffset(0)] internal byte empty;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct smiVALUE
		{
			/// <summary>
			/// syntax selects the union member; for example, SNMP_SYNTAX_OID selects oid.
			/// </summary>
			internal uint syntax;
			internal smiVALUEunion value;
		}

		// WinSNMP: library and sessions.
		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpStartup(uint* nMajorVersion, uint* nMinorVersion, uint* nLevel, uint* nTranslateMode, uint* nRetransmitMode);

		/// <summary>
		/// Native code keeps calling the delegate, so it must stay referenced on the managed side
		/// for the session's life, or the garbage collector may collect it.
		/// </summary>
		[DllImport("wsnmp32.dll")]
		internal static extern void* SnmpCreateSession(void* hWnd, uint wMsg, snmpCallBackFunctionDelegate fCallBack, void* lpClientData);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpCancelMsg(void* session, int reqId);

		// WinSNMP: entities and contexts.
		[DllImport("wsnmp32.dll")]
		internal static extern void* SnmpStrToEntity(void* session, [MarshalAs(UnmanagedType.LPStr)] string @string);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpSetPort(void* hEntity, uint nPort);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpFreeEntity(void* entity);

		[DllImport("wsnmp32.dll")]
		internal static extern void* SnmpStrToContext(void* session, smiOCTETS* @string);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpFreeContext(void* context);

		// WinSNMP: variable binding lists, and the descriptors of the values SnmpGetVb returns.
		[DllImport("wsnmp32.dll")]
		internal static extern void* SnmpCreateVbl(void* session, smiOID* name, smiVALUE* value);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpSetVb(void* vbl, uint index, smiOID* name, smiVALUE* value);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpCountVbl(void* vbl);

		/// <summary>
		/// The index is 1-based. OID names and OID or octet values it fills are released with
		/// SnmpFreeDescriptor, passing their syntax.
		/// </summary>
		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpGetVb(void* vbl, uint index, smiOID* name, smiVALUE* value);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpFreeVbl(void* vbl);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpFreeDescriptor(uint syntax, void* descriptor);

		// WinSNMP: protocol data units and messages.
		[DllImport("wsnmp32.dll")]
		internal static extern void* SnmpCreatePdu(void* session, int PDU_type, int request_id, int error_status, int error_index, void* varbindlist);

		/// <summary>
		/// The varbind list it returns is a separate handle that needs its own SnmpFreeVbl.
		/// </summary>
		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpGetPduData(void* PDU, int* PDU_type, int* request_id, int* error_status, int* error_index, void** varbindlist);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpFreePdu(void* PDU);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpSendMsg(void* session, void* srcEntity, void* dstEntity, void* context, void* PDU);

		/// <summary>
		/// Each handle returned here needs its matching Free call.
		/// </summary>
		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpRecvMsg(void* session, void** srcEntity, void** dstEntity, void** context, void** PDU);

		// kernel32: the events requests are waited for on.
		[DllImport("kernel32.dll")]
		internal static extern void* CreateEventW(void* lpEventAttributes, int bManualReset, int bInitialState, char* lpName);

		[DllImport("kernel32.dll")]
		internal static extern int SetEvent(void* hEvent);

		[DllImport("kernel32.dll")]
		internal static extern int ResetEvent(void* hEvent);

		/// <summary>
		/// The result is WAIT_OBJECT_0 plus the index of the signalled handle, WAIT_TIMEOUT, or
		/// WAIT_FAILED. SetLastError lets Marshal.GetLastWin32Error read the cause after a failure.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);

		[DllImport("kernel32.dll")]
		internal static extern uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);

		[DllImport("kernel32.dll")]
		internal static extern int CloseHandle(void* hObject);

		// ws2_32: byte order.
		[DllImport("ws2_32.dll")]
		internal static extern uint ntohl(uint netlong);

		[DllImport("ws2_32.dll")]
		internal static extern uint htonl(uint hostlong);
	}
}
