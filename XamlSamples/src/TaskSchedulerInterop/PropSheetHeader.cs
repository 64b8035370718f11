using System;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// The Win32 PROPSHEETHEADER that comctl32's PropertySheet takes: its size, flags, owner window,
    /// caption and pages. Each union of the native structure is held by its pointer-sized member.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PropSheetHeader
    {
        public int dwSize;
        public int dwFlags;
        public IntPtr hwndParent;
        public IntPtr hInstance;
        public IntPtr hIcon;
        public string pszCaption;
        public int nPages;
        public IntPtr pStartPage;
        public IntPtr phpage;
        public IntPtr pfnCallback;
    }
}
