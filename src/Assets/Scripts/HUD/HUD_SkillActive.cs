/*
 * Drives one active skill card slot on the HUD. Initialise positions the slot, registers it with
 * HUD_3DSkillButton and finds the card mesh. SetFriendlyID then resets the slot for a card. Award
 * cards are bound to their first external weapon ID, and a button release switches to that weapon.
 * LoadCard hides the mesh and starts an asynchronous material load, which ends in MaterialLoaded;
 * on success that shows the mesh with a copy of the loaded material. Update polls the skill count
 * and plays the Disabled range once it reaches zero.
 */
using UnityEngine;


public class HUD_SkillActive : MonoBehaviour 
{
	 private HUD_3DHUDPositioner positioner;
	
	private int Index = -1;

	private int weaponExternalID = -1;
	
	// INTERNAL
	private ZALVATIA.TimelineController timelineHandler;
	
	private string friendlyName = null;
	private string materialAsset = null;
	private bool materialLoaded = false;
		
	private Material materialStash;
	private Material materialAlphaStash;

	private Material newMaterial;
	private Material newMaterialAlpha;

	private MeshRenderer imageMesh;
	
	private AssetRef materialAssetRef;
	
	private bool pulsing;
	
	private bool outOfAmmo;

	void Start()
	{
		{
			timelineHandler = GetComponent<ZALVATIA.TimelineController>();
			// A PulseMe(true) call made before Start only records the pulsing flag, and the loop
			// starts here once the timeline is found.
			if (pulsing && timelineHandler != null)
			{
				timelineHandler.PlayRange("Pulse", ZALVATIA.TimelineRange.EndAction.Loop);
			}
		}
	}
	
	void Update()
	{
		// Only cards that have a weapon ID are polled. outOfAmmo stays set until SetFriendlyID
		// clears it.
		if(!outOfAmmo && weaponExternalID > 0)
		{
			if(HUD_3DSkillButton.Instance.GetSkillCount(weaponExternalID) <= 0)
			{
				outOfAmmo = true;
				timelineHandler.PlayRange("Disabled");
			}
		}
	}
	
	public void OnEnable() 
	{
		if(outOfAmmo) timelineHandler.PlayRange("Disabled");
	}
	
	public void Initialise( int _index )
	{		
		Index = _index;
		this.positioner = GetComponent<HUD_3DHUDPositioner>();
		
        SetUpScreenPositioner();
		
		HUD_3DSkillButton.Instance.RegisterSkillActiveHUD( this );
		
		// When the "Image:Card" child renderer is not found, LoadCard and AssignMaterialToCard
		// skip every mesh step.
		imageMesh = Helper.FindInChildren<MeshRenderer>(this, "Image:Card");
	}
	
	private void InitPressHandling()
	{
		// This runs only for award cards, after ClearPressHandling has already reset the events
		// for every card.
		HUD_3DPressHandling buttonComp = gameObject.GetComponent<HUD_3DPressHandling>();
		if(buttonComp != null)
		{
			buttonComp.ResetAllEvents();
			buttonComp.onReleaseEvent += HandleButtonMessage;
		}

	}

	private void ClearPressHandling()
	{
		HUD_3DPressHandling buttonComp = gameObject.GetComponent<HUD_3DPressHandling>();
		if(buttonComp != null)
		{
			buttonComp.ResetAllEvents();
		}
	}
	
	private void HandleButtonMessage(HUD_3DPressHandling hudPress )
	{
		HUD_3DSkillButton.Instance.SwitchToWeapon(weaponExternalID);
	}
	
	private void SetUpScreenPositioner()
	{
		if(this.positioner) {
			this.positioner.InitialiseLayout(this.Index);
		}
		
	}
	
	public void PulseMe(bool loop = false)
	{
		// The flag is stored even without a timeline, so Start can still begin a loop later.
		pulsing = loop;
		if(timelineHandler && !outOfAmmo)
		{
			if(!loop)
				timelineHandler.PlayRange("Pulse");
			else
				timelineHandler.PlayRange("Pulse", ZALVATIA.TimelineRange.EndAction.Loop);	
		}
	}

