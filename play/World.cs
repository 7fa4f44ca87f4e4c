using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// What the Unity editor would hold for the game: the project settings, the weapon assets, the
/// prefabs and the two scenes. Art and sound are blank placeholders.
/// </summary>
public static class World
{
    public static WeaponData[] Weapons { get; private set; }

    private static GameObject playerPrefab;
    private static GameObject deadBodyPrefab;
    private static GameObject decalPrefab;
    private static GameObject killFeedEntryPrefab;
    private static bool sceneLoaded;

    /// <summary>
    /// Starts a new run: loads MainMenu and runs frames until its scripts have started (and so
    /// signed in).
    /// </summary>
    public static void Boot()
    {
        Engine.Reset();

        // Project settings: the user layers; the Head tag needs no entry here.
        LayerMask.layerNames[0] = "Default";
        LayerMask.layerNames[6] = "Environment";
        LayerMask.layerNames[7] = "Player";
        LayerMask.layerNames[8] = "Hidden";

        Weapons = new[]
        {
            Weapon("Rifle", FireMode.FullAuto, damage: 20, fireRate: 10f, magSize: 30, reserveAmmo: 90, zoom: 50f, null),
            Weapon("Pistol", FireMode.SemiAuto, damage: 25, fireRate: 5f, magSize: 12, reserveAmmo: -1, zoom: 55f, null),
            Weapon("Sniper", FireMode.SemiAuto, damage: 80, fireRate: 1f, magSize: 5, reserveAmmo: 20, zoom: 20f, new Sprite { name = "ScopeOverlay" }),
        };
        BuildPrefabs();

        SceneManager.sceneLoaded += (scene, mode) =>
        {
            sceneLoaded = true;
            if (scene.name == "MainMenu")
                BuildMainMenu();
            else
                BuildGame();
        };
        SceneManager.LoadScene("MainMenu");
        Frame();
    }

    /// <summary>
    /// Runs a frame; when it loaded a scene, one more, so the new scene has started before it is
    /// shown, as in Unity.
    /// </summary>
    public static void Frame()
    {
        sceneLoaded = false;
        Engine.Frame();
        if (sceneLoaded)
            Engine.Frame();
    }

    private static WeaponData Weapon(string name, FireMode mode, int damage, float fireRate, int magSize, int reserveAmmo, float zoom, Sprite scope)
    {
        var weapon = ScriptableObject.CreateInstance<WeaponData>();
        weapon.name = weapon.weaponName = name;
        weapon.weaponType = WeaponType.Hitscan;
        weapon.fireMode = mode;
        weapon.damage = damage;
        weapon.fireRate = fireRate;
        weapon.magSize = magSize;
        weapon.reserveAmmo = reserveAmmo;
        weapon.adsZoomFOV = zoom;
        weapon.scopeOverlay = scope;
        weapon.fireSound = new AudioClip { name = name + "Shot" };
        weapon.reloadSound = new AudioClip { name = name + "Reload" };
        weapon.viewModelPrefab = Prefab(name + "Model");
        return weapon;
    }

