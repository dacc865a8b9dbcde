/*
 * Drives one reward-card view. It binds a card prefab's named UI parts and 3D renderers, fills
 * them from a friendly ID or a profile card, and swaps in a per-card image material that loads
 * asynchronously. Create/Bind must run first, since most instance methods read the bound fields.
 * Populate leads into PopulateGeneric, which hides the card, works out rarity, mastery and stars,
 * then calls LoadMaterial. The CardMaterialManager callback MaterialLoaded hands the asset to
 * AssignMaterialToCard, which copies it, applies rarity colours and shows the card, and CleanUp
 * undoes the swap and releases the asset. Jigsaw cards also carry a progress circle fed from
 * ProfileManager and the weapon base definitions.
 */
using UnityEngine;
using ZALVATIA;

public class XUICard : UnityEngine.Object
{
	/// <summary>
	/// Markers that card body text can begin or end with. PopulateBottomText strips one marker from
	/// each end and shows the paired atlas sprite and tint in the left or right icon slot instead.
	/// </summary>
	static readonly string iconCashToken		= "<CASH ICON>";
	static readonly Color iconCashTint			= Color.white;

	static readonly string iconGoldToken		= "<GOLD ICON>";
	static readonly Color iconGoldTint			= Color.white;

	static readonly string iconTokenToken		= "<TOKEN ICON>";
	static readonly Color iconTokenTint			= Color.white;

	static readonly string iconTrophyToken		= "<TROPHY ICON>";
	static readonly Color iconTrophyTint		= Color.white;

	static readonly string iconVIPToken			= "<VIP ICON>";
	static readonly Color iconVIPTint			= Color.white;

	static readonly string iconXPToken			= "<XP STAR>";
	/// <summary>
	/// The XP and attribute icons share this fixed tint, while the other icons keep white.
	/// </summary>
	static readonly Color iconXPTint			= new Color32(36, 115, 193, 255);

	static readonly string iconAttributeToken	= "<ATTRIB ICON>";
	static readonly Color iconAttributeTint		= new Color32(36, 115, 193, 255);


	/// <summary>
	/// Root of the bound card hierarchy. Bind sets it, and every later lookup, visibility call and
	/// click hook uses it.
	/// </summary>
	private GameObject goObject			= null;
	
	/// <summary>
	/// UIFieldAttribute.BindGroupElements fills these fields for group "Card", matching them by
	/// their label strings. A part the prefab lacks stays null, and most uses check for that.
	/// </summary>
	[UIFieldAttribute("Card", "Border: Card")]				private UIBorder uiBorderCard			= null;
	[UIFieldAttribute("Card", "Border: Top Banner")]		private UIBorder uiBorderBannerTop		= null;
	[UIFieldAttribute("Card", "Border: Bottom Banner")]		private UIBorder uiBorderBannerBottom	= null;
	[UIFieldAttribute("Card", "Border: Count")]				private UIBorder uiBorderCount			= null;

	[UIFieldAttribute("Card", "Image: MiniCard")]					private UIImage uiImageMiniCard					= null;
	[UIFieldAttribute("Card", "Image: Grunge")]						private UIImage uiImageGrunge					= null;
	[UIFieldAttribute("Card", "Image: Rarity")]						private UIImage uiImageRarity					= null;
	[UIFieldAttribute("Card", "Image: BottomTextIcon_Left")]		private UIImage uiImageBottomTextIcon_Left		= null;
	[UIFieldAttribute("Card", "Image: BottomTextIcon_Right")]		private UIImage uiImageBottomTextIcon_Right		= null;

	[UIFieldAttribute("Card", "TextBlock: Top")]			private UITextBlock uiTextBlockTop			= null;
	[UIFieldAttribute("Card", "TextBlock: Bottom")]			private UITextBlock uiTextBlockBottom		= null;
	[UIFieldAttribute("Card", "TextBlock: Count")]			private UITextBlock uiTextBlockCount		= null;

	[UIFieldAttribute("Card", "Border: Glow")]				private UIBorder uiBorderGlow				= null;
	[UIFieldAttribute("Card", "Border: Rarity")]			private UIBorder uiBorderRarity				= null;

	[UIFieldAttribute("Card", "Grid: Mastery")]				private UIElement uiElementMastery			= null;
	[UIFieldAttribute("Card", "Image: Mastery")]			private UIImage uiImageMastery				= null;
	[UIFieldAttribute("Card", "TextBlock: Mastery")]		private UITextBlock uiTextBlockMastery		= null;

	// Card Level
	[UIFieldAttribute("Card", "Grid: Stars")]				private UIElement uiElementStars			= null;
	/// <summary>
	/// Each of the five stars has a border and an animation element. Star N is lit when starsShown
	/// is above N, and ShowStarAnimation swaps the highest lit star for its animation.
	/// </summary>
	[UIFieldAttribute("Card", "Star_0")]					private UIImage uiImageStar0				= null;
	[UIFieldAttribute("Card", "Star_1")]					private UIImage uiImageStar1				= null;
	[UIFieldAttribute("Card", "Star_2")]					private UIImage uiImageStar2				= null;
	[UIFieldAttribute("Card", "Star_3")]					private UIImage uiImageStar3				= null;
	[UIFieldAttribute("Card", "Star_4")]					private UIImage uiImageStar4				= null;
	[UIFieldAttribute("Card", "Star_0_Border")]				private UIElement uiElementStarBorder0		= null;
	[UIFieldAttribute("Card", "Star_1_Border")]				private UIElement uiElementStarBorder1		= null;
	[UIFieldAttribute("Card", "Star_2_Border")]				private UIElement uiElementStarBorder2		= null;
	[UIFieldAttribute("Card", "Star_3_Border")]				private UIElement uiElementStarBorder3		= null;
	[UIFieldAttribute("Card", "Star_4_Border")]				private UIElement uiElementStarBorder4		= null;
	[UIFieldAttribute("Card", "Star_0_Animation")]			private UIElement uiElementStarAnimation0	= null;
	[UIFieldAttribute("Card", "Star_1_Animation")]			private UIElement uiElementStarAnimation1	= null;
	[UIFieldAttribute("Card", "Star_2_Animation")]			private UIElement uiElementStarAnimation2	= null;
	[UIFieldAttribute("Card", "Star_3_Animation")]			private UIElement uiElementStarAnimation3	= null;
	[UIFieldAttribute("Card", "Star_4_Animation")]			private UIElement uiElementStarAnimation4	= null;
	[UIFieldAttribute("Card", "AnimStar_0")]				private UIImage uiImageAnimStar0			= null;
	[UIFieldAttribute("Card", "AnimStar_1")]				private UIImage uiImageAnimStar1			= null;
	[UIFieldAttribute("Card", "AnimStar_2")]				private UIImage uiImageAnimStar2			= null;
	[UIFieldAttribute("Card", "AnimStar_3")]				private UIImage uiImageAnimStar3			= null;
	[UIFieldAttribute("Card", "AnimStar_4")]				private UIImage uiImageAnimStar4			= null;

	/// <summary>
	/// Set at Bind. It picks the small or large image material, and whether the material goes on
	/// the mini-card UI image or on the 3D card mesh.
	/// </summary>
	private bool isSmallCard			= false;
	private MeshRenderer meshRender3DCard			= null;
	private MeshRenderer meshRender3DMiniCard		= null;
	private MeshRenderer meshRender3DImagePlane		= null;
	private MeshRenderer meshRender3DBannerTop		= null;
	private MeshRenderer meshRender3DBannerBottom	= null;

