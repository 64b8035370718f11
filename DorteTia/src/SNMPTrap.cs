using System;
using System.Runtime.InteropServices;

namespace DorteTia
{
	/// <summary>
	/// All members are inert: the constructor stores nothing, Enable and Disable do nothing, and
	/// Clone and GetDisplayInformation return null.
	/// </summary>
	public class SNMPTrap : IDisposable
	{
		protected string _pattern;
        protected SNMPRemoteAgent _remoteAgent;
        protected bool _isRegistered;

		public SNMPTrap(string pattern, SNMPRemoteAgent remoteAgent)
		{
        }

        private void DisposeManaged()
        {
        }

        /// <summary> Add a trap and move it into the open state. </summary>
        public void Enable(SNMPRemoteAgent remoteAgent)
        {
        }

        /// <summary> Remove a trap from use and move it into the closed state. </summary>
        public void Disable()
        {
        }

        /// <summary> Returns a new copy of the instantiated trap. </summary> 
        public SNMPTrap Clone()
        {
            // Returns null, so callers must not dereference the result.
            return null;
        }

        /// <summary> Gets information about the trap. Pattern. </summary> 
		public string GetDisplayInformation()
		{
			// Returns null rather than the pattern text.
			return null;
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