    private static void BuildPrefabs()
    {
        decalPrefab = Prefab("BulletDecal");

        deadBodyPrefab = Prefab("DeadBody");
        deadBodyPrefab.AddComponent<Rigidbody>();
        deadBodyPrefab.AddComponent<DeadBodyLifetime>();

        killFeedEntryPrefab = Prefab("KillFeedEntry");
        killFeedEntryPrefab.AddComponent<CanvasGroup>();
        Make("Label", killFeedEntryPrefab).AddComponent<TextMeshProUGUI>();

        playerPrefab = Prefab("Player");
        playerPrefab.AddComponent<NetworkObject>();
        var controller = playerPrefab.AddComponent<CharacterController>();
        controller.radius = 0.4f;
        controller.height = 1.8f;
        controller.center = new Vector3(0f, 0.9f, 0f);
        // Health comes before the scripts that look it up in Awake; the input and weapon scripts
        // start disabled and PlayerSetup turns them on for the owner only.
        playerPrefab.AddComponent<PlayerInputHandler>().enabled = false;
        playerPrefab.AddComponent<PlayerInput>().enabled = false;
        playerPrefab.AddComponent<Health>();
        playerPrefab.AddComponent<PlayerController>();
        var look = playerPrefab.AddComponent<PlayerLook>();
        var weapons = playerPrefab.AddComponent<WeaponController>();
        weapons.enabled = false;
        var manager = playerPrefab.AddComponent<WeaponManager>();
        manager.enabled = false;
        playerPrefab.AddComponent<WeaponMotion>();
        var setup = playerPrefab.AddComponent<PlayerSetup>();
        Set(playerPrefab.AddComponent<DeadBodySpawner>(), "deadBodyPrefab", deadBodyPrefab);

        var holder = Make("CameraHolder", playerPrefab, new Vector3(0f, 1.6f, 0f));
        var camera = holder.AddComponent<Camera>();
        camera.enabled = false;
        var listener = holder.AddComponent<AudioListener>();
        listener.enabled = false;
        var firePoint = Make("FirePoint", holder);
        var viewModel = Make("ViewModel", holder);

        // The model is what the owner's own camera must not see; its hit boxes go with it.
        var model = Make("Model", playerPrefab);
        Box(Make("Body", model), new Vector3(0f, 0.7f, 0f), new Vector3(0.8f, 1.4f, 0.8f), "Player");
        var head = Make("Head", model);
        head.tag = "Head";
        Box(head, new Vector3(0f, 1.6f, 0f), new Vector3(0.5f, 0.4f, 0.5f), "Player");

        Set(look, "cameraHolder", holder.transform);
        Set(look, "playerCamera", camera);
        Set(setup, "playerCamera", camera);
        Set(setup, "audioListener", listener);
        Set(setup, "ownerHiddenRoots", new[] { model.transform });
        Set(manager, "weaponLoadout", Weapons);
        Set(manager, "viewModelParent", viewModel.transform);
        Set(weapons, "firePoint", firePoint.transform);
        Set(weapons, "targetLayer", (LayerMask)(1 << LayerMask.NameToLayer("Player")));
        Set(weapons, "environmentLayer", (LayerMask)(1 << LayerMask.NameToLayer("Environment")));
        Set(weapons, "hitSound", new AudioClip { name = "Hit" });
        Set(weapons, "headshotSound", new AudioClip { name = "Headshot" });
        Set(weapons, "localAudioSource", Make("LocalAudio", playerPrefab).AddComponent<AudioSource>());
        Set(weapons, "worldAudioSource", Make("WorldAudio", playerPrefab).AddComponent<AudioSource>());
    }

    private static void BuildMainMenu()
    {
        var network = Make("NetworkManager");
        network.AddComponent<UnityTransport>();
        network.AddComponent<NetworkManager>();
        var game = Make("GameManager");
        game.AddComponent<GameManager>();
        var lobby = Make("LobbyManager");
        lobby.AddComponent<LobbyManager>();
        var session = Make("SessionManager");
        session.AddComponent<SessionManager>();

        var canvas = Make("Canvas");
        var ui = canvas.AddComponent<MainMenuUI>();
        var mainView = Make("MainView", canvas);
        var lobbyView = Make("LobbyView", canvas);
        Set(ui, "mainView", mainView);
        Set(ui, "createGameButton", Button("CreateGame", mainView));
        Set(ui, "joinGameButton", Button("JoinGame", mainView));
        Set(ui, "joinCodeInput", Make("JoinCode", mainView).AddComponent<TMP_InputField>());
        Set(ui, "lobbyView", lobbyView);
        Set(ui, "lobbyCodeText", Make("LobbyCode", lobbyView).AddComponent<TextMeshProUGUI>());
        Set(ui, "copyCodeButton", Button("CopyCode", lobbyView));
        Set(ui, "playerListText", Make("PlayerList", lobbyView).AddComponent<TextMeshProUGUI>());
        Set(ui, "startGameButton", Button("StartGame", lobbyView));
        Set(ui, "leaveLobbyButton", Button("LeaveLobby", lobbyView));
        Set(ui, "statusText", Make("Status", canvas).AddComponent<TextMeshProUGUI>());

        Activate(network, game, lobby, session, canvas);
    }

