/*
 * Tests of the program's networking parts, each driven through Engine.Step frames: a presentation
 * notice reaching a listener once an attender has identified itself, a file passed between the UDT
 * client and server helpers, the server helper's handling of a file name carrying a path,
 * second-screen messages round-tripped through their serializers, OpenSSL-style AES text, and a
 * licence login with no server reachable. FreeUdpPort and UdpPortFree pick ports, and StepUntil
 * runs frames against a real-time limit. Most tests begin with TestEnv.Fresh, and several end by
 * asserting that Engine.Exceptions is empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AssemblyCSharp;
using CloudCommunication;
using LiteNetLib;
using LiteNetLib.Utils;
using UnityEngine;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// Binding port 0 lets the system choose an unused port. The port is released when the using
    /// block disposes the client, so the component under test can bind it next.
    /// </summary>
    static int FreeUdpPort()
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    /// <summary>
    /// Binding on all interfaces succeeds only if nothing holds the port now; a SocketException is
    /// read as "taken".
    /// </summary>
    static bool UdpPortFree(int port)
    {
        try
        {
            using (new UdpClient(new IPEndPoint(IPAddress.Any, port)))
                return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>Runs frames until the condition holds or the seconds run out.</summary>
    static bool StepUntil(Func<bool> done, double seconds)
    {
        // Real time, not frames, bounds the wait, so the limit holds however fast frames run.
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // done() is checked before this, so a condition that already holds returns true even
            // with a zero limit.
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            Engine.Step();
            // The 5 ms sleep lets real time pass between frames, so a 3-second limit allows at
            // most about 600 frames.
            Thread.Sleep(5);
        }
        return true;
    }

    [Fact]
    public void PresentationStartReachesListenerOfAnAttenderFoundByIdentification()
    {
        // The listener's port 18218 is fixed in the code; the test uses it on loopback when it is free.
        if (!UdpPortFree(18218)) return;
        TestEnv.Fresh();
        int idPort = FreeUdpPort();
        // The identification listener is moved to a free port so the message sent below is heard
        // by this instance alone.
        var ids = new GameObject("ids").AddComponent<IdMulticastListener>();
        ids.ListenerPort = idPort;
        var listener = new GameObject("listener").AddComponent<PresentationListener>();
        var notifier = new GameObject("notifier").AddComponent<PresentationNotifier>();
        int started = 0;
        listener.StartPresentationEvent.AddListener(() => started++);
        // One frame runs before any message is sent, so the new components have started.
        Engine.Step();

        // The attender makes itself known.
        var identification = new SecondScreenServerMessage();
        identification.ServerID = "attender";
        identification.MessageType = SecondScreenServerMessageType.DeliverIdentification;
        var sender = new UdpSender();
        sender.SenderPort = idPort;
        sender.Message = Encoding.UTF8.GetBytes(SecondScreenServerMessageSerializer.SerializeSecondScreenServerMessage(identification));
        sender.SendMessage();
        sender.Close();
        // The sender's address, loopback here, becomes the key in ServerList.
        Assert.True(StepUntil(() => ids.ServerList.ContainsKey(IPAddress.Loopback), 3));

        Guid experience = Guid.NewGuid();
        // Sent to every address in ServerList, which now holds loopback, so it reaches the
        // listener on its fixed port.
        notifier.SendPresentationStartMessageToAll(new PresentationInfo(experience, 7777));

        Assert.True(StepUntil(() => started > 0, 5));
        // StepUntil stops at the first event, so exactly one event must have arrived by then.
        Assert.Equal(1, started);
        Assert.Equal(experience, listener.PresenterMessage.PresInfo.ExperienceID);
        // PresenterPort is a short, so the expected value is cast to match.
        Assert.Equal((short)7777, listener.PresenterMessage.PresInfo.PresenterPort);
        Assert.Equal(IPAddress.Loopback, listener.PresenterIP);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FileSentByClientHelperIsWrittenByServerHelper()
    {
        string root = TestEnv.Fresh();
        ushort port = (ushort)FreeUdpPort();
        var server = new GameObject("server").AddComponent<UdtConnectionServerHelper>();
        server.ConnectionPort = port;
        Engine.Step();

        // Seed 7 makes the content the same on every run; at 150000 bytes it is far larger than
        // one datagram.
        byte[] content = new byte[150000];
        new System.Random(7).NextBytes(content);
        string source = Path.Combine(root, "source.bin");
        File.WriteAllBytes(source, content);

        var client = new GameObject("client").AddComponent<UdtConnectionClientHelper>();
        client.ServerIP = IPAddress.Loopback;
        client.ConnectionPort = port;
        Assert.True(client.SendFile(source));

        Assert.True(StepUntil(() => server.FileQueue.Count > 0, 10));
        string written = server.FileQueue[0];
        // The server writes under persistentDataPath, keeping only the file's name from the
        // client's side.
        Assert.Equal(Path.Combine(Application.persistentDataPath, "source.bin"), Path.GetFullPath(written));
        Assert.Equal(content, File.ReadAllBytes(written));
    }

    /// <summary>
    /// Records only connect and disconnect. The fields are volatile because, with UnsyncedEvents
    /// set, LiteNetLib calls these methods on its own thread while the test polls on its thread.
    /// </summary>
    sealed class Peer : INetEventListener
    {
        public volatile bool Connected, Disconnected;
        public void OnPeerConnected(NetPeer peer) { Connected = true; }
        public void OnPeerDisconnected(NetPeer peer, DisconnectInfo disconnectInfo) { Disconnected = true; }
        public void OnNetworkError(NetEndPoint endPoint, int socketErrorCode) { }
        public void OnNetworkReceive(NetPeer peer, NetDataReader reader) { }
        public void OnNetworkReceiveUnconnected(NetEndPoint remoteEndPoint, NetDataReader reader, UnconnectedMessageType messageType) { }
        public void OnNetworkLatencyUpdate(NetPeer peer, int latency) { }
    }

    [Fact]
    public void ServerHelperRefusesAFileNameWithAPath()
    {
        string root = TestEnv.Fresh();
        ushort port = (ushort)FreeUdpPort();
        var server = new GameObject("server").AddComponent<UdtConnectionServerHelper>();
        server.ConnectionPort = port;
        Engine.Step();

        var info = new DataTransferServerMessage();
        info.MessageType = DataTransferServerMessageType.DeliverFileInfo;
        info.FileInfo = new DataTransferFileInfo();
        // Joined as given, this name would land one folder above persistentDataPath.
        info.FileInfo.FileName = "../escaped.bin";
        info.FileInfo.FileSize = 4;
        var events = new Peer();
        // The test asserts Connected below, so the server helper accepts this key.
        var manager = new NetManager(events, "UPDATER_CONNECTION_KEY_PLACEHOLDER");
        manager.UnsyncedEvents = true;
        manager.Start();
        try
        {
            NetPeer peer = manager.Connect("127.0.0.1", port);
            // The file info goes first and then exactly FileSize (4) bytes, in the order a real
            // upload sends them.
            peer.Send(Encoding.UTF8.GetBytes(DataTransferServerMessageSerializer.SerializeDataTransferServerMessage(info)), SendOptions.ReliableOrdered);
            peer.Send(new byte[] { 1, 2, 3, 4 }, SendOptions.ReliableOrdered);
            Assert.True(StepUntil(() => events.Disconnected, 5));
            // Connected shows the disconnect came after a connection, not from a failed connect.
            Assert.True(events.Connected);
        }
        finally
        {
            // Stopping in finally closes the client socket even when an assertion above fails.
            manager.Stop();
        }
        Assert.Empty(server.FileQueue);
        // Both the place the path would reach and any file of that name inside persistentDataPath
        // are checked.
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "..", "escaped.bin")));
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*escaped*"));
    }

    [Fact]
    public void SecondScreenMessagesSurviveTheirSerializers()
    {
        TestEnv.Fresh();
        var start = new SecondScreenServerMessage();
        start.ServerID = "presenter";
        start.MessageType = SecondScreenServerMessageType.StartPresentation;
        start.MessageTimestamp = 131000000000000000L;
        start.PresInfo = new PresentationInfo(Guid.NewGuid(), 7777);
        var readStart = SecondScreenServerMessageSerializer.DeSerializeSecondScreenServerMessage(
            SecondScreenServerMessageSerializer.SerializeSecondScreenServerMessage(start));
        Assert.Equal(start.ServerID, readStart.ServerID);
        Assert.Equal(start.MessageType, readStart.MessageType);
        Assert.Equal(start.MessageTimestamp, readStart.MessageTimestamp);
        Assert.Equal(start.PresInfo.ExperienceID, readStart.PresInfo.ExperienceID);
        Assert.Equal(start.PresInfo.PresenterPort, readStart.PresInfo.PresenterPort);

        var identification = new SecondScreenServerMessage();
        identification.ServerID = "screen";
        identification.MessageType = SecondScreenServerMessageType.DeliverIdentification;
        // ServerGuid is set only here, so this round trip checks the field the start message
        // leaves unset.
        identification.ServerGuid = Guid.NewGuid();
        var readId = SecondScreenServerMessageSerializer.DeSerializeSecondScreenServerMessage(
            SecondScreenServerMessageSerializer.SerializeSecondScreenServerMessage(identification));
        Assert.Equal(identification.ServerGuid, readId.ServerGuid);
        Assert.Equal(SecondScreenServerMessageType.DeliverIdentification, readId.MessageType);

        var client = new SecondScreenClientMessage();
        client.ClientIdentificator = "tablet";
        client.MessageType = SecondScreenClientMessageType.RequestIdentification;
        client.MessageTimestamp = 42L;
        var readClient = SecondScreenClientMessageSerializer.DeSerializeSecondScreenClientMessage(
            SecondScreenClientMessageSerializer.SerializeSecondScreenClientMessage(client));
        Assert.Equal("tablet", readClient.ClientIdentificator);
        Assert.Equal(SecondScreenClientMessageType.RequestIdentification, readClient.MessageType);
        Assert.Equal(42L, readClient.MessageTimestamp);
    }

    [Fact]
    public void OpenSslTextDecryptsWithItsPassOnly()
    {
        var crypter = new CloudCrypter();
        string plain = "1234#5678#91011#30#4#shortname#0123456789abcdef";
        string cipher = crypter.OpenSSL_EncryptAES(plain, "serial-computer");
        Assert.StartsWith("U2FsdGVkX1", cipher); // base64 of "Salted__"
        Assert.Equal(plain, crypter.OpenSSL_DecryptAES(cipher, "serial-computer"));
        // A wrong pass must give back some text other than the plain one rather than throw.
        Assert.NotEqual(plain, crypter.OpenSSL_DecryptAES(cipher, "another pass"));

        // If the openssl command is on this machine, it reads our text too.
        if (!File.Exists("/usr/bin/openssl")) return;
        // -a -A reads the input as one line of base64, and -md sha256 sets the key-derivation
        // digest; openssl decrypts only if the crypter used the same cipher and digest.
        var start = new ProcessStartInfo("/usr/bin/openssl", "enc -d -aes-256-cbc -md sha256 -a -A -pass pass:serial-computer");
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.RedirectStandardError = true;
        using (Process openssl = Process.Start(start))
        {
            // The newline ends the base64 line, and closing standard input lets openssl see the
            // end of its input and finish.
            openssl.StandardInput.Write(cipher + "\n");
            openssl.StandardInput.Close();
            string output = openssl.StandardOutput.ReadToEnd();
            Assert.True(openssl.WaitForExit(5000));
            Assert.Equal(plain, output);
        }
    }

    [Fact]
    public void LoginSerialWithTheLicenceServerUnreachableFails()
    {
        TestEnv.Fresh();
        // Cloud keeps its device id under the machine's common application data folder.
        string deviceFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "device.vr");
        // Remembered so that the finally deletes the device file only when this test created it.
        bool deviceFileWasThere = File.Exists(deviceFile);
        try
        {
            Cloud cloud = Cloud.Instance;
            cloud.Init();
            // The first call starts the request and reports Waiting while it is pending.
            Assert.Equal(Cloud.LoginState.Waiting, cloud.LoginSerial("TEST-0000-0000"));

            // The code's own request goes out and fails offline.
            Assert.True(StepUntil(() => cloud.LoginSerial("TEST-0000-0000") != Cloud.LoginState.Waiting, 20));
            Assert.Equal(Cloud.LoginState.InternetError, cloud.LoginSerial("TEST-0000-0000"));
            Assert.NotEqual(Cloud.License.LicenseType.Ok, cloud.GetLicense(true).Type);
            // A failed login must leave no licence file behind.
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "license.vr")));
        }
        finally
        {
            if (!deviceFileWasThere && File.Exists(deviceFile)) File.Delete(deviceFile);
        }
    }
}
