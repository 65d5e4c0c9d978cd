/*
 * Tests that open an experience by web address from the player's welcome menu. One test saves a
 * picture room as a .vrx file inside a site folder and serves that folder on loopback from a
 * background task. It then clicks the address's recent-list item and waits until the room plays.
 * The other test uses a port where nothing listens and expects the player to fall back to the
 * welcome menu with the item still listed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// An experience opened by its address from the player's welcome menu: the address's item on the
/// recent list opens the StreamingAssets/autoplay.vrx beside the page, served on loopback.
/// </summary>
public class WebExperienceTests
{
    [Fact]
    public void ServedAddressPlaysItsFirstRoom()
    {
        string root = TestEnv.Fresh();
        string site = Path.Combine(root, "site");
        Directory.CreateDirectory(Path.Combine(site, "StreamingAssets"));
        Experience experience = Singleton<Experience>.Instance;
        Guid room = TestEnv.PictureRoom(root);
        // The path is set before saving so the file lands where the served page's StreamingAssets
        // address resolves.
        experience.FilePath = Path.Combine(site, "StreamingAssets", "autoplay.vrx");
        ExperienceSerializer.SaveExperience(experience);

        // Binding to port 0 lets the system pick an unused port, which the probe reports and then
        // releases for the listener.
        int port = FreePort();
        using (HttpListener server = new HttpListener())
        {
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // GetContext blocks, so serving runs on a pool thread; leaving the using block
            // disposes the listener and ends that loop.
            Task.Run(() => Serve(server, site));
            OpenAddress("http://127.0.0.1:" + port + "/index.html");

            // Each wait needs the one before it: the play scene, then the room's player, then its
            // Playing state.
            TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerPlay");
            TestEnv.StepUntil(() => Singleton<Experience>.Instance.GetEnrichmentPlayer(room) != null);
            Player_Room roomPlayer = (Player_Room)Singleton<Experience>.Instance.GetEnrichmentPlayer(room);
            TestEnv.StepUntil(() => roomPlayer.CurrentPlayState == PlayMachine.PlayState.Playing);
            ExperienceManager.UserExperience recent = Singleton<ExperienceManager>.Instance.GetUserExperiences()[0];
            // The recent entry records the .vrx address beside the page, not the index.html that
            // was opened.
            Assert.Equal("http://127.0.0.1:" + port + "/StreamingAssets/autoplay.vrx", recent.Path);
            Assert.True(recent.IsUrl);
            Assert.Empty(Engine.Exceptions);
        }
    }

    [Fact]
    public void UnservedAddressGoesBackToTheWelcomeMenu()
    {
        TestEnv.Fresh();
        // Nothing is started on this port, so the request fails.
        string url = "http://127.0.0.1:" + FreePort() + "/index.html";
        OpenAddress(url);

        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerPlay");
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerWelcome");
        // One more frame after the scene switch before looking up the menu's objects.
        Engine.Step();
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<WelcomePlayerSceneManager>());
        Assert.True(Singleton<ControllerManager>.Instance.gameObject.activeInHierarchy);
        // Items are keyed by Path.GetFullPath of the address, the same key OpenAddress clicks.
        Assert.NotNull(ControllerManager.Instance.GetItem(Path.GetFullPath(url)));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>Puts the address on the recent list, starts the player and clicks the address's item in the welcome menu.</summary>
    private static void OpenAddress(string url)
    {
        Singleton<ExperienceManager>.Instance.AddURLVrx(url, null);
        Host.Scenes.RegisterAll();
        SceneManager.LoadScene(Host.Scenes.PlayerStart);
        TestEnv.StepUntil(() => SceneManager.GetActiveScene().name == "PlayerWelcome");
        Engine.Step();
        ControllerManager.Instance.GetItem(Path.GetFullPath(url)).OnClick.Invoke();
    }

    /// <summary>Answers each request with the file under the site folder that its path names, 404 where there is none.</summary>
    private static void Serve(HttpListener server, string site)
    {
        // These catches end the loop quietly once the listener is stopped or disposed.
        try
        {
            while (true)
            {
                HttpListenerContext context = server.GetContext();
                // The leading slash is trimmed because Path.Combine drops the site folder when its
                // second part is rooted, so "/StreamingAssets/autoplay.vrx" maps to
                // site/StreamingAssets/autoplay.vrx.
                string file = Path.Combine(site, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] data = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                else
                {
                    // A missing file gets a 404 with an empty body.
                    context.Response.StatusCode = 404;
                }
                // Closing sends the response and frees the context for the next request.
                context.Response.Close();
            }
        }
        catch (HttpListenerException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