	/// <summary>
	/// LoadMaterial sets materialIsLoading. MaterialLoaded clears it and sets materialLoaded on
	/// success. PopulateGeneric resets both flags and materialAsset, so a repopulated card loads
	/// its new image. When autoLoadMaterial is false, the caller has to call LoadMaterial itself.
	/// </summary>
	private bool autoLoadMaterial				= true;
	private bool materialLoaded					= false;
	private bool materialIsLoading				= false;
	private string materialAsset				= string.Empty;
	/// <summary>
	/// The material that the per-card copy replaced, plus its slot on the 3D card. CleanUpMaterials
	/// uses both to put it back.
	/// </summary>
	private Material materialStash				= null;	
	private int materialStashIndex				= 0;
	/// <summary>
	/// Per-card copy made in AssignMaterialToCard. This object owns it, and CleanUpMaterials
	/// destroys it.
	/// </summary>
	private Material newMaterial				= null;

	private string friendlyID					= string.Empty;
	/// <summary>
	/// Rarity name that AssignMaterialToCard uses to pick colours. It is "Common" when the
	/// definition reports "Unknown".
	/// </summary>
	private string cardRarity					= string.Empty;

	/// <summary>
	/// Highlight animations for the rarity groups. Bind finds them by child name and switches them
	/// off, and ShowHighlightAnimation starts one.
	/// </summary>
	private TimelineController timelineControllerCommon			= null;
	private TimelineController timelineControllerEpic			= null;
	private TimelineController timelineControllerLegendary		= null;
	private TimelineController timelineControllerRare			= null;

	private System.Action<UIControl> onClickDelegate			= null;
	private bool onClickPlaySFX									= true;

	/// <summary>
	/// -1 means no override. Any other value replaces the card's own jigsaw piece count in
	/// CreateRewardCard, PopulateGeneric and the preview dialog.
	/// </summary>
	private int overrideJigsawPieces							= -1;
	/// <summary>
	/// How many level stars PopulateGeneric lit: 1 to 5 for ability cards, 0 otherwise.
	/// ShowStarAnimation reads it.
	/// </summary>
	private int starsShown										= 0;

	// Jigsaw cards are special jigsaw cards required to unlock a weapon
	public bool jigsawRequirementCard							= false;

	// Jigsaw booster cards have a progress bar
	private UITextBlock progressNumber							= null;
	/// <summary>
	/// Only CreateRewardCard sets these, and only for jigsaw cards. SetJigsawProgress reads them.
	/// They stay null on other cards, and every use checks for that.
	/// </summary>
	private UIImage progressCircleFull							= null;
	private UIImage progressCircleEmpty							= null;
	private UIGrid progressGrid									= null;

	// Mini card colour
	private Color defaultCardImageColor							= Color.white;

	#region Create / Bind

	public GameObject CreateAndBind()
	{
		return CreateAndBind(false);
	}

