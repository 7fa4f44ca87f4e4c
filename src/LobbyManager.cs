/*
 * Keeps a cached copy of the one lobby the local player is in, created or joined through the
 * Lobbies service. Create and join store the returned lobby and arm timers that Update counts down
 * each frame. Heartbeats go out every 15 seconds only while this player is host, and a fresh copy
 * is polled every 2 seconds and passed to OnLobbyUpdated. The relay join code travels in the lobby
 * data: it is written on create and read back on join. Clearing CurrentLobby stops both timers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Authentication;

public class LobbyManager : MonoBehaviour
{
    public static LobbyManager Instance { get; private set; }
    public Lobby CurrentLobby { get; private set; }
    /// <summary>
    /// Recomputed on each access, so a polled lobby with a different HostId switches heartbeats on
    /// or off.
    /// </summary>
    public bool IsHost => CurrentLobby != null &&
                          CurrentLobby.HostId == AuthenticationService.Instance.PlayerId;

    private const float HeartbeatInterval = 15f;
    private const float PollInterval = 2f;

    private float heartbeatTimer;
    private float pollTimer;

    public event Action<Lobby> OnLobbyUpdated;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (CurrentLobby == null) return;

        if (IsHost)
        {
            heartbeatTimer -= Time.deltaTime;
            if (heartbeatTimer <= 0)
            {
                // The timer is reset before the call, and SendHeartbeat is not awaited, so a slow
                // or failing heartbeat still waits a full interval before the next attempt.
                heartbeatTimer = HeartbeatInterval;
                SendHeartbeat();
            }
        }

        pollTimer -= Time.deltaTime;
        if (pollTimer <= 0)
        {
            pollTimer = PollInterval;
            PollLobby();
        }
    }

    public async Task<Lobby> CreateLobby(string lobbyName, int maxPlayers, string relayJoinCode)
    {
        // Member visibility limits the relay code to players inside the lobby; JoinLobbyByCode
        // reads this same key.
        var options = new CreateLobbyOptions
        {
            IsPrivate = true,
            Data = new Dictionary<string, DataObject>
            {
                { "RelayJoinCode", new DataObject(DataObject.VisibilityOptions.Member, relayJoinCode) }
            }
        };

        CurrentLobby = await LobbyService.Instance.CreateLobbyAsync(lobbyName, maxPlayers, options);
        heartbeatTimer = HeartbeatInterval;
        pollTimer = PollInterval;

        Debug.Log($"Lobby created: {CurrentLobby.Name} | Code: {CurrentLobby.LobbyCode}");
        return CurrentLobby;
    }

    public async Task<string> JoinLobbyByCode(string lobbyCode)
    {
        CurrentLobby = await LobbyService.Instance.JoinLobbyByCodeAsync(lobbyCode);
        pollTimer = PollInterval;

        string relayJoinCode = CurrentLobby.Data["RelayJoinCode"].Value;
        Debug.Log($"Joined lobby: {CurrentLobby.Name}");
        return relayJoinCode;
    }

    public async Task LeaveLobby()
    {
        if (CurrentLobby == null) return;

        try
        {
            var playerId = AuthenticationService.Instance.PlayerId;
            if (IsHost)
                await LobbyService.Instance.DeleteLobbyAsync(CurrentLobby.Id);
            else
                await LobbyService.Instance.RemovePlayerAsync(CurrentLobby.Id, playerId);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogWarning($"Error leaving lobby: {e.Message}");
        }

        // Cleared even after a caught LobbyServiceException, so local state leaves the lobby and
        // Update stops heartbeats and polls.
        CurrentLobby = null;
    }

    private async void SendHeartbeat()
    {
        if (CurrentLobby == null) return;
        try
        {
            await LobbyService.Instance.SendHeartbeatPingAsync(CurrentLobby.Id);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogWarning($"Heartbeat failed: {e.Message}");
        }
    }

    private async void PollLobby()
    {
        if (CurrentLobby == null) return;
        try
        {
            // The ID is captured before the await so the check below can tell whether CurrentLobby
            // was cleared or replaced while the request was pending.
            string lobbyId = CurrentLobby.Id;
            var lobby = await LobbyService.Instance.GetLobbyAsync(lobbyId);
            // A lobby left while the request was out stays left.
            if (CurrentLobby?.Id != lobbyId) return;
            CurrentLobby = lobby;
            OnLobbyUpdated?.Invoke(CurrentLobby);
        }
        catch (LobbyServiceException e)
        {
            Debug.LogWarning($"Poll failed: {e.Message}");
        }
    }
}
