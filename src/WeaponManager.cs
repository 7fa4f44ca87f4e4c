/*
 * Holds a player's weapon loadout and keeps the equipped index in a server-written network
 * variable. The owner turns next or previous input into a wrapped index and asks the server to set
 * it. Every copy reacts to the change by destroying the old view model, spawning the new one and
 * notifying WeaponController. On the owner's copy the view model is hidden while aiming down
 * sights.
 */
using UnityEngine;
using Unity.Netcode;

public class WeaponManager : NetworkBehaviour
{
    [SerializeField] private WeaponData[] weaponLoadout;
    [SerializeField] private Transform viewModelParent;

    public NetworkVariable<int> CurrentWeaponIndex = new NetworkVariable<int>(
        0,
        NetworkVariableReadPermission.Everyone,
        NetworkVariableWritePermission.Server
    );

    private WeaponController weaponController;
    private PlayerInputHandler inputHandler;
    private GameObject currentViewModel;

    public WeaponData CurrentWeapon
    {
        get
        {
            if (weaponLoadout == null || weaponLoadout.Length == 0) return null;
            return weaponLoadout[CurrentWeaponIndex.Value];
        }
    }

    public WeaponData[] Loadout => weaponLoadout;
    public Transform ViewModelParent => viewModelParent;

    public override void OnNetworkSpawn()
    {
        weaponController = GetComponent<WeaponController>();
        inputHandler = GetComponent<PlayerInputHandler>();

        CurrentWeaponIndex.OnValueChanged += OnWeaponIndexChanged;
        // The change handler sees only later changes, so the current value is equipped here
        // directly.
        EquipWeapon(CurrentWeaponIndex.Value);

        if (!IsOwner) return;

        // Only the owner subscribes, so view-model hiding while aiming happens only on the owner's
        // copy.
        weaponController.OnADSChanged += OnADSChanged;
    }

    public override void OnNetworkDespawn()
    {
        CurrentWeaponIndex.OnValueChanged -= OnWeaponIndexChanged;

        if (weaponController != null)
            weaponController.OnADSChanged -= OnADSChanged;
    }

    private void Update()
    {
        if (!IsOwner) return;

        if (inputHandler.NextPressed)
            SwitchNext();

        if (inputHandler.PreviousPressed)
            SwitchPrevious();
    }

    public void SwitchNext()
    {
        // Wraps around: with three weapons, next from 2 gives 0, and previous from 0 gives
        // (0-1+3)%3 = 2.
        int newIndex = (CurrentWeaponIndex.Value + 1) % weaponLoadout.Length;
        SetWeaponIndexRpc(newIndex);
    }

    public void SwitchPrevious()
    {
        int newIndex = (CurrentWeaponIndex.Value - 1 + weaponLoadout.Length) % weaponLoadout.Length;
        SetWeaponIndexRpc(newIndex);
    }

    /// <summary>
    /// Only the server may write the index, so the owner asks it to.
    /// </summary>
    [Rpc(SendTo.Server)]
    private void SetWeaponIndexRpc(int newIndex)
    {
        CurrentWeaponIndex.Value = newIndex;
    }

    private void OnWeaponIndexChanged(int oldVal, int newVal)
    {
        EquipWeapon(newVal);
    }

    private void OnADSChanged(bool aiming)
    {
        if (currentViewModel != null)
            currentViewModel.SetActive(!aiming);
    }

    private void EquipWeapon(int index)
    {
        // The old view model goes first, so an index past the loadout leaves no weapon shown.
        if (currentViewModel != null)
            Destroy(currentViewModel);

        if (weaponLoadout == null || index >= weaponLoadout.Length) return;

        WeaponData weapon = weaponLoadout[index];

        if (weapon.viewModelPrefab != null && viewModelParent != null)
            currentViewModel = Instantiate(weapon.viewModelPrefab, viewModelParent);

        if (weaponController != null)
            weaponController.OnWeaponEquipped(weapon);
    }
}
