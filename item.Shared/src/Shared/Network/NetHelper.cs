/*
 * Selects the host's network interfaces, reads their MAC and IPv4 addresses, parses endpoint
 * strings, resolves host names and converts dotted IPv4 text to and from numbers.
 * GetPhysicalNetworkInterfacesSortedbySpeed is the shared starting point: GetMacAddressAndIP,
 * GetMACAddresses and GetIPEndPoints all read its list, so its name filters and speed order decide
 * which interface counts as first. ParseEndpoint falls back to GetIPEndPointFromHostName for text
 * that is not an IP literal, and reads ports through GetPortFromString. IPRange compares addresses
 * through IPToNumber and lists them through NumberToIP. The only state is a static flag that, once
 * set, makes interface listing skip speed sorting for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace item.Shared.Network
{
    public static class NetHelper
    {
        /// <summary>
        /// Set after the first PlatformNotSupportedException from reading Speed; from then on every
        /// call returns interfaces unsorted instead of hitting the exception again. Static, so it
        /// is shared by all callers and never reset.
        /// </summary>
        static bool SpeedNotSupported = false;

        /// <summary>
        /// Interface names are matched lower-cased. If any name contains "ipick", only those
        /// interfaces are used and every other filter is skipped. Otherwise an interface is kept
        /// when its name contains "iallow", or when it is up, neither loopback nor tunnel, its name
        /// neither contains "ideny" nor starts with "vethernet", and its description names none of
        /// hyper-v, virtual, veth, docker or lxc. The result is a new list, fastest first when
        /// Speed can be read.
        /// </summary>
        public static List<NetworkInterface> GetPhysicalNetworkInterfacesSortedbySpeed()
        {
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();

            // Where is deferred, so this filter runs again on each enumeration: once in Any below
            // and once more when the list is built.
            var selected = nis.Where(ni => ni.Name.ToLower().Contains("ipick"));

            if (!selected.Any())
            {
                selected = nis.Where(ni => 
                ni.Name.ToLower().Contains("iallow") || ( 
                    !ni.Name.ToLower().Contains("ideny") &&
                    ni.OperationalStatus == OperationalStatus.Up &&
                    ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                     !ni.Name.ToLower().StartsWith("vethernet")  &&
                     !ni.Description.ToLower().Contains("hyper-v") &&
                    !ni.Description.ToLower().Contains("virtual") &&
                    !ni.Description.ToLower().Contains("veth") &&
                    !ni.Description.ToLower().Contains("docker") &&
                    !ni.Description.ToLower().Contains("lxc")))
                    ;
            }

            try
            {
                if(SpeedNotSupported)
                    return selected.ToList();

                // Speed is read while ToList enumerates, so a platform that cannot report it
                // throws here rather than in the filter.
                return selected.OrderByDescending(ni => ni.Speed).ToList();
            }
            catch (PlatformNotSupportedException)
            {
                // Remembers the failure so later calls go straight to the unsorted branch; the
                // filter is enumerated again to build this list.
                SpeedNotSupported = true;                
                return selected.ToList();
            }
            catch (Exception)
            {
                // Any other failure while sorting also yields the unsorted list but leaves the
                // flag clear, so the next call tries sorting again.
                return selected.ToList();
            }
            
        }

        /// <summary>
        /// Uses only the first interface from the sorted list, so with speeds available that is the
        /// fastest one. Both outputs are set together or both left null: no interface, or an
        /// interface with no IPv4 unicast address, gives null for the MAC bytes as well as the
        /// address.
        /// </summary>
        public static void GetMacAddressAndIP(out byte[] MacBytes, out IPAddress IPAddress)
        {
            var ni = GetPhysicalNetworkInterfacesSortedbySpeed().FirstOrDefault();

            if (ni != null)
            {
                MacBytes = ni.GetPhysicalAddress().GetAddressBytes();

                // Takes the first IPv4 unicast address; IPv6 addresses on the same interface are
                // ignored.
                var ip = ni.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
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

        /// <summary>
        /// Returns one formatted MAC string per selected interface, in the same order as the
        /// interface list; an interface whose physical address has no bytes contributes an empty
        /// string.
        /// </summary>
        public static List<string> GetMACAddresses()
        {
            var selected = GetPhysicalNetworkInterfacesSortedbySpeed();

            List<string> MAC_strings = new List<string>();
            foreach (var ni in selected)
            {
                var bytes = ni.GetPhysicalAddress().GetAddressBytes();

                var mac = ConvertMacToString(bytes);
                MAC_strings.Add(mac);
            }


            return MAC_strings;
        }

        /// <summary>
        /// Formats the bytes as upper-case hex pairs separated by ':'
        /// </summary>
        public static string ConvertMacToString(byte[] bytes)
        {
            // No bytes gives an empty string; a null array throws on Length.
            if (bytes.Length == 0)
                return string.Empty;

            // Three chars per byte: two hex digits and a separator, so n bytes give 3n-1 chars
            // once the last separator is dropped.
            var macChars = new char[bytes.Length * 3];
            {
                int b;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    b = (((int)bytes[i]) >> 4);
                    // Branch-free nibble to hex digit: for b below 10, b-10 is negative, the
                    // arithmetic shift gives -1 and the mask adds -7, so 55+b-7 = 48+b lands on
                    // '0'..'9'; for b of 10 or more the shift gives 0 and 55+b lands on 'A'..'F'.
                    // Example: 0x3C gives high nibble 3 -> 51 = '3' and low nibble 12 -> 67 = 'C'.
                    macChars[i * 3] = (char)(55 + b + (((b - 10) >> 31) & -7) );
                    b = (((int)bytes[i]) & 15);
                    macChars[i * 3 + 1] = (char)( 55 + b + (((b - 10) >> 31) & -7));
                    macChars[i * 3 + 2] = ':';
                }
            }
            // Length minus one drops the trailing ':', so bytes 00, 1A, 2B format as "00:1A:2B".
            return new string(macChars, 0, macChars.Length - 1);
        }

        /// <summary>
        /// Lists every IPv4 unicast address of every selected interface as text, interfaces in
        /// sorted order; interfaces without IPv4 add nothing.
        /// </summary>
        public static List<string> GetIPEndPoints()
        {
            var selected = GetPhysicalNetworkInterfacesSortedbySpeed();

            List<string> IPs = new List<string>();

            foreach (var ni in selected)
            {
                foreach (var ip in ni.GetIPProperties().UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    IPs.Add(ip.Address.ToString());
                }
            }
            
            return IPs;
        }

        /// <summary>
        /// Optionally accepts a port as part of the string such as: 127.0.0.1:10000
        /// </summary>
        /// <param name="endpointstring"></param>
        /// <returns></returns>
        public static IPEndPoint ParseEndpoint(string endpointstring)
        {
            // Default port 0 means a string without a port still parses, to port 0, rather than
            // failing; pass -1 to the other overload to require a port.
            return ParseEndpoint(endpointstring, 0);
        }


        /// <summary>
        /// Parses a string like host[:port], an IPv6 address or [IPv6]:port.
        /// Anything after the first '/' is ignored.
        /// When no port is given, defaultport is used.
        /// </summary>
        public static IPEndPoint ParseEndpoint(string endpointstring, int defaultport)
        {
            // Null, empty and whitespace-only input are all rejected before any splitting.
            if (string.IsNullOrEmpty(endpointstring)
                || endpointstring.Trim().Length == 0)
                throw new ArgumentException("Endpoint descriptor may not be empty.");

            // -1 is allowed as a marker meaning no default: it skips the range check and later
            // makes a port-less string fail. Any other value must lie within the IPEndPoint port
            // range.
            if (defaultport != -1 &&
                (defaultport < IPEndPoint.MinPort
                || defaultport > IPEndPoint.MaxPort))
                throw new ArgumentException(string.Format("Invalid default port '{0}'", defaultport));

            var values = endpointstring.Split(new[] { '/' })[0].Split(new[] { ':' });

            IPAddress ipaddy;

            int port = -1;

            //check if we have an IPv6 or ports
            if (values.Length <= 2) // ipv4 or hostname
            {
                // A port that is present but is not a number in range throws FormatException from
                // GetPortFromString.
                if (values.Length == 1)
                    //no port is specified, default
                    port = defaultport;
                else
                    port = GetPortFromString(values[1]);

                //try to use the address as IPv4, otherwise get hostname
                if (!IPAddress.TryParse(values[0], out ipaddy))
                {
                    // An unresolvable host name is an invalid endpoint, like text that is no address.
                    var IP = GetIPEndPointFromHostName(values[0], port);
                    // Non-literal text is resolved through DNS and only the resolved address is
                    // kept. An empty host, as in ":80", is turned into "localhost" by
                    // GetIPEndPointFromHostName, so it resolves instead of failing.
                    if (IP != null)
                        ipaddy = IP.Address;
                    else
                        throw new FormatException(string.Format("Invalid endpoint host '{0}'", endpointstring));
                }
            }
            else if (values.Length > 2) //ipv6
            {
                //could [a:b:c]:d
                if (values[0].StartsWith("[") && values[values.Length - 2].EndsWith("]"))
                {
                    // Bracketed form with a port: all pieces but the last are rejoined, brackets
                    // included, and the last piece is the port. Example: "[fe80::1]:8080" splits
                    // into "[fe80", "", "1]", "8080", giving "[fe80::1]" and port 8080.
                    var ipaddressstring = string.Join(":", values.Take(values.Length - 1).ToArray());
                    ipaddy = IPAddress.Parse(ipaddressstring);
                    port = GetPortFromString(values[values.Length - 1]);
                }
                else //[a:b:c] or a:b:c
                {
                    // No port piece: the whole text is rejoined as the address and the default
                    // port applies. Text that is not a valid address makes IPAddress.Parse throw
                    // FormatException.
                    var ipaddressstring = string.Join(":", values.Take(values.Length).ToArray());
                    ipaddy = IPAddress.Parse(ipaddressstring);
                    port = defaultport;
                }
            }
            else
                throw new FormatException(string.Format("Invalid endpoint ipaddress '{0}'", endpointstring));

            // Reached only when defaultport was -1 and the string carried no port, since every
            // other path sets a port of 0 or more.
            if (port == -1)
                throw new ArgumentException(string.Format("No port specified: '{0}'", endpointstring));

            return new IPEndPoint(ipaddy, port);
        }

        /// <summary>
        /// Inclusive range of IPv4 addresses held as the numbers IPToNumber produces, so membership
        /// is plain numeric ordering. Bounds are not swapped: a start above the end makes every
        /// IsInRange false and the list empty.
        /// </summary>
        public class IPRange
        {
            private long StartNum;
            private long EndNum;

            public IPRange(IPAddress start, IPAddress end)
            {
                // Both constructors go through dotted text, so an IPv6 address, having no dots,
                // throws FormatException from int.Parse in IPToNumber.
                this.StartNum = item.Shared.Network.NetHelper.IPToNumber(start.ToString());
                this.EndNum = item.Shared.Network.NetHelper.IPToNumber(end.ToString());
            }

            public IPRange(string start, string end)
            {
                this.StartNum = item.Shared.Network.NetHelper.IPToNumber(start);
                this.EndNum = item.Shared.Network.NetHelper.IPToNumber(end);
            }

            public bool IsInRange(IPAddress ip)
            {
                return this.IsInRange(ip.ToString());
            }

            public bool IsInRange(string ip)
            {
                var num = item.Shared.Network.NetHelper.IPToNumber(ip);
                // Both bounds are inclusive.
                if (num >= this.StartNum && num <= this.EndNum)
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Builds the whole list eagerly, one entry per number from start to end inclusive,
            /// each from NumberToIP, so size and time grow with the width of the range.
            /// </summary>
            public IEnumerable<IPAddress> GetEnumerator()
            {
                var list = new List<IPAddress>();
                for (var i = this.StartNum; i <= this.EndNum; i++)
                    list.Add(NetHelper.NumberToIP(i));
                return list;
            }
        }

        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port)
        {
            if (string.IsNullOrWhiteSpace(hostName))
                hostName = "localhost";

            try
            {
                var addresses = Dns.GetHostAddresses(hostName);
                if (addresses.Length == 0)
                    return null;


                if(addresses.Length > 1)
                {
                    //try to find better address
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        if(addresses[i].AddressFamily == AddressFamily.InterNetwork)
                        {
                            var ips = addresses[i].ToString();
                            if (ips != "127.0.0.1" || (hostName ==  "127.0.0.1" || hostName == "localhost"))
                            {
                                if (!ips.StartsWith("192.168.") && !ips.StartsWith("172.16.") && !ips.StartsWith("10."))
                                {
                                    return new IPEndPoint(addresses[i], port);
                                }
                            }
                            
                        }
                    }
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        if (addresses[i].AddressFamily == AddressFamily.InterNetwork)
                        {
                            return new IPEndPoint(addresses[i], port);
                        }
                    }
                }

                return new IPEndPoint(addresses[0], port);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Accepts only integer text within the IPEndPoint port range, 0 included; anything else
        /// throws FormatException naming the text.
        /// </summary>
        public static int GetPortFromString(string p)
        {
            if (!int.TryParse(p, out int port)
                || port < IPEndPoint.MinPort
                || port > IPEndPoint.MaxPort)
                throw new FormatException(string.Format("Invalid end point port '{0}'", p));
            return port;
        }

        /// <summary>
        /// Unlike GetIPEndPointFromHostName this neither filters nor catches: DNS errors reach the
        /// caller, and the first address is returned whatever its family.
        /// </summary>
        public static IPAddress GetIPfromHost(string p)
        {
            var hosts = Dns.GetHostAddresses(p);

            if (hosts == null || hosts.Length == 0)
                throw new ArgumentException(string.Format("Host not found: {0}", p));

            return hosts[0];
        }

        
        public static uint GetSubnetMask(string subnet)
        {

            byte[] ipBytes = IPAddress.Parse(subnet).GetAddressBytes();
            byte B1 = ipBytes[0];
            byte B2 = ipBytes[1];
            byte B3 = ipBytes[2];
            byte B4 = ipBytes[3];
            if (B4 == 0)
            {
                if (B3 == 0)
                {
                    if (B2 == 0)
                    {
                        if (B1 == 0) return 0;
                        else
                        {
                            // Bits are tested from bit 0 upward; a first set bit at position k
                            // gives 8 - k, so 128 gives 1 and 255 gives 8. Bit 7 needs no test: a
                            // non-zero byte with bits 0 to 6 clear must have it set.
                            if ((B1 & (1 << 0)) == 0)
                            {
                                if ((B1 & (1 << 1)) == 0)
                                {
                                    if ((B1 & (1 << 2)) == 0)
                                    {
                                        if ((B1 & (1 << 3)) == 0)
                                        {
                                            if ((B1 & (1 << 4)) == 0)
                                            {
                                                if ((B1 & (1 << 5)) == 0)
                                                {
                                                    if ((B1 & (1 << 6)) == 0)
                                                        return 1;
                                                    else return 2;
                                                }
                                                else return 3;
                                            }
                                            else return 4;
                                        }
                                        else return 5;
                                    }
                                    else return 6;
                                }
                                else return 7;
                            }
                            else return 8;
                        }
                    }
                    else
                    {
                        // Same test on the second byte, offset by 8.
                        if ((B2 & (1 << 0)) == 0)
                        {
                            if ((B2 & (1 << 1)) == 0)
                            {
                                if ((B2 & (1 << 2)) == 0)
                                {
                                    if ((B2 & (1 << 3)) == 0)
                                    {
                                        if ((B2 & (1 << 4)) == 0)
                                        {
                                            if ((B2 & (1 << 5)) == 0)
                                            {
                                                if ((B2 & (1 << 6)) == 0)
                                                    return 9;
                                                else return 10;
                                            }
                                            else return 11;
                                        }
                                        else return 12;
                                    }
                                    else return 13;
                                }
                                else return 14;
                            }
                            else return 15;
                        }
                        else return 16;
                    }
                }

                else
                {
                    // Same test on the third byte, offset by 16.
                    if ((B3 & (1 << 0)) == 0)
                    {
                        if ((B3 & (1 << 1)) == 0)
                        {
                            if ((B3 & (1 << 2)) == 0)
                            {
                                if ((B3 & (1 << 3)) == 0)
                                {
                                    if ((B3 & (1 << 4)) == 0)
                                    {
                                        if ((B3 & (1 << 5)) == 0)
                                        {
                                            if ((B3 & (1 << 6)) == 0)
                                                return 17;
                                            else return 18;
                                        }
                                        else return 19;
                                    }
                                    else return 20;
                                }
                                else return 21;
                            }
                            else return 22;
                        }
                        else return 23;
                    }
                    else return 24;
                }

            }
            else
            {
                // Same test on the fourth byte, offset by 24; a non-zero last byte decides the
                // result without looking at the others.
                if ((B4 & (1 << 0)) == 0)
                {
                    if ((B4 & (1 << 1)) == 0)
                    {
                        if ((B4 & (1 << 2)) == 0)
                        {
                            if ((B4 & (1 << 3)) == 0)
                            {
                                if ((B4 & (1 << 4)) == 0)
                                {
                                    if ((B4 & (1 << 5)) == 0)
                                    {
                                        if ((B4 & (1 << 6)) == 0)
                                            return 25;
                                        else return 26;
                                    }
                                    else return 27;
                                }
                                else return 28;
                            }
                            else return 29;
                        }
                        else return 30;
                    }
                    else return 31;
                }
                else return 32;
            }
        }

        public static long IPToNumber(string IP)
        {
            int i;
            string[] arrDec;
            double num = 0;
            if (IP == "")
            {
                return 0;
            }
            else
            {
                arrDec = IP.Split('.');
                for (i = 0; i < arrDec.Length; i++)
                {
                    // Each piece is reduced mod 256, so "256" counts as 0; with fewer than four
                    // pieces they fill the high octets, as "10.1" gives 10*2^24 + 1*2^16.
                    num += int.Parse(arrDec[i]) % 256 * System.Math.Pow(256, 3 - i);
                }
                return (long)num;
            }
        }

        public static System.Net.IPAddress NumberToIP(long IP)
        {
            System.Net.IPAddress ip;

            // Hands the decimal text of the number to IPAddress.TryParse; when that fails, ip is
            // left null and null is returned.
            System.Net.IPAddress.TryParse(IP.ToString(), out ip);

            return ip;
        }

        public static uint IPToNumber_LittleEndian(string IP)
        {
            var ip = IPAddress.Parse(IP);
            return ip.GetAddressBytes()[0] | ((uint)(ip.GetAddressBytes()[1])<<8) | ((uint)ip.GetAddressBytes()[2] << 16) | ((uint)ip.GetAddressBytes()[3] << 24);
        }
        



    }
}
