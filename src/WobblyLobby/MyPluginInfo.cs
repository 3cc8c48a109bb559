/*
 * Constant identity strings for the plugin: its GUID, name and version.
 */
namespace WobblyLobby
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "WobblyLobby";
        public const string PLUGIN_NAME = "WobblyLobby";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
