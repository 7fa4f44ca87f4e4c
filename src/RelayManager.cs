/*
 * Wraps the Relay service for both sides of a session. The host allocates relay capacity and gets
 * a join code, while a client redeems that code. Each side then gives the NetworkManager's
 * UnityTransport the resulting server data over DTLS.
 */
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Netcode.Transports.UTP;
using UnityEngine;

public static class RelayManager
{
    public static async Task<string> CreateRelay(int maxPlayers)
    {
        Allocation allocation = await RelayService.Instance.CreateAllocationAsync(maxPlayers);
        string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

        // The transport data must be set before Netcode starts, which SessionManager does right
        // after these calls.
        var relayServerData = AllocationUtils.ToRelayServerData(allocation, "dtls");
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

        Debug.Log($"Relay created with join code: {joinCode}");
        return joinCode;
    }

    public static async Task JoinRelay(string joinCode)
    {
        JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
        var relayServerData = AllocationUtils.ToRelayServerData(allocation, "dtls");
        NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

        Debug.Log($"Joined relay with code: {joinCode}");
    }
}
