// Stand-in for LiteNetLib's early NetManager (connect key, max connections, UnsyncedEvents, PollEvents), handed on to LiteNetLib 2.1.5.
extern alias LNL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using LiteNetLib.Utils;
using Lnl = LNL::LiteNetLib;

namespace LiteNetLib
{
    /// <summary>
    /// Peers connect only with the same connect key (the server side answers 2.1.5's connection
    /// request with AcceptIfKey). As in the early library, events reach the listener from PollEvents,
    /// or at once on the network thread when UnsyncedEvents is set. The 2.1.5 manager underneath always
    /// runs its events unsynced, so that sends held while connecting and held disconnects go on without
    /// PollEvents; the listener's events are queued here for PollEvents unless UnsyncedEvents is set.
    /// </summary>
    public class NetManager
    {
        private readonly INetEventListener _listener;
        private readonly int _maxConnections;
        private readonly string _connectKey;
        private readonly Lnl.NetManager _manager;
        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private readonly object _wrapLock = new object();

        /// <summary>Early default: one connection, incoming and outgoing together.</summary>
        public NetManager(INetEventListener listener, string connectKey)
            : this(listener, 1, connectKey)
        {
        }

        public NetManager(INetEventListener listener, int maxConnections, string connectKey)
        {
            _listener = listener;
            _maxConnections = maxConnections;
            _connectKey = connectKey;
            _manager = new Lnl.NetManager(new Relay(this));
            _manager.UnsyncedEvents = true;
            _manager.UnsyncedDeliveryEvent = true;   // UnsyncedEvents alone does not raise delivery events
        }

        /// <summary>When set, the listener is called on the network thread without PollEvents.</summary>
        public bool UnsyncedEvents { get; set; }

        public bool UnconnectedMessagesEnabled
        {
            get { return _manager.UnconnectedMessagesEnabled; }
            set { _manager.UnconnectedMessagesEnabled = value; }
        }

        /// <summary>Peers connected or connecting.</summary>
        public int PeersCount
        {
            get { return _manager.GetPeersCount(Lnl.ConnectionState.Connected | Lnl.ConnectionState.Outgoing); }
        }

        public bool Start()
        {
            return _manager.Start();
        }

        public bool Start(int port)
        {
            return _manager.Start(port);
        }

        public void Stop()
        {
            _manager.Stop();
        }

        public void Flush()
        {
            _manager.TriggerUpdate();
        }

        public void PollEvents()
        {
            Action raise;
            while (_events.TryDequeue(out raise))
                raise();
        }

        public NetPeer Connect(string host, int port)
        {
            return Connect(new NetEndPoint(host, port));
        }

        /// <summary>Null when the manager already has its maximum of peers.</summary>
        public NetPeer Connect(NetEndPoint target)
        {
            if (PeersCount >= _maxConnections)
                return null;
            return Wrap(_manager.Connect(target.EndPoint, _connectKey));
        }

        public NetPeer[] GetPeers()
        {
            var peers = new List<Lnl.NetPeer>();
            _manager.GetPeers(peers, Lnl.ConnectionState.Connected | Lnl.ConnectionState.Outgoing);
            return peers.ConvertAll(Wrap).ToArray();
        }

        /// <summary>Disconnects once everything sent to the peer has been acknowledged.</summary>
        public void DisconnectPeer(NetPeer peer)
        {
            if (peer != null)
                peer.RequestDisconnect();
        }

        private NetPeer Wrap(Lnl.NetPeer peer)
        {
            if (peer == null)
                return null;
            lock (_wrapLock)
            {
                var wrapped = peer.Tag as NetPeer;
                if (wrapped == null)
                {
                    wrapped = new NetPeer(peer);
                    peer.Tag = wrapped;
                }
                return wrapped;
            }
        }

        private void Raise(Action raise)
        {
            if (UnsyncedEvents)
                raise();
            else
                _events.Enqueue(raise);
        }

        /// <summary>Takes 2.1.5's events and hands them on in the early form.</summary>
        private sealed class Relay : Lnl.INetEventListener
        {
            private readonly NetManager _owner;

            public Relay(NetManager owner)
            {
                _owner = owner;
            }

            public void OnConnectionRequest(Lnl.ConnectionRequest request)
            {
                if (_owner.PeersCount >= _owner._maxConnections)
                    request.Reject();
                else
                    request.AcceptIfKey(_owner._connectKey);
            }

            public void OnPeerConnected(Lnl.NetPeer peer)
            {
                var wrapped = _owner.Wrap(peer);
                wrapped.OnConnected();
                _owner.Raise(() => _owner._listener.OnPeerConnected(wrapped));
            }

            public void OnPeerDisconnected(Lnl.NetPeer peer, Lnl.DisconnectInfo disconnectInfo)
            {
                var wrapped = _owner.Wrap(peer);
                wrapped.OnDisconnected();
                _owner.Raise(() => _owner._listener.OnPeerDisconnected(wrapped, new DisconnectInfo()));
            }

            public void OnNetworkError(IPEndPoint endPoint, SocketError socketError)
            {
                var from = new NetEndPoint(endPoint);
                _owner.Raise(() => _owner._listener.OnNetworkError(from, (int)socketError));
            }

            public void OnNetworkReceive(Lnl.NetPeer peer, Lnl.NetPacketReader reader, byte channelNumber, Lnl.DeliveryMethod deliveryMethod)
            {
                // 2.1.5's reader goes back to its pool; the listener gets a copy it may keep.
                var data = reader.GetRemainingBytes();
                reader.Recycle();
                var wrapped = _owner.Wrap(peer);
                _owner.Raise(() => _owner._listener.OnNetworkReceive(wrapped, new NetDataReader(data)));
            }

            public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, Lnl.NetPacketReader reader, Lnl.UnconnectedMessageType messageType)
            {
                var data = reader.GetRemainingBytes();
                reader.Recycle();
                var from = new NetEndPoint(remoteEndPoint);
                var type = messageType == Lnl.UnconnectedMessageType.Broadcast
                    ? UnconnectedMessageType.DiscoveryRequest
                    : UnconnectedMessageType.Default;
                _owner.Raise(() => _owner._listener.OnNetworkReceiveUnconnected(from, new NetDataReader(data), type));
            }

            public void OnNetworkLatencyUpdate(Lnl.NetPeer peer, int latency)
            {
                var wrapped = _owner.Wrap(peer);
                _owner.Raise(() => _owner._listener.OnNetworkLatencyUpdate(wrapped, latency));
            }

            public void OnMessageDelivered(Lnl.NetPeer peer, object userData)
            {
                var wrapped = userData as NetPeer;
                if (wrapped != null)
                    wrapped.OnDelivered();
            }

            public void OnNtpResponse(Lnl.Utils.NtpPacket packet)
            {
            }

            public void OnPeerAddressChanged(Lnl.NetPeer peer, IPEndPoint previousAddress)
            {
            }
        }
    }
}
