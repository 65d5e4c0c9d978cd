/*
 * Sends one local file to a server over LiteNetLib. SendFile checks the file and starts a
 * BackgroundWorker. The worker connects, sends a UTF-8 JSON file-info message, then streams the
 * file in reliable-ordered chunks and disconnects from the peer. Other threads read CopyState and
 * GetProgress, which use the lock-guarded BytesToSend and BytesSent counters and the volatile
 * flags that the worker updates. Changing ServerIP or ConnectionPort runs Cleanup, so the next
 * SendFile builds a new NetManager. Setting CancelCopy stops the transfer before the next full
 * chunk.
 */
using UnityEngine;
using UdtWrapper;
using System;
using System.Net;
using LiteNetLib;
using LiteNetLib.Utils;
using System.Threading;
using AssemblyCSharp;
using System.ComponentModel;

public class UdtConnectionClientHelper : MonoBehaviour, INetEventListener
{
    private EventBasedNetListener _netListener = new EventBasedNetListener();
    private volatile bool _preparingToConnect = false;
    private volatile bool _isSending = false;
    private IPAddress _serverAddress = IPAddress.None;
    private NetManager _netClient;
    private NetDataWriter _dataWriter;
    private BackgroundWorker _backgroundWorkerSend = null;
    private ushort _connectionPort = 0;
    /// <summary>
    /// Guards only AutoconnectToServer; the byte counters each have their own lock object.
    /// </summary>
    private readonly object _lock = new System.Object();
    private volatile bool _autoconnectToServer = false;
    private volatile bool _cancelCopy = false;
    private long _bytesToSend = 0;
    private long _bytesSent = 0;
    /// <summary>
    /// Separate locks make 64-bit counter reads and writes on different threads whole, because a
    /// long is not guaranteed to be written atomically on 32-bit runtimes.
    /// </summary>
    private readonly object _bytesToSendlockHandle = new object();
    private readonly object _bytesSentlockHandle = new object();
    private long BytesToSend
    {
        get
        {
            var ret = 0L;
            lock (_bytesToSendlockHandle)
            {
                ret = _bytesToSend;
            }
            return ret;
        }
        set
        {
            lock (_bytesToSendlockHandle)
            {
                _bytesToSend = value;
            }
        }
    }

    private long BytesSent
    {
        get
        {
            var ret = 0L;
            lock (_bytesSentlockHandle)
            {
                ret = _bytesSent;
            }
            return ret;
        }
        set
        {
            lock (_bytesSentlockHandle)
            {
                _bytesSent = value;
            }
        }
    }

    /// <summary>
    /// Zero means no error. The worker sets -2 when the bytes sent differ from the announced file
    /// size, and CopyState reports that as Error.
    /// </summary>
    private volatile int _lastError = 0;

    public enum UdtFileCopyState : int
    {
        Unknown = 0,
        Busy = 1,
        Error = 2,
        Aborted = 3,
        Completed = 4
    };
    /// <summary>
    /// Stops and drops the NetManager and writer, then zeroes the progress counters. The next
    /// SendFile lazily recreates both, so it is safe to call between transfers.
    /// </summary>
    private void Cleanup()
    {
        _netListener = new EventBasedNetListener();
        if (_netClient != null)
        {
            _netClient.Stop();
            _netClient = null;
        }
        if (_dataWriter != null)
        {
            _dataWriter.Reset();
            _dataWriter = null;
        }
        _bytesSent = 0;
        _bytesToSend = 0;
    }
    public bool CancelCopy
    {
        get
        {
            return _cancelCopy;
        }
        set
        {
            _cancelCopy = value;
        }
    }
    /// <summary>
    /// The checks run in order, so a running worker always reports Busy. After the worker ends,
    /// cancellation wins over an error, and an error wins over completion. Completed needs
    /// BytesSent to equal BytesToSend; if the connection never produced a peer, BytesSent stays 0
    /// and the state is Unknown.
    /// </summary>
    public UdtFileCopyState CopyState
    {
        get
        {
            if (_backgroundWorkerSend == null) return UdtFileCopyState.Unknown;
            if (_backgroundWorkerSend.IsBusy) return UdtFileCopyState.Busy;
            if (CancelCopy) return UdtFileCopyState.Aborted;
            if (_lastError != 0) return UdtFileCopyState.Error;
            if (this.BytesSent == this.BytesToSend) return UdtFileCopyState.Completed;
            return UdtFileCopyState.Unknown;
        }
    }
    /// <summary>
    /// Returns a value from 0 to 1. For example, 250 of 1000 bytes while Busy gives 0.25, Completed
    /// gives 1, and any other state or an unknown size gives 0.
    /// </summary>
    public float GetProgress()
    {
        Debug.Log("BytesToSent: " + BytesToSend.ToString() + " ByteSent: " + BytesSent.ToString());
        if (BytesToSend > 0)
        {
            if (CopyState == UdtFileCopyState.Busy) return (float)BytesSent / (float)BytesToSend;
            if (CopyState == UdtFileCopyState.Completed) return 1.0f;
        }
        return 0;
    }
    public IPAddress ServerIP
    {
        get
        {
            return _serverAddress;
        }
        set
        {
            // Tearing down the client here means a transfer already in progress loses its
            // NetManager.
            Cleanup();
            _serverAddress = value;
        }
    }

