/*
 * Handles first-person look for the owning client only. It adds LookInput into yaw and a clamped
 * pitch, then applies pitch to the camera holder and yaw to the player. It also eases the camera
 * FOV toward a target that SetADS sets, and scales sensitivity while aiming. Non-owners disable it
 * on spawn.
 */
using UnityEngine;
using Unity.Netcode;

public class PlayerLook : NetworkBehaviour
{
    [SerializeField] private Transform cameraHolder;
    [SerializeField] private Camera playerCamera;
    [SerializeField] private float sensitivity = 0.15f;
    [SerializeField] private float yRotationLimit = 90f;

    /// <summary>
    /// Accumulated yaw in x and pitch in y, in degrees. These are kept here and never read back
    /// from the transforms.
    /// </summary>
    private Vector2 rotation;
    private PlayerInputHandler inputHandler;

    private float baseFOV;
    private float targetFOV;
    private float currentAdsSpeed;
    private float adsSensMultiplier = 1f;

    private void Awake()
    {
        inputHandler = GetComponent<PlayerInputHandler>();
    }

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            enabled = false;
            return;
        }
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // The FOV at spawn becomes the value that SetADS returns to when aiming stops.
        baseFOV = playerCamera.fieldOfView;
        targetFOV = baseFOV;
    }

    public void SetADS(bool aiming, float zoomFOV, float adsSpeed, float sensitivityMultiplier)
    {
        // The speed is stored for both directions, so the zoom-out uses the speed from the last
        // call. The multiplier applies only while aiming.
        targetFOV = aiming ? zoomFOV : baseFOV;
        currentAdsSpeed = adsSpeed;
        adsSensMultiplier = aiming ? sensitivityMultiplier : 1f;
    }

    private void LateUpdate()
    {
        // FOV always runs
        if (playerCamera.fieldOfView != targetFOV)
        {
            // An exponential ease. With speed 10 and a 0.02 s frame, FOV moves 20% of the
            // remaining gap, and it snaps to the target once within 0.1.
            playerCamera.fieldOfView = Mathf.Lerp(
                playerCamera.fieldOfView,
                targetFOV,
                currentAdsSpeed * Time.deltaTime
            );
            if (Mathf.Abs(playerCamera.fieldOfView - targetFOV) < 0.1f)
                playerCamera.fieldOfView = targetFOV;
        }

        // Mouse look only when cursor is locked
        if (Cursor.lockState != CursorLockMode.Locked) return;

        Vector2 mouseDelta = inputHandler.LookInput;
        float effectiveSens = sensitivity * adsSensMultiplier;
        rotation.x += mouseDelta.x * effectiveSens;
        rotation.y += mouseDelta.y * effectiveSens;
        // The clamp keeps pitch within ±yRotationLimit, so the camera cannot roll past straight up
        // or down.
        rotation.y = Mathf.Clamp(rotation.y, -yRotationLimit, yRotationLimit);

        Quaternion horizontalRotation = Quaternion.AngleAxis(rotation.x, Vector3.up);
        // Rotating about Vector3.left makes positive vertical input tilt the camera upward.
        Quaternion verticalRotation = Quaternion.AngleAxis(rotation.y, Vector3.left);

        cameraHolder.localRotation = verticalRotation;  // pitch on holder
        transform.localRotation = horizontalRotation;   // yaw on player
    }
}
