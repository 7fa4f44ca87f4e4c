/*
 * Server-side player spawning. On network spawn it creates a player for every client already
 * connected, such as the host, then does the same for each later connection through the connect
 * callback, which it removes on despawn. Positions cycle through the configured spawn points, with
 * a random fallback.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerSpawner : NetworkBehaviour
{
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private Transform[] spawnPoints;

    /// <summary>
    /// One counter is shared by all spawns and reset on network spawn, so placement follows
    /// connection order.
    /// </summary>
    private int spawnIndex;

    public override void OnNetworkSpawn()
    {
        if (!IsServer) return;

        // Spawn players for clients that are already connected (the host)
        spawnIndex = 0;
        foreach (var client in NetworkManager.Singleton.ConnectedClientsList)
        {
            SpawnPlayer(client.ClientId);
        }

        // Listen for future clients
        NetworkManager.Singleton.OnClientConnectedCallback += SpawnPlayer;
    }

    public override void OnNetworkDespawn()
    {
        if (IsServer && NetworkManager.Singleton != null)
            NetworkManager.Singleton.OnClientConnectedCallback -= SpawnPlayer;
    }

    private void SpawnPlayer(ulong clientId)
    {
        Vector3 pos = GetSpawnPosition();

        GameObject playerObject = Instantiate(playerPrefab, pos, Quaternion.identity);
        var networkObject = playerObject.GetComponent<NetworkObject>();

        // Gives ownership to the client, which makes IsOwner true for that client in PlayerSetup
        // and PlayerLook.
        networkObject.SpawnAsPlayerObject(clientId);
    }

    private Vector3 GetSpawnPosition()
    {
        Transform spawn = GetSpawnPoint();

        // Without spawn points, players land at a random x and z in [-5, 5] at height 1.
        if (spawn != null)
            return spawn.position;

        // fallback if not set
        return new Vector3(
            Random.Range(-5f, 5f),
            1f,
            Random.Range(-5f, 5f)
        );
    }

    public Transform GetSpawnPoint()
    {
        if (spawnPoints == null || spawnPoints.Length == 0) return null;

        // With 3 points, counters 0, 1, 2 and 3 pick points 0, 1, 2 and then 0 again.
        Transform point = spawnPoints[spawnIndex % spawnPoints.Length];
        spawnIndex++;
        return point;
    }
}
