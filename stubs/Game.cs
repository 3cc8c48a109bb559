// Stand-in for the game, its HawkNetworking and the Steam lobby: plain and local, no network, no Steam client.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnitySingleton<T> : MonoBehaviour where T : UnitySingleton<T>
{
    public static T Instance;
    public static bool InstanceExists => Instance != null;

    protected virtual void Awake() => Instance = (T)this;
}

public class GameInstance : UnitySingleton<GameInstance>
{
    public PlayerController localPlayer = new PlayerController { local = true };

    public int GetMaxAllowedPlayers() => 4;
    public PlayerController GetFirstLocalPlayerController() => localPlayer;
}

public class PlayerController
{
    public bool local;

    public bool IsLocal() => local;
}

public class UICanvas : MonoBehaviour
{
    protected virtual void Awake() { }
    public virtual void Show() => gameObject.SetActive(true);
    public void Hide() => gameObject.SetActive(false);
    public void ForceHide() => Hide();
}

public class UIMainMenuWorldCanvas : UICanvas
{
    public override void Show() => base.Show();
    public void OnBackButtonClicked() => Hide();
}

public class UIMainMenuArcadeCanvas : UICanvas
{
    public override void Show() => base.Show();
    public void OnBackButtonClicked() => Hide();
}

public class UIMultiplayerMenuPlayerButton : MonoBehaviour { }

public class UIMultiplayerMenuCanvas : MonoBehaviour
{
    [SerializeField] private UIMultiplayerMenuPlayerButton[] playerButtons;

    // Sets up every slot: numbers it.
    private void Awake()
    {
        for (int i = 0; i < playerButtons.Length; i++)
            playerButtons[i].name = "Player " + (i + 1);
    }
}

public enum ArcadeMode { None, ActivateMode, PlayerBasedOfficalModeVoting }

public class ArcadeInstance : UnitySingleton<ArcadeInstance>
{
    readonly ArcadeLobbyInfoInstance lobby = new ArcadeLobbyInfoInstance();

    public ArcadeLobbyInfoInstance GetLobbyInstance() => lobby;
}

public class ArcadeLobbyInfoInstance
{
    public ArcadeMode arcadeMode;
    int? activeMode;

    public void ServerSetArcadeMode(ArcadeMode arcadeMode, string activeModID = null, int officalArcadeMode = -1, int mapIndex = -1)
    {
        this.arcadeMode = arcadeMode;
        if (arcadeMode == ArcadeMode.ActivateMode)
            activeMode = officalArcadeMode;
    }

    // The activated official mode; null before any.
    public int? GetActiveModeInfo() => activeMode;
}

public class TouchInteractButton : MonoBehaviour
{
    public UnityEvent onButtonPressed = new UnityEvent();
    bool started;
    PlayerController lastPresser;

    public void NetworkStart(object networkObject) => started = true;
    public PlayerController GetLastPresserController() => lastPresser;

    // A player's press counts once the button is network-started.
    public void Press(PlayerController presser)
    {
        if (!started)
            return;
        lastPresser = presser;
        onButtonPressed.Invoke();
    }
}

public class UIPlayerBasedOfficalModeArcadeMachineCanvas : UICanvas
{
    [SerializeField] private Button acceptButton;
    public int pickedMode;

    protected override void Awake() => acceptButton.onClick.AddListener(() =>
        ArcadeInstance.Instance.GetLobbyInstance().ServerSetArcadeMode(ArcadeMode.ActivateMode, null, pickedMode));

    public override void Show() => base.Show();
}

// The game's own prefabs (game.bundle).
public static class GameBundle
{
    public static readonly AssetBundle Instance =
        AssetBundle.LoadFromMemory(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "game.bundle")));
}

namespace HawkNetworking
{
    public class HawkNetworkManager
    {
        public static HawkNetworkManager DefaultInstance;
        public static bool InstanceExists => DefaultInstance != null;
        public string serverName;
        public int maxPlayerCount;

        public HawkNetworkManager() => DefaultInstance = this;

        public void SetServerName(string serverName) => this.serverName = serverName;
        public int GetMaxPlayerCount() => maxPlayerCount;
    }

    public class SteamP2PNetworkManager : HawkNetworkManager
    {
        public static SteamP2PNetworkManager SteamInstance => DefaultInstance as SteamP2PNetworkManager;
        public string playerName;
        readonly Steamworks.Data.Lobby lobby = new Steamworks.Data.Lobby();

        public string GetMyPlayerName() => playerName;
        public Steamworks.Data.Lobby GetLobby() => lobby;
    }
}

namespace Steamworks.Data
{
    /// <summary>
    /// Lobby data here is a local dictionary written directly; in Facepunch.Steamworks, Lobby is a
    /// struct whose GetData and SetData go through Steam.
    /// </summary>
    public class Lobby
    {
        public readonly Dictionary<string, string> data = new Dictionary<string, string>();

        public string GetData(string key) => data.TryGetValue(key, out var value) ? value : "";
    }
}
