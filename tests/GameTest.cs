using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new run of the game, on services of its own, driven by the start's commands.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_SERVICES_DIR", folder);
        World.Boot();
    }

    protected static string Run(params string[] commands)
    {
        string screen = null;
        foreach (string command in commands)
            screen = Program.Run(command);
        return screen;
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
}
