using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The room-change fade: its clip's events drive TransitionBase, which pauses at the midpoint
/// until the program continues it.
/// </summary>
public class TransitionTests
{
    [Fact]
    public void FadeClipSendsStartMidAndEndAndHoldsAtMid()
    {
        TestEnv.Fresh();
        GameObject fadeObject = new GameObject("BWFade");
        BWFadeTransition fade = fadeObject.AddComponent<BWFadeTransition>();
        fade.Animation = fadeObject.AddComponent<Animation>();
        AnimationClip clip = new AnimationClip { name = "BWFade", length = 1f };
        clip.AddEvent(new AnimationEvent { time = 0f, functionName = "OnTransitionStart" });
        clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnTransitionMid" });
        clip.AddEvent(new AnimationEvent { time = 1f, functionName = "OnTransitionEnd" });
        fade.Animation.AddClip(clip, clip.name);
        fade.Animation.clip = clip;

        var seen = new List<string>();
        var data = new TransitionData { TransitionType = TransitionBase.TransitionType.BWFade };
        data.TransitionStart.AddListener(() => seen.Add("start"));
        data.TransitionMid.AddListener(() => seen.Add("mid"));
        data.TransitionEnd.AddListener(() => seen.Add("end"));
        Assert.Same(fade, TransitionBase.StartTransition(data));

        for (int i = 0; i < 300; i++) Engine.Step();
        Assert.Equal(new[] { "start", "mid" }, seen);
        Assert.True(fade.Animation.isPlaying);

        fade.ContinueTransition();
        Thread.Sleep(60);
        for (int i = 0; i < 300 && seen.Count < 3; i++) Engine.Step();
        Assert.Equal(new[] { "start", "mid", "end" }, seen);
        Assert.False(fade.Animation.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }
}
