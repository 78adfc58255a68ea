/*
 * Holds a UDP client and an endpoint together as one object, set once through its internal
 * constructor.
 */
using System.Net.Sockets;
using System.Net;

namespace WSJT_X_HrdLogLookup
{
    class UdpState
    {
        internal UdpClient client;
        internal IPEndPoint endPoint;
        internal UdpState(UdpClient client, IPEndPoint endPoint)
        {
            this.client = client; this.endPoint = endPoint;
        }
    }

}
