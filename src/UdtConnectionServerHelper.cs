/*
 * Receives files from the client helper over LiteNetLib. The NetManager is created in Awake and
 * listens on ConnectionPort from Start. OnNetworkReceive runs a state machine: in WaitingForInfo
 * it parses a UTF-8 JSON file-info message, and in WaitingForFiledata it appends each message's
 * bytes to a file under Application.persistentDataPath. When the received byte count reaches the
 * announced size, the file is closed and its path is added to FileQueue. Callbacks run on
 * LiteNetLib's thread, so they only set a volatile flag, which Update reads to clear the wait
 * state on the main thread.
 */
using UnityEngine;
using UdtWrapper;
using System;
using LiteNetLib;
using LiteNetLib.Utils;
using AssemblyCSharp;
using System.ComponentModel;
using System.Collections.Generic;

public class UdtConnectionServerHelper : MonoBehaviour, INetEventListener
{
    /// <summary>
    /// Only WaitingForInfo and WaitingForFiledata are assigned in this class; the other two states
    /// only clear receiver mode.
    /// </summary>
    private enum ReceiverState : int
    {
        WaitingForInfo = 0,
        WaitingForFiledata = 1,
        CancelingTransfer = 2,
        Error = 3
    }
    private volatile bool _isInReceiverMode = false;
    private volatile ReceiverState _fileReceiverState = ReceiverState.WaitingForInfo;
    private long _totalTransferFileSize = 0;
    private long _transferedDataBytes = 0;
    private System.IO.FileStream _outputStream = null;
    private System.IO.BinaryWriter _outputStreamWriter = null;
    /// <summary>
    /// Set by network callbacks and cleared by Update, because InputManager is only called from the
    /// main thread.
    /// </summary>
    private volatile bool _needToDeactivateWaitSate = false;

    private string _transferFileName = String.Empty;
    private string _persistenDataPath = String.Empty;

    private List<String> _fileQueue = new List<string>();
    private bool _connected = false;

    /// <summary>
    /// Returns the shared list itself; the receive handler appends each completed file path to it.
    /// </summary>
    public List<String> FileQueue
    {
        get
        {
            lock (_fileQueuelock)
            {
                return _fileQueue;
            }
        }
        private set
        {
            lock (_fileQueuelock)
            {
                _fileQueue = value;
            }
        }
    }
    private readonly object _fileQueuelock = new object();

    private NetManager _netServer = null;
    private BackgroundWorker _backgroundWorkerAccept = null;
    private BackgroundWorker _backgroundWorkerRefresh = null;
    private ushort _connectionPort = 0;
    private volatile bool _acceptConnections = false;
    private volatile bool _cancelCopy = false;


    /// <summary>
    /// Stops the NetManager but keeps the instance, so StartListeningForConnections can start it
    /// again.
    /// </summary>
    private void CloseSockets()
    {
        if (_netServer != null)
        {
            _netServer.Stop();
        }
    }

    /// <summary>
    /// Accepts only a bare file name: no separators, no "." or "..", no invalid characters, and
    /// nothing that GetFileName would shorten. For example, "data.bin" passes, while "../data.bin"
    /// and "sub/data.bin" fail. This keeps the output path inside the data directory.
    /// </summary>
    private static bool IsPlainFileName(string name)
    {
        if (String.IsNullOrEmpty(name) || name == "." || name == "..") return false;
        if (name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0) return false;
        if (name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) return false;
        return System.IO.Path.GetFileName(name) == name;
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

    public bool AcceptConnectionsFromClients
    {
        get
        {
            return _acceptConnections;
        }
        set
        {
            _acceptConnections = value;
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
            _connectionPort = value;
            // Changing the port stops listening; StartListeningForConnections must run again to
            // bind the new port.
            CloseSockets();
        }
    }

    // Use this for initialization
    void Awake()
    {
        var inputManager = InputManager.Instance; // Force Loading Localised Texts
        _persistenDataPath = Application.persistentDataPath;
        _netServer = new NetManager(this, "UPDATER_CONNECTION_KEY_PLACEHOLDER");
        // Unsynced events make listener callbacks run on the network thread, which is why they
        // hand work to Update through flags.
        _netServer.UnsyncedEvents = true;
    }
    void Start()
    {
        StartListeningForConnections();
    }

    void OnDestroy()
    {
        CloseSockets();
    }

    // Update is called once per frame
    void Update()
    {
        if (_needToDeactivateWaitSate)
        {
            InputManager.Instance.ActivateWaitState(false);
            _needToDeactivateWaitSate = false;
        }
    }
    public bool IsServerConnected()
    {
        return _connected;
    }
    public bool IsInReceiverMode()
    {
        return _isInReceiverMode;
    }
    /// <summary>
    /// Returns false when the NetManager cannot start on ConnectionPort. Unconnected messages are
    /// disabled, so only connected peers reach the listener.
    /// </summary>
    public bool StartListeningForConnections()
    {

        _netServer.UnconnectedMessagesEnabled = false;
        return _netServer.Start(ConnectionPort);
    }
    #region INetEventListener Implementation
    void INetEventListener.OnPeerConnected(NetPeer peer)
    {
        _connected = true;
    }

    /// <summary>
    /// Closes any half-written file and resets to WaitingForInfo, so the next connection must again
    /// start with a file-info message.
    /// </summary>
    void INetEventListener.OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo)
    {
        _connected = false;
        if (_outputStreamWriter != null)
        {
            _outputStreamWriter.Close();
            _outputStreamWriter = null;
        }
        if (_outputStream != null)
        {
            _outputStream.Close();
            _outputStream = null;
        }
        _fileReceiverState = ReceiverState.WaitingForInfo;
        if (_isInReceiverMode)
        {
            _isInReceiverMode = false;
            _needToDeactivateWaitSate = true;
        }
    }

