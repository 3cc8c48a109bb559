/*
 * Static holder for the asset bundle that the plugin loads at startup.
 */
using UnityEngine;

public static class Prefabs
{
    public static AssetBundle AssetBundle;
}
