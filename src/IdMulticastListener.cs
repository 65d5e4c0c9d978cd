using System;
using System.Net;
using UnityEngine;
using Assets.Helpers;
using AssemblyCSharp;

/// <summary>
/// Keeps the list of second-screen devices that made themselves known: it receives their
/// identification messages over UDP (IPv4 and IPv6, unicast or a multicast group) and keeps the
/// latest DeliverIdentification per sender address in ServerList, which PresentationNotifier reads.
/// A RejectIdentification takes the sender off the list.
/// </summary>
public class IdMulticastListener : MonoBehaviour
{
    #region Public fields
    public int ListenerPort = 0;
    /// <summary>IPv4 group to join; none when empty.</summary>
    public string MulticastGroupAddress = string.Empty;
    /// <summary>IPv6 group to join; none when empty.</summary>
    public string MulticastGroupAddressV6 = string.Empty;
    #endregion

    #region Private fields
    private UdpReceiver _receiver;
    private UdpReceiverV6 _receiverV6;
    private BlockingDictionary<IPAddress, SecondScreenServerMessage> _serverList = new BlockingDictionary<IPAddress, SecondScreenServerMessage>();
    #endregion

    public BlockingDictionary<IPAddress, SecondScreenServerMessage> ServerList
    {
        get
        {
            return _serverList;
        }
    }

    private void Start()
    {
        _receiver = new UdpReceiver();
        _receiver.ReceiverID = "IdMulticastListener";
        _receiver.ListenerPort = ListenerPort;
        if (!String.IsNullOrEmpty(MulticastGroupAddress))
            _receiver.MulticastGroupAddress = IPAddress.Parse(MulticastGroupAddress);
        _receiver.ReceiveMessages();

        try
        {
            _receiverV6 = new UdpReceiverV6();
            _receiverV6.ReceiverID = "IdMulticastListenerV6";
            _receiverV6.ListenerPort = ListenerPort;
            if (!String.IsNullOrEmpty(MulticastGroupAddressV6))
                _receiverV6.MulticastGroupAddress = IPAddress.Parse(MulticastGroupAddressV6);
            _receiverV6.ReceiveMessages();
        }
        catch (Exception ex)
        {
            // Without IPv6 only the IPv4 receiver runs.
            Debug.Log(ex.ToString());
            _receiverV6 = null;
        }
    }

    /// <summary>
    /// The receivers collect datagrams on pool threads; they are read here on the main thread.
    /// </summary>
    private void Update()
    {
        if (_receiver != null)
            TakeMessages(_receiver.MessageMap);
        if (_receiverV6 != null)
            TakeMessages(_receiverV6.MessageMap);
    }

    private void TakeMessages(BlockingDictionary<IPAddress, RawMessageItem> messageMap)
    {
        foreach (IPAddress address in messageMap.GetKeysArray())
        {
            RawMessageItem item = messageMap[address];
            messageMap.Remove(address);
            if (item == null || item.MessageRawData == null)
                continue;
            string text = System.Text.Encoding.UTF8.GetString(item.MessageRawData);
            SecondScreenServerMessage message = SecondScreenServerMessageSerializer.DeSerializeSecondScreenServerMessage(text);
            if (message == null)
                continue;
            switch (message.MessageType)
            {
                case SecondScreenServerMessageType.DeliverIdentification:
                    message.MessageArrivalTime = item.MessageArrivalTime;
                    _serverList.Add(address, message);
                    break;
                case SecondScreenServerMessageType.RejectIdentification:
                    _serverList.Remove(address);
                    break;
            }
        }
    }

    private void OnDestroy()
    {
        if (_receiver != null)
        {
            _receiver.StopReceivingMessages();
            _receiver.Close();
            _receiver = null;
        }
        if (_receiverV6 != null)
        {
            _receiverV6.StopReceivingMessages();
            _receiverV6.Close();
            _receiverV6 = null;
        }
    }
}
