/*
 * IPv6 counterpart of UdpReceiver: it collects incoming UDP datagrams with their arrival time in a
 * shared map keyed by sender address. ReceiveMessages binds an IPv6 socket to the any address,
 * tries to join a multicast group, and starts one asynchronous receive. ReceiveCallback stores
 * each datagram, logs ReceiverID, and starts the next receive until stopped. StopReceivingMessages
 * ends that chain after the next datagram, and Close disposes the socket, ending the pending
 * receive.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using Assets.Helpers;
using System;

namespace AssemblyCSharp
{
    /// <summary>
    /// Passed through IAsyncResult.AsyncState because the static callback has no instance. One
    /// object is reused for every receive on a receiver.
    /// </summary>
    public class ReceiveMessageStateV6
    {
        public  IPEndPoint EndPoint;
        public  UdpClient Client;
        public BlockingDictionary<IPAddress, RawMessageItem> MessageMap;
        /// <summary>
        /// Volatile because it is written on the caller's thread and read on the callback's thread.
        /// </summary>
        public volatile bool StopListening;
        public bool ReceiveSingleMessage;
        public string ReceiverID;
    }

    public class UdpReceiverV6
    {
        #region privates
        private UdpClient _udpClient;
        private BlockingDictionary<IPAddress, RawMessageItem> _messageMap = new BlockingDictionary<IPAddress, RawMessageItem>();
        private ReceiveMessageStateV6 _receiveMessageState = new ReceiveMessageStateV6();
        #endregion

        public UdpReceiverV6()
        {
            this.OneTimeReceiver = true;
            this.ListenerPort = 0;
        }
        #region Public Properties

        public int ListenerPort { get; set; }
        public bool OneTimeReceiver { get; set; }

        public string ReceiverID { get; set; }

        public IPAddress MulticastGroupAddress { get; set; }

        public BlockingDictionary<IPAddress, RawMessageItem> MessageMap
        {
            get
            {
                return _messageMap;
            }
        }
        #endregion
        #region Public functions

        public static  void ReceiveCallback(IAsyncResult transferResult)
        {
            ReceiveMessageStateV6 receiveState = transferResult.AsyncState as ReceiveMessageStateV6;
            UdpClient udpClient = receiveState.Client;
            IPEndPoint tmpEndPoint = receiveState.EndPoint;
            bool bStop = receiveState.StopListening;
            bool bReceiveSingleMessage = receiveState.ReceiveSingleMessage;
            BlockingDictionary<IPAddress, RawMessageItem> messageMap = receiveState.MessageMap;
            byte[] receivedBytes;
            try
            {
                // On return, the local tmpEndPoint holds the sender's address, while
                // receiveState.EndPoint stays the bound local endpoint.
                receivedBytes = udpClient.EndReceive(transferResult, ref tmpEndPoint);
            }
            catch (Exception e) when (e is ObjectDisposedException || (e as SocketException)?.SocketErrorCode == SocketError.OperationAborted)
            {
                // Close ends the pending receive this way; there is nothing left to read.
                return;
            }
            RawMessageItem blockItem = new RawMessageItem();
            blockItem.MessageArrivalTime = DateTime.Now;
            blockItem.MessageRawData = receivedBytes;
            // Keyed by the sender's address only, not its port.
            messageMap.Add(tmpEndPoint.Address, blockItem);
            Debug.Log(receiveState.ReceiverID);
            // The flags were read at the top, so a stop requested during this callback still
            // re-arms once. The following callback then stores its datagram and stops.
            if (!bStop && ! bReceiveSingleMessage)
            {
                udpClient.BeginReceive(ReceiveCallback, receiveState);
            }
        }

        public  void ReceiveMessages()
        {
            // IPv6Any with port 0 lets the system pick a free port on every IPv6 interface.
            IPEndPoint tmpEndPoint = new IPEndPoint(IPAddress.IPv6Any, ListenerPort);
            if (_udpClient == null)
            {
                // The socket is created for IPv6 explicitly, because the parameterless UdpClient
                // is IPv4 and cannot bind an IPv6 endpoint.
                _udpClient = new UdpClient(AddressFamily.InterNetworkV6);
                _udpClient.Client.ReceiveBufferSize = 128 * 1024;
            }
            // ReuseAddress before Bind lets other sockets on this host share the port.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                _udpClient.Client.Bind(tmpEndPoint);
            }
            catch (SocketException ex)
            {
                Debug.Log(ReceiverID);
                Debug.Log(ex.ErrorCode);
                Debug.Log(ex.ToString());
            }
            _receiveMessageState.Client = _udpClient;
            _receiveMessageState.EndPoint = tmpEndPoint;
            _receiveMessageState.MessageMap = MessageMap;
            _receiveMessageState.StopListening = false;
            _receiveMessageState.ReceiverID = ReceiverID;
            if (MulticastGroupAddress != null)
            {
                // A failed join is ignored without logging, and the receiver then gets only
                // datagrams addressed to it directly.
                try
                {
                    _udpClient.JoinMulticastGroup(MulticastGroupAddress);
                }
                catch (Exception)
                {
                }
            }
            _udpClient.BeginReceive(ReceiveCallback, _receiveMessageState);
        }
        public void StopReceivingMessages()
        {
            _receiveMessageState.StopListening = true;
        }

        public void Close()
        {
            if (_udpClient != null)
            {
                try
                {
                    // Closing ends the pending receive, which the callback catches. Clearing the
                    // field makes the next ReceiveMessages build a new socket.
                    _udpClient.Close();
                    _udpClient = null;
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.ToString());
                }
            }
        }
        #endregion
    }
}
