/*
 * Loads character and character-part card definitions from server data files, works out which
 * parts each body type may wear, and builds CraftCharacter objects that pick, load and instantiate
 * part prefabs for each body-part slot. LoadData's part-card callback must finish before any
 * CraftCharacter is built, because CompatibleParts and IsCompatiblePart read the maps that
 * callback fills. A CraftCharacter loads its parts with LoadParts_Async and then builds them with
 * CreateParts_Async. Each slot's previous asset is kept until its replacement object exists, and
 * renderers stay off until Show(true). ValidateCards_Async runs after the profile loads and makes
 * ProfileManager requests that equip starter-kit parts and a usable body card.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Responsible for managing character assets: base + parts.
/// </summary>
public sealed class CharacterManager : MonoSingletonAuto<CharacterManager>
{
	private List<CharacterPartCardDefinition> characterPartCardDefs;
	private List<CharacterCardDefinition> characterCardDefs;
	/// <summary>
	/// Maps body type to slot name to the external IDs of part definitions whose body type is in
	/// that body type's compatibility list. EnumerateCharacters fills it, giving every body type
	/// Head, Torso, Legs and Accessory lists, even empty ones.
	/// </summary>
	private Dictionary<string,Dictionary<string, List<int>>> characterTypeToCompatiblePartsMap = new Dictionary<string, Dictionary<string, List<int>>>();
	/// <summary>
	/// Maps body type to the part body types it accepts: itself, "Any", and the right-hand side of
	/// each matching baseBodyTypeMaps entry.
	/// </summary>
	private Dictionary<string, List<string>> compatibilityMap = new Dictionary<string, List<string>>();
	/// <summary>
	/// Maps body type to slot name to default asset path. It is created empty in the part-card
	/// callback and filled lazily by DefaultPartAsset, so it is null until that callback runs.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> characterDefaultAssets;

	public float debugAng = 0;
	public float debugNrm = 0;

	/// <summary>
	/// Holds one character's editing state: the available part IDs per slot, the equipped part ID
	/// per slot (-1 when the slot has no available part), the loaded AssetRef per slot and the
	/// instantiated GameObject per slot.
	/// </summary>
	public class CraftCharacter
	{
		public string bodyType;
		public AssetRef baseAsset;
		public GameObject rigMesh;
		public Dictionary<string, List<int>> availableParts = new Dictionary<string, List<int>>();
		public Dictionary<string, int> equippedParts = new Dictionary<string, int>();
		public Dictionary<string, GameObject> equippedGO = new Dictionary<string, GameObject>();
		public Dictionary<string, AssetRef> partAssetMap = new Dictionary<string, AssetRef>();
		/// <summary>
		/// Keeps the asset a slot used before LoadParts_Async replaced it, so CreateParts_Async can
		/// unload it only after the new part object has been created.
		/// </summary>
		public Dictionary<string, AssetRef> partPreviousAssetMap = new Dictionary<string, AssetRef>();

		public CraftCharacter(string _bodyType, MetaCard[] characterCards)
		{
			int[] partIDs = PartIDsFromCharacterCards(characterCards);
			Construct(_bodyType, partIDs);
		}

		public CraftCharacter(string _bodyType, int[] partIDs)
		{
			Construct(_bodyType, partIDs);
		}

		/// <summary>
		/// The order of steps matters. The available lists and first-part defaults must exist
		/// before UpdateFromParts overrides them, and the sort runs last so it can put the final
		/// equipped part first.
		/// </summary>
		private void Construct(string _bodyType, int[] partIDs)
		{
			bodyType = _bodyType;

			//Get the avilable parts that we might want to show
			foreach (string key in EnumHelper.EnumNames(typeof(BodyPartType)))
			{
				// Each slot gets its own list of compatible parts that have a valid prefab path.
				// The lookup throws if the body type or slot name is absent from the maps built in
				// LoadData.
				availableParts[key] = MonoSingletonAuto<CharacterManager>.Instance.CompatibleParts(bodyType, key);
			}

			//Setup equipped parts
			foreach (string key in EnumHelper.EnumNames(typeof(BodyPartType)))
			{
				// -1 marks an empty slot. SelectNextPart, SelectPreviousPart and LoadParts_Async
				// all skip slots holding it.
				equippedParts[key] = -1;
				if (availableParts[key].Count > 0)
				{
					equippedParts[key] = availableParts[key][0];
				}
				partAssetMap[key] = null;
				partPreviousAssetMap[key] = null;
			}

			UpdateFromParts(partIDs);

			//Sort parts depending on which ones are currently equipped 
			foreach (string partType in EnumHelper.EnumNames(typeof(BodyPartType)))
			{
				// Sorts in descending SortKey order, with the equipped part given Int32.MaxValue
				// so it always comes first. For example, equipped part 12 plus two others with
				// keys 3 and 7 orders as 12, then the key-7 part, then the key-3 part.
				availableParts[partType].Sort(delegate(int x, int y)
				{
					CharacterPartCardDefinition xDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(x) as CharacterPartCardDefinition;
					CharacterPartCardDefinition yDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(y) as CharacterPartCardDefinition;

					int xSortKey = (x == equippedParts[partType]) ? System.Int32.MaxValue : xDef.SortKey();
					int ySortKey = (y == equippedParts[partType]) ? System.Int32.MaxValue : yDef.SortKey();

					return ySortKey - xSortKey;
				});
			}
		}

		// Takes profile character cards and extracts a list of equipped externalIDs
		// forwards the actual functionality onto the CharacterManager.
		private int[] PartIDsFromCharacterCards(MetaCard[] characterCards)
		{
			return MonoSingletonAuto<CharacterManager>.Instance.CraftCharacterPartIDsFromCharacterCards(characterCards);
		}

		//Convenient function to take partIDs and update the equipped ones
		public void UpdateFromParts(int[] partExternalIDs)
		{
			// Only body-type compatibility is checked, not whether the ID is in the slot's
			// available list. When two IDs map to the same slot, the later one in the array wins.
			foreach (int partID in partExternalIDs)
			{
				CharacterPartCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partID) as CharacterPartCardDefinition;
				if (MonoSingletonAuto<CharacterManager>.Instance.IsCompatiblePart(bodyType, def))
				{
					equippedParts[def.bodyPart] = def.externalID;
				}
			}
		}

		public void UpdateFromCards(MetaCard[] cards)
		{
			// Skips cards of other body types, then expands each matching card's stored part IDs
			// and equips them one card at a time.
			foreach (MetaCard card in cards)
			{
				CharacterCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>(card.externalID);
				if (def.bodyType != bodyType)
				{
					continue;
				}

				int[] partIDs = PartIDsFromCharacterCards(new MetaCard[] { card });
				UpdateFromParts(partIDs);
			}
		}

		public int SelectNextPart(string partType)
		{
			if (equippedParts[partType] == -1)
			{
				return -1;
			}

			int curPart = equippedParts[partType];
			List<int> avPartList = availableParts[partType];
			// Cycles forward through the sorted available list, wrapping from the last index to 0.
			// With three parts and the third equipped, index 2 becomes 0. A part missing from the
			// list gives index -1, so the first part is chosen.
			int curIndex = avPartList.FindIndex(delegate(int x) { return (x == curPart); });
			int newIndex = curIndex == (avPartList.Count - 1) ? 0 : curIndex + 1;
			int newPart = avPartList[newIndex];
			equippedParts[partType] = newPart;

			return newPart;
		}

		public int SelectPreviousPart(string partType)
		{
			if (equippedParts[partType] == -1)
			{
				return -1;
			}

			int curPart = equippedParts[partType];
			List<int> avPartList = availableParts[partType];
			int curIndex = avPartList.FindIndex(delegate(int x) { return (x == curPart); });
			// Wraps from index 0 to the last entry. It does the same from -1, when the current
			// part is not in the list.
			int newIndex = curIndex <= 0  ? avPartList.Count-1 : curIndex - 1;
			int newPart = avPartList[newIndex];
			equippedParts[partType] = newPart;

			return newPart;
		}

		public void EquipPartGO(string partType, GameObject newGO)
		{
			// The slot's current object is destroyed before the new one is stored, so the caller
			// hands ownership of newGO to this character.
			if (!equippedGO.ContainsKey(partType))
			{
				equippedGO[partType] = null;
			}

			//Destroy any prior mesh gos
			if (equippedGO[partType] != null)
			{
				GameObject.Destroy(equippedGO[partType]);
			}

			equippedGO[partType] = newGO;
		}

		public string EquippedPartFriendlyID(string partType)
		{
			int externalID;
			if (!equippedParts.TryGetValue(partType,out externalID))
			{
				return string.Empty;
			}

			return MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(externalID);
		}

		public int EquippedPartExternalID(string partType)
		{
			int externalID;
			// Returns 0 for a slot name with no entry. A known but empty slot returns the stored
			// -1 instead.
			if (!equippedParts.TryGetValue(partType, out externalID))
			{
				return 0;
			}
			return externalID;
		}

		public CharacterPartCardDefinition EquippedPartCardDefinition(string partType)
		{
			int externalID;
			if (!equippedParts.TryGetValue(partType,out externalID))
			{
				return null;
			}

			return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(externalID) as CharacterPartCardDefinition;
		}

		public IEnumerator LoadBaseAsync()
		{
			// Loads the base rig prefab only once per character: while baseAsset is set, later
			// calls return at once. The wait polls Loaded every frame.
			if (baseAsset == null)
			{
				string baseAssetPath = MonoSingletonAuto<CharacterManager>.Instance.BaseCharacterAsset(bodyType);
				baseAsset = AssetManager.LoadAsset(baseAssetPath, false);
				while (!baseAsset.Loaded)
				{
					yield return null;
				}
			}
		}

		public IEnumerator LoadParts_Async()
		{
			//If base prefab isn't loaded, kick off an async request
			yield return MonoSingletonAuto<CharacterManager>.Instance.StartCoroutine(LoadBaseAsync());

			//We're now guaranteed to have a base prefab load, begin loading part assets 
			foreach (string key in availableParts.Keys)
			{
				//If the part is empty, move on to next part
				if (equippedParts[key] == -1)
				{
					continue;
				}

				bool loadPart = false;

				//Get the asset path
				string partAsset = MonoSingletonAuto<CharacterManager>.Instance.CharacterPartPrefabAsset(equippedParts[key]);

				//Remember the old asset for unload later on
				AssetRef partAssetRef = partAssetMap[key];
				if (partAssetRef != null)
				{
					partPreviousAssetMap[key] = partAssetRef;
				}

				AssetRef assetRef = AssetManager.LoadAsset(partAsset, true);
				while (!assetRef.Loaded)
				{
					yield return null;
				}

				//All parts are loaded - set assets
				partAssetMap[key] = assetRef;
			}
		}

		public IEnumerator CreateParts_Async()
		{
			//Parts have been loaded - now create mesh renderers from the loaded assets
			foreach (string key in availableParts.Keys)
			{
				AssetRef partAssetRef = partAssetMap[key];
				if (partAssetRef == null)
				{
					//This means we don't have a part equipped in this slot - continue
					continue;
				}

				//Create the actual GameObject for a part
				GameObject partGO = GameObject.Instantiate(partAssetRef.Asset) as GameObject;

				//Remember this part GO handle - will need to destroy in future
				string partType = key;

				if (!equippedGO.ContainsKey(partType))
				{
					equippedGO[partType] = null;
				}

				//Destroy any prior mesh gos
				if (equippedGO[partType] != null)
				{
					GameObject.Destroy(equippedGO[partType]);
				}

				equippedGO[partType] = partGO;

				//If we had a previous part asset set, unload it now
				if (partPreviousAssetMap[key] != null)
				{
					partPreviousAssetMap[key].UnloadAsset();
					partPreviousAssetMap[key] = null;
				}

				//Disable renderers until all assets are stitched together
				Renderer[] renderers = partGO.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers)
				{
					renderer.enabled = false;
				}

			}

			yield break;
		}

		/// <summary>
		/// Runs loading, one end-of-frame wait, then creation. The old part objects stay visible
		/// throughout loading and are swapped only in the creation step.
		/// </summary>
		public IEnumerator LoadAndCreateParts_Async()
		{
			//Load the base prefab and the part prefabs asynchronously
			yield return MonoSingletonAuto<CharacterManager>.Instance.StartCoroutine(LoadParts_Async());

			//Wait for load to finish - duringload we will have a previous set of characters around, with the new one. 
			yield return Core.WaitForEndOfFrame;

			yield return MonoSingletonAuto<CharacterManager>.Instance.StartCoroutine(CreateParts_Async());
		}

		public void Release()
		{
			//Destroy any level objects
			List<GameObject> destroyGO = new List<GameObject>();
			List<AssetRef> destroyPrefab = new List<AssetRef>();

			//Destroy any part assets and go
			foreach (string key in availableParts.Keys)
			{
				//Destroy go
				if (equippedGO.ContainsKey(key))
				{
					if (equippedGO[key] != null)
					{
						destroyGO.Add(equippedGO[key]);
					}
					equippedGO[key] = null;
				}

				//Pop asset
				if (partAssetMap.ContainsKey(key))
				{
					if (partAssetMap[key] != null)
					{
						destroyPrefab.Add(partAssetMap[key]);
					}
					partAssetMap[key] = null;
				}
			}

			//Destroy GO's
			foreach (GameObject go in destroyGO)
			{
				GameObject.Destroy(go);
			}

			//Unload assets
			foreach (AssetRef assetRef in destroyPrefab)
			{
				AssetManager.UnloadAsset(assetRef);
			}

			//Get rid of the character GO's
			equippedGO.Clear();
		}

		public void Show(bool state)
		{
			// Toggles every renderer under each instantiated part; slots without an object are
			// skipped.
			foreach(GameObject go in equippedGO.Values)
			{
				if (go == null)
				{
					continue;
				}

				Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers)
				{
					renderer.enabled = state;
				}
			}
		}

		// Get the corresponding character card for my bodyType
		public MetaCard BodyCard()
		{
			// Returns the first profile character card whose definition has this character's body
			// type, or null when the profile owns none.
			MetaCard[] cards = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards();
			foreach (MetaCard card in cards)
			{
				CharacterCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as CharacterCardDefinition;
				if (def.bodyType == bodyType)
				{
					return card;
				}
			}
			return null;
		}

		public bool HasPurchasableClothes()
		{
			// Returns true at the first available part the profile does not own whose first
			// purchase option can be bought with gold or cash. Only that first option is checked.
			foreach(KeyValuePair<string, List<int>> kvp in availableParts)
			{
				foreach(int id in kvp.Value)
				{
					if(MonoSingletonAuto<ProfileManager>.Instance.FindCard(id) == null)
					{	// You don't already own this card
						List<PurchaseItem> purchaseOptions = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(id);
						if(purchaseOptions != null)
						{
							if(purchaseOptions[0].CanBuyWithGold || purchaseOptions[0].CanBuyWithCash)
							{	// And this card is puchasable
								return true;
							}
						}
					}
				}
			}
			// No cards purchasable
			return false;
		}
	}

	public string[] DefaultCharacterAssets
	{
		get
		{
			// This and AvailableCharacterTypes both choose between two metaConsts arrays using the
			// use109Characters flag.
			if (MetaConstsManager.metaConsts.use109Characters)
			{
				return MetaConstsManager.metaConsts.defaultCharacterAssets_109;
			}
			return MetaConstsManager.metaConsts.defaultCharacterAssets_107;
		}
	}

	public string[] AvailableCharacterTypes 
	{
		get
		{
			if (MetaConstsManager.metaConsts.use109Characters)
			{
				return MetaConstsManager.metaConsts.availableCharacterTypes_109;
			}
			return MetaConstsManager.metaConsts.availableCharacterTypes_107;
		}
	}

	public string DefaultPlayerCard
	{
		get
		{
			return MetaConstsManager.metaConsts.defaultPlayerCard_107;
		}
	}
	
	// Get's the list of available character types that you currently have
	public string[] AvailableCharacterTypesFromProfile
	{
		get
		{
			// Keeps only the configured character types, in configured order, for which the
			// profile owns at least one character card of that body type.
			List<string> availableTypes = AvailableCharacterTypes.ToList<string>();
			int[] externalIDs = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards().Select(x => x.externalID).ToArray();
			List<string> typesToRemove = new List<string>(8);
			List<CharacterCardDefinition> defs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionsFromExternalID<CharacterCardDefinition>(externalIDs);
			foreach (string bodyType in availableTypes)
			{				
				if (defs.FindIndex(x=>x.bodyType==bodyType)==-1)
				{
					typesToRemove.Add(bodyType);
				}
			}
			foreach (string typeToRemove in typesToRemove)
			{
				availableTypes.Remove(typeToRemove);	
			}
			return availableTypes.ToArray();
		}
	}

	//Called after profile is loaded - will make sure the proper player card is used, and all parts are valid
	public IEnumerator ValidateCards_Async()
	{
		//First collect the starter kit part cards for each body type

		MetaCard[] characterCards = MonoSingletonAuto<ProfileManager>.Instance.CharacterCards();
		List<MetaCard> characterPartCards = MonoSingletonAuto<ProfileManager>.Instance.CharacterPartCards().ToList();
		string[] bodyPartStrings = new string[]{"Head","Torso","Legs"};

		// characterStartingCards is read in groups. A character card friendly ID starts a new
		// group for its body type, and the part card IDs after it join that group; IDs matching
		// neither definition type are skipped. For example, [bodyA card, part1, part2, bodyB card,
		// part3] gives bodyA → part1, part2 and bodyB → part3.
		Dictionary<string, List<int>> startingKitParts = new Dictionary<string,List<int>>();
		string[] friendlyIDs = MetaConstsManager.metaConsts.characterStartingCards;
		string curBodyType = string.Empty;
		List<int> curStartingKitParts = null;
		foreach (string friendlyID in friendlyIDs)
		{
			CharacterCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID<CharacterCardDefinition>(friendlyID);
			if (def != null)
			{
				curBodyType = def.bodyType;
				curStartingKitParts = new List<int>();
				startingKitParts[curBodyType] = curStartingKitParts;
			}
			else
			{
				CharacterPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID<CharacterPartCardDefinition>(friendlyID);
				if (partDef == null)
				{
					continue;
				}
				curStartingKitParts.Add(partDef.externalID);
			}
		}

		//For each character, find the required body type part card and equip them. 
		List<MetaID> partIDsToEquip = new List<MetaID>();
		foreach (MetaCard characterCard in characterCards)
		{
			// Character cards whose Data already lists three or more part IDs are left alone.
			// Every other card gets whichever starter-kit parts for its body type the profile
			// owns.
			if (characterCard.Data != null && characterCard.Data.Length >= 3)
			{
				continue;
			}

			partIDsToEquip.Clear();
			CharacterCardDefinition characterDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>(characterCard.externalID);
			if (!startingKitParts.ContainsKey(characterDef.bodyType))
			{
				continue;
			}
			List<int> startingKitPartsForBodyType = startingKitParts[characterDef.bodyType];
			foreach(int startingKitPartForBodyType in startingKitPartsForBodyType)
			{
				// The starter kit holds external IDs, but the request needs the internal ID of the
				// profile's owned card, so parts the profile lacks are dropped.
				int index = characterPartCards.FindIndex(x=>x.externalID == startingKitPartForBodyType);
				if (index != -1)
				{
					partIDsToEquip.Add(characterPartCards[index].internalID);
				}
			}

			if (partIDsToEquip.Count <= 0)
			{
				continue;
			}

			// Requests go out one at a time. The coroutine yields each frame until the callback
			// clears wait, whether or not the callback reports an error.
			bool wait = true;
			MonoSingletonAuto<ProfileManager>.Instance.RequestUseBodyPart(characterCard.internalID, partIDsToEquip.ToArray(), delegate(bool error) { wait = false; });
			while (wait)
			{
				yield return null;
			}
		}

		// Check only cards, no need to check resulting body card
		MetaID equippedBodyID = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		MetaCard equippedCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(equippedBodyID);

		// The equipped body is replaced when it cannot be found in the profile, or when its body
		// type is not in AvailableCharacterTypes. A found card with no character definition is
		// kept.
		bool replaceIt = false;

		if (equippedCard != null)
		{
			CharacterCardDefinition equippedCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>(equippedCard.externalID);
			if (equippedCardDef != null && !AvailableCharacterTypes.Contains(equippedCardDef.bodyType))
			{
				replaceIt = true;
			}
		}
		else
		{
			replaceIt = true;
		}

		if (replaceIt)
		{
			// The default player card is looked up by friendly ID. If the profile does not own it,
			// an error is logged and Debug.Break pauses the editor.
			int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(DefaultPlayerCard);
			MetaCard playerMetaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(externalID);
			if (playerMetaCard == null)
			{
				Debug.LogError("ZOMG cannot find player card!!");
				Debug.Break();
			}

			bool wait = true;
			bool error = false;
			MonoSingletonAuto<ProfileManager>.Instance.RequestUseBody(playerMetaCard.internalID, delegate(bool _error) { wait = false; error = _error; });
			while (wait)
			{
				yield return null;
			}
		}

		// Runs after every profile request above has completed, whether or not the body was
		// replaced.
		MonoSingletonAuto<PlayerManager>.Instance.CreateCharacterContexts();
	}

	public void LoadData()
	{
		// Requests both data files. Each callback returns false if parsing or registration throws
		// and true otherwise, and only the part-card callback builds the compatibility and part
		// maps.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("CharacterPartCards.JSON", delegate(string data)
		{
			try
			{
				characterPartCardDefs = LitJson.JsonMapper.ToObject<List<CharacterPartCardDefinition>>(data);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( characterPartCardDefs.Cast<CardDefinition>(), typeof(CharacterPartCardDefinition), typeof(CharacterPartCard) );

				// BuildCompatibilityMap must run before EnumerateCharacters, because
				// EnumerateParts filters through IsCompatiblePart, which reads compatibilityMap.
				BuildCompatibilityMap();
				EnumerateCharacters();

				characterDefaultAssets = new Dictionary<string, Dictionary<string,string>>();
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		});
		
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("CharacterCards.JSON", delegate(string data)
		{
			try
			{
				characterCardDefs = LitJson.JsonMapper.ToObject<List<CharacterCardDefinition>>(data);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( characterCardDefs.Cast<CardDefinition>(), typeof(CharacterCardDefinition), typeof(CharacterCard) );
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		});
	}

	public static string Name(int externalID)
	{
		// Both overloads return the fixed string "NoName", whatever the input.
		return "NoName";
	}

	public static string Name(CharacterCard card)
	{
		return "NoName";
	}
	
	private void EnumerateCharacters()
	{
		// Caches, for every body type in allBodyTypes, its compatible part IDs per slot.
		foreach (string bodyType in MetaConstsManager.metaConsts.allBodyTypes)
		{
			characterTypeToCompatiblePartsMap[bodyType] = EnumerateParts(bodyType);
		}
	}

	private Dictionary<string, List<int>> EnumerateParts(string bodyType)
	{
		//Construct dictionary of lists.
		Dictionary<string, List<int>> partMap = new Dictionary<string, List<int>>();
		partMap[BodyPartType.Head.ToString()] = new List<int>();
		partMap[BodyPartType.Torso.ToString()] = new List<int>();
		partMap[BodyPartType.Legs.ToString()] = new List<int>();
		partMap[BodyPartType.Accessory.ToString()] = new List<int>();

		foreach (CharacterPartCardDefinition def in characterPartCardDefs)
		{
			if (IsCompatiblePart(bodyType, def))
			{
				// A definition's bodyPart must be one of the four slot names created above, or
				// this lookup throws.
				partMap[def.bodyPart].Add(def.externalID);
			}
		}

		return partMap;
	}

	private void BuildCompatibilityMap()
	{
		//Initialize all body types to have their own compat
		foreach (string bodyType in MetaConstsManager.metaConsts.allBodyTypes)
		{
			compatibilityMap[bodyType] = new List<string>();
			compatibilityMap[bodyType].Add(bodyType);
			compatibilityMap[bodyType].Add("Any");
		}

		//Construct one consistent map: bodyType1:bodyType2 means bodyType2 is compatible with bodyType1
		foreach (string compatString in MetaConstsManager.metaConsts.baseBodyTypeMaps)
		{
			// An entry "X:Y" lets body type X use parts defined for Y, but not the reverse. X must
			// be in allBodyTypes, or the lookup below throws. Entries that do not split into
			// exactly two fields are logged and skipped.
			string[] splitString = compatString.Split(':');
			if (splitString.Length != 2)
			{
				Debug.LogError("Invalid compatibility map - " + compatString);
				continue;
			}

			compatibilityMap[splitString[0]].Add(splitString[1]);
		}
	}

	public int[] CraftCharacterPartIDsFromCharacterCards(MetaCard[] characterCards)
	{
		// Expands each card's Data, a list of part MetaIDs held as strings, into part external IDs
		// in order. Cards with null Data add nothing, and every listed part must be found in the
		// profile.
		List<int> expandedCards = new List<int>();
		foreach (MetaCard characterCard in characterCards)
		{
			if (characterCard.Data == null)
			{
				continue;
			}

			CharacterCardDefinition characterDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(characterCard.externalID) as CharacterCardDefinition;
			foreach(string partID in characterCard.Data)
			{
				MetaCard partMetaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)partID);
				CharacterPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partMetaCard.externalID) as CharacterPartCardDefinition;
				expandedCards.Add(partDef.externalID);
			}
		}
		return expandedCards.ToArray();
	}

	private List<int> CompatibleParts(string bodyType, string partType)
	{
		// Returns a new list on each call, filtered to parts with a valid prefab path, so callers
		// can sort it without changing the cached map.
		List<int> availableParts = new List<int>();
		List<int> allParts = characterTypeToCompatiblePartsMap[bodyType][partType];

		//Validate all resources first
		allParts = ValidatePartAssets(allParts);
		availableParts.AddRange(allParts);

		return availableParts;
	}

	public bool IsCompatiblePart(string bodyType, CharacterPartCardDefinition def)
	{
		//Check if part's definition includes this character's body type and siblings
		return compatibilityMap[bodyType].Contains(def.bodyType);
	}

	private string BaseCharacterAsset(string bodyType)
	{
		//Based on the body type fetch an appropriate base character according to male/female
		if (bodyType.Contains("Male"))
		{
			return "Assets/Rigs/Players/PLRM/PLRM_Default.prefab";
		}
		else if (bodyType.Contains("Female"))
		{
			return "Assets/Rigs/Players/PLRF/PLRF_Default.prefab";
		}
		else
		{
			Debug.LogError("!!Unsupported character type!!");
			Debug.Break();
		}
		return "Assets/Rigs/Players/PLRF/PLRF_Default.prefab";
	}

	private string CharacterPartPrefabAsset(int externalID)
	{
		// Returns an empty string when the ID has no part definition.
		CharacterPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(externalID) as CharacterPartCardDefinition;
		if (cardDef == null)
		{
			return string.Empty;
		}
		return cardDef.ValidatedPrefabPath(true);
	}

	public void RefreshPlayer(string bodyType, Transform rootNode, Func<bool> del)
	{
	}

	#region Validation

	private List<int> ValidatePartAssets(List<int> parts)
	{
		List<int> validParts = new List<int>();
		foreach (int part in parts)
		{
			if (ValidatePartAsset(part))
			{
				validParts.Add(part);
			}
		}
		return validParts;
	}

	private bool ValidatePartAsset(int part)
	{
		// A part is valid only when it has a part definition and ValidatedPrefabPath(false)
		// returns a non-empty path.
		CharacterPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(part) as CharacterPartCardDefinition;
		if (cardDef == null)
		{
			return false;
		}

		if (cardDef.ValidatedPrefabPath(false) != string.Empty)
		{
			return true;
		}
		return false;
	}

	#endregion

	#region Test methods

	public string DefaultPartAsset(string bodyType, string partType)
	{
		//Only parse this once if not already there - the string format is bodyType:partType:assetPath
		if (characterDefaultAssets.Count == 0)
		{
			foreach(string assetPath in this.DefaultCharacterAssets)
			{
				string[] parts = assetPath.Split(":".ToCharArray());
				if (parts.Length == 3)
				{
					string bodyTypeKey = parts[0];
					string bodyPartKey = parts[1];
					string bodyPartValue = parts[2];

					if (!characterDefaultAssets.ContainsKey(bodyTypeKey))
					{
						characterDefaultAssets[bodyTypeKey] = new Dictionary<string, string>();
					}
					characterDefaultAssets[bodyTypeKey][bodyPartKey] = bodyPartValue;
				}
			}
		}

		if (!characterDefaultAssets.ContainsKey(bodyType))
		{
			return string.Empty;
		}

		if (!characterDefaultAssets[bodyType].ContainsKey(partType))
		{
			return string.Empty;
		}

		return characterDefaultAssets[bodyType][partType];
	}
	
	#endregion
}
