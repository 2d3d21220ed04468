/*
 * Runs a small DHCP server over a UDP_Server: incoming datagrams arrive in
 * UDPClient_OnDataReceived, are parsed into a DHCPMessage, classified by the message-type option
 * and dispatched. A DISCOVER leads to OfferIPAddress, which takes an address between
 * START_IPADDRESS and STOP_IPADDRESS via GetFreeIPAddress after a ping probe; a REQUEST leads to
 * AcknowledgeRequest, which sends an ACK only to a MAC holding an entry. Offers and assignments
 * share the OfferedIPs table, keyed by address and guarded by OfferedIPsLocker, while
 * RepeatedPackage keeps per-MAC timestamps only to mute repeated log lines. Replies reuse the
 * received message, rebuild its options, serialize it and send it through the same UDP_Server, so
 * StartDHCPServer must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using item.Shared.Logger;

namespace item.Shared.Network.DHCP
{
    /// <summary>
    /// A dynamic DHCP server implementation.
    /// </summary>
    public class DHCPServer
    {
        /// <summary>
        /// The pool is walked inclusively as 32-bit numbers, so the defaults give 26 addresses,
        /// .230 through .255. These statics are shared by every instance and are read when the
        /// server starts or searches the pool.
        /// </summary>
        public static string START_IPADDRESS = "192.168.0.230";
        public static string STOP_IPADDRESS = "192.168.0.255";
        /// <summary>
        /// Bind address of both sockets (empty: receive on any interface, send from the NIC that
        /// NetHelper finds), the address replies go to, and the server and client ports.
        /// </summary>
        public static string BIND_IPADDRESS = "";
        /// <summary>
        /// Destination of every reply; by default the limited broadcast address.
        /// </summary>
        public static string CLIENT_IPADDRESS = "255.255.255.255";
        public static int SERVER_PORT = 67;
        public static int CLIENT_PORT = 68;
        /// <summary>
        /// Interpreted as seconds: 0x7D0 is 2000 s. It is sent as the lease option; T1 and T2 are
        /// half and seven eighths of it.
        /// </summary>
        private static uint LEASE_TIME = 0x7D0;
        /// <summary>
        /// Seconds within which a repeat of the same message type from the same MAC counts as
        /// repeated and is not logged; also the minimum spacing between cleanups of
        /// ReceivedPackages.
        /// </summary>
        private static int REPEATED_PACKAGE_THRESHOLD = 10;
        /// <summary>
        /// Raised for every log entry of this server, including those forwarded from the UDP layer;
        /// handlers run on the thread that produced the entry.
        /// </summary>
        public event Action<DHCPServer, LogMessageEventArgs>? LogMessage;
        /// <summary>
        /// These three events fire with the parsed message and formatted MAC for every matching
        /// message, repeated or not, before the server answers.
        /// </summary>
        public event Action<DHCPMessage, string>? DiscoverReceived;
        public event Action<DHCPMessage, string>? RequestReceived;
        public event Action<DHCPMessage, string>? OfferReceived;

        /// <summary>
        /// Created on the first start and kept afterwards; every reply is sent through it.
        /// </summary>
        private UDP_Server? UDPClient = null;

        /// <summary>
        /// Keyed by the offered address as a dotted string. An entry is either a pending offer
        /// (Assigned false, blocking its address for 300 s from Timestamp) or an assignment
        /// (blocking it for LeaseTime seconds); lookups by MAC scan the values.
        /// </summary>
        private readonly Dictionary<string, DHCPOffer> OfferedIPs = new Dictionary<string, DHCPOffer>();
        private readonly object OfferedIPsLocker = new object();
        /// <summary>
        /// Keyed by MAC and used only by RepeatedPackage.
        /// </summary>
        private readonly Dictionary<string, DHCPPackages> ReceivedPackages = new Dictionary<string, DHCPPackages>();
        /// <summary>
        /// MinValue makes the first RepeatedPackage call run a cleanup.
        /// </summary>
        private DateTime LastReceivedPackagesCleanup = DateTime.MinValue;

        /// <summary>
        /// LeaseTime stays 0 until LockReservedIPAddress sets it, so it only matters once Assigned
        /// is true.
        /// </summary>
        private class DHCPOffer
        {
            public DateTime Timestamp;
            public string RequestingMac;
            public string OfferedIP;
            public uint LeaseTime;
            public bool Assigned;
        }

        private class DHCPPackages
        {
            public Dictionary<DHCPMessageType, DateTime> LastPackageTime = new Dictionary<DHCPMessageType, DateTime>();
        }

        public void StartDHCPServer()
        {
            try
            {
                // Handlers are subscribed only when the UDP_Server is first created, so a restart
                // after StopDHCPServer reopens the same object without doubling events.
                if (UDPClient is null)
                {
                    UDPClient = new UDP_Server();
                    UDPClient.OnDataReceived += UDPClient_OnDataReceived;
                    UDPClient.OnLogMessage += UDPClient_OnLogMessage;
                    // Listens on port 67 and broadcasts replies to port 68 by default. Clients have
                    // no address yet, so they can only be reached by broadcast.
                    UDPClient.OpenConnection(true, BIND_IPADDRESS, "255.255.255.255", SERVER_PORT, true, BIND_IPADDRESS, SERVER_PORT, CLIENT_IPADDRESS, CLIENT_PORT);
                }
                else
                {
                    UDPClient.OpenConnection(true, BIND_IPADDRESS, "255.255.255.255", SERVER_PORT, true, BIND_IPADDRESS, SERVER_PORT, CLIENT_IPADDRESS, CLIENT_PORT);
                }
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server started", EventType = LogType.Info });
            } catch (Exception ex)
            {
                // Start failures are logged as warnings and not rethrown, so the caller can't tell
                // from this call whether the server is listening.
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"Starting DHCP Server failed", Exception = ex, EventType = LogType.Warn });
            }
        }

        public void StopDHCPServer()
        {
            // If the server was never started no socket is touched, but the stop is still
            // reported.
            UDPClient?.CloseConnection();
            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server stopped", EventType = LogType.Info });
        }

        ~DHCPServer()
        {
            // The finalizer closes the connection and raises LogMessage from the finalizer thread.
            StopDHCPServer();
            UDPClient = null;
        }

        /// <summary>
        /// Handle <see cref="UDP_Server.OnLogMessage"/> by moving it to <see cref="LogMessage"/>.
        /// </summary>
        private void UDPClient_OnLogMessage(object? sender, LogMessageEventArgs e)
        {
            LogMessage?.Invoke(this, e);
        }

        /// <summary>
        /// Handle an incoming UDP message, possibly interpret it as a DHCP message and do the asscoiated action.
        /// </summary>
        private void UDPClient_OnDataReceived(object? sender, UDPReadMessageArgs e)
        {
            try
            {
                // If parsing or handling throws, the catch below logs a warning and the datagram
                // is dropped.
                DHCPMessage DHCP = new DHCPMessage(e.Message);
                DHCPMessageType DHCPMsgType = GetMessageType(DHCP);
                // D_hlen gives how many bytes of the hardware address field are used; a six-byte
                // Ethernet address yields a string like 00:1A:2B:3C:4D:5E.
                string Mac = ByteToString(DHCP.Payload.D_chaddr, DHCP.Payload.D_hlen);
                switch (DHCPMsgType)
                {
                    case DHCPMessageType.DHCPDISCOVER:
                        DiscoverReceived?.Invoke(DHCP, Mac);
                        // RepeatedPackage only decides whether to log; an offer is attempted for
                        // every DISCOVER.
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> DISCOVER received from: {Mac}", EventType = LogType.Info });
                        OfferIPAddress(DHCP, Mac);
                        break;
                    case DHCPMessageType.DHCPOFFER:
                        // OFFER, RELEASE, NAK, INFORM and ACK from peers are only reported;
                        // RELEASE leaves the entry in OfferedIPs untouched.
                        OfferReceived?.Invoke(DHCP, Mac);

                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> OFFER received from: {Mac}", EventType = LogType.Info });

                        break;
                    case DHCPMessageType.DHCPREQUEST:
                        RequestReceived?.Invoke(DHCP, Mac);
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> REQUEST received from: {Mac}", EventType = LogType.Info });
                        AcknowledgeRequest(DHCP, Mac);
                        break;
                    case DHCPMessageType.DHCPDECLINE:
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> DECLINE received from: {Mac}", EventType = LogType.Info });
                        // DECLINE detaches the MAC from its entry but keeps the entry with a fresh
                        // timestamp. GetFreeIPAddress therefore skips the declined address for
                        // another 300 s (or its lease, if assigned), and the same MAC is given a
                        // different address.
                        lock (OfferedIPsLocker)
                        {
                            DHCPOffer? declined = OfferedIPs.Values.FirstOrDefault(x => x.RequestingMac == Mac);
                            if (declined is not null)
                            {
                                declined.RequestingMac = string.Empty;
                                declined.Timestamp = DateTime.UtcNow;
                            }
                        }
                        break;
                    case DHCPMessageType.DHCPRELEASE:
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> RELEASE received from: {Mac}", EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPNAK:
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> NO ACK received from: {Mac}", EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPINFORM:
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> INFORM received from: {Mac}", EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPACK:
                        if (!RepeatedPackage(DHCPMsgType, Mac))
                            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> ACK received from: {Mac}", EventType = LogType.Info });
                        break;
                }
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: OnDataReceived failed", Exception = ex, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Peeks at the <see cref="ReceivedPackages"/> dictionary to filter out repeated DHCP packages.
        /// </summary>
        /// <param name="MsgType">The <see cref="DHCPMessageType"/> to check.</param>
        /// <param name="Mac">The MAC address of the peer.</param>
        private bool RepeatedPackage(DHCPMessageType MsgType, string Mac)
        {
            // Drop records whose packages are all older than the threshold
            DateTime Now = DateTime.UtcNow;
            // Cleanup runs at most once per threshold window and removes a MAC only when every
            // message type it sent is older than the threshold.
            if ((Now - LastReceivedPackagesCleanup).TotalSeconds > REPEATED_PACKAGE_THRESHOLD)
            {
                List<string> ExpiredMacs = ReceivedPackages
                    .Where(p => p.Value.LastPackageTime.Values.All(t => (Now - t).TotalSeconds > REPEATED_PACKAGE_THRESHOLD))
                    .Select(p => p.Key)
                    .ToList();
                foreach (string ExpiredMac in ExpiredMacs)
                {
                    ReceivedPackages.Remove(ExpiredMac);
                }
                LastReceivedPackagesCleanup = Now;
            }

            // Get the package record for this MAC
            DHCPPackages RecvPckgs;
            // For a type never seen, MinValue makes the delta below huge, so the first package
            // counts as new.
            DateTime LastRecieved = DateTime.MinValue;
            if (!ReceivedPackages.ContainsKey(Mac))
            {
                RecvPckgs = new DHCPPackages();
                ReceivedPackages[Mac] = RecvPckgs;
            }
            else
            {
                RecvPckgs = ReceivedPackages[Mac];
            }

            // Determine the last timestamp of the given MessageType
            if (RecvPckgs.LastPackageTime.ContainsKey(MsgType))
            {
                LastRecieved = RecvPckgs.LastPackageTime[MsgType];
            }

            // Set new timestamp
            RecvPckgs.LastPackageTime[MsgType] = DateTime.UtcNow;

            // If delta <= threshold, return true, else false
            if ((DateTime.UtcNow - LastRecieved).TotalSeconds <= REPEATED_PACKAGE_THRESHOLD)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Send a base DHCP offer.
        /// </summary>
        private void OfferIPAddress(DHCPMessage RcvdDHCPMessage, string Mac)
        {
            // May return an address already held for this MAC; null or empty means nothing is free
            // and no offer is sent.
            RcvdDHCPMessage.Data.IPAddr = GetFreeIPAddress(Mac);
            if (string.IsNullOrWhiteSpace(RcvdDHCPMessage.Data.IPAddr))
                return;
            RcvdDHCPMessage.Data.SubMask = "255.255.0.0";
            RcvdDHCPMessage.Data.LeaseTime = LEASE_TIME;
            RcvdDHCPMessage.Data.ServerName = "item ObjectService";
            RcvdDHCPMessage.Data.MyIP = "0.0.0.0";
            RcvdDHCPMessage.Data.RouterIP = "0.0.0.0";
            RcvdDHCPMessage.Data.LogServerIP = "0.0.0.0";
            RcvdDHCPMessage.Data.DomainIP = "0.0.0.0";
            // The OFFER is sent whenever an address was found; only its log line is filtered.
            SendDHCPMessage(DHCPMessageType.DHCPOFFER, RcvdDHCPMessage);
            if (!RepeatedPackage(DHCPMessageType.DHCPOFFER, Mac))
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> OFFER sent: {RcvdDHCPMessage.Data.IPAddr} offered for mac {Mac}", EventType = LogType.Info });
        }

        /// <summary>
        /// Send a base DHCP acknowlegde in respond to a DHCP request. Confirming the offered IP address.
        /// </summary>
        private void AcknowledgeRequest(DHCPMessage RcvdDHCPMessage, string Mac)
        {
            // Only a MAC that already received an offer is acknowledged. Any other REQUEST is
            // answered with a NAK and an empty address if it names this server, else not at all.
            string LockdownedIP = GetReservedIPAddress(Mac);
            if (string.IsNullOrWhiteSpace(LockdownedIP))
            {
                // GetOptionData returns an empty array when the option is absent, and that never
                // equals the four zero bytes, so a REQUEST without a server identifier gets no NAK
                // either.
                if (!GetOptionData(DHCPOptions.ServerIdentifier, RcvdDHCPMessage).SequenceEqual(IPAddress.Parse("0.0.0.0").GetAddressBytes()))
                    return;
                // An empty address makes SendDHCPMessage write zeros into yiaddr.
                RcvdDHCPMessage.Data.IPAddr = "";
                RcvdDHCPMessage.Data.SubMask = "255.255.0.0";
                RcvdDHCPMessage.Data.LeaseTime = LEASE_TIME;
                RcvdDHCPMessage.Data.ServerName = "item ObjectService";
                RcvdDHCPMessage.Data.MyIP = "0.0.0.0";
                RcvdDHCPMessage.Data.RouterIP = "0.0.0.0";
                RcvdDHCPMessage.Data.LogServerIP = "0.0.0.0";
                RcvdDHCPMessage.Data.DomainIP = "0.0.0.0";

                SendDHCPMessage(DHCPMessageType.DHCPNAK, RcvdDHCPMessage);
                if (!RepeatedPackage(DHCPMessageType.DHCPNAK, Mac))
                    LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> NAK sent: no IP assigned for mac {Mac}", EventType = LogType.Info });
                return;

            } else {
                // Turns the entry into an assignment with a fresh timestamp, so the address stays
                // taken for LEASE_TIME seconds from this ACK.
                LockReservedIPAddress(LockdownedIP, Mac, LEASE_TIME);

                RcvdDHCPMessage.Data.IPAddr = LockdownedIP;
                RcvdDHCPMessage.Data.SubMask = "255.255.0.0";
                RcvdDHCPMessage.Data.LeaseTime = LEASE_TIME;
                RcvdDHCPMessage.Data.ServerName = "item ObjectService";
                RcvdDHCPMessage.Data.MyIP = "0.0.0.0";
                RcvdDHCPMessage.Data.RouterIP = "0.0.0.0";
                RcvdDHCPMessage.Data.LogServerIP = "0.0.0.0";
                RcvdDHCPMessage.Data.DomainIP = "0.0.0.0";

                SendDHCPMessage(DHCPMessageType.DHCPACK, RcvdDHCPMessage);
                if (!RepeatedPackage(DHCPMessageType.DHCPACK, Mac))
                    LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP -> ACK sent: {RcvdDHCPMessage.Data.IPAddr} assigned to mac {Mac}", EventType = LogType.Info });
            }
        }

        /// <summary>
        /// Check if a given IP address responses to a ping before offering it.
        /// </summary>
        /// <param name="IpAdd">The target IP address.</param>
        public virtual bool CheckAlive(string IpAdd)
        {
            // Virtual, so a subclass can replace the liveness probe used by GetFreeIPAddress.
            using(Ping pingsender = new Ping())
            {
                try
                {
                    IPAddress address = IPAddress.Parse(IpAdd);
                    // 150 ms timeout per address. Any status other than Success, and any exception
                    // (including a malformed address from IPAddress.Parse), yields false, so a
                    // host that does not answer the ping is treated as free.
                    PingReply reply = pingsender.Send(address, 150);
                    if (reply.Status == IPStatus.Success)
                    {
                        LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: Ping reply on {IpAdd}:{reply.RoundtripTime}ms", EventType = LogType.Debug });
                        return true;
                    } else {
                        LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = $"DHCP Server: No ping reply on {IpAdd}:{reply.Status}", EventType = LogType.Debug });
                        return false;
                    }      
                } catch (Exception ex)
                {
                    LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: CheckAlive failed", Exception = ex, EventType = LogType.Warn });
                    return false;
                }
            }
        }

        /// <summary>
        /// Convert a given IP address into an <see cref="uint"/>.
        /// </summary>
        private static uint IPAddressToLongBackwards(string IPAddr)
        {
            byte[] byteIP = System.Net.IPAddress.Parse(IPAddr).GetAddressBytes();

            uint ip = (uint)byteIP[0] << 24;
            ip += (uint)byteIP[1] << 16;
            ip += (uint)byteIP[2] << 8;
            ip += (uint)byteIP[3];

            return ip;
        }

        /// <summary>
        /// Get an available IP address from the configured range and check its availability by ping.
        /// </summary>
        private string GetFreeIPAddress(string Mac)
        {
            // An address already held for this MAC is returned again, with its timestamp refreshed
            // by GetReservedIPAddress, so a repeated DISCOVER keeps the same address.
            string reservedIP = GetReservedIPAddress(Mac);
            if(!string.IsNullOrWhiteSpace(reservedIP))
            {
                return reservedIP;
            }

            try
            {
                uint start = IPAddressToLongBackwards(START_IPADDRESS);
                uint end = IPAddressToLongBackwards(STOP_IPADDRESS);

                for (uint ip = start; ip <= end; ip++)
                {
                    // Reverses IPAddressToLongBackwards by splitting the number back into four
                    // bytes, most significant first.
                    byte[] ipBytes = new byte[4];
                    ipBytes[3] = (byte)ip;
                    ipBytes[2] = (byte)(ip >> 8);
                    ipBytes[1] = (byte)(ip >> 16);
                    ipBytes[0] = (byte)(ip >> 24);

                    var ia = new IPAddress(ipBytes);
                    string IPStr = ia.ToString();

                    // The lock is held across the ping, so other users of the table wait up to the
                    // ping timeout for each address probed.
                    lock (OfferedIPsLocker)
                    {
                        //Check if IP has an active offer
                        if (OfferedIPs.ContainsKey(IPStr))
                        {
                            var item = OfferedIPs[IPStr];
                            if (item is not null)
                            {
                                // An entry blocks its address while a pending offer is under 300 s
                                // old or an assignment is within its lease. For example, an ACKed
                                // address with the 2000 s lease is skipped for 2000 s after its
                                // last refresh.
                                if ((!item.Assigned && (DateTime.UtcNow - item.Timestamp).TotalSeconds < 300) || (item.Assigned && (DateTime.UtcNow - item.Timestamp).TotalSeconds < item.LeaseTime))
                                {
                                    continue;
                                }
                                else
                                {
                                    //Outdated offer
                                    OfferedIPs.Remove(IPStr);
                                }
                            }
                        }

                        // The address is reserved only if nothing answers the ping; the new entry
                        // starts as a pending offer with Assigned false.
                        if (!this.CheckAlive(ia.ToString()))
                        {
                            OfferedIPs[IPStr] = new DHCPOffer()
                            {
                                Timestamp = DateTime.UtcNow,
                                OfferedIP = IPStr,
                                RequestingMac = Mac,
                            };
                            return ia.ToString();
                        }
                    }
                }
            } catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: GetIPAdd failed", Exception = ex, EventType = LogType.Warn });
                // Callers get null here and after the loop. OfferIPAddress then sends no offer.
                return null;
            }
            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: No IPs left, can't offer IP", EventType = LogType.Info });
            return null;
        }

        /// <summary>
        /// Get the IP address already offered to the given MAC address and refresh its timestamp.
        /// </summary>
        private string GetReservedIPAddress(string Mac)
        {
            lock (OfferedIPsLocker)
            {
                // Takes the first entry whose RequestingMac matches, pending or assigned.
                // Refreshing Timestamp here extends the 300 s offer window, or restarts the lease
                // clock, on each DISCOVER or REQUEST.
                DHCPOffer? offer = OfferedIPs.Values.FirstOrDefault(x => x.RequestingMac == Mac);
                if (offer is not null)
                {
                    offer.Timestamp = DateTime.UtcNow;
                    return offer.OfferedIP;
                }
            }
            return null;
        }

        /// <summary>
        /// Mark the given IP address as assigned to the given MAC address for the lease time.
        /// </summary>
        private void LockReservedIPAddress(string IP, string Mac, uint LeaseTime)
        {
            lock (OfferedIPsLocker)
            {
                // An address reserved earlier is upgraded in place; otherwise an assignment is
                // created directly.
                if (OfferedIPs.ContainsKey(IP))
                {
                    DHCPOffer offer = OfferedIPs[IP];
                    offer.Timestamp = DateTime.UtcNow;
                    offer.Assigned = true;
                    offer.LeaseTime = LeaseTime;
                    offer.RequestingMac = Mac;
                    return;
                }

                OfferedIPs[IP] = new DHCPOffer()
                {
                    Timestamp = DateTime.UtcNow,
                    OfferedIP = IP,
                    RequestingMac = Mac,
                    Assigned = true,
                    LeaseTime = LeaseTime,
                };
            }
        }

        /// <summary>
        /// Read the data of the given option from the options field of a DHCP message.
        /// </summary>
        private byte[] GetOptionData(DHCPOptions DHCPTyp, DHCPMessage DHCPMessage)
        {
            int optionCode = 0;
            byte optionLength = 0;
            try
            {
                // The enum value is used directly as the option code byte.
                optionCode = (int)DHCPTyp;
                for (int i = 0; i < DHCPMessage.Payload.D_options.Length; i++)
                {
                    // Options are code, length, data triples, except that a 0 pad byte has no
                    // length and 255 ends the list. Searching code 54 in 53 1 3 54 4 10 0 0 1 255:
                    // the first triple moves i to 2, the loop step lands on 3, and 10 0 0 1 is
                    // returned.
                    if (DHCPMessage.Payload.D_options[i] == 0)
                        continue;
                    if (DHCPMessage.Payload.D_options[i] == 255)
                        break;
                    if (DHCPMessage.Payload.D_options[i] == optionCode)
                    {
                        // A length running past the array makes Array.Copy throw; the catch logs
                        // it and an empty array is returned, as for an absent option.
                        optionLength = DHCPMessage.Payload.D_options[i + 1];
                        byte[] optionData = new byte[optionLength];
                        Array.Copy(DHCPMessage.Payload.D_options, i + 2, optionData, 0, optionLength);
                        return optionData;
                    }

                    optionLength = DHCPMessage.Payload.D_options[i + 1];
                    // Together with the loop's own i++, this moves i onto the next option code.
                    i += 1 + optionLength;
                }
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: GetOptionData from DHCP message failed", Exception = ex, EventType = LogType.Warn });
            }
            return new byte[0];
        }

        /// <summary>
        /// Convert a hardware address into a colon separated hex string.
        /// </summary>
        public string ByteToString(byte[] dByte, byte hLength)
        {
            // For example, bytes 00 1A 2B with hLength 3 give 00:1A:2B. A null array gives an
            // empty string, and an hLength larger than the array throws and also yields an empty
            // string.
            string result;
            try
            {
                result = string.Empty;
                if (dByte != null)
                {
                    for (int i = 0; i < hLength; i++)
                    {
                        result += dByte[i].ToString("X2");
                        if (i < hLength - 1)
                        {
                            result += ":";
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: ByteToString failed", Exception = ex, EventType = LogType.Warn });
                return string.Empty;
            }
        }

        /// <summary>
        /// Determine the <see cref="DHCPMessageType"/> of a DHCP message.
        /// </summary>
        public DHCPMessageType GetMessageType(DHCPMessage DHCPMessage)
        {
            try
            {
                // The first data byte of the message-type option is cast to DHCPMessageType; when
                // the option is missing, the enum's default value is returned.
                byte[] typeData = GetOptionData(DHCPOptions.DHCPMessageType, DHCPMessage);
                if (typeData != null && typeData.Length > 0)
                {
                    return (DHCPMessageType)typeData[0];
                }
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: GetMessageType failed", Exception = ex, EventType = LogType.Warn });
            }
            return default;
        }

        /// <summary>
        /// Build the options field of a reply according to the requested parameter list.
        /// </summary>
        private void CreateOptionStruct(ref DHCPMessage message, DHCPMessageType OptionReplyMsg)
        {
            try
            {
                // An absent parameter request list yields an empty array, so only the fixed
                // options are written.
                byte[] requestList = GetOptionData(DHCPOptions.ParameterRequestList, message);
                byte[]? optionData;
                byte[] leaseTime;
                byte[] serverIdentifier;
                byte[]? options = null;

                // The reply starts with the message type, then the server identifier from
                // Data.MyIP. Requested options follow in the client's order, and codes not handled
                // by the switch are skipped.
                CreateOptionElement(DHCPOptions.DHCPMessageType, new byte[] { (byte)OptionReplyMsg }, ref options);
                serverIdentifier = IPAddress.Parse(message.Data.MyIP).GetAddressBytes();
                CreateOptionElement(DHCPOptions.ServerIdentifier, serverIdentifier, ref options);

                foreach (byte requested in requestList)
                {
                    optionData = null;
                    switch ((DHCPOptions)requested)
                    {
                        case DHCPOptions.SubnetMask:
                            optionData = IPAddress.Parse(message.Data.SubMask).GetAddressBytes();
                            break;
                        case DHCPOptions.Router:
                            optionData = IPAddress.Parse(message.Data.RouterIP).GetAddressBytes();
                            break;
                        case DHCPOptions.DomainNameServer:
                            optionData = IPAddress.Parse(message.Data.DomainIP).GetAddressBytes();
                            break;
                        case DHCPOptions.DomainName:
                            optionData = Encoding.UTF8.GetBytes(message.Data.ServerName);
                            break;
                        case DHCPOptions.ServerIdentifier:
                            optionData = IPAddress.Parse(message.Data.MyIP).GetAddressBytes();
                            break;
                        case DHCPOptions.LogServer:
                            optionData = IPAddress.Parse(message.Data.LogServerIP).GetAddressBytes();
                            break;
                    }

                    if (optionData is not null)
                    {
                        CreateOptionElement((DHCPOptions)requested, optionData, ref options);
                    }
                }

                leaseTime = new byte[4];
                leaseTime[3] = (byte)message.Data.LeaseTime;
                leaseTime[2] = (byte)(message.Data.LeaseTime >> 8);
                leaseTime[1] = (byte)(message.Data.LeaseTime >> 16);
                leaseTime[0] = (byte)(message.Data.LeaseTime >> 24);
                // Lease, T1 and T2 are 4-byte big-endian values. For 2000 s the lease bytes are
                // 00 00 07 D0.
                CreateOptionElement(DHCPOptions.IPAddressLeaseTime, leaseTime, ref options);
                // T1 is half and T2 seven eighths of the lease: for 2000 s that is 1000 s (00 00
                // 03 E8) and 1750 s (00 00 06 D6). The ulong cast keeps lease × 7 from overflowing
                // for leases above about 613 million seconds.
                uint t1 = message.Data.LeaseTime / 2, t2 = (uint)((ulong)message.Data.LeaseTime * 7 / 8);
                CreateOptionElement(DHCPOptions.RenewalTimeValue_T1, new byte[] { (byte)(t1 >> 24), (byte)(t1 >> 16), (byte)(t1 >> 8), (byte)t1 }, ref options);
                CreateOptionElement(DHCPOptions.RebindingTimeValue_T2, new byte[] { (byte)(t2 >> 24), (byte)(t2 >> 16), (byte)(t2 >> 8), (byte)t2 }, ref options);

                // End option
                Array.Resize(ref options, options.Length + 1);
                // The 255 end marker closes the list. The options are stored in the message only
                // once they are complete, so a failure above leaves the received options in place.
                options[options.Length - 1] = 255;
                message.Payload.D_options = options;
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: CreateOptionStruct failed", Exception = ex, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Build a reply of the given type and broadcast it.
        /// </summary>
        public void SendDHCPMessage(DHCPMessageType msgType, DHCPMessage message)
        {
            try
            {
                // Op code 2 marks the package as a reply.
                message.Payload.D_op = 2;
                // The parse result is discarded, but a malformed SubMask throws here, so the
                // message is not sent.
                _ = IPAddress.Parse(message.Data.SubMask).GetAddressBytes();
                if (string.IsNullOrWhiteSpace(message.Data.IPAddr))
                {
                    message.Payload.D_yiaddr = new byte[4];
                }
                else
                {
                    message.Payload.D_yiaddr = IPAddress.Parse(message.Data.IPAddr).GetAddressBytes();
                }
                _ = Encoding.UTF8.GetBytes(message.Data.ServerName);
                CreateOptionStruct(ref message, msgType);
                byte[] data = BuildDataStructure(message.Payload);
                // Sends to the destination set in StartDHCPServer; if the server was never
                // started, UDPClient is null and the catch logs the exception.
                UDPClient.SendData(data);
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: SendDHCPMessage failed", Exception = ex, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Serialize a DHCP package into its wire format.
        /// </summary>
        private byte[] BuildDataStructure(DHCPMessage.DHCPPackage package)
        {
            try
            {
                // Fields are appended in wire order: the one-byte header fields, id, seconds and
                // flags, the four addresses, hardware address, server name, file, magic cookie,
                // then options. Each field is written at whatever length its array has.
                byte[] data = new byte[0];
                AddOptionElement(new byte[] { package.D_op }, ref data);
                AddOptionElement(new byte[] { package.D_htype }, ref data);
                AddOptionElement(new byte[] { package.D_hlen }, ref data);
                AddOptionElement(new byte[] { package.D_hops }, ref data);
                AddOptionElement(package.D_xid, ref data);
                AddOptionElement(package.D_secs, ref data);
                AddOptionElement(package.D_flags, ref data);
                AddOptionElement(package.D_ciaddr, ref data);
                AddOptionElement(package.D_yiaddr, ref data);
                AddOptionElement(package.D_siaddr, ref data);
                AddOptionElement(package.D_giaddr, ref data);
                AddOptionElement(package.D_chaddr, ref data);
                AddOptionElement(package.D_sname, ref data);
                AddOptionElement(package.D_file, ref data);
                AddOptionElement(package.M_Cookie, ref data);
                AddOptionElement(package.D_options, ref data);
                return data;
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: BuildDataStructure failed", Exception = ex, EventType = LogType.Warn });
                return new byte[0];
            }
        }

        /// <summary>
        /// Append the given bytes to the target array.
        /// </summary>
        private void AddOptionElement(byte[] FromValue, ref byte[] TargetArray)
        {
            try
            {
                // Appends raw bytes whatever the name suggests: a 4-byte target and a 2-byte value
                // give a 6-byte array with the value at index 4. A null target is treated as
                // empty.
                if (TargetArray != null)
                {
                    Array.Resize(ref TargetArray, TargetArray.Length + FromValue.Length);
                }
                else
                {
                    Array.Resize(ref TargetArray, FromValue.Length);
                }
                Array.Copy(FromValue, 0, TargetArray, TargetArray.Length - FromValue.Length, FromValue.Length);
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: AddOptionElement failed", Exception = ex, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Append an option (code, length, data) to the given options array.
        /// </summary>
        private void CreateOptionElement(DHCPOptions Code, byte[] DataToAdd, ref byte[]? AddtoMe)
        {
            try
            {
                // Writes the code, one length byte and the data, so code 51 with four bytes
                // becomes 51 4 b0 b1 b2 b3. AddtoMe is null for the first option of a reply.
                byte[] option = new byte[DataToAdd.Length + 2];
                option[0] = (byte)Code;
                option[1] = (byte)DataToAdd.Length;
                Array.Copy(DataToAdd, 0, option, 2, DataToAdd.Length);
                if (AddtoMe == null)
                {
                    Array.Resize(ref AddtoMe, option.Length);
                }
                else
                {
                    Array.Resize(ref AddtoMe, AddtoMe.Length + option.Length);
                }
                // The copy fills the last option.Length bytes, the space just added by the resize.
                Array.Copy(option, 0, AddtoMe, AddtoMe.Length - option.Length, option.Length);
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: CreateOptionElement failed", Exception = ex, EventType = LogType.Warn });
            }
        }
    }
}