	public void SetFriendlyID(string ID)
	{
		friendlyName = ID;

		// The per-card state is cleared, so a reused slot starts without a pulse, without the
		// disabled state and without a weapon.
		pulsing = false;
		outOfAmmo = false;
		weaponExternalID = -1;
		
		ClearPressHandling();

		AbilityCardDefinition cd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID( ID ) as AbilityCardDefinition;

		if( cd != null )
		{
			// Only award cards take a weapon, and only the first ID is used: awardExIDs {42, 7}
			// binds 42.
			if (cd.actionType == "awardPrimary" || cd.actionType == "awardSecondary") 
			{
				if (cd.awardExIDs != null && cd.awardExIDs.Length > 0)
				{
					weaponExternalID = cd.awardExIDs[0];
					
					InitPressHandling();
				}
			}
		}

		{
			// The timeline is looked up here as well as in Start, so Default still plays if this
			// method runs before Start.
			timelineHandler = GetComponent<ZALVATIA.TimelineController>();
			if (timelineHandler != null)
			{
				timelineHandler.PlayRange("Default");
			}
		}
	}
	
	public void LoadCard()
	{
		if( imageMesh != null )
		{
			// The mesh stays hidden until a material has been assigned. If there is no card name
			// or path, or the load fails, it stays hidden.
			imageMesh.enabled = false;
		}
		
		if( friendlyName != null && friendlyName != string.Empty )
		{		
			materialLoaded = false;
			materialAsset = MonoSingletonAuto<CardDefinitionManager>.Instance.RequestCardImageMaterialPath( friendlyName, 
				CardDefinitionManager.CardGFXType.Small, 
				string.Empty );	
			
			// The result of LoadAsset is not used; completion arrives through the MaterialLoaded
			// callback.
			if( materialAsset != null )
			{
				// Start a load
				bool result = MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset( materialAsset,
					new AssetManager.AssetLoadedDelegate( this.MaterialLoaded ), 
					CardDefinitionManager.CardGFXType.Small);
			}
		}
	}
		
	public void MaterialLoaded(AssetRef aref )
	{
		// The reference is stored before any early return.
		materialAssetRef = aref;
		
		if( materialAsset == string.Empty )
		{
			return;
		}
		
		// A load with no asset is unloaded and its loading flag cleared, so the mesh stays hidden.
		if( aref.Asset == null )
		{
			// Uh oh..
			MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset( aref.AssetPath );
			MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag( aref.AssetPath );
		}
		else
		{
			// Transfer this asset
			bool assigned = MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset( aref.AssetPath );
		
			// The material is assigned only when AddAsset succeeds; otherwise the loaded asset is
			// released again.
			if( assigned == true )
			{
				materialAsset = aref.AssetPath;
				materialLoaded = true;
				AssignMaterialToCard(aref);
			}
			else
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset( aref.AssetPath );
			}
		}
	}	
	
	
	private void AssignMaterialToCard( AssetRef aref )
	{
		materialStash = null;
		materialAlphaStash = null;
		
		// Copies of the loaded material are made so the shader change below affects this card
		// only. Only newMaterial goes onto the mesh.
		newMaterial = new Material( aref.Asset as Material );
		newMaterialAlpha = new Material( aref.Asset as Material );
		
		if (newMaterial != null && newMaterialAlpha != null)
		{		
			if( imageMesh != null )
			{
				// The mesh's previous material is kept in materialStash before it is replaced. The
				// shader is then swapped for one looked up by name.
				materialStash = imageMesh.material;
							
				imageMesh.material = newMaterial;
				imageMesh.material.shader = Shader.Find("ZALVATIA/GUI/Transparent");
				imageMesh.enabled = true;
			}
		}
		else
		{
			Debug.LogError( "HUD_SkillActive AssignMaterialToCard Material Asset is Null!" );
		}
 	}
}
