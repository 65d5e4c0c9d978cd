/*
 * Each test fills the Experience singleton with rooms from AddRoom, then StartPlayer saves it as
 * autoplay.vrx and loads the player's start scene, so all rooms and settings must be in place
 * before that call. The engine is then stepped until a room or enrichment player reaches the
 * wanted play state, and its players and their components are checked. PlayerOf finds a room's
 * player of a given type by scanning every enrichment and keeping one that sits in a container of
 * that room, matching AddRoom's one-container-per-medium layout. Every test ends by asserting that
 * the engine recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The experience player from the player's start: an autoplay.vrx that the program's serializer
/// wrote opens in the play scene, whose content the host's scenes hold; the room's StateMachine
/// drives the PlayMachine of each enrichment player through the engine's frames.
/// </summary>
public class PlayerTests
{
    [Fact]
    public void RoomWithPictureAndAudioLoadsAndPlays()
    {
        string root = TestEnv.Fresh();
        Guid room = AddRoom(root, eFinalRoomAction.ActionStop);
        // A video that can't be read fails to load, and the room plays without it.
        string brokenVideo = Path.Combine(root, "broken.mp4");
        // 64 zero bytes make a video file the player can't read; the room is still expected to
        // reach Playing.
        File.WriteAllBytes(brokenVideo, new byte[64]);
        Guid videoContainer = Singleton<Experience>.Instance.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
        Singleton<Experience>.Instance.AddEnrichmentToContainer(videoContainer, new MPMPVideoPlayerEnrichment { MediaPath = brokenVideo }, Guid.Empty);
        StartPlayer(root);

        Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
        TestEnv.StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
        // After Playing is reached, 30 more frames let the position advance into the 0.4 to 1.0
        // range asserted below.
        TestEnv.Step(30);

        Player_Audio audio = PlayerOf<Player_Audio>(room);
        Player_Picture picture = PlayerOf<Player_Picture>(room);
        Assert.Equal(PlayMachine.PlayState.Playing, audio.CurrentPlayState);
        Assert.Equal(PlayMachine.PlayState.Playing, picture.CurrentPlayState);
        Assert.NotNull(picture.Material.mainTexture);
        Assert.True(audio.GetComponent<uAudio.uAudioPlayer>().IsPlaying);
        Assert.InRange(roomPlayer.ActualPosition, 0.4, 1.0);
        // The duration is expected to equal the 2-second MP3's, the broken video adding no length.
        Assert.Equal(2.0, roomPlayer.Duration, 1);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseAndSeekReachEveryPlayerOfTheRoom()
    {
        string root = TestEnv.Fresh();
        Guid room = AddRoom(root, eFinalRoomAction.ActionStop);
        StartPlayer(root);
        Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
        TestEnv.StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
        Player_Audio audio = PlayerOf<Player_Audio>(room);
        Player_Picture picture = PlayerOf<Player_Picture>(room);

        // The play controller's button.
        ControllerManager.Instance.GetItem("BTN_PLAYPAUSE").OnClick.Invoke();
        TestEnv.StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Pausing);
        Assert.Equal(PlayMachine.PlayState.Pausing, audio.CurrentPlayState);
        Assert.Equal(PlayMachine.PlayState.Pausing, picture.CurrentPlayState);
        Assert.False(audio.GetComponent<uAudio.uAudioPlayer>().IsPlaying);

        // Seeking with PlayState.Undefined is expected to leave the paused room paused, as the
        // asserts below check.
        Singleton<Experience>.Instance.Seek(room, 1.5, PlayMachine.PlayState.Undefined);
        TestEnv.StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Pausing);
        // The seek position reaches both the room and its audio player, to three decimal places.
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
        StartPlayer(root);
        Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
        bool completed = false;
        // The completion listener is attached before any stepping so the end of the first pass
        // can't be missed.
        roomPlayer.AddOnPlaybackCompleted(() => completed = true);

        TestEnv.StepUntil(() => completed);
        TestEnv.StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
        // After completing, the looping room is expected back near its start, within the first
        // half second.
        Assert.InRange(roomPlayer.ActualPosition, 0.0, 0.5);
        Assert.True(PlayerOf<Player_Audio>(room).GetComponent<uAudio.uAudioPlayer>().IsPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RoomEndOpensTheNextRoom()
    {
        string root = TestEnv.Fresh();
        // The first room also holds a 3-second video, so it ends with the video.
        Guid first = AddRoom(root, eFinalRoomAction.ActionNextRoom, 3);
        Guid second = AddRoom(root, eFinalRoomAction.ActionStop);
        StartPlayer(root);
        Player_Room firstPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(first);
        bool completed = false;
        firstPlayer.AddOnPlaybackCompleted(() => completed = true);
        TestEnv.StepUntil(() => completed);
        Assert.Equal(3.0, firstPlayer.Duration, 1);
        Assert.Equal(3.0, PlayerOf<Player_MPMPVideoPlayer>(first).ActualPosition, 1);
        // The second room has no player until the room change loads it.
        Assert.Null(Singleton<Experience>.Instance.GetEnrichmentPlayer(second));

        // The fade's clip runs the room change: its middle loads the next room, its end plays it.
        TestEnv.StepUntil(() => Singleton<Experience>.Instance.GetEnrichmentPlayer(second) != null);
        Player_Room secondPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(second);
        TestEnv.StepUntil(() => secondPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);

        // The first room's GameObject, named by its Guid, is gone once the second plays.
        Assert.Null(GameObject.Find(first.ToString()));
        Assert.True(PlayerOf<Player_Audio>(second).GetComponent<uAudio.uAudioPlayer>().IsPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void HoveringAnEnrichmentShowsItsControls()
    {
        string root = TestEnv.Fresh();
        Experience experience = Singleton<Experience>.Instance;
        Guid room = AddRoom(root, eFinalRoomAction.ActionStop, 5);
        // This covers every enrichment, rooms and containers included: only the picture gets a URL
        // click action, and player controls and autoplay are turned on for the video and off for
        // everything else.
        foreach (Guid id in experience.EnumerateAllEnrichments())
        {
            IEnrichmentProps enrichment = experience.GetEnrichment(id);
            if (enrichment.Type == MediaType.Picture)
            {
                enrichment.ClickAction = ClickAction.URL;
                enrichment.ClickActionURL = "https://example.org/tour";
            }
            enrichment.ShowPlayerControls = enrichment.IsAutoplay = enrichment.Type == MediaType.Video;
        }
        StartPlayer(root);
        Player_MPMPVideoPlayer video = PlayerOf<Player_MPMPVideoPlayer>(room);
        TestEnv.StepUntil(() => video.CurrentPlayState == PlayMachine.PlayState.Playing);
        EnrichmentControlsManager[] controls = UnityEngine.Object.FindObjectsOfType<EnrichmentControlsManager>();
        // The two managers are told apart by their Type: one for the picture's click action, one
        // for the video.
        EnrichmentControlsManager link = Array.Find(controls, c => c.Type == EnrichmentControlsManager.ManagerType.ClickAction);
        EnrichmentControlsManager player = Array.Find(controls, c => c.Type == EnrichmentControlsManager.ManagerType.Video);

        // The picture's hover area shows the link button, whose press opens the address.
        Assert.False(link.LinkButtonGameObject.activeSelf);
        link.InputItem.OnEnter.Invoke();
        Assert.True(link.LinkButtonGameObject.activeSelf);
        // The link press is checked through what it writes to the console; the writer is restored
        // in finally so later output still reaches the real console.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { link.LinkButtonGameObject.GetComponent<InputItem>().OnDown.Invoke(); }
        finally { Console.SetOut(console); }
        Assert.Contains("OpenURL: https://example.org/tour", log.ToString());

        // The playing video's shows pause, which pauses it and brings play.
        player.InputItem.OnEnter.Invoke();
        Assert.True(player.PauseButtonGameObject.activeSelf);
        // The pause button is pressed through OnClick, while the link button above responds to
        // OnDown.
        player.PauseButtonGameObject.GetComponent<InputItem>().OnClick.Invoke();
        TestEnv.StepUntil(() => video.CurrentPlayState == PlayMachine.PlayState.Pausing);
        Assert.True(player.PlayButtonGameObject.activeSelf);
        Assert.False(player.PauseButtonGameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A room with a container holding a picture and one holding a 2-second MP3, and one holding a
    /// video of the given length that ffmpeg makes.
    /// </summary>
    private static Guid AddRoom(string root, eFinalRoomAction finalRoomAction, int videoSeconds = 0)
    {
        Experience experience = Singleton<Experience>.Instance;
        Guid room = experience.CreateNewRoom(Guid.Empty);
        ((IRoomProps)experience.GetEnrichment(room)).FinalRoomAction = finalRoomAction;

        // Media files are named by the room's Guid, so several rooms can share one root folder.
        string picturePath = Path.Combine(root, room + ".jpg");
        Texture2D texture = new Texture2D(64, 32);
        File.WriteAllBytes(picturePath, texture.EncodeToJPG());
        Guid pictureContainer = experience.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
        experience.AddEnrichmentToContainer(pictureContainer, new PictureEnrichment { MediaPath = picturePath }, Guid.Empty);

        string audioPath = Path.Combine(root, room + ".mp3");
        // Mp3(2.0) gives 76 frames, 31692 bytes.
        File.WriteAllBytes(audioPath, Mp3(2.0));
        Guid audioContainer = experience.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
        experience.AddEnrichmentToContainer(audioContainer, new AudioEnrichment { MediaPath = audioPath }, Guid.Empty);

        // With the default of 0 no video container is added, leaving the picture and audio
        // containers only.
        if (videoSeconds > 0)
        {
            string videoPath = TestEnv.Video(Path.Combine(root, room + ".mp4"), videoSeconds);
            Guid videoContainer = experience.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
            experience.AddEnrichmentToContainer(videoContainer, new MPMPVideoPlayerEnrichment { MediaPath = videoPath }, Guid.Empty);
        }
        return room;
    }

    /// <summary>
    /// Saves the experience as the player's autoplay.vrx and starts the player as the host does;
    /// its start check opens the play scene with that file.
    /// </summary>
    private static void StartPlayer(string root)
    {
        // The streaming assets folder may not exist in a fresh environment, and the save needs it.
        Directory.CreateDirectory(Application.streamingAssetsPath);
        Singleton<Experience>.Instance.FilePath = Path.Combine(Application.streamingAssetsPath, "autoplay.vrx");
        ExperienceSerializer.SaveExperience(Singleton<Experience>.Instance);
        Host.Scenes.RegisterAll();
        SceneManager.LoadScene(Host.Scenes.PlayerStart);
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerPlay");
        // The play scene is active before its first room is loaded, so the test also waits for
        // that room's player.
        TestEnv.StepUntil(() => Singleton<Experience>.Instance.GetEnrichmentPlayer(Singleton<Experience>.Instance.GetFirstRoomID()) != null);
    }

    /// <summary>
    /// Returns the first match in enumeration order, or null when the room holds no player of that
    /// type.
    /// </summary>
    private static T PlayerOf<T>(Guid room) where T : Player_Enrichment
    {
        foreach (Guid id in Singleton<Experience>.Instance.EnumerateAllEnrichments())
        {
            T player = Singleton<Experience>.Instance.GetEnrichmentPlayer(id) as T;
            // The as-cast skips players of other types, so one scan serves any player type.
            if (player != null && IsIn(room, id))
                return player;
        }
        return null;
    }

    private static bool IsIn(Guid room, Guid enrichment)
    {
        // Only two levels are searched, room to container to enrichment, which is how AddRoom
        // nests every medium.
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
        // For 2.0 s: 2.0 × 128000 / 8 = 32000 bytes, / 417 = 76.7, truncated to 76 frames, so the
        // data is a little short of the length asked for.
        int frames = (int)(seconds * 128000 / 8 / 417);
        byte[] data = new byte[frames * 417];
        for (int i = 0; i < frames; i++)
        {
            // Only the first four bytes of each 417-byte frame are set; the rest stay zero.
            data[i * 417] = 0xFF;
            data[i * 417 + 1] = 0xFB;
            data[i * 417 + 2] = 0x90;
            data[i * 417 + 3] = 0x00;
        }
        return data;
    }
}
