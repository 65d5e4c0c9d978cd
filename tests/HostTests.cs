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
        TestEnv.Fresh();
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
        Assert.False(Engine.QuitRequested);
        Assert.Empty(Engine.Exceptions);
    }
}
