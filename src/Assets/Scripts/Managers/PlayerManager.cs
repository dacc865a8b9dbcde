/*
 * Keeps, for each character context and each available body type, one crafted character assembled
 * from body parts, and builds the scene objects that show them. CreateCharacterContexts must run
 * first, since every lookup indexes the context dictionary it fills. A base rig prefab is
 * instantiated with its own renderers hidden, and its first renderer's object becomes the rig
 * mesh. The equipped part objects are then retargeted onto that mesh and parented under a root by
 * coroutines started on this manager. A second map holds one UI player object per body type for
 * each context.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PlayerManager : MonoSingletonAuto<PlayerManager> 
{
	public enum ItemType
	{
		Base,
		Head,
		Torso,		
		Accessory,				
		Legs,
		/// <summary>
		/// NumTypes comes last, so its value is 5, the count of the entries above it.
		/// </summary>
		NumTypes
	}
				
	// Dictionary of player instances, each with a key for each body type
	private Dictionary<CraftCharacterContext, Dictionary<string, CharacterManager.CraftCharacter>> craftCharacterContexts = new Dictionary<CraftCharacterContext, Dictionary<string, CharacterManager.CraftCharacter>>();

	/// <summary>
	/// Rebuilt as "key : value" lines each time a character's props are created, so it shows only
	/// the most recent character.
	/// </summary>
	public List<string> debugShowEquippedParts = new List<string>();

	/// <summary>
	/// Filled by CreateUIPlayers and emptied by ReleaseUIPlayers; UIPlayerRoot returns null for
	/// contexts or body types it lacks.
	/// </summary>
	private Dictionary<CraftCharacterContext, Dictionary<string, GameObject>> uiPlayerRootMap = new Dictionary<CraftCharacterContext, Dictionary<string, GameObject>>();
	
	public void Awake()
	{
	}
		
	public void CreateCharacterContexts()
	{
		// Every context gets a character for every body type; only the Player context is then
		// refreshed from the profile cards below.
		MetaCard[] characterCards = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards();
		
		foreach(int i in EnumHelper.EnumIntValues(typeof(CraftCharacterContext)))
		{
			
			CraftCharacterContext ctx = (CraftCharacterContext)i;

			craftCharacterContexts[ctx] = new Dictionary<string, CharacterManager.CraftCharacter>();
			foreach(string bodyType in MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes)
			{
				craftCharacterContexts[ctx][bodyType] = new CharacterManager.CraftCharacter(bodyType, characterCards);
			}
		}
		
		UpdateAllCraftPlayersFromProfile();		
	}
	
	/// <summary>
	/// With a root, the root is renamed after the instance and reset to the world origin, and the
	/// props go under the root; without one they go under the instance itself.
	/// </summary>
	public GameObject CreateCraftCharacterObject(CraftCharacterContext ctx, GameObject plyRoot, GameObject usePrefab, string typeKey, bool show)
	{
		GameObject newObject = Instantiate(usePrefab) as GameObject;
		if(plyRoot != null)
		{
			plyRoot.name = newObject.name;
			plyRoot.transform.position = Vector3.zero;
			plyRoot.transform.rotation = Quaternion.identity;
		}
		
		newObject.AddComponent<IKProxy>();

		// Disable base character renderers...
		Renderer[] renderers = newObject.GetComponentsInChildren<Renderer>();
		// The first renderer's object is stored as the rig mesh, and the props coroutine remaps
		// each part onto it, so it has to be set before CreateCraftCharacterProps runs.
		craftCharacterContexts[ctx][typeKey].rigMesh = renderers[0].gameObject;
		foreach(Renderer renderer in renderers)
		{
			renderer.enabled = false;
		}	
		
		if(plyRoot != null)
		{
			newObject.transform.parent = plyRoot.transform;	
		}
		// Set after parenting, so the rig sits at the root's origin; with no root, local and world
		// space match.
		newObject.transform.localPosition = Vector3.zero;
		newObject.transform.localRotation = Quaternion.identity;

		if(plyRoot != null)
		{			
			CreateCraftCharacterProps(ctx, plyRoot, typeKey, show, false);
		}		
		else
		{
			CreateCraftCharacterProps(ctx, newObject, typeKey, show, false);
		}		
		return newObject;
	}
	
	// Create Instance of character create screen puppet
	public GameObject CreateCraftCharacterObject(CraftCharacterContext ctx, GameObject usePrefab, string typeKey, bool show, bool showOutline)
	{		
		// Same as the other overload but with no root: the props are parented under the new
		// instance, and showOutline reaches the materials.
		GameObject newObject = Instantiate(usePrefab) as GameObject;
		
		newObject.AddComponent<IKProxy>();		
		// Disable base character renderers...
		Renderer[] renderers = newObject.GetComponentsInChildren<Renderer>();
		craftCharacterContexts[ctx][typeKey].rigMesh = renderers[0].gameObject;
		foreach(Renderer renderer in renderers)
		{
			renderer.enabled = false;
		}
		
		newObject.transform.localPosition = Vector3.zero;
		newObject.transform.localRotation = Quaternion.identity;

		CreateCraftCharacterProps(ctx, newObject, typeKey, show, showOutline);

		return newObject;
	}

	public void LoadAndCreateCraftCharacterProps(CraftCharacterContext ctx, GameObject plyRoot, string typeKey, bool show, System.Func<bool> del)
	{
		// Returns at once; the work runs as a coroutine owned by this manager, and del is called
		// after it ends.
		StartCoroutine(LoadAndCreateCraftCharacterProps_Async(ctx, plyRoot, typeKey, show, del));
	}

	public void CreateCraftCharacterProps(CraftCharacterContext ctx, GameObject plyRoot, string typeKey, bool show, bool showOutline)
	{
		StartCoroutine(CreateCraftCharacterProps_Async(ctx, plyRoot, typeKey, show, showOutline));
	}
	
	private IEnumerator LoadAndCreateCraftCharacterProps_Async(CraftCharacterContext ctx, GameObject plyRoot, string typeKey, bool show, System.Func<bool> del)
	{
		CharacterManager.CraftCharacter craftCharacter = craftCharacterContexts[ctx][typeKey];		
		// Yielding on StartCoroutine holds this coroutine until the nested one has finished, so
		// parts are loaded before any are created.
		yield return StartCoroutine(craftCharacter.LoadParts_Async());
		
		yield return Core.WaitForEndOfFrame;

		yield return StartCoroutine(CreateCraftCharacterProps_Async(ctx, plyRoot, typeKey, show, false));

		// Wait a bit longer because ragdoll is overriding animation...
		for(int i = 0; i < 5; ++i)
		{
			yield return Core.WaitForEndOfFrame;
		}
		
		if(del != null)
		{
			del();
		}		
	}

	private IEnumerator CreateCraftCharacterProps_Async(CraftCharacterContext ctx, GameObject plyRoot, string typeKey, bool show, bool showOutline)
	{
		CharacterManager.CraftCharacter craftCharacter = craftCharacterContexts[ctx][typeKey];
		
		yield return StartCoroutine(craftCharacter.CreateParts_Async());
		
		GameObject[] equippedGO = craftCharacter.equippedGO.Values.ToArray();

		foreach(GameObject itemGO in craftCharacter.equippedGO.Values)
		{
			Helper.SetLayer(itemGO, PlutoObjectLayer.CharCreatePrefab, true);
			RemapPropToRig[] remaps = itemGO.GetComponentsInChildren<RemapPropToRig>();
			foreach(RemapPropToRig remap in remaps)
			{
				// The Unity bool check skips components that have been destroyed.
				if(remap)
				{					
					remap.targetRigMesh = craftCharacter.rigMesh;
					remap.DoRemap();
				}
			}
			
			Renderer[] renderers = itemGO.GetComponentsInChildren<Renderer>();
			
			foreach(Renderer renderer in renderers)
			{
				renderer.enabled = show;		
				renderer.useLightProbes = false; // switch off light probe use on shader
				if (showOutline)
				{
					// Reading materials gives this renderer its own material copies, so the
					// outline keyword change does not reach other renderers that share the asset.
					Material[] mats = renderer.materials;
					
					foreach(Material mat in mats)
					{
						List<string> keywords = new List<string>(mat.shaderKeywords);
						keywords.Remove("OUTLINE_OFF");
						keywords.Add("OUTLINE_ON");
						mat.shaderKeywords = keywords.ToArray();
					}	
				}								
			}	
			
			itemGO.gameObject.name = "Z - " + itemGO.gameObject.name;
			// Each part is moved under the root and zeroed locally so that it lines up with the
			// root's origin.
			itemGO.transform.parent = plyRoot.transform;
			itemGO.transform.localPosition = Vector3.zero;
			itemGO.transform.localRotation = Quaternion.identity;
		}
		
		debugShowEquippedParts.Clear();
		foreach(KeyValuePair<string, int> pair in craftCharacter.equippedParts)
		{
			debugShowEquippedParts.Add(pair.Key + " : " + pair.Value);
		}
	}
	
	public void ShowPlayer( string bodyKey, bool state)
	{
		ShowCraftCharacter(CraftCharacterContext.Player, bodyKey, state);
	}

	public void ShowCraftCharacter( CraftCharacterContext ctx, string bodyKey, bool state)
	{
		// Goes through CraftingCharacter, so an unknown body key shows the first available type.
		CraftingCharacter(ctx, bodyKey).Show(state);
	}
	
	public void HideAllCraftPlayers()
	{
		// Hides the Player context only; the other contexts keep their visibility.
		foreach(CharacterManager.CraftCharacter craftCharacter in craftCharacterContexts[CraftCharacterContext.Player].Values)
		{
			craftCharacter.Show(false);
		}
	}
	
	public IEnumerator LoadPlayer_Async(CraftCharacterContext ctx = CraftCharacterContext.Player)
	{
		// The profile's body card is resolved to its definition, and the definition's body type
		// picks which Player-context character is updated from that single card.
		MetaCard playerCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<ProfileManager>.Instance.GetBody());
		
		CharacterCardDefinition playerCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(playerCard.externalID) as CharacterCardDefinition;		
		string editingCraftCharacter = playerCardDef.bodyType;
		
		CharacterManager.CraftCharacter craftCharacter = CraftingCharacter(ctx, editingCraftCharacter);		
		craftCharacter.UpdateFromCards(new MetaCard[]{ playerCard});		
		
		yield return StartCoroutine(craftCharacter.LoadAndCreateParts_Async());
	}

	public IEnumerator LoadOpponent_Async(string bodyType, int[] partExternalIDs)
	{
		// Always the Opponent context; the character is built from raw part IDs rather than from
		// cards.
		CraftCharacterContext ctx = CraftCharacterContext.Opponent;
		string editingCraftCharacter = bodyType;
		CharacterManager.CraftCharacter craftCharacter = CraftingCharacter(ctx, editingCraftCharacter);		
		craftCharacter.UpdateFromParts(partExternalIDs);
		yield return StartCoroutine(craftCharacter.LoadAndCreateParts_Async());
	}
	
	public IEnumerator LoadCraftCharacterBase_Async(CraftCharacterContext ctx)
	{
		foreach(CharacterManager.CraftCharacter craftCharacter in craftCharacterContexts[ctx].Values)
		{
			// Loads the bases one after another, each waiting for the one before to finish.
			yield return StartCoroutine(craftCharacter.LoadBaseAsync());
		}		
	}	
	
	public CharacterManager.CraftCharacter CraftingCharacter(CraftCharacterContext ctx, string typeKey)
	{
		int typeKeyInt = (int)ctx;
		// An unknown key falls back to the first available type; a context not built by
		// CreateCharacterContexts throws KeyNotFoundException.
		typeKey = ValidateBodyType(typeKey);
		return craftCharacterContexts[ctx][typeKey];
	}
	
	public string ValidateBodyType(string bodyType)
	{
		if(MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes.Contains(bodyType) )
		{
			return bodyType;
		}
		
		// For example, with types [A, B], the key "C" gives A.
		return MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes[0];
	}
	
	// Used in UI to flip between body types
	public string NextCraftCharacter(string editingCraftCharacter)
	{
		// Walks the profile's list, not AvailableCharacterTypes. With [A, B, C]: A gives B, C
		// wraps to A, and an unknown key is treated as the last entry, so it gives A.
		string[] availableBodies = MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypesFromProfile;
		int currentIndex = availableBodies.FindIndex(0, x=> x == editingCraftCharacter);
		if(currentIndex == -1) currentIndex = availableBodies.Length - 1;
		
		currentIndex = (currentIndex == availableBodies.Length - 1) ? 0 : currentIndex + 1;
		
		return availableBodies[currentIndex];
	}
	
	// Used in UI to flip between body types
	public string PreviousCraftCharacter(string editingCraftCharacter)
	{
		string[] availableBodies = MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypesFromProfile;
		int currentIndex = availableBodies.FindIndex(0, x=> x == editingCraftCharacter);
		// With [A, B, C]: B gives A, A wraps to C, and an unknown key is treated as index 0, so it
		// also gives C.
		if(currentIndex == -1) currentIndex = 0;
		
		currentIndex = (currentIndex == 0) ? availableBodies.Length - 1 : currentIndex - 1;
		
		return availableBodies[currentIndex];
	}	
	
	public void ReleaseAllCraftCharacters()
	{
		// Releases all four contexts for every body type, going through the singleton instance.
		foreach(string bodyKey in MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes)
		{
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter(CraftCharacterContext.Player, bodyKey);
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter(CraftCharacterContext.Profile, bodyKey);
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter(CraftCharacterContext.ProfileExternal, bodyKey);
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter(CraftCharacterContext.Opponent, bodyKey);
		}		
	}
	
	public void ReleaseCraftCharacter(CraftCharacterContext ctx, string bodyKey)
	{
		CraftingCharacter(ctx, bodyKey).Release();
	}

	public void UpdateAllCraftPlayersFromProfile()
	{
		MetaCard[] characterCards = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards();
		
		// Only Player-context characters take the profile's cards; the other contexts are left
		// unchanged.
		foreach(CharacterManager.CraftCharacter craftCharacter in craftCharacterContexts[CraftCharacterContext.Player].Values)
		{
			craftCharacter.UpdateFromCards(characterCards);
		}		
	}
	
	// Access prefab
	public GameObject PlayerPrefab( string bodyKey)
	{
		return CraftCharacterPrefab(CraftCharacterContext.Player, bodyKey);
	}
	
	public GameObject CraftCharacterPrefab( CraftCharacterContext ctx, string bodyKey)
	{
		CharacterManager.CraftCharacter craftCharacter = CraftingCharacter(ctx, bodyKey);
		
		// The as cast yields null when the loaded asset is not a GameObject.
		return craftCharacter.baseAsset.Asset as GameObject;
	}
	
	// Create UI player rigs, one per body type
	public void CreateUIPlayers(CraftCharacterContext ctx, GameObject prefab, GameObject root)
	{
		// The per-context map is created on first use; later calls overwrite each body type's
		// entry with the new object.
		if(!uiPlayerRootMap.ContainsKey(ctx))
		{
			uiPlayerRootMap[ctx] = new Dictionary<string, GameObject>();			
		}
		
		foreach(KeyValuePair<string, CharacterManager.CraftCharacter> craftCharacter in craftCharacterContexts[ctx])
		{
			uiPlayerRootMap[ctx][craftCharacter.Key] = CreateUIPlayer(ctx, craftCharacter.Key, prefab, root);
		}
	}

	public void ReleaseUIPlayers(CraftCharacterContext ctx)
	{
		foreach(KeyValuePair<string, CharacterManager.CraftCharacter> craftCharacter in craftCharacterContexts[ctx])
		{
			// Each entry is nulled and destroyed before the map is cleared, so UIPlayerRoot then
			// returns null for this context.
			GameObject playerGO = uiPlayerRootMap[ctx][craftCharacter.Key];
			uiPlayerRootMap[ctx][craftCharacter.Key] = null;
			Destroy(playerGO);
		}
		
		uiPlayerRootMap[ctx].Clear();
	}
	
	public GameObject UIPlayerRoot(CraftCharacterContext ctx, string bodyType)
	{
		bodyType = ValidateBodyType(bodyType);
		
		// Returns null when the context was never created or holds no object for the validated
		// body type.
		if(uiPlayerRootMap.ContainsKey(ctx) && uiPlayerRootMap[ctx] != null && uiPlayerRootMap[ctx].ContainsKey(bodyType))
		{
			return uiPlayerRootMap[ctx][bodyType];
		}
		
		return null;
	}
	
	private GameObject CreateUIPlayer(CraftCharacterContext ctx, string bodyType, GameObject prefab, GameObject root)
	{
		GameObject newObject = Instantiate(prefab) as GameObject;
		
		newObject.SetActive(true);
		newObject.transform.localPosition = Vector3.zero;		

		UIPlayer uiPlayer = newObject.GetComponent<UIPlayer>(  );
		newObject.name = bodyType;
		// The body key is stored on the UIPlayer so AttachRig and later lookups can find the
		// matching crafted character.
		uiPlayer.bodyTypeKey = bodyType;

		uiPlayer.gameObject.transform.parent = root.transform;
		uiPlayer.CharacterCardItem = null;
		// The character card is cleared and the weapon override set to -1; the rig is then
		// attached and the player starts hidden until shown.
		uiPlayer.OverrideWeaponID = -1;
		uiPlayer.AttachRig(ctx, bodyType);
		uiPlayer.Show(false);
	
		return newObject;
	}
}
