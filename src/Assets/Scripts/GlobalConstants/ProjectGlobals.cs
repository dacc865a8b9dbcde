/*
 * Holds fixed project-wide names and the startup routine that creates the manager singletons.
 * CreateManagers creates core services (language, text, analytics, purchases, ads, notifications),
 * then the game managers in the listed order. It then calls DebugGlobal.OnCoreInit and sets the
 * frame-rate target.
 */
using System;

public static class GlobalVersion
{
    /// <summary>
    /// Fixed literal build number, read-only at runtime.
    /// </summary>
    public static readonly string Version = "23167";
}

public static class ProjectGlobals
{
    private static Safeboxes dummySafeboxes = null;

#region public interface

    public static readonly String CompanyName = "ZALVATIA";
    public static readonly String ProjectName = "AllGunsBlazing";

    /// <summary>
    /// Name of the localised text database, with defaultLanguage as the language used by default.
    /// </summary>
    public static readonly String TextDBName = "HeistLocalisedText";
    public static readonly String defaultLanguage = "English";

    /// <summary>
    /// Starts empty; public and writable, so other code may replace the array.
    /// </summary>
    public static String[]  PrefabLinkGlobalStrings = new String[0];

    /// <summary>
    /// Creation order matters: EventManager is created before PauseManager, whose Awake registers a
    /// listener with it.
    /// </summary>
    public static void CreateManagers()
    {
        // Init core
        MonoSingletonAuto<LanguageManager>.Create();
        MonoSingletonAuto<TextManager>.Create();
        MonoSingletonAuto<ZALVATIAAnalyticsManager>.Create();
        MonoSingletonAuto<AnalyticsDataManager>.Create();
        MonoSingletonAuto<PurchaseManager>.Create();
        MonoSingletonAuto<ZALVATIAAdjustManager>.Create();
        MonoSingletonAuto<ZALVATIAGameThrive>.Create();

        // Init Project Managers
        MonoSingletonAuto<SceneManager>.Create();
        MonoSingletonAuto<EventManager>.Create();
        MonoSingletonAuto<AssetManager>.Create();
        MonoSingletonAuto<CameraManager>.Create();
        MonoSingletonAuto<LightManager>.Create();
        MonoSingletonAuto<EnemyManager>.Create();
        MonoSingletonAuto<OnGUIManager>.Create();
        MonoSingletonAuto<WeaponStatManager>.Create();
        MonoSingletonAuto<MissionManager>.Create();
        MonoSingletonAuto<ProfileManager>.Create();
        MonoSingletonAuto<WeaponDatabase>.Create();
        MonoSingletonAuto<ShaderManager>.Create();
        MonoSingletonAuto<PauseManager>.Create();
        MonoSingletonAuto<GameCenterSingleton>.Create();
        MonoSingletonAuto<CoverPointManager>.Create();
        MonoSingletonAuto<ObjectiveManager>.Create();
        MonoSingletonAuto<CardDefinitionManager>.Create();
        MonoSingletonAuto<ItemManager>.Create();
        MonoSingletonAuto<MetaWeaponManager>.Create();
        MonoSingletonAuto<MetaAbilityManager>.Create();
        MonoSingletonAuto<ActionStageManager>.Create();
        MonoSingletonAuto<LootDropManager>.Create();
        MonoSingletonAuto<ZALVATIAAdManager>.Create();
        MonoSingletonAuto<ZALVATIATwitterManager>.Create();

        // Debug setup runs only after every manager above exists.
        DebugGlobal.OnCoreInit();

        // The 60 fps target also sets the real duration of frame-counted waits, such as the
        // connectivity retry delay.
        UnityEngine.Application.targetFrameRate = 60;
    }
#endregion

}
