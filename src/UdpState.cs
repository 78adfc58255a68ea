using System.Net.Sockets;
using System.Net;

namespace WSJT_X_HrdLogLookup
{
    class UdpState
    {
        internal UdpClient c;
        internal IPEndPoint e;
        /// <summary>
        /// Keeps both arguments together so they travel as one object.
        /// </summary>
        internal UdpState(UdpClient c, IPEndPoint e)
        {
            this.c = c; this.e = e;
        }
    }

}
