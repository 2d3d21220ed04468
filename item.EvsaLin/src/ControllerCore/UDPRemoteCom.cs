using item.Logger;
using item.Shared;
using SimpleTcp;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace item.ControllerCore
{
    #pragma warning disable 1591
    internal class UDPRemoteCom
    {
        private SimpleTcpClient tcpClient;
        private string IP = "localhost";
        private int Port = 17337;
        private int AxisID = 1;
        private string UserName = "";
        private string UserPass = "";
        private bool IsEncrypted = false;
        private ConcurrentQueue<byte[]> IncomingBuffer = new ConcurrentQueue<byte[]>();
        private byte[] ByteToken;
        private int SequenceNumber;

        public event Action<object, LogMessageEventArgs> OnLogMessage;

        private void LogEvent(string _Message, int _ErrorCode, LogType _EventType = LogType.Info, Exception ex = null)
        {
            LogMessageEventArgs args = new LogMessageEventArgs
            {
                Message = _Message,
                ErrorCode = _ErrorCode,
                EventType = _EventType,
                Exception = ex
            };
            OnLogMessage?.Invoke(this, args);
        }

        public bool Connected { get { return tcpClient != null && tcpClient.IsConnected; } }

        public UDPRemoteCom()
        {
            SequenceNumber = 0;
        }

        ~UDPRemoteCom()
        {
            Close();
        }

        /// <summary>
        /// Sets Remote IP
        /// </summary>
        /// <param name="IP">IP Address of device</param>
        /// <param name="Port">Port address of device</param>
        /// <param name="AxisID">AxisID on ILMU LAB server</param>
        /// <param name="UserName">UserName for ILMU LAB server</param>
        /// <param name="UserPass">UserPassword for ILMU LAB server</param>
        /// <param name="Token">Token for ILMU LAB server</param>
        public void SetRemoteServerConnection(string IP, int Port, int AxisID, string UserName, string UserPass, string Token)
        {
            try
            {
                this.IP = IP;
                this.Port = Port;
                this.ByteToken = Encoding.ASCII.GetBytes(Token);
                this.AxisID = AxisID;
                this.UserName = UserName;
                this.UserPass = UserPass;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// connect to controller
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            Close();
            Open();

            if (tcpClient != null)
            {
                IsEncrypted = false;
                tcpClient.Connect();

                //Wait till TCP-Connection is there, or Timeout
                DateTime Start = DateTime.UtcNow;
                while (tcpClient.IsConnected == false)
                {
                    if ((DateTime.UtcNow - Start).TotalMilliseconds >= 100)
                    {
                        break;
                    }
                }

                //Send Login message to ILMU LAB Server
                WritePackageToTCP("!LOGIN " + this.AxisID.ToString() + ":" + this.UserName + ":" + this.UserPass);

                //Read Response from ILMU LAB Server
                string Response = ReadPackageFromTCP();

                if (Response == null || Response.StartsWith("!CRYPT") == false)
                {
                    tcpClient.Dispose();
                    return false;
                }
                else
                {
                    IsEncrypted = true;
                    return true;
                }
            }
            else
            {
                LogEvent("[ILMU LAB] Unable to connect to remote axis.", 41, LogType.Warning);
                return false;
            }
        }

        /// <summary>
        /// initialization of all ports and so on
        /// </summary>
        /// <returns></returns>
        public void Open()
        {
            tcpClient = new SimpleTcpClient(IP, Port, false, null, null);
            if (tcpClient != null)
            {
                tcpClient.Events.Disconnected += Events_Disconnected;
                tcpClient.Events.DataReceived += Events_DataReceived;
                tcpClient.Logger = TcpClient_OnLogMessage;
            }
        }

        private void Events_DataReceived(object sender, DataReceivedFromServerEventArgs e)
        {
            try
            {
                IncomingBuffer.Enqueue(e.Data);
            }
            catch (Exception) { }
        }

        private void Events_Disconnected(object sender, EventArgs e)
        {
            LogEvent("[ILMU LAB] Disconnected from remote axis.", 1);
        }

        private void TcpClient_OnLogMessage(string Message)
        {
            LogMessageEventArgs args = new LogMessageEventArgs
            {
                Message = Message,
                EventType = LogType.Info
            };
            OnLogMessage?.Invoke(this, args);
        }

        /// <summary>
        /// close the interface completly
        /// </summary>
        public void Close()
        {
            try
            {
                if (tcpClient != null)
                {
                    tcpClient.Dispose();
                }
            }
            catch
            {
                //ignore any problems
            }
            tcpClient = null;
        }

        /// <summary>
        /// send a string
        /// </summary>
        /// <param name="data">data to send</param>
        ///<returns>bytes that could be send; if an error occures 0 is returned</returns>
        public int WriteToTCPSocket(string data)
        {
            if (tcpClient == null)
            {
                return 0;
            }

            string sendStr = String.Format("{0:X4}MTX     0000    {1}", SequenceNumber, data);

            try
            {
                int ret = WritePackageToTCP(sendStr);
                if (ret > 0) { return ret; }
                else
                {
                    LogEvent("[ILMU LAB] Send to remote axis failed.", 1, LogType.Warning);
                }
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// read the answer from the remote axis
        /// </summary>
        /// <param name="data">data of the answer without header</param>
        /// <returns>characters that could be read; if an error occures 0 is returned</returns>
        public int ReadFromTCPSocket(ref string data)
        {
            if (tcpClient == null)
            {
                return 0;
            }
            int seq;
            int ret_val = 0;
            string dataStr = null;
            try
            {
                int cnt = 0;
                do
                {
                    dataStr = ReadPackageFromTCP();

                    if(string.IsNullOrWhiteSpace(dataStr))
                    {
                        LogEvent("[ILMU LAB] Read failed because no answer in time.", 22, LogType.Warning);
                        return 0;
                    }

                    Int32.TryParse(dataStr.Substring(0, 4), System.Globalization.NumberStyles.HexNumber, null, out seq);
                    cnt++;
                } while (seq < SequenceNumber && cnt < 6);

                if (seq != SequenceNumber)
                {
                    if (++SequenceNumber > 9999)
                    {
                        SequenceNumber = 0;
                    }
                    LogEvent("[ILMU LAB] Read failed because wrong sequence number on answer.", 22, LogType.Warning);
                    return 0;
                }
                if (++SequenceNumber > 9999)
                {
                    SequenceNumber = 0;
                }

                //cut off IEEE Address, UDP Header, etc.
                data = dataStr.Substring(20);
                ret_val = dataStr.Length - 20;
                return ret_val;
            }
            catch (Exception ex)
            {
                LogEvent("[ILMU LAB] Read failed because exception was thrown: " + ex.Message, 22, LogType.Error);
                return 0;
            }
        }

        /// <summary>
        /// Helper function for reading from TCP
        /// </summary>
        /// <returns></returns>
        private string ReadPackageFromTCP()
        {
            //In case of no incoming data yet, wait
            DateTime Start = DateTime.UtcNow;
            while(true)
            {
                if (IncomingBuffer.TryDequeue(out byte[] Data))
                {
                    //Decrypted Data as received, this could differ depending on if data is encrypted or not
                    if (IsEncrypted == true)
                    {
                        try { string ret = Encoding.ASCII.GetString(Encryptor.DeobfuscateDataStream(Data, ByteToken)); return ret; }
                        catch (Exception ex)
                        {
                            LogEvent("[ILMU LAB] Decryption of received data failed: " + ex.Message, 22, LogType.Error, ex);
                            return null;
                        }
                    }
                    else { return Encoding.ASCII.GetString(Data); }
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }

                if((DateTime.UtcNow - Start).TotalMilliseconds >= 200)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Helper function for writing data to TCP
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private int WritePackageToTCP(string data)
        {
            if (tcpClient.IsConnected)
            {
                byte[] Data = Encoding.ASCII.GetBytes(data);
                //Depending on the flag, data will be encrypted
                if (IsEncrypted == true)
                {
                    byte[] Encrypted = Encryptor.ObfuscateDataStream(Data, ByteToken);
                    tcpClient.Send(Encrypted);
                    return Encrypted.Length;
                }
                else
                {
                    tcpClient.Send(Data);
                    return Data.Length;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// clear the receiv buffer completly
        /// </summary>
        public void ClearConnection()
        {
            while(IncomingBuffer.TryDequeue(out _)){ }
        }
    }
}
#pragma warning restore 1591
