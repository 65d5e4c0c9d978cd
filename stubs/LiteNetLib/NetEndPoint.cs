// Stand-in for LiteNetLib's early NetEndPoint (a host and port wrapping an IPEndPoint).
extern alias LNL;
using System.Net;

namespace LiteNetLib
{
    public class NetEndPoint
    {
        public IPEndPoint EndPoint { get; private set; }

        public NetEndPoint(string hostStr, int port)
        {
            EndPoint = new IPEndPoint(LNL::LiteNetLib.NetUtils.ResolveAddress(hostStr), port);
        }

        internal NetEndPoint(IPEndPoint endPoint)
        {
            EndPoint = endPoint;
        }
    }
}