    private static void BuildGame()
    {
        var level = Make("Level");
        // A long hall, so a bunny-hop chain has room to reach its cap.
        Box(Make("Floor", level), new Vector3(0f, -0.5f, 50f), new Vector3(20f, 1f, 140f), "Environment");
        Box(Make("WallLeft", level), new Vector3(-10.5f, 5f, 50f), new Vector3(1f, 10f, 140f), "Environment");
        Box(Make("WallRight", level), new Vector3(10.5f, 5f, 50f), new Vector3(1f, 10f, 140f), "Environment");
        Box(Make("WallBack", level), new Vector3(0f, 5f, -20.5f), new Vector3(20f, 10f, 1f), "Environment");
        Box(Make("WallFront", level), new Vector3(0f, 5f, 120.5f), new Vector3(20f, 10f, 1f), "Environment");
        // A low roof to the right of the first spawn point, for the ceiling stop.
        Box(Make("Roof", level), new Vector3(6f, 3f, 0f), new Vector3(4f, 1f, 4f), "Environment");

        // Spawn points along +z, all facing +z, so the host sees the next player straight ahead.
        var spawner = Make("PlayerSpawner");
        spawner.AddComponent<NetworkObject>();
        var spawnerScript = spawner.AddComponent<PlayerSpawner>();
        Set(spawnerScript, "playerPrefab", playerPrefab);
        Set(spawnerScript, "spawnPoints", Enumerable.Range(0, 3)
            .Select(i => Make("SpawnPoint" + i, level, new Vector3(0f, 0f, 10f * i)).transform).ToArray());

        var decals = Make("BulletDecalManager");
        Set(decals.AddComponent<BulletDecalManager>(), "decalPrefab", decalPrefab);

        var canvas = Make("Hud");
        var hud = canvas.AddComponent<HudUI>();
        Set(hud, "crosshair", Image("Crosshair", canvas).gameObject);
        Set(hud, "hitmarker", Image("Hitmarker", canvas).gameObject);
        Set(hud, "ammoText", Make("Ammo", canvas).AddComponent<TextMeshProUGUI>());
        Set(hud, "weaponNameText", Make("WeaponName", canvas).AddComponent<TextMeshProUGUI>());
        Set(hud, "healthText", Make("Health", canvas).AddComponent<TextMeshProUGUI>());
        Set(hud, "scopeOverlayImage", Image("ScopeOverlay", canvas));
        Set(hud, "killFeedRoot", Make("KillFeed", canvas).transform);
        Set(hud, "killFeedEntryPrefab", killFeedEntryPrefab);
        Set(hud, "eliminationPopupText", Make("EliminationPopup", canvas).AddComponent<TextMeshProUGUI>());
        Set(hud, "damageVolume", Make("DamageVolume", canvas).AddComponent<Volume>());

        Activate(level, spawner, decals, canvas);
    }

    /// <summary>
    /// A root starts inactive, so Awake waits until its fields are wired, as when a scene loads.
    /// </summary>
    private static GameObject Make(string name, GameObject parent = null, Vector3 position = default)
    {
        var go = new GameObject(name);
        if (parent == null)
            go.SetActive(false);
        go.transform.SetParent(parent?.transform, false);
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// A prefab is an inactive root that scene loads keep.
    /// </summary>
    private static GameObject Prefab(string name)
    {
        var go = Make(name);
        Object.DontDestroyOnLoad(go);
        return go;
    }

    private static Image Image(string name, GameObject parent) => Make(name, parent).AddComponent<Image>();

    private static Button Button(string name, GameObject parent) => Image(name, parent).gameObject.AddComponent<Button>();

    private static void Box(GameObject go, Vector3 center, Vector3 size, string layer)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        go.layer = LayerMask.NameToLayer(layer);
    }

    private static void Activate(params GameObject[] roots)
    {
        foreach (var root in roots)
            root.SetActive(true);
    }

    /// <summary>
    /// Sets a serialized field, private ones too, as Unity's loader does.
    /// </summary>
    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
