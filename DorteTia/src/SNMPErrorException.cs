/*
 * Adds an error number and a severity level to SNMPException and prefixes its text with them;
 * level 1 reads as a warning, any other level as an error. Disposing runs only an empty hook.
 */
using System;

namespace DorteTia
{
    public class SNMPErrorException : SNMPException, IDisposable
    {
        public SNMPErrorException(int number, int level, string message, 
                                  SNMPException prev, string file, int line, string date, string time, string ver)
            : 
            base(message, prev, file, line, date, time, ver)
        {
            _number = number;
            _level = level;
        }

        void OnDispose()
        {
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            if (1 == _level) {
                s.Append("warning SNMP");
            }
            else {
                s.Append("error SNMP");
            }
            // For number 5, level 0 and message "Cannot reach X" with no source, this gives "error
            // SNMP5: Cannot reach X.".
            s.Append(_number).Append(": ").Append(base.ToString());
            return s.ToString();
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

        protected int _level;
        protected int _number;
    }
}
