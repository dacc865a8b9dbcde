/*
 * Manages weapon assets and weapon objects for a level and for the crafting screen. Crew and enemy
 * weapon prefab paths are gathered from the profile, equipped ability cards and the active
 * mission's enemy cards into AssetBlobs that load asynchronously, and the same ID lists later
 * drive projectile pool warm-up when the OnLevelReady event fires. CreateWeapon turns a database
 * weapon instance into a GameObject, either from a loaded prefab or, for crafted weapons, by
 * composing part prefabs under a MetaWeaponRoot, and then binds owner data through
 * BindWeaponPackage. The nested CraftingPart, CraftingWeapon and CraftingEditor types hold
 * per-weapon-type part lists and current selections, commit choices to the profile and rebuild the
 * preview weapon through coroutines run on this singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA;
using ZALVATIA.Utils;

public sealed class WeaponManager : MonoSingletonAuto<WeaponManager>
{
	// the first weapon in the database that is the base weapon
	// is the weapon to use if the user hasn't chosen a weapon
	// for their soldier
	public static int DefaultUIPlayerWeapon = 1000;
	
	/// <summary>
	/// Meta weapon asset blobs keyed by meta weapon type, filled by LoadPlayerMetaWeaponAssetsAsync
	/// and unloaded together by UnloadPlayerMetaWeaponAssets.
	/// </summary>
	private Dictionary<string, AssetBlob> playerWeaponTypeAssets = new Dictionary<string, AssetBlob>();
	
	/// <summary>
	/// The current crew and enemy weapon sets are null before the first load and after
	/// UnloadLevelWeapons_Async; each load swaps in a new blob and unloads the one it replaces.
	/// </summary>
	private AssetBlob crewWeaponAssets = null;
	private AssetBlob enemyWeaponAssets = null;

	private Dictionary<string, CraftingWeapon> weaponTypeToCraftWeaponMap = null;

	public override void OnCreate()
	{
		RegisterEventListeners();
	}
	
	private void RegisterEventListeners ()
	{
		// The lambda adapts the EventManager delegate, which passes a sender and event arguments,
		// to the parameterless OnLevelReady; both arguments are ignored.
		EventSet.EventDelegate OnLevelReady = (MonoBehaviour obj, System.EventArgs args) => { this.OnLevelReady(); };
		EventManager.AddListener("OnLevelReady", OnLevelReady);
	}
	
	//event from EventManager
	private void OnLevelReady ()
	{
		// pre-fill object pools
		WarmUpProjectileObjectPools();
	}
	
	// NOTE: when we switch weapon sets, load the new weapons before unloading old ones 

	// load async player character weapons
	public IEnumerator LoadCrewWeaponsAsync()
	{
		// A fresh blob is built from the current crew weapon IDs and fully loaded before the
		// previous blob is unloaded, so crewWeaponAssets keeps referring to a loaded set for the
		// whole wait.
		DebugTimeSpan timeSpan = new DebugTimeSpan("Crew weapons loading");
		
		// perform load async
		AssetBlob prevCrewWeapons = crewWeaponAssets;
		AssetBlob newCrewWeapons = new AssetBlob();
		
		GetCrewWeapons(newCrewWeapons);
		
		// Running LoadAndYield as a nested coroutine makes this coroutine resume only after that
		// load coroutine has completed.
		yield return StartCoroutine(newCrewWeapons.LoadAndYield());
		
		if (prevCrewWeapons != null)
		{
			prevCrewWeapons.Unload();
		}
		
		crewWeaponAssets = newCrewWeapons;
		
		timeSpan.Log();
	}
	
	public IEnumerator LoadEnemyWeaponsAsync()
	{
		// Same swap as the crew load; when there is no active mission the new blob gets no assets,
		// yet it still replaces and unloads the previous enemy set.
		DebugTimeSpan timeSpan = new DebugTimeSpan("Enemy weapons loading");
		
		// async load
		AssetBlob prevEnemyWeapons = enemyWeaponAssets;
		AssetBlob newEnemyWeapons = new AssetBlob();
		
		GetEnemyWeapons(newEnemyWeapons);
		
		yield return StartCoroutine(newEnemyWeapons.LoadAndYield());
		
		if (prevEnemyWeapons != null)
		{
			prevEnemyWeapons.Unload();
		}
		enemyWeaponAssets = newEnemyWeapons;
		
		timeSpan.Log();
	}
	
	public IEnumerator LoadLevelWeaponsAsync()
	{	
		// Crew and enemy sets load one after the other, not in parallel, so a caller yielding on
		// this coroutine resumes once both are in place.
		yield return StartCoroutine(LoadCrewWeaponsAsync());
		yield return StartCoroutine(LoadEnemyWeaponsAsync());

		// to avoid loading issue when quitting a MissionScene return to CharacterSelectScene
		UnloadCharacterSelectWeapons();
	}
	public IEnumerator UnloadLevelWeapons_Async()
	{	
		// Both level sets are unloaded at once and the fields cleared, so a later load finds no
		// previous blob to unload; the coroutine ends in its first step without waiting on
		// anything.
		if (crewWeaponAssets != null)
		{
			crewWeaponAssets.Unload();
		}
		if (enemyWeaponAssets != null)
		{
			enemyWeaponAssets.Unload();
		}
		
		crewWeaponAssets = null;
		enemyWeaponAssets = null;
		
		yield break;
	}
	
	// load character select weapons
	public IEnumerator LoadCharacterSelectWeaponsAsync()
	{
		yield break;
	}
	
	public void UnloadCharacterSelectWeapons()
	{
	}
	
	// obtain assets for player character
	private void GetCrewWeapons(AssetBlob assetBlob)
	{
		// Each ID is resolved through the weapon database into a full asset path; an ID listed
		// twice, such as when the profile weapon equals DefaultUIPlayerWeapon, reaches AddAsset
		// twice.
		var weaponIDs = new List<int>();
		EnumerateCrewWeaponIDs(weaponIDs);
		
		foreach (int weaponID in weaponIDs)
		{
			WeaponDatabase.WeaponDBItem weapon = WeaponDatabase.GetWeaponByID(weaponID);
			
			// skip weapons that are corrupt on the server
			if (weapon.prefabPath != string.Empty)
			{
				string fullpath = WeaponDatabase.WeaponAssetFullPath(weapon.prefabPath);
				assetBlob.AddAsset(fullpath);
			}
		}
	}
	
	private void EnumerateCrewWeaponIDs(List<int> weaponIDs)
	{
		// The list starts with the default weapon and the profile's chosen weapon, then gets every
		// weapon ID awarded by equipped ability cards whose action type is awardPrimary or
		// awardSecondary; duplicates are not removed here.
		weaponIDs.Add(DefaultUIPlayerWeapon); // default UI player weapon
		weaponIDs.Add(MonoSingletonAuto<ProfileManager>.Instance.PlayerWeaponID());
		IEnumerable<MetaCard> abilities = MonoSingletonAuto<MetaAbilityManager>.Instance.EquippedAbilityCards();
		foreach (MetaCard card in abilities)
		{
			// The cast gives null for cards whose definition is not an AbilityCardDefinition, and
			// the following check skips those cards.
			AbilityCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as AbilityCardDefinition;
			if (cardDef != null)
			{
				if (cardDef.actionType == "awardPrimary" || cardDef.actionType == "awardSecondary")
				{
					if (cardDef.awardExIDs != null)
					{
						foreach (int id in cardDef.awardExIDs)
						{
							weaponIDs.Add(id);
						}
					}
				}
			}
		}
	}
	
	// obtain assets for enemies
	private void GetEnemyWeapons(AssetBlob assetBlob)
	{
		// Without an active mission no enemy IDs are gathered and the blob stays empty; the check
		// is needed because EnumerateEnemyWeaponIDs reads the mission instance directly.
		if (MissionManager.ActiveMissionInstance == null)
		{
			return;
		}
		
		var weaponIDs = new List<int>();
		EnumerateEnemyWeaponIDs(weaponIDs);
		foreach (int weaponID in weaponIDs)
		{
			string weaponAsset = WeaponDatabase.WeaponAssetPathFromID(weaponID);
			assetBlob.AddAsset(weaponAsset);
		}
	}
	
	private void EnumerateEnemyWeaponIDs(List<int> weaponIDs)
	{
		// A weapon ID of zero on an enemy card means no weapon in that slot and is skipped.
		// Primary IDs are added before secondary IDs, and IDs shared by several enemies stay
		// duplicated.
		IEnumerable<EnemyCard> enemyCards = MissionManager.ActiveMissionInstance.AllEnemyCards();
		weaponIDs.AddRange(
			enemyCards
				.Where(card => card.weaponID != 0)
				.Select(card => card.weaponID)
				.ToArray()
			);
		weaponIDs.AddRange(
			enemyCards
				.Where(card => card.secondaryWeaponID != 0)
				.Select(card => card.secondaryWeaponID)
				.ToArray()
			);
	}

	// create weapon based on database ID
	public GameObject CreateWeapon(WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		// Crafted weapons are assembled from part prefabs; any other weapon is instantiated from a
		// single prefab that must already be known to AssetManager, for example after
		// LoadCrewWeaponsAsync or LoadEnemyWeaponsAsync added it.
		if (weapInst.CraftWeapon())
		{
			return CreateCraftWeaponPackage(weapInst, ownerType, ownerCharacterTypeMask);
		}
		
		return CreateWeaponPackage(weapInst, ownerType, ownerCharacterTypeMask);
	}
	
	// create weapon based on weapon type
	private GameObject CreateWeaponPackage(WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		string weaponPrefabName = WeaponDatabase.WeaponAssetFullPath(weapInst.prefabPath);
		
		// When FindAsset returns null the weapon is not created; an error is logged and the caller
		// receives null.
		var assetRef = AssetManager.FindAsset(weaponPrefabName);
		if (assetRef != null)
		{
			return CreateWeaponPackage(assetRef.Asset as GameObject, weapInst, ownerType, ownerCharacterTypeMask);
		}
		
		Debug.LogError("OMG cannot find weapon asset - Weapon Type " + weaponPrefabName);
		return null;
	}
	
	// create weapon based on weapon type
	private GameObject CreateWeaponPackage(GameObject weaponPrefab, WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		// The instantiated copy is bound before it is returned, so the caller receives a weapon
		// whose owner data is already set.
		GameObject newObject = Instantiate(weaponPrefab) as GameObject;
		BindWeaponPackage(newObject, weapInst, ownerType, ownerCharacterTypeMask);
		return newObject;
	}

	public void BindWeaponPackage(GameObject newObject, WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		// A null or destroyed object is ignored. For enemy weapons, only direct children that
		// carry a Renderer are moved to the Default layer; the root and deeper descendants keep
		// their layers.
		if (newObject)
		{
			// enemy weapon models keep their renderers on the default layer
			if (ownerType == Weapon.OwnerType.Enemy )
			{
				// i holds the child count, read once before the loop.
				for (int i = newObject.transform.childCount, childNo = 0; childNo < i; childNo++)
				{
					Transform child = newObject.transform.GetChild(childNo);
					
					if (child != null)
					{
						GameObject childObject = child.gameObject;
						
						if (childObject.GetComponent<Renderer>() != null)
						{
							childObject.layer = LayerMask.NameToLayer("Default");
						}
					}
				}
			}
			
			
			
			// With weapon name X, prefab name Y and external ID 42, the object is named "X [Y 42
			// ]".
			string weaponPrefabName = WeaponDatabase.WeaponAssetPrefabName(weapInst.prefabPath);
			// the game object name includes the weapon database id and item name
			newObject.name =  weapInst.name + " [" + weaponPrefabName + " " + weapInst.externalID + " ]";
			
			Weapon weap = newObject.GetComponent<Weapon>();
			if (weap)
			{
				// The owner fields are assigned first, so they are already set when BindWeaponDB
				// and RegisterWeapon run.
				weap.ownerType = ownerType;
				weap.ownerTypeMask = ownerCharacterTypeMask;
				weap.BindWeaponDB(weapInst);
				weap.RegisterWeapon(newObject);
			}
		}
	}
	
	private GameObject CreateCraftWeaponPackage(WeaponDatabase.WeaponInstance weapInst, Weapon.OwnerType ownerType, int ownerCharacterTypeMask)
	{
		// The parts of a crafted weapon come from the player's meta weapon part external IDs, not
		// from weapInst, and are composed under a new root named after the player's meta weapon
		// type.
		string weaponType = MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType();
		string packageName = "PlayerCraftWeapon_" + weaponType;

		IEnumerable<int> externalIDs = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponPartExternalIDs();
		
		MetaWeaponRoot root = ComposeMetaWeapon(packageName, null, externalIDs);
		
		GameObject newObject = root.gameObject;
		
		// A MetaWeaponSkin found anywhere under the composed root supplies the material map for
		// the weapon type, and that map is applied to the whole root.
		MetaWeaponSkin skin = newObject.GetComponentInChildren<MetaWeaponSkin>();
		if (skin != null)
		{
			root.ApplyWeaponSkin(skin.MaterialMap(weaponType));
		}
		
		BindWeaponPackage(newObject, weapInst, ownerType, ownerCharacterTypeMask);
		// Renaming after BindWeaponPackage replaces the descriptive name that method sets, so
		// crafted weapons keep the PlayerCraftWeapon_ name.
		newObject.name = packageName;
		return newObject;
	}
	
	private void WarmUpProjectileObjectPools()
	{
		// This method runs on OnLevelReady and expects an active mission, because
		// EnumerateEnemyWeaponIDs reads the active mission instance directly.
		var weaponIDs = new List<int>();
		EnumerateCrewWeaponIDs(weaponIDs);
		EnumerateEnemyWeaponIDs(weaponIDs);
		
		// The crew and enemy lists can repeat IDs, so they are deduplicated and each weapon's
		// projectile set is examined once.
		var uniqueWeaponIDs = weaponIDs.Distinct().ToArray();
		
		// enumerate projectile pool objects
		var objects = new List<PoolObject>();
		
		foreach(int id in uniqueWeaponIDs)
		{
			WeaponDatabase.WeaponDBItem weapon = WeaponDatabase.GetWeaponByID(id);
		
			// The weapon's projectileSet text is parsed case-insensitively into the enum;
			// Enum.Parse throws if the text matches no enum name.
			WeaponResourceHolder.ProjectileSetTypes projectileSetType = (WeaponResourceHolder.ProjectileSetTypes) System.Enum.Parse(typeof(WeaponResourceHolder.ProjectileSetTypes), weapon.projectileSet, true);
			
			GameObject projectileSetPrefab = WeaponResourceHolder.ProjectileSetPrefabs( projectileSetType );
			
			if (projectileSetPrefab)
			{
				ProjectileSet projectileSet = projectileSetPrefab.GetComponent<ProjectileSet>();
				if (projectileSet)
				{
					// Every pairing of owner type and ammo type is tried, because a set can hold a
					// separate projectile prefab for each pair; pairings without a prefab are
					// skipped.
					foreach (Weapon.OwnerType ownerType in System.Enum.GetValues(typeof(Weapon.OwnerType)))
					{
						// add original
						foreach (WeaponDatabase.AmmoType ammoType in System.Enum.GetValues(typeof(WeaponDatabase.AmmoType)))
						{
							GameObject projectilePrefab = projectileSet.GetProjectilePrefab(ownerType, ammoType);
							
							if (projectilePrefab)
							{
								PoolObject poolObject = projectilePrefab.GetComponent<PoolObject>();
								
								if (poolObject)
								{
									objects.Add(poolObject);
								}

								Projectile projectile = projectilePrefab.GetComponent<Projectile>();
								// enumerate embedded pool objects
								if (projectile != null)
								{
									projectile.GetEmbeddedPoolObjects(objects);
								}
							}
						}
					}
				}
			}
		}

		// Weapons that share projectile sets add the same PoolObject more than once, so the list
		// is deduplicated before the single warm-up call.
		PoolObject[] objectsArray = objects.Distinct().ToArray();
		SceneManager.ObjectPools.WarmUpObjectPools(objectsArray);
	}
	
	public IEnumerator LoadPlayerMetaWeaponAssetsAsync()
	{
		// The blob is stored under the meta weapon type before loading starts, so
		// UnloadPlayerMetaWeaponAssets can reach it while it is still loading; storing it replaces
		// any earlier dictionary entry for that type.
		string weaponType = MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType();
		IEnumerable<string> assetNames = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponAssets();
		
		AssetBlob partBlob = new AssetBlob(assetNames);
		playerWeaponTypeAssets[weaponType] = partBlob;
		
		yield return StartCoroutine(partBlob.LoadAndYield());
	}
	
	public IEnumerator UnloadPlayerMetaWeaponAssets()
	{
		// Every stored blob is unloaded, and the dictionary entries remain in place.
		foreach(AssetBlob blob in playerWeaponTypeAssets.Values)
		{
			if (blob != null)
			{
				blob.Unload();
			}
		}
		
		yield break;
	}
	
	// --- meta weapons
	private MetaWeaponRoot ComposeMetaWeapon(string newName, MetaWeaponRoot currentWeapon, IEnumerable<int> externalIDs)
	{
		// Each external ID is mapped to an asset name through MetaWeaponManager. Assets that
		// AssetManager does not find, or that are not GameObjects, are dropped, and the weapon is
		// composed from the remaining prefabs in the given order.
		List<GameObject> weaponPrefabs = new List<GameObject>();
		
		foreach(int externalID in externalIDs)
		{
			string weaponAsset = MonoSingletonAuto<MetaWeaponManager>.Instance.WeaponAssetFromExternalID(externalID);
			
			AssetRef weaponPrefabAssetRef = AssetManager.FindAsset(weaponAsset);
			if (weaponPrefabAssetRef != null)
			{
				GameObject weaponPrefab = weaponPrefabAssetRef.Asset as GameObject;
				if (weaponPrefab)
				{
					weaponPrefabs.Add(weaponPrefab);
				}
			}
		}
		
		return ComposeMetaWeapon(newName, currentWeapon, weaponPrefabs);
	}
	
	private MetaWeaponRoot ComposeMetaWeaponAndTransitions(string newName, MetaWeaponRoot currentWeapon, IEnumerable<string> friendlyIDs)
	{
		// For each friendly ID the part prefab is looked up, plus a transition prefab for any part
		// type other than Skin. Skins and missing assets add nothing, so the two lists can differ
		// in length and need not line up index by index.
		List<GameObject> weaponPrefabs = new List<GameObject>();
		List<GameObject> transitionPrefabs = new List<GameObject>();
		
		foreach(string friendlyID in friendlyIDs)
		{
			WeaponCraftPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID) as WeaponCraftPartCardDefinition;
			
			string weaponAsset = cardDef.prefabPath;
			
			AssetRef weaponPrefabAssetRef = AssetManager.FindAsset(weaponAsset);
			if (weaponPrefabAssetRef != null)
			{
				GameObject weaponPrefab = weaponPrefabAssetRef.Asset as GameObject;
				if (weaponPrefab)
				{
					weaponPrefabs.Add(weaponPrefab);
				}
			}
			
			if (cardDef.partType != "Skin")
			{
				weaponAsset = CraftPartTransitionAssetName(cardDef.type, cardDef.partType);
				
				weaponPrefabAssetRef = AssetManager.FindAsset(weaponAsset);
				if (weaponPrefabAssetRef != null)
				{
					GameObject weaponPrefab = weaponPrefabAssetRef.Asset as GameObject;
					if (weaponPrefab)
					{
						transitionPrefabs.Add(weaponPrefab);
					}
				}
			}
		}
		
		return ComposeMetaWeaponAndTransitions(newName, currentWeapon, weaponPrefabs, transitionPrefabs);
	}
	
	private MetaWeaponRoot ComposeMetaWeapon(string newName, MetaWeaponRoot currentWeapon, IEnumerable<GameObject> weaponPrefabs)
	{
		// With no existing root, a new GameObject carrying WeaponProjectile and MetaWeaponRoot is
		// created at the local origin; with an existing root, that root is recomposed and newName
		// is ignored.
		if (currentWeapon == null)
		{
			GameObject newObject = new GameObject(newName);
			newObject.AddComponent<WeaponProjectile>();
			currentWeapon = newObject.AddComponent<MetaWeaponRoot>();
			newObject.transform.localPosition = Vector3.zero;
		}
			
		currentWeapon.ComposeWeapon(weaponPrefabs);
		
		return currentWeapon;
	}
	
	private MetaWeaponRoot ComposeMetaWeaponAndTransitions(string newName, MetaWeaponRoot currentWeapon, IEnumerable<GameObject> weaponPrefabs,
																					IEnumerable<GameObject> transitionPrefabs)
	{
		// Same creation rule as ComposeMetaWeapon. Passing the previous root back in, as both
		// refresh coroutines do, recomposes the preview in place instead of creating another
		// object.
		if (currentWeapon == null)
		{
			GameObject newObject = new GameObject(newName);
			newObject.AddComponent<WeaponProjectile>();
			currentWeapon = newObject.AddComponent<MetaWeaponRoot>();
			newObject.transform.localPosition = Vector3.zero;
		}
			
		currentWeapon.ComposeWeaponAndTransitions(weaponPrefabs, transitionPrefabs);
		
		return currentWeapon;
	}
	
	public WeaponCraftPartCardDefinition GetEquippedWeaponPartCard(string wepType, string partType)
	{
		// if still around check profile
		MetaCard[] equippedBases = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseCards();
		
		if (wepType != "None")
		{
			string baseCardName = wepType + "Base";
			foreach(MetaCard card in equippedBases)
			{
				string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID);
				if (friendlyID == baseCardName && card.Data != null)
				{
					foreach(string internalID in card.Data)
					{
						MetaCard partCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)internalID);
						WeaponCraftPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partCard.externalID) as WeaponCraftPartCardDefinition;
	
						if (cardDef.partType == partType)
						{
							return cardDef;
						}
					}
	
					break;
				}
			}
		}
		
		return null;
	}
	
	public bool AlreadyEquippedTutorialWeapon()
	{
		// A tutorial focus ID of zero means no weapon is highlighted and gives false. Otherwise
		// the result is true only when the part equipped for that card's weapon type and part type
		// has the same external ID.
		int wep_cardID = UITutorialArrowHelpers.GetFocusOn_Weapons();
		if(wep_cardID != 0)
		{
			WeaponCraftPartCardDefinition currentEquip = null;
			MetaCard weaponCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(wep_cardID);
			WeaponCraftPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(wep_cardID) as WeaponCraftPartCardDefinition;
			if(cardDef != null)
			{
				currentEquip = GetEquippedWeaponPartCard(cardDef.type, cardDef.partType);
			}
			
			if(currentEquip != null)
			{
				if(currentEquip.externalID == wep_cardID)
				{
					return true;    
				}
			}	
		}				
		return false;
	}
	
	private string StripTypeAndRarity(string type, string strip)
	{
		// Every occurrence of Common is removed, then every occurrence of type; with type AR,
		// CommonARStock becomes Stock.
		string cp1 = strip.Replace("Common", string.Empty);
		string cp2 = cp1.Replace(type, string.Empty);
		return cp2;
	}
	
	private IList<CraftingPart> EnumerateCraftingParts(string weaponType, string partType)
	{
		// The order returned by MetaWeaponManager is kept, which fixes the cycling order of
		// NextPart and PreviousPart and makes index 0 the default part. Parts whose prefab asset
		// does not exist are left out.
		IList<string> friendlyIDs = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumerateWeaponPartFriendlyIDs(weaponType, partType);

		List<CraftingPart> partList = new List<CraftingPart>();
		
		foreach(string friendlyID in friendlyIDs)
		{
			CraftingPart newPart = new CraftingPart(friendlyID);
			
			if (newPart.AssetExists())
			{
				partList.Add(newPart);
			}
		}
		
		return partList;
	}
	
	private Dictionary<string, CraftingWeapon> BuildCraftingMaps(MetaCard externalBaseCard = null, List<MetaCard> profileCardList = null)
	{
		// One CraftingWeapon is built per CraftWeaponTypes name except None, and both of its maps
		// get an entry for every CraftWeaponPartTypes name. Without externalBaseCard the profile's
		// base cards supply the current parts; with it, only the weapon type that card belongs to
		// reads parts from it and every other type falls back to defaults.
		Dictionary<string, CraftingWeapon> weaponTypeToCraftWeaponMap = new Dictionary<string, CraftingWeapon>();
		
		// build required weapon nodes
		IList<string> weaponTypes = EnumHelper.EnumNames(typeof(CraftWeaponTypes));
		IList<string> partTypes = EnumHelper.EnumNames(typeof(CraftWeaponPartTypes));
		
		bool ignoreCurrentParts = (externalBaseCard != null);
		
		foreach(string weaponType in weaponTypes)
		{
			if (weaponType == "None")
				continue;
			
			CraftingWeapon craftWeapon = new CraftingWeapon();
			
			string baseFriendlyID = weaponType + "Base";
			
			List<MetaID> currentItemPartIDs = new List<MetaID>();
			MetaCard baseMetaCard = externalBaseCard;
			// An external card for a different weapon type is dropped here, and because
			// ignoreCurrentParts is true the profile is not consulted for that type either.
			if (baseMetaCard != null && MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(baseMetaCard.externalID) != baseFriendlyID)
			{
				baseMetaCard = null;
			}
			if (baseMetaCard == null && ignoreCurrentParts == false)
			{
				MetaCard[] weaponBaseCards = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseCards();
				// There is no break, so if several profile base cards match, the last one is used.
				foreach(MetaCard baseCard in weaponBaseCards)
				{
					string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(baseCard.externalID);
					if (friendlyID == baseFriendlyID)
					{
						baseMetaCard = baseCard;
					}
				}
			}
			
			foreach(string partType in partTypes)
			{
				craftWeapon.partTypeToCraftingPartsMap[partType] = EnumerateCraftingParts(weaponType, partType);
				
				// Each internal ID in the base card's Data is looked up in profileCardList when
				// one is given, otherwise in the profile. An attached part whose definition
				// matches this part type becomes current, and later matches override earlier ones.
				if (baseMetaCard != null && baseMetaCard.Data != null)
				{
					foreach(string internalItemID in baseMetaCard.Data)
					{
						MetaID itemMetaID = new MetaID(internalItemID);
						
						MetaCard itemCard = null;
						if (profileCardList != null)
						{
							foreach(MetaCard card in profileCardList)
							{
								if (card.InternalID == (MetaID)internalItemID)
								{
									itemCard = card;
								}
							}
						}
						else
						{
							itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)internalItemID);
						}
						
						if (itemCard != null)
						{
							WeaponCraftPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(itemCard.externalID) as WeaponCraftPartCardDefinition;
							
							if (cardDef.partType == partType)
							{
								craftWeapon.partTypeToCurrentPartMap[partType] = cardDef.friendlyID;
							}
						}
					}
				}
				
				// A part type with no attached part falls back to the first available part, or to
				// an empty ID when the list is empty.
				if (craftWeapon.partTypeToCurrentPartMap.ContainsKey(partType) == false)
				{
					// This should only get called if the player doesn't have the base card
					if (craftWeapon.partTypeToCraftingPartsMap[partType] != null && craftWeapon.partTypeToCraftingPartsMap[partType].Count > 0)
					{
						craftWeapon.partTypeToCurrentPartMap[partType] = craftWeapon.partTypeToCraftingPartsMap[partType][0].FriendlyID();
					}
					else
					{
						craftWeapon.partTypeToCurrentPartMap[partType] = string.Empty;
					}
					
					// When the base card came from the profile, the fallback part is committed to
					// it if the player owns that part card, and the commit callback discards the
					// result; an external base card never triggers a commit.
					if (baseMetaCard != null && ignoreCurrentParts == false)
					{
						int partID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(craftWeapon.partTypeToCurrentPartMap[partType]);
						MetaCard itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partID);
						
						if (itemCard != null)
						{
							craftWeapon.CommitToProfile(baseMetaCard.InternalID, partID, delegate(bool error) { return true; } );
						}
					}
				}
			}
			
			weaponTypeToCraftWeaponMap[weaponType] = craftWeapon;
		}
		
		return weaponTypeToCraftWeaponMap;
	}
	
	public string CraftPartTransitionAssetName(string weaponType, string partType)
	{
		// The path is built from partType alone and weaponType does not change it, so all weapon
		// types share one transition prefab per part type.
		return "Assets/Weapons_Heist/Prefabs/Transitions_AR/PF_WEP_TRANS_AR_" + partType + ".prefab";
	}
	
	private IEnumerator RefreshCraftWeapon_Async(string weaponType, System.Func<bool> del)
	{
		// The current part of each part type is loaded one at a time, each finishing before the
		// next starts. The preview root is then recomposed from the collected friendly IDs, and
		// del is called once the rebuild is done.
		CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[weaponType];
		
		List<string> weaponPartIDs = new List<string>();
		foreach(KeyValuePair<string, string> typeToPartsID in craftWeapon.partTypeToCurrentPartMap)
		{
			string equippedPartFriendlyID = typeToPartsID.Value;
			
			CraftingPart currPart = craftWeapon.CurrentPart(typeToPartsID.Key);
			
			if (currPart.GetAssetRef() == null || currPart.GetAssetRef().Loaded == false)
			{
				yield return StartCoroutine(currPart.LoadPartAsync());
			}
			
			weaponPartIDs.Add(equippedPartFriendlyID);
		}
		
		// do the weapon mesh rebuild here
		craftWeapon.weaponRoot = ComposeMetaWeaponAndTransitions("UIMetaWeapon_" + weaponType, craftWeapon.weaponRoot, weaponPartIDs);
		
		if (del != null)
		{
			del();
		}
	}
	
	public class CraftingPart
	{
		/// <summary>
		/// Both references come from FindAsset at construction and may stay null until
		/// LoadPartAsync loads them.
		/// </summary>
		private AssetRef 	assetRef = null;
		private AssetRef 	transitionAssetRef = null;
		private string		friendlyID = string.Empty;
		
		private WeaponCraftPartCardDefinition cardDefinition = null;
		
		public CraftingPart(string _friendlyID)
		{
			friendlyID = _friendlyID;
			
			// The friendly ID must name a WeaponCraftPartCardDefinition, because the definition is
			// dereferenced right after the cast. Skin parts get no transition asset.
			cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(friendlyID) as WeaponCraftPartCardDefinition;
			assetRef = AssetManager.FindAsset(cardDefinition.prefabPath);
			
			if (cardDefinition.partType != "Skin")
			{
				transitionAssetRef = AssetManager.FindAsset(MonoSingletonAuto<WeaponManager>.Instance.CraftPartTransitionAssetName(cardDefinition.type, cardDefinition.partType));
			}
		}
		
		public string FriendlyID()
		{
			return friendlyID;
		}
		
		/// <summary>
		/// Two parts count as duplicates when their definitions point at the same prefab path, even
		/// if their friendly IDs differ.
		/// </summary>
		public bool IsDuplicateAsset(CraftingPart otherPart)
		{
			return (cardDefinition.prefabPath == otherPart.cardDefinition.prefabPath);
		}
		
		public bool Loaded()
		{
			// Returns true when both the part and transition references exist and the part asset
			// reports that it has loaded.
			if (assetRef == null || transitionAssetRef == null)
			{
				return false;
			}
			
			if (assetRef.Loaded == false)
				return false;
			
			return true;
		}
		
		public IEnumerator LoadPartAsync()
		{
			// The part prefab is requested when its reference is missing or not yet loaded, then
			// polled once per frame. A null result from LoadAsset ends the coroutine before the
			// transition is touched.
			if (assetRef == null || assetRef.Loaded == false)
			{
				assetRef = AssetManager.LoadAsset(cardDefinition.prefabPath);
				
				if (assetRef == null)
				{
					yield break;
				}
				
				while(assetRef.Loaded == false)
				{
					yield return null;
				}
			}
			
			// The transition is loaded only when no reference exists yet, and never for Skin
			// parts; its asset name comes from the WeaponManager singleton.
			if (transitionAssetRef == null  && cardDefinition.partType != "Skin")
			{
				transitionAssetRef = AssetManager.LoadAsset(MonoSingletonAuto<WeaponManager>.Instance.CraftPartTransitionAssetName(cardDefinition.type, cardDefinition.partType));
				
				if (transitionAssetRef == null)
				{
					yield break;
				}
				
				while(transitionAssetRef.Loaded == false)
				{
					yield return null;
				}
			}
		}
		
		public string RarityName()
		{
			return cardDefinition.rarity;
		}
		
		public string PartTypeName()
		{
			return cardDefinition.partType;
		}
		
		public AssetRef GetAssetRef()
		{
			return assetRef;
		}
		
		public void FreeAssetRef()
		{
			// The part asset is unloaded and its reference cleared, so GetAssetRef returns null
			// and a later LoadPartAsync loads it again; the transition reference is kept.
			if (assetRef != null)
			{
				assetRef.UnloadAsset();
				assetRef = null;
			}
		}
		
		public bool AssetExists()
		{
			// The prefab path is checked with AssetManager without loading the asset.
			return AssetManager.AssetExists(cardDefinition.prefabPath);
		}
		
		public WeaponCraftPartCardDefinition CardDef()
		{
			return cardDefinition;
		}
	}
	
	public class CraftingWeapon
	{
		/// <summary>
		/// The composed preview object, null until a refresh builds it and again after
		/// CraftingEditor.DestroyWeaponObjects.
		/// </summary>
		public MetaWeaponRoot 								weaponRoot = null;
		/// <summary>
		/// Every available part per part type, in the order EnumerateCraftingParts returned them.
		/// </summary>
		public Dictionary<string, IList<CraftingPart>> 		partTypeToCraftingPartsMap = new Dictionary<string, IList<CraftingPart>>();
		/// <summary>
		/// The friendly ID of the selected part per part type; an empty string means no part could
		/// be selected.
		/// </summary>
		public Dictionary<string, string> 					partTypeToCurrentPartMap = new Dictionary<string, string>();
		
		public void FlushUnusedPartAssets()
		{
			// Both maps must hold every part type name, as BuildCraftingMaps sets up, or a missing
			// key throws. Loaded assets of every part except the selected one are released.
			IList<string> partTypes = EnumHelper.EnumNames(typeof(CraftWeaponPartTypes));
			foreach(string partType in partTypes)
			{
				if (partTypeToCraftingPartsMap[partType] != null)
				{
					foreach(CraftingPart part in partTypeToCraftingPartsMap[partType])
					{
						if (part.FriendlyID() != partTypeToCurrentPartMap[partType])
						{
							if (part.GetAssetRef() != null && part.GetAssetRef().Loaded)
							{
								// let GC unload the crafting part assets and meshes
								part.FreeAssetRef();
							}
						}
					}
				}
			}
		}
		
		public string GetPreviousPart(string partType, string currentPart)
		{
			return PreviousPart(partType, currentPart).FriendlyID();
		}
		
		public string GetNextPart(string partType, string currentPart)
		{
			return NextPart(partType, currentPart).FriendlyID();
		}
		
		public CraftingPart PreviousPart(string partType, string currentPart)
		{
			IList<CraftingPart> parts = partTypeToCraftingPartsMap[partType];
			
			// Steps back one place with wrap-around: with three parts, index 0 gives -1 and
			// therefore the last part at index 2. A currentPart that is not in the list gives a
			// negative index and also lands on the last part.
			int currentIndex = parts.FindIndex(0, x => x.FriendlyID() == currentPart);
			
			int newPartIndex = currentIndex - 1;
			if (newPartIndex < 0)
			{
				newPartIndex = parts.Count - 1;
			}
			
			return parts[newPartIndex];
		}
		
		public CraftingPart NextPart(string partType, string currentPart)
		{
			IList<CraftingPart> parts = partTypeToCraftingPartsMap[partType];
			
			// Steps forward with wrap-around: with three parts, index 2 gives 3, which equals
			// Count, so index 0 is used. A currentPart that is not in the list gives index -1 and
			// then index 0.
			int currentIndex = parts.FindIndex(0, x => x.FriendlyID() == currentPart);
			
			int newPartIndex = currentIndex + 1;
			if (newPartIndex == parts.Count)
			{
				newPartIndex = 0;
			}
			
			return parts[newPartIndex];
		}
		
		public CraftingPart CurrentPart(string partType)
		{
			IList<CraftingPart> parts = partTypeToCraftingPartsMap[partType];
			string currentPart = partTypeToCurrentPartMap[partType];
			
			// Returns null when the selected friendly ID matches no part in the list.
			int currentIndex = parts.FindIndex(0, x => x.FriendlyID() == currentPart);
			if (currentIndex >= 0)
			{
				return parts[currentIndex];
			}
			
			return null;
		}
		
		public void Show(bool state)
		{
			if (weaponRoot)
			{
				weaponRoot.Show(state);
			}
		}
		
		public void CommitToProfile(MetaID baseInternalID, int partExternalID, System.Func<bool, bool> del)
		{
			// Nothing is sent unless the player owns the part card and the part's weapon type
			// equals the base card's weapon type. The request attaches this one part to the base;
			// del, when given, receives the error flag from the request callback, and its return
			// value is discarded.
			MetaCard itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partExternalID);
			if (itemCard != null)
			{
				MetaCard baseCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(baseInternalID);
				WeaponCraftPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(itemCard.externalID) as WeaponCraftPartCardDefinition;
				WeaponBaseCardDefinition baseDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(baseCard.externalID) as WeaponBaseCardDefinition;
				
				if (partDef.type == baseDef.type)
				{
					List<MetaID> newPartIDs = new List<MetaID>();
					newPartIDs.Add(itemCard.internalID);
				
					MonoSingletonAuto<ProfileManager>.Instance.RequestUseCraft(baseInternalID, newPartIDs.ToArray(), delegate(bool error) { 
						if (del != null) {
							del(error);
						}
					});
				}
			}
		}
	}
	
	public class CraftingEditor
	{
		/// <summary>
		/// Set by Init or InitFromCard; the other methods read it, so one of those two must run
		/// first.
		/// </summary>
		public Dictionary<string, CraftingWeapon>			weaponTypeToCraftWeaponMap = null;
		
		/// <summary>
		/// These select the entry in weaponTypeToCraftWeaponMap and the part type within it; both
		/// init methods reset the part type to Body.
		/// </summary>
		public string										editingWeaponType = string.Empty;
		public string										editingPartType = string.Empty;
		
		/// <summary>
		/// Set by Refresh_Async and cleared in its completion callback; read through Busy.
		/// </summary>
		private bool										busy = false;
		
		private Dictionary<string, GameObject>				weaponTypeToWeaponStageMap = new Dictionary<string, GameObject>();
		private Dictionary<string, GameObject>				weaponTypeToWeaponRootMap = new Dictionary<string, GameObject>();
		
		private GameObject									weaponRoot = null;
		
		public void Init()
		{
			// The maps are built from the profile's base cards, so default parts may be committed
			// to the profile during this call.
			this.weaponTypeToCraftWeaponMap = MonoSingletonAuto<WeaponManager>.Instance.BuildCraftingMaps();
			
			this.editingWeaponType = MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType();
			this.editingPartType = "Body";
		}
		
		public void InitFromCard(MetaCard weaponBaseCard, List<MetaCard> profileCardList)
		{
			this.weaponTypeToCraftWeaponMap = MonoSingletonAuto<WeaponManager>.Instance.BuildCraftingMaps(weaponBaseCard, profileCardList);
		
			string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(weaponBaseCard.externalID);
			// The weapon type is the friendly ID up to the first Base, so WidgetBase gives Widget.
			// An ID that is exactly Base (cutIndex 0), or one that does not end in Base, leaves
			// editingWeaponType unchanged.
			if (friendlyID.EndsWith("Base") == true)
			{
			    int cutIndex = friendlyID.IndexOf("Base");
				if (cutIndex > 0)
				{
					editingWeaponType = friendlyID.Substring(0, cutIndex);
				}
			}

			this.editingPartType = "Body";
		}
	
		public void DestroyWeaponObjects()
		{
			// Each preview root's part map is flushed before its object is destroyed, and
			// weaponRoot is cleared so the next refresh creates a fresh root instead of
			// recomposing a destroyed one.
			foreach(CraftingWeapon item in weaponTypeToCraftWeaponMap.Values)
			{
				if (item != null && item.weaponRoot != null)
				{
					item.weaponRoot.FlushWeaponPartMap();
				
					MonoBehaviour.Destroy(item.weaponRoot.gameObject);
					item.weaponRoot = null;
				}
			}
		}
		
		public void SetWeaponStage(string weaponType, GameObject go)
		{
			weaponTypeToWeaponStageMap[weaponType] = go;
		}
		
		public GameObject GetWeaponStage(string weaponType)
		{
			return weaponTypeToWeaponStageMap[weaponType];
		}
		
		public GameObject GetWeaponRoot(string weaponType)
		{
			return weaponTypeToWeaponRootMap[weaponType];
		}

		public CraftingWeapon EditingWeapon()
		{
			return weaponTypeToCraftWeaponMap[editingWeaponType];
		}
		
		public WeaponCraftPartCardDefinition GetEquippedWeaponPartCard()
		{
			return MonoSingletonAuto<WeaponManager>.Instance.GetEquippedWeaponPartCard(editingWeaponType, editingPartType);
		}
		
		public void EquipPart(WeaponCraftPartCardDefinition partDef)
		{
			// The last profile base card whose definition shares the part's weapon type is used.
			// The local selection changes right away, before the profile request completes, and
			// only when the player owns the part; the commit result is ignored.
			MetaCard[] equippedBases = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseCards();
			MetaCard equippedBaseCard = null;
			foreach(MetaCard card in equippedBases)
			{
				WeaponBaseCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBaseCardDefinition;
				if (cardDef != null
					&& cardDef.type == partDef.type)
				{
					equippedBaseCard = card;
				}
			}
		
			if (equippedBaseCard != null)
			{
				CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[partDef.type];
				if (craftWeapon != null)
				{
					MetaCard itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partDef.externalID);
					if (itemCard != null)
					{
						craftWeapon.partTypeToCurrentPartMap[partDef.partType] = partDef.friendlyID;
						craftWeapon.CommitToProfile(equippedBaseCard.internalID, partDef.externalID, delegate(bool error) { return true; });
					}
				}
			}
		}
		
		public void SelectEquippedPart()
		{
			// The attached parts of the first profile base card for the editing type become the
			// current part of their part types, and part types with no attached part keep their
			// selection. When that card has no attached parts, or no such card exists, every part
			// type resets to its first part or an empty ID.
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];
			
			List<MetaID> itemCardIDs = new List<MetaID>();
			MetaCard[] baseMetaCards = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseCards();
			
			if (editingWeaponType != "None")
			{
				string baseFriendlyID = editingWeaponType + "Base";
				foreach(MetaCard baseCard in baseMetaCards)
				{
					string friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(baseCard.externalID);
					if (friendlyID == baseFriendlyID && baseCard.Data != null)
					{
						foreach(string internalItemID in baseCard.Data)
						{
							itemCardIDs.Add(new MetaID(internalItemID));
						}
						break;
					}
				}
				
				if (itemCardIDs.Count() > 0)
				{
					foreach(MetaID itemID in itemCardIDs)
					{
						MetaCard itemCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(itemID);
						
						WeaponCraftPartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(itemCard.externalID) as WeaponCraftPartCardDefinition;
						
						foreach(KeyValuePair<string, IList<CraftingPart>> typeToParts in craftWeapon.partTypeToCraftingPartsMap)
						{
							if (typeToParts.Key == cardDef.partType)
							{
								craftWeapon.partTypeToCurrentPartMap[typeToParts.Key] = cardDef.friendlyID;
								break;
							}
						}
					}
				}
				else
				{
					foreach(KeyValuePair<string, IList<CraftingPart>> typeToParts in craftWeapon.partTypeToCraftingPartsMap)
					{
						craftWeapon.partTypeToCurrentPartMap[typeToParts.Key] = typeToParts.Value.Count > 0 ? typeToParts.Value[0].FriendlyID() : string.Empty;
					}
				}
			}
		}
		
		public void SelectNextPart()
		{
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];
			
			string partType = editingPartType;
			// NextPart reads the current selection before it is overwritten here, so the selection
			// advances by exactly one place.
			CraftingPart newPart = this.NextPart();

			craftWeapon.partTypeToCurrentPartMap[partType] = newPart.FriendlyID();
		}
		
		public void SelectPreviousPart()
		{
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];

			string partType = editingPartType;
			// PreviousPart reads the selection before this method overwrites it, so the selection
			// moves back by exactly one place.
			CraftingPart newPart = this.PreviousPart();

			craftWeapon.partTypeToCurrentPartMap[partType] = newPart.FriendlyID();
		}
		
		public void GetPartCounts(out int currPartCount, out int numParts)
		{
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];

			IList<CraftingPart> parts = craftWeapon.partTypeToCraftingPartsMap[editingPartType];
			
			string currPart = craftWeapon.partTypeToCurrentPartMap[editingPartType];
			// currPartCount is the zero-based index of the selected part, negative when the
			// selection is not in the list, and numParts is the list length; the second of five
			// parts gives 1 and 5.
			currPartCount = parts.FindIndex(0, x => x.FriendlyID() == currPart);
			numParts = parts.Count();
		}
		
		public CraftingPart CurrentPart()
		{
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];
			
			string partType = editingPartType;
			return craftWeapon.CurrentPart(partType);
		}
		
		public string CurrentPartID()
		{
			return CurrentPart().FriendlyID();
		}
		
		public int CurrentPartExternalID()
		{
			int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(CurrentPart().FriendlyID());
			return externalID;
		}
		
		public string CurrentPartName()
		{
			// A localized name is looked up under WEPPART_ plus the friendly ID. Without one, the
			// rarity name and editing weapon type are removed from the friendly ID, so
			// RareWidgetGrip with rarity Rare and type Widget gives Grip.
			string partTypeText = "WEPPART_" + CurrentPart().FriendlyID();
			if (TextManager.GetHasMessage(partTypeText))
			{
				return TextManager.Msg(partTypeText);
			}
			else
			{
				// fake the human readable version if all else fails
				string fake = CurrentPart().FriendlyID();
				
				fake = fake.Replace(CurrentPart().RarityName(), string.Empty);
				fake = fake.Replace(editingWeaponType, string.Empty);
				
				return fake;
			}
		}
		
		public CraftingPart NextPart()
		{
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];
			
			string partType = editingPartType;
			return craftWeapon.NextPart(partType, craftWeapon.partTypeToCurrentPartMap[partType]);
		}
		
		public CraftingPart PreviousPart()
		{
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[editingWeaponType];
			
			string partType = editingPartType;
			return craftWeapon.PreviousPart(partType, craftWeapon.partTypeToCurrentPartMap[partType]);
		}
		
		public void Refresh_Async(System.Func<bool> del)
		{
			// The coroutine runs on the WeaponManager singleton because CraftingEditor is not a
			// MonoBehaviour. busy is cleared in the callback before del runs, so del already sees
			// Busy() as false.
			busy = true;
			MonoSingletonAuto<WeaponManager>.Instance.StartCoroutine(RefreshCraftWeapon_Async(editingWeaponType,
			()=>{
					busy = false;
					if (del != null)
					{
						del();
					}
					return true;
				}));
		}

		public void SelectNextWeapon()
		{
			// The keys are taken in dictionary enumeration order and searched forward from the
			// current type with wrap-around, skipping the current type. With four types and the
			// current one at index 2, indices 3, 0 and 1 are tried; the first type listed in
			// availableWeaponTypes is chosen, and if none is listed the type stays the same.
			string[] weapons = weaponTypeToCraftWeaponMap.Keys.ToArray();
			int currentWepIndex = weapons.FindIndex(0, x => x == editingWeaponType);
			
			for(int weaponIDX = 1; weaponIDX < weapons.Length; weaponIDX++)
			{
				int nextIndex = (currentWepIndex + weaponIDX) % weapons.Length;
				if (MetaConstsManager.metaConsts.availableWeaponTypes.Contains(weapons[nextIndex]))
				{
					editingWeaponType = weapons[nextIndex];
					break;
				}
			}
		}
		
		public void SelectPreviousWeapon()
		{
			string[] weapons = weaponTypeToCraftWeaponMap.Keys.ToArray();
			int currentWepIndex = weapons.FindIndex(0, x => x == editingWeaponType);
			
			// Offsets run from Length - 1 down to 1, which walks backward: with four types and the
			// current one at index 2, the indices tried are 1, 0 and 3.
			for(int weaponIDX = weapons.Length - 1; weaponIDX > 0; weaponIDX--)
			{
				int nextIndex = (currentWepIndex + weaponIDX) % weapons.Length;
				if (MetaConstsManager.metaConsts.availableWeaponTypes.Contains(weapons[nextIndex]))
				{
					editingWeaponType = weapons[nextIndex];
					break;
				}
			}
		}
		
		public bool Busy()
		{
			return busy;
		}
		
		private IEnumerator RefreshCraftWeapon_Async(string weaponType, System.Func<bool> del)
		{
			// Part types whose selection matches no part are skipped, and each remaining part is
			// loaded in turn. The preview root is then recomposed from the collected friendly IDs,
			// reusing craftWeapon.weaponRoot when it exists.
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[weaponType];
			
			List<string> weaponPartIDs = new List<string>();
			foreach(KeyValuePair<string, string> typeToPartsID in craftWeapon.partTypeToCurrentPartMap)
			{
				string equippedPartFriendlyID = typeToPartsID.Value;
				
				CraftingPart currPart = craftWeapon.CurrentPart(typeToPartsID.Key);
				if (currPart == null)
				{
					continue;
				}
				
				if (currPart.GetAssetRef() == null || currPart.GetAssetRef().Loaded == false)
				{
					// Yielding on the nested coroutine waits for the part, and its transition, to
					// finish loading before the next part type is handled.
					yield return MonoSingletonAuto<WeaponManager>.Instance.StartCoroutine(currPart.LoadPartAsync());
				}
				
				weaponPartIDs.Add(equippedPartFriendlyID);
			}
			
			// do the weapon mesh rebuild here
			craftWeapon.weaponRoot = MonoSingletonAuto<WeaponManager>.Instance.ComposeMetaWeaponAndTransitions("UIMetaWeapon_" + weaponType, craftWeapon.weaponRoot, weaponPartIDs);
			
			if (del != null)
			{
				del();
			}
		}
		
		// picks the unowned part with the highest bonus value, then the highest base value
		public string FindBestPart(string weaponType, string bonusType)
		{
			// With the bests starting at zero, a part is chosen only if its bonus beats zero, or
			// its bonus is zero and its base value beats zero.
			float bestBase = 0f;
			float bestBonus = 0f;
			int bestExternalID = -1;
			string bestPartType = null;
			string bestFriendlyID = null;
			
			CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[weaponType];
			
			foreach(string partType in EnumHelper.EnumNames(typeof(CraftWeaponPartTypes)))
			{
				foreach(CraftingPart part in craftWeapon.partTypeToCraftingPartsMap[partType])
				{
					WeaponCraftPartCardDefinition cardDef = part.CardDef();
					// Owned parts are skipped, as are parts for which BaseWeaponPiecesMissing
					// reports a positive count for this weapon type and the part's rarity.
					MetaCard ownedCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardDef.externalID);
					if (ownedCard != null)
						continue;
					
					int missingParts = MonoSingletonAuto<ProfileManager>.Instance.BaseWeaponPiecesMissing(weaponType, part.RarityName());
					if (missingParts > 0 || cardDef == null)
						continue;
					
					float bonusValue = 0f;
					float baseValue = 0f;
					string damageText = cardDef.damageString;
					
					// The number after BASE is read by skipping the tag and one separator
					// character, dropping a leading plus and cutting at the next space. For "BASE
					// +12.5 FIRE +3" this yields 12.5, and text that fails to parse counts as 0.
					int tagIndex = damageText.IndexOf("BASE");
					if (tagIndex >= 0)
					{
						string valueText = damageText.Substring(tagIndex + 5);
						if (valueText.StartsWith("+"))
						{
							valueText = valueText.Substring(1);
						}
						int spaceIndex = valueText.IndexOf(" ");
						if (spaceIndex >= 0)
						{
							valueText = valueText.Substring(0, spaceIndex);
						}
						if (float.TryParse(valueText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out baseValue) == false)
						{
							baseValue = 0f;
						}
					}
					
					// The bonus is read the same way after the bonusType tag; with bonusType FIRE
					// the example above gives 3.
					tagIndex = damageText.IndexOf(bonusType);
					if (tagIndex >= 0)
					{
						string valueText = damageText.Substring(tagIndex + bonusType.Length + 1);
						if (valueText.StartsWith("+"))
						{
							valueText = valueText.Substring(1);
						}
						int spaceIndex = valueText.IndexOf(" ");
						if (spaceIndex >= 0)
						{
							valueText = valueText.Substring(0, spaceIndex);
						}
						if (float.TryParse(valueText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out bonusValue) == false)
						{
							bonusValue = 0f;
						}
					}
					
					// A higher bonus always wins and the base value only breaks ties. The winner
					// becomes the current part of its type, and its part type is returned, or null
					// when no part qualified.
					if (bonusValue > bestBonus || (bonusValue == bestBonus && baseValue > bestBase))
					{
						bestBonus = bonusValue;
						bestBase = baseValue;
						bestExternalID = cardDef.externalID;
						bestPartType = partType;
						bestFriendlyID = cardDef.friendlyID;
					}
				}
			}
			
			if (bestExternalID != -1)
			{
				craftWeapon.partTypeToCurrentPartMap[bestPartType] = bestFriendlyID;
			}
			
			return bestPartType;
		}
		
		// finds an unowned part the player can afford, preferring the most expensive gold purchase
		public int FindAffordablePart(out string bestPartWeapType)
		{
			// Every weapon type and part type is searched for unowned parts with a weapon-context
			// purchase entry. The result is the chosen part's external ID and weapon type, or -1
			// and an empty string.
			int bestExternalID = -1;
			int bestGoldCost = 0;
			int bestCashCost = 0;
			bestPartWeapType = string.Empty;
			
			foreach(string weaponType in weaponTypeToCraftWeaponMap.Keys)
			{
				CraftingWeapon craftWeapon = weaponTypeToCraftWeaponMap[weaponType];
				
				foreach(string partType in EnumHelper.EnumNames(typeof(CraftWeaponPartTypes)))
				{
					string currentPartID = craftWeapon.partTypeToCurrentPartMap[partType];
					List<PurchaseItem> currentItems = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardIDAndContext(currentPartID, "weapon");
					
					// The selected part's price comes from its first purchase entry; its gold cost
					// counts only when GoldCost is above 1, and otherwise stays 0.
					int currentGoldCost = 0;
					int currentCashCost = 0;
					if (currentItems != null)
					{
						if (currentItems[0].CanBuyWithCash)
						{
							currentCashCost = currentItems[0].DiscountCashCost;
						}
						if (currentItems[0].CanBuyWithGold && currentItems[0].GoldCost > 1)
						{
							currentGoldCost = currentItems[0].DiscountGoldCost;
						}
					}
					
					foreach(CraftingPart part in craftWeapon.partTypeToCraftingPartsMap[partType])
					{
						WeaponCraftPartCardDefinition cardDef = part.CardDef();
						// The same ownership and missing-piece filters as FindBestPart apply, and
						// only the first purchase entry of a part is considered.
						MetaCard ownedCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardDef.externalID);
						if (ownedCard != null)
							continue;
						
						int missingParts = MonoSingletonAuto<ProfileManager>.Instance.BaseWeaponPiecesMissing(weaponType, part.RarityName());
						if (missingParts > 0 || cardDef == null)
							continue;
						
						List<PurchaseItem> items = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardIDAndContext(cardDef.externalID, "weapon");
						if (items == null)
							continue;
						
						PurchaseItem item = items[0];
						
						// A cash purchase qualifies only while no gold candidate has been chosen,
						// the selected part has no gold price, the player can afford it, and it
						// costs at least as much cash as the selected part; later qualifying cash
						// parts replace earlier ones.
						if (item.CanBuyWithCash
							&& MonoSingletonAuto<ProfileManager>.Instance.Cash() >= item.DiscountCashCost
							&& currentCashCost <= item.DiscountCashCost
							&& currentGoldCost == 0
							&& bestGoldCost == 0)
						{
							bestCashCost = item.DiscountCashCost;
							bestGoldCost = 0;
							bestExternalID = cardDef.externalID;
							bestPartWeapType = weaponType;
						}
						
						// Gold purchases take precedence. An affordable part whose discounted gold
						// cost beats the best so far and is at least the selected part's gold cost
						// replaces any cash pick, and setting bestGoldCost stops later cash picks;
						// with affordable gold costs of 50 and then 80, the 80 part wins.
						if (item.CanBuyWithGold
							&& MonoSingletonAuto<ProfileManager>.Instance.Gold() >= item.DiscountGoldCost
							&& item.DiscountGoldCost > bestGoldCost
							&& item.DiscountGoldCost >= currentGoldCost)
						{
							bestGoldCost = item.DiscountGoldCost;
							bestCashCost = 0;
							bestExternalID = cardDef.externalID;
							bestPartWeapType = weaponType;
						}
					}
				}
			}
			
			return bestExternalID;
		}
	}
}
