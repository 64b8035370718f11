/*
 * Carries an SNMP failure as a message, a source location and an optional earlier exception,
 * forming a chain that ToStringStack prints from newest to oldest. The location text is built once
 * in the constructor and is only appended by ToString.
 */
using System;
using System.Linq;
using DorteTia;
using Microsoft.VisualC;

namespace DorteTia {
    public class SNMPException : ApplicationException
    {
        public SNMPException(string message, 
                             SNMPException prev, string file, int line, string date, string time, string ver)
        {
            System.Text.StringBuilder s = null;

            _previous = prev;
            _message = message;
            s = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(file)) {
                s.AppendFormat("{0}({1})", file, line);
                if (!string.IsNullOrEmpty(ver)) {
                    s.AppendFormat(" v{0}", ver);
                }
                if (!string.IsNullOrEmpty(date)) {
                    s.Append(" ").Append(date);
                }
                if (!string.IsNullOrEmpty(time)) {
                    s.Append(" ").Append(time);
                }
            }
            _source = s.ToString();
        }

        public SNMPException(string message, SNMPException prev) :
            this(message, prev, "", 0, "", "", "")
        {
        }

        public virtual string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            // With that source, message "Timeout" prints as "Timeout. [a.cs(7) v1]"; with no
            // source it prints as "Timeout.".
            s.Append(_message).Append(".");
            if (!string.IsNullOrEmpty(_source)) {
                s.Append(" [").Append(_source).Append("]");
            }
            return s.ToString();
        }

        public string ToStringStack()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(this.ToString());
            if (_previous != null) {
                s.Append("\n    ");
                // Recursion walks the chain and puts each earlier exception on a new line indented
                // four spaces; ToString is virtual, so an SNMPErrorException in the chain keeps
                // its prefix.
                s.Append(_previous.ToStringStack());
            }
            return s.ToString();
        }

        /// <summary>
        /// Error numbers, counted as SNMP's error-status counts them.
        /// </summary>
        public static class Error
        {
            public const int NO_ERROR = 0;
            public const int GENERIC_ERROR = 5;
        }

        internal string _message;
        internal string _source;
        internal SNMPException _previous;
    }
}
