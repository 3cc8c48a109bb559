using System.Linq;
using HarmonyLib;
using HawkNetworking;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The patches and the stored settings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// Static, so the plug-in is added once; the constructor spares its root when clearing the
    /// scene.
    /// </summary>
    static readonly Plugin plugin;
    readonly ArcadeLobbyInfoInstance lobby;

    static JobTests() => plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    // A fresh game on the main menu, settings back to their defaults.
    public JobTests()
    {
        // GetRootGameObjects returns a copy, so detaching roots inside the loop doesn't disturb
        // it.
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects().Where(root => root != plugin.gameObject))
            Object.Destroy(root);
        HawkNetworkManager.DefaultInstance = null;
        new GameObject("GameInstance").AddComponent<GameInstance>();
        lobby = new GameObject("ArcadeInstance").AddComponent<ArcadeInstance>().GetLobbyInstance();
        SceneManager.LoadScene("MainMenu");
        Apply("", "");
    }

    /// <summary>
    /// Paths are relative to the canvas; a path that names nothing makes Find give null, and the
    /// helper then throws.
    /// </summary>
    static Transform Canvas(string path) => UIWobblyLobbySettingsCanvas.Instance.transform.Find(path);
    static void Click(string path) => Canvas(path).GetComponent<Button>().onClick.Invoke();
    static void Type(string path, string text) => Canvas(path).GetComponent<TMP_InputField>().text = text;
    static string Text(string path) => Canvas(path).GetComponent<TMP_InputField>().text;
    static bool Active(string path) => Canvas(path).gameObject.activeSelf;

    /// <summary>
    /// On a valid size the box closes again; on an invalid one it stays open with ErrorText shown.
    /// </summary>
    static void Apply(string size, string name)
    {
        Click("SettingsButton");
        Type("SettingsBox/LobbySize", size);
        Type("SettingsBox/LobbyName", name);
        Click("SettingsBox/ApplyButton");
    }

    /// <summary>
    /// A new manager for "Alice" is told to use "Game"; the tests expect the stored template with
    /// %{Player.Name} replaced, or just "Alice" when the stored name is empty.
    /// </summary>
    static string ServerName()
    {
        var network = new SteamP2PNetworkManager { playerName = "Alice" };
        network.SetServerName("Game");
        return network.serverName;
    }

    /// <summary>
    /// Returns the slot row, the first HorizontalLayoutGroup in the copy.
    /// </summary>
    static Transform OpenMultiplayerMenu() =>
        Object.Instantiate(GameBundle.Instance.LoadAsset<GameObject>("UIMultiplayerMenuCanvas")).GetComponentInChildren<HorizontalLayoutGroup>().transform;

    static string Children(Transform parent) => string.Join(", ", Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).name));

    static TouchInteractButton[] StartButtons() => SceneManager.GetActiveScene().GetRootGameObjects()
        .Select(root => root.GetComponent<TouchInteractButton>()).Where(button => button != null).ToArray();

    [Fact]
    public void PluginLoadsItsBundleAndAppliesEveryPatch()
    {
        Assert.Same(plugin, Plugin.Instance);
        Assert.NotNull(Prefabs.AssetBundle.LoadAsset<GameObject>("UIWobblyLobbySettingsCanvas"));
        // Counts the methods patched under this Harmony ID; adding or removing a patch changes the
        // expected 9.
        Assert.Equal(9, Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains("aldatro.wobblylobby")));
    }

    [Fact]
    public void MainMenuSceneAloneMakesTheCanvasHiddenWithBoxesClosed()
    {
        var before = UIWobblyLobbySettingsCanvas.Instance;
        // Loading another scene keeps the canvas; only a main-menu load replaces it.
        SceneManager.LoadScene("Arcade");
        Assert.Same(before, UIWobblyLobbySettingsCanvas.Instance);
        SceneManager.LoadScene("MainMenu");
        Assert.NotSame(before, UIWobblyLobbySettingsCanvas.Instance);
        Assert.False(UIWobblyLobbySettingsCanvas.Instance.gameObject.activeSelf);
        Assert.False(Active("SettingsBox") || Active("InfoBox"));
        Click("InfoButton");
        Assert.True(Active("InfoBox"));
    }

    [Fact]
    public void CanvasFollowsTheWorldAndArcadeMenus()
    {
        var canvas = UIWobblyLobbySettingsCanvas.Instance.gameObject;
        var world = new GameObject("World").AddComponent<UIMainMenuWorldCanvas>();
        var arcade = new GameObject("Arcade").AddComponent<UIMainMenuArcadeCanvas>();
        world.Show();
        Assert.True(canvas.activeSelf);
        world.OnBackButtonClicked();
        Assert.False(canvas.activeSelf);
        arcade.Show();
        Assert.True(canvas.activeSelf);
        arcade.OnBackButtonClicked();
        Assert.False(canvas.activeSelf);
    }

    [Fact]
    public void SettingsPanelFillsStoresClearsAndCloses()
    {
        Click("SettingsButton");
        Assert.Equal("", Text("SettingsBox/LobbySize") + Text("SettingsBox/LobbyName"));
        // The name is stored as typed, placeholder and all, and shown that way when the box is
        // reopened.
        Apply("6", "%{Player.Name}'s room");
        Assert.False(Active("SettingsBox"));
        Click("SettingsButton");
        Assert.Equal("6 %{Player.Name}'s room", Text("SettingsBox/LobbySize") + " " + Text("SettingsBox/LobbyName"));
        Click("SettingsBox/DefaultButton");
        Assert.Equal("", Text("SettingsBox/LobbySize") + Text("SettingsBox/LobbyName"));
        Click("InfoButton");
        Click("InfoBox/BackButton");
        Assert.False(Active("InfoBox"));
        // Back drops a typed but unapplied name and also closes the info box opened over the
        // settings.
        Type("SettingsBox/LobbyName", "x");
        Click("InfoButton");
        Click("SettingsBox/BackButton");
        Assert.False(Active("SettingsBox") || Active("InfoBox") || Text("SettingsBox/LobbyName") != "");
    }

    [Fact]
    public void ApplyRejectsASizeBelowOneAndTakesDefaultsForTheRest()
    {
        Apply("7", "%{Player.Name}'s room");
        // Size 0 is refused: the box stays open with the error, and the 7 and the name from before
        // stay in force.
        Apply("0", "other");
        Assert.True(Active("SettingsBox") && Active("SettingsBox/ErrorText"));
        Assert.Equal("Invalid lobby size\n(must be 1 or higher)", Canvas("SettingsBox/ErrorText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(7, GameInstance.Instance.GetMaxAllowedPlayers());
        Assert.Equal("Alice's room", ServerName());
        // A size that isn't a number, with an empty name, falls back to 4 players and the bare
        // player name.
        Apply("many", "");
        Assert.Equal((4, "Alice"), (GameInstance.Instance.GetMaxAllowedPlayers(), ServerName()));
    }

    [Fact]
    public void LobbySizeIsThePlayerCap()
    {
        // The host side has no upper bound here: 300 is taken as is, unlike a client's lobby value
        // of 251.
        Apply("300", "");
        Assert.Equal(300, GameInstance.Instance.GetMaxAllowedPlayers());
    }

    [Fact]
    public void ServerGetsTheTemplateWithThePlayersName()
    {
        Apply("", "%{Player.Name}'s room, by %{Player.Name}");
        Assert.Equal("Alice's room, by Alice", ServerName());
    }

    [Fact]
    public void MultiplayerMenuShowsTheSessionCapInAScrollView()
    {
        // Building the manager makes it the default, so its cap of 7 sets the host's slot count.
        new SteamP2PNetworkManager { maxPlayerCount = 7 };
        var row = OpenMultiplayerMenu();
        Assert.Equal("Viewport", row.parent.name);
        Assert.Same(row, row.parent.parent.GetComponent<ScrollRect>().content);
        Assert.Equal(ContentSizeFitter.FitMode.PreferredSize, row.GetComponent<ContentSizeFitter>().horizontalFit);
        var layout = row.GetComponent<HorizontalLayoutGroup>();
        Assert.Equal((20, 20, 20f), (layout.padding.left, layout.padding.right, layout.spacing));
        Assert.Equal("Player 1, Player 2, Player 3, Player 4, Player 5, Player 6, Player 7", Children(row));
    }

    [Theory]
    [InlineData(null, 4)]
    [InlineData("250", 250)]
    [InlineData("251", 4)]
    [InlineData("0", 4)]
    [InlineData("x", 4)]
    public void ClientSlotsComeFromLobbyDataWithinSteamsBounds(string playerMaxCount, int slots)
    {
        if (playerMaxCount != null)
            new SteamP2PNetworkManager().GetLobby().data["playermaxcount"] = playerMaxCount;
        Assert.Equal(slots, OpenMultiplayerMenu().childCount);
    }

    [Fact]
    public void LocalPressOnTheStartButtonMovesAnActiveModeToVoting()
    {
        // Activating official mode 2 puts one start button among the scene roots, at a fixed spot.
        lobby.ServerSetArcadeMode(ArcadeMode.ActivateMode, null, 2);
        var button = StartButtons().Single();
        Assert.Equal((-2.75f, 1f, -121f), (button.transform.position.x, button.transform.position.y, button.transform.position.z));
        // A press by a non-local player changes nothing; the local player's press moves to voting
        // and removes the button.
        button.Press(new PlayerController());
        Assert.Equal(ArcadeMode.ActivateMode, lobby.arcadeMode);
        button.Press(GameInstance.Instance.localPlayer);
        Assert.Equal(ArcadeMode.PlayerBasedOfficalModeVoting, lobby.arcadeMode);
        Assert.Empty(StartButtons());
    }

    [Fact]
    public void StartButtonIsReplacedRemovedAndIdleWithoutAnActiveMode()
    {
        lobby.ServerSetArcadeMode(ArcadeMode.ActivateMode, null, 1);
        var first = StartButtons().Single();
        lobby.ServerSetArcadeMode(ArcadeMode.ActivateMode, null, 2);
        var second = StartButtons().Single();
        Assert.NotSame(first, second);
        // The old button, pressed after a new arcade singleton takes over, leaves the new lobby at
        // None.
        var fresh = new GameObject("ArcadeInstance").AddComponent<ArcadeInstance>().GetLobbyInstance();
        second.Press(GameInstance.Instance.localPlayer);
        Assert.Equal(ArcadeMode.None, fresh.arcadeMode);
        lobby.ServerSetArcadeMode(ArcadeMode.None);
        Assert.Empty(StartButtons());
    }

    [Fact]
    public void ArcadeMachineGetsOneSelectAndStartButton()
    {
        var machine = Object.Instantiate(GameBundle.Instance.LoadAsset<GameObject>("UIPlayerBasedOfficalModeArcadeMachineCanvas"))
            .GetComponent<UIPlayerBasedOfficalModeArcadeMachineCanvas>();
        var buttons = machine.transform.Find("Buttons");
        var accept = buttons.Find("AcceptButton");
        var accepted = 0;
        accept.GetComponent<Button>().onClick.AddListener(() => accepted++);
        machine.pickedMode = 3;
        // Showing twice must not add a second start button, so the row holds the one added button
        // and AcceptButton.
        machine.Show();
        machine.Show();
        Assert.Equal("Lock in Game Mode and Start Button, AcceptButton", Children(buttons));
        Assert.Equal("Select Mode", accept.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(2, accept.gameObject.GetComponentsInChildren<MonoBehaviour>().Length);
        var start = buttons.GetChild(0);
        Assert.Equal("Select & Start", start.GetComponentInChildren<TextMeshProUGUI>().text);
        start.GetComponent<Button>().onClick.Invoke();
        // One click on the start button fires the accept listener once, sets official mode 3 from
        // pickedMode and moves straight to voting.
        Assert.Equal((1, 3, ArcadeMode.PlayerBasedOfficalModeVoting), (accepted, lobby.GetActiveModeInfo(), lobby.arcadeMode));
    }
}
