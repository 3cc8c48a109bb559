/*
 * Changes game behaviour through Harmony patches that ApplyPatches installs. The player limit and
 * server name come from LobbySettings, and the settings canvas is shown and hidden along with two
 * main menu canvases. The multiplayer menu's player slots are rebuilt inside a scroll view sized
 * to the lobby's player count. Arcade mode gets an extra start button both in the world and on the
 * mode selection canvas. Prefixes that return true let the game's method run afterwards with
 * whatever they changed, while the one returning false replaces it outright; assets come from
 * Prefabs.AssetBundle, which must be loaded before these patches fire.
 */
using HarmonyLib;
using HawkNetworking;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.PropertyVariants;

internal static class Patches
{
    /// <summary>
    /// Keeps the one world start button between calls, so a new arcade activation destroys the
    /// previous button before spawning another.
    /// </summary>
    public static GameObject arcadeStartButton;

    // Steam lobbies hold at most 250 members.
    private const int MaxSteamLobbyMembers = 250;

    public static void ApplyPatches()
    {
        Harmony harmony = new Harmony("aldatro.wobblylobby");
        // Scans this class for HarmonyPatch attributes and installs those patches under a single
        // Harmony id.
        harmony.CreateClassProcessor(typeof(Patches)).Patch();
    }

    [HarmonyPatch(typeof(GameInstance), nameof(GameInstance.GetMaxAllowedPlayers))]
    [HarmonyPrefix]
    public static bool GameInstance_GetMaxAllowedPlayers_Prefix(ref int __result)
    {
        __result = LobbySettings.GetLobbySize();
        // Returning false skips the original method, so the game's player limit is exactly the
        // configured lobby size.
        return false;
    }

    [HarmonyPatch(typeof(HawkNetworkManager), nameof(HawkNetworkManager.SetServerName))]
    [HarmonyPrefix]
    public static bool HawkNetworkManager_SetServerName_Prefix(HawkNetworkManager __instance, ref string serverName)
    {
        // Overwrites the caller's name argument with the resolved template; returning true lets
        // the original method use that value.
        serverName = LobbySettings.GetLobbyName();
        return true;
    }

    #region Settings Menu Show/Hide
    [HarmonyPatch(typeof(UIMainMenuWorldCanvas), nameof(UIMainMenuWorldCanvas.Show))]
    [HarmonyPostfix]
    public static void UIMainMenuWorldCanvas_Show_Postfix()
    {
        // Instance stays null until the canvas prefab has been created in the main menu scene, so
        // these calls do nothing before then.
        UIWobblyLobbySettingsCanvas.Instance?.Show();
    }

    [HarmonyPatch(typeof(UIMainMenuArcadeCanvas), nameof(UIMainMenuArcadeCanvas.Show))]
    [HarmonyPostfix]
    public static void UIMainMenuArcadeCanvas_Show_Postfix()
    {
        UIWobblyLobbySettingsCanvas.Instance?.Show();
    }

    [HarmonyPatch(typeof(UIMainMenuWorldCanvas), nameof(UIMainMenuWorldCanvas.OnBackButtonClicked))]
    [HarmonyPostfix]
    public static void UIMainMenuWorldCanvas_OnBackButtonClicked_Postfix()
    {
        UIWobblyLobbySettingsCanvas.Instance?.Hide();
    }

    [HarmonyPatch(typeof(UIMainMenuArcadeCanvas), nameof(UIMainMenuArcadeCanvas.OnBackButtonClicked))]
    [HarmonyPostfix]
    public static void UIMainMenuArcadeCanvas_OnBackButtonClicked_Postfix()
    {
        UIWobblyLobbySettingsCanvas.Instance?.Hide();
    }
    #endregion

