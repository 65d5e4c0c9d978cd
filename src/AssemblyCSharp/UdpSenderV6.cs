/*
 * IPv6 version of the UDP sender: each SendMessage call sends Message once as a datagram to
 * SenderPort. Setting MulticastGroupAddress creates a socket of the group's address family and
 * joins the group; otherwise SendMessage creates an IPv6 socket itself. The destination is
 * UnicastAddress, else the group, else the fixed address FF01::1, and the socket persists until
 * Close.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;


namespace AssemblyCSharp
{
    public class SendMessageStateV6
    {
        public  UdpClient Client;
        public AutoResetEvent SendDoneEvent;
    }


    public class UdpSenderV6
    {
        #region private fields
        private UdpClient _udpClient;
        private IPAddress _multicastGroupAddress;
        private IPAddress _unicastAddress;
        
        #endregion
        public UdpSenderV6()
        {
            this.MulticastGroupAddress = null;
            this.UnicastAddress = null;
            this.SenderPort = 0;
            this.MessageTimeout = Timeout.Infinite;
        }


        #region Public properties

        public int SenderPort { get; set;}

        // timeout in millisec
        public int MessageTimeout { get; set; }
        public IPAddress MulticastGroupAddress
        {
            get
            {
                return _multicastGroupAddress;
            }
            set
            {
                // Null only clears the address. A non-null address creates the socket on first use
                // and joins the group, logging socket errors.
                _multicastGroupAddress = value;
                if (_multicastGroupAddress != null)
                {
                    if (_udpClient == null)
                    {
                        // Taking the family from the group address lets this class also join an
                        // IPv4 group. A socket made here keeps the default multicast loopback.
                        _udpClient = new UdpClient(_multicastGroupAddress.AddressFamily);
                        Debug.Log("IP is: " + _multicastGroupAddress);

                        Debug.Log("IP family is: " + _multicastGroupAddress.AddressFamily);
                    }
                    try
                    {
                        _udpClient.JoinMulticastGroup(_multicastGroupAddress);
                    }
                    catch (SocketException ex)
                    {
                        Debug.Log(ex.ToString() + _multicastGroupAddress);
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
        #endregion
        #region public functions
        public  void SendMessage()
        {
            if (_udpClient == null)
            {
                // Reached only when no group was set before. Loopback is turned off so that this
                // host's own multicast sends are not delivered back to it.
                _udpClient = new UdpClient(AddressFamily.InterNetworkV6);
                _udpClient.MulticastLoopback = false;
            }
          
            // Unlike the IPv4 sender, no ReuseAddress option is set on this socket.
            SendMessageStateV6 sendState = new SendMessageStateV6();
            sendState.Client = _udpClient;
   
            IPAddress unicastAddress = IPAddress.Parse("FF01::1");
            if (UnicastAddress != null)
            {
                unicastAddress = UnicastAddress;
            }
            else if (MulticastGroupAddress != null)
            {
                unicastAddress = MulticastGroupAddress;
            }
            IPEndPoint tmpEndPoint = new IPEndPoint(unicastAddress, SenderPort);
     
            if (Message != null)
            {
                try
                {
                    // Every exception, not only socket errors, is caught and logged with the
                    // endpoint, so a failed send never reaches the caller.
                    _udpClient.Send(Message, Message.Length, tmpEndPoint);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.ToString() + tmpEndPoint.ToString());
                }
            }
        }

        public void Close()
        {
            if (_udpClient != null)
            {
                // Setting the field to null lets the next send or multicast assignment build a new
                // socket.
                _udpClient.Close();
                _udpClient = null;
            }
        }
        #endregion
    }
}
