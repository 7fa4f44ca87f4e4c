/*
 * Asset holding one weapon's tuning: damage, fire rate, spread, ammo, aim-down-sights, view-model
 * motion, recoil and sounds, read by the weapon code.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewWeapon", menuName = "Weapons/Weapon Data")]
public class WeaponData : ScriptableObject
{
    public string weaponName;
    public int weaponId;
    public int damage;
    public float headshotMultiplier = 2f;
    public float fireRate = 8f;
    public float range = 200f;
    public WeaponType weaponType;
    public FireMode fireMode;
    /// <summary>
    /// Spread values are angles in degrees, turned into a cone by the controller's spread math.
    /// </summary>
    public float baseSpread = 3f;
    public float adsSpread = 0.5f;
    public float recoilVertical = 1f;
    public float recoilHorizontal = 0.5f;
    public float recoilRecoverySpeed = 5f;
    public int magSize = 30;
    /// <summary>
    /// A negative reserve is treated by the controller as unlimited; zero blocks reloading.
    /// </summary>
    public int reserveAmmo = 120;
    public float reloadTime = 1.5f;
    public float adsZoomFOV = 60f;
    public float adsSpeed = 8f;
    [Range(0.1f, 1f)] public float adsSensitivityMultiplier = 0.5f;
    public Sprite scopeOverlay;
    public GameObject projectilePrefab;
    public float projectileSpeed = 50f;
    public GameObject viewModelPrefab;
    public float bobAmount = 0.05f;
    public float bobSpeed = 10f;
    public float bobSettleSpeed = 8f;
    public float swayAmount = 2f;
    public float swaySmoothing = 8f;
    public float recoilKickBack = 0.05f;
    public float recoilKickUp = 1.5f;
    public float recoilSnapSpeed = 15f;
    public float recoilReturnSpeed = 8f;
    public AudioClip fireSound;
    public AudioClip reloadSound;
    public float muzzleFlashDuration = 0.05f;

    /// <summary>
    /// Seconds between shots: a fireRate of 8 gives 0.125.
    /// </summary>
    public float FireInterval => 1f / fireRate;
}