    public ushort ConnectionPort
    {
        get
        {
            return _connectionPort;
        }
        set
        {
            Cleanup();
            _connectionPort = value;
        }
    }

    public bool AutoconnectToServer
    {
        get
        {
            lock (_lock)
            {
                return _autoconnectToServer;
            }
        }

        set
        {
            lock (_lock)
            {
                _autoconnectToServer = value;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    void OnDestroy()
    {
        Cleanup();
    }

    // Update is called once per frame
    void Update()
    {
    }
    /// <summary>
    /// True while the NetManager holds at least one peer, whatever that peer's connection state is.
    /// </summary>
    public bool IsConnected()
    {
        if (_netClient != null)
        {
            return _netClient.PeersCount > 0;
        }
        return false;
    }
    public bool IsPreparingToConnect()
    {
        return _preparingToConnect;
    }
    /// <summary>
    /// Returns false without starting anything when the file is missing or empty, the name is
    /// empty, or a connect or send is already under way. Otherwise it returns true as soon as the
    /// worker is queued, and the result is later read through CopyState.
    /// </summary>
    public bool SendFile(string FilePath)
    {
        var fileName = System.IO.Path.GetFileName(FilePath);
        var fileInfo = new System.IO.FileInfo(FilePath);
        if ((fileInfo == null) || (!fileInfo.Exists) || (fileInfo.Length == 0))
        {
            return false;
        }
        if ((String.IsNullOrEmpty(fileName)) || (_preparingToConnect) || (_isSending)) { return false; }
        CancelCopy = false;
        _lastError = 0;

        if (_backgroundWorkerSend != null)
        {
            // Requests cancellation of the previous worker before its reference is replaced.
            _backgroundWorkerSend.CancelAsync();
        }
        _backgroundWorkerSend = new BackgroundWorker();
        _backgroundWorkerSend.WorkerSupportsCancellation = true;
        _backgroundWorkerSend.DoWork += (o, a) =>
        {
            // BackgroundWorker handling
            var deliverFileInfoMessage = new DataTransferServerMessage();
            deliverFileInfoMessage.MessageType = DataTransferServerMessageType.DeliverFileInfo;
            deliverFileInfoMessage.FileInfo = new DataTransferFileInfo();
            deliverFileInfoMessage.FileInfo.FileName = fileName;
            deliverFileInfoMessage.FileInfo.FileSize = fileInfo.Length;
            // The total is set before connecting, so GetProgress has its denominator as soon as
            // chunks start to count.
            BytesToSend = deliverFileInfoMessage.FileInfo.FileSize;
            var jsonString = DataTransferServerMessageSerializer.SerializeDataTransferServerMessage(deliverFileInfoMessage);
            if (!String.IsNullOrEmpty(jsonString))
            {
                var deliverFileInfoData = System.Text.Encoding.UTF8.GetBytes(jsonString);
                var serverEndPoint = new NetEndPoint(ServerIP.ToString(), ConnectionPort);
                if (_dataWriter == null)
                {
                    _dataWriter = new NetDataWriter();
                }
                if (_netClient == null)
                {
                    _netClient = new NetManager(this, "UPDATER_CONNECTION_KEY_PLACEHOLDER");
                    // With unsynced events, LiteNetLib raises listener callbacks on its own
                    // thread, so no PollEvents loop is needed here.
                    _netClient.UnsyncedEvents = true;
                    _netClient.Start();
                }
                var peer = _netClient.Connect(serverEndPoint);
                if (peer != null)
                {
                    _dataWriter.Reset();
                    _dataWriter.Put(deliverFileInfoData);
                    // The info message must be queued first on the same reliable-ordered channel,
                    // because the server treats the first message of a connection as the file
                    // description and every later one as file bytes.
                    peer.Send(_dataWriter, SendOptions.ReliableOrdered);
                    _isSending = true;

                    var bytesSent = 0L;

                    // Each chunk fits one packet. For example, a 2500-byte file with a 1000-byte
                    // packet size gives 2 full chunks and a 500-byte last chunk.
                    var chunkSize = peer.GetMaxSinglePacketSize(SendOptions.ReliableOrdered);
                    var numberOfChunks = fileInfo.Length / chunkSize;
                    var lastChunkSize = fileInfo.Length - (numberOfChunks * chunkSize);

                    System.IO.FileStream inputStream = System.IO.File.OpenRead(FilePath);
                    if (inputStream != null)
                    {
                        bytesSent = SendFileChunks(chunkSize, numberOfChunks, lastChunkSize, inputStream, peer);
                        inputStream.Close();
                    }
                    // A short read or a cancel leaves bytesSent below the announced size, which
                    // marks the copy as an error.
                    if (bytesSent != deliverFileInfoMessage.FileInfo.FileSize)
                    {
                        _lastError = -2;
                    }
                    _isSending = false;
                    // The disconnect follows queuing of all chunks; the server uses its disconnect
                    // event to close any file still open.
                    _netClient.DisconnectPeer(peer);
                }
            }
            return;
        };

        _backgroundWorkerSend.RunWorkerCompleted += (o, a) =>
        {
            return;
        };

        _backgroundWorkerSend.RunWorkerAsync("SendWorker");
        return true;
    }

    /// <summary>
    /// Sends totalChunks full chunks through the shared writer and then the remainder. It returns
    /// the byte total and publishes it to BytesSent for progress.
    /// </summary>
    private long SendFileChunks(long chunkSize, long totalChunks, long lastChunkSize, System.IO.FileStream inputStream, NetPeer peer)
    {
        var bytesSent = 0L;
        if (totalChunks > 0)
        {
            var chunk = new byte[chunkSize];
            // Reading restarts at the file start, whatever the stream position was before.
            inputStream.Seek(0, System.IO.SeekOrigin.Begin);
            for (int i = 0; i < totalChunks; ++i)
            {
                if (CancelCopy)
                {
                    Debug.Log("CANCELED");
                    break;
                }
                // A read shorter than a full chunk ends the loop, so bytesSent stays below the
                // file size.
                var bytesRed = inputStream.Read(chunk, 0, (int)chunkSize);
                if (bytesRed == chunkSize)
                {
                    _dataWriter.Reset();
                    _dataWriter.Put(chunk);
                    // Throttles the send: it waits in 1 ms steps while more than 20 packets are
                    // still queued and the peer is connected. This keeps the whole file from
                    // piling up in the send queue.
                    while (peer.PacketsCountInReliableOrderedQueue > 20 && peer.ConnectionState == ConnectionState.Connected)
                    {
                        Thread.Sleep(1);
                    }
                    peer.Send(_dataWriter, SendOptions.ReliableOrdered);
                    bytesSent += bytesRed;
                    // Updated after every chunk so GetProgress can report partial progress while
                    // the worker is Busy.
                    BytesSent = bytesSent;
                }
                else
                {
                    Debug.Log("chunksize != bytesred");
                    break;
                }
            }
        }
        if (lastChunkSize > 0)
        {
            var chunk = new byte[lastChunkSize];
            var bytesRed = inputStream.Read(chunk, 0, (int)lastChunkSize);
            if (bytesRed == lastChunkSize)
            {
                // The remainder is sent as a raw byte array, not through the writer, on the same
                // ordered channel so it arrives last.
                peer.Send(chunk, SendOptions.ReliableOrdered);
                bytesSent += bytesRed;
            }
            else
            {
                Debug.Log("chunksize != bytesred");
            }
        }
        BytesSent = bytesSent;
        return bytesSent;
    }

    #region INetEventListener Implementation
    void INetEventListener.OnPeerConnected(NetPeer peer)
    {
    }

    void INetEventListener.OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
    }

    void INetEventListener.OnNetworkError(NetEndPoint endPoint, int socketErrorCode)
    {
    }

    /// <summary>
    /// Client received some data
    /// </summary>
    /// <param name="peer">Peer from which data is received</param>
    void INetEventListener.OnNetworkReceive(NetPeer peer, NetDataReader reader)
    {
    }

    void INetEventListener.OnNetworkReceiveUnconnected(NetEndPoint remoteEndPoint, NetDataReader reader, UnconnectedMessageType messageType)
    {
    }

    void INetEventListener.OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
    }
    #endregion
}
