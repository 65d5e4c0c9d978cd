using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Xml.Serialization;

namespace UdtWrapper
{
    /// <summary>
    /// P/Invoke bindings to the native library named by DLL_NAME. Sockets are passed as int
    /// handles. The library is loaded on the first call, which throws DllNotFoundException if the
    /// library is absent.
    /// </summary>
    public static class Udt
    {
        public const string DLL_NAME = "udt";

        [DllImport(DLL_NAME)]
        public static extern int udt_startup();

        [DllImport(DLL_NAME)]
        public static extern int udt_cleanup();

        [DllImport(DLL_NAME)]
        public static extern int udt_socket(int AddressFamily, int Type, int Protocol);

        [DllImport(DLL_NAME)]
        public static extern int udt_bind(int UdtSocket, byte[] SockAddress, int AddressLength);

        [DllImport(DLL_NAME)]
        public static extern int udt_bind2(int UdtSocket, int UdpSocket);

        [DllImport(DLL_NAME)]
        public static extern int udt_listen(int UdtSocket, int BackLog);

        [DllImport(DLL_NAME)]
        public static extern int udt_accept(int UdtSocket, ref SockAddr SockAddress, ref int AddressLength);

        [DllImport(DLL_NAME)]
        public static extern int udt_connect(int UdtSocket, byte[] SockAddress, int AddressLength);

        [DllImport(DLL_NAME)]
        public static extern int udt_close(int UdtSocket);

        [DllImport(DLL_NAME)]
        public static extern int udt_send(int UdtSocket, byte[] Buffer, int BufferLength, int Flags);

        /// <summary>
        /// Buffer is a raw pointer here, so the caller must supply pinned or unmanaged memory of at
        /// least BufferLength bytes.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int udt_recv(
            int UdtSocket,
            IntPtr Buffer,
            int BufferLength,
            int Flags
        );

