/*
 * Picks the machine's usable network adapters and derives MAC strings, IPv4 addresses and
 * endpoints from them. It also parses endpoint strings, host names, subnet masks and IPv4 ranges.
 * GetPhysicalNetworkInterfacesSortedbySpeed feeds GetMacAddressAndIP, GetMACAddresses and
 * GetIPEndPoints in the same order, so where speed can be read the first entry is the fastest
 * adapter. ParseEndpoint relies on GetPortFromString and GetIPEndPointFromHostName. IPRange turns
 * addresses into numbers with IPToNumber and back with NumberToIP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace item.Shared
{
    public static class NetHelper
    {
        public static List<NetworkInterface> GetPhysicalNetworkInterfacesSortedbySpeed()
        {
            var AllInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // If any adapter name contains "ipick" (any case), only those adapters are used,
            // whatever their state or type.
            var Valid = AllInterfaces.Where(ni =>
                 ni.Name.ToLower().Contains("ipick")
            );
            if (!Valid.Any())
            {
                // Otherwise a name containing "iallow" is always kept, even when down. Any other
                // adapter must be up, not loopback or tunnel, must not be named with "ideny" or
                // start with "vethernet", and must have none of the listed words in its
                // description.
                Valid = AllInterfaces.Where(ni => 
                    ni.Name.ToLower().Contains("iallow") 
                    || (
                    !ni.Name.ToLower().Contains("ideny")    // not ideny!!!
                    && ni.OperationalStatus == OperationalStatus.Up
                    && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                    && !ni.Name.ToLower().StartsWith("vethernet")    // bug in Windows 10
                    && !ni.Description.ToLower().Contains("hyper-v")
                    && !ni.Description.ToLower().Contains("virtual")
                    && !ni.Description.ToLower().Contains("veth")
                    && !ni.Description.ToLower().Contains("docker")
                    && !ni.Description.ToLower().Contains("lxc")
                ));
            }

            // Speed is not supported on systems other then Windows
            try
            {
                // OrderByDescending runs lazily inside ToList, so an unsupported Speed throws
                // inside this try. The static flag is then set and is never reset, so every later
                // call returns the filtered order unsorted; any other failure also returns
                // unsorted but leaves the flag alone.
                if (SpeedNotSupported)
                {
                    return Valid.ToList();
                }
                else
                {
                    return Valid.OrderByDescending(ni => ni.Speed).ToList();
                }
            }
            catch (PlatformNotSupportedException)
            {
                SpeedNotSupported = true;
                return Valid.ToList();
            }
            catch (Exception)
            {
                return Valid.ToList();
            }
        }

        private static Boolean SpeedNotSupported = false;

        /// <summary>
        /// Get the local ip and mac address
        /// </summary>
        /// <param name="MacBytes"></param>
        /// <param name="IPAddress"></param>
        public static void GetMacAddressAndIP(out byte[] MacBytes, out IPAddress IPAddress)
        {
            // Only the first adapter is used. Both outputs are null when there is no adapter or
            // that adapter has no IPv4 unicast address, even though the MAC was already read.
            var Valid = GetPhysicalNetworkInterfacesSortedbySpeed();
            var networkInterface = Valid.FirstOrDefault();

            if (networkInterface != null)
            {
                MacBytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                var ip = networkInterface.GetIPProperties().UnicastAddresses
                    .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                    .FirstOrDefault();
                if (ip != null)
                {
                    IPAddress = ip.Address;
                }
                else
                {
                    MacBytes = null;
                    IPAddress = null;
                }
            }
            else
            {
                MacBytes = null;
                IPAddress = null;
            }

        }
        public static List<string> GetMACAddresses()
        {
            var Valid = GetPhysicalNetworkInterfacesSortedbySpeed();
            List<string> macAddresses = new List<string>();

            // One entry per adapter in list order; an adapter without a physical address adds an
            // empty string.
            foreach (var networkInterface in Valid)
            {
                var macBytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                var macString = ConvertMacToString(macBytes);
                macAddresses.Add(macString);
            }

            return macAddresses;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits and a colon, and the final colon is cut off,
        /// so bytes 0x00 0x1A give "00:1A".
        /// </summary>
        public static string ConvertMacToString(byte[] bytes)
        {
            // no address bytes, nothing to convert
            if (bytes.Length == 0)
            {
                return string.Empty;
            }

            // byte to hex
            char[] c = new char[bytes.Length * 3];
            int b, i;
            for (i = 0; i < bytes.Length; i++)
            {
                b = (bytes[i] >> 4);
                // Nibble to hex digit without branching. For b < 10, (b - 10) >> 31 is -1, the
                // mask gives -7, and 55 + b - 7 is '0' + b. For b >= 10 the shift is 0, so 12
                // gives 67, 'C'.
                c[i * 3] = (char)(55 + b + (((b - 10) >> 31) & -7));
                b = (bytes[i] & 0xF);
                c[i * 3 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));

                c[i * 3 + 2] = ':';
            }
            // ready

            // no ":" on last byte
            return new string(c, 0, c.Length - 1);
        }

        /// <summary>
        /// Returns bare IPv4 address strings, without ports, for every unicast IPv4 address of
        /// every selected adapter.
        /// </summary>
        public static List<string> GetIPEndPoints()
        {
            var Valid = GetPhysicalNetworkInterfacesSortedbySpeed();
            List<string> endpoints = new List<string>();

            foreach (var networkInterface in Valid)
            {
                var ips = networkInterface.GetIPProperties().UnicastAddresses
                    .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork);

                foreach (var ip in ips)
                {
                    endpoints.Add(ip.Address.ToString());
                }
            }

            return endpoints;
        }

        public static IPEndPoint ParseEndpoint(string endpointstring)
        {
            // With a default of 0, a string without a port parses to port 0 instead of throwing.
            return ParseEndpoint(endpointstring, 0);
        }

        /// <summary>
        /// Accepts host, host:port, address:port, bracketed IPv6 with port, or bare IPv6, each
        /// optionally followed by "/tag", which is discarded. A default of -1 makes the port
        /// mandatory; any other default must lie in 0..65535.
        /// </summary>
        public static IPEndPoint ParseEndpoint(string endpointstring, int defaultport)
        {
            if (string.IsNullOrEmpty(endpointstring)
                || endpointstring.Trim().Length == 0)
            {
                throw new ArgumentException("Endpoint descriptor may not be empty.");
            }

            if (defaultport != -1 &&
                (defaultport < IPEndPoint.MinPort
                || defaultport > IPEndPoint.MaxPort))
            {
                throw new ArgumentException(string.Format("Invalid default port '{0}'", defaultport));
            }

            // split ip:port/tag
            string [] tmp = endpointstring.Split('/');

            // The number of ':' pieces picks the form: one piece uses the default port, two pieces
            // are host plus port, more pieces are IPv6.
            string[] EndPoints = tmp[0].Split(':');
            IPAddress ip;
            int port = -1;

            if (EndPoints.Length <= 2)
            {
                if (EndPoints.Length == 1)
                {
                    port = defaultport;
                }
                else
                {
                    port = GetPortFromString(EndPoints[1]);
                }

                // not an ip address, resolve as hostname
                if (!IPAddress.TryParse(EndPoints[0], out ip))
                {
                    // A name that does not resolve is an invalid endpoint, like text that is no
                    // address.
                    var hostEndPoint = GetIPEndPointFromHostName(EndPoints[0], port);
                    if (hostEndPoint != null)
                    {
                        ip = hostEndPoint.Address;
                    }
                    else
                    {
                        throw new FormatException(
                            string.Format("Invalid endpoint host '{0}'", endpointstring));
                    }
                }
            }
            else if (EndPoints.Length > 2)
            {
                // maybe ipv6
                if (EndPoints[0].StartsWith("[")
                    && EndPoints[EndPoints.Length - 2].EndsWith("]"))
                {
                    // [xxxx:xxx...:xxxx]:port
                    string addressstring = string.Join(
                        ":", EndPoints.Take(EndPoints.Length-1).ToArray());
                    // Input like "[fe80::1]:8080" has a second-last piece ending in "]". All
                    // pieces except the last are rejoined with ':' as the address, and the last
                    // piece is the port.
                    ip = IPAddress.Parse(addressstring);
                    port = GetPortFromString(EndPoints[EndPoints.Length - 1]);
                }
                else
                {
                    // xxxx:xxx...:xxxx without port
                    string addressstring = string.Join(
                        ":", EndPoints.Take(EndPoints.Length).ToArray());
                    // Without brackets every piece is part of the address, so "fe80::1" takes the
                    // default port; text that does not parse makes IPAddress.Parse throw.
                    ip = IPAddress.Parse(addressstring);
                    port = defaultport;
                }
            }
            else
            {
                throw new FormatException(
                    string.Format("Invalid endpoint ipaddress '{0}'", endpointstring));
            }

            if (port == -1)
            {
                throw new ArgumentException(
                    string.Format("No port specified: '{0}'", endpointstring));
            }

            return new IPEndPoint(ip, port);
        }

        public static IPEndPoint GetIPEndPointFromHostName(
            string hostName, int port)
        {
            if(string.IsNullOrWhiteSpace(hostName))
            {
                hostName = "localhost";
            }
            try
            {
                var addresses = Dns.GetHostAddresses(hostName);
                if (addresses.Length == 0)
                {
                    return null;
                }
                if (addresses.Length > 1)
                {
                    for (int x = 0; x < addresses.Length; x++)
                    {
                        if (addresses[x].AddressFamily == AddressFamily.InterNetwork)
                        {
                            string tmp = addresses[x].ToString();

                            if ((tmp != "127.0.0.1" || hostName == "127.0.0.1" || hostName == "localhost"))
                            {
                                // found valid v4 address that iscorrect 
                                if (!tmp.StartsWith("192.168.") && !tmp.StartsWith("172.16.") && !tmp.StartsWith("10."))
                                {
                                    return new IPEndPoint(addresses[x], port);
                                }
                            }
                        }
                    }

                    // nothing found, grab first v4
                    for (int x = 0; x < addresses.Length; x++)
                    {
                        if (addresses[x].AddressFamily == AddressFamily.InterNetwork)
                        {
                            return new IPEndPoint(addresses[x], port);
                        }
                    }
                }

                // grab first is nothing else is available
                return new IPEndPoint(addresses[0], port);
            }
            catch
            {
                return null;
            }

            
        }

        /// <summary>
        /// Throws FormatException for non-numeric text or a value outside 0..65535, such as
        /// "70000".
        /// </summary>
        public static int GetPortFromString(string p)
        {
            int port;
            if (!int.TryParse(p, out port)
                        || port < IPEndPoint.MinPort
                        || port > IPEndPoint.MaxPort)
            {
                throw new FormatException(
                    string.Format("Invalid end point port '{0}'", p));
            }
            return port;
        }

        /// <summary>
        /// Unlike GetIPEndPointFromHostName, this returns the first address of any family, lets
        /// resolver exceptions propagate, and throws ArgumentException on an empty result.
        /// </summary>
        public static IPAddress getIPfromHost(string p)
        {
            var host = Dns.GetHostAddresses(p);
            if (host == null || host.Length == 0)
            {
                throw new ArgumentException(
                        string.Format("Host not found: {0}", p));
            }
            return host[0];
        }

        public static uint GetSubnetMask(string subnet)
        {
            IPAddress address = IPAddress.Parse(subnet);

            byte[] bytes = address.GetAddressBytes();
            byte mask1 = bytes[0];
            byte mask2 = bytes[1];
            byte mask3 = bytes[2];
            byte mask4 = bytes[3];

            int retval = mask4 != 0 ?
                (mask4 & (1 << 0)) != 0 ? 32 :
                (mask4 & (1 << 1)) != 0 ? 31 :
                (mask4 & (1 << 2)) != 0 ? 30 :
                (mask4 & (1 << 3)) != 0 ? 29 :
                (mask4 & (1 << 4)) != 0 ? 28 :
                (mask4 & (1 << 5)) != 0 ? 27 :
                (mask4 & (1 << 6)) != 0 ? 26 :
                25
                : mask3 != 0 ?
                (mask3 & (1 << 0)) != 0 ? 24 :
                (mask3 & (1 << 1)) != 0 ? 23 :
                (mask3 & (1 << 2)) != 0 ? 22 :
                (mask3 & (1 << 3)) != 0 ? 21 :
                (mask3 & (1 << 4)) != 0 ? 20 :
                (mask3 & (1 << 5)) != 0 ? 19 :
                (mask3 & (1 << 6)) != 0 ? 18 :
                17
                : mask2 != 0 ?
                (mask2 & (1 << 0)) != 0 ? 16 :
                (mask2 & (1 << 1)) != 0 ? 15 :
                (mask2 & (1 << 2)) != 0 ? 14 :
                (mask2 & (1 << 3)) != 0 ? 13 :
                (mask2 & (1 << 4)) != 0 ? 12 :
                (mask2 & (1 << 5)) != 0 ? 11 :
                (mask2 & (1 << 6)) != 0 ? 10 :
                9
                : mask1 != 0 ?
                (mask1 & (1 << 0)) != 0 ? 8 :
                (mask1 & (1 << 1)) != 0 ? 7 :
                (mask1 & (1 << 2)) != 0 ? 6 :
                (mask1 & (1 << 3)) != 0 ? 5 :
                (mask1 & (1 << 4)) != 0 ? 4 :
                (mask1 & (1 << 5)) != 0 ? 3 :
                (mask1 & (1 << 6)) != 0 ? 2 :
                1 :
                0;

            return (uint)retval;
        }

        // convert a Big-endian IP address to a 32 bit number
        public static long IPToNumber(string IP)
        {
            int i;
            string[] arrDec;
            double num = 0;
            if (IP == "") { return 0; }
            else
            {
                arrDec = IP.Split('.');
                for (i = 0; i < arrDec.Length; i++)
                {
                    num += int.Parse(arrDec[i]) % 256 * Math.Pow(256, (3 - i));
                }
                return (long)num;
            }
        }

        // convert a 32-bit number to a Big-endian IP address
        public static IPAddress NumberToIP(long IP)
        {
            IPAddress result;
            IPAddress.TryParse(IP.ToString(), out result);
            return result;
        }

        // reverse IP Endian
        public static uint IPToNumber_LittleEndian(string IP)
        {
            IPAddress arrDec = IPAddress.Parse(IP);
            return (uint)arrDec.GetAddressBytes()[0]
                + ((uint)arrDec.GetAddressBytes()[1] << 8)
                + ((uint)arrDec.GetAddressBytes()[2] << 16)
                + ((uint)arrDec.GetAddressBytes()[3] << 24);
        }

        /// <summary>
        /// Start and end are kept as given; when start is above end, IsInRange is always false and
        /// the list is empty.
        /// </summary>
        public class IPRange
        {
            private long StartNum;
            private long EndNum;

            public IPRange(IPAddress start, IPAddress end)
            {
                this.StartNum = NetHelper.IPToNumber(start.ToString());
                this.EndNum = NetHelper.IPToNumber(end.ToString());
            }

            public IPRange(string start, string end)
            {
                this.StartNum = NetHelper.IPToNumber(start);
                this.EndNum = NetHelper.IPToNumber(end);
            }

            public bool IsInRange(IPAddress ip)
            {
                return IsInRange(ip.ToString());
            }
            public bool IsInRange(string ip)
            {
                long num = NetHelper.IPToNumber(ip);
                if (num >= this.StartNum && num <= this.EndNum)
                    return true;
                else
                    return false;
            }


            /// <summary>
            /// Builds the whole list before returning, one address per number, so a /16 range
            /// yields 65536 entries.
            /// </summary>
            public IEnumerable<IPAddress> GetEnumerator()
            {
                List<IPAddress> addrList = new List<IPAddress>();
                for (long i = this.StartNum; i <= this.EndNum; i++)
                {
                    addrList.Add(NetHelper.NumberToIP(i));
                }
                return addrList;
            }
        }

    }
}
