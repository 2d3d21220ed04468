/*
 * Describes how to reach a controller, by UDP, remote lab UDP with credentials, serial port, USB
 * index, auto or none, and converts that to and from a scheme-prefixed string. ToString writes the
 * string for the current ConnectMethod and Parse reads it back. Parse uses ParseEndpoint for the
 * host and port parts and falls back to default values instead of throwing on a malformed body.
 * Equality through ==, Equals and GetHashCode looks only at the fields that the ConnectMethod
 * uses.
 */
using item.Shared.Network;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace item.EvsaLin
{
    public class ConnectionURL : IEquatable<ConnectionURL>
    {
        /// <summary>
        /// These defaults describe a UDP connection, and they are what Parse returns for an unknown
        /// scheme.
        /// </summary>
        public string IP { get; set; } = "192.168.0.82";
        public int Port { get; set; } = 8802;

        public ComDeviceType ConnectMethod { get; set; } = ComDeviceType.UDP;

        public int USBIndex { get; set; } = 0;

        public int AxisID { get; set; } = 1;
        public string Token { get; set; } = "Token";
        public string UserName { get; set; } = "User";
        public string UserPass { get; set; } = "Pass";

        public string COMPort { get; set; } = "COM1";

        public override string ToString()
        {
            switch (ConnectMethod)
            {
                case ComDeviceType.RS232:
                    return @"serial://" + COMPort;
                case ComDeviceType.UDP:
                    return @"udp://" + IP + @":" + Port.ToString();
                case ComDeviceType.UDPRemote:
                    // Fields are separated by colons in the order the lab branch of Parse reads
                    // them by position: IP, port, axis, user name, password, token.
                    return @"lab://" + IP + @":" + Port.ToString() + @":" + AxisID.ToString() + @":" + UserName + @":" + UserPass + @":" + Token;
                case ComDeviceType.USB:
                    return @"usb://" + USBIndex.ToString();
                case ComDeviceType.NONE:
                    return @"none://";
                default:
                    // AUTO and any other method use IP:Port, then the COM port and then the USB
                    // index, separated by the | character.
                    return @"auto://" + IP + @":" + Port.ToString() + @"|" + COMPort + @"|" + USBIndex.ToString() ;
            }
        }

        /// <summary>
        /// Parses the specified endpoint string and stores address and port in the given result.
        /// </summary>
        /// <param name="endpointstring">The endpoint string (e.g. "127.0.0.1:23" for IPv4 or "[::1]:23" for IPv6)</param>
        /// <param name="defaultport">The default port (if not supplied within the endpointstring).</param>
        /// <exception cref="System.ArgumentException">
        /// Endpoint descriptor may not be empty.
        /// or
        /// Invalid default port
        /// or
        /// No port specified
        /// </exception>
        public static void ParseEndpoint(string endpointstring, int defaultport, ref ConnectionURL Result, bool ForceIP4 = false)
        {
            // Rejects null, empty and whitespace-only input before any splitting.
            if (string.IsNullOrEmpty(endpointstring)
                || endpointstring.Trim().Length == 0)
            {
                throw new ArgumentException("Endpoint descriptor may not be empty.");
            }
            // A default port of -1 means none is given; any other value outside 0..65535 is
            // refused.
            if (defaultport != -1
            && (defaultport < 0 || defaultport > 65535))
            {
                throw new ArgumentException(string.Format("Invalid default port '{0}'", defaultport));
            }

            string[] values = endpointstring.Split(new char[] { '/' })[0].Split(new char[] { ':' });
            // Up to two parts, or any count when ForceIP4 is set, is read as host[:port]; with
            // ForceIP4 any parts after the second are ignored. The single | is a non-short-circuit
            // OR, which changes nothing here.
            if (values.Length <= 2 | ForceIP4) // ipv4 or hostname
            {
                if (values.Length == 1)
                {// no explicit port
                    Result.Port = defaultport;
                }
                else
                {
                    Result.Port = NetHelper.GetPortFromString(values[1]);
                }

                Result.IP = values[0];
            }
            else if (values.Length > 2) // ipv6
            {//expected format: [address]:port
                // Bracketed IPv6 with a port: [::1]:23 splits into [, an empty part, 1] and 23.
                // The last part becomes the port, and the others rejoined give [::1], brackets
                // kept.
                if (values[0].StartsWith("[") && values[values.Length - 2].EndsWith("]"))
                {
                    Result.IP = string.Join(":", values.Take(values.Length - 1).ToArray());
                    Result.Port = NetHelper.GetPortFromString(values[values.Length - 1]);
                }
                else
                {
                    // An unbracketed address such as fe80::1 is taken whole as the IP and gets the
                    // default port.
                    Result.IP = string.Join(":", values.Take(values.Length).ToArray());
                    Result.Port = defaultport;
                }
            }
            else
            {
                throw new FormatException(string.Format("Invalid endpoint ipaddress '{0}'", endpointstring));
            }

            // A bare host with defaultport -1 ends here, for example. Result has already been
            // partly written before this throw.
            if (Result.Port == -1)
            {
                throw new ArgumentException(string.Format("No port specified: '{0}'", endpointstring));
            }
        }

        /// <summary>
        /// Matches the scheme without regard to case. On a malformed body the branch's catch puts
        /// defaults back and control falls through to the final return, keeping the ConnectMethod
        /// already set. A null url throws before any branch, because ToLower is called outside the
        /// try blocks.
        /// </summary>
        public static ConnectionURL Parse(String url)
        {
            ConnectionURL Result = new ConnectionURL();

            if (url.ToLower().StartsWith("udp://"))
            {
                try
                {
                    Result.ConnectMethod = ComDeviceType.UDP;
                    var endpoint = url.Substring(6);
                    ParseEndpoint(endpoint, 8802, ref Result, false);
                    return Result;
                }
                catch
                {
                    // Restores the defaults, since ParseEndpoint may have written part of Result
                    // before it threw.
                    Result.IP = "192.168.0.82";
                    Result.Port = 8802;
                }
            }

            if (url.ToLower().StartsWith("lab://"))
            {
                try
                {
                    Result.ConnectMethod = ComDeviceType.UDPRemote;
                    var tmp = url.Substring(6).Split(new Char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    // Host and port are rejoined and parsed with ForceIP4, so only these two parts
                    // are read as the endpoint.
                    ParseEndpoint(tmp[0] + ':' + tmp[1], 8802, ref Result, true);

                    // Fewer than six parts, or an axis ID that is not a number, throws, and the
                    // catch below replaces every field with its fallback value.
                    Result.AxisID = int.Parse(tmp[2]);
                    Result.UserName = tmp[3];
                    Result.UserPass = tmp[4];
                    Result.Token = tmp[5];

                    return Result;
                }
                catch
                {
                    Result.IP = "127.0.0.1";
                    Result.Port = 8802;
                    Result.Token = "invalid";
                    Result.AxisID = 1;
                    Result.UserName = "User";
                    Result.UserPass = "Pass";
                }
            }

            if (url.ToLower().StartsWith("serial://"))
            {
                try
                {
                    Result.ConnectMethod = ComDeviceType.RS232;
                    Result.COMPort = url.Substring(9);
                    return Result;
                }
                catch
                {
                    Result.COMPort = "AUTO";
                }
            }

            if (url.ToLower().StartsWith("usb://"))
            {
                try
                {
                    Result.ConnectMethod = ComDeviceType.USB;
                    // An index that is not a number is caught, and USBIndex falls back to 0.
                    Result.USBIndex = int.Parse(url.Substring(6));
                    return Result;
                }
                catch
                {
                    Result.USBIndex = 0;
                }
            }

            if (url.ToLower().StartsWith("auto://"))
            {
                try
                {
                    // Defaults are set first so that parts missing from the string keep them.
                    Result.ConnectMethod = ComDeviceType.AUTO;

                    Result.IP = "192.168.0.82";
                    Result.Port = 8802;
                    Result.USBIndex = 0;
                    Result.COMPort = "AUTO";

                    var tmp = url.Substring(7).Split(new Char[] { '|' });
                    if (tmp.Length >= 1)
                    {
                        var lendpointstr = tmp[0];
                        // If this throws, the COM port and USB index parts are skipped and keep
                        // their defaults; the empty catch keeps whatever was set before the
                        // failure.
                        ParseEndpoint(lendpointstr, 8802, ref Result, false);
                    }
                    if (tmp.Length >= 2)
                    {
                        Result.COMPort = tmp[1];
                    }
                    if (tmp.Length >= 3)
                    {
                        Result.USBIndex = int.Parse(tmp[2]);
                    }
                }
                catch
                {
                }
            }

            // Also reached for an unrecognised scheme, which gives a default UDP connection.
            return Result;
        }

        #region Equality

        /// <summary>Implementation of operator ==.</summary>
        /// <param name="obj1">The first object.</param>
        /// <param name="obj2">The second object.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(ConnectionURL obj1, ConnectionURL obj2)
        {
            // The same instance, or two nulls, counts as equal; exactly one null never does.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (obj1 is null)
            {
                return false;
            }

            if (obj2 is null)
            {
                return false;
            }

            // Different connect methods are never equal. Within one method only that method's
            // fields are compared, so two UDP entries with different COM ports are still equal.
            if (obj1.ConnectMethod == obj2.ConnectMethod)
            {
                switch (obj1.ConnectMethod)
                {
                    case ComDeviceType.NONE:
                        return true;

                    case ComDeviceType.UDP:
                        if ((obj1.IP == obj2.IP) &&
                            (obj1.Port == obj2.Port))
                            return true;
                        else
                            return false;

                    case ComDeviceType.UDPRemote:
                        if (
                            (obj1.IP == obj2.IP) &&
                            (obj1.Port == obj2.Port) &&
                            (obj1.AxisID == obj2.AxisID) &&
                            (obj1.UserName == obj2.UserName) &&
                            (obj1.UserPass == obj2.UserPass) &&
                            (obj1.Token == obj2.Token)
                            )
                            return true;
                        else
                            return false;

                    case ComDeviceType.RS232:
                        if (obj1.COMPort == obj2.COMPort)
                            return true;
                        else
                            return false;

                    case ComDeviceType.USB:
                        if (obj1.USBIndex == obj2.USBIndex)
                            return true;
                        else
                            return false;

                    case ComDeviceType.AUTO:

                        return obj1.IP == obj2.IP && obj1.Port == obj2.Port && obj1.USBIndex == obj2.USBIndex && obj1.COMPort == obj2.COMPort;
                    // Any method not listed is equal only to the same instance, which the
                    // reference check above already handles.
                    default:
                        return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Negation of ==, so null handling is the same.
        /// </summary>
        public static bool operator !=(ConnectionURL obj1, ConnectionURL obj2)
        {
            return !(obj1 == obj2);
        }

        #endregion Operators

        #region IEquatable Member

        /// <summary>
        /// Implementation of Equals.
        /// </summary>
        /// <param name="other">The object to compare.</param>
        /// <returns>True if both are equal.</returns>
        public bool Equals(ConnectionURL other)
        {
            // Compare references for performance reasons.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Is the object valid?
            if (other is null)
            {
                return false;
            }

            // Compare fields
            if (this.ConnectMethod.Equals(other.ConnectMethod))
            {
                // From here the rules mirror the == operator: NONE needs nothing more, each other
                // method compares only its own fields, and a method not listed gives false.
                if (this.ConnectMethod.Equals(ComDeviceType.NONE))
                    return true;

                if (this.ConnectMethod.Equals(ComDeviceType.UDP) &&
                    this.IP.Equals(other.IP) &&
                    this.Port.Equals(other.Port))
                    return true;
                if (this.ConnectMethod.Equals(ComDeviceType.UDPRemote) &&
                    this.IP.Equals(other.IP) &&
                    this.Port.Equals(other.Port) &&
                    this.AxisID.Equals(other.AxisID) &&
                    this.UserName.Equals(other.UserName) &&
                    this.UserPass.Equals(other.UserPass) &&
                    this.Token.Equals(other.Token)
                    )
                    return true;
                if (this.ConnectMethod.Equals(ComDeviceType.RS232) &&
                    this.COMPort.Equals(other.COMPort))
                    return true;

                if (this.ConnectMethod.Equals(ComDeviceType.USB) &&
                    this.USBIndex.Equals(other.USBIndex))
                    return true;
                if (this.ConnectMethod.Equals(ComDeviceType.AUTO) &&
                   this.IP.Equals(other.IP) &&
                   this.Port.Equals(other.Port) &&
                   this.USBIndex.Equals(other.USBIndex) &&
                   this.COMPort.Equals(other.COMPort)
                    )
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        #endregion IEquatable Member

        #region Overrides

        /// <summary>Determines whether this instance equals the specified object.</summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>
        ///   <c>true</c> if both are equal, otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj is null)
            {
                return false;
            }

            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance here.
            return obj.GetType() == GetType() && Equals((ConnectionURL)obj);
        }

        /// <summary>Serves as a hash function for a particular type.</summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Starts from the method and mixes in the same fields that equality compares for it,
            // so equal objects get the same hash. Multiplying by 397 and XOR spreads the bits, and
            // overflow wraps in the default unchecked context.
            var hashCode = ConnectMethod.GetHashCode();
            switch (this.ConnectMethod)
            {
                case ComDeviceType.NONE:
                    return hashCode;

                case ComDeviceType.UDP:
                    hashCode = (hashCode * 397) ^ IP.GetHashCode();
                    hashCode = (hashCode * 397) ^ Port.GetHashCode();
                    return hashCode;

                case ComDeviceType.UDPRemote:
                    hashCode = (hashCode * 397) ^ IP.GetHashCode();
                    hashCode = (hashCode * 397) ^ Port.GetHashCode();
                    hashCode = (hashCode * 397) ^ AxisID.GetHashCode();
                    hashCode = (hashCode * 397) ^ UserName.GetHashCode();
                    hashCode = (hashCode * 397) ^ UserPass.GetHashCode();
                    hashCode = (hashCode * 397) ^ Token.GetHashCode();
                    return hashCode;

                case ComDeviceType.RS232:
                    hashCode = (hashCode * 397) ^ COMPort.GetHashCode();
                    return hashCode;

                case ComDeviceType.USB:
                    hashCode = (hashCode * 397) ^ USBIndex.GetHashCode();
                    return hashCode;

                // AUTO and any unlisted method hash the IP, port, COM port and USB index.
                case ComDeviceType.AUTO:
                default:
                    hashCode = (hashCode * 397) ^ IP.GetHashCode();
                    hashCode = (hashCode * 397) ^ Port.GetHashCode();
                    hashCode = (hashCode * 397) ^ COMPort.GetHashCode();
                    hashCode = (hashCode * 397) ^ USBIndex.GetHashCode();
                    return hashCode;
            }
        }
        #endregion Overrides
    }
}