	/// <summary>
	/// Instantiates the small or full reward-card prefab from MenuController's prefab set and binds
	/// this object to the new instance. The caller owns the returned GameObject.
	/// </summary>
	public GameObject CreateAndBind(bool useSmallCard)
	{
		if (useSmallCard)
			goObject = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabSmallRewardCard) as GameObject;
		else
			goObject = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabRewardCard) as GameObject;

		Bind(goObject, useSmallCard);

		return goObject;
	}

	/// <summary>
	/// Binds to an existing card hierarchy and can be called again to reuse it. It clears the click
	/// delegate, re-resolves every named part, and hides the highlight timelines and the count
	/// badge. Material fields are not touched here; CleanUp is what releases them.
	/// </summary>
	public void Bind(GameObject goParent, bool useSmallCard = false)
	{
		goObject = goParent;
		isSmallCard = useSmallCard;
		
		onClickDelegate = null;

		// The search includes inactive children. Each PrefabLink gets Awake called here, before
		// the group binding and the name lookups below search the hierarchy.
		PrefabLink[] links = goObject.GetComponentsInChildren<PrefabLink>(true);

		foreach (PrefabLink link in links)
			link.Awake();

		UIFieldAttribute.BindGroupElements("Card", goObject, this);

		// Timelines are looked up by child name and switched off, so a card starts without a
		// highlight. ShowHighlightAnimation turns the matching one back on.
		timelineControllerCommon		= Helper.FindInChildren<TimelineController>(goObject, "Highlight_TimelineCommon");
		timelineControllerEpic			= Helper.FindInChildren<TimelineController>(goObject, "Highlight_TimelineEpic");
		timelineControllerLegendary		= Helper.FindInChildren<TimelineController>(goObject, "Highlight_TimelineLegendary");
		timelineControllerRare			= Helper.FindInChildren<TimelineController>(goObject, "Highlight_TimelineRare");

		if (timelineControllerCommon != null)		timelineControllerCommon.gameObject.SetActive(false);
		if (timelineControllerEpic != null)			timelineControllerEpic.gameObject.SetActive(false);
		if (timelineControllerLegendary != null)	timelineControllerLegendary.gameObject.SetActive(false);
		if (timelineControllerRare != null)			timelineControllerRare.gameObject.SetActive(false);

		HideCountText();

		GameObject goTmp = null;

		// Renderers for the 3D layout. A missing child leaves its field null, and the later uses
		// check for that.
		goTmp = Helper.FindInChildren(goObject,		"MET_3DCardImagePlane");		if (goTmp != null)		meshRender3DImagePlane		= goTmp.GetComponent<MeshRenderer>();
		goTmp = Helper.FindInChildren(goObject,		"MET_3DCard");					if (goTmp != null)		meshRender3DCard			= goTmp.GetComponent<MeshRenderer>();
		goTmp = Helper.FindInChildren(goObject,		"MET_3DMiniCard");				if (goTmp != null)		meshRender3DMiniCard		= goTmp.GetComponent<MeshRenderer>();
		goTmp = Helper.FindInChildren(goObject,		"MET_3DCardBannerTop");			if (goTmp != null)		meshRender3DBannerTop		= goTmp.GetComponent<MeshRenderer>();
		goTmp = Helper.FindInChildren(goObject,		"MET_3DCardBannerBottom");		if (goTmp != null)		meshRender3DBannerBottom	= goTmp.GetComponent<MeshRenderer>();
	}

	#endregion


	#region Common

	public GameObject GetObject()
	{
		return goObject;
	}

	/// <summary>
	/// Reads activeInHierarchy, so a card under an inactive parent reports false even when its own
	/// flag is set.
	/// </summary>
	public bool GetIsActive()
	{
		return goObject.activeInHierarchy;
	}

	public void SetActive(bool active)
	{
		goObject.SetActive(active);
	}

	public void SetVisibility(UIElement.VisibilityType visibility)
	{
		goObject.GetComponent<UIElement>().Visibility = visibility;
	}

	public void SetAutoLoadMaterial(bool autoLoad)
	{
		autoLoadMaterial = autoLoad;
	}

	/// <summary>
	/// Scales the named 3D children uniformly. Names not found under the card are skipped.
	/// </summary>
	public void Set3DScale(float scale)
	{
		string[] elementNames = {	"MET_3DCard", 
									"MET_3DCardBackdrop", 
									"MET_3DCardBackdropGradient",
									"MET_3DCardBannerBottom",
									"MET_3DCardBannerTop",
									"MET_3DCardImagePlane"};

		foreach (string elementName in elementNames)
		{
			GameObject go = Helper.FindInChildren(goObject, elementName);

			if (go != null)
				go.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// Set this before Populate or CreateRewardCard so the value is used there.
	/// </summary>
	public void OverrideJigsawPieces(int jigsawPieces)
	{
		overrideJigsawPieces = jigsawPieces;
	}

	public void SetJigsawRequirement(bool req)
	{
		jigsawRequirementCard = req;
	}

	/// <summary>
	/// Only has an effect on jigsaw cards created through CreateRewardCard, since only they set
	/// progressGrid.
	/// </summary>
	public void HideProgressGrid()
	{
		if (progressGrid != null)
			progressGrid.Visibility = UIElement.VisibilityType.Hidden;
	}

	#endregion


	#region Jigsaw Cards

	/// <summary>
	/// Instantiates a reward-card prefab, from MenuController when frontend is true and from
	/// HUDManager_Crime otherwise, and parents it under parentTransform. The new object is not
	/// bound here. For jigsaw cards, this instance's progress fields are pointed at the new
	/// object's circle, count and grid, and the progress is drawn straight away.
	/// </summary>
	public GameObject CreateRewardCard(Transform parentTransform,
									   string friendlyID,
									   bool frontend = true)
	{
		GameObject goReward = null;

		// Are we using a jigsaw card?
		if (MonoSingletonAuto<CardDefinitionManager>.Instance.isJigsawCard(friendlyID))
		{
			if (frontend)
			{
				goReward = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.
												  uiPrefabs.prefabRewardCardJigsaw) as GameObject;
			}
			else
			{
				goReward = GameObject.Instantiate(HUDManager_Crime.Instance.
												  prefabRewardCardJigsaw) as GameObject;
			}

			progressCircleEmpty = Helper.FindInChildren<UIImage>(goReward,
																 "Image:CircleBackdrop");

			progressCircleFull = Helper.FindInChildren<UIImage>(goReward,
																"Image:CircleFill");

			progressNumber = Helper.FindInChildren<UITextBlock>(goReward,
																"TextBlock:NumberOfParts");

			progressGrid = Helper.FindInChildren<UIGrid>(goReward,
														 "Grid:JigsawParts");

			MetaCard newMetaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.
										InstanceCardFromFriendlyID(friendlyID);
			
			WeaponBasePartCardDefinition weaponPart = MonoSingletonAuto<CardDefinitionManager>.Instance.
														CardDefinitionFromExternalID(newMetaCard.externalID) 
														as WeaponBasePartCardDefinition;

			// The card can have a manually specified number of jigsaw parts (used for rewards)
			int currentJigsawPieces = -1;

			// Piece count order: the override first, then the card's own value. When the card
			// value is zero or negative, the profile's count for the weapon type is used.
			if (overrideJigsawPieces != -1)
				currentJigsawPieces = overrideJigsawPieces;
			else
			{
				currentJigsawPieces = newMetaCard.GetValue();

				// The card will have a positive value for jigsaw cards in the inventory
				if (currentJigsawPieces <= 0)					
					currentJigsawPieces =
						MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType(weaponPart.type);				
			}

			// showFull is false here, so a count sitting exactly on a rarity boundary takes the
			// normal fill path.
			SetJigsawProgress(weaponPart,
							  currentJigsawPieces,
							  false);
		}
		else
		{
			if (frontend)
				goReward = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.
												  uiPrefabs.prefabRewardCard) as GameObject;
			else
				goReward = GameObject.Instantiate(HUDManager_Crime.Instance.
												  prefabRewardCard) as GameObject;
		}

		// Assign the card to the passed parent
		if (goReward != null)
			goReward.transform.parent = parentTransform;

		return goReward;
	}

	/// <summary>
	/// Draws a jigsaw card's progress toward the next weapon rarity. ProfileManager returns value,
	/// the pieces the current step spans, plus the rarity reached and fromValue, the count where
	/// the step starts. Example: 7 pieces with fromValue 5 and value 10 gives a fill of 0.2. The
	/// full circle then fills 0.2, the empty one 0.8, and the label reads 2.
	/// </summary>
	public void SetJigsawProgress(WeaponBasePartCardDefinition cardDef,
								  float currPieces,
								  bool showFull)
	{
		// Get the number needed to upgrade this weapon
		int neededForNextRarity = 0, weaponRarity = 0, fromValue = 0;
		
		// currPieces is truncated to int for this lookup, while the fill below keeps the float.
		int value = MonoSingletonAuto<ProfileManager>.Instance.
					GetNeededForNextBaseWeapon((int)currPieces,
											   cardDef.type,
											   out weaponRarity,
											   out fromValue);

		float fillAmount = 1f;

		// Complete. Show full.
		if (showFull &&
			currPieces == fromValue)
		{
			fillAmount = 1f;
		}
		else if (value > 0)
			fillAmount = (currPieces - fromValue) / value;

		if (progressCircleFull != null)
			progressCircleFull.FillAmount = fillAmount;

		if (progressCircleEmpty != null)
			progressCircleEmpty.FillAmount = 1f - fillAmount;

		// Update the completion number
		if (progressNumber != null)
		{
			// A value of zero with the count at or past fromValue means there is no further step.
			// The label then shows fromValue divided by rarity plus one, in integer maths: 40 with
			// rarity 3 gives 10.
			if (currPieces >= fromValue &&
				value == 0)
			{
				// The next rarity is known
				progressNumber.Text = (fromValue / (weaponRarity + 1)).ToString();

				// The player has unlocked a new rarity
				if (MenuController.GetMode() != MenuController.MenuModes.profile &&
					MenuController.GetMode() != MenuController.MenuModes.profileExternal)
				{
					MenuMode_WeaponUpAnimation.weaponRarity = GetJigsawCardRarity(cardDef.friendlyID);
					MenuMode_WeaponUpAnimation.weaponType = cardDef.type;

					MonoSingletonAuto<TutorialEventManager>.Instance.weaponRarityUnlocked = cardDef.type;
				}				
			}
			else if (showFull && currPieces == fromValue)
			{
				progressNumber.Text = value.ToString();

				// The player has unlocked a new rarity
				if (MenuController.GetMode() != MenuController.MenuModes.profile &&
					MenuController.GetMode() != MenuController.MenuModes.profileExternal)
				{
					MenuMode_WeaponUpAnimation.weaponRarity = GetJigsawCardRarity(cardDef.friendlyID);
					MenuMode_WeaponUpAnimation.weaponType = cardDef.type;

					MonoSingletonAuto<TutorialEventManager>.Instance.weaponRarityUnlocked = cardDef.type;
					MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_LevelUpWeapon);
				}
			}
			else
			{
				// Show the normal completion number
				progressNumber.Text = ((int)currPieces - fromValue).ToString();
			}
		}
	}

	/// <summary>
	/// Rarity name for a jigsaw card, using the profile's current piece count for its weapon type.
	/// It goes through the three-argument overload with its default minimum of 0.
	/// </summary>
	public static string GetJigsawCardRarity(string friendlyID)
	{
		MetaCard newMetaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.
									InstanceCardFromFriendlyID(friendlyID);

		WeaponBasePartCardDefinition weaponPart = MonoSingletonAuto<CardDefinitionManager>.Instance.
													CardDefinitionFromExternalID(newMetaCard.externalID)
													as WeaponBasePartCardDefinition;

		int currentJigsawPieces = MonoSingletonAuto<ProfileManager>.Instance.
												GetJigsawPiecesForType(weaponPart.type);

		return GetJigsawCardRarity(friendlyID,
								   currentJigsawPieces);
	}

	/// <summary>
	/// Works like GetJigsawCardRarity but with a minimum of -1. A count below every threshold
	/// therefore returns the CardRarity name for value 0 instead of value 1. With currPieces of -1,
	/// the count is read from a friendly ID of the form name:count ("x:12" gives 12), or else from
	/// the profile for the card's weapon type.
	/// </summary>
	public static string GetJigsawCardRarityOrLocked(string friendlyID,
													 int currPieces = -1)
	{
		// Is there an external card ID with this friendly ID?
		if (currPieces == -1)
		{
			string[] split = friendlyID.Split(':');

			// No...
			if (split.Length != 2 || !int.TryParse(split[1], out currPieces))
			{
				MetaCard newMetaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.
											InstanceCardFromFriendlyID(friendlyID);
			
				WeaponBasePartCardDefinition weaponPart = MonoSingletonAuto<CardDefinitionManager>.Instance.
															CardDefinitionFromExternalID(newMetaCard.externalID) 
															as WeaponBasePartCardDefinition;

				currPieces =
					MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType(weaponPart.type);
			}
		}

		return GetJigsawCardRarity(friendlyID,
								   currPieces,
								   -1);
	}

	/// <summary>
	/// Finds the weapon base definition named after the part's type plus "Base" and walks its
	/// partsPerRarity thresholds. Every index whose threshold is at most the absolute piece count
	/// overwrites rarityValue. With thresholds 0, 10 and 30, a count of 15 gives index 1. If the
	/// base is missing or its type differs, minRarity is kept as is.
	/// </summary>
	public static string GetJigsawCardRarity(string friendlyID,
											 int currPieces,
											 int minRarity = 0)
	{
		MetaCard newMetaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.
									InstanceCardFromFriendlyID(friendlyID);

		WeaponBasePartCardDefinition weaponPart = MonoSingletonAuto<CardDefinitionManager>.Instance.
													CardDefinitionFromExternalID(newMetaCard.externalID) 
													as WeaponBasePartCardDefinition;
		string weaponType = weaponPart.type;

		string baseCardType = weaponType + "Base";
		int rarityValue = minRarity;
		
		WeaponBaseCardDefinition weaponBase = 
			MonoSingletonAuto<CardDefinitionManager>.Instance.
			CardDefinitionFromFriendlyID(baseCardType) 
			as WeaponBaseCardDefinition;

		// Make sure it is a weapon
		if (weaponBase != null && weaponBase.type == weaponType)
		{
			// Is the current value appropriate for the next rarity
			for (int i = 0; i < weaponBase.partsPerRarity.Length; i++)
			{
				// Mathf.Abs makes a negative count compare by its size. The loop has no break, so
				// the last qualifying index is kept, which for ascending thresholds is the highest
				// one reached.
				if (weaponBase.partsPerRarity[i] <=
					Mathf.Abs(currPieces))
				{
					// The card qualifies for this rarity
					rarityValue = i;
				}
			}
		}

		// Offset by one: index 0 of partsPerRarity maps to CardRarity value 1, and a minRarity of
		// -1 that stays unchanged maps to value 0.
		return ((CardRarity)(rarityValue + 1)).ToString();
	}
	#endregion

	/// <summary>
	/// Looks up the player's card by internal ID and fills the view from it, so the card value
	/// comes from the profile card.
	/// </summary>
	public void Populate(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.CardFromID(internalID);

		Populate(card);
	}

	/// <summary>
	/// The title is upper-cased. The body text may carry icon markers, which PopulateBottomText
	/// resolves, using the card's friendly ID to pick attribute icons.
	/// </summary>
	public void Populate(MetaCard card)
	{
		if (uiTextBlockTop)
			uiTextBlockTop.Text = MonoSingletonAuto<CardDefinitionManager>.Instance.
				CardTitleText(card).ToUpper();

		string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.
								ExternalIDToFriendlyID(card.externalID);

		PopulateBottomText(MonoSingletonAuto<CardDefinitionManager>.Instance.
							CardBodyText(card), friendlyID);

		PopulateGeneric(friendlyID, card.GetValue());
	}

	/// <summary>
	/// Fills the view for a friendly ID without a profile card. The value comes from the part after
	/// the first colon: "x:3" fills with 3, and an ID with no colon uses 0.
	/// </summary>
	public void Populate(string friendlyID)
	{
		if (uiTextBlockTop)
			uiTextBlockTop.Text = MonoSingletonAuto<CardDefinitionManager>.Instance.
				CardTitleText(friendlyID).ToUpper();

		PopulateBottomText(MonoSingletonAuto<CardDefinitionManager>.Instance.
							CardBodyText(friendlyID), friendlyID);

		string[] split = friendlyID.Split(':');
		// int.Parse throws when that second part isn't an integer.
		int cardValue = split.Length > 1 ? int.Parse(split[1]) : 0;

		PopulateGeneric(friendlyID, cardValue);
	}

	public void PopulateBottomText(string textMsg)
	{
		PopulateBottomText(textMsg, string.Empty);
	}

	/// <summary>
	/// Strips at most one icon marker from the start and one from the end, and shows the matching
	/// icons. "&lt;GOLD ICON&gt;250&lt;XP STAR&gt;" shows gold on the left, the XP star on the
	/// right and the text "250". A side is handled only when its icon image is bound, and a side
	/// without a marker hides its icon. iconFID matters only for attribute markers, and nothing
	/// happens without a bottom text block.
	/// </summary>
	public void PopulateBottomText(string textMsg, string iconFID)
	{
		string textMsgParsed = textMsg;

		if (uiTextBlockBottom)
		{
			if (uiImageBottomTextIcon_Left)
			{
				// We start with an icon...
				if (textMsgParsed.StartsWith(iconCashToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconCashToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, "DollarSmall", iconCashTint);
				}
				else if (textMsg.StartsWith(iconGoldToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconGoldToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, "GoldSmall", iconGoldTint);
				}
				else if (textMsg.StartsWith(iconTokenToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconTokenToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, "TokensSmall_Icon", iconTokenTint);
				}
				else if (textMsg.StartsWith(iconTrophyToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconTrophyToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, "ButtonIcons_Trophy", iconTrophyTint);
				}
				else if (textMsgParsed.StartsWith(iconXPToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconXPToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, "XP Star", iconXPTint);
				}
				else if (textMsgParsed.StartsWith(iconAttributeToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconAttributeToken.Length);

					// Find the icon for the given commodity type
					string attributeIcon = string.Empty;

					if (iconFID.StartsWith("commodityAttributeArmour"))			attributeIcon = "AttributeIcons_Armour";
					else if (iconFID.StartsWith("commodityAttributeAttack"))		attributeIcon = "AttributeIcons_Attack";
					else if (iconFID.StartsWith("commodityAttributeBusiness"))		attributeIcon = "AttributeIcons_Investment";
					else if (iconFID.StartsWith("commodityAttributeHealth"))		attributeIcon = "AttributeIcons_Health";
					else if (iconFID.StartsWith("commodityAttributeRecovery"))		attributeIcon = "AttributeIcons_Recovery";
					else															attributeIcon = "AttributeIcons_Any";
					
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, attributeIcon, iconAttributeTint);
				}
				else if (textMsgParsed.StartsWith(iconVIPToken))
				{
					textMsgParsed = textMsgParsed.Remove(0, iconVIPToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Left, "ButtonIcons_VIPStar", iconVIPTint);					
				}
				else
				{
					HideBottomTextIcon(uiImageBottomTextIcon_Left);
				}
			}

			// The end is checked on the text already stripped at the start. So a message that is a
			// single marker alone is consumed by the left side, and the right icon is hidden.
			if (uiImageBottomTextIcon_Right)
			{
				// We end with an icon...
				if (textMsgParsed.EndsWith(iconCashToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconCashToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Right, "DollarSmall", iconCashTint);
				}
				else if (textMsgParsed.EndsWith(iconGoldToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconGoldToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Right, "GoldSmall", iconGoldTint);
				}
				else if (textMsgParsed.EndsWith(iconTokenToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconTokenToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Right, "TokensSmall_Icon", iconTokenTint);
				}
				else if (textMsgParsed.EndsWith(iconTrophyToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconTrophyToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Right, "ButtonIcons_Trophy", iconTrophyTint);
				}
				else if (textMsgParsed.EndsWith(iconXPToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconXPToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Right, "XP Star", iconXPTint);
				}
				else if (textMsgParsed.EndsWith(iconAttributeToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconAttributeToken.Length);

					// Find the icon for the given commodity type
					string attributeIcon = string.Empty;

					if (iconFID.StartsWith("commodityAttributeArmour"))			attributeIcon = "AttributeIcons_Armour";
					else if (iconFID.StartsWith("commodityAttributeAttack"))		attributeIcon = "AttributeIcons_Attack";
					else if (iconFID.StartsWith("commodityAttributeBusiness"))		attributeIcon = "AttributeIcons_Investment";
					else if (iconFID.StartsWith("commodityAttributeHealth"))		attributeIcon = "AttributeIcons_Health";
					else if (iconFID.StartsWith("commodityAttributeRecovery"))		attributeIcon = "AttributeIcons_Recovery";
					else															attributeIcon = "AttributeIcons_Any";

					ShowBottomTextIcon(uiImageBottomTextIcon_Right, attributeIcon, iconAttributeTint);
				}
				else if (textMsgParsed.EndsWith(iconVIPToken))
				{
					textMsgParsed = textMsgParsed.Substring(0, textMsgParsed.Length - iconVIPToken.Length);
					ShowBottomTextIcon(uiImageBottomTextIcon_Right, "ButtonIcons_VIPStar", iconVIPTint);					
				}
				else
				{
					HideBottomTextIcon(uiImageBottomTextIcon_Right);
				}
			}


			// Don't print a lone "0"
			if (textMsgParsed == "0")
				textMsgParsed = string.Empty;
			
			// A result of exactly "0" was blanked just above, so "<CASH ICON>0" shows only the
			// icon.
			uiTextBlockBottom.Text = textMsgParsed;
		}
	}

	void ShowBottomTextIcon(UIImage image, string sprite, Color colour)
	{
		image.AtlasSprite = sprite;
		image.TintColour = colour;
		image.Visibility = UIElement.VisibilityType.Visible;
	}

	void HideBottomTextIcon(UIImage image)
	{
		image.Visibility = UIElement.VisibilityType.Collapsed;
	}

	/// <summary>
	/// Shared tail of the Populate overloads. The card is hidden first. Within this class only
	/// AssignMaterialToCard makes it visible again, so a card whose material never arrives stays
	/// hidden. For ability cards, cardValue is added to the definition's level to drive mastery and
	/// stars.
	/// </summary>
	void PopulateGeneric(string friendlyID, int cardValue)
	{
		SetVisibility(UIElement.VisibilityType.Hidden);

		this.friendlyID = friendlyID;

		starsShown = 0;

		string cardDefRarity = MonoSingletonAuto<CardDefinitionManager>.Instance.
									CardDefinitionRarity(this.friendlyID);

		// Jigsaw card count must be fetched separately
		if (MonoSingletonAuto<CardDefinitionManager>.Instance.isJigsawCard(this.friendlyID))
		{
			cardDefRarity = GetJigsawCardRarityOrLocked(this.friendlyID,
														overrideJigsawPieces);
		}

		// A rarity of "Unknown" shows the padlock and colours the card as Common.
		if (cardDefRarity == "Unknown")
		{
			uiImageRarity.AtlasSprite = "Padlock";
			cardRarity = "Common";
		}
		else
		{
			uiImageRarity.AtlasSprite = "Rarity_" + cardDefRarity;
			cardRarity = cardDefRarity;
		}

		int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.
						 FriendlyIDToExternalID(this.friendlyID);

		bool isAbilityCard = MonoSingletonAuto<CardDefinitionManager>.Instance.
								CardTypeFromExternalID(externalID) == typeof(AbilityCard);

		if (uiElementMastery != null)
		{
			if (isAbilityCard)
			{
				AbilityCardDefinition aCD = MonoSingletonAuto<CardDefinitionManager>.Instance.
												CardDefinitionFromFriendlyID(friendlyID) 
												as AbilityCardDefinition;

				// Level 0 signifies the card has only rank
				int level = aCD.level + cardValue;

				// Mastery must be at least level 5
				if (level > 4)
				{
					// Mastery appears from level 5 and steps every five levels. Level 5 gives
					// mastery 0, labelled 1; level 12 gives (12 - 5) / 5 = 1, labelled 2.
					int masteryLevel = Mathf.Max(0, level - 5) / 5;

					uiElementMastery.gameObject.SetActive(true);

					// We choose to represent the level with colour culminating in rainbow at 10
					Color masteryColor = MenuMode_Helpers.GetAbilityCardMasteryColor(masteryLevel);

					SetUIImageColour(uiImageMastery, masteryColor);

					if (uiTextBlockMastery != null)
					{
						uiTextBlockMastery.Text = (masteryLevel +1).ToString();
					}
				}
				else
				{
					uiElementMastery.gameObject.SetActive(false);
				}
			}
			else
			{
				uiElementMastery.gameObject.SetActive(false);
			}
		}

		if (uiElementStars != null)
		{
			if (isAbilityCard)
			{
				AbilityCardDefinition aCD = MonoSingletonAuto<CardDefinitionManager>.Instance.
												CardDefinitionFromFriendlyID(friendlyID) 
												as AbilityCardDefinition;

				// Level 0 signifies the card has only rank
				int level = aCD.level + cardValue;

				// Number of stars 
				starsShown = Mathf.Max(0, level - 1) % 5 + 1;

				// Stars cycle from 1 to 5, and their colour steps every five levels counted from
				// level 1, not from the badge's level 5. Level 12 gives 11 % 5 + 1 = 2 stars in
				// colour 2. Level 5 gives 5 stars in colour 0, level 6 gives 1 star in colour 1,
				// and level 0 or below gives 1 star in colour 0.
				int masteryLevel = Mathf.Max(0, level - 1) / 5;

				uiElementStars.gameObject.SetActive(true);

				SetUIElementGOActive(uiImageStar0, (starsShown >= 1));
				SetUIElementGOActive(uiImageStar1, (starsShown >= 2));
				SetUIElementGOActive(uiImageStar2, (starsShown >= 3));
				SetUIElementGOActive(uiImageStar3, (starsShown >= 4));
				SetUIElementGOActive(uiImageStar4, (starsShown >= 5));

				// We choose to represent the level with colour culminating in rainbow at 10
				Color masteryColor = MenuMode_Helpers.GetAbilityCardMasteryColor(masteryLevel);

				SetUIImageColour(uiImageStar0, masteryColor);
				SetUIImageColour(uiImageStar1, masteryColor);
				SetUIImageColour(uiImageStar2, masteryColor);
				SetUIImageColour(uiImageStar3, masteryColor);
				SetUIImageColour(uiImageStar4, masteryColor);
				SetUIImageColour(uiImageAnimStar0, masteryColor);
				SetUIImageColour(uiImageAnimStar1, masteryColor);
				SetUIImageColour(uiImageAnimStar2, masteryColor);
				SetUIImageColour(uiImageAnimStar3, masteryColor);
				SetUIImageColour(uiImageAnimStar4, masteryColor);

				// Reset the star borders
				SetUIElementGOActive(uiElementStarBorder0, true);
				SetUIElementGOActive(uiElementStarBorder1, true);
				SetUIElementGOActive(uiElementStarBorder2, true);
				SetUIElementGOActive(uiElementStarBorder3, true);
				SetUIElementGOActive(uiElementStarBorder4, true);
			}
			else
			{
				uiElementStars.gameObject.SetActive(false);
			}

			// Animations are reset for every card, ability or not, which undoes an earlier
			// ShowStarAnimation on a reused card.
			SetUIElementGOActive(uiElementStarAnimation0, false);
			SetUIElementGOActive(uiElementStarAnimation1, false);
			SetUIElementGOActive(uiElementStarAnimation2, false);
			SetUIElementGOActive(uiElementStarAnimation3, false);
			SetUIElementGOActive(uiElementStarAnimation4, false);
		}

		// Clearing the flags lets LoadMaterial request the new card's image even when the previous
		// one was already loaded.
		materialAsset = string.Empty;
		materialLoaded = false;
		materialIsLoading = false;
		
		if (autoLoadMaterial)
			LoadMaterial();
	}

	/// <summary>
	/// Sets the rarity icon only. Unlike PopulateGeneric, it leaves cardRarity and the material
	/// colours as they are.
	/// </summary>
	public void SetRarityIcon(string rarity)
	{
		if (rarity == "Unknown")
		{
			uiImageRarity.AtlasSprite = "Padlock";
		}
		else
		{
			uiImageRarity.AtlasSprite = "Rarity_" + rarity;
		}
	}

	public bool GetIsMaterialLoading()
	{
		return materialIsLoading;
	}

	public bool GetIsMaterialLoaded()
	{
		return materialLoaded;
	}

	/// <summary>
	/// Asks CardDefinitionManager for the current friendlyID's image path at small or large size,
	/// then requests it from CardMaterialManager with MaterialLoaded as the callback. It does
	/// nothing while a request is pending or once a material is loaded. It relies on a prior
	/// Populate, because the path comes from friendlyID.
	/// </summary>
	public void LoadMaterial()
	{
		if (materialIsLoading || materialLoaded)
			return;

		// Get the image path
		materialAsset = MonoSingletonAuto<CardDefinitionManager>.Instance.
							RequestCardImageMaterialPath(friendlyID,
							isSmallCard ? CardDefinitionManager.CardGFXType.Small : CardDefinitionManager.CardGFXType.Large);

		// Mark the material as loading
		materialLoaded = false;
		materialIsLoading = true;

		// Request the material
		MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(materialAsset,
			MaterialLoaded,
			isSmallCard ? CardDefinitionManager.CardGFXType.Small : CardDefinitionManager.CardGFXType.Large);
	}

	/// <summary>
	/// Callback for the request from LoadMaterial. An empty materialAsset, as CleanUpAsset leaves
	/// it, makes it drop the result. A null asset is unloaded and its loading flag cleared.
	/// Otherwise CardMaterialManager.AddAsset decides whether the card may show it; if not, the
	/// asset is unloaded and the card stays hidden.
	/// </summary>
	public void MaterialLoaded(AssetRef aref)
	{
		materialIsLoading = false;

		if (materialAsset == string.Empty )
			return;

		// The asset never loaded
		if (aref.Asset == null)
		{
			// Remove it from the cache
			MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
			MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
		}
		else
		{
			bool canShowCard = MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath);

			if (canShowCard)
			{
				// The stored path becomes the loaded asset's path, which CleanUpAsset later hands
				// to RemoveAsset.
				materialAsset = aref.AssetPath;
				materialLoaded = true;

				// Assign the new material to the card
				AssignMaterialToCard(aref);
			}
			else
			{
				// Remove it from the cache
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
			}
		}
	}

	/// <summary>
	/// Copies the loaded material, so per-card changes such as the shader and reflection texture
	/// leave the shared asset alone. Block and border colours come from MetaConstsManager per
	/// rarity; for a name outside the five handled they keep the initial 255, 0, 255. A small card
	/// puts the copy on the mini-card image and tints the rarity border. A large card replaces one
	/// slot of the 3D mesh's materials.
	/// </summary>
	void AssignMaterialToCard(AssetRef aref)
	{
		materialStash = null;
		newMaterial = new Material(aref.Asset as Material);

		if (newMaterial != null)
		{
			Color rarityColor = new Color32(255, 0, 255, 255);
			Color rarityColorBorder = new Color32(255, 0, 255, 255);

			// Get the correct border colour for the direct carousel border
			if (cardRarity == "Common")
			{
				rarityColor = new Color32(	(byte)MetaConstsManager.metaConsts.colourBlockCommon[0], 
											(byte)MetaConstsManager.metaConsts.colourBlockCommon[1], 
											(byte)MetaConstsManager.metaConsts.colourBlockCommon[2], 255);

				rarityColorBorder = new Color32((byte)MetaConstsManager.metaConsts.colourBorderCommon[0], 
												(byte)MetaConstsManager.metaConsts.colourBorderCommon[1], 
												(byte)MetaConstsManager.metaConsts.colourBorderCommon[2], 255);
			}
			else if (cardRarity == "Uncommon")
			{
				rarityColor = new Color32(	(byte)MetaConstsManager.metaConsts.colourBlockUncommon[0], 
											(byte)MetaConstsManager.metaConsts.colourBlockUncommon[1], 
											(byte)MetaConstsManager.metaConsts.colourBlockUncommon[2], 255);

				rarityColorBorder = new Color32((byte)MetaConstsManager.metaConsts.colourBorderUncommon[0], 
												(byte)MetaConstsManager.metaConsts.colourBorderUncommon[1], 
												(byte)MetaConstsManager.metaConsts.colourBorderUncommon[2], 255);
			}
			else if (cardRarity == "Rare")
			{
				rarityColor = new Color32(	(byte)MetaConstsManager.metaConsts.colourBlockRare[0], 
											(byte)MetaConstsManager.metaConsts.colourBlockRare[1], 
											(byte)MetaConstsManager.metaConsts.colourBlockRare[2], 255);

				rarityColorBorder = new Color32((byte)MetaConstsManager.metaConsts.colourBorderRare[0], 
												(byte)MetaConstsManager.metaConsts.colourBorderRare[1], 
												(byte)MetaConstsManager.metaConsts.colourBorderRare[2], 255);
			}
			else if (cardRarity == "Epic")
			{
				rarityColor = new Color32(	(byte)MetaConstsManager.metaConsts.colourBlockEpic[0], 
											(byte)MetaConstsManager.metaConsts.colourBlockEpic[1], 
											(byte)MetaConstsManager.metaConsts.colourBlockEpic[2], 255);

				rarityColorBorder = new Color32((byte)MetaConstsManager.metaConsts.colourBorderEpic[0], 
												(byte)MetaConstsManager.metaConsts.colourBorderEpic[1], 
												(byte)MetaConstsManager.metaConsts.colourBorderEpic[2], 255);
			}
			else if (cardRarity == "Legendary")
			{
				rarityColor = new Color32(	(byte)MetaConstsManager.metaConsts.colourBlockLegendary[0], 
											(byte)MetaConstsManager.metaConsts.colourBlockLegendary[1], 
											(byte)MetaConstsManager.metaConsts.colourBlockLegendary[2], 255);

				rarityColorBorder = new Color32((byte)MetaConstsManager.metaConsts.colourBorderLegendary[0], 
												(byte)MetaConstsManager.metaConsts.colourBorderLegendary[1], 
												(byte)MetaConstsManager.metaConsts.colourBorderLegendary[2], 255);
			}

			// Assign the material to the correct objects
			if (uiImageMiniCard != null && isSmallCard)
			{
				materialStash = uiImageMiniCard.ImageMaterial;
				uiImageMiniCard.ImageMaterial = newMaterial;
			
				// Alter the colour of the border to match the rarity
				if (uiBorderRarity != null)
					uiBorderRarity.Colour = rarityColor;
			}

			if (meshRender3DCard != null && !isSmallCard)
			{
				Texture texture = MonoSingleton<GameResourceHolder>.Instance.GetReferencedTexture(	"CardReflection");

				if (texture != null)
				{
					newMaterial.SetTexture("_Reflection", texture);
				}
				newMaterial.shader = Shader.Find("ZALVATIA/Card/CardParallax");
				
				// Only the largescale card 1 has any material replacement or settings
				Material [] sharedMaterials = meshRender3DCard.materials;
				
				// Renderer.materials returns per-renderer instances whose names end in "
				// (Instance)", so the slots are matched by those names. The array is assigned back
				// afterwards, because editing the returned array alone does not change the
				// renderer.
				for (int i = 0;i < sharedMaterials.Length;i++)
				{
					if (sharedMaterials[i].name == "MET_3DCard_mat (Instance)")
					{
						materialStash = sharedMaterials[i];
						materialStashIndex = i;
						sharedMaterials[i] = newMaterial;
					}
					else if (sharedMaterials[i].name == "MET_3DCardAlpha_mat (Instance)")
					{
						// Set the rarity colours on the alpha material
						sharedMaterials[i].SetColor("_RarityColor", rarityColor);
						sharedMaterials[i].SetColor("_RarityColorBorder", rarityColorBorder);
					}
				}
				
				meshRender3DCard.materials = sharedMaterials;
			}
		}
		else
		{
			Debug.LogError("Material Asset is Null!");
		}

		// This ends the hidden state set in PopulateGeneric.
		SetVisibility(UIElement.VisibilityType.Visible);		
	}

	/// <summary>
	/// Destroys this card's material copy and restores the stashed original. For small cards it
	/// goes back on the mini-card image; for large cards it goes into the stashed slot of the 3D
	/// mesh's shared materials, with a bounds check on the index.
	/// </summary>
	public void CleanUpMaterials()
	{
		if (newMaterial != null)
		{
			GameObject.Destroy(newMaterial);
			newMaterial = null;

			if (uiImageMiniCard != null && isSmallCard)
				uiImageMiniCard.ImageMaterial = null; // Set this material to null NOT the original!
		}
		
		if (materialStash != null)
		{
			if (uiImageMiniCard != null && isSmallCard)
				uiImageMiniCard.ImageMaterial = materialStash;

			if (meshRender3DCard != null && !isSmallCard)
			{				
				Material [] sharedMaterials = meshRender3DCard.sharedMaterials;
				
				if (materialStashIndex >= 0 && materialStashIndex < sharedMaterials.Length )
				sharedMaterials[materialStashIndex] = materialStash;

				meshRender3DCard.sharedMaterials = sharedMaterials;
			}

			materialStash = null;
		}
	}

	/// <summary>
	/// Releases the asset path through CardMaterialManager.RemoveAsset and clears it. A late
	/// MaterialLoaded callback then drops its result.
	/// </summary>
	public void CleanUpAsset()
	{
		if (materialAsset != string.Empty)
			MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(materialAsset);

		materialAsset = string.Empty;
	}

	/// <summary>
	/// Full teardown: materials first, then the asset. materialLoaded ends false, so LoadMaterial
	/// can run again; materialIsLoading is left unchanged.
	/// </summary>
	public void CleanUp()
	{
		CleanUpMaterials();
		CleanUpAsset();

		materialLoaded = false;
	}

	#region Events

	/// <summary>
	/// Hooks the card's UIButton. Pressing lightens the mini-card image and leaving restores it.
	/// Release restores it too, plays the select sound when playSFX is set, and calls onClick.
	/// ResetAllEvents runs first, so repeated calls don't stack handlers. The root must carry a
	/// UIButton.
	/// </summary>
	public void EnableClick(System.Action<UIControl> onClick,
							bool playSFX = true)
	{
		UIButton butCard = goObject.GetComponent<UIButton>();

		butCard.ResetAllEvents();
		butCard.onClickEvent +=  OnHoldCard;
		butCard.onLeaveEvent +=  OnLeaveCard;
		butCard.onReleaseEvent += OnClickCard;

		onClickDelegate = onClick;
		onClickPlaySFX = playSFX;
	}

	/// <summary>
	/// Clears the button's handlers and the stored delegate, so release no longer calls back.
	/// </summary>
	public void DisableClick()
	{
		UIButton butCard = goObject.GetComponent<UIButton>();
		
		butCard.ResetAllEvents();
		onClickDelegate = null;
	}

	/// <summary>
	/// Release opens the full card dialog for this card, with the select sound on.
	/// </summary>
	public void EnabledPreviewOnClick()
	{
		EnableClick(OnClickForPreview);
	}

	/// <summary>
	/// Replays the rarity highlight from time 0. The rarity is read from the definition, not from
	/// the jigsaw-adjusted cardRarity field. Common and Uncommon share one timeline, and a rarity
	/// not listed here plays nothing.
	/// </summary>
	public void ShowHighlightAnimation()
	{
		string cardDefRarity = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionRarity(friendlyID);
		CardRarity cardRarity = (CardRarity)EnumHelper.EnumIntValue(typeof(CardRarity), cardDefRarity);

		TimelineController timelineController = null;

		switch (cardRarity)
		{
			case CardRarity.Common:
			case CardRarity.Uncommon:
			{ 
				timelineController = timelineControllerCommon; 
			}
			break;
		
			case CardRarity.Epic:
			{
				timelineController = timelineControllerEpic; 
			}
			break;

			case CardRarity.Legendary:
			{
				timelineController = timelineControllerLegendary; 
			}
			break;

			case CardRarity.Rare:
			{
				timelineController = timelineControllerRare; 
			}
			break;
		}

		if (timelineController != null)
		{
			timelineController.Time = 0;
			timelineController.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Saves the current tint and doubles it, alpha included, while the card is pressed.
	/// OnLeaveCard and OnClickCard put the saved tint back.
	/// </summary>
	void OnHoldCard(UIControl uiControl)
	{
		// Lighten the card image
		if (uiImageMiniCard != null)
		{
			defaultCardImageColor = uiImageMiniCard.TintColour;
			uiImageMiniCard.TintColour = defaultCardImageColor * 2;
		}
	}

	void OnLeaveCard(UIControl uiControl)
	{
		// Restore the card image colour
		if (uiImageMiniCard != null)
		{
			uiImageMiniCard.TintColour = defaultCardImageColor;
		}
	}

	void OnClickCard(UIControl uiControl)
	{
		// Restore the card image colour
		if (uiImageMiniCard != null)
		{
			uiImageMiniCard.TintColour = defaultCardImageColor;
		}

		// Play the SFX
		if (onClickPlaySFX)
			Fabric.EventManager.Instance.PostEvent("Hud/Select");

		if (onClickDelegate != null)
			onClickDelegate(uiControl);
	}

	/// <summary>
	/// Needs a populated friendlyID. The dialog receives the same jigsaw override and requirement
	/// flag that this card holds.
	/// </summary>
	void OnClickForPreview(UIControl uiControl)
	{
		if (friendlyID.Length > 0)
		{
			ModalFullCardDialog dlg = ModalFullCardDialog.FindDialogObject("UIRoot:FullCardDialog"); // Create dialog from prefab
			dlg.InvokeDialog(friendlyID, overrideJigsawPieces, jigsawRequirementCard);										// Show dialog
		}
	}

	#endregion

	#region Visual Effects

	/// <summary>
	/// Tints the 2D parts, the mini-card image and the rarity icon, without touching the saved
	/// press tint.
	/// </summary>
	public void SetMiniCardColour(Color colour)
	{
		if (uiImageMiniCard != null)
			uiImageMiniCard.TintColour = colour;

		if (uiImageRarity != null)
			uiImageRarity.TintColour = colour;
	}

	/// <summary>
	/// Renderer.material returns a per-renderer instance, so these tints affect only this card.
	/// uiBorderGlow is used without a null check and must be bound.
	/// </summary>
	public void SetCardColour(Color colour)
	{
		// Banners
		if (meshRender3DBannerTop != null)
			meshRender3DBannerTop.material.SetColor("_TintColor", colour);

		if (meshRender3DBannerBottom != null)
			meshRender3DBannerBottom.material.SetColor("_TintColor", colour);

		// Card
		if (meshRender3DCard != null)
			meshRender3DCard.material.SetColor("_TintColor", colour);

		// UI
		uiBorderGlow.Colour = colour;
	}

	public void SetTopText(string text)
	{
		if (uiTextBlockTop != null)
			uiTextBlockTop.Text = text;
	}

	public void ShowTopBanner(bool show)
	{
		if (uiBorderBannerTop	!= null)	uiBorderBannerTop.gameObject.SetActive(show);
		if (uiTextBlockTop		!= null)	uiTextBlockTop.gameObject.SetActive(show);
	}

	/// <summary>
	/// Plain text, set without the icon-marker parsing of PopulateBottomText.
	/// </summary>
	public void SetBottomText(string text)
	{
		if (uiTextBlockBottom != null)
			uiTextBlockBottom.Text = text;
	}

	public void ShowBottomBanner(bool show)
	{
		if (uiBorderBannerBottom	!= null)	uiBorderBannerBottom.gameObject.SetActive(show);
		if (uiTextBlockBottom		!= null)	uiTextBlockBottom.gameObject.SetActive(show);
	}

	/// <summary>
	/// Bind hides the count badge; this shows it again with its text.
	/// </summary>
	public void ShowCountText(string text)
	{
		if (uiBorderCount != null)
			uiBorderCount.gameObject.SetActive(true);
		
		if (uiTextBlockCount != null)
		{
			uiTextBlockCount.Text = text;
			uiTextBlockCount.gameObject.SetActive(true);
		}
	}

	public void HideCountText()
	{
		if (uiBorderCount != null)
			uiBorderCount.gameObject.SetActive(false);
		
		if (uiTextBlockCount != null)
			uiTextBlockCount.gameObject.SetActive(false);
	}

	/// <summary>
	/// Swaps the highest lit star for its animation, using starsShown from the last
	/// PopulateGeneric. With 3 stars, Star_2 and its border hide and Star_2_Animation shows. With 0
	/// stars all three references stay null, and the helper calls below do nothing.
	/// </summary>
	public void ShowStarAnimation()
	{
		// Only ability cards have stars to animate
		int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.
							FriendlyIDToExternalID(friendlyID);

		bool isAbilityCard = MonoSingletonAuto<CardDefinitionManager>.Instance.
								CardTypeFromExternalID(externalID) == typeof(AbilityCard);

		if (isAbilityCard)
		{
			UIImage starToReplace = null;
			UIElement starBorder = null;
			UIElement starAnimation = null;

			if (starsShown == 5)
			{ 
				starToReplace = uiImageStar4;
				starBorder = uiElementStarBorder4;
				starAnimation = uiElementStarAnimation4;
			}
			else if (starsShown == 4)
			{ 
				starToReplace = uiImageStar3;
				starBorder = uiElementStarBorder3;
				starAnimation = uiElementStarAnimation3;
			}
			else if (starsShown == 3)
			{ 
				starToReplace = uiImageStar2;
				starBorder = uiElementStarBorder2;
				starAnimation = uiElementStarAnimation2;
			}
			else if (starsShown == 2)
			{ 
				starToReplace = uiImageStar1;
				starBorder = uiElementStarBorder1;
				starAnimation = uiElementStarAnimation1;
			}
			else if (starsShown == 1)
			{ 
				starToReplace = uiImageStar0;
				starBorder = uiElementStarBorder0;
				starAnimation = uiElementStarAnimation0;
			}

			SetUIElementGOActive(starToReplace, false);
			SetUIElementGOActive(starBorder, false);
			SetUIElementGOActive(starAnimation, true);
		}
	}

	/// <summary>
	/// Null-tolerant helpers, so a prefab can omit any star, border or animation part.
	/// </summary>
	void SetUIElementGOActive(UIElement uiElement, bool active)
	{
		if (uiElement != null)
		{
			uiElement.gameObject.SetActive(active);
		}
	}

	void SetUIImageColour(UIImage uiImage, Color colour)
	{
		if (uiImage != null)
		{
			uiImage.TintColour = colour;
		}
	}


	#endregion
}
