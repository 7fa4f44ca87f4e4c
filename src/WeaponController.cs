/*
 * Runs the owning client's gun: reads input each frame, handles aim-down-sights, firing rate,
 * magazine and reserve ammo, and timed reloads, and raises events for the HUD. A hitscan shot is
 * cast locally with spread; environment hits spawn a decal, while hits on networked objects are
 * sent to the server, which checks rate and re-casts the ray before applying damage through Health
 * and confirming the hit to the owner. Other peers hear the shot through a separate call. Death
 * cancels aiming and any reload.
 */
using System;
using Unity.Netcode;
using UnityEngine;

public class WeaponController : NetworkBehaviour
{
    public event Action<int, int> OnAmmoChanged;
    public event Action<WeaponData> OnWeaponChanged;
    public event Action OnReloadStarted;
    public event Action<bool> OnADSChanged;
    public event Action<bool> OnHitConfirmed;
    public event Action OnFired;

    [SerializeField] private Transform firePoint;
    [SerializeField] private LayerMask targetLayer;
    [SerializeField] private LayerMask environmentLayer;

    [SerializeField] private AudioClip hitSound;
    [SerializeField] private AudioClip headshotSound;
    [SerializeField] private AudioSource localAudioSource;
    [SerializeField] private AudioSource worldAudioSource;
    [SerializeField, Range(0f, 1f)] private float fireVolume = 0.3f;
    [SerializeField, Range(0f, 1f)] private float hitVolume = 0.5f;

    private int currentAmmo;
    private int currentReserve;
    private float nextFireTime;
    /// <summary>
    /// Used on the server in ApplyHitRpc only, as the earliest time another hit is accepted.
    /// </summary>
    private float nextHitTime;
    private float reloadEndTime;
    private bool isReloading;
    /// <summary>
    /// Set when the last round leaves the magazine; Update starts the reload once the fire interval
    /// has passed.
    /// </summary>
    private bool pendingAutoReload;

    private WeaponData currentWeapon;
    private PlayerInputHandler inputHandler;
    private PlayerLook playerLook;

    public bool IsAiming { get; private set; }

    private void Awake()
    {
        inputHandler = GetComponent<PlayerInputHandler>();
        playerLook = GetComponent<PlayerLook>();

        var health = GetComponent<Health>();
        health.OnDied += OnDied;
    }

    public override void OnNetworkSpawn()
    {
        // Only the owner's copy keeps Update running, so input is read once per player.
        if (!IsOwner)
        {
            enabled = false;
            return;
        }
    }

    private void Update()
    {
        if (currentWeapon == null)
        {
            return;
        }

        UpdateADS();

        // While reloading, firing, reload input and auto-reload are all skipped until
        // reloadEndTime.
        if (isReloading)
        {
            if (Time.time >= reloadEndTime)
            {
                FinishReload();
            }

            return;
        }

        if (pendingAutoReload && Time.time >= nextFireTime)
        {
            pendingAutoReload = false;
            TryReload();
            return;
        }

        // Full-auto fires every frame the button is held, limited by nextFireTime; semi-auto needs
        // a fresh press.
        if (currentWeapon.fireMode == FireMode.FullAuto && inputHandler.AttackHeld)
        {
            TryFire();
        }
        else if (currentWeapon.fireMode == FireMode.SemiAuto && inputHandler.AttackPressed)
        {
            TryFire();
        }

        if (inputHandler.ReloadPressed)
        {
            TryReload();
        }
    }

    private void UpdateADS()
    {
        var shouldAim = inputHandler.AimHeld && !isReloading && currentWeapon != null;

        // Events and the camera change are sent only when the aiming state flips, not every frame.
        if (shouldAim != IsAiming)
        {
            IsAiming = shouldAim;
            OnADSChanged?.Invoke(IsAiming);
            playerLook.SetADS(IsAiming, currentWeapon.adsZoomFOV, currentWeapon.adsSpeed, currentWeapon.adsSensitivityMultiplier);
        }
    }

