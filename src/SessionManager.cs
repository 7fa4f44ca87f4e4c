/*
 * Ties relay, lobby and Netcode together into create, join, start and leave actions for a game
 * session. Creating allocates the relay first, stores its join code in a new lobby, then starts
 * the host. Joining reverses this, reading the code from the lobby before joining the relay and
 * starting the client. OnDisconnected fires both from Disconnect and when Netcode reports the
 * local client disconnected.
 */
using System.Threading.Tasks;
using UnityEngine;
using Unity.Netcode;
using Unity.Services.Lobbies;
using UnityEngine.SceneManagement;

public class SessionManager : MonoBehaviour
{
    [SerializeField] private int maxPlayers = 8;

    public static SessionManager Instance { get; private set; }

    public string LobbyCode => LobbyManager.Instance?.CurrentLobby?.LobbyCode;

    public event System.Action OnGameStarted;
    public event System.Action OnDisconnected;

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
    }

    private void OnDisable()
    {
        if (NetworkManager.Singleton != null)
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
    }

    public async Task CreateGame()
    {
        string relayJoinCode = await RelayManager.CreateRelay(maxPlayers);
        await LobbyManager.Instance.CreateLobby("Game Lobby", maxPlayers, relayJoinCode);
        NetworkManager.Singleton.StartHost();
        Debug.Log("Host started");
    }

    public async Task JoinGame(string lobbyCode)
    {
        string relayJoinCode = await LobbyManager.Instance.JoinLobbyByCode(lobbyCode);
        await RelayManager.JoinRelay(relayJoinCode);
        NetworkManager.Singleton.StartClient();
        Debug.Log("Client started");
    }

    public void StartGame()
    {
        // Only the host loads the scene, through Netcode's scene manager, so connected clients
        // follow it.
        if (!NetworkManager.Singleton.IsHost) return;
        NetworkManager.Singleton.SceneManager.LoadScene("Game", LoadSceneMode.Single);
        OnGameStarted?.Invoke();
    }

    public async void Disconnect()
    {
        // Netcode shuts down before the lobby is left, and the main menu loads only after
        // OnDisconnected listeners run.
        NetworkManager.Singleton.Shutdown();
        await LobbyManager.Instance.LeaveLobby();
        OnDisconnected?.Invoke();
        SceneManager.LoadScene("MainMenu");
    }

    private void OnClientDisconnect(ulong clientId)
    {
        if (clientId == NetworkManager.Singleton.LocalClientId)
        {
            Debug.Log("Disconnected from server");
            OnDisconnected?.Invoke();
        }
    }
}
