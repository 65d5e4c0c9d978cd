/*
 * Listens for UDP datagrams over IPv4 and collects each one, with its arrival time, in a shared
 * map keyed by sender address. ReceiveMessages creates and binds the socket, optionally joins a
 * multicast group, and starts one asynchronous receive. ReceiveCallback then stores each datagram
 * and starts the next receive on a thread other than the caller's. StopReceivingMessages ends that
 * chain after the next datagram, and Close disposes the socket, ending the pending receive.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using Assets.Helpers;
using System;

namespace AssemblyCSharp
{
    /// <summary>
    /// Carries everything the static callback needs through IAsyncResult.AsyncState, because the
    /// callback has no receiver instance. One object is reused for every receive.
    /// </summary>
    public class ReceiveMessageState
    {
        public  IPEndPoint EndPoint;
        public UdpClient Client;
        public BlockingDictionary<IPAddress, RawMessageItem> MessageMap;
        /// <summary>
        /// Volatile because it is set on the caller's thread and read on the callback's thread.
        /// </summary>
        public volatile bool StopListening;
        public bool ReceiveSingleMessage;
        public string ReceiverID;
    }


    public class UdpReceiver
    {
        private UdpClient _udpClient;
        private BlockingDictionary<IPAddress, RawMessageItem> _messageMap = new BlockingDictionary<IPAddress, RawMessageItem>();
        private ReceiveMessageState _receiveMessageState = new ReceiveMessageState();

        public UdpReceiver()
        {
            this.OneTimeReceiver = true;
            this.ListenerPort = 0;
        }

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

        public static  void ReceiveCallback(IAsyncResult transferResult)
        {
            ReceiveMessageState receiveState = transferResult.AsyncState as ReceiveMessageState;
            UdpClient udpClient = receiveState.Client;
            IPEndPoint tmpEndPoint = receiveState.EndPoint;
            // Both flags are read once at the top. A stop requested while this callback runs
            // therefore still re-arms once, and the next callback stores its datagram before
            // stopping.
            bool bStop = receiveState.StopListening;
            bool bReceiveSingleMessage = receiveState.ReceiveSingleMessage;
            BlockingDictionary<IPAddress, RawMessageItem> messageMap = receiveState.MessageMap;
            byte[] receivedBytes;
            try
            {
                // EndReceive replaces the local tmpEndPoint with the sender's address and port,
                // while the state's EndPoint stays the bound local endpoint.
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
            messageMap.Add(tmpEndPoint.Address, blockItem);
            if (!bStop && ! bReceiveSingleMessage)
            {
                udpClient.BeginReceive(ReceiveCallback, receiveState);
            }
        }

        public  void ReceiveMessages()
        {
            // Port 0 lets the system choose a free port.
            IPEndPoint tmpEndPoint = new IPEndPoint(IPAddress.Any, ListenerPort);
            if (_udpClient == null)
            {
                _udpClient = new UdpClient();
                // 128 * 1024 is 131072 bytes, set only when the socket is first created.
                _udpClient.Client.ReceiveBufferSize = 128 * 1024;
            }
            // ReuseAddress must be set before Bind so other sockets on this host can bind the same
            // port.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                // A failed bind is only logged, and the method carries on to join and receive.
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
                _udpClient.JoinMulticastGroup(MulticastGroupAddress);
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
                    // Clearing the field makes the next ReceiveMessages create a new socket, while
                    // the same state object is reused.
                    _udpClient.Close();
                    _udpClient = null;
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.ToString());
                }
            }
        }
    }
}
