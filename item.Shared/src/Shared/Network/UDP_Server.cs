/*
 * Wraps up to two IPv4 UDP sockets, one for receiving and one for sending, and runs them on a
 * single background thread. The Open methods all funnel into OpenConnection, which stops any
 * previous thread, creates the sockets with their bind, broadcast or multicast setup, and then
 * starts the loop. Each pass of the loop polls both sockets without blocking and raises
 * OnDataReceived with a copy of every datagram. It then sends everything that SendData(byte[]) has
 * queued. The endpoint overloads of SendData skip the queue and send at once on the caller's
 * thread. A shared FailedAttempts counter, fed by socket errors on both threads, stops the loop
 * once it passes 50; IsRunning then reports false until the next OpenConnection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using item.Shared.Logger;


namespace item.Shared.Network
{
    /// <summary>
    /// UDP Server
    /// -REV01- Broadcast or Multicast
    /// In order to use Broadcast, it must not only be used EnableBroadcast = true, increse the socket level by: m_hSend.SetSocketOption(SocketOptionLevel.Socket, (SocketOptionName)SocketOptionName.Broadcast,1);
    /// It must also be used the IP destination address 255.255.255.255
    /// When creating a thread it must not define a function that runs recursively, it must be a normal loop
    /// </summary>
    public class UDP_Server
    {
        /// <summary>
        /// Made by OpenSendSocket and closed and set to null by CloseSendSocket. The loop also
        /// reads datagrams that arrive on this socket, so a send-only setup still delivers replies
        /// through OnDataReceived.
        /// </summary>
        private Socket SendSocket;
        private Socket ReceiveSocket;
        /// <summary>
        /// Set only when a non-broadcast destination is given; it is the address the send socket is
        /// connected to.
        /// </summary>
        private IPEndPoint SendEP;
        private IPEndPoint ReceiveEP;
        /// <summary>
        /// ReceiveActive and SendActive copy the Receive and Send arguments of OpenConnection. They
        /// record what was asked for, not whether the socket opened, so the loop also checks each
        /// socket for null.
        /// </summary>
        private bool ReceiveActive;
        private bool SendActive;
        /// <summary>
        /// Set by the loop when it gives up after too many failures, and cleared by the next
        /// OpenConnection; while true, IsRunning returns false.
        /// </summary>
        private bool PermanentError;
        /// <summary>
        /// Raised from both the caller's thread and the network thread, so handlers must not assume
        /// one thread.
        /// </summary>
        public event Action<UDP_Server, LogMessageEventArgs> OnLogMessage;
        /// <summary>
        /// Raised when a datagram is received
        /// </summary>
        public event Action<UDP_Server, UDPReadMessageArgs> OnDataReceived;
        /// <summary>
        /// Outgoing packets from SendData(byte[]), held at most about 100 deep; only the network
        /// thread removes them, and only while a send socket is active.
        /// </summary>
        private readonly Queue<byte[]> QueuedCommands = new Queue<byte[]>();
        private readonly object QueueLock = new object();

        private Thread NetworkThread;
        /// <summary>
        /// Written by callers and read by the network thread on every pass, hence volatile.
        /// </summary>
        private volatile bool Closing;
        /// <summary>
        /// Raised by every caught open, close, receive or send error and reset to 0 after each
        /// successful receive or send. Only when it exceeds MaxFailedAttempts, that is on the 51st
        /// failure in a row, does the loop stop.
        /// </summary>
        private int FailedAttempts = 0;
        private const int MaxFailedAttempts = 50;

        public object Tag
        {
            get;
            set;
        }

        /// <summary>
        /// Does nothing; sockets and the thread come only from the Open methods.
        /// </summary>
        public UDP_Server()
        {

        }

        /// <summary>
        /// Open Socket to send and Receive UDP from specified Multicast Address and Multicast Port. This will always bind to ANY network interface.
        /// </summary>
        /// <param name="MulticastAddress"></param>
        /// <param name="MulticastPort"></param>
        public void OpenListenAndSendPortMulticast(string MulticastAddress, int MulticastPort)
        {
            // The same group and port serve both directions. The receive socket binds to any
            // interface on that port and joins the group if it is in 224–239. The send socket
            // binds to the local address from NetHelper on port 0 and connects to the group.
            OpenConnection(true, "", MulticastAddress, MulticastPort, true, "", 0, MulticastAddress, MulticastPort);
        }
        /// <summary>
        /// Open Socket to Receive UDP from specific Port on all network interfaces
        /// </summary>
        /// <param name="ListeningPort"></param>
        public void OpenListeningPort(int ListeningPort, bool EnableLocalhostLoopback = false)
        {
            // With no send socket, SendData(byte[]) drops packets because SendActive is false, and
            // the endpoint overloads do nothing because SendSocket is null.
            if (EnableLocalhostLoopback)
                OpenConnection(true, "127.0.0.1", "", ListeningPort, false, "", 0, "", 0);
            else
                OpenConnection(true, "", "", ListeningPort, false, "", 0, "", 0);
        }
        /// <summary>
        /// Open Socket to Send and Receive UDP from/to specific Port on all network interfaces
        /// </summary>
        /// <param name="ListeningPort"></param>
        public void OpenListenAndSendPort(int ListeningPort, bool EnableLocalhostLoopback = false)
        {
            // Only a send socket is opened, bound on ListeningPort. Its destination is empty, so
            // it is not connected; incoming datagrams on that port are still read by the loop, and
            // targets must be given through the endpoint overloads of SendData.
            if (EnableLocalhostLoopback)
                OpenConnection(false, "", "", 0, true, "127.0.0.1", ListeningPort, "", 0);
            else
                OpenConnection(false, "", "", 0, true, "", ListeningPort, "", 0);
        }
        /// <summary>
        /// Open Socket to Receive Port on all network interfaces and specific Send host
        /// </summary>
        /// <param name="ListeningPort"></param>
        /// <param name="DestinationHost"></param>
        /// <param name="DestinationPort"></param>
        public void OpenListenPortAndSendToHost(int ListeningPort, string DestinationHost, int DestinationPort)
        {
            // The listening group is empty, so the receive socket joins nothing. The send socket
            // binds to port 0 and is connected to DestinationHost, which is resolved by
            // NetHelper.ParseEndpoint, so queued packets go there.
            OpenConnection(true, "", "", ListeningPort, true, "", 0, DestinationHost, DestinationPort);
        }
        /// <summary>
        /// Open Socket to Receive from specific Multicast Address and Port on all network Interfaces and Send to specifc Multicast Address and Port
        /// </summary>
        /// <param name="ListeningMulticastGroup"></param>
        /// <param name="ListeningMulticastPort"></param>
        /// <param name="DestinationMulticastGroup"></param>
        /// <param name="DestinationMulticastPort"></param>
        public void OpenListenPortAndSendToMulticast(string ListeningMulticastGroup, int ListeningMulticastPort, string DestinationMulticastGroup, int DestinationMulticastPort)
        {
            OpenConnection(true, "", ListeningMulticastGroup, ListeningMulticastPort, true, "", 0, DestinationMulticastGroup, DestinationMulticastPort);
        }
        /// <summary>
        /// Open UDP Server with receive or send or both ports.
        /// </summary>
        /// <param name="Receive">Create a receiving port</param>
        /// <param name="BindInterfaceReceive">Bind interface to listen to, empty will liten to any interface</param>
        /// <param name="ListeningMulticastGroup">Multicast Address</param>
        /// <param name="ListeningMulticastPort">Multicast Listening Port</param>
        /// <param name="Send">Create a sending port</param>
        /// <param name="BindInterfaceSend">Bind interface to listen to, empty will send to all interfaces (and maybe use multicast)</param>
        /// <param name="BindPort">Bind port to send datagram on</param>
        /// <param name="DestinationMulticastGroup">Destination Multicast address</param>
        /// <param name="DestinationMulticastPort">Destination port to send to</param>
        public void OpenConnection(bool Receive, string BindInterfaceReceive, string ListeningMulticastGroup, int ListeningMulticastPort, bool Send, string BindInterfaceSend, int BindPort, string DestinationMulticastGroup, int DestinationMulticastPort)
        {
            // Order matters: stop the old thread, open the sockets, record the flags, then start
            // the thread that reads those sockets and flags.
            try
            {
                // Reopening stops the running loop before new sockets are made. The join waits
                // until the old thread has left its loop and closed both sockets.
                if (NetworkThread != null)
                {
                    Closing = true;
                    try
                    {
                        // When OpenConnection is called from the network thread, for example
                        // inside an OnDataReceived handler, joining that thread would never
                        // return. In that case it is only told to stop.
                        if (NetworkThread != Thread.CurrentThread)
                            NetworkThread.Join();
                    }
                    catch (Exception) { }
                }
                // The open helpers catch their own errors: they log them and count them in
                // FailedAttempts, and do not throw. A failed socket therefore still leads to a
                // started thread, with that socket left as it was.
                if (Receive)
                    OpenReceiveSocket(BindInterfaceReceive, ListeningMulticastGroup, ListeningMulticastPort);
                if (Send)
                    OpenSendSocket(BindInterfaceSend, BindPort, DestinationMulticastGroup, DestinationMulticastPort, 100);
                // Set before the thread starts, because the loop reads them on every pass.
                ReceiveActive = Receive;
                SendActive = Send;
                if (SendActive || ReceiveActive)
                {
                    // Both flags are cleared before the new thread starts. Otherwise it would see
                    // the Closing set above and exit at once, and IsRunning would keep reporting
                    // the old give-up.
                    Closing = false;
                    PermanentError = false;
                    // A new thread is made on each open; the reference to the previous one,
                    // already joined above, is replaced.
                    NetworkThread = new Thread(SendLoop)
                    {
                        Name = "UDP_Server"
                    };

                    NetworkThread.Start();
                }
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception on opening: " + ex.Message,
                    Exception = ex,
                    EventType = LogType.Error
                });
                // The error is logged and then rethrown, so the caller still sees the failure.
                throw;
            }
        }
        /// <summary>
        /// Close active Connection(s)
        /// </summary>
        public void CloseConnection()
        {
            // The loop checks this flag at the top of each pass and sleeps at most 10 ms between
            // passes, so it normally ends well within the join timeout below.
            Closing = true;
            lock (QueueLock)
            {
                Monitor.Pulse(QueueLock);
            }
            if (NetworkThread != null)
            {
                // Waits up to one second. If the thread has not ended by then, the reference is
                // kept, so a later OpenConnection joins it before opening new sockets. The sockets
                // are closed here and again by the loop on exit; the second close finds null and
                // does nothing.
                if (NetworkThread.Join(1000))
                    NetworkThread = null;
            }
            CloseReceiveSocket();
            CloseSendSocket();
        }
        /// <summary>
        /// Send data packed to the queue.
        /// </summary>
        /// <param name="package"></param>
        public void SendData(byte[] package)
        {
            // Only queues the packet; the network thread sends it on its next pass through the
            // connected send socket. The packet is dropped without a log when no send socket was
            // requested or 100 packets are already waiting.
            try
            {
                if (SendActive)
                {
                    if (QueuedCommands.Count < 100)
                    {
                        lock (QueueLock)
                        {
                            QueuedCommands.Enqueue(package);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception sending package" + ex.Message,
                    Exception = ex,
                    EventType = LogType.Warn
                });
            }
        }
        /// <summary>
        /// Encodes the text as UTF-8 and queues it like any byte packet.
        /// </summary>
        public void SendData(string msg)
        {
            try
            {
                byte[] byte_msg = System.Text.Encoding.UTF8.GetBytes(msg);
                SendData(byte_msg);
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception converting string: '" + msg + "'. " + ex.Message,
                    Exception = ex,
                    EventType = LogType.Warn
                });
            }
        }
        /// <summary>
        /// Encodes the text as UTF-8 and sends it directly to the resolved host, not through the
        /// queue.
        /// </summary>
        public void SendData(string msg, string ip, int port)
        {
            try
            {
                byte[] byte_msg = System.Text.Encoding.UTF8.GetBytes(msg);
                SendData(byte_msg, ip, port);
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception converting string: '" + msg + "'. " + ex.Message,
                    Exception = ex,
                    EventType = LogType.Warn
                });
            }
        }
        public void SendData(byte[] package, string ip, int port)
        {
            try
            {
                // A blank address is logged as an error and nothing is sent.
                if (string.IsNullOrWhiteSpace(ip))
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                    {
                        Message = "[UDP Server] Exception while sending, receiver IP empty.",
                        EventType = LogType.Error
                    });
                }
                else
                {
                    // The host name or address is resolved by NetHelper. A null result is logged
                    // with the host and port, and nothing is sent.
                    IPEndPoint resolvedEP = NetHelper.GetIPEndPointFromHostName(ip, port);
                    if (resolvedEP != null)
                        SendSocket?.SendTo(package, resolvedEP);
                    else
                        OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                        {
                            Message = "[UDP Server] Exception while sending, IP not found: " + ip + ":" + port.ToString(),
                            EventType = LogType.Error
                        });
                }
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception sending package. " + ex.Message,
                    Exception = ex,
                    EventType = LogType.Warn
                });
            }
        }
        public void SendData(string msg, IPEndPoint to)
        {
            try
            {
                byte[] byte_msg = System.Text.Encoding.UTF8.GetBytes(msg);
                SendData(byte_msg, to);
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception converting string: '" + msg + "'. " + ex.Message,
                    Exception = ex,
                    EventType = LogType.Warn
                });
            }
        }
        /// <summary>
        /// Sends directly to the given endpoint on the caller's thread; with no send socket it does
        /// nothing.
        /// </summary>
        public void SendData(byte[] package, IPEndPoint to)
        {
            try
            {
                SendSocket?.SendTo(package, to);
            }
            catch (Exception ex)
            {
                OnLogMessage?.Invoke(this, new LogMessageEventArgs()
                {
                    Message = "[UDP Server] Exception sending package. " + ex.Message,
                    Exception = ex,
                    EventType = LogType.Warn
                });
            }
        }
        /// <summary>
        /// Get socket thread active status
        /// </summary>
        public bool IsRunning
        {
            // True only when at least one socket exists, the thread is alive and the loop has not
            // given up.
            get
            {
                // NetworkThread may be null while a socket still exists, so it is read once and
                // checked for null.
                if (SendSocket != null || ReceiveSocket != null)
                {
                    if (NetworkThread?.IsAlive == true)
                        return !PermanentError;
                }
                return false;
            }
        }
        /// <summary>
        /// Open Sending Port
        /// </summary>
        /// <param name="BindInterface">Interface IP address to bind to.</param>
        /// <param name="BindPort">Port to bind to interface</param>
        /// <param name="DestinationMulticastGroup">Multicast destination IP address</param>
        /// <param name="DestinationMulticastPort">Multicast destination port</param>
        /// <param name="ttl">Multicast Time-To-Live</param>
        private void OpenSendSocket(string BindInterface, int BindPort, string DestinationMulticastGroup, int DestinationMulticastPort, int ttl)
        {
            try
            {
                // Any previous send socket is closed first, so reopening does not keep both.
                CloseSendSocket();
                // Address use is not exclusive, multicast loopback is on and the send buffer is
                // 65000 bytes.
                SendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
                {
                    ExclusiveAddressUse = false,
                    MulticastLoopback = true,
                    SendBufferSize = 65000
                };
                SendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);

                IPEndPoint bindEP;
                if (!string.IsNullOrWhiteSpace(BindInterface))
                {
                    if (BindInterface == "localhost" || BindInterface == "127.0.0.1")
                        bindEP = new IPEndPoint(IPAddress.Loopback, BindPort);
                    else
                        bindEP = new IPEndPoint(IPAddress.Parse(BindInterface), BindPort);
                }
                else
                {
                    NetHelper.GetMacAddressAndIP(out byte[] mac, out IPAddress yourIP);
                    if (yourIP != null)
                        bindEP = new IPEndPoint(yourIP, BindPort);
                    else
                        bindEP = new IPEndPoint(IPAddress.Any, BindPort);
                }
                // With BindPort 0, the operating system picks the local port.
                SendSocket.Bind(bindEP);
                // The TTL is 100 whenever OpenConnection opens this socket.
                SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);

                if (DestinationMulticastGroup != null && DestinationMulticastGroup == "255.255.255.255")
                {
                    SendSocket.EnableBroadcast = true;
                    SendSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    IPEndPoint broadcastEP = new IPEndPoint(IPAddress.Broadcast, DestinationMulticastPort);
                    SendSocket.Connect(broadcastEP);

                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = string.Format("[UDPServer] broadcasting on: {0} Port: {1} TTL: {2}", DestinationMulticastGroup, DestinationMulticastPort.ToString(), ttl.ToString()), EventType = LogType.Info });
                }
                else if (!string.IsNullOrWhiteSpace(DestinationMulticastGroup))
                {
                    SendEP = NetHelper.ParseEndpoint(DestinationMulticastGroup, DestinationMulticastPort);
                    int firstOctet = 0;
                    //Check if it is V4 Multicast (224.0.0.0 - 239.255.255.255)
                    try
                    {
                        int i = DestinationMulticastGroup.IndexOf('.');
                        if (i > 0)
                        {
                            if (int.TryParse(DestinationMulticastGroup.Substring(0, i), out int ip_val))
                                firstOctet = ip_val;
                        }
                    }
                    catch { }
                    if (firstOctet >= 224 && firstOctet <= 239)
                    {
                        NetHelper.GetMacAddressAndIP(out byte[] mac, out IPAddress yourIP);
                        if (yourIP != null)
                            SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(SendEP.Address, yourIP));
                        else
                            SendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(SendEP.Address, IPAddress.Any));
                    }
                    // Connect sets the default destination that SendSocket.Send in the loop uses.
                    // It also makes this socket accept datagrams only from that address.
                    SendSocket.Connect(SendEP);
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = string.Format("[UDPServer] sending to: {0} Port: {1} TTL: {2}", DestinationMulticastGroup, DestinationMulticastPort.ToString(), ttl.ToString()), EventType = LogType.Info });
                }
                else
                {
                    // No destination is set, so the socket is bound but not connected, and only
                    // the endpoint overloads of SendData give it a target.
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = string.Format("[UDPServer] opened socket on port: {0} TTL: {1} for sending and receiving", BindPort.ToString(), ttl.ToString()), EventType = LogType.Info });
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and counted rather than thrown, so OpenConnection goes on and
                // starts the loop anyway.
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = string.Format("[UDPServer] error sending: {0} Port: {1} - {2}", DestinationMulticastGroup, DestinationMulticastPort.ToString(), ex.Message), Exception = ex, EventType = LogType.Error });
            }
        }
        /// <summary>
        /// Open receiving port
        /// </summary>
        /// <param name="BindInterface"></param>
        /// <param name="ListeningMulticastGroup"></param>
        /// <param name="ListeningMulticastPort"></param>
        private void OpenReceiveSocket(string BindInterface, string ListeningMulticastGroup, int ListeningMulticastPort)
        {
            try
            {
                // Any previous receive socket is closed first.
                CloseReceiveSocket();
                // The same bind rules as the send socket apply, except that an empty interface
                // binds to any address instead of the NetHelper address.
                if (!string.IsNullOrWhiteSpace(BindInterface))
                {
                    if (BindInterface == "localhost" || BindInterface == "127.0.0.1")
                        ReceiveEP = new IPEndPoint(IPAddress.Loopback, ListeningMulticastPort);
                    else
                        ReceiveEP = new IPEndPoint(IPAddress.Parse(BindInterface), ListeningMulticastPort);
                }
                else
                    ReceiveEP = new IPEndPoint(IPAddress.Any, ListeningMulticastPort);

                ReceiveSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
                {
                    ExclusiveAddressUse = false,
                    MulticastLoopback = true,
                    ReceiveBufferSize = 65000
                };
                ReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                ReceiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true); //MulticastLoopback allows to receive messages sent in this computer
                // The bind comes before the multicast join, which needs a bound socket.
                ReceiveSocket.Bind(ReceiveEP);
                // An empty group is not null, so it falls to the multicast check. There firstOctet
                // stays 0 and no group is joined, leaving a plain unicast listener.
                if (ListeningMulticastGroup != null)
                {
                    // Broadcast reception is switched on only for the literal 255.255.255.255.
                    if (ListeningMulticastGroup == "255.255.255.255")
                    {
                        ReceiveSocket.EnableBroadcast = true;
                        ReceiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    }
                    else
                    {
                        int firstOctet = 0;
                        //Check if it is V4 Multicast (224.0.0.0 - 239.255.255.255)
                        try
                        {
                            int i = ListeningMulticastGroup.IndexOf('.');
                            if (i > 0)
                            {
                                if (int.TryParse(ListeningMulticastGroup.Substring(0, i), out int ip_val))
                                    firstOctet = ip_val;
                            }
                        }
                        catch { }
                        if (firstOctet >= 224 && firstOctet <= 239)
                        {
                            // Only the address part of the parsed endpoint is used for the join;
                            // the port comes from the bind above.
                            IPAddress add = NetHelper.ParseEndpoint(ListeningMulticastGroup).Address;
                            NetHelper.GetMacAddressAndIP(out byte[] mac, out IPAddress yourIP);
                            // The group is joined on the local address from NetHelper, or on any
                            // interface when none is found.
                            if (yourIP != null)
                                ReceiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(add, yourIP));
                            else
                                ReceiveSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(add, IPAddress.Any));
                        }
                    }
                }
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = string.Format("[UDPServer] receiving on: {0} Port: {1}", ListeningMulticastGroup, ListeningMulticastPort.ToString()), EventType = LogType.Info });
            }
            catch (Exception ex)
            {
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = string.Format("[UDPServer] error receiving: {0} Port: {1} - {2}", ListeningMulticastGroup, ListeningMulticastPort.ToString(), ex.Message), Exception = ex, EventType = LogType.Error });
            }
        }
        /// <summary>
        /// Logs, closes and sets the field to null. The null check makes repeated calls harmless,
        /// and errors are counted rather than thrown.
        /// </summary>
        private void CloseSendSocket()
        {
            try
            {
                if (SendSocket != null)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] closed UDP sender", EventType = LogType.Info });
                    SendSocket.Close();
                    SendSocket = null;
                }
            }
            catch (Exception ex)
            {
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] Exception on stopping sender: " + ex.Message, Exception = ex, EventType = LogType.Warn });
            }
        }
        private void CloseReceiveSocket()
        {
            try
            {
                if (ReceiveSocket != null)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] closed UDP receiver", EventType = LogType.Info });
                    ReceiveSocket.Close();
                    ReceiveSocket = null;
                }
            }
            catch (Exception ex)
            {
                FailedAttempts++;
                OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] Exception on stopping receiver: " + ex.Message, Exception = ex, EventType = LogType.Warn });
            }
        }
        /// <summary>
        /// Runs on the network thread until Closing is set or the failure limit is passed, then
        /// closes both sockets itself.
        /// </summary>
        private void SendLoop()
        {
            byte[] buff = null;
            byte[] package = null;
            int size = 0;
            bool busy = false;

            // One buffer serves both sockets. It is sized to the larger ReceiveBufferSize of
            // whichever sockets exist, so a datagram from either one fits.
            if (ReceiveSocket != null && SendSocket != null)
            {
                // ReceiveFrom is only called when Available is above 0, so this 100 ms timeout
                // only limits a read that finds nothing after all.
                ReceiveSocket.ReceiveTimeout = 100;
                SendSocket.ReceiveTimeout = 100;
                buff = new byte[Math.Max(ReceiveSocket.ReceiveBufferSize, SendSocket.ReceiveBufferSize)];
            }
            else if (ReceiveSocket != null)
            {
                ReceiveSocket.ReceiveTimeout = 100;
                buff = new byte[ReceiveSocket.ReceiveBufferSize];
            }
            else if (SendSocket != null)
            {
                SendSocket.ReceiveTimeout = 100;
                buff = new byte[SendSocket.ReceiveBufferSize];
            }

            // Reused for every read; ReceiveFrom overwrites it with the sender of each datagram.
            EndPoint e = new IPEndPoint(IPAddress.Any, 0);
            while (!Closing)
            {
                // The loop sleeps 10 ms after a pass that received nothing, instead of blocking, so
                // a set Closing flag is seen within one pass. When idle, this is also the delay for
                // queued sends.
                if (!busy)
                    Thread.Sleep(10);
                busy = false;
                // When the limit is passed, the counter is reset and PermanentError set, and the
                // break leads straight to the socket close at the end.
                if (FailedAttempts > MaxFailedAttempts)
                {
                    OnLogMessage?.Invoke(this, new LogMessageEventArgs() { Message = "[UDPServer] I have given up after " + MaxFailedAttempts.ToString() + " attempts", EventType = LogType.Error });
                    FailedAttempts = 0;
                    PermanentError = true;
                    break;
                }
                try
                {
                    if (ReceiveActive && ReceiveSocket != null)
                    {
                        try
                        {
                            // Checking Available first keeps ReceiveFrom from blocking. A
                            // SocketException is ignored without counting, while any other error
                            // is counted. A break inside a catch leaves the whole while loop, not
                            // just this step.
                            if (ReceiveSocket.Available > 0)
                            {
                                size = ReceiveSocket.ReceiveFrom(buff, ref e);
                                FailedAttempts = 0;
                            }
                        }
                        catch (SocketException) { }
                        catch
                        {
                            FailedAttempts++;
                            if (FailedAttempts > MaxFailedAttempts)
                                break;
                        }
                        // size is shared by both sockets' reads and reset to 0 after each
                        // datagram, so the send-socket check below does not handle the same bytes
                        // twice.
                        if (size > 0)
                        {
                            if (OnDataReceived != null)
                            {
                                // The datagram is copied out because buff is reused on the next
                                // read. Handler exceptions are caught so they do not end the loop.
                                byte[] recv = new byte[size];
                                Buffer.BlockCopy(buff, 0, recv, 0, size);
                                try
                                {
                                    // The handler runs on the network thread. A slow handler
                                    // delays both further reads and queued sends.
                                    OnDataReceived(this, new UDPReadMessageArgs(recv, (IPEndPoint)e));
                                }
                                catch { }
                            }
                            size = 0;
                            // busy skips the 10 ms sleep on the next pass. For example, 20 waiting
                            // datagrams are read one per pass with no pauses in between.
                            busy = true;
                        }
                    }
                    if (SendActive && SendSocket != null)
                    {
                        try
                        {
                            // Replies to a connected or bound send socket arrive here, so this
                            // socket is polled and reported the same way as the receive socket.
                            if (SendSocket.Available > 0)
                            {
                                size = SendSocket.ReceiveFrom(buff, ref e);
                                FailedAttempts = 0;
                            }
                        }
                        catch (SocketException) { }
                        catch
                        {
                            FailedAttempts++;
                            if (FailedAttempts > MaxFailedAttempts)
                                break;
                        }
                        if (size > 0)
                        {
                            if (OnDataReceived != null)
                            {
                                byte[] recv = new byte[size];
                                Buffer.BlockCopy(buff, 0, recv, 0, size);
                                try
                                {
                                    OnDataReceived(this, new UDPReadMessageArgs(recv, (IPEndPoint)e));
                                }
                                catch { }
                            }
                            size = 0;
                            busy = true;
                        }
                        //Send all queued commands
                        lock (QueueLock)
                        {
                            // The whole queue is sent in one pass while the lock is held, so
                            // SendData(byte[]) callers wait until it is empty. A break here leaves
                            // only this inner loop; the check at the top of the next pass sees the
                            // count and stops.
                            while (QueuedCommands.Count > 0)
                            {
                                package = QueuedCommands.Dequeue();
                                try
                                {
                                    // Send uses the destination set by Connect in OpenSendSocket.
                                    // On a socket with no connected destination it throws, and
                                    // that failure is counted.
                                    SendSocket.Send(package, package.Length, SocketFlags.None);
                                    FailedAttempts = 0;
                                }
                                catch
                                {
                                    FailedAttempts++;
                                    if (FailedAttempts > MaxFailedAttempts)
                                        break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any other error in a pass is counted, and the loop goes on to the next pass.
                    FailedAttempts++;
                }
            }
            // The thread closes its own sockets, so both the Closing path and the give-up path
            // free the ports.
            CloseReceiveSocket();
            CloseSendSocket();
        }
    }
    /// <summary>
    /// Carries one received datagram and its sender to OnDataReceived handlers. It keeps the array
    /// it is given without copying it, and Message returns that same array on every call.
    /// </summary>
    public class UDPReadMessageArgs : EventArgs
    {
        readonly byte[] m_Data;
        readonly IPEndPoint m_EndPoint;

        public UDPReadMessageArgs(byte[] message_data, IPEndPoint endpoint)
        {
            m_Data = message_data;
            m_EndPoint = endpoint;
        }
        public byte[] Message
        {
            get { return m_Data; }
        }

        public IPEndPoint Endpoint
        {
            get { return m_EndPoint; }
        }
    }
}
