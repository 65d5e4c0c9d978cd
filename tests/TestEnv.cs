using System;
using System.Diagnostics;
using System.IO;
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
}
