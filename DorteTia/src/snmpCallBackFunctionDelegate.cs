/*
 * Signature for a native SNMP session callback taking handles and client data.
 */
using System;

namespace DorteTia
{
    public unsafe delegate uint snmpCallBackFunctionDelegate(IntPtr hSession, IntPtr hWnd, uint wMsg, uint wParam, int lParam, void* lpClientData);
}
