/*
 * Sends one byte payload per call as a UDP datagram over IPv4. Setting MulticastGroupAddress
 * creates the socket and joins the group immediately. SendMessage creates the socket if needed,
 * picks the destination and sends Message synchronously to SenderPort. The socket is kept between
 * calls until Close.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;

namespace AssemblyCSharp
{
    public class SendMessageState
    {
        public UdpClient Client;
        public AutoResetEvent SendDoneEvent;
    }


    public class UdpSender
    {
        private UdpClient _udpClient;
        private IPAddress _multicastGroupAddress;
        private IPAddress _unicastAddress;
        public UdpSender()
        {
            this.MulticastGroupAddress = null;
            this.UnicastAddress = null;
            this.SenderPort = 0;
            this.MessageTimeout = Timeout.Infinite;
        }

        public int SenderPort { get; set;}

        // timeout in millisec
        public int MessageTimeout { get; set; }
        /// <summary>
        /// Assigning null only clears the stored address. Assigning an address creates the socket
        /// if needed and joins the group, logging any failure.
        /// </summary>
        public IPAddress MulticastGroupAddress
        {
            get
            {
                return _multicastGroupAddress;
            }
            set
            {
                _multicastGroupAddress = value;
                if (_multicastGroupAddress != null)
                {
                    if (_udpClient == null)
                    {
                        // A socket made here keeps the default multicast loopback, unlike one made
                        // in SendMessage.
                        _udpClient = new UdpClient();
                    }
                    try
                    {
                        _udpClient.JoinMulticastGroup(_multicastGroupAddress);
                    }
                    catch (Exception ex)
                    {
                        Debug.Log(ex.ToString() + _multicastGroupAddress.GetAddressBytes());
                    }
                }
            }
        }
        public IPAddress UnicastAddress
        {
            get
            {
                return _unicastAddress;
            }
            set
            {
                _unicastAddress = value;
            }
        }
        public byte[] Message { get; set; }

        public  void SendMessage()
        {
            if (_udpClient == null)
            {
                _udpClient = new UdpClient();
                _udpClient.MulticastLoopback = false;
            }
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            SendMessageState sendState = new SendMessageState();
            sendState.Client = _udpClient;
   
            IPAddress unicastAddress = IPAddress.Parse("127.0.0.1");
            if (UnicastAddress != null)
            {
                unicastAddress = UnicastAddress;
            }
            else if (MulticastGroupAddress != null)
            {
                unicastAddress = MulticastGroupAddress;
            }
            IPEndPoint tmpEndPoint = new IPEndPoint(unicastAddress, SenderPort);
     
            // With no Message set, the call does nothing beyond preparing the socket.
            if (Message != null)
            {
                try
                {
                    // Only SocketException is caught and logged; other exceptions reach the
                    // caller.
                    _udpClient.Send(Message, Message.Length, tmpEndPoint);
                }
                catch (SocketException ex)
                {
                    Debug.Log(ex.ToString()+ tmpEndPoint.Address.ToString());
                }
            }
        }

        public void Close()
        {
            if (_udpClient != null)
            {
                // Clearing the field lets a later send or multicast assignment create a fresh
                // socket.
                _udpClient.Close();
                _udpClient = null;
            }
        }
    }
}
