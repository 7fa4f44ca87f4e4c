/*
 * Animates the owner's weapon view-model parent with bob while moving, sway against look input and
 * recoil kicks, with bob and sway scaled down while aiming. WeaponController events drive it: a
 * weapon change swaps the data and resets all motion state. Each shot adds to the recoil targets,
 * and aiming flips the ADS target. LateUpdate eases each effect toward its target and writes the
 * combined local position and rotation.
 */
using UnityEngine;
using Unity.Netcode;

public class WeaponMotion : NetworkBehaviour
{
    private WeaponManager weaponManager;
    private WeaponController weaponController;
    private PlayerController playerController;
    private PlayerInputHandler inputHandler;
    private Transform viewModelParent;
    private WeaponData currentWeapon;

    private float bobTimer;
    private Vector3 smoothedBobOffset;
    private Vector2 currentSway;
    /// <summary>
    /// It is 1 when not aiming and eases toward 0 while aiming; bob and sway are multiplied by it,
    /// recoil is not.
    /// </summary>
    private float adsFactor = 1f;
    private float recoilPositionTarget;
    private float recoilRotationTarget;
    private float recoilPositionCurrent;
    private float recoilRotationCurrent;
    private bool isAiming;

    private void Awake()
    {
        weaponManager = GetComponent<WeaponManager>();
        weaponController = GetComponent<WeaponController>();
        playerController = GetComponent<PlayerController>();
        inputHandler = GetComponent<PlayerInputHandler>();
    }

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            enabled = false;
            return;
        }

        viewModelParent = weaponManager.ViewModelParent;

        weaponController.OnWeaponChanged += OnWeaponChanged;
        weaponController.OnFired += OnFired;
        weaponController.OnADSChanged += OnADSChanged;

        if (weaponManager.CurrentWeapon != null)
            currentWeapon = weaponManager.CurrentWeapon;
    }

    public override void OnNetworkDespawn()
    {
        if (weaponController != null)
        {
            weaponController.OnWeaponChanged -= OnWeaponChanged;
            weaponController.OnFired -= OnFired;
            weaponController.OnADSChanged -= OnADSChanged;
        }
    }

    private void OnWeaponChanged(WeaponData data)
    {
        currentWeapon = data;
        bobTimer = 0f;
        smoothedBobOffset = Vector3.zero;
        recoilPositionTarget = 0f;
        recoilRotationTarget = 0f;
        recoilPositionCurrent = 0f;
        recoilRotationCurrent = 0f;
        currentSway = Vector2.zero;
    }

    private void OnFired()
    {
        if (currentWeapon == null) return;
        recoilPositionTarget += currentWeapon.recoilKickBack;
        recoilRotationTarget += currentWeapon.recoilKickUp;
    }

    private void OnADSChanged(bool aiming)
    {
        isAiming = aiming;
    }

    private void LateUpdate()
    {
        if (viewModelParent == null || currentWeapon == null) return;

        float dt = Time.deltaTime;

        // ADS transition
        float targetAds = isAiming ? 0f : 1f;
        // A factor of 10*dt closes about 17% of the remaining gap per frame at 60 fps, so the
        // switch settles within a fraction of a second.
        adsFactor = Mathf.Lerp(adsFactor, targetAds, 10f * dt);

        // Bob
        Vector3 targetBobOffset = Vector3.zero;

        if (playerController.IsMoving)
        {
            float moveMag = playerController.MoveInputMagnitude;
            // The timer advances only while moving and in step with input strength, so a half-held
            // stick bobs at half the rate and the phase resumes after stopping.
            bobTimer += currentWeapon.bobSpeed * dt * moveMag;

            targetBobOffset.y = Mathf.Sin(bobTimer) * currentWeapon.bobAmount;
            // Sideways motion uses half the frequency and half the amount of the vertical bob,
            // tracing a figure-eight.
            targetBobOffset.x = Mathf.Cos(bobTimer * 0.5f) * currentWeapon.bobAmount * 0.5f;
        }

        smoothedBobOffset = Vector3.Lerp(smoothedBobOffset, targetBobOffset, currentWeapon.bobSettleSpeed * dt);
        Vector3 bobOffset = smoothedBobOffset * adsFactor;

        // Sway
        Vector2 targetSway = -inputHandler.LookInput * currentWeapon.swayAmount;
        currentSway = Vector2.Lerp(currentSway, targetSway, currentWeapon.swaySmoothing * dt);

        Quaternion swayRotation = Quaternion.Euler(
            -currentSway.y * adsFactor,
            currentSway.x * adsFactor,
            0f
        );

        // Recoil
        recoilPositionCurrent = Mathf.Lerp(recoilPositionCurrent, recoilPositionTarget, currentWeapon.recoilSnapSpeed * dt);
        recoilRotationCurrent = Mathf.Lerp(recoilRotationCurrent, recoilRotationTarget, currentWeapon.recoilSnapSpeed * dt);

        // Targets decay to zero while the current values chase them, so a shot kicks in at
        // recoilSnapSpeed and settles at recoilReturnSpeed; rapid shots stack on the target.
        recoilPositionTarget = Mathf.Lerp(recoilPositionTarget, 0f, currentWeapon.recoilReturnSpeed * dt);
        recoilRotationTarget = Mathf.Lerp(recoilRotationTarget, 0f, currentWeapon.recoilReturnSpeed * dt);

        Vector3 recoilPositionOffset = new Vector3(0f, 0f, -recoilPositionCurrent);
        Quaternion recoilRotationOffset = Quaternion.Euler(-recoilRotationCurrent, 0f, 0f);

        // Apply
        viewModelParent.localPosition = bobOffset + recoilPositionOffset;
        viewModelParent.localRotation = swayRotation * recoilRotationOffset;
    }
}