    private void ExitADS()
    {
        if (!IsAiming)
        {
            return;
        }

        IsAiming = false;
        OnADSChanged?.Invoke(false);
        // With no weapon equipped the camera returns at a speed of 8.
        playerLook.SetADS(false, 0f, currentWeapon?.adsSpeed ?? 8f, 1f);
    }

    public void OnWeaponEquipped(WeaponData data)
    {
        // Aiming is dropped before the swap so the camera is released with the old weapon's speed.
        ExitADS();

        currentWeapon = data;
        currentAmmo = data.magSize;
        currentReserve = data.reserveAmmo;
        isReloading = false;
        pendingAutoReload = false;
        nextFireTime = 0f;
        nextHitTime = 0f;

        OnWeaponChanged?.Invoke(data);
        OnAmmoChanged?.Invoke(currentAmmo, currentReserve);
    }

    private void TryFire()
    {
        if (Time.time < nextFireTime)
        {
            return;
        }

        // A trigger pull on an empty magazine starts a reload instead of firing.
        if (currentAmmo <= 0)
        {
            TryReload();
            return;
        }

        nextFireTime = Time.time + currentWeapon.FireInterval;
        currentAmmo--;

        OnAmmoChanged?.Invoke(currentAmmo, currentReserve);
        OnFired?.Invoke();

        PlayFireEffectsLocal();
        PlayFireRemoteRpc();

        if (currentWeapon.weaponType == WeaponType.Hitscan)
        {
            FireHitscan();
        }

        // The reload waits for pendingAutoReload in Update instead of starting here, so the last
        // shot's fire interval runs out first.
        if (currentAmmo == 0)
        {
            pendingAutoReload = true;
        }
    }

    private void FireHitscan()
    {
        var origin = firePoint.position;
        var spread = IsAiming ? currentWeapon.adsSpread : currentWeapon.baseSpread;
        var direction = ApplySpread(firePoint.forward, spread);
        var layerMask = environmentLayer | targetLayer;

        if (!Physics.Raycast(origin, direction, out var hit, currentWeapon.range, layerMask))
        {
            return;
        }

        // Tests the hit object's layer against the mask: layer 8 gives bit 256, so the hit counts
        // as environment when that bit is set in environmentLayer.
        var isEnvironment = (environmentLayer.value & (1 << hit.collider.gameObject.layer)) != 0;

        if (isEnvironment)
        {
            if (BulletDecalManager.Instance != null)
            {
                BulletDecalManager.Instance.SpawnDecal(hit.point, hit.normal);
            }
            return;
        }

        var networkObject = hit.collider.GetComponentInParent<NetworkObject>();
        if (networkObject == null)
        {
            return;
        }

        // Only a collider tagged Head counts as a headshot; the server checks the same tag on its
        // own ray.
        var isHeadshot = hit.collider.CompareTag("Head");
        ApplyHitRpc(networkObject.NetworkObjectId, isHeadshot, hit.point);
    }

    [Rpc(SendTo.Server)]
    private void ApplyHitRpc(ulong targetNetworkObjectId, bool isHeadshot, Vector3 hitPoint)
    {
        var weaponManager = GetComponent<WeaponManager>();
        var weapon = weaponManager.CurrentWeapon;
        if (weapon == null)
        {
            return;
        }

        // The server takes no more hits than the weapon fires shots, as TryFire allows them.
        if (Time.time < nextHitTime)
        {
            return;
        }

        if (!NetworkManager.SpawnManager.SpawnedObjects.TryGetValue(targetNetworkObjectId, out var targetObject))
        {
            return;
        }

        if (!targetObject.TryGetComponent(out Health health))
        {
            return;
        }

        // The server casts the shot again toward the claimed point, so a target out of range,
        // behind the level, or hit elsewhere than claimed takes no damage.
        var origin = firePoint.position;
        if (!Physics.Raycast(origin, hitPoint - origin, out var check, weapon.range, environmentLayer | targetLayer)
            || check.collider.GetComponentInParent<NetworkObject>() != targetObject
            || check.collider.CompareTag("Head") != isHeadshot)
        {
            return;
        }

        // The rate window starts only after a hit passes all checks, so rejected claims do not use
        // it.
        nextHitTime = Time.time + weapon.FireInterval;

        // With damage 25 and multiplier 2 a headshot deals 50; other hits deal the base damage.
        var damage = isHeadshot
            ? Mathf.RoundToInt(weapon.damage * weapon.headshotMultiplier)
            : weapon.damage;

        health.TakeDamage(new DamageInfo
        {
            Damage = damage,
            AttackerClientId = OwnerClientId,
            IsHeadshot = isHeadshot,
        });

        ConfirmHitRpc(isHeadshot);
    }

