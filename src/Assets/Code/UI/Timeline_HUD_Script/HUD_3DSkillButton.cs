/*
 * Drives a HUD button that cycles the main player through alternate weapons granted by ability
 * cards and shows each weapon's icon on a 3D quad. InitialiseFromCards or AddAbility fill
 * skillList with the default weapon under ID 0 plus card weapons. Each release from
 * HUD_3DPressHandling advances selectIndex, and ChangeSelectIndex then switches the player's
 * weapon and requests the icon texture, which arrives asynchronously in TextureLoaded.
 * textureAsset records the requested texture path, and CleanUp releases it before each new request
 * and on destroy. A speech-bubble hint, remembered in PlayerPrefs, is shown when card weapons are
 * added and is hidden on the first press.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class HUD_3DSkillButton : HUD_ElementBase
{
	public HUD_3DSkillButton()
	{
	}
	/// <summary>
	/// Per-ability HUD elements that register themselves; the methods at the end of the class
	/// address them by their position in this list.
	/// </summary>
	public List<HUD_SkillActive> skillActiveList = new List<HUD_SkillActive>();

	private string textureAsset = string.Empty;

	public Player mainPlayer;

	public Material skillIconMaterial;

	public Transform skillIconObj;

	/// <summary>
	/// Keyed by weapon ID. The selection is a position in this dictionary's enumeration
	/// (ElementAt), not a key.
	/// </summary>
	private Dictionary<int, SkillAbility> skillList = new Dictionary<int, SkillAbility>();

	/// <summary>
	/// A value of -1 differs from any valid selectIndex, so setting it forces the next
	/// ChangeSelectIndex to re-apply the current selection.
	/// </summary>
	private int previousSelectIndex = -1;

	private HUD_3DPressHandling pressHandler;

	private bool textureLoaded;

	private int selectIndex;

	private float hintDisplayDuration = 5f;

	public GameObject hudSpeechBubble;

	private bool isDisplayingHint;

	private bool okToDisplayHint = true;

	/// <summary>
	/// The hint is only offered while the player's "commodityProgression" value is below this
	/// threshold.
	/// </summary>
	private int hintcommodityLvl = 4;

	public void SetupHint()
	{
		// Both parts must hold: the stored flag, which falls back to the progression test when
		// nothing is saved yet, and the live progression test. For example, a progression of 5
		// disables the hint even if the stored flag is still true.
		this.okToDisplayHint = (PlayerPrefsHelper.ReadBool("DisplaySwitchWeaponHint", MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < this.hintcommodityLvl) && MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < this.hintcommodityLvl);

		if(this.hudSpeechBubble != null && !this.okToDisplayHint)
		{
			this.HideHint();
		}
	}

    private static HUD_3DSkillButton instance;
	/// <summary>
	/// Looked up lazily and cached. Objects at the root of a hierarchy, such as prefab assets that
	/// FindObjectsOfTypeAll also returns, are skipped. Each match is initialised and overwrites the
	/// previous one, so the last match is kept. When nothing matches, null is returned and the
	/// search runs again on the next access.
	/// </summary>
	public static HUD_3DSkillButton Instance
	{
		get
		{
			if (instance == null)
			{
				HUD_3DSkillButton[] objs = UnityEngine.Resources.FindObjectsOfTypeAll(typeof(HUD_3DSkillButton)) as HUD_3DSkillButton[];

				for (int i = 0; i < objs.Length; i++)
				{
					if (objs[i].transform.parent != null)
					{
						if (instance != null)
						{
							UnityEngine.Debug.LogError("HUD singleton " + objs.GetType().Name + " has " + objs.Length + " items. more than 1 in scene!!!");
						}

						instance = objs[i];
						instance.InitSkillButton();
					}
				}
			}

			return instance;
		}
	}

    private void DisplayHint()
    {
        // The hint is shown at most once per enable: okToDisplayHint is cleared and the saved flag
        // is set to false, so later calls do nothing.
        if(this.hudSpeechBubble != null && this.okToDisplayHint)
        {
            this.hudSpeechBubble.SetActive(true);
            this.hintDisplayDuration = 5.0f;
            this.isDisplayingHint = true;
            this.okToDisplayHint = false;
            PlayerPrefsHelper.WriteBool("DisplaySwitchWeaponHint", false);
        }
    }

    /// <summary>
    /// Hiding also clears okToDisplayHint, so once the bubble has been dismissed it is not shown
    /// again until Reset or SetupHint re-reads the saved flag.
    /// </summary>
    private void HideHint()
    {
        if (this.hudSpeechBubble != null)
        {
            this.hudSpeechBubble.SetActive(false);
        }

        this.okToDisplayHint = false;
    }

    private void HandleDisplayHint()
    {
    }

    /// <summary>
    /// This is the only place the pressHandler field is assigned. It looks on this object itself,
    /// not on its children.
    /// </summary>
    private void InitSkillButton()
	{
		this.textureAsset = string.Empty;
		this.textureLoaded = false;

		this.pressHandler = base.GetComponent<HUD_3DPressHandling>();
	}

    /// <summary>
    /// The dictionary key of the player's standard weapon. ChangeSelectIndex treats this entry
    /// specially, and RemoveAbility never removes it.
    /// </summary>
    private int                                 DEFAULT_WEAPON_SKILL_ID = 0;

    /// <summary>
    /// Rebuilds the list from the profile's random ability cards. The default weapon goes first,
    /// then every award ID of each card that has a weapon database entry, with the clip capacity as
    /// its count. If only the default weapon remains, the button is hidden again through Reset.
    /// </summary>
    public void InitialiseFromCards()
    {
        // Reset also sets selectIndex to 0, so the refresh at the end of this method selects the
        // default weapon.
        Reset();

        mainPlayer = EnemyManager.GetMainPlayer();

        // A count of -1 marks the default weapon as having no limited count; GetSkillCount returns
        // the same value for it.
        AddAbility(DEFAULT_WEAPON_SKILL_ID, "ICON FROM CODE BASED ON DEFAULT ID", -1);

        List<MetaID> AbilityCards = MonoSingletonAuto<ProfileManager>.Instance.RandomAbilities;

        foreach (var CGUID in AbilityCards)
		{
            MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(CGUID);

            if(card != null)
            {
                AbilityCardDefinition acdef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<AbilityCardDefinition>(card.externalID);

                if (acdef != null)
                {
                    int[] abilityIDs = acdef.awardExIDs;

                    int abilityCount = abilityIDs.Length;

                    if (abilityCount > 0)
                    {
                        string friendlyID = acdef.friendlyID;

                        for (int index = 0; index < abilityCount; index++)
                        {
                            WeaponDatabase.WeaponDBItem weaponDBItem = WeaponDatabase.GetWeaponByID(abilityIDs[index]);

                            if (weaponDBItem != null)
                            {
                                // An award ID that is already in the list is ignored by
                                // AddAbility, so the first card that grants a weapon supplies its
                                // name and card ID.
                                AddAbility(abilityIDs[index], friendlyID, weaponDBItem.clipCapacity, friendlyID, acdef.externalID);
                                this.DisplayHint();
                            }
                        }
                    }
                }
            }
        }

        // A count of at most 1 means no card added a weapon, so there is nothing to cycle to.
        if (skillList.Count() <= 1)
        {
            Reset();
        }
        else
        {
            previousSelectIndex = -1;
            ChangeSelectIndex();
        }
    }

    void AddDebugAbility(int WeaponID, string iconString)
    {
        WeaponDatabase.WeaponDBItem weaponDBItem = WeaponDatabase.GetWeaponByID(WeaponID);

        if(weaponDBItem != null)
        {
            // The label is built from the weapon's name, ID, clip capacity and burst count, and
            // the card ID is 0.
            AddAbility(WeaponID, iconString, weaponDBItem.clipCapacity, string.Format("{0} {1} x{2} [x{3}]", weaponDBItem.name, WeaponID, weaponDBItem.clipCapacity, weaponDBItem.burstCount), 0);
        }
    }

    void IntialiseDebugSkills()
    {
        // Adds the five weapon IDs 1600 to 1604, all with the same icon name.
        for (int i = 1600; i < 1605; i++)
        {
            AddDebugAbility(i, "19_Equip_Grenade");
        }
    }

    // Use this for initialization
    protected override void Start()
	{
		InitPressHandling();

        mainPlayer = EnemyManager.GetMainPlayer();
	}

    public void OnDestroy()
    {
        CleanUp();
    }

	/// <summary>
	/// Looks on the children and uses a local variable, so the pressHandler field is not changed
	/// here. ResetAllEvents runs before subscribing, so the release handler is not attached twice.
	/// </summary>
	private void InitPressHandling()
	{
		HUD_3DPressHandling pressHandler = base.gameObject.GetComponentInChildren<HUD_3DPressHandling>();
		if (pressHandler != null)
		{
			pressHandler.ResetAllEvents();
			pressHandler.onReleaseEvent += this.HandleButtonMessage;

			pressHandler.disableOnPause = false;
		}
	}

	/// <summary>
	/// Forces the current selection to be re-applied even though selectIndex has not changed.
	/// </summary>
	public void InitialiseIcon()
	{
		this.previousSelectIndex = -1;
		ChangeSelectIndex();
	}
	
	/// <summary>
	/// Does nothing unless the selection moved or previousSelectIndex was set to -1, and does
	/// nothing when the list is empty. For example, with three entries and selectIndex 2, the third
	/// key in enumeration order is used.
	/// </summary>
	void ChangeSelectIndex()
	{
		if(selectIndex != previousSelectIndex)
        {
            if (skillList.Count > 0)
            {
                int key = skillList.ElementAt(selectIndex).Key;
                int skillID = skillList[key].skillID;

                if (mainPlayer == null)
                {
                    // The player is found lazily because this can run before Start.
                    mainPlayer = EnemyManager.GetMainPlayer();
                }

                if(mainPlayer)
                { 
                    // The third argument tells the player whether this is the default weapon, so
                    // it is not given a limited count.
                    mainPlayer.SwitchToAlternateWeapon(skillID, skillList[key].skillCount, (skillID == DEFAULT_WEAPON_SKILL_ID), skillList[key].abilityCardID);
                }

                // The default entry's key is 0, which has no icon, so the icon is taken from the
                // external ID of the player's primary weapon instead.
                if(key == 0 && mainPlayer != null && mainPlayer.scriptWeapon[0] != null)
                {
                    if (mainPlayer.scriptWeapon[0].WeaponDBInstance != null)
                    {
                        key = mainPlayer.scriptWeapon[0].WeaponDBInstance.externalID;
                    }
                }

                UpdateSkillIcon(key);

                // The selection is recorded only after a successful apply, so an empty list leaves
                // the pending change in place.
                previousSelectIndex = selectIndex;
            }
        }
    }

	/// <summary>
	/// Cycles through the list on each button release and wraps around at the end. For example,
	/// with 3 entries the index goes 2, then 3, then back to 0.
	/// </summary>
	private void HandleButtonMessage(HUD_3DPressHandling hudPress)
	{
		selectIndex++;

		if(selectIndex >= skillList.Count)
		{
			selectIndex = 0;
		}

        ChangeSelectIndex();

        Fabric.EventManager.Instance.PostEvent("Hud/Select");

        // The first press dismisses the hint for good.
        this.HideHint();
    }

    /// <summary>
    /// Searches the list by key. An ID that is not in the list changes nothing and plays no sound.
    /// </summary>
    public void SwitchToWeapon(int weaponExternalID)
    {
        int skillListCount = this.skillList.Count;

        for (int i = 0; i < skillListCount; i++)
        {
            if (this.skillList.ElementAt(i).Key == weaponExternalID)
            {
                this.selectIndex = i;
                this.ChangeSelectIndex();
                Fabric.EventManager.Instance.PostEvent("Hud/Select");
            }
        }
    }

    /// <summary>
    /// A duplicate skillID is ignored. Any successful add makes the icon visible and the button
    /// pressable again.
    /// </summary>
    public void AddAbility(int skillID, string iconString, int skillCount = -1, string _friendlyName = "", int abilityExternalID = 0)
	{
		if (!skillList.ContainsKey(skillID)) 
		{
			skillList.Add(skillID, new SkillAbility(iconString, skillID, skillCount, _friendlyName, abilityExternalID));

            skillIconObj.gameObject.GetComponent<Renderer>().enabled = true;

            if (this.pressHandler)
			{
				this.pressHandler.enabled = true;
			}
		}
	}

	/// <summary>
	/// ChangeSelectIndex runs before the list is cleared, so while entries remain the player is
	/// switched to the entry at position 0 before the list is emptied. The icon and the button are
	/// then disabled.
	/// </summary>
	public void Reset()
	{
		selectIndex = 0;
		previousSelectIndex = -1;
		ChangeSelectIndex();
		skillList.Clear();

		this.skillIconObj.gameObject.GetComponent<Renderer>().enabled = false;

		if (this.pressHandler)
		{
			this.pressHandler.enabled = false;
		}

        if (this.hudSpeechBubble != null)
        {
            this.hudSpeechBubble.SetActive(false);
        }

        // The saved flag is read again, so a hint that was dismissed earlier is not offered again.
        this.okToDisplayHint = PlayerPrefsHelper.ReadBool("DisplaySwitchWeaponHint", MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < this.hintcommodityLvl);
	}

	/// <summary>
	/// The default weapon is never removed. Removing any other entry moves the selection back to
	/// position 0. When only one entry is left, the whole button is reset and forcibly deactivated.
	/// </summary>
	public void RemoveAbility(int skillID)
	{
		if (skillList.Count > 0 && skillList.ContainsKey(skillID))
        {
			if(skillID != DEFAULT_WEAPON_SKILL_ID)
			{
	            skillList.Remove(skillID);
	            selectIndex = 0;
	            ChangeSelectIndex();				
			}

			if (skillList.Count == 1)
			{
				Reset();

				if (this.pressHandler != null)
				{
					this.pressHandler.ForceDeactivate();
				}
			}
        }
	}

    /// <summary>
    /// Returns -1 for unknown IDs, which is the same value the default weapon stores.
    /// </summary>
    public int GetSkillCount(int skillID)
    {
        if (skillList.Count > 0 && skillList.ContainsKey(skillID))
        {
            return skillList[skillID].skillCount;
        }

        return -1;
    }

    /// <summary>
    /// A count that drops to 0 or below removes the ability. For example, 3 adjusted by -3 gives 0
    /// and removes it, while 3 adjusted by +2 stores 5.
    /// </summary>
    public void AdjustSkillCount(int skillID, int adjustAmount)
    {
        if (skillList.Count > 0 && skillList.ContainsKey(skillID))
        {
            int newCount = skillList[skillID].skillCount + adjustAmount;
            
            if(newCount > 0)
            { 
                skillList[skillID].skillCount = newCount;
            }
            else
            {
                RemoveAbility(skillID);
            }
        }
    }

    /// <summary>
    /// Releases the previous texture, picks a path and starts an asynchronous load that completes
    /// in TextureLoaded. Weapon ID 0, a missing weapon entry or an empty friendlyIcon keep the
    /// fallback path. Returns false only when the renderer has no material.
    /// </summary>
    private bool UpdateSkillIcon(int weaponID)
    {
        CleanUp();

        Material mat = this.skillIconObj.GetComponent<Renderer>().material;
        if (mat)
        {
            string texturePath = "Assets/Interface/MetaGame_Heist/Cards/HUDCard/Textures/1/MET_HUDCard_ability_CraftWeapon.png";
            string friendlyIcon = "UNIDENTIFIED";

            if (weaponID != 0)
            {
                WeaponDatabase.WeaponDBItem weaponDBItem = WeaponDatabase.GetWeaponByID(weaponID);
                if(weaponDBItem != null)
                {
                    friendlyIcon = weaponDBItem.friendlyIcon;
                    if (friendlyIcon != string.Empty)
                    {
                        // An icon name that contains a slash is used as an asset path directly;
                        // other names are resolved through the card definitions.
                        if (friendlyIcon.Contains(@"/"))
                        {
                            //can't Locate via CardDefinition because it isn't a card as such
                            texturePath = friendlyIcon;
                        }
                        else
                        {
                            texturePath = MonoSingletonAuto<CardDefinitionManager>.Instance.RequestCardImageTexturePath(friendlyIcon, CardDefinitionManager.CardGFXType.HUD);
                        }
                    }
                }
            }

            textureAsset = texturePath;
            textureLoaded = false;

            Debug.Log(string.Format("Setting up Icon for WeaponID {0} using Name {1} texturePath {2}", weaponID, friendlyIcon, texturePath));
            MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(texturePath, TextureLoaded, CardDefinitionManager.CardGFXType.HUD);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Load callback. It is ignored if CleanUp has cleared textureAsset since the request was made.
    /// A null asset is unloaded and its loading flag is cleared. When AddAsset returns false, the
    /// loaded asset is unloaded instead of being applied.
    /// </summary>
    public void TextureLoaded(AssetRef aref)
    {
        if (textureAsset == string.Empty)
        {
            return;
        }

        if (aref.Asset == null)
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
            MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
        }
        else if (MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath))
        {
            textureAsset = aref.AssetPath;
            textureLoaded = true;
            AssignTexture(aref);
        }
        else
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
        }
    }

    void AssignTexture(AssetRef aref)
    {
        Material mat = this.skillIconObj.GetComponent<Renderer>().material;
        if (mat != null)
        {
            mat.mainTexture = aref.Asset as Texture;
        }
    }

    /// <summary>
    /// Skips the manager while it has no valid instance, as can happen during teardown. Clearing
    /// textureAsset afterwards makes any pending TextureLoaded callback return early.
    /// </summary>
    public void CleanUp()
    {
        if (textureAsset != string.Empty && MonoSingletonAuto<CardMaterialManager>.ValidInstance())
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(textureAsset);
        }

        textureAsset = string.Empty;
    }

    private void Update()
    {
        HandleDisplayHint();
    }

    public void RegisterSkillActiveHUD(HUD_SkillActive hudskillactive)
    {
        skillActiveList.Add(hudskillactive);
    }

    /// <summary>
    /// Index must lie within skillActiveList; otherwise the list indexer throws. The same applies
    /// to SetFriendlyID.
    /// </summary>
    public void PulseSkillActiveHUD(int Index, bool loop = false)
    {
        this.skillActiveList[Index].PulseMe(loop);
    }

    public void SetFriendlyID(int Index, string ID)
    {
        this.skillActiveList[Index].SetFriendlyID(ID);
    }

    public void LoadAbilityCards()
    {        
        for (int i = 0; i < skillActiveList.Count; i++)
        {
            this.skillActiveList[i].LoadCard();
        }
    }
}
