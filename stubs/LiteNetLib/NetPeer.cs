// Stand-in for LiteNetLib's early NetPeer (Send with SendOptions, Flush, EndPoint, ConnectionState), handed on to LiteNetLib 2.1.5.
extern alias LNL;
using System;
using System.Collections.Generic;
using System.Net;
using LiteNetLib.Utils;
using Lnl = LNL::LiteNetLib;

namespace LiteNetLib
{
    public enum SendOptions
    {
        ReliableOrdered
    }

    public enum ConnectionState
    {
        InProgress,
        Connected,
        ShutdownRequested,
        Disconnected
    }

    /// <summary>
    /// The callers send right after Connect and disconnect right after sending, as the early library
    /// allowed. LiteNetLib 2.1.5 drops sends to a peer that is not connected yet and drops unsent data
    /// on disconnect, so this peer keeps sends made while connecting and passes them on once connected,
    /// and holds a requested disconnect until every message sent has been acknowledged.
    /// </summary>
    public class NetPeer
    {
        private readonly Lnl.NetPeer _peer;
        private readonly object _lock = new object();
        private List<byte[]> _pending;   // sends made while connecting; null once connected
        private int _unacked;            // messages handed to 2.1.5 and not yet acknowledged
        private bool _disconnectRequested;
        private bool _disconnectDone;

        internal NetPeer(Lnl.NetPeer peer)
        {
            _peer = peer;
            EndPoint = new NetEndPoint(new IPEndPoint(peer.Address, peer.Port));
            if (peer.ConnectionState != Lnl.ConnectionState.Connected)
                _pending = new List<byte[]>();
        }

        public NetEndPoint EndPoint { get; private set; }

        public ConnectionState ConnectionState
        {
            get
            {
                switch (_peer.ConnectionState)
                {
                    case Lnl.ConnectionState.Outgoing: return ConnectionState.InProgress;
                    case Lnl.ConnectionState.Connected: return ConnectionState.Connected;
                    case Lnl.ConnectionState.ShutdownRequested: return ConnectionState.ShutdownRequested;
                    default: return ConnectionState.Disconnected;
                }
            }
        }

        public int PacketsCountInReliableOrderedQueue
        {
            get
            {
                int waiting;
                lock (_lock) waiting = _pending == null ? 0 : _pending.Count;
                return waiting + _peer.GetPacketsCountInReliableQueue(0, true);
            }
        }

        public int GetMaxSinglePacketSize(SendOptions options)
        {
            return _peer.GetMaxSinglePacketSize(Lnl.DeliveryMethod.ReliableOrdered);
        }

        public void Send(byte[] data, SendOptions options)
        {
            Send(data, data.Length);
        }

        public void Send(NetDataWriter dataWriter, SendOptions options)
        {
            Send(dataWriter.Data, dataWriter.Length);
        }

        /// <summary>Asks 2.1.5 to run its send logic now (it does so on its own thread).</summary>
        public void Flush()
        {
            _peer.NetManager.TriggerUpdate();
        }

        private void Send(byte[] data, int length)
        {
            lock (_lock)
            {
                if (_pending != null)
                {
                    var copy = new byte[length];
                    Buffer.BlockCopy(data, 0, copy, 0, length);
                    _pending.Add(copy);
                    return;
                }
                _unacked++;
            }
            _peer.SendWithDeliveryEvent(data, 0, length, Lnl.DeliveryMethod.ReliableOrdered, this);
        }

        /// <summary>2.1.5 reported the connection: pass on what was sent while connecting, in order.</summary>
        internal void OnConnected()
        {
            while (true)
            {
                List<byte[]> batch;
                lock (_lock)
                {
                    if (_pending == null) return;
                    if (_pending.Count == 0)
                    {
                        _pending = null;
                        break;
                    }
                    batch = _pending;
                    _pending = new List<byte[]>();
                    _unacked += batch.Count;
                }
                foreach (var data in batch)
                    _peer.SendWithDeliveryEvent(data, Lnl.DeliveryMethod.ReliableOrdered, this);
            }
            TryDisconnect();
        }

        internal void OnDelivered()
        {
            lock (_lock) _unacked--;
            TryDisconnect();
        }

        internal void OnDisconnected()
        {
            lock (_lock)
            {
                _pending = null;
                _disconnectDone = true;
            }
        }

        internal void RequestDisconnect()
        {
            lock (_lock) _disconnectRequested = true;
            TryDisconnect();
        }

        private void TryDisconnect()
        {
            lock (_lock)
            {
                if (!_disconnectRequested || _disconnectDone || _unacked > 0 || (_pending != null && _pending.Count > 0))
                    return;
                _disconnectDone = true;
            }
            _peer.Disconnect();
        }
    }
}
