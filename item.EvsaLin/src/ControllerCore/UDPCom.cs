/*
 * Exchanges ASCII text commands with a controller over UDP. Each outgoing datagram gets a
 * 20-character header that begins with a four-digit hex sequence number, and the same 20
 * characters are cut from each reply. WriteToUDPSocket sends with the current number and
 * ReadFromUDPSocket waits for the matching reply, then advances it. Each write must therefore be
 * followed by one read to keep the two in step.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace item.ControllerCore
{
    internal class UDPCom
    {
        private UdpClient udpClient;
        /// <summary>
        /// Stays within 0..9999 and is advanced only by ReadFromUDPSocket.
        /// </summary>
        private int SequenceNumber;
        private bool connected;

        public bool Connected { get { return connected; } }

        /// <summary>
        /// When true, the header starts with FWDS instead of the sequence number and replies are
        /// not checked; Open resets it to false.
        /// </summary>
        public bool SendFWDData;

        private IPAddress IPAddr = IPAddress.Parse("192.168.0.82");
        private int Port = 8802;

        public UDPCom()
        {
            SequenceNumber = 0;
        }

        /// <summary>
        /// Releases the socket if the object is dropped without calling Close.
        /// </summary>
        ~UDPCom()
        {
            Close();
        }

        /// <summary>
        /// Sets Remote IP
        /// </summary>
        /// <param name="IPAddr">IP Address of device</param>
        /// <param name="_Port">Port address of device</param>
        public void SetUDPIPAddress(string IPAddr, int _Port)
        {
            // Port is assigned only after the address parses, so an invalid address throws and
            // leaves both values unchanged; the new values take effect at the next Connect.
            try
            {
                this.IPAddr = IPAddress.Parse(IPAddr);
                this.Port = _Port;
            }
            catch (Exception) { throw; }
        }


        /// <summary>
        /// connect to controller
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            connected = false;
            try
            {
                // Any earlier socket is discarded first, so repeated Connect calls replace the
                // client instead of adding one.
                Close();
                Open();
                if(udpClient != null)
                {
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

        /// <summary>
        /// initialization of all ports and so on
        /// </summary>
        /// <returns></returns>
        public void Open()
        {
            try
            { 
                udpClient = new UdpClient();
                if(udpClient != null && udpClient.Client != null)
                { 
                    // A Receive with no reply gives up after 200 ms with a SocketException, which
                    // ReadFromUDPSocket turns into a return value of 0.
                    udpClient.Client.ReceiveTimeout = 200;
                    SendFWDData = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// close the interface completly
        /// </summary>
        public void Close()
        {
            try
            {
                if (udpClient != null)
                {
                    udpClient.Close();
                }
            }
            catch
            {
                //ignore any problems
            }
            udpClient = null;
        }

        /// <summary>
        /// send a string
        /// </summary>
        /// <param name="data">data to send</param>
        ///<returns>bytes that could be send; if an error occures 0 is returned</returns>
        public int WriteToUDPSocket(string data)
        {
            if (udpClient == null)
            {
                return 0;
            }
            string sendStr;

            if (SendFWDData == true)
            {
                // "FWDS" plus the fixed fields is also 20 characters; argument {0} is not used in
                // this format.
                sendStr = String.Format("FWDSMTX     0000    {1}", SequenceNumber, data);
            }
            else
            {
                // For example, sequence 26 and data "X" give "001AMTX     0000    X". The header
                // is 4+3+5+4+4 = 20 characters, matching the Substring(20) in ReadFromUDPSocket.
                sendStr = String.Format("{0:X4}MTX     0000    {1}", SequenceNumber, data);
            }
              
            byte[] sendBytes = Encoding.ASCII.GetBytes(sendStr);
            try
            {
                // After Connect the socket has a default peer, so the short Send overload is used;
                // otherwise the target is passed on each call.
                if (connected == true)
                {
                    //send to the connected endpoint
                    if (udpClient.Send(sendBytes, sendBytes.Length) > 0)
                    {
                        return sendBytes.Length;
                    }
                }
                else
                {
                    if (udpClient.Send(sendBytes, sendBytes.Length, IPAddr.ToString(), Port) > 0)
                    {
                        return sendBytes.Length;
                    }
                }
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// read the answer from the controller
        /// </summary>
        /// <param name="data">data of the answer without header</param>
        /// <returns>characters that could be read; if an error occures 0 is returned</returns>
        public int ReadFromUDPSocket(ref string data)
        {
            if(udpClient == null)
            {
                return 0;
            }
            // Receive overwrites this with the sender's endpoint, which is not checked afterwards.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, Port);   
            try
            {
                int seq;
                int ret_val = 0;
                string dataStr;
                int cnt = 0;
                // Discards up to six datagrams whose sequence is below the expected one, such as
                // late replies to earlier requests; a header that is not hex parses as 0 and
                // counts as older.
                do
                {
                    byte[] receiveBytes = udpClient.Receive(ref RemoteIpEndPoint);
                    dataStr = Encoding.ASCII.GetString(receiveBytes);
                    if (SendFWDData == true)
                    {
                        seq = SequenceNumber;
                    }
                    else
                    {
                        Int32.TryParse(dataStr.Substring(0, 4), System.Globalization.NumberStyles.HexNumber, null, out seq);
                    }
                    cnt++;
                } while (seq < SequenceNumber && cnt < 6);

                // On a mismatch the counter still advances, so the next request uses a new number;
                // 9999 increments to 10000 and wraps to 0.
                if (seq != SequenceNumber)
                {
                    if (++SequenceNumber > 9999)
                    {
                        SequenceNumber = 0;
                    }

                    return 0;
                }
                if (++SequenceNumber > 9999)
                {
                    SequenceNumber = 0;
                }
                //cut off IEEE Address, UDP Header, etc.
                data = dataStr.Substring(20);
                // Returns the payload length without the 20-character header.
                ret_val = dataStr.Length - 20;
                return ret_val;
            }
            catch (SocketException e)
            {
                // A timeout or other socket error ends here without advancing the counter.
                var ErrorCode = e.ErrorCode;
                return 0;
            }
        }

        /// <summary>
        /// discard one pending datagram
        /// </summary>
        public void ClearConnection()
        {
            // Waits up to the receive timeout for one datagram. Any failure, including a closed
            // socket, is ignored.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, Port);
            try
            {
                udpClient.Receive(ref RemoteIpEndPoint);
            }
            catch (Exception) { }
        }

    }
}
