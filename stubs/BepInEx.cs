// Stand-in for the BepInEx mod loader.
namespace BepInEx
{
    public class BepInPlugin : System.Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    /// <summary>
    /// Empty here, unlike BepInEx, whose base class gives plugins Logger and Config.
    /// </summary>
    public class BaseUnityPlugin : UnityEngine.MonoBehaviour { }
}
