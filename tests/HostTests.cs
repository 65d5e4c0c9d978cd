using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start as the host runs it: its scene registrations, the player's first scene, frames.</summary>
public class HostTests
{
    [Fact]
    public void PlayerStartPassesItsCheckAndOpensTheWelcomeMenu()
    {
        // Two projects the program saved are on its recent list (Persistent/experiences.vr).
        string root = TestEnv.Fresh();
        string[] tours = { Path.Combine(root, "Hall.vrx"), Path.Combine(root, "Garden.vrx") };
        foreach (string tour in tours)
        {
            Singleton<Experience>.Instance.FilePath = tour;
            ExperienceSerializer.SaveExperience(Singleton<Experience>.Instance);
        }
        Engine.Reset();
        Host.Scenes.RegisterAll();
        SceneManager.LoadScene(Host.Scenes.PlayerStart);

        // The update check fails offline and finishes in real time; then InitCheck moves on.
        for (int i = 0; i < 3000 && SceneManager.GetActiveScene().name != "PlayerWelcome"; i++)
        {
            Engine.Step();
            Thread.Sleep(1);
        }
        Engine.Step();

        Assert.Equal("PlayerWelcome", SceneManager.GetActiveScene().name);
        Assert.NotNull(Object.FindObjectOfType<WelcomePlayerSceneManager>());
        // Its Start placed the controller for the menu it built.
        Assert.Equal(ControllerManager.GetDefaultControllerPosition_World(), Singleton<ControllerManager>.Instance.transform.position);
        Assert.NotNull(ControllerManager.Instance.GetItem(tours[0]));
        Assert.NotNull(ControllerManager.Instance.GetItem(tours[1]));
        Assert.False(Engine.QuitRequested);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void IntroPlaysItsClipAndOpensTheWelcomeMenu()
    {
        TestEnv.Fresh();
        Host.Scenes.RegisterAll();
        SceneManager.LoadScene("Intro");
        for (int i = 0; i < 150; i++)
            Engine.Step();
        Assert.Equal("Intro", SceneManager.GetActiveScene().name);
        for (int i = 0; i < 100 && SceneManager.GetActiveScene().name == "Intro"; i++)
            Engine.Step();
        Assert.Equal("Welcome", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Exceptions);
    }
}
