using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class StabilizerTests
{
    [Fact]
    public void StabilizationScansThenWritesTheOutputReportingProgress()
    {
        string root = TestEnv.Fresh();
        string clip = TestEnv.Video(Path.Combine(root, "in.mp4"), 1);

        VideoStabilizer stabilizer = new GameObject("Video").AddComponent<VideoStabilizer>();
        int finished = 0, errors = 0;
        uint lastFrame = 0, totalFrames = 0;
        stabilizer.ProgressCallbackDelegate = (user, current, total) => { lastFrame = current; totalFrames = total; return 0; };
        stabilizer.FinishScanAction = () => Interlocked.Increment(ref finished);
        stabilizer.ErrorAction = () => Interlocked.Increment(ref errors);
        stabilizer.MediafilePath = clip;
        stabilizer.StabilizedFilePath = Path.Combine(root, "stabilized");
        Engine.Step();
        stabilizer.StartVideoStabilization();
        // The scan and then the export each report their finish from the worker.
        for (int i = 0; i < 500 && finished < 2 && errors == 0; i++) { Thread.Sleep(10); Engine.Step(); }

        Assert.Empty(Engine.Exceptions);
        Assert.Equal(0, errors);
        Assert.Equal(2, finished);
        Assert.True(totalFrames > 0);
        Assert.Equal(totalFrames, lastFrame);
        Assert.False(stabilizer.StabilizationRunning);
        // The source's extension is added to the output name, as Player_MPMPVideoPlayer reads it back.
        Assert.Equal(File.ReadAllBytes(clip), File.ReadAllBytes(Path.Combine(root, "stabilized.mp4")));

        // A scan after the export, which released the plug-in's context, scans again.
        stabilizer.StartStabilizationScan();
        for (int i = 0; i < 500 && finished < 3 && errors == 0; i++) { Thread.Sleep(10); Engine.Step(); }
        Assert.Equal(0, errors);
        Assert.Equal(3, finished);
    }
}
