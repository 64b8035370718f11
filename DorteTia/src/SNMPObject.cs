using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace DorteTia
{
    /// <summary>
    /// One variable: an OID and its value, kept as text with its WinSNMP syntax. Requests are built
    /// from these and answer with new ones, which point back at their Request.
    /// </summary>
    public class SNMPObject : IDisposable
    {
        /// <summary>
        /// The syntaxes SetSyntax selects by number, 0 to 11.
        /// </summary>
        private static readonly uint[] Syntaxes =
        {
            WinSnmpNative.SNMP_SYNTAX_INT, WinSnmpNative.SNMP_SYNTAX_OCTETS, WinSnmpNative.SNMP_SYNTAX_NULL, WinSnmpNative.SNMP_SYNTAX_OID,
            WinSnmpNative.SNMP_SYNTAX_IPADDR, WinSnmpNative.SNMP_SYNTAX_CNTR32, WinSnmpNative.SNMP_SYNTAX_GAUGE32, WinSnmpNative.SNMP_SYNTAX_TIMETICKS,
            WinSnmpNative.SNMP_SYNTAX_OPAQUE, WinSnmpNative.SNMP_SYNTAX_NSAPADDR, WinSnmpNative.SNMP_SYNTAX_CNTR64, WinSnmpNative.SNMP_SYNTAX_UINT32,
        };

        public SNMPObject(string oid)
        {
            _oid = oid;
            _syntax = WinSnmpNative.SNMP_SYNTAX_NULL;
            _value = "";
        }

        /// <summary> Copies OID, syntax, value and address; not the request it belongs to. </summary>
        public SNMPObject(SNMPObject @object)
        {
            _oid = @object._oid;
            _syntax = @object._syntax;
            _value = @object._value;
            _address = @object._address;
        }

        /// <summary> Reads a variable binding as WinSNMP returns it. INTERNAL. </summary>
        internal unsafe SNMPObject(WinSnmpNative.smiOID* oid, WinSnmpNative.smiVALUE* value)
        {
            _oid = OidToString(oid);
            _syntax = value->syntax;
            _value = ValueToString(value);
        }

        /// <summary>
        /// Reads the variable at index (from 1) of a WinSNMP list and frees what WinSNMP allocated
        /// for it; null when there is none. INTERNAL.
        /// </summary>
        internal static unsafe SNMPObject FromVbl(void* hVbl, uint index)
        {
            WinSnmpNative.smiOID oid;
            WinSnmpNative.smiVALUE value;
            if (WinSnmpNative.SnmpGetVb(hVbl, index, &oid, &value) != WinSnmpNative.SNMPAPI_SUCCESS)
            {
                return null;
            }
            var @object = new SNMPObject(&oid, &value);
            WinSnmpNative.SnmpFreeDescriptor(WinSnmpNative.SNMP_SYNTAX_OID, &oid);
            WinSnmpNative.SnmpFreeDescriptor(value.syntax, &value.value);
            return @object;
        }

        public string OID
        {
            get { return _oid; }
        }

        public string Value
        {
            get { return _value; }
        }

        public SNMPRequest Request { get; set; }

        /// <summary>
        /// Compares OIDs number by number, as agents order them: negative when this OID comes
        /// before the given one, 0 when they are equal, positive after.
        /// </summary>
        public int CompareOID(string oid)
        {
            var mine = Parse(_oid);
            var other = Parse(oid);
            for (var i = 0; i < Math.Min(mine.Length, other.Length); i++)
            {
                if (mine[i] != other[i])
                {
                    return mine[i] < other[i] ? -1 : 1;
                }
            }
            return mine.Length.CompareTo(other.Length);
        }

        /// <summary> Selects the syntax by its number in the syntax list. </summary>
        public void SetSyntax(int type)
        {
            _syntax = Syntaxes[type];
        }

        public void SetValueAsString(string value)
        {
            _value = value;
        }

        public string GetDisplayInformation()
        {
            return string.Format("{0} = {1}: {2}", _oid, SyntaxToStr(_syntax), _value);
        }

        /// <summary>
        /// Builds the WinSNMP value for a set; memory it allocates is added to the list to free
        /// once the value was copied. INTERNAL.
        /// </summary>
        internal unsafe WinSnmpNative.smiVALUE ToValue(System.Collections.Generic.List<IntPtr> allocated)
        {
            var value = new WinSnmpNative.smiVALUE { syntax = _syntax };
            switch (_syntax)
            {
                case WinSnmpNative.SNMP_SYNTAX_INT:
                    value.value.sNumber = int.Parse(_value);
                    break;
                case WinSnmpNative.SNMP_SYNTAX_CNTR32:
                case WinSnmpNative.SNMP_SYNTAX_GAUGE32:
                case WinSnmpNative.SNMP_SYNTAX_TIMETICKS:
                case WinSnmpNative.SNMP_SYNTAX_UINT32:
                    value.value.uNumber = uint.Parse(_value);
                    break;
                case WinSnmpNative.SNMP_SYNTAX_CNTR64:
                    var number = ulong.Parse(_value);
                    value.value.hNumber.hipart = (uint)(number >> 32);
                    value.value.hNumber.lopart = (uint)number;
                    break;
                case WinSnmpNative.SNMP_SYNTAX_OCTETS:
                case WinSnmpNative.SNMP_SYNTAX_OPAQUE:
                case WinSnmpNative.SNMP_SYNTAX_NSAPADDR:
                case WinSnmpNative.SNMP_SYNTAX_IPADDR:
                    var bytes = _syntax == WinSnmpNative.SNMP_SYNTAX_IPADDR ? IPAddress.Parse(_value).GetAddressBytes() : Encoding.UTF8.GetBytes(_value);
                    var memory = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
                    allocated.Add(memory);
                    Marshal.Copy(bytes, 0, memory, bytes.Length);
                    value.value.@string.len = (uint)bytes.Length;
                    value.value.@string.ptr = (byte*)memory;
                    break;
                case WinSnmpNative.SNMP_SYNTAX_OID:
                    value.value.oid = ToOid(_value, allocated);
                    break;
            }
            return value;
        }

        /// <summary> The WinSNMP form of a dotted OID; its memory is added to the list to free. </summary>
        internal static unsafe WinSnmpNative.smiOID ToOid(string oid, System.Collections.Generic.List<IntPtr> allocated)
        {
            var parts = Parse(oid);
            var ids = Marshal.AllocHGlobal(Math.Max(parts.Length, 1) * sizeof(uint));
            allocated.Add(ids);
            for (var i = 0; i < parts.Length; i++)
            {
                ((uint*)ids)[i] = parts[i];
            }
            return new WinSnmpNative.smiOID { len = (uint)parts.Length, ptr = (uint*)ids };
        }

        internal static unsafe string OidToString(WinSnmpNative.smiOID* oid)
        {
            var parts = new string[oid->len];
            for (var i = 0; i < parts.Length; i++)
            {
                parts[i] = oid->ptr[i].ToString();
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Numbers as text, OIDs and IP addresses dotted, octets as text when they are printable and
        /// as hex bytes when not, the exceptions of SNMPv2 as empty text.
        /// </summary>
        private static unsafe string ValueToString(WinSnmpNative.smiVALUE* value)
        {
            switch (value->syntax)
            {
                case WinSnmpNative.SNMP_SYNTAX_INT:
                    return value->value.sNumber.ToString();
                case WinSnmpNative.SNMP_SYNTAX_CNTR32:
                case WinSnmpNative.SNMP_SYNTAX_GAUGE32:
                case WinSnmpNative.SNMP_SYNTAX_TIMETICKS:
                case WinSnmpNative.SNMP_SYNTAX_UINT32:
                    return value->value.uNumber.ToString();
                case WinSnmpNative.SNMP_SYNTAX_CNTR64:
                    return (((ulong)value->value.hNumber.hipart << 32) | value->value.hNumber.lopart).ToString();
                case WinSnmpNative.SNMP_SYNTAX_OID:
                    return OidToString(&value->value.oid);
                case WinSnmpNative.SNMP_SYNTAX_IPADDR:
                case WinSnmpNative.SNMP_SYNTAX_OCTETS:
                case WinSnmpNative.SNMP_SYNTAX_OPAQUE:
                case WinSnmpNative.SNMP_SYNTAX_NSAPADDR:
                    var bytes = new byte[value->value.@string.len];
                    if (bytes.Length > 0)
                    {
                        Marshal.Copy((IntPtr)value->value.@string.ptr, bytes, 0, bytes.Length);
                    }
                    if (value->syntax == WinSnmpNative.SNMP_SYNTAX_IPADDR && bytes.Length == 4)
                    {
                        return new IPAddress(bytes).ToString();
                    }
                    return bytes.All(b => (b >= 0x20 && b < 0x7F) || b == '\r' || b == '\n' || b == '\t')
                        ? Encoding.ASCII.GetString(bytes)
                        : string.Join(" ", bytes.Select(b => b.ToString("X2")));
                default:
                    return "";
            }
        }

        internal static string SyntaxToStr(uint syntax)
        {
            switch (syntax)
            {
                case WinSnmpNative.SNMP_SYNTAX_INT: return "INTEGER";
                case WinSnmpNative.SNMP_SYNTAX_OCTETS: return "OCTETS";
                case WinSnmpNative.SNMP_SYNTAX_NULL: return "NULL";
                case WinSnmpNative.SNMP_SYNTAX_OID: return "OID";
                case WinSnmpNative.SNMP_SYNTAX_IPADDR: return "IPADDR";
                case WinSnmpNative.SNMP_SYNTAX_CNTR32: return "COUNTER32";
                case WinSnmpNative.SNMP_SYNTAX_GAUGE32: return "GAUGE32";
                case WinSnmpNative.SNMP_SYNTAX_TIMETICKS: return "TIMETICKS";
                case WinSnmpNative.SNMP_SYNTAX_OPAQUE: return "OPAQUE";
                case WinSnmpNative.SNMP_SYNTAX_NSAPADDR: return "NSAPADDR";
                case WinSnmpNative.SNMP_SYNTAX_CNTR64: return "COUNTER64";
                case WinSnmpNative.SNMP_SYNTAX_UINT32: return "UINT32";
                case WinSnmpNative.SNMP_SYNTAX_NOSUCHOBJECT: return "NOSUCHOBJECT";
                case WinSnmpNative.SNMP_SYNTAX_NOSUCHINSTANCE: return "NOSUCHINSTANCE";
                case WinSnmpNative.SNMP_SYNTAX_ENDOFMIBVIEW: return "ENDOFMIBVIEW";
                default: return "?";
            }
        }

        private static uint[] Parse(string oid)
        {
            return oid.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
        }

        /// <summary> Holds no native handle, so there is nothing to release. </summary>
        public void Dispose()
        {
        }

        internal string _oid;
        internal uint _syntax;
        internal string _value;
        internal string _address;
    }
}
