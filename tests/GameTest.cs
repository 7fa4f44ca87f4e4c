using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Services.Relay;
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
        Assert.StartsWith("Scene:", screen);
        return screen;
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            World.Frame();
    }

    /// <summary>
    /// Hosts a game; a second copy joins the host's relay before the start when asked.
    /// </summary>
    protected static string Host(bool secondPlayer = false)
    {
        Run("click CreateGame");
        if (secondPlayer)
            JoinRelay();
        return Run("click StartGame");
    }

    /// <summary>
    /// What a second running copy does once it has the join code from the lobby.
    /// </summary>
    protected static void JoinRelay()
    {
        RelayService.Instance.JoinAllocationAsync(LobbyManager.Instance.CurrentLobby.Data["RelayJoinCode"].Value).Wait();
        Frames(1);
    }

    protected static GameObject PlayerOf(ulong clientId) =>
        UnityEngine.Object.FindObjectsByType<Health>().First(h => h.OwnerClientId == clientId).gameObject;

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

    protected static string Printed(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
