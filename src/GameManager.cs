/*
 * Keeps one persistent instance that, when its first frame starts, initializes Unity Services and
 * then signs the player in anonymously, exposing whether that has finished.
 */
using UnityEngine;
using Unity.Netcode;
using Unity.Services.Core;
using Unity.Services.Authentication;
using System.Threading.Tasks;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public bool IsSignedIn { get; private set; }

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

    private async void Start()
    {
        await InitializeServices();
    }

    private async Task InitializeServices()
    {
        await UnityServices.InitializeAsync();

        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        
        // Reached only after both awaits succeed, so code needing a player ID can check this flag
        // first.
        IsSignedIn = true;
        Debug.Log($"Signed in as {AuthenticationService.Instance.PlayerId}");
    }
}
