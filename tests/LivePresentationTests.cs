using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AssemblyCSharp;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A live presentation on this machine's loopback. The viewer is the player from its start: its
/// welcome menu hears the presenter's notice, the join button opens the play scene as a client,
/// which connects to the presenter over TCP. The presenter shares this process, so it is not a
/// second player (the program's singletons hold one): it is the presenter's part that reaches the
/// viewer, the notifier's notice and a listening server with the network state machine that the
/// host's player calls on each room change.
/// </summary>
public class LivePresentationTests
{
    [Fact]
    public void ViewerLoadsTheFirstRoomOnConnectingAndFollowsThePresenter()
    {
        string root = TestEnv.Fresh();
        Guid first, second;
        NetworkStateMachine presenter = StartPresenterAndJoin(root, out first, out second);
        try
        {
            // The viewer's player loads its first room only once it is connected.
            TestEnv.StepUntil(() => Singleton<Experience>.Instance.GetEnrichmentPlayer(first) != null);
            Assert.Null(Singleton<Experience>.Instance.GetEnrichmentPlayer(second));

            // The presenter's room change reaches the viewer, whose fade opens the room.
            presenter.OpenRoom(second.ToString());
            TestEnv.StepUntil(() => Singleton<Experience>.Instance.GetEnrichmentPlayer(second) != null && GameObject.Find(first.ToString()) == null);
            Assert.Equal("PlayerPlay", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            NetworkServer.Shutdown();
            NetworkManager.Shutdown();
        }
    }

    [Fact]
    public void ViewerGoesBackToTheWelcomeMenuWhenThePresenterStops()
    {
        string root = TestEnv.Fresh();
        Guid first, second;
        StartPresenterAndJoin(root, out first, out second);
        try
        {
            TestEnv.StepUntil(() => Singleton<Experience>.Instance.GetEnrichmentPlayer(first) != null);

            // The presenter closes its server; the viewer's connection ends.
            NetworkServer.Shutdown();
            TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerWelcome");
            Assert.Equal(PlaySceneManager.NetworkingMode.Normal, Singleton<PlaySceneManager>.Instance.ActualNetworkingMode);

            // A presentation of an experience that the viewer's list lacks marks none of its items.
            Guid unknown = Guid.NewGuid();
            new GameObject("Other presenter").AddComponent<PresentationNotifier>().SendPresentationStartMessage(IPAddress.Loopback, new PresentationInfo(unknown, FreeTcpPort()));
            TestEnv.StepUntil(() => UnityEngine.Object.FindObjectOfType<PresentationListener>().PresenterMessage?.PresInfo.ExperienceID == unknown);
            TestEnv.Step(2);
            foreach (VRXControl item in UnityEngine.Object.FindObjectsOfType<VRXControl>())
            {
                Assert.False(item.IsLivePresented);
            }
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            NetworkServer.Shutdown();
            NetworkManager.Shutdown();
        }
    }

    [Fact]
    public void PresenterAnnouncesItsExperienceToADeviceThatMadeItselfKnown()
    {
        string root = TestEnv.Fresh();
        TestEnv.PictureRoom(root);
        Guid identifier;
        string path = StartWithSavedProject(root, out identifier);
        try
        {
            // The presenter's button on its experience's item; the welcome's own listener goes with its scene.
            ((VRXControl)ControllerManager.Instance.GetItem(Path.GetFullPath(path))).OnSubLivePresentationClick.Invoke();
            TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerPlay");
            PresentationListener viewer = new GameObject("Viewer").AddComponent<PresentationListener>();
            int started = 0;
            viewer.StartPresentationEvent.AddListener(() => started++);

            // The viewer's device makes itself known on the port the play scene listens on.
            SecondScreenServerMessage identification = new SecondScreenServerMessage();
            identification.ServerID = "viewer";
            identification.MessageType = SecondScreenServerMessageType.DeliverIdentification;
            UdpSender sender = new UdpSender();
            sender.SenderPort = Host.Scenes.IdListenerPort;
            sender.Message = System.Text.Encoding.UTF8.GetBytes(SecondScreenServerMessageSerializer.SerializeSecondScreenServerMessage(identification));
            sender.SendMessage();
            sender.Close();

            TestEnv.StepUntil(() => started > 0);
            Assert.Equal(identifier, viewer.PresenterMessage.PresInfo.ExperienceID);
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            NetworkServer.Shutdown();
            NetworkManager.Shutdown();
        }
    }

    /// <summary>
    /// A two-room experience in the viewer's recent list; the player's start opens the welcome
    /// menu; the presenter listens on a free port and announces it with its experience; the viewer
    /// presses join. Returns the presenter's network state machine.
    /// </summary>
    private static NetworkStateMachine StartPresenterAndJoin(string root, out Guid first, out Guid second)
    {
        Experience experience = Singleton<Experience>.Instance;
        first = TestEnv.PictureRoom(root);
        second = TestEnv.PictureRoom(root);
        ((IRoomProps)experience.GetEnrichment(first)).NextRoomID = second;
        Guid identifier;
        string path = StartWithSavedProject(root, out identifier);

        int port = FreeTcpPort();
        Assert.True(NetworkServer.Listen(port));
        GameObject presenterObject = new GameObject("Presenter");
        UnityEngine.Object.DontDestroyOnLoad(presenterObject);
        NetworkStateMachine presenter = presenterObject.AddComponent<NetworkStateMachine>();
        PresentationNotifier notifier = presenterObject.AddComponent<PresentationNotifier>();
        notifier.SendPresentationStartMessage(IPAddress.Loopback, new PresentationInfo(identifier, port));
        TestEnv.StepUntil(() => Singleton<ExperienceManager>.Instance.LivePresentationUserExperience.PortOfLivePresentation == port);

        // The viewer's join button, on its experience's item in the welcome menu.
        VRXControl item = (VRXControl)ControllerManager.Instance.GetItem(Path.GetFullPath(path));
        item.OnSubJoinLivePresentationClick.Invoke();
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerPlay");
        return presenter;
    }

    /// <summary>
    /// Saves the experience as a project on the recent list and starts the player, which opens its
    /// welcome menu. Returns the project's path, its item's id there.
    /// </summary>
    private static string StartWithSavedProject(string root, out Guid identifier)
    {
        Experience experience = Singleton<Experience>.Instance;
        string path = Path.Combine(root, "presentation.vrx");
        experience.FilePath = path;
        ExperienceSerializer.SaveExperience(experience);
        identifier = experience.MetaData.Identifier;
        Singleton<ExperienceManager>.Instance.AddSavedVRX(path);
        Host.Scenes.RegisterAll();
        SceneManager.LoadScene(Host.Scenes.PlayerStart);
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerWelcome");
        Engine.Step();
        return path;
    }

    /// <summary>A free port that the program's port field (a short) holds: below 32768, where the system's own ephemeral ports begin.</summary>
    private static int FreeTcpPort()
    {
        System.Random random = new System.Random();
        while (true)
        {
            int port = random.Next(20000, 32768);
            try
            {
                TcpListener probe = new TcpListener(IPAddress.Any, port);
                probe.Start();
                probe.Stop();
                return port;
            }
            catch (SocketException)
            {
            }
        }
    }
}
