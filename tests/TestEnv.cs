using System;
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
}
