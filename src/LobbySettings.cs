/*
 * Holds the lobby size and lobby name template in static fields. The settings canvas writes them,
 * and the Harmony patches read them when the game asks for its player limit or server name.
 */
using HawkNetworking;
using System;

internal static class LobbySettings
{
    private static int lobbySize = 4;
    private static string lobbyName = "%{Player.Name}";

    public static void SetLobbySize(int size)
    {
        lobbySize = size;
    }
    public static int GetLobbySize()
    {
        return lobbySize;
    }

    public static void SetLobbyName(string name)
    {
        lobbyName = name;
    }
    public static string GetLobbyName()
    {
        // Each placeholder token is replaced with the local player's name, so a template of
        // "%{Player.Name} room" for a player named "P1" gives "P1 room".
        return lobbyName.Replace("%{Player.Name}", ((SteamP2PNetworkManager)HawkNetworkManager.DefaultInstance).GetMyPlayerName());
    }
    public static string GetLobbyNameTemplate()
    {
        return lobbyName;
    }
    private static PlayerController GetFirstPlayer() => UnitySingleton<GameInstance>.InstanceExists ? UnitySingleton<GameInstance>.Instance.GetFirstLocalPlayerController() : null;
}
