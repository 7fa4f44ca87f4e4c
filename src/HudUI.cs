/*
 * Drives the heads-up display for the player this client owns: health, ammo, weapon name,
 * crosshair, scope overlay, hitmarker, kill feed, elimination popup and a post-processing damage
 * flash. It attaches to one Health and WeaponController pair through Bind, which PlayerSetup calls
 * and which Update also calls while nothing is bound. After that it reacts to their events instead
 * of polling them. Kill events come from a static event on Health, so the feed fills even before
 * binding. Timed effects run as coroutines, and the popup and flash keep their handles so that a
 * new event restarts the effect instead of stacking a second one.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class HudUI : MonoBehaviour
{
    [SerializeField] private GameObject crosshair;
    [SerializeField] private GameObject hitmarker;
    /// <summary>
    /// Seconds the hitmarker stays visible after a confirmed hit. A new hit resets the countdown to
    /// this value rather than adding to it.
    /// </summary>
    [SerializeField] private float hitmarkerDuration = 0.2f;

    [SerializeField] private TMP_Text ammoText;
    [SerializeField] private TMP_Text weaponNameText;
    [SerializeField] private TMP_Text healthText;
    [SerializeField] private Image scopeOverlayImage;


    // --- Kill feed ---
    [Header("Kill Feed")]
    [SerializeField] private Transform killFeedRoot;
    [SerializeField] private GameObject killFeedEntryPrefab;
    /// <summary>
    /// Cap on live feed entries. Once it is exceeded, the oldest entries are destroyed at once,
    /// even if their own fade has not finished.
    /// </summary>
    [SerializeField] private int killFeedMaxEntries = 5;
    [SerializeField] private float killFeedEntryLifetime = 4f;
    /// <summary>
    /// This time is taken out of the lifetime, not added to it. With 4 and 0.5, an entry stays
    /// fully visible for 3.5 s and then fades over 0.5 s.
    /// </summary>
    [SerializeField] private float killFeedFadeDuration = 0.5f;

    // --- Elimination popup ---
    [Header("Elimination Popup")]
    [SerializeField] private TMP_Text eliminationPopupText;
    [SerializeField] private float eliminationPopupDuration = 1.5f;

    // --- Damage flash ---
    [Header("Damage Flash")]
    [SerializeField] private Volume damageVolume;
    [SerializeField] private float damageFlashRiseTime = 0.05f;
    [SerializeField] private float damageFlashFallTime = 0.35f;
    [SerializeField] private float damageFlashFullAtDamage = 25f; // damage at which the flash hits max weight

    /// <summary>
    /// Counts down in Update, and the hitmarker is hidden on the frame the timer reaches zero or
    /// below.
    /// </summary>
    private float hitmarkerTimer;
    private Health localHealth;
    private WeaponController localWeaponController;

    /// <summary>
    /// Holds entries in creation order, oldest first, so trimming removes the oldest. It can still
    /// hold entries that their fade coroutine has already destroyed; those are skipped by the null
    /// check when they are dequeued.
    /// </summary>
    private readonly Queue<GameObject> killFeedEntries = new Queue<GameObject>();
    private Coroutine eliminationPopupRoutine;
    private Coroutine damageFlashRoutine;

    void Start()
    {
        if (crosshair != null) crosshair.SetActive(true);
        if (hitmarker != null) hitmarker.SetActive(false);
        if (scopeOverlayImage != null) scopeOverlayImage.gameObject.SetActive(false);

        // The popup stays active but fully transparent. FadeEliminationPopup sets alpha back to 1
        // each time the popup is shown.
        if (eliminationPopupText != null)
        {
            Color c = eliminationPopupText.color;
            c.a = 0f;
            eliminationPopupText.color = c;
        }

        if (damageVolume != null)
            damageVolume.weight = 0f;
    }

    /// <summary>
    /// The subscription to the static kill event is paired with OnDisable, so a disabled or
    /// destroyed HUD drops out of the event's invocation list.
    /// </summary>
    void OnEnable()
    {
        Health.OnAnyPlayerKilled += OnAnyPlayerKilled;
    }

    void OnDisable()
    {
        Health.OnAnyPlayerKilled -= OnAnyPlayerKilled;
    }

    void Update()
    {
        // Fallback binding. While nothing is bound, every frame scans all Health components and
        // binds the first one whose NetworkObject this client owns. Once localHealth is set, the
        // scan stops.
        if (localHealth == null)
        {
            foreach (Health h in FindObjectsByType<Health>())
            {
                NetworkObject netObj = h.GetComponent<NetworkObject>();
                if (netObj != null && netObj.IsOwner)
                {
                    Bind(h, h.GetComponent<WeaponController>());
                    break;
                }
            }
        }

        if (hitmarkerTimer > 0f)
        {
            hitmarkerTimer -= Time.deltaTime;
            if (hitmarkerTimer <= 0f && hitmarker != null)
                hitmarker.SetActive(false);
        }
    }

    /// <summary>
    /// Stores the pair so that OnDestroy can unsubscribe, hooks their events, and then writes
    /// current values straight away.
    /// </summary>
    public void Bind(Health health, WeaponController weaponController)
    {
        localHealth = health;
        localWeaponController = weaponController;

        // Subscribe to NetworkVariable instead of event
        health.CurrentHealth.OnValueChanged += OnHealthChanged;
        health.OnDamaged += OnLocalDamaged;

        weaponController.OnAmmoChanged += OnAmmoChanged;
        weaponController.OnWeaponChanged += OnWeaponChanged;
        weaponController.OnADSChanged += OnADSChanged;
        weaponController.OnHitConfirmed += OnHitConfirmed;

        // A NetworkVariable's OnValueChanged fires only on later changes, so the current health is
        // written here once.
        UpdateHealth(health.CurrentHealth.Value);

        // The weapon name and ammo are seeded only when a WeaponManager with a current weapon
        // exists. Otherwise they stay blank until the first weapon event.
        var wm = health.GetComponent<WeaponManager>();
        if (wm != null && wm.CurrentWeapon != null)
        {
            OnWeaponChanged(wm.CurrentWeapon);
            OnAmmoChanged(wm.CurrentWeapon.magSize, wm.CurrentWeapon.reserveAmmo);
        }
    }

    /// <summary>
    /// Removes every handler added in Bind, so the bound player objects do not call into a
    /// destroyed HUD.
    /// </summary>
    void OnDestroy()
    {
        if (localHealth != null)
        {
            localHealth.CurrentHealth.OnValueChanged -= OnHealthChanged;
            localHealth.OnDamaged -= OnLocalDamaged;
        }
        if (localWeaponController != null)
        {
            localWeaponController.OnAmmoChanged -= OnAmmoChanged;
            localWeaponController.OnWeaponChanged -= OnWeaponChanged;
            localWeaponController.OnADSChanged -= OnADSChanged;
            localWeaponController.OnHitConfirmed -= OnHitConfirmed;
        }
    }

    private void OnHealthChanged(int oldValue, int newValue)
    {
        UpdateHealth(newValue);
    }

    private void UpdateHealth(int hp)
    {
        if (healthText != null) healthText.text = $"{hp}";
    }

    // Displays current / reserve. A negative reserve means infinite.
    private void OnAmmoChanged(int current, int reserve)
    {
        if (ammoText == null) return;
        // With current 30, a reserve of -1 shows "30 / ~" and a reserve of 90 shows "30 / 90".
        ammoText.text = reserve < 0 ? $"{current} / ~" : $"{current} / {reserve}";
    }

    private void OnWeaponChanged(WeaponData data)
    {
        if (weaponNameText != null) weaponNameText.text = data.weaponName;
    }

    private void OnADSChanged(bool isAiming)
    {
        // The null-conditional chain yields a null overlay when there is no WeaponManager or no
        // current weapon.
        Sprite overlay = localHealth.GetComponent<WeaponManager>()
                                    ?.CurrentWeapon?.scopeOverlay;

        bool showOverlay = isAiming && overlay != null;

        if (scopeOverlayImage != null)
        {
            scopeOverlayImage.gameObject.SetActive(showOverlay);
            if (showOverlay) scopeOverlayImage.sprite = overlay;
        }

        // The crosshair hides whenever the player is aiming, even when no overlay sprite exists to
        // replace it.
        if (crosshair != null) crosshair.SetActive(!isAiming);
    }

    /// <summary>
    /// The headshot flag is not used here, so every confirmed hit shows the same hitmarker.
    /// </summary>
    private void OnHitConfirmed(bool isHeadshot)
    {
        ShowHitmarker();
    }

    private void ShowHitmarker()
    {
        if (hitmarker == null) return;
        hitmarker.SetActive(true);
        hitmarkerTimer = hitmarkerDuration;
    }

    // --- Kill feed / elimination popup -------------------------------------

    private void OnAnyPlayerKilled(ulong killerId, ulong victimId, bool isHeadshot)
    {
        // Every kill adds a feed entry. The popup also requires this client to be the killer, and
        // it skips self-kills.
        AddKillFeedEntry(killerId, victimId, isHeadshot);

        // Show the big popup only for the killer's client
        if (NetworkManager.Singleton != null && killerId == NetworkManager.Singleton.LocalClientId && killerId != victimId)
            ShowEliminationPopup(victimId, isHeadshot);
    }

    private void AddKillFeedEntry(ulong killerId, ulong victimId, bool isHeadshot)
    {
        if (killFeedRoot == null || killFeedEntryPrefab == null) return;

        // The entry is parented under the feed root, and its text goes to the first TMP_Text among
        // its children.
        GameObject entry = Instantiate(killFeedEntryPrefab, killFeedRoot);

        TMP_Text label = entry.GetComponentInChildren<TMP_Text>();
        if (label != null)
        {
            string suffix = isHeadshot ? " <color=#ff5050>[HEADSHOT]</color>" : "";
            label.text = $"Player {killerId} → Player {victimId}{suffix}";
        }

        killFeedEntries.Enqueue(entry);
        // Trims until the count is back within the cap, destroying from the oldest end.
        while (killFeedEntries.Count > killFeedMaxEntries)
        {
            GameObject oldEntry = killFeedEntries.Dequeue();
            if (oldEntry != null) Destroy(oldEntry);
        }

        // Each entry gets its own fade coroutine, which runs on this HUD rather than on the entry.
        StartCoroutine(FadeAndDestroyKillFeedEntry(entry));
    }

    private IEnumerator FadeAndDestroyKillFeedEntry(GameObject entry)
    {
        // If the fade duration is equal to or longer than the lifetime, there is no wait and the
        // fade starts at once.
        float visibleTime = killFeedEntryLifetime - killFeedFadeDuration;
        if (visibleTime > 0f)
            yield return new WaitForSeconds(visibleTime);

        // An entry trimmed past the cap meanwhile is already gone.
        if (entry == null) yield break;

        CanvasGroup group = entry.GetComponent<CanvasGroup>();
        // Without a CanvasGroup, the entry simply vanishes at the end of the wait, with no fade.
        if (group != null)
        {
            float t = 0f;
            while (t < killFeedFadeDuration && entry != null)
            {
                t += Time.deltaTime;
                // Alpha falls linearly with elapsed time. With a 0.5 s fade, alpha is 0.5 after
                // 0.25 s.
                group.alpha = Mathf.Clamp01(1f - (t / killFeedFadeDuration));
                yield return null;
            }
        }

        if (entry != null) Destroy(entry);
    }

    private void ShowEliminationPopup(ulong victimId, bool isHeadshot)
    {
        if (eliminationPopupText == null) return;

        string suffix = isHeadshot ? " (HEADSHOT)" : "";
        eliminationPopupText.text = $"ELIMINATED PLAYER {victimId}{suffix}";

        // Stopping the previous routine makes a second kill restart the fade from full alpha.
        if (eliminationPopupRoutine != null) StopCoroutine(eliminationPopupRoutine);
        eliminationPopupRoutine = StartCoroutine(FadeEliminationPopup());
    }

    private IEnumerator FadeEliminationPopup()
    {
        Color color = eliminationPopupText.color;
        color.a = 1f;
        eliminationPopupText.color = color;

        float t = 0f;
        while (t < eliminationPopupDuration)
        {
            t += Time.deltaTime;
            // Over 1.5 s, alpha is 0.5 at 0.75 s. The final step clamps alpha to 0, leaving the
            // text invisible.
            color.a = Mathf.Clamp01(1f - (t / eliminationPopupDuration));
            eliminationPopupText.color = color;
            yield return null;
        }

        eliminationPopupRoutine = null;
    }

    // --- Damage flash (post-processing) ------------------------------------

    private void OnLocalDamaged(DamageInfo info)
    {
        if (damageVolume == null) return;

        // Flash strength scales with damage. 10 damage with full-at-damage 25 gives 0.4, and 40
        // damage is clamped to 1. Max(0.01) keeps the divisor positive if the setting is 0.
        float peak = Mathf.Clamp01(info.Damage / Mathf.Max(0.01f, damageFlashFullAtDamage));

        // A hit during an earlier flash restarts the flash from weight 0, not from the current
        // weight.
        if (damageFlashRoutine != null) StopCoroutine(damageFlashRoutine);
        damageFlashRoutine = StartCoroutine(FlashDamage(peak));
    }

    private IEnumerator FlashDamage(float peak)
    {
        // Rise
        float t = 0f;
        // With a rise time of 0, this loop is skipped and the fall starts at the peak.
        while (t < damageFlashRiseTime)
        {
            t += Time.deltaTime;
            damageVolume.weight = Mathf.Lerp(0f, peak, t / damageFlashRiseTime);
            yield return null;
        }

        // Fall
        t = 0f;
        while (t < damageFlashFallTime)
        {
            t += Time.deltaTime;
            damageVolume.weight = Mathf.Lerp(peak, 0f, t / damageFlashFallTime);
            yield return null;
        }

        // Forces weight to exactly 0. This matters when the fall time is 0 and the fall loop never
        // runs, which would otherwise leave the peak weight in place.
        damageVolume.weight = 0f;
        damageFlashRoutine = null;
    }
}
