// Stand-in for the SimpleTcp 2.x client (NuGet "SimpleTcp", namespace SimpleTcp, not served here):
// only the members UDPRemoteCom calls, over System.Net.Sockets.TcpClient with a receive loop.
// SSL is not supported (the caller passes ssl=false).
using System.Net.Sockets;

namespace SimpleTcp
{
    public class DataReceivedFromServerEventArgs : EventArgs
    {
        internal DataReceivedFromServerEventArgs(byte[] data) { Data = data; }
        public byte[] Data { get; }
    }

    public class SimpleTcpClientEvents
    {
        public event EventHandler<DataReceivedFromServerEventArgs> DataReceived;
        public event EventHandler Disconnected;
        internal void HandleDataReceived(object sender, DataReceivedFromServerEventArgs e) => DataReceived?.Invoke(sender, e);
        internal void HandleDisconnected(object sender) => Disconnected?.Invoke(sender, EventArgs.Empty);
    }

    public class SimpleTcpClient : IDisposable
    {
        private readonly string _ip;
        private readonly int _port;
        private TcpClient _client;
        private NetworkStream _stream;
        private CancellationTokenSource _cts;
        private volatile bool _connected;

        public SimpleTcpClientEvents Events { get; } = new SimpleTcpClientEvents();
        public Action<string> Logger { get; set; }
        public bool IsConnected => _connected;

        /// <summary>
        /// This stub ignores the ssl flag and the certificate arguments, whereas the SimpleTcp
        /// library uses them to wrap the connection in an SSL stream.
        /// </summary>
        public SimpleTcpClient(string ipOrHostname, int port, bool ssl, string pfxCertFilename, string pfxPassword)
        {
            _ip = ipOrHostname;
            _port = port;
        }

        /// <summary>Connects; throws as TcpClient does when the server can't be reached.</summary>
        public void Connect()
        {
            _client = new TcpClient();
            _client.Connect(_ip, _port);
            _stream = _client.GetStream();
            _connected = true;
            _cts = new CancellationTokenSource();
            Logger?.Invoke($"[SimpleTcp.Client] connected to {_ip}:{_port}");
            Task.Run(() => ReceiveLoop(_cts.Token));
        }

        public void Send(byte[] data)
        {
            if (!_connected) throw new IOException("Not connected to the server; use Connect() first.");
            _stream.Write(data, 0, data.Length);
        }

        private async Task ReceiveLoop(CancellationToken token)
        {
            byte[] buffer = new byte[65536];
            try
            {
                int read;
                while ((read = await _stream.ReadAsync(buffer, token).ConfigureAwait(false)) > 0)
                    Events.HandleDataReceived(this, new DataReceivedFromServerEventArgs(buffer[..read]));
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is OperationCanceledException || ex is ObjectDisposedException)
            {
            }
            _connected = false;
            Logger?.Invoke($"[SimpleTcp.Client] disconnected from {_ip}:{_port}");
            Events.HandleDisconnected(this);
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _client?.Close();
            _connected = false;
        }
    }
}
