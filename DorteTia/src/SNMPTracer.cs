/*
 * Keeps one process-wide tracer whose on/off flag every caller shares; when the flag is on, Trace
 * writes each line to the console, and when it is off, Trace drops the line.
 */
using System;

namespace DorteTia {
    public class SNMPTracer : IDisposable
    {
        /// <summary>
        /// The static initializer creates this once, and GetTracer always returns this instance.
        /// </summary>
        internal static SNMPTracer _snmpTracer = new SNMPTracer();
        internal unsafe void* _hConsole;
        internal unsafe void* _hConsoleInput;
        internal bool _isActive;

        internal SNMPTracer()
        {
        }

        void OnDispose()
        {
        }

        public static SNMPTracer GetTracer()
        {
            return _snmpTracer;
        }

        public void Enable(bool on)
        {
            // The last call wins for all threads, so one Helpers call with tracing off silences
            // another's.
            _isActive = on;
        }

        public bool IsEnabled()
        {
            return _isActive;
        }

        /// <summary>
        /// Writes the line to the console while tracing is enabled.
        /// </summary>
        public void Trace(string text)
        {
            if (_isActive) {
                Console.WriteLine(text);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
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
