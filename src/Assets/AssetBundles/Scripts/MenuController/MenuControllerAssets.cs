using UnityEngine;
using BundleInfo;

/// <summary>
/// Menu generic assets container singleton interface class.
/// </summary>
public class MenuControllerAssets : MonoSingleton<MenuControllerAssets>
{
    /// <summary>
    /// Public fields so Unity serializes them; each holds one group of shared UI assets for menus.
    /// </summary>
    public UIPrefabContainer uiPrefabs;
    public UIAtlases uiAtlases;
    public UIFontContainer uiFonts;
    public UIMaterialContainer uiMaterials;
}