    [Rpc(SendTo.Owner)]
    private void ConfirmHitRpc(bool isHeadshot)
    {
        // Falls back to the normal hit sound when no headshot clip is set.
        var clip = isHeadshot && headshotSound != null ? headshotSound : hitSound;

        if (clip != null && localAudioSource != null)
        {
            localAudioSource.PlayOneShot(clip, hitVolume);
        }

        OnHitConfirmed?.Invoke(isHeadshot);
    }

    /// <summary>
    /// Sent to every peer but the shooter, who already played the sound through the local source.
    /// </summary>
    [Rpc(SendTo.NotMe)]
    private void PlayFireRemoteRpc()
    {
        var weaponManager = GetComponent<WeaponManager>();
        var weapon = weaponManager.CurrentWeapon;
        if (weapon == null || weapon.fireSound == null || worldAudioSource == null)
        {
            return;
        }

        worldAudioSource.PlayOneShot(weapon.fireSound, fireVolume);
    }

    public void TryReload()
    {
        if (isReloading)
        {
            return;
        }

        // Reloading is refused when the magazine is full or reserve is exactly zero; a negative
        // reserve passes.
        if (currentAmmo >= currentWeapon.magSize)
        {
            return;
        }

        if (currentReserve == 0)
        {
            return;
        }

        isReloading = true;
        reloadEndTime = Time.time + currentWeapon.reloadTime;
        OnReloadStarted?.Invoke();
    }

    private void FinishReload()
    {
        isReloading = false;

        var needed = currentWeapon.magSize - currentAmmo;
        // Example: mag 30, 12 loaded, 10 in reserve gives needed 18, taken 10, so 22 loaded and 0
        // left; a negative reserve fills the magazine and is never reduced.
        var taken = currentReserve < 0 ? needed : Mathf.Min(needed, currentReserve);

        currentAmmo += taken;
        if (currentReserve > 0)
        {
            currentReserve -= taken;
        }

        OnAmmoChanged?.Invoke(currentAmmo, currentReserve);
    }

    private Vector3 ApplySpread(Vector3 forward, float spreadAngle)
    {
        if (spreadAngle <= 0f)
        {
            return forward;
        }

        // Picks a point in a circle of radius tan(spread) one unit ahead, so the deviation stays
        // within spreadAngle; 3 degrees gives a radius of about 0.052.
        var randomOffset = UnityEngine.Random.insideUnitCircle * Mathf.Tan(spreadAngle * Mathf.Deg2Rad);
        var direction = Quaternion.LookRotation(forward) * new Vector3(randomOffset.x, randomOffset.y, 1f);

        return direction.normalized;
    }

    private void PlayFireEffectsLocal()
    {
        if (currentWeapon.fireSound != null && localAudioSource != null)
        {
            localAudioSource.PlayOneShot(currentWeapon.fireSound, fireVolume);
        }
    }

    private void OnDied()
    {
        // Death cancels aiming and reload but leaves the ammo counts unchanged.
        ExitADS();
        isReloading = false;
        pendingAutoReload = false;
    }
}
