/*
 * Declares the comctl32 PropertySheet function so managed code can display a property sheet.
 */
using System.Runtime.InteropServices;
namespace TaskSchedulerInterop
{
    internal class PropertySheetDisplay
    {
        /// <summary>
        /// The header is passed by reference and marshaled as a struct.
        /// </summary>
        [DllImport("comctl32.dll", EntryPoint = "PropertySheet")]
        public static extern int PropertySheet([In, MarshalAs(UnmanagedType.Struct)]ref PropSheetHeader psh);
    }
}
