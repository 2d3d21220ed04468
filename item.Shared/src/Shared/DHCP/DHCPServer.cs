/*
 * Hands out IPv4 addresses from a fixed pool to clients that broadcast DHCP messages, over a
 * UDP_Server that StartDHCPServer creates and opens. Each datagram is parsed into a DHCPMessage,
 * its type is read from the message-type option, and the sender's hardware address is turned into
 * a MAC string that keys all per-client state. A Discover leads to OfferIPAddress, which reserves
 * an address via GetFreeIPAddress, and a Request leads to AcknowledgeRequest, which either ACKs
 * that reservation or sends a NAK. Reservations live in OfferedIPs under OfferedIPsLocker, while
 * ReceivedPackages only throttles repeated log lines per MAC and message type. Every reply reuses
 * the received message: SendDHCPMessage sets the reply fields, CreateOptionStruct rebuilds the
 * options and BuildDataStructure joins everything into the bytes that are sent.
 */
using item.Logger;
using item.Shared.UDP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace item.Shared.DHCP
{
    public class DHCPServer
    {
        /// <summary>
        /// Created on the first StartDHCPServer call and kept afterwards; SendDHCPMessage sends
        /// through it, so until the server is started a send throws inside its try block and is
        /// only logged.
        /// </summary>
        UDP_Server UDPClient = null;

        /// <summary>
        /// Keyed by the dotted address string. An entry with Assigned false is an offer held for
        /// 300 seconds; once ACKed it is held for LeaseTime seconds, both counted from Timestamp,
        /// which several methods refresh. Every access is made under OfferedIPsLocker.
        /// </summary>
        private readonly Dictionary<string, DHCPOffer> OfferedIPs = [];
        private readonly object OfferedIPsLocker = new();

        /// <summary>
        /// For each MAC string, the last time each message type was received from or sent to it. It
        /// is read only to decide whether to log, and it is not locked.
        /// </summary>
        private readonly Dictionary<string, DHCPPackages> ReceivedPackages = [];
        private DateTime LastPackagesCleanup = DateTime.MinValue;

        /// <summary>
        /// Both bounds are inclusive, so the pool holds 26 candidate addresses, from .230 to .255.
        /// </summary>
        private static string START_IPADDRESS = "192.168.0.230";
        private static string STOP_IPADDRESS = "192.168.0.255";
        /// <summary>
        /// In seconds: GetFreeIPAddress compares it with TotalSeconds, and CreateOptionStruct
        /// derives T1 = 1000 and T2 = 1750 from 2000.
        /// </summary>
        private static uint LEASE_TIME = 2000;
        /// <summary>
        /// Seconds within which the same message type for the same MAC counts as a repeat and is
        /// not logged again.
        /// </summary>
        private static int REPEATED_PACKAGE_THRESHOLD = 10;

        /// <summary>
        /// Event raised whan a log message is available
        /// </summary>
        /// <param name="DHCPServer">the serever instance raising the event</param>
        /// <param name="EventArgs">The event args</param>
        public event Action<DHCPServer, LogMessageEventArgs> LogMessage;
        /// <summary>
        /// Event raised if a DHCP Discover message has been received
        /// </summary>
        /// <param name="DHCPMessage">The received message</param>
        /// <param name="Mac">The sending devices mac address</param>
        public event Action<DHCPMessage, string> DiscoverReceived;
        /// <summary>
        /// Event raised if a DHCP Request message has been received
        /// </summary>
        /// <param name="DHCPMessage">The received message</param>
        /// <param name="Mac">The sending devices mac address</param>
        public event Action<DHCPMessage, string> RequestReceived;
        /// <summary>
        /// Event raised if a DHCP offer message has been received
        /// </summary>
        /// <param name="DHCPMessage">The received message</param>
        /// <param name="Mac">The sending devices mac address</param>
        public event Action<DHCPMessage, string> OfferReceived;

        /// <summary>
        /// Independend of, if a server is already present, start the DHCP Server and listen on UDP Port 67 (BOOTPS)  for DHCP Messages
        /// </summary>
        public void StartDHCPServer()
        {
            // Failures never reach the caller; they only appear as a Warn on LogMessage.
            try
            {
                // Handlers are attached only when the client is created, so later calls reopen the
                // connection with the same arguments without subscribing twice.
                if (UDPClient == null)
                {
                    UDPClient = new UDP_Server();
                    UDPClient.OnDataReceived += UDPClient_OnDataReceived;
                    UDPClient.OnLogMessage += UDPClient_OnLogMessage;
                    UDPClient.OpenConnection(true, "", "255.255.255.255", 67, true, "", 67, "255.255.255.255", 68);
                }
                else
                {
                    UDPClient.OpenConnection(true, "", "255.255.255.255", 67, true, "", 67, "255.255.255.255", 68);
                }
                LogMessage?.Invoke(this,new LogMessageEventArgs() { Message = "DHCP Server started", EventType = LogType.Info });
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "Starting DHCP Server failed", Exception = exp, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Stops the DHCP Server
        /// </summary>
        public void StopDHCPServer()
        {
            // Only the connection is closed. The client, its handlers and all reservations in
            // OfferedIPs are kept, so a later StartDHCPServer resumes with the same state.
            UDPClient?.CloseConnection();
            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server stopped", EventType= LogType.Info });
        }

        /// <summary>
        /// Destroy the instance
        /// </summary>
        ~DHCPServer()
        {
            // Runs on the finalizer thread when the object is collected, so LogMessage subscribers
            // may be called from that thread.
            this.StopDHCPServer();
            UDPClient = null;
        }


        /// <summary>
        /// Eventhandler for UDP Server log messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UDPClient_OnLogMessage(UDP_Server sender, LogMessageEventArgs e)
        {
            // Passes UDP-layer log entries on unchanged, with this server as the sender.
            LogMessage?.Invoke(this, e);
        }

        /// <summary>
        /// Eventhandler for data received from UDP Server
        /// Fires events on receive of specific DHCP messages
        /// Calls functions to build response messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UDPClient_OnDataReceived(UDP_Server sender, UDPReadMessageArgs e)
        {
            // Any failure while parsing or replying is logged as a Warn and the datagram is
            // dropped.
            try
            {

                DHCPMessage RcvdDHCPMessage = new(e.Message);

                // If the packet has no message-type option, GetMessageType logs a warning and
                // yields 0.
                DHCPMessageType DHCPMessageType = GetMessageType(RcvdDHCPMessage);
                // Formats the first hlen bytes of chaddr as colon-separated hex, for example
                // "00:1A:2B:3C:4D:5E" for hlen 6; this string is the key for both dictionaries and
                // for the reservation lookups.
                string Mac = ByteToString(RcvdDHCPMessage.Payload.D_chaddr, RcvdDHCPMessage.Payload.D_hlen);
                switch (DHCPMessageType)
                {
                    // The public event fires before the reply is built, and handlers get the same
                    // DHCPMessage object that OfferIPAddress then overwrites with the offer data.
                    case DHCPMessageType.DHCPDISCOVER:
                        DiscoverReceived?.Invoke(RcvdDHCPMessage,Mac);
                        // RepeatedPackage sits inside the condition, so it runs and records the
                        // time even when no one subscribes to LogMessage.
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> DISCOVER received from: " + Mac, EventType = LogType.Info });
                        OfferIPAddress(RcvdDHCPMessage, Mac);
                        break;
                    // A received OFFER and an offer this server sends to the same MAC share one
                    // DHCPOFFER slot in ReceivedPackages, so either can hide the other's log line.
                    case DHCPMessageType.DHCPOFFER:
                        OfferReceived?.Invoke(RcvdDHCPMessage, Mac);
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> OFFER received from: " + Mac, EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPREQUEST:
                        RequestReceived?.Invoke(RcvdDHCPMessage, Mac);
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> REQUEST received from: " + Mac, EventType = LogType.Info });
                        // AcknowledgeRequest decides between ACK, NAK and silence based on whether
                        // this MAC holds an entry in OfferedIPs.
                        AcknowledgeRequest(RcvdDHCPMessage, Mac);
                        break;
                    case DHCPMessageType.DHCPDECLINE:
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> DECLINE received from: " + Mac, EventType = LogType.Info });
                        // Only the first entry for this MAC is unlinked: clearing RequestingMac
                        // stops GetReservedIPAddress from returning it. The address stays in
                        // OfferedIPs, so GetFreeIPAddress still skips it for 300 seconds, or for
                        // its lease if it was already assigned, counted from the reset timestamp.
                        lock (OfferedIPsLocker)
                        {
                            DHCPOffer Declined = OfferedIPs.Values.FirstOrDefault(x => x.RequestingMac == Mac);
                            if (Declined != null) { Declined.RequestingMac = ""; Declined.Timestamp = DateTime.UtcNow; }
                        }
                        break;
                    case DHCPMessageType.DHCPRELEASE:
                        // A release is only logged; the address stays reserved until
                        // GetFreeIPAddress finds the entry expired.
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> RELEASE received from: " + Mac, EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPNAK:
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> NO ACK received from: " + Mac, EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPINFORM:
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> INFORM received from: " + Mac, EventType = LogType.Info });
                        break;
                    case DHCPMessageType.DHCPACK:
                        if (!RepeatedPackage(DHCPMessageType, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> ACK received from: " + Mac, EventType = LogType.Info });
                        break;
                }

            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: OnDataReceived failed", Exception = exp, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Returns true when the same type was recorded for this MAC at most
        /// REPEATED_PACKAGE_THRESHOLD seconds ago, and records the current time in every case.
        /// Example: DISCOVERs at t = 0, 4 and 20 seconds: at 0 the previous time is MinValue, so
        /// false and the packet is logged; at 4 the gap is 4 ≤ 10, so true; at 20 the gap from 4 is
        /// 16, so false again.
        /// </summary>
        private bool RepeatedPackage(DHCPMessageType MsgType, string Mac)
        {
            DHCPPackages Pkgs = null;
            DateTime Previous = DateTime.MinValue;
            // Cleanup runs before the lookup so that the entry for this MAC is created fresh if it
            // has just expired.
            RemoveExpiredPackages(DateTime.UtcNow);
            if (!ReceivedPackages.ContainsKey(Mac))
            {
                Pkgs = new DHCPPackages();
                ReceivedPackages[Mac] = Pkgs;
            }
            else
            {
                Pkgs = ReceivedPackages[Mac];
            }
            if (Pkgs.LastPackageTime.ContainsKey(MsgType))
            {
                Previous = Pkgs.LastPackageTime[MsgType];
            }
            // The time is stored even when the call returns true, so a client repeating faster
            // than every 10 seconds stays suppressed for as long as it keeps going.
            Pkgs.LastPackageTime[MsgType] = DateTime.UtcNow;

            if ((DateTime.UtcNow - Previous).TotalSeconds <= REPEATED_PACKAGE_THRESHOLD)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs at most once per REPEATED_PACKAGE_THRESHOLD seconds and drops a MAC only when every
        /// type recorded for it is older than that, which keeps the dictionary from growing with
        /// clients that have gone quiet.
        /// </summary>
        private void RemoveExpiredPackages(DateTime Now)
        {
            if ((Now - LastPackagesCleanup).TotalSeconds <= REPEATED_PACKAGE_THRESHOLD) return;
            LastPackagesCleanup = Now;
            // Keys are collected into a list first, because removing entries from a Dictionary
            // while enumerating it throws.
            var Expired = ReceivedPackages
                .Where(p => p.Value.LastPackageTime.Values.All(t => (Now - t).TotalSeconds > REPEATED_PACKAGE_THRESHOLD))
                .Select(p => p.Key)
                .ToList();
            foreach (string Key in Expired)
            {
                ReceivedPackages.Remove(Key);
            }
        }

        /// <summary>
        /// Function to response to received DHCP Discover messages
        /// Handled Options: SubnetMask, Router, Domain Name Server, Domain Name, DHCP Server Identifier, Log Server, IP Address Lease Time, Renewal Time Value, Rebinding Time Value
        /// </summary>
        /// <param name="RcvdDHCPMessage">The received package, will be overwritte by the answer message</param>
        /// <param name="Mac">The requesting devices Mac address</param>
        private void OfferIPAddress(DHCPMessage RcvdDHCPMessage, string Mac)
        {
            // GetFreeIPAddress returns the MAC's existing reservation or makes a new one. Null
            // means the pool is exhausted or the lookup failed, and then no offer is sent.
            RcvdDHCPMessage.Data.IPAddr = GetFreeIPAddress(Mac);
            if (string.IsNullOrWhiteSpace(RcvdDHCPMessage.Data.IPAddr)) return;
            RcvdDHCPMessage.Data.SubMask = "255.255.0.0";
            RcvdDHCPMessage.Data.LeaseTime = LEASE_TIME;
            RcvdDHCPMessage.Data.ServerName = "item ObjectService";
            RcvdDHCPMessage.Data.MyIP = "0.0.0.0";
            RcvdDHCPMessage.Data.RouterIP = "0.0.0.0";
            RcvdDHCPMessage.Data.LogServerIP = "0.0.0.0";
            RcvdDHCPMessage.Data.DomainIP = "0.0.0.0";
            // SendDHCPMessage rewrites the received message in place and broadcasts it as the
            // OFFER.
            SendDHCPMessage(DHCPMessageType.DHCPOFFER, RcvdDHCPMessage);
            if(!RepeatedPackage(DHCPMessageType.DHCPOFFER, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> OFFER sent: " + RcvdDHCPMessage.Data.IPAddr + " offered for mac " + Mac, EventType = LogType.Info });
        }

        /// <summary>
        /// Function to response to received DHCP Request messages
        /// Handled Options: SubnetMask, Router, Domain Name Server, Domain Name, DHCP Server Identifier, Log Server, IP Address Lease Time, Renewal Time Value, Rebinding Time Value
        /// </summary>
        /// <param name="RcvdDHCPMessage">The received package, will be overwritte by the answer message</param>
        /// <param name="Mac">The requesting devices Mac address</param>
        private void AcknowledgeRequest(DHCPMessage RcvdDHCPMessage, string Mac)
        {
            string IPAddress = string.Empty;
            // The address comes only from this server's reservation table; the requested-address
            // option is never read, and looking it up refreshes the entry's Timestamp.
            IPAddress = GetReservedIPAddress(Mac);
            if (string.IsNullOrWhiteSpace(IPAddress))
            {
                byte[] ServerId = GetOptionData(DHCPOptions.ServerIdentifier, RcvdDHCPMessage);
                if (ServerId.Length != 4 || !ServerId.SequenceEqual(System.Net.IPAddress.Parse("0.0.0.0").GetAddressBytes())) return;
                // An empty IPAddr makes SendDHCPMessage write an all-zero yiaddr into the NAK.
                RcvdDHCPMessage.Data.IPAddr = "";
                RcvdDHCPMessage.Data.SubMask = "255.255.0.0";
                RcvdDHCPMessage.Data.LeaseTime = LEASE_TIME;
                RcvdDHCPMessage.Data.ServerName = "item ObjectService";
                RcvdDHCPMessage.Data.MyIP = "0.0.0.0";
                RcvdDHCPMessage.Data.RouterIP = "0.0.0.0";
                RcvdDHCPMessage.Data.LogServerIP = "0.0.0.0";
                RcvdDHCPMessage.Data.DomainIP = "0.0.0.0";
                SendDHCPMessage(DHCPMessageType.DHCPNAK, RcvdDHCPMessage);
                if (!RepeatedPackage(DHCPMessageType.DHCPNAK, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> NAK sent: no IP assigned for mac " + Mac, EventType = LogType.Info });
            }
            else
            {
                // Marks the entry as assigned and restarts its timer with LEASE_TIME, so each
                // renewal request keeps the address held for another 2000 seconds.
                LockReservedIPAddress(IPAddress, Mac, LEASE_TIME);
                RcvdDHCPMessage.Data.IPAddr = IPAddress;
                RcvdDHCPMessage.Data.SubMask = "255.255.0.0";
                RcvdDHCPMessage.Data.LeaseTime = LEASE_TIME;
                RcvdDHCPMessage.Data.ServerName = "item ObjectService";
                RcvdDHCPMessage.Data.MyIP = "0.0.0.0";
                RcvdDHCPMessage.Data.RouterIP = "0.0.0.0";
                RcvdDHCPMessage.Data.LogServerIP = "0.0.0.0";
                RcvdDHCPMessage.Data.DomainIP = "0.0.0.0";
                SendDHCPMessage(DHCPMessageType.DHCPACK, RcvdDHCPMessage);
                if(!RepeatedPackage(DHCPMessageType.DHCPACK, Mac)) LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP -> ACK sent: " +RcvdDHCPMessage.Data.IPAddr+ " assigned to mac " + Mac, EventType = LogType.Info });
            }
        }

        /// <summary>
        /// Sends one ICMP echo with a 150 ms timeout and returns true only on Success. A timeout,
        /// another status or an exception (such as an unparsable address) all give false, so a host
        /// that ignores pings is treated as absent.
        /// </summary>
        public bool CheckAlive(string IpAdd)
        {
            using Ping pinger = new ();
            try
            {
                IPAddress IP = System.Net.IPAddress.Parse(IpAdd);
                PingReply reply = pinger.Send(IP, 150);

                if (reply.Status == IPStatus.Success)
                {
                    LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: Ping reply on " + IpAdd + ":" + reply.RoundtripTime + "ms", EventType = LogType.Debug });
                    return true;
                }
                else
                {
                    LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: No ping reply on " + IpAdd + ":" + reply.Status, EventType = LogType.Debug });
                    return false;
                }
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: CheckAlive failed", Exception = exp, EventType = LogType.Warn });
                return false;
            }
        }

        private static uint IPAddressToLongBackwards(string IPAddr)
        {
            IPAddress IPAddress = System.Net.IPAddress.Parse(IPAddr);
            byte[] byteIP = IPAddress.GetAddressBytes();

            uint ip = (uint)byteIP[0] << 24;
            ip += (uint)byteIP[1] << 16;
            ip += (uint)byteIP[2] << 8;
            ip += byteIP[3];
            return ip;
        }

        private string GetFreeIPAddress(string Mac)
        {
            // A MAC that already holds an entry gets the same address back, with its timestamp
            // refreshed, before the pool is searched.
            string FreeIPAdd = GetReservedIPAddress(Mac);
            if (!string.IsNullOrWhiteSpace(FreeIPAdd))
            {
                return FreeIPAdd;
            }

            try
            {
                IPAddress IPAddress;
                byte[] byteIP;



                uint ipStart = IPAddressToLongBackwards(START_IPADDRESS);
                uint ipEnd = IPAddressToLongBackwards(STOP_IPADDRESS);

                // Walks the pool in ascending order, so the lowest usable address is handed out
                // first.
                for (uint ip = ipStart; ip <= ipEnd; ip++)
                {
                    // Unpacks the number back into bytes, the reverse of IPAddressToLongBackwards;
                    // the string form of the result is the OfferedIPs key.
                    byteIP = new byte[4];
                    byteIP[3] = (byte)ip;
                    byteIP[2] = (byte)(ip >> 8);
                    byteIP[1] = (byte)(ip >> 16);
                    byteIP[0] = (byte)(ip >> 24);
                    IPAddress = new IPAddress(byteIP);

                    string IP = IPAddress.ToString();
                    // The lock is held across the ping below, so in the worst case it stays taken
                    // for up to 26 × 150 ms, about 3.9 seconds, per search.
                    lock (OfferedIPsLocker)
                    {
                        if (OfferedIPs.ContainsKey(IP))
                        {
                            var x=OfferedIPs[IP];
                            if(x != null)
                            {
                                // An entry is still held if it is an unassigned offer younger than
                                // 300 seconds, or an assigned one younger than its LeaseTime.
                                // Example: an offer made at t = 0 that is never requested is
                                // skipped until t = 300, then removed and tested again.
                                if((!x.Assigned && (DateTime.UtcNow - x.Timestamp).TotalSeconds < 300) || ((x.Assigned && (DateTime.UtcNow - x.Timestamp).TotalSeconds < x.LeaseTime))) continue;
                                // The expired entry is removed before pinging, so if a host now
                                // answers at this address, the address stays out of the table and
                                // the search moves on.
                                OfferedIPs.Remove(IP);
                                
                            }
                        }
                            // An address is taken only when no host answers the ping; it is
                            // recorded as an unassigned offer for this MAC with the current time.
                            if(!CheckAlive(IPAddress.ToString()))
                        {
                            OfferedIPs[IP] = new DHCPOffer(){ Timestamp = DateTime.UtcNow, OfferedIP = IP, RequestingMac=Mac };
                            return IPAddress.ToString();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: GetIPAdd failed", Exception = exp, EventType = LogType.Warn });
                return null;
            }
            // Reached when every pool address is either held or answered a ping.
            LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: No IPs left, can't offer IP", EventType = LogType.Info });
            return null;
        }

        /// <summary>
        /// Returns the first entry for the MAC, whatever its age, and refreshes its Timestamp. An
        /// expired entry that GetFreeIPAddress has not yet removed is therefore revived by this
        /// lookup. Returns null when no entry matches.
        /// </summary>
        private string GetReservedIPAddress(string Mac)
        {
            lock (OfferedIPsLocker)
            {
                var el = OfferedIPs.Values.FirstOrDefault(x => x.RequestingMac == Mac);
                if (el != null)
                {
                    el.Timestamp = DateTime.UtcNow;
                    return el.OfferedIP;
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the existing entry for the address or creates one, so an ACK always leaves the
        /// address assigned to this MAC with the given lease.
        /// </summary>
        private void LockReservedIPAddress(string IP, string Mac, uint LeaseTime)
        {
            lock (OfferedIPsLocker)
            {
                DHCPOffer el = null;
                if (OfferedIPs.ContainsKey(IP))
                {
                    el = OfferedIPs[IP];
                    el.Timestamp = DateTime.UtcNow;
                    el.Assigned = true;
                    el.LeaseTime = LeaseTime;
                    el.RequestingMac = Mac;
                }
                else
                {
                    OfferedIPs[IP] = new DHCPOffer() { Timestamp = DateTime.UtcNow, OfferedIP = IP, RequestingMac = Mac, Assigned = true, LeaseTime = LeaseTime};
                }
            }
        }

        /// <summary>
        /// Walks the options as code, length, data triples: code 0 is a one-byte pad and 255 ends
        /// the list. Example: options [12, 2, A, B, 53, 1, 3, 255] searched for code 53: i = 0
        /// reads code 12 with length 2, jumps to i = 4, finds 53 there and returns [3]. Returns an
        /// empty array when the code is missing or when reading runs past the array, which is
        /// caught and logged.
        /// </summary>
        private byte[] GetOptionData(DHCPOptions DHCPTyp, DHCPMessage DHCPMessage)
        {
            int TypValue = 0;
            byte DHCPValue;
            byte TypSize = 0;

            try
            {
                TypValue = (int)DHCPTyp;

                for (int i = 0; i < DHCPMessage.Payload.D_options.Length; i++)
                {
                    DHCPValue = DHCPMessage.Payload.D_options[i];
                    if (DHCPValue == 0) continue;
                    if (DHCPValue == 255) break;
                    if (DHCPValue == TypValue)
                    {
                        TypSize = DHCPMessage.Payload.D_options[i + 1];
                        byte[] TypData = new byte[TypSize];
                        Array.Copy(DHCPMessage.Payload.D_options, i + 2, TypData, 0, TypSize);
                        return TypData;
                    }
                    TypSize = DHCPMessage.Payload.D_options[i + 1];
                    // Together with the loop's i++, this skips the length byte and the data,
                    // landing on the next code.
                    i += (1 + TypSize);
                }
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: GetOptionData from DHCP message failed", Exception = exp, EventType = LogType.Warn });
                return [];
            }
            return [];
        }

        /// <summary>
        /// Joins the first hLength bytes as uppercase hex pairs with colons, for example {0x00,
        /// 0x1A, 0x2B} with 3 gives "00:1A:2B". A null array gives "", and an hLength larger than
        /// the array is caught and also gives "".
        /// </summary>
        public string ByteToString(byte[] dByte, byte hLength)
        {
            string dString = string.Empty;

            try
            {
                if (dByte != null)
                {
                    for (int i = 0; i < hLength; i++)
                    {
                        dString += dByte[i].ToString("X2");
                        if (i < hLength - 1)
                        {
                            dString += ":";
                        }
                    }
                }
                return dString;

            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: ByteToString failed", Exception = exp, EventType = LogType.Warn });
                return string.Empty;
            }
        }

        /// <summary>
        /// GetOptionData never returns null, so a missing option gives an empty array, TypData[0]
        /// throws, and the catch logs a warning before 0 is returned.
        /// </summary>
        public DHCPMessageType GetMessageType(DHCPMessage DHCPMessage)
        {
            try
            {
                byte[] TypData = GetOptionData(DHCPOptions.DHCPMessageType, DHCPMessage);
                if (TypData != null)
                {
                    return (DHCPMessageType)TypData[0];
                }
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: GetMessageType failed", Exception = exp, EventType = LogType.Warn });
            }
            return 0;
        }

        /// <summary>
        /// Builds the reply options from scratch, in this order: message type, the server
        /// identifier from MyIP, then each option the client listed in its Parameter Request List
        /// that appears in the switch, in the client's order, then lease time, T1, T2 and the end
        /// marker. Requested codes that are not handled are silently skipped.
        /// </summary>
        private void CreateOptionStruct(ref DHCPMessage message, DHCPMessageType OptionReplyMsg)
        {
            try
            {
                byte[] OptionElementData;
                byte[] DynOptions, DataByte;
                byte[] OptionRequest;
                OptionRequest = GetOptionData(DHCPOptions.ParameterRequestList, message);
                // Starts as null; CreateOptionElement allocates the array on the first append.
                DynOptions = null;

                CreateOptionElement(DHCPOptions.DHCPMessageType, [(byte)OptionReplyMsg], ref DynOptions);

                DataByte = IPAddress.Parse(message.Data.MyIP).GetAddressBytes();
                CreateOptionElement(DHCPOptions.ServerIdentifier, DataByte, ref DynOptions);

                foreach (byte ORequest in OptionRequest)
                {
                    OptionElementData = null;
                    switch ((DHCPOptions)ORequest)
                    {
                        case DHCPOptions.SubnetMask:
                            OptionElementData = IPAddress.Parse(message.Data.SubMask).GetAddressBytes();
                            break;
                        case DHCPOptions.Router:
                            OptionElementData = IPAddress.Parse(message.Data.RouterIP).GetAddressBytes();
                            break;
                        case DHCPOptions.DomainNameServer:
                            OptionElementData = IPAddress.Parse(message.Data.DomainIP).GetAddressBytes();
                            break;
                        case DHCPOptions.DomainName:
                            OptionElementData = Encoding.UTF8.GetBytes(message.Data.ServerName);
                            break;
                        case DHCPOptions.ServerIdentifier:
                            OptionElementData = IPAddress.Parse(message.Data.MyIP).GetAddressBytes();
                            break;
                        case DHCPOptions.LogServer:
                            OptionElementData = IPAddress.Parse(message.Data.LogServerIP).GetAddressBytes();
                            break;
                        case DHCPOptions.NetBIOSoverTCPIPNameServer:
                            break;
                    }
                    if (OptionElementData != null)
                    {
                        CreateOptionElement((DHCPOptions)ORequest, OptionElementData, ref DynOptions);
                    }


                }

                // Lease time is written big-endian, most significant byte first.
                OptionElementData = new byte[4];
                OptionElementData[3] = (byte)(message.Data.LeaseTime);
                OptionElementData[2] = (byte)(message.Data.LeaseTime >> 8);
                OptionElementData[1] = (byte)(message.Data.LeaseTime >> 16);
                OptionElementData[0] = (byte)(message.Data.LeaseTime >> 24);

                CreateOptionElement(DHCPOptions.IPAddressLeaseTime, OptionElementData, ref DynOptions);
                // T1 is half the lease and T2 is 7/8 of it; the multiply is done in ulong so that
                // leases above uint.MaxValue / 7 cannot overflow. With 2000 this gives 1000 and
                // 1750.
                uint T1 = (uint)((ulong)message.Data.LeaseTime / 2);
                uint T2 = (uint)((ulong)message.Data.LeaseTime * 7 / 8);
                CreateOptionElement(DHCPOptions.RenewalTimeValue_T1, [(byte)(T1 >> 24), (byte)(T1 >> 16), (byte)(T1 >> 8), (byte)T1], ref DynOptions);
                CreateOptionElement(DHCPOptions.RebindingTimeValue_T2, [(byte)(T2 >> 24), (byte)(T2 >> 16), (byte)(T2 >> 8), (byte)T2], ref DynOptions);

                // Appends the 255 end option after the last element.
                Array.Resize(ref DynOptions, DynOptions.Length + 1);
                DynOptions[^1] = (byte)255;

                // Replaces the received options; after a send, GetOptionData on this message sees
                // the reply's options, not the client's.
                message.Payload.D_options = DynOptions;
            }
            catch (Exception exp)
            {
                // The failure is only logged, so SendDHCPMessage still sends the message with
                // whatever options it had before.
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: CreateOptionStruct failed", Exception = exp, EventType = LogType.Warn });
            }

        }

        public void SendDHCPMessage(DHCPMessageType msgType, DHCPMessage message)
        {
            try
            {
                // Op code 2 marks the packet as a reply; every other header field keeps the
                // client's values, including xid and chaddr.
                message.Payload.D_op = 2;
                byte[] SubMaskByte = IPAddress.Parse(message.Data.SubMask).GetAddressBytes();

                // No address means an all-zero yiaddr, which is how the NAK path sends one.
                if (string.IsNullOrWhiteSpace(message.Data.IPAddr))
                {
                    message.Payload.D_yiaddr = new byte[4];
                }
                else
                {
                    message.Payload.D_yiaddr = IPAddress.Parse(message.Data.IPAddr).GetAddressBytes();
                }

                byte[] ServerByte = Encoding.UTF8.GetBytes(message.Data.ServerName);

                CreateOptionStruct(ref message, msgType);

                // A null UDPClient, for example before StartDHCPServer, throws here and is only
                // logged.
                byte[] SendData = BuildDataStructure(message.Payload);
                UDPClient.SendData(SendData);
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: SendDHCPMessage failed", Exception = exp, EventType = LogType.Warn });
            }
        }

        /// <summary>
        /// Appends the header fields in BOOTP wire order, followed by the magic cookie and options.
        /// Each array is copied at its current length, so the sizes taken from the received packet
        /// set the layout of the reply.
        /// </summary>
        private byte[] BuildDataStructure(DHCPMessage.DHCPPackage package)
        {
            try
            {
                byte[] StructData = new byte[0];
                // If a field is null, AddOptionElement catches the error and leaves it out, so the
                // fields after it move forward.
                AddOptionElement(new byte[1] { package.D_op }, ref StructData);
                AddOptionElement(new byte[1] { package.D_htype }, ref StructData);
                AddOptionElement(new byte[1] { package.D_hlen }, ref StructData);
                AddOptionElement(new byte[1] { package.D_hops }, ref StructData);
                AddOptionElement(package.D_xid, ref StructData);
                AddOptionElement(package.D_secs, ref StructData);
                AddOptionElement(package.D_flags, ref StructData);
                AddOptionElement(package.D_ciaddr, ref StructData);
                AddOptionElement(package.D_yiaddr, ref StructData);
                AddOptionElement(package.D_siaddr, ref StructData);
                AddOptionElement(package.D_giaddr, ref StructData);
                AddOptionElement(package.D_chaddr, ref StructData);
                AddOptionElement(package.D_sname, ref StructData);
                AddOptionElement(package.D_file, ref StructData);
                AddOptionElement(package.M_Cookie, ref StructData);
                AddOptionElement(package.D_options, ref StructData);
                return StructData;
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: BuildDataStructure failed", Exception = exp, EventType = LogType.Warn });
                return [];
            }
        }

        /// <summary>
        /// Grows TargetArray by the length of FromValue and copies it onto the end; a null
        /// TargetArray is allocated at exactly that size.
        /// </summary>
        private void AddOptionElement(byte[] FromValue, ref byte[] TargetArray)
        {
            try
            {
                if (TargetArray != null)
                {
                    Array.Resize(ref TargetArray, TargetArray.Length + FromValue.Length);
                }
                else
                {
                    Array.Resize(ref TargetArray, FromValue.Length);
                }
                Array.Copy(FromValue, 0, TargetArray, (TargetArray.Length - FromValue.Length), FromValue.Length);
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: AddOptionElement failed", Exception = exp, EventType = LogType.Warn });
            }
        }

        private void CreateOptionElement(DHCPOptions Code, byte[] DataToAdd, ref byte[] AddtoMe)
        {
            try
            {
                byte[] OptionElement = new byte[DataToAdd.Length + 2];
                OptionElement[0] = (byte)Code;
                OptionElement[1] = (byte)DataToAdd.Length;
                Array.Copy(DataToAdd, 0, OptionElement, 2, DataToAdd.Length);

                if (AddtoMe == null)
                {
                    Array.Resize(ref AddtoMe, OptionElement.Length);
                }
                else
                {
                    Array.Resize(ref AddtoMe, AddtoMe.Length + OptionElement.Length);
                }
                Array.Copy(OptionElement, 0, AddtoMe, (AddtoMe.Length - OptionElement.Length), (OptionElement.Length));
            }
            catch (Exception exp)
            {
                LogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "DHCP Server: CreateOptionElement failed", Exception = exp, EventType = LogType.Warn });
            }

        }

        /// <summary>
        /// One reservation: the address, the MAC it is held for (empty after a DECLINE), when it
        /// was last refreshed, and, once Assigned, how many seconds the lease lasts.
        /// </summary>
        private class DHCPOffer
        {
            public DateTime Timestamp;
            public string RequestingMac;
            public string OfferedIP;
            public uint LeaseTime;
            public bool Assigned;
        }
        /// <summary>
        /// Per-MAC record of the last time each message type was seen or sent, used by
        /// RepeatedPackage and RemoveExpiredPackages.
        /// </summary>
        private class DHCPPackages
        {
            public Dictionary<DHCPMessageType,DateTime> LastPackageTime = [];
        }

    }
}
