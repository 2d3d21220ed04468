/*
 * Sends text commands to a controller over UDP and reads its replies, putting a 20-character
 * header in front of each command whose first four characters hold a hex sequence number. Connect,
 * or Open alone, must run before WriteToUDPSocket and ReadFromUDPSocket, which both return 0 while
 * no socket exists. Open alone sends each datagram to the stored address. Every read advances the
 * shared sequence counter, wrapping after 9999, so each write is expected to be followed by one
 * read. A reply numbered below the counter is dropped as stale.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace item.EvsaLin
{

    class UDPCom
    {
        /// <summary>
        /// Null until Open and again after Close; the read and write methods check it before use.
        /// </summary>
        private UdpClient udpClient;
        /// <summary>
        /// Shared by writes and reads: writes stamp it into the header, reads compare against it
        /// and advance it.
        /// </summary>
        private int SequenceNumber;
        private bool connected = false;

        /// <summary>
        /// Feedforward data should be sent via UDP socket instead of RS232
        /// </summary>
        public bool SendFWDData = false;

        public bool Connected
        {
            get
            {
                return connected;
            }
        }
        // Default IP.
        private IPAddress IPAddr = IPAddress.Parse("192.168.0.82");
        private Int32 Port = 8802;

        public UDPCom()
        {
            SequenceNumber = 0;
        }

        ~UDPCom()
        {
            Close();
        }

        public void SetUDPIPAddress(string IPAddr, Int32 _Port)
        {
            try
            {
                this.IPAddr = IPAddress.Parse(IPAddr);
                this.Port = _Port;
            }
            catch (Exception)
            {
                // A malformed address clears the target, so connecting fails instead of reaching
                // the old one.
                this.IPAddr = null;
            }
        }

        public bool Connect()
        {
            // Cleared first so that any failure below leaves Connected false.
            connected = false;
            try
            {
                // Any earlier socket is discarded before a new one is made, so Connect can be
                // called repeatedly.
                Close();
                Open();
                if (udpClient != null)
                {
                    // Fixes the remote endpoint, after which WriteToUDPSocket uses the Send
                    // overload without an address.
                    udpClient.Connect(IPAddr, Port);
                    connected = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return connected;
        }

        public void Open()
        {
            try
            {
                udpClient = new UdpClient();
                if ((udpClient != null) && (udpClient.Client != null))
                {
                    // A receive throws SocketException after 500 ms without data, which
                    // ReadFromUDPSocket turns into 0 and ClearConnection ignores.
                    udpClient.Client.ReceiveTimeout = 500;
                    // Each new socket starts in the sequence-numbered mode.
                    SendFWDData = false;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Close()
        {
            try
            {
                udpClient?.Close();
            }
            catch
            {
            }
            udpClient = null;
        }

        public Int32 WriteToUDPSocket(string data)
        {
            if (udpClient == null)
            {
                return 0;
            }
            string sendingString;
            if (SendFWDData)
            {
                // In feedforward mode a fixed tag takes the four characters of the sequence, so
                // replies cannot be matched by number.
                sendingString = string.Format("FWDSMTX     0000    {1}", SequenceNumber, data);
            }
            else
            {
                // The header is 20 characters: four hex digits, "MTX", five spaces, "0000" and
                // four spaces; counter 26 gives "001A" as its start.
                sendingString = string.Format("{0:X4}MTX     0000    {1}", SequenceNumber, data);
            }
            Byte[] sendBytes = Encoding.ASCII.GetBytes(sendingString);
            try
            {
                // Without Connect the socket has no default endpoint, so the address and port are
                // passed with each send.
                if (connected)
                {
                    if (udpClient.Send(sendBytes, sendBytes.Length) > 0)
                        return sendBytes.Length;
                }
                else
                {
                    if (udpClient.Send(sendBytes, sendBytes.Length, IPAddr.ToString(), Port) > 0)
                        return sendBytes.Length;
                }
            }
            catch (Exception)
            {
            }

            // 0 covers a missing socket, a send that wrote nothing and any send exception.
            return 0;
        }

        public Int32 ReadFromUDPSocket(ref string data)
        {
            if (udpClient == null)
            {
                return 0;
            }
            Int32 length = 0;
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, Port);
#pragma warning disable IDE0059
            Int32 Sequence = 0;
            Int32 retry;
            string receivedString;

            try
            {
                retry = 0;
                // Reads up to six datagrams, skipping replies numbered below the counter as late
                // answers to earlier requests.
                do
                {
                    var receivedBytes = udpClient.Receive(ref RemoteIpEndPoint);
                    receivedString = Encoding.ASCII.GetString(receivedBytes);
                    if (SendFWDData)
                    {
                        // Feedforward replies carry no number, so the first datagram counts as
                        // matching.
                        Sequence = SequenceNumber;
                    }
                    else
                    {
                        // A non-hex header leaves Sequence 0, which counts as stale unless the
                        // counter is also 0.
                        Int32.TryParse(receivedString.Substring(0, 4), System.Globalization.NumberStyles.HexNumber, null, out Sequence);
                    }

                    retry++;
                }
                while ((Sequence < SequenceNumber) && (retry < 6));

                // Reached when the retries run out or the reply is numbered ahead; the counter
                // still advances so the next request gets a fresh number.
                if (Sequence != SequenceNumber)
                {
                    if (++SequenceNumber > 9999)
                        SequenceNumber = 0;

                    return 0;
                }

                if (++SequenceNumber > 9999)
                    SequenceNumber = 0;

                // Strips the same 20-character header that writes add; the returned length is the
                // data's character count.
                data = receivedString.Substring(20);
                length = receivedString.Length - 20;
            }
            catch (SocketException ex)
            {
                // Available error code like
                // 10060 == WSATIMEDOUT
                Int32 ThowAwayFirstErrorCodeMyLovelyCsharpPleaseDontCompalainAboutTheVeryNiceUnusedVariable = ex.ErrorCode;
                // A timeout yields 0 and leaves the counter unchanged, unlike a mismatched reply.
                length = 0;
            }
            return length;
#pragma warning restore IDE0059
        }

        public void ClearConnection()
        {
            // Reads and drops one pending datagram; with none waiting it blocks up to the 500 ms
            // timeout, and any exception is ignored.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, Port);
            try
            {
                udpClient.Receive(ref RemoteIpEndPoint);
            }
            catch (Exception)
            {
            }
        }
    }
}
