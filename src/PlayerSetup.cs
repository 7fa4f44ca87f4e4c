/*
 * Configures each spawned player for the local client. The owner gets its camera, listener, input
 * and weapon components enabled, hides chosen parts from its own camera, and binds the HUD. Every
 * other player copy has those components disabled, so each client renders and reads input through
 * its own player only.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerSetup : NetworkBehaviour
{
    [SerializeField] private Camera playerCamera;
    [SerializeField] private AudioListener audioListener;
    [SerializeField] private Transform[] ownerHiddenRoots;

    public override void OnNetworkSpawn()
    {
        if (IsOwner)
        {
            playerCamera.enabled = true;
            audioListener.enabled = true;

            // Only on the owning client are these roots moved to the "Hidden" layer, and that
            // layer is then removed from the owner's culling mask.
            int hiddenLayer = LayerMask.NameToLayer("Hidden");

            foreach (Transform root in ownerHiddenRoots)
                SetLayerRecursive(root, hiddenLayer);

            playerCamera.cullingMask &= ~(1 << hiddenLayer);

            GetComponent<PlayerInputHandler>().enabled = true;
            GetComponent<PlayerInput>().enabled = true;
            GetComponent<WeaponManager>().enabled = true;
            GetComponent<WeaponController>().enabled = true;

            // Bind HUD to the local player now that the right objects exist
            var hud = FindAnyObjectByType<HudUI>();
            // Binding here runs once the owned player's components exist and are enabled.
            if (hud != null)
                hud.Bind(GetComponent<Health>(), GetComponent<WeaponController>());
        }
        else
        {
            playerCamera.enabled = false;
            audioListener.enabled = false;

            GetComponent<PlayerInput>().enabled = false;
            GetComponent<PlayerInputHandler>().enabled = false;
            GetComponent<WeaponManager>().enabled = false;
            GetComponent<WeaponController>().enabled = false;
        }
    }

    /// <summary>
    /// Sets the layer on the root and every descendant, depth first.
    /// </summary>
    private static void SetLayerRecursive(Transform root, int layer)
    {
        root.gameObject.layer = layer;
        for (int i = 0; i < root.childCount; i++)
            SetLayerRecursive(root.GetChild(i), layer);
    }
}
