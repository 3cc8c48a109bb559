// The host's part: adds the plug-in as the mod loader does, plays the game's part and reads a player's commands.
using System.Reflection;
using BepInEx;
using HawkNetworking;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

var playerName = args.Length > 0 ? args[0] : "Player";
var plugin = typeof(Plugin).GetCustomAttribute<BepInPlugin>();
// AddComponent runs the plug-in's Awake at once, before any game object below exists.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Console.WriteLine($"loaded {plugin.Name} {plugin.Version}");
// Each singleton's Awake stores it as Instance; the arcade lobby is kept for "mode" and Mode().
new GameObject("GameInstance").AddComponent<GameInstance>();
var lobby = new GameObject("ArcadeInstance").AddComponent<ArcadeInstance>().GetLobbyInstance();
// Both menu canvases start active, so "back" hides the world menu first.
var world = new GameObject("UIMainMenuWorldCanvas").AddComponent<UIMainMenuWorldCanvas>();
var arcade = new GameObject("UIMainMenuArcadeCanvas").AddComponent<UIMainMenuArcadeCanvas>();
// Copying the prefab runs the machine canvas's Awake, which hooks its accept button to
// ActivateMode with pickedMode.
var machine = Object.Instantiate(GameBundle.Instance.LoadAsset<GameObject>("UIPlayerBasedOfficalModeArcadeMachineCanvas"))
    .GetComponent<UIPlayerBasedOfficalModeArcadeMachineCanvas>();
// Raises sceneLoaded once, with every object above already a scene root.
SceneManager.LoadScene("MainMenu");
GameObject menu = null;

for (string line; (line = Console.ReadLine()) != null;)
{
    // For "type Canvas/Name Bob's room" the command is "type" and rest is "Canvas/Name Bob's
    // room"; the type case then splits off "Canvas/Name" and keeps "Bob's room".
    var command = line.Split(' ')[0];
    var rest = line[command.Length..].Trim();
    // The status from before the command lets the reply show the status whenever the command
    // changed it.
    var (mode, said) = (Mode(), "done: " + line);
    try
    {
        switch (command)
        {
            case "world": world.Show(); break;
            case "arcade": arcade.Show(); break;
            case "back":
                if (world.gameObject.activeSelf) world.OnBackButtonClicked(); else arcade.OnBackButtonClicked();
                break;
            case "click": Find(rest).GetComponent<Button>().onClick.Invoke(); break;
            case "type":
                var path = rest.Split(' ')[0];
                Find(path).GetComponent<TMP_InputField>().text = rest[path.Length..].TrimStart(' ');
                break;
            case "tree":
                foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                    Print(root.transform, "");
                continue;
            case "host":
                var host = Network();
                host.maxPlayerCount = GameInstance.Instance.GetMaxAllowedPlayers();
                host.GetLobby().data["playermaxcount"] = host.maxPlayerCount.ToString();
                host.SetServerName(playerName);
                said = $"server: {host.serverName}, cap: {host.GetMaxPlayerCount()}";
                break;
            case "join":
                var client = Network();
                // A zero local cap leaves the raw lobby text to set the slot count; for example,
                // "join 250" stores "250".
                client.maxPlayerCount = 0;
                client.GetLobby().data["playermaxcount"] = rest;
                said = "joined";
                break;
            case "players":
                Object.Destroy(menu);
                menu = Object.Instantiate(GameBundle.Instance.LoadAsset<GameObject>("UIMultiplayerMenuCanvas"));
                var row = menu.GetComponentInChildren<HorizontalLayoutGroup>().transform;
                said = $"slots: {row.childCount}, under Viewport: {row.parent.name == "Viewport"}";
                break;
            case "mode":
                var set = rest.Split(' ');
                // "mode ActivateMode 2" passes official mode 2, and no number passes -1; an
                // unknown mode name makes Enum.Parse throw.
                lobby.ServerSetArcadeMode(Enum.Parse<ArcadeMode>(set[0]), null, set.Length > 1 ? int.Parse(set[1]) : -1);
                break;
            case "press":
                foreach (var button in StartButtons())
                    button.Press(rest == "local" ? GameInstance.Instance.GetFirstLocalPlayerController() : new PlayerController());
                break;
            case "machine":
                machine.pickedMode = int.Parse(rest);
                machine.Show();
                break;
            default:
                Console.WriteLine("commands: world, arcade, back, click PATH, type PATH TEXT, tree, host, join N, players, mode MODE [N], press local|remote, machine N");
                continue;
        }
        // Mode and press always print the status; other commands print it only if it changed, and
        // otherwise their own reply.
        Console.WriteLine(Mode() != mode || command is "mode" or "press" ? Mode() : said);
    }
    catch (Exception e)
    {
        // Awake and other calls made through reflection wrap their exception, so the inner message
        // is shown.
        Console.WriteLine("failed: " + (e.InnerException ?? e).Message);
    }
}

// The constructor makes a new manager the default instance, so later calls reuse it.
SteamP2PNetworkManager Network() => SteamP2PNetworkManager.SteamInstance ?? new SteamP2PNetworkManager { playerName = playerName };

TouchInteractButton[] StartButtons() => SceneManager.GetActiveScene().GetRootGameObjects()
    .Select(root => root.GetComponent<TouchInteractButton>()).Where(button => button != null).ToArray();

string Mode() => $"mode: {lobby.arcadeMode}, official mode: {lobby.GetActiveModeInfo()}, start buttons: {StartButtons().Length}";

GameObject Find(string path)
{
    // "Canvas/Box/Name" finds root "Canvas", then "Box/Name" below it; a path without a slash
    // makes the range throw.
    var slash = path.IndexOf('/');
    return SceneManager.GetActiveScene().GetRootGameObjects().First(root => root.name == path[..slash])
        .transform.Find(path[(slash + 1)..]).gameObject;
}

void Print(Transform transform, string indent)
{
    // Skip(1) drops the transform, which is always first; components with a public text field show
    // it, with newlines escaped.
    var components = transform.gameObject.GetComponents<Component>().Skip(1).Select(component =>
        component.GetType().Name + (component.GetType().GetField("text")?.GetValue(component) is string text ? $" '{text.Replace("\n", "\\n")}'" : ""));
    Console.WriteLine($"{indent}{transform.name}{(transform.gameObject.activeSelf ? "" : " (inactive)")} [{string.Join(", ", components)}]");
    for (int i = 0; i < transform.childCount; i++)
        Print(transform.GetChild(i), indent + "  ");
}
