/*
 * Talks to a remote axis over TCP, using the same 20-character sequence-numbered packet layout as
 * the UDP link. Traffic goes through a SimpleTcp client: its received data is queued by an event
 * handler and polled by the reading methods. Connect logs in with a plain-text LOGIN packet and
 * accepts only a reply starting with "!CRYPT". After that, every packet in both directions passes
 * through Encryptor with the token's ASCII bytes. WriteToTCPSocket and ReadFromTCPSocket share the
 * sequence counter, so each write is expected to be paired with one read. Failures are reported
 * through OnLogMessage and as a 0 result, not thrown.
 */
using item.Shared;
using item.Shared.Logger;
using item.Shared.Science;
using SimpleTcp;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Threading;

namespace item.EvsaLin
{
    class UDPRemoteCom
    {
        public event Action<object, LogMessageEventArgs> OnLogMessage;
        private SimpleTcpClient tcpClient;
        /// <summary>
        /// Set only after a successful login; it decides whether WritePackageToTCP and
        /// ReadPackageFromTCP pass data through Encryptor.
        /// </summary>
        private bool IsEncrypted;
        /// <summary>
        /// Key bytes for Encryptor, taken from the token given to SetRemoteServerConnection.
        /// </summary>
        private byte[] ByteToken;

        private void LogEvent(string _Message, int _ErrorCode, LogType _EventType = LogType.Information, Exception ex = null)
        {
            OnLogMessage?.Invoke(this, new LogMessageEventArgs
            {
                Message = _Message,
                ErrorCode = _ErrorCode,
                EventType = _EventType,
                Exception = ex
            });
        }

        public bool Connected
        {
            get
            {
                return tcpClient != null && tcpClient.IsConnected;
            }
        }
        // Default IP.
        private string IP = "localhost";
        private Int32 Port = 17337;
        private Int32 AxisID = 1;
        private string UserName = "";
        private string UserPass = "";
        private int SequenceNumber;
        /// <summary>
        /// Filled on SimpleTcp's event thread and drained by the polling reader; each entry is one
        /// DataReceived chunk, handled as one whole package.
        /// </summary>
        private ConcurrentQueue<byte[]> IncomingBuffer = new ConcurrentQueue<byte[]>();

        public UDPRemoteCom()
        {
            SequenceNumber = 0;
        }

        ~UDPRemoteCom()
        {
            Close();
        }

        public void SetRemoteServerConnection(string IP, Int32 Port, Int32 AxisID, string UserName, string UserPass, string Token)
        {
            try
            {
                this.IP = IP;
                this.Port = Port;
                // A null token makes GetBytes throw and the catch swallows it, so IP and Port keep
                // their new values while the fields after this line keep their old ones.
                this.ByteToken = Encoding.ASCII.GetBytes(Token);
                this.AxisID = AxisID;
                this.UserName = UserName;
                this.UserPass = UserPass;
            }
            catch (Exception)
            {
            }
        }