    [HarmonyPatch(typeof(UIMultiplayerMenuCanvas), "Awake")]
    [HarmonyPrefix]
    public static bool UIMultiplayerMenuCanvas_Awake_Prefix(UIMultiplayerMenuCanvas __instance)
    {
        // The slot row is moved into a scroll view from the asset bundle and placed where the row
        // was, so extra slots scroll horizontally instead of overflowing the frame.
        Transform frame = __instance.transform.Find("SafeArea/Main/Frame/PlayerButtons");
        RectTransform frameRT = frame.GetComponent<RectTransform>();

        GameObject uiPlayerButtonsPatch = Prefabs.AssetBundle.LoadAsset<GameObject>("UIPlayerButtonsPatch");

        GameObject uiPlayerButtonsPatchUI = GameObject.Instantiate(uiPlayerButtonsPatch.transform.Find("UIPlayerButtonsPatchUI")?.gameObject, frame.parent);

        uiPlayerButtonsPatchUI.transform.position = frame.transform.position;

        frame.SetParent(uiPlayerButtonsPatchUI.transform.Find("Viewport"));

        //fix position on the scroll view
        frameRT.pivot = new Vector2(0, 0.5f);
        // A left pivot makes the row grow rightwards as the fitter widens it, and a zero top
        // offset keeps it flush with the viewport's top edge.
        frameRT.offsetMax = new Vector2(frameRT.offsetMax.x, 0);

        // set the content prop on the scrollrect to the frame
        uiPlayerButtonsPatchUI.GetComponent<UnityEngine.UI.ScrollRect>().content = frame.GetComponent<RectTransform>();

        // Add and set up the horizontal fit
        UnityEngine.UI.ContentSizeFitter fitter = frame.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>();
        // Preferred width lets the content grow with the number of buttons, which gives the scroll
        // rect something to scroll.
        fitter.horizontalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;

        // setting up the layout to adapt
        UnityEngine.UI.HorizontalLayoutGroup layout = frame.GetComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        layout.padding.right = 20;
        layout.padding.left = 20;
        layout.spacing = 20;


        /*
        ========================
        DESTROY OLD SLOTS ADD NEW
        ========================
        */

        FieldInfo playerButtonsField = __instance.GetType().GetField("playerButtons", BindingFlags.Instance | BindingFlags.NonPublic);
        // playerButtons is private, so it is read and replaced through reflection; swapping it in
        // this prefix means the original Awake already sees the new array.
        UIMultiplayerMenuPlayerButton[] oldPlayerButtons = (UIMultiplayerMenuPlayerButton[])playerButtonsField.GetValue(__instance);


        // The slot count defaults to 4 and becomes the network manager's max player count when one
        // exists. If that count is 0, the Steam lobby's playermaxcount data is used instead: "12"
        // gives 12 slots, while "300", "0" or a non-number fall back to 4.
        var maxSlots = 4;
        if (HawkNetworkManager.InstanceExists)
        {
            maxSlots = HawkNetworkManager.DefaultInstance.GetMaxPlayerCount();
            if (maxSlots == 0 && HawkNetworkManager.InstanceExists)
            {
                string lobbySlots = SteamP2PNetworkManager.SteamInstance.GetLobby().GetData("playermaxcount");
                if (int.TryParse(lobbySlots, out int lobbyMaxSlots) && lobbyMaxSlots > 0 && lobbyMaxSlots <= MaxSteamLobbyMembers)
                {
                    maxSlots = lobbyMaxSlots;
                }
                else
                {
                    maxSlots = 4;
                }
            }
        }

        UIMultiplayerMenuPlayerButton[] playerButtons = new UIMultiplayerMenuPlayerButton[maxSlots];
        for (int i = 0; i < maxSlots; i++)
        {
            // Each new slot is a copy of the first existing button, so the original row needs at
            // least one button; the copies are made before the old buttons are destroyed.
            UIMultiplayerMenuPlayerButton createdButton = GameObject.Instantiate(oldPlayerButtons[0]);
            createdButton.transform.SetParent(frame);

            // add created button
            playerButtons[i] = createdButton;
        }
        foreach (UIMultiplayerMenuPlayerButton button in oldPlayerButtons)
        {
            // Destroy is deferred to the end of the frame, so the old buttons still exist during
            // the rest of Awake but are no longer in the stored array.
            GameObject.Destroy(button.gameObject);
        }
        playerButtonsField.SetValue(__instance, playerButtons);


        return true;
    }


