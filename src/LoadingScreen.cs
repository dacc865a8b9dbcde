/*
 * Runs the loading screen as an additively loaded scene. Load stores the target level name in a
 * static field, then loads the scene. The instance's Start reads that name, binds the "LS" UI
 * group, builds static caches once per process, shows the next screen material in rotation plus a
 * hint, and starts the spinner. Unload releases the material asset and unloads the scene, and
 * OnDestroy stops the spinner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Loading screen.
/// </summary>
public sealed class LoadingScreen : MonoSingleton<LoadingScreen>
{
	/// <summary>
	/// The spinner position used when a hint is shown.
	/// </summary>
	public Vector2 spinnerPositionHints;
	public Vector2 spinnerPositionNoHints;
	/// <summary>
	/// The position most recently passed to ShowSpinner.
	/// </summary>
	public Vector2 spinnerPosition;
	public bool debugShowSpinnerPosition;

    /// <summary>
    /// Maps a key to a material path. It is built from meta constants on the first Start and reused
    /// by later loads.
    /// </summary>
    private static Dictionary<string, string> loadingScreenMap = null;
	private static List<string> hintKeys = null;
	private static string loadingLevel = string.Empty;
    private static ShuffleBag<string> hintShuffleBag = new ShuffleBag<string>();
    /// <summary>
    /// A static index, so the screen rotation carries on across loads.
    /// </summary>
    private static int loadingScreenIndex = 0;

    /// <summary>
    /// These fields are null until BindGroupElements fills the "LS" group in Start.
    /// </summary>
    [UIField("LS")] private UIElement uiBorder_versionNumber = null;
    [UIField("LS")] private UITextBlock uiTextBlock_versionNumber = null;
    [UIField("LS")] private UIElement uiGrid_hints = null;
    [UIField("LS")] private UITextBlock uiTextBlock_hints = null;
	[UIField("LS")] private UIImage uiImage_loadingScreen = null;
	[UIField("LS")] private UIImage uiImage_skillIcon = null;
	[UIField("LS")] private UIElement uiElement_consoleDebug = null;
	[UIField("LS")] private UIElement uiElement_consoleTime = null;
	[UIField("LS")] private UIElement uiGrid_spinnerNoHint = null;

    /// <summary>
    /// Stays null until the asset-load callback runs, which is what UnloadLoadingScreen checks.
    /// </summary>
    private AssetRef assetRef;
	private bool spinnerActive;

	/// <summary>
	/// loadingLevel must be set before the scene loads, because the new instance's ShowHints reads
	/// it in Start.
	/// </summary>
	public static IEnumerator Load(string levelName)
	{
		loadingLevel = levelName;
		yield return MonoSingletonAuto<SceneManager>.Instance.StartCoroutine(SceneHelper.LoadSceneAdditive("LoadingScreen"));
	}

	/// <summary>
	/// Releases the material before the scene goes, while the instance still exists.
	/// </summary>
	public static void Unload()
	{
		if (MonoSingleton<LoadingScreen>.Instance)
		{
			MonoSingleton<LoadingScreen>.Instance.UnloadLoadingScreen();
		}

		SceneHelper.UnloadScene("LoadingScreen");
	}

	private void Start()
	{
		// Setup the id dictionary (only do this once)
		InitLoadingScreenMap();

		InitHintKeys();

        // Debug activations
        bool versionNumber_active = true;
        bool console_active = true;
        bool console_time_active = true;

		versionNumber_active = false;
		console_active = false;
		console_time_active = false;

		// These should only be on in development (which they will by default)
		console_active = false;
		console_time_active = false;

		// Find UI elements for changing per level.
		UIFieldAttribute.BindGroupElements("LS", gameObject, this);

		// Configure the debug UI elements (should have already have been bound to this class.)
		this.uiBorder_versionNumber.gameObject.SetActive(versionNumber_active);
		this.uiBorder_versionNumber.gameObject.SetActive(false);
		this.uiElement_consoleDebug.gameObject.SetActive(console_active);
		this.uiElement_consoleTime.gameObject.SetActive(console_time_active);

		// Configure version number text block
		this.uiTextBlock_versionNumber.Text = string.Format("Version : {0}", GlobalVersion.Version);

        // This has to come after binding, because both calls use the bound fields.
        LoadLoadingScreen(this.uiImage_loadingScreen);
	    ShowHints(this.uiGrid_hints, this.uiTextBlock_hints);

		this.uiImage_loadingScreen.Root.ZIndex = 4;
		this.uiImage_loadingScreen.Root.ForceUpdate();
	}

	private void Update()
	{
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		HideSpinner();
	}

	#region Internals
	private void InitLoadingScreenMap()
	{
		if (loadingScreenMap == null)
		{
			loadingScreenMap = new Dictionary<string, string>();
			
			// Each entry has the form "key:file". For example, "bank:Vault" maps "bank" to
			// ".../SD/Vault.mat". Entries that do not split into exactly two parts are skipped,
			// and a repeated key keeps the last path.
			foreach (var loadingScreenDesc in MetaConstsManager.metaConsts.loadingScreens)
			{
				var elements = loadingScreenDesc.Split(':');
				
				if (elements.Length == 2)
				{
					loadingScreenMap[elements[0]] = LoadingScreenPath(elements[1]);
				}
			}
		}
	}
	
	private void InitHintKeys()
	{
		if (hintKeys == null)
		{
			hintKeys = new List<string>();
			// Probes HINT_POOL_1, HINT_POOL_2 and so on, stopping at the first key that is
			// missing. If HINT_POOL_3 is absent, only 1 and 2 are kept, even when 4 exists.
			var index = 1;
			
			while (true)
			{
				var key = string.Format("HINT_POOL_{0}", index);
				
				if (!TextManager.GetHasMessage(key))
				{
					break;
				}
				
				hintKeys.Add(key);
                // Each hint has weight 1, so all pool hints are equally likely.
                hintShuffleBag.Add(key, 1);
				
				++index;
			}
		}
	}

    private void LoadLoadingScreen(UIImage uiImage)
    {
        var path = loadingScreenMap.Values.ToArray()[LoadingScreen.loadingScreenIndex];
        // Wraps to 0 after the last entry. With three screens, the index goes 0, 1, 2, 0.
        LoadingScreen.loadingScreenIndex = (LoadingScreen.loadingScreenIndex + 1) == loadingScreenMap.Count ? 0 : (LoadingScreen.loadingScreenIndex + 1);

        AssetManager.LoadAsset(path, (loadedAssetRef) => 
        { 
            this.assetRef = loadedAssetRef; 
            uiImage.ImageMaterial = this.assetRef.Asset as Material;
        }, false);
    }

    private void UnloadLoadingScreen()
    {
        if (this.assetRef != null)
        {
            this.assetRef.UnloadAsset();
            this.assetRef = null;
        }
    }
	
	private void ShowHints(UIElement root, UITextBlock textBlock)
	{
		var hintKey = string.Empty;
        // Front end uses different hint keys than in-game loads.
        var isFrontEnd = LoadingScreen.loadingLevel == "FrontEnd";

        // With no active mission, hintKey stays empty, the hint grid is hidden and the spinner
        // uses the no-hint position.
        if (MissionManager.ActiveMissionInstance != null)
        {
            var headerPrefix = isFrontEnd ? "HINT_UI_" : "HINT_";
			var hintHeaderKey = string.Format("{0}{1}", headerPrefix, MissionManager.ActiveMissionInstance.missionUID);
			var descriptionKey = string.Format("MDESC_{0}", MissionManager.ActiveMissionInstance.stageTypeName);
			var loadingKey = string.Format("MDESC_LOAD_{0}", MissionManager.ActiveMissionInstance.stageTypeName);

            // In the front end, a mission-specific HINT_UI_ key is used, or else a random pool
            // hint.
            if (isFrontEnd)
            {
                if (TextManager.GetHasMessage(hintHeaderKey))
                {
					hintKey = hintHeaderKey;
                }
                else
                {
                    // Pick a hint
					hintKey = LoadingScreen.hintShuffleBag.NextItem();
                }
            }
            else if (TextManager.GetHasMessage(hintHeaderKey))
			{
				// In game, the order is HINT_<uid>, then MDESC_LOAD_<stage>, then MDESC_<stage>.
				// The last is used without checking that it exists.
				hintKey = hintHeaderKey;
			}
			else if (TextManager.GetHasMessage(loadingKey))
			{
				hintKey = loadingKey;
			}
			else
			{
				hintKey = descriptionKey;
			}
		}

		// Localise the textblock text
		textBlock.Text = TextManager.TokenisedMsg(hintKey);
        var hasText = hintKey != string.Empty;

		// Show whichever one.
		root.gameObject.SetActive(hasText);

        if (hasText)
        {
            this.ShowSpinner(spinnerPositionHints.x, spinnerPositionHints.y);
        }
        else
        {
            this.ShowSpinner(spinnerPositionNoHints.x, spinnerPositionNoHints.y);
        }

        // The separate no-hint spinner grid is shown only when there is no hint.
        this.uiGrid_spinnerNoHint.gameObject.SetActive(!hasText);
	}
	
	private void ShowSkillIcon(UIImage iconImage)
	{
		string textKey;
		string iconKey;

        // GetWeaponSkillKey returns false if the weapon does not exist.
        var newIcon = this.GetWeaponSkillKey(out iconKey, out textKey);
		// The icon is shown only when a key is found and the level is not the front end; otherwise
		// the image is collapsed.
		newIcon &= loadingLevel != "FrontEnd";

        if (newIcon)
        {
            iconImage.AtlasSprite = iconKey;
            iconImage.Visibility = UIElement.VisibilityType.Visible;
            return;
        }

        iconImage.Visibility = UIElement.VisibilityType.Collapsed;
	}

    private bool GetWeaponSkillKey(out string iconKey, out string textKey)
	{
        iconKey = string.Empty;
        textKey = string.Empty;

        return false;

    }
	
	private string LoadingScreenPath(string fileName)
	{
        var isHd = false;
        var hd = isHd ? "@2x" : string.Empty;
        var sd = isHd ? "HD" : "SD";

        // With isHd false, the file name "Vault" becomes ".../Materials/SD/Vault.mat".
        return string.Format("Assets/Interface/MetaGame_Heist/LoadingScreens/Materials/{0}/{1}{2}.mat", sd, fileName, hd);
	}

	private void ShowSpinner(float x, float y)
	{
		spinnerPosition = new Vector2(x, y);
		spinnerActive = true;

		ActivityIndicatorView.StartActivityIndicator(spinnerPosition.x, spinnerPosition.y);
	}

    /// <summary>
    /// Stops the indicator started by ShowSpinner. OnDestroy calls this.
    /// </summary>
    private void HideSpinner()
	{
		spinnerActive = false;

		ActivityIndicatorView.StopActivityIndicator();
	}
	#endregion
}
