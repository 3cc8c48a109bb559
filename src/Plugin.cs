/*
 * Loads the plugin's asset bundle from an embedded resource into Prefabs.AssetBundle. It then
 * registers a scene load handler and installs the Harmony patches, both of which read that bundle.
 * When the main menu scene loads, the settings canvas prefab is instantiated from the bundle.
 */
using BepInEx;
using System.Reflection;
using System.IO;
using HawkNetworking;
using UnityEngine;
using UnityEngine.SceneManagement;
using WobblyLobby;

[BepInPlugin("albefen.wobblylobby", "Wobbly Lobby", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    public static Plugin Instance { get; private set; } = null;

    private void Awake()
    {
        Instance = this;

        // Loaded first because the patches and the scene handler read Prefabs.AssetBundle.
        Prefabs.AssetBundle = LoadFromEmbeddedResources("WobblyLobby.Resources.albefen.wobblylobby");

        SceneManager.sceneLoaded += OnSceneLoaded;
        Patches.ApplyPatches();
    }
    public static AssetBundle LoadFromEmbeddedResources(string assetBundleResourceName)
    {

        // GetCallingAssembly returns the assembly of the code that called this method, which here
        // is the plugin's own.
        using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(assetBundleResourceName))
        {
            return AssetBundle.LoadFromMemory(ReadFully(stream));
        }
    }

    private static byte[] ReadFully(Stream input)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            byte[] buffer = new byte[81920];
            int bytesRead;
            // Copies the stream in 80 KB chunks until Read returns 0, which marks the end of the
            // stream.
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                ms.Write(buffer, 0, bytesRead);
            }
            return ms.ToArray();
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Creating the canvas runs its Awake, which publishes Instance for the menu patches.
        if (scene.name == "MainMenu")
        {
            var lobbySettingsCanvasPrefab = Prefabs.AssetBundle.LoadAsset<GameObject>("UIWobblyLobbySettingsCanvas");
            if (lobbySettingsCanvasPrefab != null)
            {
                GameObject.Instantiate(lobbySettingsCanvasPrefab);
            }
        }
    }
    private static PlayerController GetFirstPlayer() => UnitySingleton<GameInstance>.InstanceExists ? UnitySingleton<GameInstance>.Instance.GetFirstLocalPlayerController() : null;
}