    [HarmonyPatch(typeof(ArcadeLobbyInfoInstance), nameof(ArcadeLobbyInfoInstance.ServerSetArcadeMode), new System.Type[] { typeof(ArcadeMode), typeof(string), typeof(int), typeof(int) })]
    [HarmonyPrefix]
    public static bool ArcadeLobbyInfoInstance_ServerSetArcadeMode_Prefix(ArcadeLobbyInfoInstance __instance, ArcadeMode arcadeMode, string activeModID = null, int officalArcadeMode = -1, int mapIndex = -1)
    {
        // Entering ActivateMode replaces any earlier world start button with a fresh one at a
        // fixed position; any other mode only removes it.
        if (arcadeMode == ArcadeMode.ActivateMode)
        {
            if (arcadeStartButton != null)
            {
                GameObject.Destroy(arcadeStartButton);              
            }

            var startButtonPrefab = Prefabs.AssetBundle.LoadAsset<GameObject>("ArcadeStartGameButton");
            arcadeStartButton = GameObject.Instantiate(startButtonPrefab);
            arcadeStartButton.transform.position = new Vector3(-2.75f, 1f, -121f);
            arcadeStartButton.GetComponent<TouchInteractButton>().onButtonPressed.AddListener(() =>
            {
                // A press acts only when the presser is a local controller and a mode is active,
                // and it then moves the lobby to player voting.
                if (arcadeStartButton.GetComponent<TouchInteractButton>().GetLastPresserController().IsLocal() && UnitySingleton<ArcadeInstance>.Instance?.GetLobbyInstance().GetActiveModeInfo() != null)
                {
                    UnitySingleton<ArcadeInstance>.Instance?.GetLobbyInstance().ServerSetArcadeMode(ArcadeMode.PlayerBasedOfficalModeVoting);
                }
            });
            arcadeStartButton.GetComponent<TouchInteractButton>().NetworkStart(null);
        }
        else
        {
            if (arcadeStartButton != null)
            {
                GameObject.Destroy(arcadeStartButton);
            }
        }
        // Returning true lets the original ServerSetArcadeMode run after the button has been
        // updated.
        return true;
    }


    [HarmonyPatch(typeof(UIPlayerBasedOfficalModeArcadeMachineCanvas), nameof(UIPlayerBasedOfficalModeArcadeMachineCanvas.Show), new System.Type[] { })]
    [HarmonyPrefix]
    public static bool UIPlayerBasedOfficalModeArcadeMachineCanvas_Show_Prefix(UIPlayerBasedOfficalModeArcadeMachineCanvas __instance)
    {
        // acceptButton is a private field, so it is read through reflection.
        var acceptButton = (UnityEngine.UI.Button)typeof(UIPlayerBasedOfficalModeArcadeMachineCanvas).GetField("acceptButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(__instance);
        // Looking the start button up by name among its siblings stops it from being added again
        // on later Show calls.
        if (acceptButton != null && acceptButton.gameObject.activeSelf && acceptButton.transform.parent.Find("Lock in Game Mode and Start Button") == null)
        { 
            

            // remove locallizer
            GameObject.DestroyImmediate(acceptButton.GetComponentInChildren<LocalizeStringEvent>());
            // DestroyImmediate, unlike Destroy, removes the localizers right away. The clone made
            // below therefore doesn't copy them, and localization can't overwrite either button's
            // text after it is set.
            GameObject.DestroyImmediate(acceptButton.GetComponentInChildren<GameObjectLocalizer>());
            acceptButton.GetComponentInChildren<TextMeshProUGUI>().text = "Select Mode";

            GameObject startBtn = GameObject.Instantiate(acceptButton.gameObject);
            startBtn.transform.SetParent(acceptButton.transform.parent, false);

            // Sibling index 0 puts the new button first in its parent's layout order.
            startBtn.transform.SetSiblingIndex(0);
            startBtn.transform.name = "Lock in Game Mode and Start Button";
            startBtn.GetComponentInChildren<TextMeshProUGUI>().text = "Select & Start";
            // Clears the clone's runtime listeners, so a click runs only the action below: first
            // the accept button's own handlers, then the switch to voting.
            startBtn.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
            startBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                acceptButton.onClick.Invoke();
                UnitySingleton<ArcadeInstance>.Instance?.GetLobbyInstance().ServerSetArcadeMode(ArcadeMode.PlayerBasedOfficalModeVoting);
            });

        }
        // The original Show still runs after the buttons have been added.
        return true;
    }
}
