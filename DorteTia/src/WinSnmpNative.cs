using System;
using System.Runtime.InteropServices;

namespace DorteTia
{
	/// <summary> Native WinSNMP entry points used by the library. INTERNAL. </summary>
	internal static partial class WinSnmpNative
	{
		/// <summary>
		/// Every call here returns the raw native status as a uint; callers in the library discard
		/// it.
		/// </summary>
		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpClose(IntPtr session);

		[DllImport("wsnmp32.dll")]
		internal static extern uint SnmpCleanup();
	}
}