    void INetEventListener.OnNetworkError(NetEndPoint endPoint, int socketErrorCode)
    {
    }

    /// <summary>
    /// Server received some data
    /// </summary>
    /// <param name="peer">Peer from which data is received</param>
    void INetEventListener.OnNetworkReceive(NetPeer peer, NetDataReader reader)
    {
        // Dataprocessing is a state machine. This way will make a dos attack harder.
        var deliveredBytes = (byte[])null;
        var availableBytes = reader.AvailableBytes;
        switch (_fileReceiverState)
        {
            // A message that does not deserialize to a DeliverFileInfo message is ignored, and the
            // state stays WaitingForInfo.
            case ReceiverState.WaitingForInfo:
                {
                    // Already received data. Get them.
                    var deliverFileInfo = new byte[availableBytes];
                    reader.GetBytes(deliverFileInfo, availableBytes);
                    var deliverFileInfoString = System.Text.Encoding.UTF8.GetString(deliverFileInfo);
                    var deliverFileInfoMessage = DataTransferServerMessageSerializer.DeSerializeDataTransferServerMessage(deliverFileInfoString);
                    if ((deliverFileInfoMessage != null) && (deliverFileInfoMessage.MessageType == DataTransferServerMessageType.DeliverFileInfo))
                    {
                        var dataTransferFileInfo = deliverFileInfoMessage.FileInfo;
                        _transferFileName = dataTransferFileInfo.FileName;
                        _totalTransferFileSize = dataTransferFileInfo.FileSize;
                        _transferedDataBytes = 0;
                        // A name, a positive size and a plain file name are all needed before file
                        // data is accepted.
                        if ((_transferFileName.Length > 0) && (_totalTransferFileSize > 0) && IsPlainFileName(_transferFileName))
                        {
                            // For example, "my file.dat" becomes persistentDataPath +
                            // "/my_file.dat".
                            _transferFileName = _transferFileName.Replace(" ", "_");
                            _transferFileName = _persistenDataPath + "/" + _transferFileName;
                            _fileReceiverState = ReceiverState.WaitingForFiledata;
                        }
                        else
                        {
                            _transferFileName = String.Empty;
                            _totalTransferFileSize = 0;
                            // The sender is dropped on an invalid description, and the receiver
                            // stays waiting for a new info message.
                            _netServer.DisconnectPeer(peer);
                            _fileReceiverState = ReceiverState.WaitingForInfo;
                        }
                    }
                    break;
                }
            case ReceiverState.WaitingForFiledata:
                {
                    deliveredBytes = new byte[availableBytes];
                    reader.GetBytes(deliveredBytes, availableBytes);
                    // The output file is opened lazily on the first data message. Any existing
                    // file with that name is deleted first, so CreateNew does not fail.
                    if (_outputStream == null)
                    {
                        System.IO.File.Delete(_transferFileName);
                        _outputStream = new System.IO.FileStream(_transferFileName, System.IO.FileMode.CreateNew);
                        if (_outputStream != null)
                        {
                            _isInReceiverMode = true;
                            _outputStreamWriter = new System.IO.BinaryWriter(_outputStream);
                        }
                    }
                    if (_outputStreamWriter != null)
                    {
                        _outputStreamWriter.Write(deliveredBytes);
                        _transferedDataBytes += deliveredBytes.Length;
                    }
                    else
                    {
                        Debug.Log("Kein StreamWriter vorhanden?!");
                    }
                    // Completion needs an exact match. For example, with an announced size of
                    // 2500, messages of 1000, 1000 and 500 bytes close the file after the third.
                    if (_transferedDataBytes == _totalTransferFileSize)
                    {
                        _fileReceiverState = ReceiverState.WaitingForInfo;
                        _outputStreamWriter.Flush();
                        _outputStreamWriter.Close();
                        _outputStreamWriter = null;
                        _outputStream.Close();
                        _outputStream = null;
                        _isInReceiverMode = false;

                        _needToDeactivateWaitSate = true;

                        // The path is queued only after the file is flushed and closed, so queued
                        // files are complete.
                        FileQueue.Add(_transferFileName);
                    }
                    break;
                }
            // Incoming data is discarded here; only the wait-state flag is raised.
            case ReceiverState.CancelingTransfer:
                {
                    _isInReceiverMode = false;
                    _needToDeactivateWaitSate = true;
                    break;
                }
            case ReceiverState.Error:
                {
                    _isInReceiverMode = false;
                    _needToDeactivateWaitSate = true;
                    break;
                }
        }
    }

    void INetEventListener.OnNetworkReceiveUnconnected(NetEndPoint remoteEndPoint, NetDataReader reader, UnconnectedMessageType messageType)
    {
    }

    void INetEventListener.OnNetworkLatencyUpdate(NetPeer peer, int latency)
    {
    }
    #endregion
}
