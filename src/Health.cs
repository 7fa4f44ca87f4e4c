/*
 * Keeps a server-owned hit point count for a networked object and broadcasts damage, kills and
 * respawns. TakeDamage works only on the server: it lowers CurrentHealth, tells every peer about
 * the hit, and on reaching zero restores full health, picks a spawn point and sends a kill event
 * followed by a respawn to everyone. Listeners use OnDamaged, OnDied and the static
 * OnAnyPlayerKilled.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class Health : NetworkBehaviour
{
    [SerializeField] private int maxHealth = 100;
    public NetworkVariable<int> CurrentHealth = new NetworkVariable<int>(100);

    public event Action<DamageInfo> OnDamaged;
    public event Action OnDied;

    public static event Action<ulong, ulong, bool> OnAnyPlayerKilled;

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            CurrentHealth.Value = maxHealth;
        }
    }

    public void TakeDamage(DamageInfo info)
    {
        if (!IsServer)
        {
            return;
        }

        // Clamped at zero: with 30 health and 45 damage the value becomes 0 and death follows.
        CurrentHealth.Value = Mathf.Max(0, CurrentHealth.Value - info.Damage);

        NotifyDamageRpc(info);

        if (CurrentHealth.Value <= 0)
        {
            HandleDeath(info);
        }
    }

    private void HandleDeath(DamageInfo info)
    {
        // Health is refilled at once, so the object never stays at zero.
        CurrentHealth.Value = maxHealth;

        var position = transform.position;
        var rotation = transform.rotation;

        var spawner = FindAnyObjectByType<PlayerSpawner>();
        if (spawner != null)
        {
            var spawnPoint = spawner.GetSpawnPoint();
            if (spawnPoint != null)
            {
                position = spawnPoint.position;
                rotation = spawnPoint.rotation;
            }
        }

        NotifyKillRpc(info.AttackerClientId, OwnerClientId, info.IsHeadshot);

        RespawnRpc(position, rotation);
    }

    /// <summary>
    /// Runs on every client so the damaged player's HUD can flash.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    private void NotifyDamageRpc(DamageInfo info)
    {
        OnDamaged?.Invoke(info);
    }

    [Rpc(SendTo.Everyone)]
    private void NotifyKillRpc(ulong killerId, ulong victimId, bool isHeadshot)
    {
        OnAnyPlayerKilled?.Invoke(killerId, victimId, isHeadshot);
    }

    [Rpc(SendTo.Everyone)]
    private void RespawnRpc(Vector3 position, Quaternion rotation)
    {
        OnDied?.Invoke();

        // The controller is switched off during the move because an enabled CharacterController
        // can override a direct transform change.
        var cc = GetComponent<CharacterController>();
        if (cc != null)
        {
            cc.enabled = false;
        }

        transform.SetPositionAndRotation(position, rotation);

        if (cc != null)
        {
            cc.enabled = true;
        }
    }
}
