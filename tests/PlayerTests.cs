using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The experience player: VRXPlayerManager builds a room from the experience, and the room's
/// StateMachine drives the PlayMachine of each enrichment player through the engine's frames.
/// </summary>
public class PlayerTests
{
    [Fact]
    public void RoomWithPictureAndAudioLoadsAndPlays()
    {
        string root = TestEnv.Fresh();
        Guid room = AddRoom(root, eFinalRoomAction.ActionStop);
        StartPlayer();

        Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
        StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
        Step(30);

        Player_Audio audio = PlayerOf<Player_Audio>(room);
        Player_Picture picture = PlayerOf<Player_Picture>(room);
        Assert.Equal(PlayMachine.PlayState.Playing, audio.CurrentPlayState);
        Assert.Equal(PlayMachine.PlayState.Playing, picture.CurrentPlayState);
        Assert.NotNull(picture.Material.mainTexture);
        Assert.True(audio.GetComponent<uAudio.uAudioPlayer>().IsPlaying);
        Assert.InRange(roomPlayer.ActualPosition, 0.4, 1.0);
        Assert.Equal(2.0, roomPlayer.Duration, 1);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseAndSeekReachEveryPlayerOfTheRoom()
    {
        string root = TestEnv.Fresh();
        Guid room = AddRoom(root, eFinalRoomAction.ActionStop);
        VRXPlayerManager player = StartPlayer();
        Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
        StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
        Player_Audio audio = PlayerOf<Player_Audio>(room);
        Player_Picture picture = PlayerOf<Player_Picture>(room);

        player.PlayOrPausePlayer();
        StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Pausing);
        Assert.Equal(PlayMachine.PlayState.Pausing, audio.CurrentPlayState);
        Assert.Equal(PlayMachine.PlayState.Pausing, picture.CurrentPlayState);
        Assert.False(audio.GetComponent<uAudio.uAudioPlayer>().IsPlaying);

        Singleton<Experience>.Instance.Seek(room, 1.5, PlayMachine.PlayState.Undefined);
        StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Pausing);
        Assert.Equal(1.5, roomPlayer.ActualPosition, 3);
        Assert.Equal(1.5, audio.ActualPosition, 3);
        Assert.Equal(PlayMachine.PlayState.Pausing, audio.CurrentPlayState);
        Assert.Equal(PlayMachine.PlayState.Pausing, picture.CurrentPlayState);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LoopingRoomSeeksToTheStartAndPlaysOn()
    {
        string root = TestEnv.Fresh();
        Guid room = AddRoom(root, eFinalRoomAction.ActionLoop);
        StartPlayer();
        Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
        bool completed = false;
        roomPlayer.AddOnPlaybackCompleted(() => completed = true);

        StepUntil(() => completed);
        StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
        Assert.InRange(roomPlayer.ActualPosition, 0.0, 0.5);
        Assert.True(PlayerOf<Player_Audio>(room).GetComponent<uAudio.uAudioPlayer>().IsPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RoomEndOpensTheNextRoom()
    {
        string root = TestEnv.Fresh();
        Guid first = AddRoom(root, eFinalRoomAction.ActionNextRoom);
        Guid second = AddRoom(root, eFinalRoomAction.ActionStop);
        // The fade the room change runs; its clip's events are the animation's part.
        GameObject fadeObject = new GameObject("BWFade");
        BWFadeTransition fade = fadeObject.AddComponent<BWFadeTransition>();
        fade.Animation = fadeObject.AddComponent<Animation>();
        StartPlayer();
        Player_Room firstPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(first);
        StepUntil(() => firstPlayer.CurrentPlayState == PlayMachine.PlayState.PlaybackCompleted);
        Assert.Null(Singleton<Experience>.Instance.GetEnrichmentPlayer(second));

        fade.OnTransitionStart();
        fade.OnTransitionMid();
        Player_Room secondPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(second);
        Assert.NotNull(secondPlayer);
        StepUntil(() => secondPlayer.CurrentPlayState == PlayMachine.PlayState.Loaded);
        Step(10);
        fade.OnTransitionEnd();
        StepUntil(() => secondPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);

        Assert.Null(GameObject.Find(first.ToString()));
        Assert.True(PlayerOf<Player_Audio>(second).GetComponent<uAudio.uAudioPlayer>().IsPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A room with a container holding a picture and one holding a 2-second MP3.
    /// </summary>
    private static Guid AddRoom(string root, eFinalRoomAction finalRoomAction)
    {
        Experience experience = Singleton<Experience>.Instance;
        Guid room = experience.CreateNewRoom(Guid.Empty);
        ((IRoomProps)experience.GetEnrichment(room)).FinalRoomAction = finalRoomAction;

        string picturePath = Path.Combine(root, room + ".jpg");
        Texture2D texture = new Texture2D(64, 32);
        File.WriteAllBytes(picturePath, texture.EncodeToJPG());
        Guid pictureContainer = experience.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
        experience.AddEnrichmentToContainer(pictureContainer, new PictureEnrichment { MediaPath = picturePath }, Guid.Empty);

        string audioPath = Path.Combine(root, room + ".mp3");
        File.WriteAllBytes(audioPath, Mp3(2.0));
        Guid audioContainer = experience.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
        experience.AddEnrichmentToContainer(audioContainer, new AudioEnrichment { MediaPath = audioPath }, Guid.Empty);
        return room;
    }

    /// <summary>
    /// Loads the play scene, then starts the experience player in it.
    /// </summary>
    private static VRXPlayerManager StartPlayer()
    {
        VRXPlayerManager player = new VRXPlayerManager();
        UnityEngine.SceneManagement.SceneManager.RegisterScene("PlayerPlay", () => BuildPlayScene(player));
        UnityEngine.SceneManagement.SceneManager.LoadScene("PlayerPlay");
        Engine.Step();
        player.InitPlayer(null, null);
        return player;
    }

    /// <summary>
    /// The play scene's content that the player uses: its templates, its canvas and the play
    /// controller, handed to the player as PlaySceneManager does.
    /// </summary>
    private static void BuildPlayScene(VRXPlayerManager player)
    {
        GameObject templates = new GameObject("Templates");
        templates.SetActive(false);
        Dictionary<string, GameObject> templateList = new Dictionary<string, GameObject>();
        foreach (string name in new[] { "EnrichmentRoom", "EnrichmentTransparentSphere", "PermanentPlayer" })
            templateList[name] = Template(templates, name);
        new GameObject("ChildContainer").transform.SetParent(Template(templateList, templates, "EnrichmentContainer").transform);
        GameObject picture = Template(templateList, templates, "PictureEnrichment");
        picture.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
        GameObject playAt = new GameObject("PlayAtPosition");
        playAt.AddComponent<AudioSource>();
        playAt.transform.SetParent(Template(templateList, templates, "AudioEnrichment").transform);
        Singleton<Experience>.Instance.SetTemplateList(templateList);

        Dictionary<string, GameObject> guiComponents = new Dictionary<string, GameObject>();
        foreach (string name in new[] { PlaySceneManager.CameraContainerName, PlaySceneManager.MainCameraLeftName, PlaySceneManager.MainCameraRightName,
            PlaySceneManager.FullPlayerName, PlaySceneManager.FullPlayerLeftName, PlaySceneManager.FullPlayerRightName, PlaySceneManager.HalfPlayerName,
            PlaySceneManager.HalfPlayerLeftName, PlaySceneManager.HalfPlayerRightName, PlaySceneManager.FlatPlayerName, PlaySceneManager.FlatPlayerLeftName,
            PlaySceneManager.FlatPlayerRightName, PlaySceneManager.TemplateContainerName })
            guiComponents[name] = null;
        guiComponents[PlaySceneManager.GuiCanvas] = new GameObject(PlaySceneManager.GuiCanvas);

        // The play controller prefab: the ring's parts, its icon and the sub-buttons' background.
        GameObject controlObject = new GameObject("BTN_PLAYPAUSE");
        foreach (string name in new[] { "InnerSphere", "InnerSphere2", "BorderSphere", "ActiveSphere", "LeftSeparator", "RightSeparator", "ButtonDescription", "ButtonDescription2", "ButtonSubDescription" })
            new GameObject(name).transform.SetParent(controlObject.transform);
        GameObject icon = new GameObject("Icon");
        icon.AddComponent<UnityEngine.UI.RawImage>();
        icon.transform.SetParent(controlObject.transform);
        GameObject subButtons = new GameObject("ActiveSphereButtonBackground");
        subButtons.AddComponent<UnityEngine.UI.Image>();
        subButtons.transform.SetParent(controlObject.transform);
        PlaySceneControl control = controlObject.AddComponent<PlaySceneControl>();
        control.Init("ic_quaderen_pause");
        player.PlaySceneController = control;
        player.SetGameObjects(guiComponents);
    }

    private static GameObject Template(GameObject templates, string name)
    {
        GameObject template = new GameObject(name);
        template.transform.SetParent(templates.transform);
        return template;
    }

    private static GameObject Template(Dictionary<string, GameObject> list, GameObject templates, string name)
    {
        return list[name] = Template(templates, name);
    }

    private static T PlayerOf<T>(Guid room) where T : Player_Enrichment
    {
        foreach (Guid id in Singleton<Experience>.Instance.EnumerateAllEnrichments())
        {
            T player = Singleton<Experience>.Instance.GetEnrichmentPlayer(id) as T;
            if (player != null && IsIn(room, id))
                return player;
        }
        return null;
    }

    private static bool IsIn(Guid room, Guid enrichment)
    {
        foreach (Guid container in Singleton<Experience>.Instance.EnumerateEnrichments(room))
        {
            if (Singleton<Experience>.Instance.EnumerateEnrichments(container).Contains(enrichment))
                return true;
        }
        return false;
    }

    /// <summary>
    /// MPEG-1 layer III frames at 128 kbit/s and 44.1 kHz: 417 bytes, each a header and silence.
    /// </summary>
    private static byte[] Mp3(double seconds)
    {
        int frames = (int)(seconds * 128000 / 8 / 417);
        byte[] data = new byte[frames * 417];
        for (int i = 0; i < frames; i++)
        {
            data[i * 417] = 0xFF;
            data[i * 417 + 1] = 0xFB;
            data[i * 417 + 2] = 0x90;
            data[i * 417 + 3] = 0x00;
        }
        return data;
    }

    private static void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
            Engine.Step();
    }

    /// <summary>
    /// Runs frames until the condition holds; picture loading and the audio's seek settle in real
    /// time, so each frame also lets a millisecond pass.
    /// </summary>
    private static void StepUntil(Func<bool> condition)
    {
        for (int i = 0; i < 3000 && !condition(); i++)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
        Assert.True(condition(), "condition not reached; exceptions: " + string.Join(" | ", Engine.Exceptions));
    }
}
