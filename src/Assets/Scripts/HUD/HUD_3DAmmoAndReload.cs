/*
 * Draws the ammo HUD: the current round count as text, a segmented magazine bar driven through
 * shader floats on ammoMaterial, an icon chosen by ammo type, and a one-time reload hint bubble.
 * Callers push state through SetAmmoValues, SetAmmoType and SetReloadSpedUp; SetAmmoValues
 * rewrites the bar at once, while the text, low-ammo flag, segment tint and icon catch up in the
 * next Update. Start must run before the icon can change, because it builds the type-to-texture
 * table that ChangeHUDIcon reads. Pressing the element asks the main player to reload and hides
 * the hint.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class HUD_3DAmmoAndReload : HUD_3DTextBase
{
    int currentAmmo;
    int magazineCount;
	
	// Sets which texture to display
	public Texture ammotex_Normal;
	public Texture ammotex_DumDum;
	public Texture ammotex_Armour;
	public Texture ammotex_Incend;
	public Texture ammotex_Tracer;
	public Texture ammotex_Explosive;
	public Texture ammotex_GrenadeFrag;
	public Texture ammotex_GrenadeLaunched;
	public Texture ammotex_Mine;
	public Texture ammotex_RPG;
	public Texture ammotex_TNT;
	public Texture ammotex_Pipebomb;
	public Texture ammotex_Molotov;
    public Texture ammotex_Cluster;
    public Texture ammotex_Stun;

	public string materialValuePropertyName = "_Health" ;
	
	public UITextBlockCustom ammoCurrentText ;
	public UITextBlockCustom ammoClipText ;
	
	WeaponDatabase.AmmoType ammoType ;
	/// <summary>
	/// Compared with ammoType each frame to spot a type change; it is only advanced once an icon
	/// has actually been applied.
	/// </summary>
	WeaponDatabase.AmmoType previousAmmoType ;
	
	public GameObject hudSpeechBubble;
	bool isDisplayingHint = false;
	float hintDisplayDuration = 5.0f;
    bool okToDisplayHint = true;
    /// <summary>
    /// The hint is allowed only while the profile's "commodityProgression" is below this value, so
    /// with the default of 1 it needs a progression of 0.
    /// </summary>
    int hintcommodityLvl = 1;
	
	public Transform ammoIconObj;
	Dictionary<WeaponDatabase.AmmoType, Texture> ammoIconTextures;

	private Color currentColor = Color.blue;
	public Color colorFastReload = Color.yellow;

	public Material ammoMaterial ;

	private float previousNormalisedAmmo = -1.0f;
	private float previousMagCount = -1.0f;
	
	private bool inFastReload = false;

	public void SetAmmoType(WeaponDatabase.AmmoType newAmmoType)
	{
		ammoType = newAmmoType ;
	}
	
	public void SetupHint()
	{
        // The stored preference defaults to true for progression below 4, but the result is ANDed
        // with progression below hintcommodityLvl, so both conditions must hold.
        okToDisplayHint = PlayerPrefsHelper.ReadBool("DisplayReloadHint", (MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < 4)) &&
                          MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < hintcommodityLvl;

        if (hudSpeechBubble != null && !okToDisplayHint)
        {
            HideHint();
        }
	}
	
	protected override void Start()
	{
		// Built only once; ChangeHUDIcon indexes this table, so a missing texture field gives that
		// ammo type a null texture rather than no entry.
		if (ammoIconTextures == null)
		{
			ammoIconTextures = new Dictionary<WeaponDatabase.AmmoType, Texture>
				{
					{WeaponDatabase.AmmoType.Normal, ammotex_Normal},
					{WeaponDatabase.AmmoType.DumDum, ammotex_DumDum},
					{WeaponDatabase.AmmoType.ArmourPiercing, ammotex_Armour},
					{WeaponDatabase.AmmoType.Incendiary, ammotex_Incend},
					{WeaponDatabase.AmmoType.Tracer, ammotex_Tracer},
					{WeaponDatabase.AmmoType.Explosive, ammotex_Explosive},
					{WeaponDatabase.AmmoType.GrenadeFrag, ammotex_GrenadeFrag},
					{WeaponDatabase.AmmoType.GrenadeLaunched, ammotex_GrenadeLaunched},
					{WeaponDatabase.AmmoType.Mine, ammotex_Mine},
					{WeaponDatabase.AmmoType.RPG, ammotex_RPG},
					{WeaponDatabase.AmmoType.Pipebomb, ammotex_Pipebomb},
					{WeaponDatabase.AmmoType.TNT, ammotex_TNT},
					{WeaponDatabase.AmmoType.Molotov, ammotex_Molotov},
                    {WeaponDatabase.AmmoType.ClusterGrenade, ammotex_Cluster},
                    {WeaponDatabase.AmmoType.StunGrenade, ammotex_Stun}
				};
		}

		// currentColor is not updated here and starts as blue, so the first UpdateSegmentColors
		// call sends its chosen tint again unless that tint is blue.
		SetSegmentColor(colorNormal);
		
		if (this.hudSpeechBubble != null)
		{
			hudSpeechBubble.SetActive(false);
		}
		// Unlike SetupHint, the default here depends only on progression being below
		// hintcommodityLvl.
		okToDisplayHint = PlayerPrefsHelper.ReadBool("DisplayReloadHint", MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < hintcommodityLvl);
		
		InitPressHandling();
	}
	
    /// <summary>
    /// One-shot: clearing okToDisplayHint and writing false to the preference stops the bubble from
    /// appearing again, in this session and in later ones.
    /// </summary>
    private void DisplayHint()
	{
		if (hudSpeechBubble != null && okToDisplayHint)
		{
			hudSpeechBubble.SetActive(true);
			this.hintDisplayDuration = 5.0f;
			this.isDisplayingHint = true;
            this.okToDisplayHint = false;
			PlayerPrefsHelper.WriteBool("DisplayReloadHint", false);
		}
	}
	
	private void HideHint()
	{
		if (hudSpeechBubble != null)
		{
			this.hudSpeechBubble.SetActive(false);
		}
		// Clears permission for this session only; the stored preference is not changed here.
		this.okToDisplayHint = false;
	}
	
	private void HandleDisplayHint()
	{
	}
	
	private void InitPressHandling()
	{
		// Manual reload by pressing works only if a HUD_3DPressHandling exists among the children;
		// without one, nothing is subscribed.
		HUD_3DPressHandling pressHandling = base.gameObject.GetComponentInChildren<HUD_3DPressHandling>();
		if (pressHandling != null)
		{
			pressHandling.ResetAllEvents();
			pressHandling.onClickEvent += HandleButtonMessage;
			pressHandling.disableOnPause = false;
		}
	}
	
    public override void Update()
    {
        // Runs even while hidden, so the segment tint keeps following fast-reload and low-ammo
        // state.
        UpdateSegmentColors() ;
		
        HandleDisplayHint();
        if (IsShowing)
        {
            bool wasLowValue = lowValue;
            const int magThreshold = 1;
            // Low means fewer rounds than a fifth of the magazine, using integer division: with 30
            // the limit is 6, so 5 or fewer is low; with 4 the limit is 0, so it is never low.
            if (magazineCount > magThreshold)
            {
                lowValue = currentAmmo < magazineCount / 5;
            }
            else
            {
                lowValue = false;
            }

            // The hint fires only on the frame the value drops into low, not on every frame while
            // it stays low.
            if (lowValue != wasLowValue && lowValue)
            {
                DisplayHint();
            }

            string label = string.Format("{0}", currentAmmo);
            // At or above the infinite clip size, a fixed single-character glyph replaces the
            // number.
            if (magazineCount >= WeaponDatabase.INFINITE_AMMO_CLIP_SIZE)
            {
                label = '\xAA'.ToString();
            }
            // The font colour is reapplied only when the label text changes, so a change in
            // lowValue alone does not recolour the text.
            if (ammoCurrentText != null && label.CompareTo(ammoCurrentText.Text) != 0)
            {
                ammoCurrentText.Text = label;
                textString = label;
                if (lowValue)
                {
                    ammoCurrentText.FontColour = colorLow;
                }
                else
                {
                    ammoCurrentText.FontColour = colorNormal;
                }
                ammoCurrentText.Refresh();
            }
        }

        // if ammo type changed, change the hud icon
        if (ammoType != previousAmmoType)
        {
            ChangeHUDIcon() ;
        }
    }

    private void ChangeHUDIcon()
    {
        // make sure ammoObj is set before continuing
        if (ammoIconObj == null) return;

		// For a type with no entry, previousAmmoType stays stale and the lookup is retried every
		// frame.
		if (ammoIconTextures.ContainsKey(ammoType))
		{
			ammoIconObj.GetComponent<Renderer>().material.mainTexture = ammoIconTextures[ammoType];
			previousAmmoType = ammoType;
        }
    }

    public override void StringChanged()
    {

        if (lowValue)
        {
        }

    }

    /// <summary>
    /// Only the bar material updates here; the text and low-ammo state wait for Update.
    /// </summary>
    public void SetAmmoValues(int CurrentAmmo, int MagazineCount)
    {
        currentAmmo = CurrentAmmo ;
        magazineCount = MagazineCount ;

        // update material
        UpdateAmmoSegmentMaterial() ;
    }

    private void HandleButtonMessage(HUD_3DPressHandling hudPress)
    {
        Player.mainPlayerStatic.HandleManualReloadRequest();
        this.HideHint();
    }

    private void UpdateAmmoSegmentMaterial()
    {
        if (ammoMaterial == null) return ;

        // Set percentage
        float numerator = currentAmmo;
        float denominator = magazineCount;
        // Fill fraction sent to "_Value", for example 12 rounds of 30 gives 0.4.
        float normalisedAmmo = numerator / denominator;

        this.previousNormalisedAmmo = normalisedAmmo;
        this.previousMagCount = denominator;

        ammoMaterial.SetFloat("_Value", normalisedAmmo );

        // Magazines above maximumMagazineCount or of size 1 or less are drawn as one unsegmented
        // bar with fixed bounds.
        bool infiniteAmmo = denominator > this.maximumMagazineCount || denominator <= 1.0f;
        if (!infiniteAmmo)
        {
            const float magCountScalar = 0.02f;
            const float magCountPadding = 0.8f;

            // Set Segment Min and Max
            float uiScalar = UIManager.DefinitionScalar;
            // With DefinitionScalar 1, minScale is 0.98, maxScale 1.02, minAdjust 0.2 and
            // maxAdjust 1.8.
            float minScale = 1.0f - magCountScalar / uiScalar;
            float maxScale = 1.0f + magCountScalar / uiScalar;
            float minAdjust = 1.0f - magCountPadding / uiScalar;
            float maxAdjust = 1.0f + magCountPadding / uiScalar;
            
            float normMagCount = denominator / maximumMagazineCount;

            // For 25 of 50, normMagCount is 0.5, which gives minScaleValue 1.41 and maxScaleValue
            // 0.59; "_SegMin" then receives 0.59 and "_SegMax" receives 1.41.
            float minScaleValue = Mathf.Lerp(maxScale, maxAdjust, normMagCount);
            float maxScaleValue = Mathf.Lerp(minScale, minAdjust, normMagCount);
            ammoMaterial.SetFloat("_Seg", denominator);
            ammoMaterial.SetFloat("_SegMin", maxScaleValue);
            ammoMaterial.SetFloat("_SegMax", minScaleValue);
        }
        else
        {
            ammoMaterial.SetFloat("_Seg", 0.0f);
            ammoMaterial.SetFloat("_SegMin", 1.5f);
            ammoMaterial.SetFloat("_SegMax", 1.0f);
        }
    }

	public void SetSegmentColor(Color col)
	{
		// Unity's object truth test skips this when no material is assigned.
		if (ammoMaterial)
		{
			ammoMaterial.SetColor("_TintColor", col);
		}
	}
	
    public int maximumMagazineCount = 50;

    private void UpdateSegmentColors()
	{
		// Fast reload takes precedence over low ammo, which takes precedence over normal.
		Color toUse = inFastReload?colorFastReload:(lowValue?colorLow:colorNormal);

		// The material colour is only set when the chosen tint actually changes.
		if (toUse != currentColor)
		{
			SetSegmentColor(toUse) ;
			currentColor = toUse ;
		}
	}
	
	public void SetReloadSpedUp(bool bSpeedUp)
	{
		inFastReload = bSpeedUp ;
	}
}
