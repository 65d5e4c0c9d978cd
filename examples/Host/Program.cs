/*
 * Reads the host's options, optionally points the program at a data root, registers the scenes,
 * loads the first one and runs frames paced to the wall clock until the program quits or a frame
 * limit is hit. It prints a summary line and returns 0 after a run without script exceptions or
 * after help, 1 after a run with any script exception, and 2 for a bad option.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Starts the program as the engine would: registers the scenes, loads the first one and runs
    /// frames in real time until Application.Quit or the given frame count.
    /// </summary>
    public static class Program
    {
        const string Usage =
            "Usage: Host [--start player|editor] [--scene <first scene>] [--root <folder>] [--frames <count>]\n" +
            "  --start   player (default): scene " + Scenes.PlayerStart + "; editor: scene " + Scenes.EditorStart + "\n" +
            "  --scene   a scene to start in instead, e.g. Welcome, WorldEdit, Edit, PlayerWelcome\n" +
            "  --root    the folder under which the program's Data, Persistent and Cache folders lie\n" +
            "  --frames  stop after this many frames (60 a second); without it, run until the program quits\n" +
            "Other arguments are left to the program (e.g. -PhotoWizard <list file>).";

        public static int Main(string[] args)
        {
            // Defaults: the player's start scene, the engine's own data folder, and 0 frames,
            // which means no limit.
            string firstScene = Scenes.PlayerStart;
            string root = null;
            int frames = 0;
            for (int i = 0; i < args.Length; i++)
            {
                string option = args[i];
                if (option == "--help" || option == "-h")
                {
                    Console.WriteLine(Usage);
                    return 0;
                }
                // Unknown arguments are skipped without consuming a following value, so the
                // program's own arguments pass through untouched.
                if (option != "--start" && option != "--scene" && option != "--root" && option != "--frames")
                    continue;
                // A known option given as the last argument has no value to read.
                if (i + 1 >= args.Length)
                    return Fail(option + " needs a value.");
                // The pre-increment consumes the value so that the loop does not read it as an
                // option.
                string value = args[++i];
                // The last else-branch below is --frames; 0 is accepted and means no limit, while
                // a negative or non-numeric value fails.
                if (option == "--start")
                {
                    if (value == "player")
                        firstScene = Scenes.PlayerStart;
                    else if (value == "editor")
                        firstScene = Scenes.EditorStart;
                    else
                        return Fail("--start is player or editor.");
                }
                else if (option == "--scene")
                    firstScene = value;
                else if (option == "--root")
                    root = Path.GetFullPath(value);
                else if (!int.TryParse(value, out frames) || frames < 0)
                    return Fail("--frames is a whole number.");
            }

            // The root is created and published in the environment before any scene registers or
            // loads.
            if (root != null)
            {
                Directory.CreateDirectory(root);
                Environment.SetEnvironmentVariable(Application.RootVariable, root);
            }
            Console.WriteLine("Host: first scene " + firstScene + ", data under " + Path.GetDirectoryName(Application.dataPath)
                + (frames > 0 ? ", at most " + frames + " frames" : ", until the program quits"));

            Scenes.RegisterAll();
            // Subscribed before LoadScene so that the first scene's load is printed too.
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Host: scene " + scene.name + " loaded");
            SceneManager.LoadScene(firstScene);
            int run = Run(frames);

            Console.WriteLine("Host: " + (Engine.QuitRequested ? "the program quit" : "frame count reached") + " after " + run
                + " frames in scene " + SceneManager.GetActiveScene().name + "; " + Engine.Exceptions.Count + " script exception(s).");
            // Any script exception caught by the engine turns the run into a failure.
            return Engine.Exceptions.Count == 0 ? 0 : 1;
        }

        /// <summary>Runs frames at the engine's pace (Engine.FrameSeconds each), so that real-time work such as downloads keeps step with the program's clock.</summary>
        static int Run(int maxFrames)
        {
            Stopwatch clock = Stopwatch.StartNew();
            int frames = 0;
            // A maxFrames of 0 or less runs until QuitRequested is set.
            while (!Engine.QuitRequested && (maxFrames <= 0 || frames < maxFrames))
            {
                Engine.Step();
                frames++;
                // The due time is measured from the start, not per frame, so a slow frame is
                // caught up: with FrameSeconds at 1/60, frame 3 is due at 50 ms; at 40 ms elapsed
                // the loop sleeps 10 ms, at 60 ms it does not sleep.
                TimeSpan due = TimeSpan.FromSeconds(frames * (double)Engine.FrameSeconds);
                if (due > clock.Elapsed)
                    Thread.Sleep(due - clock.Elapsed);
            }
            return frames;
        }

        /// <summary>
        /// Exit code 2 keeps usage errors apart from the 1 returned for script exceptions.
        /// </summary>
        static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
