using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and a folder of its own for the program's paths, for each test.</summary>
public static class TestEnv
{
    public static string Fresh()
    {
        Engine.Reset();
        string root = Path.Combine(Path.GetTempPath(), "vrx-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable(Application.RootVariable, root);
        return root;
    }

    /// <summary>A 256x128 test-pattern MP4 of the given length, made with ffmpeg.</summary>
    public static string Video(string path, int seconds)
    {
        using (Process ffmpeg = Process.Start("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=size=256x128:rate=10:duration=" + seconds + " -pix_fmt yuv420p \"" + path + "\""))
        {
            ffmpeg.WaitForExit();
            Assert.Equal(0, ffmpeg.ExitCode);
        }
        return path;
    }

    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++)
            Engine.Step();
    }

    /// <summary>Runs frames until the condition holds; picture loading, seeks, sockets and downloads work in real time, so each frame also lets a millisecond pass.</summary>
    public static void StepUntil(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < 20)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
        Assert.True(condition(), "condition not reached; exceptions: " + string.Join(" | ", Engine.Exceptions));
    }

    /// <summary>A new room of the experience with a container holding a picture.</summary>
    public static Guid PictureRoom(string root)
    {
        Experience experience = Singleton<Experience>.Instance;
        Guid room = experience.CreateNewRoom(Guid.Empty);
        string picturePath = Path.Combine(root, room + ".jpg");
        File.WriteAllBytes(picturePath, new Texture2D(64, 32).EncodeToJPG());
        Guid container = experience.AddEnrichmentToRoom(room, new ContainerEnrichment(), Guid.Empty);
        experience.AddEnrichmentToContainer(container, new PictureEnrichment { MediaPath = picturePath }, Guid.Empty);
        return room;
    }
}