        /// <summary>
        /// A bool parameter marshals as a 4-byte integer by default, so the native inorder
        /// parameter has to be int-sized.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int udt_sendmsg(
            int UdtSocket,
            byte[] Buffer,
            int len,
            int ttl = -1,
            bool inorder = false
        );

        /// <summary>
        /// The Out attribute copies the native writes back into Buffer. len should not exceed
        /// Buffer.Length.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int udt_recvmsg(
            int UdtSocket,
            [Out, MarshalAs(UnmanagedType.LPArray)] byte[] Buffer,
            int len
        );

        /// <summary>
        /// The default block size comes from this declaration, so the native function always
        /// receives a value. offset is passed as a pointer, not as a value.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern long udt_sendfile2(
            int UdtSocket,
            [MarshalAs(UnmanagedType.LPStr)] String FilePath,
            IntPtr offset,
            long size,
            int block = 364000);

        [DllImport(DLL_NAME)]
        public static extern long udt_recvfile2(
            int UdtSocket,
            [MarshalAs(UnmanagedType.LPStr)] String FilePath,
            IntPtr offset,
            long size,
            int block = 7280000);

        [DllImport(DLL_NAME)]
        public static extern int udt_setsockopt(int UdtSocket, int Level, UDTOpt OptionName, byte[] OptionValue, int OptionLength);

        [DllImport(DLL_NAME)]
        public static extern int udt_getlasterror_code();

        /// <summary>
        /// The native call fills the caller's struct through the ref parameter.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int udt_perfmon(int UdtSocket, ref TRACEINFO PerformanceInfo, bool Clear = true);

        // UDT status
        [DllImport(DLL_NAME)]
        public static extern UDTSTATUS udt_getsockstate(int UdtSocket);

        #region StuctStuff for local IP Address and Network interface

        /// <summary>
        /// This matches the generic sockaddr layout: 2 bytes of family plus 14 bytes of data, 16
        /// bytes in all.
        /// </summary>
        public struct SockAddr
        {
            public ushort Family;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
            public byte[] Data;
        }

        /// <summary>
        /// Together 2 + 2 + 4 + 8 = 16 bytes. Port and Addr hold network byte order as stored by
        /// the native side.
        /// </summary>
        public struct SockAddrIn
        {
            public ushort Family;
            public ushort Port;
            public uint Addr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Zero;
        }

        /// <summary>
        /// Together 2 + 2 + 4 + 16 + 4 = 28 bytes.
        /// </summary>
        public struct SockAddrIn6
        {
            public ushort Family;
            public ushort Port;
            public uint FlowInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Addr;
            public uint ScopeId;
        }

        /// <summary>
        /// 23 is the Windows value for IPv6, the same as AddressFamily.InterNetworkV6 in .NET.
        /// </summary>
        public enum SockAddrFamily : int
        {
            Inet = 2,
            Inet6 = 23
        }
        public static IPEndPoint ConvertSockAddrInPtrToIPEndPoint(SockAddrIn sockAddr)
        {
            SocketAddress s = new SocketAddress((AddressFamily)sockAddr.Family);
            // The port is swapped from network to host order. On a little-endian machine, port
            // 8080 is stored as 0x901F and comes out as 0x1F90.
            IPEndPoint result = new IPEndPoint(sockAddr.Addr, (ushort)IPAddress.NetworkToHostOrder((short)sockAddr.Port));
            ((EndPoint) result).Create(s);
            return result;
        }

        /// <summary>
        /// Copies the serialized address byte by byte: 16 bytes for IPv4 and 28 for IPv6, in the
        /// form udt_bind and udt_connect take.
        /// </summary>
        public static byte[] ConvertIPEndPointToSockAddr(IPEndPoint ipEndPoint)
        {
            var socketAddr = ipEndPoint.Serialize();
            var originalArray = new byte[socketAddr.Size];

            for(int i = 0; i < socketAddr.Size; ++i)
            {
                originalArray[i] = socketAddr[i];
            }

            return originalArray;
        }

        #endregion

        #region UDT Status Stuff

        // Trace Info Struct for UDT Logging
        public struct TRACEINFO
        {
            /// <summary>
            /// The field order and types must match the native trace struct exactly, because
            /// udt_perfmon writes into it directly.
            /// </summary>
            private Int64 msTimeStamp;                                 // time since the UDT entity is started, in microseconds
            private Int64 pktSentTotal;                                // total number of sent data packets, including retransmissions
            private Int64 pktRecvTotal;                                // total number of received packets
            private int pktSndLossTotal;                               // total number of lost packets (sender side)
            private int pktRcvLossTotal;                               // total number of lost packets (receiver side)
            private int pktRetransTotal;                               // total number of retransmitted packets
            private int pktSentACKTotal;                               // total number of sent ACK packets
            private int pktRecvACKTotal;                               // total number of received ACK packets
            private int pktSentNAKTotal;                               // total number of sent NAK packets
            private int pktRecvNAKTotal;                               // total number of received NAK packets
            private Int64 usSndDurationTotal;                          // total time duration when UDT is sending data (idle time exclusive)

            private Int64 pktSent;                                     // number of sent data packets, including retransmissions
            private Int64 pktRecv;                                     // number of received packets
            private int pktSndLoss;                                    // number of lost packets (sender side)
            private int pktRcvLoss;                                    // number of lost packets (receiver side)
            private int pktRetrans;                                    // number of retransmitted packets
            private int pktSentACK;                                    // number of sent ACK packets
            private int pktRecvACK;                                    // number of received ACK packets
            private int pktSentNAK;                                    // number of sent NAK packets
            private int pktRecvNAK;                                    // number of received NAK packets
            private double mbpsSendRate;                               // sending rate in Mb/s
            private double mbpsRecvRate;                               // receiving rate in Mb/s
            private Int64 usSndDuration;                               // busy sending time (i.e., idle time exclusive)

            private double usPktSndPeriod;                             // packet sending period, in microseconds
            private int pktFlowWindow;                                 // flow window size, in number of packets
            private int pktCongestionWindow;                           // congestion window size, in number of packets
            private int pktFlightSize;                                 // number of packets on flight
            private double msRTT;                                      // RTT, in milliseconds
            private double mbpsBandwidth;                              // estimated bandwidth, in Mb/s
            private int byteAvailSndBuf;                               // available UDT sender buffer size
            private int byteAvailRcvBuf;                               // available UDT receiver buffer size
        };
        /// <summary>
        /// The values count up from 1, so CONNECTED is 5 and NONEXIST is 9. They must match what
        /// udt_getsockstate returns.
        /// </summary>
        public enum UDTSTATUS : int
        {
            INIT = 1,
            OPENED,
            LISTENING,
            CONNECTING,
            CONNECTED,
            BROKEN,
            CLOSING,
            CLOSED,
            NONEXIST
        }

        // UDT socket options (for @udt_setsockopt)
        public enum UDTOpt : int
        {
            /// <summary>
            /// The values count up from 0 in declaration order, from UDT_MSS = 0 to UDT_RCVDATA =
            /// 20. Reordering the members changes the numbers sent to udt_setsockopt.
            /// </summary>
            UDT_MSS,                   // the Maximum Transfer Unit
            UDT_SNDSYN,                // if sending is blocking
            UDT_RCVSYN,                // if receiving is blocking
            UDT_CC,                    // custom congestion control algorithm
            UDT_FC,                    // Flight flag size (window size)
            UDT_SNDBUF,                // maximum buffer in sending queue
            UDT_RCVBUF,                // UDT receiving buffer size
            UDT_LINGER,                // waiting for unsent data when closing
            UDP_SNDBUF,                // UDP sending buffer size
            UDP_RCVBUF,                // UDP receiving buffer size
            UDT_MAXMSG,                // maximum datagram message size
            UDT_MSGTTL,                // time-to-live of a datagram message
            UDT_RENDEZVOUS,            // rendezvous connection mode
            UDT_SNDTIMEO,              // send() timeout
            UDT_RCVTIMEO,              // recv() timeout
            UDT_REUSEADDR,             // reuse an existing port or create a new one
            UDT_MAXBW,                 // maximum bandwidth (bytes per second) that the connection can use
            UDT_STATE,                 // current socket state, see UDTSTATUS, read only
            UDT_EVENT,                 // current avalable events associated with the socket
            UDT_SNDDATA,               // size of data in the sending buffer
            UDT_RCVDATA                // size of data available for recv
        };

        #endregion
    }
}
