/*
 * Finds a loopback port with no listener, for tests that need a connection to fail.
 */
using System.Net;
using System.Net.Sockets;

namespace WSJT_X_HrdLogLookup.Tests
{
    static class FreePort
    {
        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on.
        /// </summary>
        internal static int Get()
        {
            // Port 0 lets the operating system choose a free port, which is read back after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
