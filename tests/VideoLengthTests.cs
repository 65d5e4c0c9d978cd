using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A video file opened in the player from its start menu: VideoPlayerManager plays it through
/// Player_MPMPVideoPlayer for the file's own length, then rewinds it, paused.
/// </summary>
public class VideoLengthTests
{
    private Player_MPMPVideoPlayer _player;

    /// <summary>Makes a 2-second MP4 with ffmpeg, starts the player and opens the file; returns once it plays.</summary>
    private void OpenTwoSecondVideo(string root)
    {
        string path = TestEnv.Video(Path.Combine(root, "clip.mp4"), 2);

        Host.Scenes.RegisterAll();
        SceneManager.LoadScene(Host.Scenes.PlayerStart);
        StepUntil(() => SceneManager.GetActiveScene().name == "PlayerWelcome");
        UnityEngine.Object.FindObjectOfType<WelcomePlayerSceneManager>().OpenMediaFile(Singleton<FileManager>.Instance.GetVRMediaFileFromPath(path));
        StepUntil(() => (_player = UnityEngine.Object.FindObjectOfType<Player_MPMPVideoPlayer>()) != null);
        StepUntil(() => _player.CurrentPlayState == PlayMachine.PlayState.Playing);
    }

    /// <summary>Runs frames until the condition holds; returns the seconds of play time it took.</summary>
    private static float StepUntil(Func<bool> condition)
    {
        float start = Time.time;
        for (int i = 0; i < 3000 && !condition(); i++)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
        Assert.True(condition(), "condition not reached; exceptions: " + string.Join(" | ", Engine.Exceptions));
        return Time.time - start;
    }

    [Fact]
    public void VideoPlaysForItsLengthThenRewinds()
    {
        OpenTwoSecondVideo(TestEnv.Fresh());

        float seconds = StepUntil(() => _player.CurrentPlayState == PlayMachine.PlayState.Pausing);

        Assert.Equal(2.0, _player.Enrichment.Clip.SourceDuration, 3);
        Assert.InRange(seconds, 1.9f, 2.1f);
        Assert.Equal(0.0, _player.ActualPosition, 3);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SeekOnTheRingPlaysOnFromThere()
    {
        OpenTwoSecondVideo(TestEnv.Fresh());
        StepUntil(() => _player.ActualPosition >= 0.5);

        // Three quarters round the ring from its start, which the controller turns 22.5° back.
        UnityEngine.Object.FindObjectOfType<PlaySceneControl>().LastBorderSphereHitPoint = new Vector2(-0.9239f, -0.3827f);
        Singleton<PlaySceneManager>.Instance.SeekPlayer();
        StepUntil(() => _player.ActualPosition >= 1.5);
        float seconds = StepUntil(() => _player.CurrentPlayState == PlayMachine.PlayState.Pausing);

        Assert.InRange(seconds, 0.4f, 0.6f);
        Assert.Equal(0.0, _player.ActualPosition, 3);
        Assert.Empty(Engine.Exceptions);
    }
}
