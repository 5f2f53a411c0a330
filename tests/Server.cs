using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ClientGateway.Tests
{
    /// <summary>Runs the stand-in application server under mono on a free loopback port.</summary>
    public sealed class Server : IDisposable
    {
        private static readonly string Exe = FindExe(AppContext.BaseDirectory);
        public readonly string Port = FreePort();
        private Process process;

        public Server()
        {
            Start("secreto");
        }

        /// <summary>
        /// Binding to port 0 makes the operating system choose a free port, which is read back and
        /// then released.
        /// </summary>
        public static string FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        private static string FindExe(string dir)
        {
            string exe = Path.Combine(dir, "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe");
            // Walks up from the test output folder one parent at a time until the build output is
            // found. TrimEnd drops a trailing slash, so for "a/b/" the next folder is "a", not
            // "a/b".
            return File.Exists(exe) ? exe : FindExe(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        private void Start(string password)
        {
            process = Process.Start(new ProcessStartInfo("mono", $"{Exe} {Port} admin {password}") { RedirectStandardOutput = true });
            // ReadLine blocks until the server prints its line after opening the host, so no test
            // connects before it is listening.
            Assert.Contains("listening", process.StandardOutput.ReadLine());
        }

        /// <summary>Kills the server and starts a new one, with an empty database, on the same port.</summary>
        public void Restart(string password)
        {
            Dispose();
            Start(password);
        }

        public AppServerProxy Connect(string port = null)
        {
            var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", port ?? Port);
            return proxy;
        }

        public AppServerProxy Login(string port = null)
        {
            var proxy = Connect(port);
            // Always uses the password from the first Start, so after a Restart with another
            // password this assertion fails.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out _, out _));
            return proxy;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
