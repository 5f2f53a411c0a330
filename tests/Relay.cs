using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ClientGateway.Tests
{
    /// <summary>
    /// Passes loopback connections on to the server. After LoseNextReply is set, the server's next
    /// reply is dropped and that client connection cut, as when a reply is lost on the way back.
    /// </summary>
    public sealed class Relay : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly string Port;
        public volatile bool LoseNextReply;

        public Relay(string serverPort)
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    var server = new TcpClient();
                    await server.ConnectAsync(IPAddress.Loopback, int.Parse(serverPort));
                    _ = client.GetStream().CopyToAsync(server.GetStream());
                    _ = Replies(server.GetStream(), client);
                }
            });
        }

        private async Task Replies(NetworkStream server, TcpClient client)
        {
            var buffer = new byte[65536];
            int read;
            while ((read = await server.ReadAsync(buffer)) > 0)
            {
                if (LoseNextReply)
                {
                    LoseNextReply = false;
                    break;
                }
                await client.GetStream().WriteAsync(buffer.AsMemory(0, read));
            }
            client.Close();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
