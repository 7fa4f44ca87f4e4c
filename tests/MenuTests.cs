using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Reads the six-character code off the host's screen, then reboots so the following commands
    /// act as a different player joining that lobby.
    /// </summary>
    private static string CreateAndRestart()
    {
        string code = Regex.Match(Run("click CreateGame"), @"Code: (\w{6})").Groups[1].Value;
        World.Boot();
        return code;
    }

    [Fact]
    public void SignsInAnonymouslyAtStart()
    {
        Assert.True(Find<GameManager>().IsSignedIn);
        Assert.NotNull(AuthenticationService.Instance.PlayerId);
    }

    [Fact]
    public void CreateGameHostsAPrivateLobbyHoldingTheRelayCode()
    {
        string screen = Run("click CreateGame");

        Assert.Matches(@"LobbyCode: Code: \w{6}\n", screen);
        Assert.Contains("[StartGame]", screen);
        Assert.True(NetworkManager.Singleton.IsHost);
        var lobby = LobbyService.Instance.GetLobbyAsync(LobbyManager.Instance.CurrentLobby.Id).Result;
        Assert.True(lobby.IsPrivate);
        Assert.NotEmpty(lobby.Data["RelayJoinCode"].Value);
    }

    [Fact]
    public void CreateGameFailureIsShownAndUnlocksTheButtons()
    {
        // GetTempFileName creates a real file, so a services folder under it cannot be created.
        // Every lobby or relay call then fails inside Store, while the earlier sign-in, which
        // never touches the store, still works.
        string blocked = Path.GetTempFileName();
        System.Environment.SetEnvironmentVariable("GAME_SERVICES_DIR", Path.Combine(blocked, "services"));

        Assert.Contains("Status: Failed: ", Run("click CreateGame"));
        // Program.Run is used directly, and the check is only that the Join button no longer
        // reports itself locked after the failed create.
        Assert.DoesNotContain("locked", Program.Run("click JoinGame"));
    }

    [Fact]
    public void JoinByCodeTrimsItAndJoinsTheLobbyAndRelayWithoutStart()
    {
        string code = CreateAndRestart();

        // The code is padded with spaces on both sides, so the join only succeeds if the input is
        // trimmed.
        string screen = Run($"type JoinCode   {code}  ", "click JoinGame");

        Assert.Contains($"LobbyCode: Code: {code}", screen);
        Assert.DoesNotContain("[StartGame]", screen);
        Assert.True(NetworkManager.Singleton.IsClient);
        Assert.Equal(1UL, NetworkManager.Singleton.LocalClientId);
    }

    [Fact]
    public void JoinRefusesAnEmptyCodeAnUnknownCodeAndAFullLobby()
    {
        // An all-blank code is rejected before any service call is made.
        Assert.Contains("Status: Enter a lobby code", Run("type JoinCode   ", "click JoinGame"));
        // A second click goes through: the failure unlocked the button.
        Assert.Contains("Status: Failed: ", Run("type JoinCode NOSUCH", "click JoinGame", "click JoinGame"));

        string code = CreateAndRestart();
        // Each World.Boot signs in a fresh random player, so every pass adds a new member instead
        // of rejoining. The host plus seven joins makes eight players. Joins succeed while
        // Players.Count is below MaxPlayers, so seven successes followed by a failure pins
        // MaxPlayers at 8.
        for (int joined = 1; joined < 8; joined++)
        {
            Assert.Contains("[LeaveLobby]", Run($"type JoinCode {code}", "click JoinGame"));
            World.Boot();
        }
        Assert.Contains("Status: Failed: The lobby is full", Run($"type JoinCode {code}", "click JoinGame"));
    }

    [Fact]
    public void PollingRefreshesThePlayerListEveryTwoSeconds()
    {
        string code = CreateAndRestart();
        Run($"type JoinCode {code}", "click JoinGame");

        // No list is printed after 1.5 seconds, but one appears at 2.0, so the first poll lands on
        // the two-second mark.
        Assert.DoesNotContain("PlayerList", Run("wait 1.5"));
        Assert.Contains("PlayerList: Player 1 (Host) / Player 2\n", Run("wait 0.5"));
    }

    [Fact]
    public void HostHeartbeatsEveryFifteenSeconds()
    {
        Run("click CreateGame");
        // Deleting the lobby behind the host's back makes the next heartbeat's lookup throw. The
        // first heartbeat is therefore what prints the failure, between 14.9 and 15.1 seconds.
        LobbyService.Instance.DeleteLobbyAsync(LobbyManager.Instance.CurrentLobby.Id).Wait();

        Assert.DoesNotContain("Heartbeat failed", Printed(() => Run("wait 14.9")));
        Assert.Contains("Heartbeat failed", Printed(() => Run("wait 0.2")));
    }

    [Fact]
    public void CopyCodePutsTheLobbyCodeOnTheClipboard()
    {
        string screen = Run("click CreateGame", "click CopyCode");

        Assert.Contains($"Clipboard: {LobbyManager.Instance.CurrentLobby.LobbyCode}", screen);
    }

    [Fact]
    public void HostLeavingDeletesTheLobbyAndReloadsTheMenu()
    {
        Run("click CreateGame");
        string id = LobbyManager.Instance.CurrentLobby.Id;

        string screen = Run("click LeaveLobby");

        Assert.Contains("[CreateGame]", screen);
        Assert.False(NetworkManager.Singleton.IsClient);
        Assert.Null(LobbyManager.Instance.CurrentLobby);
        Assert.ThrowsAny<LobbyServiceException>(() => LobbyService.Instance.GetLobbyAsync(id).GetAwaiter().GetResult());
    }

    [Fact]
    public void MemberLeavingRemovesOnlyThatMember()
    {
        string code = CreateAndRestart();
        Run($"type JoinCode {code}", "click JoinGame");
        string id = LobbyManager.Instance.CurrentLobby.Id;

        Run("click LeaveLobby");

        var lobby = LobbyService.Instance.GetLobbyAsync(id).Result;
        // Only the host remains, so leaving removed the member's entry alone.
        Assert.Equal(lobby.HostId, lobby.Players.Single().Id);
    }

    [Fact]
    public void StartGameLoadsTheGameSceneThroughNetcode()
    {
        string screen = Host();

        Assert.StartsWith("Scene: Game", screen);
        Assert.Contains("Health: 100", screen);
        // Exactly one spawned network object carries a PlayerSpawner.
        Assert.Single(NetworkManager.Singleton.SpawnManager.SpawnedObjects.Values, o => o.GetComponent<PlayerSpawner>() != null);
    }
}
