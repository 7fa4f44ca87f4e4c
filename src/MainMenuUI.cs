/*
 * A two-view menu. The main view creates a game or joins one by code; the lobby view shows the
 * code and player list, with start and leave buttons. Button handlers forward to the
 * SessionManager singleton and switch to the lobby view only after the call succeeds. On failure
 * they show the exception message and re-enable the buttons. The player list is redrawn from
 * LobbyManager's OnLobbyUpdated event, which Start requires LobbyManager.Instance to provide.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour
{
    [Header("Main View")]
    [SerializeField] private GameObject mainView;
    [SerializeField] private Button createGameButton;
    [SerializeField] private Button joinGameButton;
    [SerializeField] private TMP_InputField joinCodeInput;

    [Header("Lobby View")]
    [SerializeField] private GameObject lobbyView;
    [SerializeField] private TextMeshProUGUI lobbyCodeText;
    [SerializeField] private Button copyCodeButton;
    [SerializeField] private TextMeshProUGUI playerListText;
    [SerializeField] private Button startGameButton;
    [SerializeField] private Button leaveLobbyButton;

    [SerializeField] private TextMeshProUGUI statusText;

    void Start()
    {
        SetStatus("");
        ShowMainView();

        createGameButton.onClick.AddListener(OnCreateGame);
        joinGameButton.onClick.AddListener(OnJoinGame);
        startGameButton.onClick.AddListener(OnStartGame);
        leaveLobbyButton.onClick.AddListener(OnLeaveLobby);
        copyCodeButton.onClick.AddListener(OnCopyCode);

        LobbyManager.Instance.OnLobbyUpdated += UpdatePlayerList;
    }

    void OnDestroy()
    {
        if (LobbyManager.Instance != null)
            LobbyManager.Instance.OnLobbyUpdated -= UpdatePlayerList;
    }

    void ShowMainView()
    {
        mainView.SetActive(true);
        lobbyView.SetActive(false);
    }

    void ShowLobbyView()
    {
        mainView.SetActive(false);
        lobbyView.SetActive(true);
    }

    /// <summary>
    /// async void, so nothing awaits this call and its exceptions must be caught here. Create and
    /// join stay disabled during the await to prevent a second request.
    /// </summary>
    private async void OnCreateGame()
    {
        SetStatus("Creating game...");
        createGameButton.interactable = false;
        joinGameButton.interactable = false;

        try
        {
            await SessionManager.Instance.CreateGame();
            lobbyCodeText.text = "Code: " + SessionManager.Instance.LobbyCode;
            // Only the creator sees the start button; the join path hides it.
            startGameButton.gameObject.SetActive(true);
            SetStatus("");
            ShowLobbyView();
        }
        catch (System.Exception e)
        {
            SetStatus("Failed: " + e.Message);
            createGameButton.interactable = true;
            joinGameButton.interactable = true;
        }
    }

    private async void OnJoinGame()
    {
        // Trimmed, so an input of only whitespace counts as empty and never reaches JoinGame.
        string code = joinCodeInput.text.Trim();

        if (string.IsNullOrEmpty(code))
        {
            SetStatus("Enter a lobby code");
            return;
        }

        SetStatus("Joining...");
        createGameButton.interactable = false;
        joinGameButton.interactable = false;

        try
        {
            await SessionManager.Instance.JoinGame(code);
            // Shows the code as the player typed it, after trimming, instead of reading it back
            // from SessionManager.
            lobbyCodeText.text = "Code: " + code;
            startGameButton.gameObject.SetActive(false);
            SetStatus("");
            ShowLobbyView();
        }
        catch (System.Exception e)
        {
            SetStatus("Failed: " + e.Message);
            createGameButton.interactable = true;
            joinGameButton.interactable = true;
        }
    }

    private void OnStartGame()
    {
        SessionManager.Instance.StartGame();
    }

    /// <summary>
    /// The success paths leave create and join disabled, so leaving must re-enable them.
    /// </summary>
    private void OnLeaveLobby()
    {
        SessionManager.Instance.Disconnect();
        ShowMainView();
        createGameButton.interactable = true;
        joinGameButton.interactable = true;
        SetStatus("");
    }

    private void UpdatePlayerList(Unity.Services.Lobbies.Models.Lobby lobby)
    {
        if (lobby == null) return;

        string list = "";
        for (int i = 0; i < lobby.Players.Count; i++)
        {
            // Players are numbered by their position in the list, and the host is tagged by
            // comparing Ids. A host in the second slot reads "Player 2 (Host)".
            string tag = lobby.Players[i].Id == lobby.HostId ? " (Host)" : "";
            list += $"Player {i + 1}{tag}\n";
        }

        playerListText.text = list;
    }

    private void SetStatus(string message)
    {
        if (statusText != null)
            statusText.text = message;
    }

    void OnCopyCode()
    {
        // Copies to the system clipboard only when a code exists.
        if (!string.IsNullOrEmpty(SessionManager.Instance.LobbyCode))
            GUIUtility.systemCopyBuffer = SessionManager.Instance.LobbyCode;
    }
}
