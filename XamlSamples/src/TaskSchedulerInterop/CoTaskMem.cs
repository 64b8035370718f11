using System;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
    internal class CoTaskMem
    {
        /// <summary>
        /// Converts the data, specified as an LPWSTR/nint, to a string.
        /// This method frees the pointer with CoTaskMemFree.
        /// </summary>
        /// <param name="lpwstr">Pointer to a nonmanaged block of memory that was allocated with CoTaskMemAlloc(LPVOID). </param>
        /// <returns> managed string with a copy of the nonmanaged data</returns>
        public static string LPWStrToString(IntPtr lpwstr)
        {
            // Copy the text before freeing it, since the pointer is invalid afterwards; callers
            // must not use or free it again.
            string ret = Marshal.PtrToStringUni(lpwstr);
            Marshal.FreeCoTaskMem(lpwstr);
            return ret;
        }

    }
}