        public bool Connect()
        {
            Close();
            Open();
            if (tcpClient != null)
            {
                // The login packet and its reply must travel unencrypted, so this is cleared
                // before anything is sent.
                IsEncrypted = false;
                tcpClient.Connect();
                // TCP connetion may open while login that's why the loop
                DateTime start = DateTime.UtcNow;
                // Busy-waits up to 100 ms for the connection to report open; if it never does, the
                // login write returns 0 and the read times out.
                do
                {
                    if (tcpClient.IsConnected)
                        break;

                } while ((DateTime.UtcNow - start).TotalMilliseconds < 100);

                // Fields are joined by colons: axis 2, user "a" and password "b" give "!LOGIN
                // 2:a:b".
                WritePackageToTCP($"!LOGIN {AxisID}:{UserName}:{UserPass}");

                // Waits up to 500 ms; no reply, or one that fails to decode, counts as a refused
                // login.
                string receivedString = ReadPackageFromTCP();
                
                // krypto = does understand encrypted data 
                if (receivedString == null || !receivedString.StartsWith("!CRYPT"))
                {
                    // A refused login drops the connection and returns false without logging.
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
                LogEvent($"[ILMU LAB] Unable to connect to remote axis.", 41, LogType.Error);
                return false;
            }
        }

        public void Open()
        {
            // The handlers are tied to this client instance; Close disposes it and the next Open
            // builds a new one with fresh subscriptions.
            tcpClient = new SimpleTcpClient(IP, Port, false, null, null);
            if (tcpClient != null)
            {
                // set events handler
                tcpClient.Events.Disconnected += Events_Disconnected;
                tcpClient.Events.DataReceived += Events_DataReceived;
                // let simple TCP use my logger
                tcpClient.Logger = TcpClient_OnLogMessage;
            }
        }

        private void Events_DataReceived(object sender, DataReceivedFromServerEventArgs e)
        {
            try
            {
                // Data is only queued here; decoding happens on the reader's side.
                IncomingBuffer.Enqueue(e.Data);
            }
            catch (Exception)
            {
                // we could log this, but it might flood the logfiles
                // log in WriteData and ReadData
            }
        }

        private void Events_Disconnected(object sender, EventArgs e)
        {
            LogEvent($"[ILMU LAB] Disconnected from remote axis.", 1, LogType.Information);
        }

        private void TcpClient_OnLogMessage(string Message)
        {
            OnLogMessage?.Invoke(this, new LogMessageEventArgs
            {
                Message = Message,
                EventType = LogType.Information
            });
        }

        public void Close()
        {
            try
            {
                // Disposal errors are ignored so Close always completes, including when the
                // finalizer calls it.
                tcpClient?.Dispose();
            }
            catch
            {
            }
            tcpClient = null;
        }

        public Int32 WriteToTCPSocket(string data)
        {
            if (tcpClient == null)
            {
                return 0;
            }
            // recreate the same package as before
            var sendingString = $"{SequenceNumber:X4}MTX     0000    {data}";
            try
            {
                // Returns the bytes actually sent, which after login is the length of the
                // encrypted data rather than of the text.
                var result = WritePackageToTCP(sendingString);
                if (result > 0)
                {
                    return result;
                }
                // received no answer
                else
                {
                    // WritePackageToTCP returns 0 only when the client does not report a
                    // connection.
                    LogEvent($"[ILMU LAB] Send to remote axis failed.", 1, LogType.Error);
                    return 0;
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        public Int32 ReadFromTCPSocket(ref string data)
        {
            if (tcpClient == null)
            {
                return 0;
            }
            Int32 Sequence;
            int length = 0;
            string receivedString = null;
            int retry = 0;
            try
            {
                // Skips replies numbered below the counter, up to six reads in total, each waiting
                // up to 500 ms.
                do
                {
                    receivedString = ReadPackageFromTCP();
                    // A timeout or an undecodable reply ends the read without advancing the
                    // counter.
                    if (string.IsNullOrWhiteSpace(receivedString))
                    {
                        LogEvent($"[ILMU LAB] Read failed because no answer in time.", 22, LogType.Error);
                        return 0;
                    }
                    // A non-hex header leaves Sequence 0, so it counts as stale unless the counter
                    // is also 0.
                    Int32.TryParse(receivedString.Substring(0, 4), NumberStyles.HexNumber, null, out Sequence);
                    retry++;
                }
                while ((Sequence < SequenceNumber) && (retry < 6));

                // A mismatch still advances the counter, wrapping 9999 to 0, so the next request
                // does not reuse the lost one's number.
                if (Sequence != SequenceNumber)
                {
                    if (++SequenceNumber > 9999)
                        SequenceNumber = 0;

                    LogEvent($"[ILMU LAB] Read failed because wrong sequence number on answer.", 22, LogType.Error);
                    return 0;
                }

                if (++SequenceNumber > 9999)
                    SequenceNumber = 0;

                // A reply shorter than 20 characters makes Substring throw, which the catch below
                // logs as fatal and returns 0.
                data = receivedString.Substring(20);
                length = receivedString.Length - 20;
            }
            catch (Exception ex)
            {
                LogEvent($"[ILMU LAB] Read failed because exception was thrown: {ex.Message}", 22, LogType.Fatal);
                length = 0;
            }

            return length;
        }

        private string ReadPackageFromTCP()
        {
            // Getting first element from queue and put it into data string,
            // waiting up to 500 ms for it to arrive
            DateTime start = DateTime.UtcNow;
            do
            {
                // Polls once per millisecond and takes the oldest queued package, so leftovers
                // from earlier exchanges come first unless ClearConnection drained them.
                if (IncomingBuffer.TryDequeue(out var data))
                {
                    if (IsEncrypted)
                    {
                        string receivedString;
                        try
                        {
                            var resultData = Encryptor.DeobfuscateDataStream(data, ByteToken);
                            receivedString = Encoding.ASCII.GetString(resultData);
                        }
                        catch { receivedString = null; }

                        // Null from a failed decode reaches callers the same way as no answer.
                        return receivedString;
                    }
                    else
                    {
                        var receivedString = Encoding.ASCII.GetString(data);
                        return receivedString;
                    }
                }

                Thread.Sleep(1);
            } while ((DateTime.UtcNow - start).TotalMilliseconds < 500);

            // no answer in time
            return null;
        }

        private int WritePackageToTCP(string data)
        {
            // Checked per packet, so a dropped connection gives 0 instead of a send attempt.
            if (tcpClient.IsConnected)
            {
                Byte[] sendBytes = Encoding.ASCII.GetBytes(data);
                if (IsEncrypted)
                {
                    var sendEncryptedBytes = Encryptor.ObfuscateDataStream(sendBytes, ByteToken);
                    tcpClient.Send(sendEncryptedBytes);
                    return sendEncryptedBytes.Length;
                }
                else
                {
                    tcpClient.Send(sendBytes);
                    return sendBytes.Length;
                }
            }

            return 0;   // send failed
        }

        public void ClearConnection()
        {
            // Drops every queued package, such as stale replies before a new request; the socket
            // and the sequence counter are left untouched.
            while (IncomingBuffer.TryDequeue(out _))
            {
                // empty to clear buffer!
            }
        }
    }
}
