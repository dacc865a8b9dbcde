/*
 * Builds a scrollable list of property blueprints the player can build on one map state, and turns
 * a tap on a row into the purchase details screen. Show stores the state index on the registered
 * mode object before transitioning, so the list is built for that state. InitMenuScene makes one
 * entry per distinct building from the profile's property cards, orders the entries and creates
 * one nested row object for each. Each row loads its thumbnail material asynchronously, and Update
 * dismisses the wait dialog once the card material manager stops loading. End saves the scroll
 * offset in a static field, releases each row's material and destroys the rows.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using System;
using P31RestKit.MiniJSON;

public sealed class MenuMode_PropertyList : MenuMode 
{
	public static readonly string modeScene = "MenuScene_PropertyList";
	
	public MenuMode_PropertyList() {}
	
	private UITextBlock uiTextBlockHeading;
	
	private UIScrollViewer uiScrollViewer;
	private UIStackPanel uiStackPanel;
	
	/// <summary>
	/// Filled by AddResourcesToPanel. End calls CleanUp on each row and then clears the list, so
	/// material references are released before the rows are destroyed.
	/// </summary>
	private List<XUIAvailableResource> resourceUIList = new List<XUIAvailableResource>();
	
	/// <summary>
	/// Set by Show before the transition. It picks the state name for the heading and is passed on
	/// to the details screen.
	/// </summary>
	private int stateIndex;
	/// <summary>
	/// Set after the rows are created so that Update only dismisses the wait dialog this mode
	/// opened.
	/// </summary>
	private bool waitingForImages;
	
	/// <summary>
	/// Written in End and applied in both Awake and InitMenuScene.
	/// </summary>
	private static Vector2 lastGoodScrollPosition = Vector2.zero; // This hacky class level cache is the only way I could find that maintain the scroll position.
	
	public static void Show(int stateIndex)
	{
		// The mode object is fetched and given its state before the transition, so the value is
		// already in place when Begin builds the list.
		MenuMode_PropertyList menuModeItem = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.propertyList) as MenuMode_PropertyList;
		menuModeItem.stateIndex = stateIndex;
		
		MenuController.TransitionToMode(MenuController.MenuModes.propertyList);
	}

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject menuSceneRoot = MenuController.GetSceneRootNode(modeScene);
		
		uiTextBlockHeading = Helper.FindInChildren<UITextBlock>(menuSceneRoot, "TextBlock: Heading");
		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(menuSceneRoot, "ScrollViewer");
		uiStackPanel = Helper.FindInChildren<UIStackPanel>(menuSceneRoot, "StackPanel");
		
		// Applied again in InitMenuScene after the rows exist, since the panel is empty at this
		// point.
		uiScrollViewer.ScrollPosition = lastGoodScrollPosition;
	}
	
	public override void Begin(MenuController menuController, int prevMode) 
	{
		base.Begin(menuController, prevMode);

		RegisterEventListeners();
		
		InitMenuScene(menuController);
		
		AddButtonHandlers();
		
		ModalTopStripDialog.ShowBackButton(OnClickClose);
		ModalBottomStripDialog.Disable();
		
		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(modeScene);		
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		
		// Polled every frame until the card material manager reports that nothing is loading.
		if (waitingForImages && !CardMaterialManager.Instance.AreAssetsLoading())
		{
			waitingForImages = false;
			
			UIHelper.DismissServerWaitDialog();
		}
	}
	
	public override void End(MenuController menuController, int nextMode) 
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();
		
		// Saved before the rows are destroyed below, because the offset depends on the panel's
		// content.
		lastGoodScrollPosition = uiScrollViewer.ScrollPosition;

		// Each row's CleanUp drops its material reference and resets its image. This must happen
		// while the rows still exist, before DestroyChildElements.
		foreach (XUIAvailableResource uiAvailableResource in resourceUIList)
		{
			uiAvailableResource.CleanUp();
		}
		resourceUIList.Clear();
	
		uiStackPanel.DestroyChildElements();
		
		RemoveButtonHandlers();

		RemoveEventListeners();
	}
	
	private void AddButtonHandlers()
	{
	}
	
	private void RemoveButtonHandlers()
	{
	}
	
	private void OnClickClose(UIControl uiControl)
	{
		// Backing out during the blueprint tutorial step moves the tutorial back to plot
		// selection.
		if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectMobBankBlueprint)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot;
		}
		
		MenuController.TransitionToPreviousMode();
	}
	
	private void OnClickResource(PropertyCardDefinition cardDef)
	{
		if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectMobBankBlueprint)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectInstantBuild;
		}
		
		// Looks up the level 1 building for the card. If there is no entry, the tap does nothing.
		MapPlotBuildings.Info info = MapPlotBuildings.GetFromBlueprintID(cardDef.friendlyID, 1);
		if (info != null)
		{
			MenuMode_PropertyDetails.ShowForPurchase(stateIndex, cardDef, info);
		}
    }
	
	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;
		
		MenuController.SetUIRootCamera(modeScene);

		// Replaces <VALUE> with the state's localised name in upper case.
		uiTextBlockHeading.Text = TextManager.Msg("PROPERTY_SectionTitle_BuildOnState").Replace("<VALUE>", MapPlotData.GetLocalisedName(stateIndex).ToUpper());
		
		// Several cards can resolve to the same building info. This set lets each building get
		// only one row.
		HashSet<MapPlotBuildings.Info> hashOfBuildingsAdded = new HashSet<MapPlotBuildings.Info>();
		
		List<KeyValuePair<MapPlotBuildings.Info, float>> sortableBuildPercents = new List<KeyValuePair<MapPlotBuildings.Info, float>>();
		List<MapPlotBuildings.Info> sortableBuildCosts = new List<MapPlotBuildings.Info>();
		
		MetaCard[] lotsOfCards = MonoSingletonAuto<ProfileManager>.Instance.PropertyCards();
		foreach (MetaCard card in lotsOfCards)
		{
			string blueprintFriendlyID = CardDefinitionManager.Instance.ExternalIDToFriendlyID(card.externalID);

			MapPlotBuildings.Info buildingInfo = MapPlotBuildings.GetFromBlueprintID(blueprintFriendlyID, 1);
			if (buildingInfo != null && !hashOfBuildingsAdded.Contains(buildingInfo))
			{
				int numberOwned = PlayerMapManager.GetNumberOwned(blueprintFriendlyID);
				// A building stays buildable while owned < buildMax. For example, 2 owned with
				// buildMax 5 gives 0.4 in the first list, while 5 owned puts it in the second
				// list.
				bool canBuild = numberOwned < buildingInfo.buildMax;

				if (canBuild)
				{
					float buildPercent = (float)numberOwned / (float)buildingInfo.buildMax;
					sortableBuildPercents.Add(new KeyValuePair<MapPlotBuildings.Info, float>(buildingInfo, buildPercent));
				}
				else
				{
					sortableBuildCosts.Add(buildingInfo);
				}
				
				hashOfBuildingsAdded.Add(buildingInfo);
			}
		}

		// Buildable entries are sorted by fraction already built, in ascending order, so the
		// least-built building comes first.
		sortableBuildPercents.Sort((x, y) => { return x.Value.CompareTo(y.Value);});
		// Fully built entries are ordered by comparing their neededCard identifiers.
		sortableBuildCosts.Sort((x, y) => { return x.neededCard.CompareTo(y.neededCard);});
		
		List<MapPlotBuildings.Info> sortedList = new List<MapPlotBuildings.Info>();
		
		foreach (KeyValuePair<MapPlotBuildings.Info, float> sub in sortableBuildPercents)
		{
			sortedList.Add(sub.Key);
		}

		// Buildable entries come first, and fully built ones follow.
		sortedList.AddRange(sortableBuildCosts);
		
		AddResourcesToPanel(sortedList);

		uiScrollViewer.ScrollPosition = lastGoodScrollPosition;
		
		// Update clears this flag and dismisses the dialog.
		waitingForImages = true;
		UIHelper.ShowServerWaitDialog(-1f); // ensures the images load before allowing the player to view this page
	}
	
	private void AddResourcesToPanel(List<MapPlotBuildings.Info> resourceList)
	{
		if (resourceList.Count == 0) 
		{
			return;
		}
		
		for (int ixA = 0; ixA < resourceList.Count; ++ixA)
		{
			// Each row instantiates its prefab, binds its controls, fills them from the building
			// info, is tracked for cleanup and is added to the stack panel in list order.
			XUIAvailableResource uiAvailableResource = new XUIAvailableResource();
			GameObject goParent = uiAvailableResource.CreateAndBind(this);
			
			uiAvailableResource.Populate(resourceList[ixA]);
			
			resourceUIList.Add(uiAvailableResource);
			
			uiStackPanel.AddChild(goParent.GetComponent<UIElement>());
		}
	}
	
	private void RegisterEventListeners()
	{}
	
	private void RemoveEventListeners()
	{}
	
	protected override string[] DoEnumerateScenes()
	{
		return new string[] {modeScene};
	}
	
	/// <summary>
	/// One row of the list: the button, preview image and text blocks for one building, plus the
	/// thumbnail material the row holds.
	/// </summary>
	public sealed class XUIAvailableResource : UnityEngine.Object
	{
		private MenuMode_PropertyList parentObject;
		private PropertyCardDefinition cardDef;
		private bool canBuild;
		
		private static readonly Color colorDisabledText = new Color32(128, 128, 128, 255);
		private static readonly Color colorEnabledImage = new Color32(255, 255, 255, 255);
		private static readonly Color colorDisabledImage = new Color32(128, 128, 128, 255);
		
		private GameObject goObject;
		
		private XUIButton buttonSpec = new XUIButton();
		
		private UIImage uiImagePreview;
		
		private UITextBlock uiTextBlockName;

		private UITextBlock uiInfoTextBlockCost;
		private UITextBlock uiInfoTextBlockCostPrompt;

		private UITextBlock uiInfoTextBlockOwned;
		private UITextBlock uiInfoTextBlockOwnedPrompt;
		
		/// <summary>
		/// Path of the requested thumbnail material. An empty value means the row holds none, and
		/// MaterialLoaded ignores late callbacks in that case.
		/// </summary>
		private string materialAsset = string.Empty;
		private bool materialLoaded = false;
		
		public GameObject CreateAndBind(MenuMode_PropertyList parentObject)
		{
			this.parentObject = parentObject;
			
			// Each row gets its own copy of the shared list-item prefab.
			goObject = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMapResourcePropertyInfoItem) as GameObject;
			Bind(goObject);
			
			return goObject;
		}
		
		public void Bind(GameObject goParent)
		{
			goObject = goParent;
			
			// Clicks on the spec button go to OnClick, which passes this row's card definition to
			// the parent mode.
			buttonSpec.Bind(Helper.FindInChildren<UIButton>(goObject, "Button: Spec"), OnClick, XUIButton.StateType.AnimateBorderColours);
			buttonSpec.InstallEventHandlers();
			
			uiImagePreview = Helper.FindInChildren<UIImage>(goObject, "Image: Preview");
			
			uiTextBlockName = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: Type");

			uiInfoTextBlockCost = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: Cost");
			uiInfoTextBlockCostPrompt = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: CostPrompt");

			uiInfoTextBlockOwned = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: Owned");
			uiInfoTextBlockOwnedPrompt = Helper.FindInChildren<UITextBlock>(goObject, "TextBlock: OwnedPrompt");
		}
		
		public void Populate(MapPlotBuildings.Info buildingInfo)
		{
			// The card definition comes from the building's neededCard. canBuild uses the same
			// owned < buildMax rule as the list ordering.
			cardDef = CardDefinitionManager.Instance.CardDefinitionFromFriendlyID(buildingInfo.neededCard) as PropertyCardDefinition;
			canBuild = PlayerMapManager.GetNumberOwned(cardDef.friendlyID) < buildingInfo.buildMax;
			
			// The preview stays black until AssignMaterial replaces the tint.
			uiImagePreview.TintColour = Color.black;
			LoadMaterial(cardDef.friendlyID);

			uiTextBlockName.Text = CardDefinitionManager.Instance.CardTitleText(cardDef.friendlyID);
			
			uiInfoTextBlockOwned.Text = GetNumberOwnedAsText(cardDef.friendlyID);
			uiInfoTextBlockCost.Text = TextManager.Msg("PROPERTY_Overview_Cost").Replace("<VALUE>", buildingInfo.GetAdjustedCost().ToString());
			
			if (canBuild)
			{
				buttonSpec.EnableButton(true);
			}
			else
			{
				// Rows that are fully built get a disabled button and grey text.
				buttonSpec.EnableButton(false);

				uiTextBlockName.FontColour = colorDisabledText;
				uiInfoTextBlockCost.FontColour = colorDisabledText;
				uiInfoTextBlockCostPrompt.FontColour = colorDisabledText;
				uiInfoTextBlockOwned.FontColour = colorDisabledText;
				uiInfoTextBlockOwnedPrompt.FontColour = colorDisabledText;
			}
			
			// If the tutorial is focusing on this blueprint, an arrow is attached to this row's
			// button.
			if (UITutorialArrowHelpers.GetFocusOn_ResourceDialog_BlueprintFID() == cardDef.friendlyID)
			{
				TrackWithTutorialArrow ();
			}
		}

		public void TrackWithTutorialArrow()
		{
			UITutorialArrow.Track (buttonSpec.GetUIButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
		}
		
		public string GetNumberOwnedAsText(string blueprintFriendlyID)
		{
			int numberOwned = PlayerMapManager.GetNumberOwned(blueprintFriendlyID);
			
			MapPlotBuildings.Info info = MapPlotBuildings.GetFromBlueprintID(blueprintFriendlyID, 1);
			// For example, 2 owned with buildMax 5 fills <VALUE> with "2" and <MAX> with "5".
			string text = TextManager.Msg("PROPERTY_Overview_Owned").Replace("<VALUE>", numberOwned.ToString()).Replace("<MAX>", info.buildMax.ToString());
			
			return text;
		}
		
		private void OnClick(UIControl uiControl)
		{
			parentObject.OnClickResource(cardDef);
		}
		
		private void LoadMaterial(string friendlyID)
		{
			// Releases any material already held, so loading again does not leave an earlier
			// reference behind.
			CleanUp();
			
			string materialPath = CardDefinitionManager.Instance.RequestCardImageMaterialPath(friendlyID, CardDefinitionManager.CardGFXType.BuildingThumbnail, string.Empty);
			
			materialAsset = materialPath;
			materialLoaded = false;
			
			// MaterialLoaded is called back when the asset request completes.
			bool isMaterialLoading = CardMaterialManager.Instance.LoadAsset(materialPath, MaterialLoaded, CardDefinitionManager.CardGFXType.BuildingThumbnail);
		}
		
		public void MaterialLoaded(AssetRef aref)
		{
			// CleanUp has emptied the path since the request was made, so the result is ignored.
			if (materialAsset == string.Empty)
			{
				return;
			}
			
			// A failed load releases the asset path and clears its loading flag so it does not
			// count as still loading.
			if (aref.Asset == null)
			{
				CardMaterialManager.Instance.UnLoadAsset(aref.AssetPath);
				
				CardMaterialManager.Instance.ClearLoadingFlag(aref.AssetPath);
			}
			else
			{
				bool materialStillValid = CardMaterialManager.Instance.AddAsset(aref.AssetPath);
				
				// if there is no more interest in the material, release the card material asset again
				if (materialStillValid)
				{
					// Record the path so that CleanUp releases this material later.
					materialAsset = aref.AssetPath;
					materialLoaded = true;
					
					AssignMaterial(aref);
				}
				else
				{
					CardMaterialManager.Instance.UnLoadAsset(aref.AssetPath);
				}
			}
		}
		
		private void AssignMaterial(AssetRef aref)
		{
			uiImagePreview.Type = UIImage.ImageType.Material;
			uiImagePreview.ImageMaterial = aref.Asset as Material;
			
			// Buildable rows show the image at full colour, and fully built rows show it at half
			// brightness.
			uiImagePreview.TintColour = (canBuild) ? colorEnabledImage : colorDisabledImage;
		}
	
		public void CleanUp()
		{
			// Drops this row's reference to the material it requested.
			if (materialAsset != string.Empty)
			{
				CardMaterialManager.Instance.RemoveAsset(materialAsset);
			}
			
			materialAsset = string.Empty;
			
			RestoreAtlasMaterial();
		}
		
		public void RestoreAtlasMaterial()
		{
			// Switches the preview back to an atlas sprite with a black tint until a material is
			// assigned again.
			uiImagePreview.AtlasSprite = "blueprintCasino";
			uiImagePreview.Type = UIImage.ImageType.Atlas;
			
			uiImagePreview.TintColour = Color.black;
		}
	}
}
