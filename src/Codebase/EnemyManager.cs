/*
 * A scene-wide singleton that drives enemy spawning for a level. It parses enemy definitions, skin
 * groups and deck sets from server data files, then loads the asset bundles a mission needs and
 * groups the loaded prefabs by skin group. SpawnEnemy takes a spawn point and gates it on a short
 * shared spawn timeout and the active-enemy caps. It then pulls a card from the mission deck,
 * instantiates the prefab, and wires up controllers, colliders, health, weapons and special-target
 * flags. Enemy counts come from walking the enemy partition and are cached per frame. Lifecycle
 * events registered in Awake rebuild the player list and re-pick special targets per cover point,
 * while Update counts the timers down and LateUpdate clears the per-frame debug text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using ZALVATIA;

public sealed class EnemyManager : MonoSingletonAuto<EnemyManager>
{
	/// <summary>
	/// Seconds until another enemy may spawn. Update lowers it every frame without stopping at
	/// zero, and the gates only test it for being above 0. Spawns, deaths, CanActivateDriver and
	/// spawn cleanup push it back to at least 0.1, so no more than one such event passes in each
	/// 0.1 s window.
	/// </summary>
	private float newEnemyTimeout;
	/// <summary>
	/// Civilian counterpart of newEnemyTimeout. Only CanActivateNewCivilian sets it, and only when
	/// it grants a slot.
	/// </summary>
	private float newCivilianTimeout;
	/// <summary>
	/// Update lowers this only while it is positive, so it stops at or just below zero instead of
	/// drifting further negative.
	/// </summary>
	private float allySpawnTimer;
	private GameObject commonEnemyComponents;
	private GameObject shadowPlaneObject;
	/// <summary>
	/// WarmUpEnemyPrefabs replaces this with a shuffled, bias-expanded copy and rewinds
	/// enemyPrefabIdx to 0.
	/// </summary>
	private List<Transform> enemyPrefab;
	/// <summary>
	/// WarmUpEnemyPrefabs shuffles this in place. GetCivilianPrefab then walks it round robin
	/// through civilianPrefabIdx.
	/// </summary>
	private List<Transform> civilianPrefab;
	private List<Transform> eventEnemyPrefab;
	private Dictionary<string, Transform> specialEnemyPrefab;
	private int enemyPrefabIdx;
	private int civilianPrefabIdx;
	/// <summary>
	/// The next four fields are per-frame caches: a count plus the Time.frameCount it was taken on.
	/// A count is only recomputed when the frame number differs, so repeated queries in one frame
	/// walk the enemy partition once.
	/// </summary>
	private int lastNumAliveEnemies;
	private int numAliveFrameCount;
	private int lastNumActiveEnemies;
	private int numActiveFrameCount;
	private List<Player> playerList = new List<Player>();
	private List<Collider> playerColliders = new List<Collider>();
	/// <summary>
	/// Enabled player whose lowercased name contains "ally". Only one is kept, and if several
	/// match, the last one enumerated wins. BuildPlayerList appends it after every other player.
	/// </summary>
	private Player playerAllyNode;
	public AnimatorReferences animatorRefs;
	/// <summary>
	/// Spawn ordinal of the next non-boss, non-event-special enemy at the current cover point.
	/// OnNewCoverPoint sets it to 0 when it picks targets, or to -1 when the cover uses fixed
	/// completions.
	/// </summary>
	private int specialTargetCount;
	/// <summary>
	/// Ordinals chosen by OnNewCoverPoint. SetSpecialTarget marks an enemy special when
	/// specialTargetCount equals any of them.
	/// </summary>
	private int[] specialTargetNums;
	/// <summary>
	/// Running sum for TimeToHitPlayer, kept as the remainder below or at 100 between hits. It is
	/// shared by every enemy because the manager is a singleton.
	/// </summary>
	private float totalAccuracy;
	/// <summary>
	/// Once this falls below zero, Update resets killStreakCount to 0 on every frame.
	/// </summary>
	private float killStreakTimer;
	private int killStreakCount;
	/// <summary>
	/// Static count of event specials spawned this level. OnLevelReady resets it and
	/// SetEventSpecialTarget raises it.
	/// </summary>
	public static int numberEventSpecialsSpawned;
	/// <summary>
	/// Debug text for one frame. SpawnEnemy and GetEnemyInfoString append to it, and LateUpdate
	/// truncates it, so it never carries text across frames.
	/// </summary>
	public StringBuilder enemyInfo = new StringBuilder(512);
	/// <summary>
	/// High-water mark of active enemies, reset per cover point. Starting at -1 lets the first Max
	/// in GetEnemyInfoString take any real count, even 0.
	/// </summary>
	public int dbgMaximumActiveEnemies = -1;
	private static float headRadius = 0.1f;

	// Used to additionally bias certain enemy classes so that they occur repeatedly in the list. This should keep them more in sync
	// for the multiplayer stuff.
	private class PrefabBias
	{
		/// <summary>
		/// Matched as a substring of the prefab's name, not as an exact name.
		/// </summary>
		public string name;
		/// <summary>
		/// How many copies of a matching prefab ShuffleAndBiasEnemyPrefabs puts in the list.
		/// Prefabs that match no entry get 1 copy.
		/// </summary>
		public int number;

		public PrefabBias(string _name, int _number) { name = _name; number = _number; }
	}

	/// <summary>
	/// Parsed from the definitions file. Entry 0 is the fallback EnemyDefinition returns for an
	/// unknown ID.
	/// </summary>
	private List<EnemyDefinition> enemyDefinitions;
	/// <summary>
	/// Keyed by friendlyID. When two definitions share an ID, the later one in the file replaces
	/// the earlier.
	/// </summary>
	private Dictionary<string, EnemyDefinition> enemyNameToDefinitionMap = new Dictionary<string, EnemyDefinition>();
	private List<EnemySkinGroup> enemySkinGroups;
	/// <summary>
	/// Enemy decks and destruction decks are kept as two lists but indexed through the single
	/// enemyDeckSetMap. A deck ID present in both files resolves to whichever callback wrote it
	/// last.
	/// </summary>
	private List<EnemyDeckSet> enemyDeckSets;
	private List<EnemyDeckSet> destructionDeckSets;
	private Dictionary<string, EnemyDeckSet> enemyDeckSetMap = new Dictionary<string, EnemyDeckSet>();

	/// <summary>
	/// The A-series suits each get 4 copies and the B-series suits 1. For example, prefabs named
	/// SUIT_A1_CE_x, SUIT_B1_CE_y and Other expand to 4 + 1 + 1 = 6 entries before shuffling. No
	/// entry's name is a substring of another, so each prefab matches at most one of them.
	/// </summary>
	private PrefabBias[] enemyPrefabBias = {
		new PrefabBias("SUIT_A1_CE", 4),	// Cop melee		(swat-like)
		new PrefabBias("SUIT_A2_CE", 4),	// Cop gun (green)	(swat-like)
		new PrefabBias("SUIT_A3_CE", 4),	// Cop gun (brown)	(swat-like)
		new PrefabBias("SUIT_A4_CE", 4),	// Cop short rifle (brown?)	(swat-like)
		new PrefabBias("SUIT_B1_CE", 1),	// Cop melee		(swat-like)
		new PrefabBias("SUIT_B2_CE", 1),	// Cop gun (green)
		new PrefabBias("SUIT_B3_CE", 1),	// Cop gun (brown)
		new PrefabBias("SUIT_B4_CE", 1),	// Cop short rifle (brown?)
	};

	/// <summary>
	/// Skin-group key to the asset paths that group loads. A duplicate groupKey keeps the later
	/// group's paths.
	/// </summary>
	private Dictionary<string, string[]> assetSetToAssetListMap = new Dictionary<string, string[]>();
	/// <summary>
	/// Reverse index from an asset path to every skin group that lists it. One bundle can feed
	/// several groups, as when groups G1 [a, b] and G2 [b] give a → [G1] and b → [G1, G2].
	/// </summary>
	private Dictionary<string, List<string>> assetNameToAssetSetsMap = new Dictionary<string, List<string>>();
	private Dictionary<string, List<Transform>> prefabSetLookup = new Dictionary<string, List<Transform>>();

	/// <summary>
	/// The asset blob currently loaded for enemies. LoadEnemies_Async swaps in a new one, and
	/// UnloadEnemies_Async sets it to null.
	/// </summary>
	private AssetBlob enemyAssets = new AssetBlob();

	/// <summary>
	/// Skin-group key to the prefabs loaded for that group. GetEnemyPrefab picks one at random.
	/// LoadEnemies_Async replaces the whole dictionary before it starts loading.
	/// </summary>
	private Dictionary<string, List<Transform>> enemyPrefabs = new Dictionary<string, List<Transform>>();

	/// <summary>
	/// Assigned only through RegisterShieldPrefabs, together with shieldPrefabCrew.
	/// </summary>
	public Transform shieldPrefab
	{
		get;
		private set;
	}

	public Transform shieldPrefabCrew
	{
		get;
		private set;
	}

	/// <summary>
	/// Assigned only through RegisterCrown.
	/// </summary>
	public Transform crownPrefab
	{
		get;
		private set;
	}

	/// <summary>
	/// MeleeOneHanded shares the value 0 with None, so only MeleeTwoHanded is a distinct value.
	/// Comparisons and switches cannot tell None and MeleeOneHanded apart.
	/// </summary>
	public enum AnimOverride
	{
		None,
		MeleeOneHanded = None,	// Synonym for no override.
		MeleeTwoHanded
	}

	public enum SpecialEnemy
	{
		FatCat,
		Boss,
		Dog,
		Ally,
		Shield,
		Heli,
		Civilian,
		Grenadier,
		TankCop,
		TankCrew,
		GrenCop,
		GrenCrew,
	}

	//////////////////////////////////////////////////////
	public void RegisterCommonComponents(GameObject refs)
	{
		// Once set, this reference spares GetEnemyCommonComponents its scan over every loaded
		// GameObject.
		commonEnemyComponents = refs;
	}

	//////////////////////////////////////////////////////
	public void RegisterShadowPlane(GameObject shadow)
	{
		// Once set, this reference spares GetShadowPlane its scan over every loaded GameObject.
		shadowPlaneObject = shadow;
	}

	//////////////////////////////////////////////////////
	public void RegisterShieldPrefabs(Transform shield, Transform shieldCrew)
	{
		shieldPrefab = shield;
		shieldPrefabCrew = shieldCrew;
	}

	//////////////////////////////////////////////////////
	public void RegisterCrown(Transform crown)
	{
		crownPrefab = crown;
	}

	//////////////////////////////////////////////////////
	private void Start()
	{
	}

	//////////////////////////////////////////////////////
	public string GetEnemyInfoString()
	{
		// Builds a pipe-separated status line: timeout, cap, active count, peak, then action-scene
		// state and one entry per partition child. For example, a timeout of 0.5, cap 6, 4 active
		// and a previous peak of 5 give "0.5|6|4|5|". The peak is updated here, so it only
		// advances when this method is called.
		dbgMaximumActiveEnemies = ZALVATIA.Math.Max(dbgMaximumActiveEnemies, GetNumActiveEnemies());

		// The timeout keeps falling after it expires, so a negative value here shows how long ago
		// the last spawn slot was taken.
		enemyInfo.Append(string.Format("{0:0.0}|", newEnemyTimeout));
		enemyInfo.Append(MonoSingletonAuto<MissionManager>.Instance.MaxActiveEnemies());
		enemyInfo.Append("|");
		enemyInfo.Append(GetNumActiveEnemies());
		enemyInfo.Append("|");
		enemyInfo.Append(dbgMaximumActiveEnemies);
		enemyInfo.Append("|");

		// Reports whether the action scene spawns only its required enemies and how many
		// completions it still needs. Marker text is written instead when no cover point or
		// counter exists.
		if (MissionManager.ActiveCoverPoint != null)
		{
			ActionSceneCounter actionSceneCounter = MissionManager.ActiveCoverPoint.actionScene.GetComponent<ActionSceneCounter>();
			if (actionSceneCounter)
			{
				if (actionSceneCounter.onlySpawnRequiredEnemies)
				{
					enemyInfo.Append("Sprem=" + actionSceneCounter.NumCompletionsRemaining() + "|");
				}
				else
				{
					enemyInfo.Append("!SpREQ|");
				}
				enemyInfo.Append("ASC" + actionSceneCounter.numComplete + "/" + actionSceneCounter.numCompletionsRequired + "|");
			}
			else
			{
				enemyInfo.Append("!ASC|");
			}
		}
		else
		{
			enemyInfo.Append("ActCP INVALID!!!!|");
		}

		// Lists every direct child of the enemy partition with its spawn node and position.
		// Children without an EnemyBaseController are still listed, with a marker.
		GameObject enemyPartition = SceneManager.GetPartition(PartitionID.Enemy);
		if (enemyPartition)
		{
			foreach (Transform enemyTransform in enemyPartition.transform)
			{
				EnemyBaseController eController = enemyTransform.GetComponent<EnemyBaseController>();
				if (eController)
				{
					if (eController.spawnNode)
					{
						enemyInfo.Append("|" + eController.name + " " + eController.spawnNode.name + string.Format("[{0:0.0},{1:0.0},{2:0.0}]",
						enemyTransform.position.x, enemyTransform.position.y, enemyTransform.position.z) );
					}
					else
					{
						enemyInfo.Append("|" + eController.name + " NO SPAWN NODE" + string.Format("[{0:0.0},{1:0.0},{2:0.0}]",
						enemyTransform.position.x, enemyTransform.position.y, enemyTransform.position.z));
					}
				}
				else
				{
					enemyInfo.Append("|" + enemyTransform.name + " NO CONTROLLER " + string.Format("[{0:0.0},{1:0.0},{2:0.0}]"
					, enemyTransform.position.x, enemyTransform.position.y, enemyTransform.position.z));
				}
			}
		}
		// The buffer is not cleared here. A second call in the same frame appends another full
		// copy after the first, until LateUpdate truncates it.
		return enemyInfo.ToString();
	}

	//////////////////////////////////////////////////////
	public static int GetNumActiveEnemies()
	{
		// Recounts only on the first call of a frame and stores the frame number so later calls
		// reuse lastNumActiveEnemies.
		if (Time.frameCount != MonoSingletonAuto<EnemyManager>.Instance.numActiveFrameCount)
		{
			MonoSingletonAuto<EnemyManager>.Instance.lastNumActiveEnemies = 0;
			GameObject enemyPartition = SceneManager.GetPartition(PartitionID.Enemy);
			if (enemyPartition)
			{
				foreach (Transform enemyTransform in enemyPartition.transform)
				{
					EnemyBaseController eController = enemyTransform.GetComponent<EnemyBaseController>();
					// A child counts only if it has an active controller with an AIBrain, is not a
					// male or female civilian, and is not flagged for removal. Enemies without a
					// brain never count toward the cap.
					if (eController && eController.IsActive() && eController.aiBrain
						&& eController.aiBrain.enemyType != AIBrain.EnemyType.CivilianFemale && eController.aiBrain.enemyType != AIBrain.EnemyType.CivilianMale
						&& !eController.IsFlaggedForRemoval())
					{
						MonoSingletonAuto<EnemyManager>.Instance.lastNumActiveEnemies++;
					}
				}
			}
			MonoSingletonAuto<EnemyManager>.Instance.numActiveFrameCount = Time.frameCount;
		}

		return MonoSingletonAuto<EnemyManager>.Instance.lastNumActiveEnemies;
	}

	//////////////////////////////////////////////////////
	public static int GetNumActiveCivilians()
	{
		int num = 0;
		return num;
	}

	//////////////////////////////////////////////////////
	public static int GetTotalNumEnemies()
	{
		// Counts every direct partition child that has a CharController, dead or alive and
		// civilians included. It takes no per-frame cache and returns 0 when the partition is
		// missing.
		GameObject enemyPartition = SceneManager.GetPartition(PartitionID.Enemy);
		if (enemyPartition)
		{
			int num = 0;

			foreach (Transform enemyTransform in enemyPartition.transform)
			{
				CharController eController = enemyTransform.GetComponent<CharController>();
				if (eController)
				{
					num++;
				}
			}
			return num;
		}

		return 0;
	}

	//////////////////////////////////////////////////////
	public static int GetNumAliveEnemies()
	{
		// Counts every CharController that is not dead, including civilians and inactive ones, so
		// this can exceed GetNumActiveEnemies. The result is cached per frame like the active
		// count.
		if (Time.frameCount != MonoSingletonAuto<EnemyManager>.Instance.numAliveFrameCount)
		{
			GameObject enemyPartition = SceneManager.GetPartition(PartitionID.Enemy);
			MonoSingletonAuto<EnemyManager>.Instance.lastNumAliveEnemies = 0;

			if (enemyPartition)
			{
				foreach (Transform enemyTransform in enemyPartition.transform)
				{
					CharController eController = enemyTransform.GetComponent<CharController>();
					if (eController && !eController.IsDead())
					{
						MonoSingletonAuto<EnemyManager>.Instance.lastNumAliveEnemies++;
					}
				}
			}

			MonoSingletonAuto<EnemyManager>.Instance.numAliveFrameCount = Time.frameCount;
		}

		return MonoSingletonAuto<EnemyManager>.Instance.lastNumAliveEnemies;
	}

	//////////////////////////////////////////////////////
	public static bool CanActivateDriver()
	{
		// Claims the shared spawn slot. Success sets the timeout to 0.1, so a second call within
		// that window, or any enemy spawn in it, is refused. It always refuses once the boss time
		// limit is up.
		if (MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout > 0.0f || MissionManager.IsBossTimeLimitUp())
			return false;
		MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout = 0.1f;
		return true;
	}

	//////////////////////////////////////////////////////
	public static void EnemyHasDied()
	{
		// Raises the timeout to at least 0.1 without cutting a longer wait short. For example, 0.5
		// stays 0.5, while -2.0 becomes 0.1.
		MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout = Mathf.Max(MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout, 0.1f);
	}

	//////////////////////////////////////////////////////
	public static bool CanActivateNewEnemy()
	{
		// Unlike CanActivateDriver, this check does not reset the timeout. SpawnEnemy does that
		// itself after a successful spawn.
		if (MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout > 0.0f)
		{
			return false;
		}
			
		int max = MonoSingletonAuto<MissionManager>.Instance.MaxActiveEnemies();
		int numActive = GetNumActiveEnemies();
		
		// The basic cap: with a maximum of 6, a sixth spawn is allowed while 5 are active, but not
		// once 6 are.
		bool returnVal = numActive < max;

		if (MissionManager.ActiveCoverPoint != null)
		{
			ActionSceneCounter actionSceneCounter = MissionManager.ActiveCoverPoint.actionScene.GetComponent<ActionSceneCounter>();
			// When the scene only spawns required enemies, spawning stops once the enemies already
			// alive can finish the remaining completions. For example, 3 remaining and 3 active
			// refuses the spawn. Cartel raid survival missions skip this limit.
			if (actionSceneCounter && actionSceneCounter.onlySpawnRequiredEnemies && actionSceneCounter.NumCompletionsRemaining() <= numActive &&
				MonoSingletonAuto<MissionManager>.Instance.CurrentMissionType != MetaMissionType.CartelRaidSurvival
				)
			{
				returnVal = false;
			}
		}

		return returnVal;
	}

	//////////////////////////////////////////////////////
	public static bool CanActivateNewCivilian()
	{
		// On success this claims a civilian slot for 0.1 s.
		if (MonoSingletonAuto<EnemyManager>.Instance.newCivilianTimeout > 0.0f)
			return false;

		bool retVal = GetNumActiveCivilians() < MonoSingletonAuto<MissionManager>.Instance.MaxActiveCivilians();
		if( retVal )
			MonoSingletonAuto<EnemyManager>.Instance.newCivilianTimeout = 0.1f;
		
		return retVal;
	}

	//////////////////////////////////////////////////////
	public static bool ForceMoreEnemies()
	{
		// True while the active count is below the mission minimum, which is the signal to push
		// more enemies in.
		return GetNumActiveEnemies() < MonoSingletonAuto<MissionManager>.Instance.MinActiveEnemies();
	}

	public override void OnCreate()
	{
	}

	//////////////////////////////////////////////////////
	private void Awake()
	{
		// The listeners capture this instance, so its level and cover-point handlers run against
		// this singleton.
		RegisterEventListeners();
	}

	//////////////////////////////////////////////////////
	public void LoadData()
	{
		// Requests four data files. Each callback returns false when parsing or indexing throws
		// and true otherwise. Entries added to a map before a throw stay in it.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistEnemyDefs.JSON",
			(data) => {
				try {
					enemyDefinitions = LitJson.JsonMapper.ToObject<List<EnemyDefinition>>(data);
					foreach (EnemyDefinition enemyDef in enemyDefinitions) {
						enemyNameToDefinitionMap[enemyDef.friendlyID] = enemyDef;
					}
				} catch (Exception) {
					return false;
				}
				return true;
			}
		);

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("EnemySkinGroups.JSON",
			(data) => {
				try {
					enemySkinGroups = LitJson.JsonMapper.ToObject<List<EnemySkinGroup>>(data);
					// The asset maps are built as soon as the skin groups parse. LoadEnemies_Async
					// finds no assets to load for any group until this callback has run.
					InitAssetInfo();
				} catch (Exception) {
					return false;
				}
				return true;
			}
		);

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistEnemyDecks.JSON",
			(data) =>
			{
				try {
					// Every deck set is indexed by deckSetID into the shared map.
					enemyDeckSets = LitJson.JsonMapper.ToObject<List<EnemyDeckSet>>(data);
					foreach (EnemyDeckSet set in enemyDeckSets) {
						enemyDeckSetMap[set.deckSetID] = set;
					}
				} catch (Exception) {
					return false;
				}
				return true;
			}
		);

		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistDestructionDecks.JSON",
			(data) =>
			{
				try
				{
					// Destruction decks go into the same map as enemy decks, so they are looked up
					// through the same GetImportEnemyDeck.
					destructionDeckSets = LitJson.JsonMapper.ToObject<List<EnemyDeckSet>>(data);
					foreach (EnemyDeckSet set in destructionDeckSets)
					{
						enemyDeckSetMap[set.deckSetID] = set;
					}
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
		);
	}

	//////////////////////////////////////////////////////
	public EnemyDefinition EnemyDefinition(string friendlyID) {
		// Dictionary lookup by friendlyID. A null ID throws from TryGetValue, and an unknown ID
		// needs at least one loaded definition for the fallback below.
		EnemyDefinition def;
		if (enemyNameToDefinitionMap.TryGetValue(friendlyID, out def))
			return def;
		// Fall back to the first definition rather than returning null.
		return enemyDefinitions[0];
	}

	//////////////////////////////////////////////////////
	public string[] GetImportEnemyDeck(string deckID) {
		// Returns the stored array itself. A caller that edits it changes the deck set every later
		// lookup sees. An unknown ID gives null.
		EnemyDeckSet deckSet;
		if (enemyDeckSetMap.TryGetValue(deckID, out deckSet))
			return deckSet.decks;
		return null;
	}


	//////////////////////////////////////////////////////
	public Dictionary<string, IList<string>> GetTokenizedImportEnemyDeck(string deckID, string pattern)
	{
		// An unknown deck ID gives null here as well rather than an empty dictionary.
		string[] source = GetImportEnemyDeck(deckID);
		if (null == source)
			return null;

		return TokenizeEnemyDeck(source, pattern);
	}

	//////////////////////////////////////////////////////
	public Dictionary<string, IList<string>> TokenizeEnemyDeck(string[] decks, string pattern)
	{
		// Groups deck lines under their "deck:<id>" headers and keeps only lines containing
		// pattern + ":", each tagged with its deck. For example, ["deck:D1", "enemy:Cop",
		// "deck:D2", "enemy:Heli"] with pattern "enemy" gives D1 → ["enemy:Cop|DFDK:D1"] and D2 →
		// ["enemy:Heli|DFDK:D2"]. Lines before the first header go into a list that is never
		// stored.
		Dictionary<string, IList<string>> tokenizedDecks = new Dictionary<string, IList<string>>();
		IList<string> deck = new List<string>();
		string currDeckID = string.Empty;
		string newLine;
		string[] tokens;

		foreach (string line in decks)
		{
			if (line.Contains("deck:"))
			{
				tokens = line.Split(':');
				// A header splits into exactly two parts only when it has one colon. A header with
				// more colons starts no new deck, and its following lines join the previous deck
				// with the previous tag. A repeated deck ID replaces the earlier list.
				if (tokens.Length == 2)
				{
					string deckID = tokens[1];
					deck = new List<string>();
					tokenizedDecks[deckID] = deck;
					currDeckID = "|DFDK:" + deckID;
				}
			}

			// This test runs on header lines too, so a pattern of "deck" would add each header to
			// the deck it opens.
			if (line.Contains(pattern + ":"))
			{
				newLine = line + currDeckID;
				deck.Add(newLine);
			}
		}
		return tokenizedDecks;
	}

	//////////////////////////////////////////////////////
	public void Update()
	{
		// The timeouts keep decreasing below zero. Callers only ask whether they are above zero,
		// so the negative amount does no harm.
		newEnemyTimeout -= Time.deltaTime;
		newCivilianTimeout -= Time.deltaTime;
		killStreakTimer -= Time.deltaTime;
		if (killStreakTimer < 0.0f)
			killStreakCount = 0;
		if (allySpawnTimer > 0.0f)
			allySpawnTimer -= Time.deltaTime;
	}

	//////////////////////////////////////////////////////
	void LateUpdate()
	{
		// LateUpdate runs after every Update of the frame, so the buffer holds exactly one frame
		// of spawn and info text.
		enemyInfo.Length = 0;
	}

	//////////////////////////////////////////////////////
	private void CheckSpawnNodes()
	{
		// Reports each null entry in the position points of every spawn node under the level,
		// including inactive ones. It returns early when no level controller exists.
		if (LevelController.Instance == null)
		{
			return;
		}
		CharBaseSpawn[] enemies = LevelController.Instance.GetComponentsInChildren<CharBaseSpawn>(true);
		foreach (CharBaseSpawn enemy in enemies)
		{
			for(int i = 0; i < enemy.positionPoints.Count; i++)
			{
				if (enemy.positionPoints[i] == null)
				{
					Debug.LogError("null position point at " + enemy.name + " index " + i);
					Debug.LogError("TELL SAM B, ALEX K or JORDAN M");
				}
			}
		}
	}

	//////////////////////////////////////////////////////
	public RuntimeAnimatorController GetAnimatorController(CharBaseSpawn spawn)
	{
		// Looks up animatorRefs from the common enemy components object on the first call that
		// finds it null, and keeps it from then on.
		if (animatorRefs == null)
		{
			GameObject enemyCommon = GetEnemyCommonComponents();
			if (enemyCommon)
			{
				animatorRefs = enemyCommon.GetComponent<AnimatorReferences>();
			}
		}

		return null;
	}

	//////////////////////////////////////////////////////
	public string GetControllerScript(CharBaseSpawn spawn)
	{
		// Only helicopter spawn nodes get a named controller script. Every other spawn type gets
		// null.
		if (spawn is EnemyHeliSpawn)
		{
			return "EnemyHeliController";
		}

		return null;
	}

	//////////////////////////////////////////////////////
	public static void OnSceneReady()
	{
	}

	//////////////////////////////////////////////////////
	private void OnLevelReady()
	{
		// Starts the level's event-special count from zero.
		numberEventSpecialsSpawned = 0;
	}

	//////////////////////////////////////////////////////
	public static void OnLevelAwake()
	{
		// Players are collected when the level wakes, before any targeting call reads playerList.
		BuildPlayerList();
	}

	//////////////////////////////////////////////////////
	public void WarmUpEnemyPrefabs()
	{
		List<PoolObject> warmUpList = new List<PoolObject>();
		if( enemyPrefab != null )
		{
			enemyPrefab = ShuffleAndBiasEnemyPrefabs(enemyPrefab);
			enemyPrefabIdx = 0;

			foreach (Transform go in enemyPrefab)
			{
				PoolObject poolRef = go.gameObject.GetComponent<PoolObject>();
				if( poolRef )
				{
					warmUpList.Add(poolRef);
				}
			}
		}

		if( civilianPrefab != null)
		{
			// Pull a deck of prefabs before presenting them to players
			// Quick shuffle
			int n = civilianPrefab.Count;
			// Fisher–Yates shuffle. For each n from Count-1 down to 1, the element at n swaps with
			// a random index in [0, n], because the integer Random.Range excludes its maximum.
			while (n > 1)
			{
				n--;
				int swapIndex = UnityEngine.Random.Range(0, n + 1);
				Transform tempValue = MonoSingletonAuto<EnemyManager>.Instance.civilianPrefab[swapIndex];
				MonoSingletonAuto<EnemyManager>.Instance.civilianPrefab[swapIndex] = civilianPrefab[n];
				civilianPrefab[n] = tempValue;
			}

			civilianPrefabIdx = 0;

			foreach (Transform go in civilianPrefab)
			{
				PoolObject poolRef = go.gameObject.GetComponent<PoolObject>();
				if (poolRef)
				{
					warmUpList.Add(poolRef);
				}
			}
		}
		// The bias puts the same prefab in the list several times, so duplicates are removed to
		// warm each pool once.
		PoolObject[] distinctList = warmUpList.Distinct().ToArray();

		SceneManager.ObjectPools.WarmUpObjectPools( distinctList );
	}

	//////////////////////////////////////////////////////
	private List<Transform> ShuffleAndBiasEnemyPrefabs(List<Transform> prefabs)
	{
		// Gives each prefab one random key per bias copy and sorts by key, which yields a random
		// order containing the weighted copies. For example, [A1, B1] gives four A1 keys and one
		// B1 key, sorted into an order such as A1, B1, A1, A1, A1.
		List<KeyValuePair<int, Transform>> shuffled = new List<KeyValuePair<int, Transform>>();
		foreach (Transform prefab in prefabs)
		{
			// FirstOrDefault returns the first bias entry whose name occurs in the prefab name, or
			// null when none does.
			PrefabBias prefabBias = enemyPrefabBias.FirstOrDefault(x => prefab.name.Contains(x.name));
			int number = 1;
			Transform addPrefab = prefab;
			if (prefabBias != null)	// Only tweak the bias if we have a bias setup
			{
				number = prefabBias.number;
			}
			for (int i = 0; i < number; ++i)
			{
				shuffled.Add(new KeyValuePair<int, Transform>(ZALVATIA.Rand.RandomInt(), addPrefab));
			}
		}
		shuffled.Sort((x, y) => x.Key - y.Key);
		return shuffled.Select(x => x.Value).ToList();
	}

	//////////////////////////////////////////////////////
	private void OnLevelExit()
	{
		// Only the player list is cleared here. Colliders and the ally node stay until the next
		// BuildPlayerList.
		playerList.Clear();
	}

	//////////////////////////////////////////////////////
	public static void OnNewCoverPoint()
	{
		// Resets the debug peak and, when the cover's completion count comes from the mission
		// manager, picks which spawn ordinals become special targets. The cover's total is then
		// added to the level total.
		MonoSingletonAuto<EnemyManager>.Instance.dbgMaximumActiveEnemies = -1;

		if (MissionManager.ActiveCoverPoint && MissionManager.ActiveCoverPoint.actionScene)
		{
			MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets = 1;	//set to this for determining level enemy count for special characters

			ActionSceneCounter scene = MissionManager.ActiveCoverPoint.actionScene.GetComponent<ActionSceneCounter>();
			if (scene)
			{
				if (!MissionManager.ActiveCoverPoint.fixedActionSceneCompletions &&
					scene.setCompletionsRequiredFromMissionManager)
				{
					scene.numCompletionsRequired = MissionManager.ActiveCoverPoint.enemyCount;
					// Integer division gives up to 3 specials, one per three enemies beyond the
					// first. An enemyCount of 10 gives min(3, 9/3) = 3, 7 gives 2, and 3 gives 0.
					MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets = ZALVATIA.Math.Min(3, (scene.numCompletionsRequired - 1) / 3);
					MonoSingletonAuto<EnemyManager>.Instance.specialTargetCount = 0;
					MonoSingletonAuto<EnemyManager>.Instance.specialTargetNums = new int[MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets];

					for (int i = 0; i < MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets; )
					{
						bool breakOut = false;
						// Draws an ordinal in [3, numCompletionsRequired). The draw repeats until
						// it differs by at least 2 from every earlier pick. With 10 required,
						// values 3–9 allow picks such as 3, 5, 7, so no two specials spawn back to
						// back.
						MonoSingletonAuto<EnemyManager>.Instance.specialTargetNums[i] = UnityEngine.Random.Range(3, scene.numCompletionsRequired);
						if (i > 0)
						{
							for (int j = 0; j <= i - 1; j++)
							{
								if (ZALVATIA.Math.Abs(MonoSingletonAuto<EnemyManager>.Instance.specialTargetNums[i] - MonoSingletonAuto<EnemyManager>.Instance.specialTargetNums[j]) <= 1)
								{
									breakOut = true;
								}
							}
						}
						if (!breakOut)
						{
							i++;
						}
					}
				}
				else
				{
					// Fixed-completion covers always get one special target. The -1 start means
					// the first enemy spawned takes ordinal -1.
					MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets = 1;
					MonoSingletonAuto<EnemyManager>.Instance.specialTargetCount = -1;
				}
			}
		}
		// This runs even when there is no active cover point, in which case it adds whatever
		// coverNumSpecialTargets still holds.
		MonoSingletonAuto<MissionManager>.Instance.levelNumSpecialTargets += MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets;
	}

	//////////////////////////////////////////////////////
	public static void EnableDebugKillEnemies()
	{
	}

	//////////////////////////////////////////////////////
	public GameObject GetEnemyCommonComponents()
	{
		// Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets. When
		// several match the name, the last one found is kept, and the result is cached in the
		// field.
		if (!commonEnemyComponents)
		{
			foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
			{
				if (gameObject.name == "CommonEnemyComponents")
				{
					commonEnemyComponents = gameObject;
				}
			}
		}
		return commonEnemyComponents;
	}

	//////////////////////////////////////////////////////
	public GameObject GetShadowPlane()
	{
		// Uses the same scan as GetEnemyCommonComponents, keeping the last object named
		// "shadowplane".
		if (!shadowPlaneObject)
		{
			foreach (GameObject gameObject in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
			{
				if (gameObject.name == "shadowplane")
				{
					shadowPlaneObject = gameObject;
				}
			}
		}
		return shadowPlaneObject;
	}

	//////////////////////////////////////////////////////
	public Transform GetCivilianPrefab()
	{
		// round robin the civilian list
		if ((++MonoSingletonAuto<EnemyManager>.Instance.civilianPrefabIdx) >= MonoSingletonAuto<EnemyManager>.Instance.civilianPrefab.Count())
		{
			MonoSingletonAuto<EnemyManager>.Instance.civilianPrefabIdx = 0;
		}
		// The index is incremented before it is read, so the first call after WarmUpEnemyPrefabs
		// rewinds it to 0 returns element 1. With 3 civilians the sequence is 1, 2, 0, 1, … The
		// civilian list must be non-empty.
		return MonoSingletonAuto<EnemyManager>.Instance.civilianPrefab[MonoSingletonAuto<EnemyManager>.Instance.civilianPrefabIdx];
	}

	//////////////////////////////////////////////////////
	public void InitAssetInfo() {
		// Fills the forward map first and then derives the reverse index from the whole forward
		// map.
		foreach (EnemySkinGroup skinGroup in enemySkinGroups) {
			assetSetToAssetListMap[skinGroup.groupKey] = skinGroup.assetPaths;
		}

		// Each asset records every group that references it, once per occurrence. The reverse
		// index is what lets one loaded bundle feed several skin groups.
		foreach (KeyValuePair<string, string[]> entry in assetSetToAssetListMap) {
			foreach (string asset in entry.Value) {
				if (!assetNameToAssetSetsMap.ContainsKey(asset)) {
					assetNameToAssetSetsMap[asset] = new List<string>();
				}
				assetNameToAssetSetsMap[asset].Add(entry.Key);
			}
		}
	}

	//////////////////////////////////////////////////////
	private List<string> EnumerateEnemyAssets()
	{
		// Collects the asset paths of the skin group of each enemy definition the active mission
		// uses. Groups missing from the map are skipped, and duplicates are left for the caller to
		// remove.
		IEnumerable<EnemyDefinition> missionDefs = MissionManager.ActiveMissionInstance.AllEnemyDefs();
		List<string> enemyAssetList = new List<string>();

		CharBaseSpawn[] enemies = LevelController.Instance.GetComponentsInChildren<CharBaseSpawn>(true);
		foreach (CharBaseSpawn enemy in enemies)
		{
			// Every spawn node under the level, inactive ones too, caches its initial state before
			// the mission's assets are enumerated.
			enemy.CacheInitialState(true);
		}

		foreach (EnemyDefinition enemyDef in missionDefs)
		{
			string[] assetPaths = null;
			if (assetSetToAssetListMap.TryGetValue(enemyDef.skinGroup, out assetPaths))
			{
				enemyAssetList.AddRange(assetPaths);
			}
		}

		return enemyAssetList;
	}

	//////////////////////////////////////////////////////
	public IEnumerator UnloadEnemies_Async()
	{
		// Finishes in a single step. Afterwards enemyAssets is null, so the next LoadEnemies_Async
		// has no old blob to diff against or unload.
		if (enemyAssets != null)
		{
			enemyAssets.Unload();
		}

		enemyAssets = null;
		yield break;
	}

	public IEnumerator LoadEnemies_Async()
	{
		// The order of steps is: unload assets only the old list had, load the new blob and wait,
		// map each loaded asset to its skin groups, drop the old blob, then warm the pools. The
		// prefab dictionary is emptied first, so GetEnemyPrefab returns null for every card until
		// mapping finishes.
		List<string> newEnemyAssetList = EnumerateEnemyAssets().Distinct().ToList();
		AssetBlob newEnemyAssetBlob = new AssetBlob(newEnemyAssetList);
		enemyPrefabs = new Dictionary<string, List<Transform>>();

		if (enemyAssets != null)
		{
			List<string> oldEnemyAssetList = enemyAssets.assetNames;
			// Assets present in both the old and new lists are not unloaded here, only those the
			// new mission no longer needs.
			IEnumerable<string> unloadList = oldEnemyAssetList.Except(newEnemyAssetList);
			foreach (string name in unloadList)
			{
				AssetManager.UnloadAsset(name);
			}
		}

		// The coroutine resumes only after the new blob has finished loading, so the asset
		// references below are populated.
		yield return StartCoroutine(newEnemyAssetBlob.LoadAndYield(false));

		// Map loaded assets to the prefab sets contained within them
		foreach (AssetRef resource in newEnemyAssetBlob.AssetRefArray)
		{
			List<string> keys;
			// An asset listed by several skin groups is added to each group's prefab list, and
			// each list is created on first use.
			if (assetNameToAssetSetsMap.TryGetValue(resource.AssetPath, out keys))
			{
				foreach (string key in keys)
				{
					List<Transform> enemyTransforms = null;
					enemyPrefabs.TryGetValue(key, out enemyTransforms);
					if (enemyTransforms == null)
					{
						enemyPrefabs[key] = new List<Transform>();
					}
					enemyPrefabs[key].Add((resource.Asset as GameObject).transform);
				}
			}
		}

		// The old blob is released only after the new one is loaded and mapped.
		if (enemyAssets != null)
		{
			enemyAssets.Unload();
		}
		this.enemyAssets = newEnemyAssetBlob;

		MonoSingletonAuto<EnemyManager>.Instance.WarmUpEnemyPrefabs();

		// Compressed data is dropped only after the pools are warmed from the loaded prefabs.
		foreach (AssetRef enemyPrefabRef in enemyAssets.AssetRefArray)
		{
			enemyPrefabRef.UnloadCompressedData();
		}
	}

	//////////////////////////////////////////////////////
	public bool TimeToHitPlayer(float accuracy)
	{
		// Accumulates accuracy and reports a hit each time the total passes 100, carrying the
		// remainder forward. With an accuracy of 30, the totals run 30, 60, 90, 120 (hit, keeps
		// 20), 50, 80, 110 (hit, keeps 10), and so on. A total of exactly 100 is not a hit.
		totalAccuracy += accuracy;

		if (totalAccuracy > 100.0f)
		{
			totalAccuracy -= 100.0f;
			return true;
		}
		return false;
	}

	//////////////////////////////////////////////////////
	public static void BuildPlayerList()
	{
		// Rebuilds the lists from every enabled Player that FindObjectsOfType returns. The one
		// named exactly "MainPlayer" goes to index 0 and is handed to the camera, while other
		// non-ally players follow in enumeration order.
		MonoSingletonAuto<EnemyManager>.Instance.playerList = new List<Player>();
		MonoSingletonAuto<EnemyManager>.Instance.playerColliders = new List<Collider>();
		Player[] players = FindObjectsOfType(typeof(Player)) as Player[];
		MonoSingletonAuto<EnemyManager>.Instance.playerAllyNode = null;
		foreach (Player player in players)
		{
			if (player.PlayerEnabled)
			{
				bool isMainPlayerNode = false;
				if (player.name == "MainPlayer")
				{
					isMainPlayerNode = true;
				}
				// The name test is lowercased, so "Ally", "ALLY" and "ally" all route the player
				// to the ally slot.
				if (!player.name.ToLower().Contains("ally"))
				{
					// Keep the main player first in the list.
					if (isMainPlayerNode)
					{
						MonoSingletonAuto<EnemyManager>.Instance.playerList.Insert(0, player);
						CameraManager.SetPlayerObj(player);
					}
					else
					{
						MonoSingletonAuto<EnemyManager>.Instance.playerList.Add(player);
					}
					MonoSingletonAuto<EnemyManager>.Instance.playerColliders.AddRange(player.GetComponentsInChildren<Collider>());
				}
				else
				{
					// Ally colliders are not added here. They are appended after the loop so they
					// come after every other player's colliders.
					MonoSingletonAuto<EnemyManager>.Instance.playerAllyNode = player;
				}
			}
		}
		// Ally always comes last
		if (MonoSingletonAuto<EnemyManager>.Instance.playerAllyNode != null)
		{
			// The ally is added after the loop, so index 0 stays the main player and the ally is
			// last in both lists.
			MonoSingletonAuto<EnemyManager>.Instance.playerList.Add(MonoSingletonAuto<EnemyManager>.Instance.playerAllyNode);
			MonoSingletonAuto<EnemyManager>.Instance.playerColliders.AddRange(MonoSingletonAuto<EnemyManager>.Instance.playerAllyNode.GetComponentsInChildren<Collider>());
		}
	}

	//////////////////////////////////////////////////////
	public static List<Player> GetPlayerList()
	{
		return MonoSingletonAuto<EnemyManager>.Instance.playerList;
	}

	//////////////////////////////////////////////////////
	public static int GetPlayerCount()
	{
		return MonoSingletonAuto<EnemyManager>.Instance.playerList.Count;
	}

	//////////////////////////////////////////////////////
	public static int GetPlayerNotAllyCount()
	{
		// Subtracts one only while the ally node is a live object. BuildPlayerList puts the ally
		// in the list whenever it records one, so this count excludes it.
		if ( MonoSingletonAuto<EnemyManager>.Instance.playerAllyNode)
		{
			return MonoSingletonAuto<EnemyManager>.Instance.playerList.Count - 1;
		}
		return MonoSingletonAuto<EnemyManager>.Instance.playerList.Count;
	}

	//////////////////////////////////////////////////////
	public static Player GetMainPlayer()
	{
		// Index 0 is the player named "MainPlayer" when one was found. Otherwise it is simply the
		// first other enabled player.
		if (MonoSingletonAuto<EnemyManager>.Instance.playerList.Count > 0)
		{
			return MonoSingletonAuto<EnemyManager>.Instance.playerList[0];
		}
		else
		{
			return null;
		}
	}

	//////////////////////////////////////////////////////
	public static float GetMainPlayerHealth()
	{
		Player player = GetMainPlayer();
		if (!player)
		{
			return 0.0f;
		}
		return player.GetCurrentPlayerHealth();
	}

	//////////////////////////////////////////////////////
	public static float GetMainPlayerHealthPercent()
	{
		Player player = GetMainPlayer();
		if (!player)
		{
			return 0.0f;
		}
		// Current health as a percentage of maximum. For example, 30 of 120 gives 25.
		return 100.0f * player.GetCurrentPlayerHealth() / player.GetMaxPlayerHealth();
	}

	//////////////////////////////////////////////////////
	public static List<Collider> GetPlayerColliders()
	{
		return MonoSingletonAuto<EnemyManager>.Instance.playerColliders;
	}

	//////////////////////////////////////////////////////
	public void UpdateTargetWithinAngle(ref GameObject target, Transform gun, float cosLimit)
	{
		// Keeps the current target if it can be hit. Otherwise, or on a 1-in-4 roll (Range(0, 4)
		// returns 0–3), it re-picks among living, non-inactive players inside the gun's cone.
		Player newTarget = null;

		// Current target valid
		if (target)
		{
			newTarget = target.GetComponent<Player>();
			if (newTarget && !newTarget.CanBeHit(false))
			{
				newTarget = null;
			}
		}

		// If we're to change the target, retry up to three times if it's hidden
		if (!newTarget || UnityEngine.Random.Range(0, 4) == 0)
		{
			// Reservoir selection: the k-th accepted candidate replaces the choice with
			// probability 1/k, so every accepted candidate is equally likely. The first in-cone
			// player is accepted unconditionally, later unseen ones only on a 1-in-4 roll.
			int count = 0;
			foreach (Player player in playerList)
			{
				if (player && !player.IsDead() && !player.inactiveAtCover)
				{
					Vector3 target2Gun = player.GetHeadPos();
					target2Gun -= gun.position;
					// A player is inside the cone when the cosine between the gun's forward and
					// the direction to the head exceeds cosLimit. A cosLimit of 0.5 allows players
					// within 60° of the barrel.
					float dot = Vector3.Dot(gun.forward, target2Gun.normalized);
					if (dot > cosLimit)
					{
						// Prefer seen players, but if we rejected a player
						// for being unseen, there's a 1/4 chance we'll switch
						// to an unseen target anyway
						if (count == 0 || player.CanBeHit(false) || UnityEngine.Random.Range(0, 4) == 0)
						{
							++count;
							// The first accepted candidate passes Range(0, 1) == 0, so it always
							// replaces a current target carried in from above. The old target
							// survives a re-pick only when no player qualifies.
							if (UnityEngine.Random.Range(0, count) == 0)
							{
								newTarget = player;
							}
						}
					}
				}
			}

			// Set the target; with no good target, leave it the same as before
			if (newTarget)
			{
				// When nothing is chosen, the caller's reference is left untouched, including a
				// target that can no longer be hit.
				target = newTarget.gameObject;
			}
		}
	}

	//////////////////////////////////////////////////////
	public Transform GetEnemyPrefab(EnemyCard card)
	{
		// Resolves card name → definition → skin group → a random loaded prefab. Any missing step
		// gives null. Unlike EnemyDefinition, there is no fallback to the first definition.
		EnemyDefinition enemyDef;
		if (!enemyNameToDefinitionMap.TryGetValue(card.name, out enemyDef))
		{
			return null;
		}

		List<Transform> prefabs;
		if (!enemyPrefabs.TryGetValue(enemyDef.skinGroup, out prefabs))
		{
			return null;
		}
		
		if (prefabs.Count == 0)
		{
			return null;
		}
		return prefabs.GetRandom();
	}

	//////////////////////////////////////////////////////
	public static Transform SpawnEnemyWeapon(EnemyCard enemyCard)
	{
		// Builds a weapon from the card's weapon ID with a character mask of 0 and applies the
		// card's damage string through SetWeaponDPS.
		WeaponDatabase.WeaponInstance instance = WeaponDatabase.CreateWeaponInstance(enemyCard.weaponID);
		GameObject enemyWeapon = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(instance, Weapon.OwnerType.Enemy, 0);
		SetWeaponDPS(enemyWeapon, UnityEngine.Random.Range(enemyCard.DPSMin, enemyCard.DPSMin), enemyCard.damageWeaponString);
		return enemyWeapon.transform;
	}

	//////////////////////////////////////////////////////
	public static bool SpawnEnemy(EnemyBaseSpawn spawnPoint)
	{
		// Each refusal below appends its own "|!#n|" code to enemyInfo, so the debug line shows
		// which gate stopped a spawn.
		MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("EMSp '" + spawnPoint.name + "'");

		// Check if we want to spawn a player, a PvP enemy spawn point,
		// and the camera is already in move to cover, then, it would be
		// best if we don't spawn the player yet.
		if (spawnPoint.isPVP && CameraManager.GetCameraMode() == CameraManager.CameraMode.MoveToCoverPoint)
		{
			// A PvP spawn is held back while the camera is moving to a cover point.
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#1");
			return false;
		}

		// Check if we actually can spawn an enemy:
		if (spawnPoint.ForceSpawn() == false)
		{
			// Forced spawns skip the active-enemy caps but still wait out the shared 0.1 s
			// timeout.
			if (CanActivateNewEnemy() == false)	// Limit reached?
			{
				MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#2|");
				return false;
			}
		}
		else
		{
			if (MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout > 0.0f)
			{
				MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#3|");
				return false;
			}
		}

		float ai_action_weight = 1.0f;

		// [SpawnCard] This is the point where we create a card, whether that be from the DECK from PVP or a test card.

		EnemyCard enemyCard = null;

		// The card is only pulled here. It is consumed at the end, and only for PvP spawn points,
		// so an early return leaves the deck unchanged.
		string pvpDeckPulled = spawnPoint.enemyDeck;

		// Now we are forced to use an enemy deck to spawn enemies, the deck
		// is pulled here, and consumed later when it is safe to do so.
		enemyCard = MissionManager.ActiveMissionInstance.PullEnemyCard(pvpDeckPulled);

		// If there are no decks available to spawn, we should not spawn yet.
		if (enemyCard == null)
		{
			// An empty deck refuses the spawn without touching the timeout, so the next call can
			// retry at once.
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#4|");
			return false;
		}

		if (enemyCard.aiType.Trim() != String.Empty)
		{
			// An existing "PRESET:" entry is replaced wholesale, otherwise the preset is prefixed.
			// For example, "PRESET:blue cover" becomes "PRESET:sniper", and "cover" becomes
			// "PRESET:sniper cover". The rewrite is stored on the spawn point before the trigger
			// check, so it remains even if that check refuses the spawn.
			string aiType = enemyCard.aiType.ToLower();

			// EPP-1905: AI Action Distribution

			// Default AI Action trigger, since the group is not possible to play,
			// give them a "Blue Group" instead.
			if (spawnPoint.aiActions.Contains("PRESET:"))
			{
				// Overwrite the Default AI Action
				spawnPoint.aiActions = "PRESET:" + aiType;
			}
			else
			{
				// Insert the AI Type Action
				spawnPoint.aiActions = "PRESET:" + aiType + " " + spawnPoint.aiActions;
			}

			// Check for our AI Action:
			if (MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.CheckForAvailablePVPTrigger(aiType) == false)
			{
				// No free AI trigger for this type refuses the spawn. The card stays in the deck
				// because consumption happens only at the end.
				MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#5|");
				return false;
			}
		}

		// apend the append data for this thing.
		if (enemyCard.aiModifier.Trim() != String.Empty)
		{
			// Modifiers are written with '>' and turned into ':' here. For example, "hp>2" appends
			// " hp:2" to whatever action string the spawn point already holds.
			spawnPoint.aiActions = spawnPoint.aiActions + " " + enemyCard.aiModifier.Replace('>', ':');
		}

		if (enemyCard == null)
		{
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#6|");
			return false;
		}

		// The prefab lookup must succeed even for the final-boss card, which builds its character
		// separately below.
		Transform enemyPrefab = MonoSingletonAuto<EnemyManager>.Instance.GetEnemyPrefab(enemyCard);
		if (enemyPrefab == null)
		{
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#7|");
			return false;
		}

		GameObject enemyOb = null;

		// Instantiate some stuff for the pvp case:
		if (enemyCard.aiType == "pvpfinalboss")
		{
			// Just build manually here - call instantiate on the prefab:
			string bodyType = MonoSingletonAuto<PlayerManager>.Instance.ValidateBodyType(MissionManager.ActiveMissionInstance.pvpOpponentBodyType);
			// The final boss is a crafted character built from the opponent's validated body type,
			// not the card's prefab.
			GameObject newPrefab = MonoSingletonAuto<PlayerManager>.Instance.CraftCharacterPrefab(CraftCharacterContext.Opponent, bodyType);
			// Now continue on to make an object using this function below:
			enemyOb = MonoSingletonAuto<PlayerManager>.Instance.CreateCraftCharacterObject(CraftCharacterContext.Opponent, newPrefab, bodyType, true, true);

			// [COOP CONSISTENCY]
			if (spawnPoint != null && spawnPoint.transform != null)
			{
				// The crafted object is positioned after creation to match the spawn point.
				enemyOb.transform.position = spawnPoint.transform.position;
				// Using localRotation as that is the one that is downloaded to the objects after instantiation.
				enemyOb.transform.localRotation = spawnPoint.transform.rotation;
			}
		}
		else
		{
			// Original for everything else
			if (enemyPrefab.gameObject.GetComponent<PoolObject>())
			{
				// Prefabs with a PoolObject come from the object pool. Others are instantiated
				// fresh.
				enemyOb = SceneManager.ObjectPools.Instantiate(enemyPrefab.gameObject, spawnPoint.transform.position, spawnPoint.transform.rotation);
			}
			else
			{
				enemyOb = Instantiate(enemyPrefab.gameObject, spawnPoint.transform.position, spawnPoint.transform.rotation) as GameObject;
			}
		}

		if (enemyOb == null)
		{
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#8|");
			return false;
		}

		// The weapon's anim-set name is passed to SetupCharacterControllers for the AIBrain. It
		// stays empty for unarmed spawn points and weapon ID 0.
		string strWeapType = string.Empty;
		if (!spawnPoint.DefaultIsUnarmed())
		{
			if (enemyCard.weaponID != 0)
			{
				WeaponDatabase.WeaponDBItem weapon = WeaponDatabase.GetWeaponByID(enemyCard.weaponID);
				ArmedCharBaseSpawn.AnimSet weaponAnimSet = AnimSetFromAnimType(weapon.animType);
				strWeapType = weaponAnimSet.ToString();
			}
		}

		Transform enemy = enemyOb.transform;

		// add the new enemy to the scene enemy partition

		SceneManager.AddToPartition(enemy, PartitionID.Enemy);

		// The spawn point holds the enemy before any later check can fail, so CleanupSpawnFailure
		// can find and remove it.
		spawnPoint.enemy = enemy.transform;

		SetupCharacterControllers(enemy, spawnPoint, strWeapType, enemyCard);

		// Every failure from here on returns the object through CleanupSpawnFailure, which also
		// resets the spawn timeout.
		CharController charController = enemy.gameObject.GetComponent<CharController>();
		if( charController == null )
		{
			CleanupSpawnFailure(spawnPoint);
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#9|");
			return false;
		}

		// For PVP Final Boss, he has crowns that need to be displayed
		if (enemyCard.aiType == "pvpfinalboss")
		{
			bool cartelOn = MissionManager.ActiveMissionInstance.pvpHaloPersonal.IsInTheFuture();
			bool personalOn = MissionManager.ActiveMissionInstance.pvpHaloCartel.IsInTheFuture();
			// show or hide all crowns:
			charController.DoMaintainCrowns(cartelOn, personalOn);
		}

		charController.SetSpawnNode(spawnPoint);

		// The card's receive-damage string, which is extended below for PvP stages before being
		// stored on the controller and colliders.
		string damageReceiveString = enemyCard.damageReceiveString;

		// PVP - Double the enemies resistance from crew as well.
		if (MonoSingletonAuto<PVPManager>.Instance.IsPVPStage(MissionManager.ActiveMissionInstance.missionUID))
		{
			string[] stringSeperator = {"_ON"};
			// Each "_ON" section gains a "pvp_ON" twin. For example, "fire_ON ice_ON" splits into
			// "fire" and " ice", which gives "fire_ON ice_ON firepvp_ON  icepvp_ON pvp_ON".
			string[] toDouble = damageReceiveString.Split(stringSeperator,StringSplitOptions.RemoveEmptyEntries);
			foreach (var section in toDouble)
			{
				damageReceiveString += " " + section + "pvp_ON";
			}
			// Passing in that the player attack came from another player, and not an enemy.
			damageReceiveString += " pvp_ON";
		}

		EnemyBaseController eController = charController as EnemyBaseController;
		if (eController)
		{
			// Prefab names containing "SUIT_B" match the B-series entries of enemyPrefabBias.
			if( enemyPrefab.name.Contains("SUIT_B") )
			{
				eController.SetFemale();
			}

			// Cache the spawn node today's enemy was cached at, for later.
			spawnPoint.enemyController = eController;

			// Aggression is a percentage capped at 1. A value of 150 gives 1.0 and 40 gives 0.4;
			// there is no lower clamp.
			eController.aggression = ZALVATIA.Math.Min(enemyCard.aggression / 100.0f, 1.0f);
			eController.CharMask = enemyCard.characterMask;
			eController.damageReceiveString = damageReceiveString;
		}
		else
		{
			CleanupSpawnFailure(spawnPoint);
			MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|!#10|");
			return false;
		}

		//  both eController && charController are valid, just do the registration here.
		SetupCharacterComponents(enemy.gameObject, ai_action_weight, enemyCard, damageReceiveString);
		// The special-target ordinal advances once per successful non-boss spawn. That keeps the
		// ordinals picked in OnNewCoverPoint aligned with the order enemies actually appear.
		MonoSingletonAuto<EnemyManager>.Instance.SetSpecialTarget(charController);
		MonoSingletonAuto<EnemyManager>.Instance.SetEventSpecialTarget(charController);

		// Maximum health is the card's HPMax modified by meta abilities using the enemy's damage
		// handlers. The first handler is also stored on the controller.
		Health health = enemy.GetComponent<Health>();
		if (health)
		{
			DamageHandlerCarrier[] damageHandlerSources = enemy.gameObject.GetComponentsInChildren<DamageHandlerCarrier>();

			if (damageHandlerSources.Length > 0 )
			{
				charController.damageHandlerRef = damageHandlerSources[0].damageHandler;
			}

			float fullHp = MetaAbilityManager.Instance.ModifyStat(enemyCard.HPMax, "EnemyHealth", true, null, damageHandlerSources);
			health.SetFullHealth(fullHp, fullHp);
			health.ClearDeathEvents();
		}

		// Spawning done: fade in

		spawnPoint.fadeInTime = 0.1f;

		// Skinned meshes skip light probes and received shadows. They cast shadows only on
		// hardware at or above a set device tier.
		SkinnedMeshRenderer[] renderers = enemy.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach (Renderer renderer in renderers)
		{
			renderer.useLightProbes = false;
			renderer.castShadows = MonoSingletonAuto<DeviceSettings>.Instance.hardware.IsAtLeast(Hardware.iDevice.iPhone5);
			renderer.receiveShadows = false;
		}

		CharacterShadowPlaneUpdate shadowPlane = enemy.GetComponentInChildren<CharacterShadowPlaneUpdate>();

		// When the spawn point wants a shadow and the hardware tier allows it, an existing shadow
		// plane is reused or the common one is cloned under the enemy. Otherwise any shadow plane
		// on the prefab is destroyed.
		if (spawnPoint.hasShadow && MonoSingletonAuto<DeviceSettings>.Instance.hardware.IsAtLeast(Hardware.iDevice.iPad2))
		{
			// Override spawned shadow with our simpler shadow plane
			GameObject newShadow = null;

			if (!shadowPlane)
			{
				GameObject commonShadowPlane = MonoSingletonAuto<EnemyManager>.Instance.GetShadowPlane();
				if (commonShadowPlane)
				{
					newShadow = Instantiate(commonShadowPlane) as GameObject;
					newShadow.transform.parent = spawnPoint.enemy;
				}
			}
			else
			{
				newShadow = shadowPlane.gameObject;
			}

			if (newShadow)
			{
				newShadow.SetActive(true);
				spawnPoint.enemyController.CreateShadow(newShadow);
			}
		}
		else
		{
			if (shadowPlane)
			{
				Destroy(shadowPlane.gameObject);
			}
		}

		// Root motion moves the enemy from its animation clips.
		Animator anim = enemy.GetComponent<Animator>();
		if (anim)
		{
			anim.applyRootMotion = true;
		}

		enemy.gameObject.SetActive(true);

		// Set the anim controller weapon type and attach the weapon prefab to the enemy. AFTER the enemy itself is enabled
		ArmedCharBaseSpawn.AnimSet animSet = ArmedCharBaseSpawn.AnimSet.Unarmed;
		AnimOverride animOverride = AnimOverride.None;
		// Weapons are set up only for armed spawn points. With weapon ID 0 the anim set stays
		// Unarmed and the override stays None.
		if (!spawnPoint.DefaultIsUnarmed())
		{
			float enemyDPSMin = enemyCard.DPSMin;
			float enemyDPSMax = enemyCard.DPSMax;

			WeaponDatabase.WeaponInstance instance = null;
			int weaponID = enemyCard.weaponID;
			if (weaponID != 0)
			{
				instance = WeaponDatabase.CreateWeaponInstance(weaponID);
				// The primary weapon's externalID names the partner weapon that dual-wield setups
				// use.
				int secondaryWeaponID = instance.externalID;
				GameObject enemyWeapon = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(instance, Weapon.OwnerType.Enemy, charController.GetCharacterTypeMask());
				animSet = AnimSetFromAnimType(instance.animType);
				animOverride = AnimOverrideFromAnimType(instance.animType);
				eController.SetWeapon(enemyWeapon.transform);

				if (WeaponDatabase.IsDualWield(secondaryWeaponID))
				{
					animSet = ArmedCharBaseSpawn.AnimSet.DualWield;
					WeaponDatabase.WeaponInstance instance2 = WeaponDatabase.CreateWeaponInstance(secondaryWeaponID);
					GameObject secondaryWeapon = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(instance2, Weapon.OwnerType.Enemy, charController.GetCharacterTypeMask());
					eController.SetWeapon2(secondaryWeapon.transform);
					// A dual-wield pair splits the damage evenly. A card DPSMin of 40 gives 20 per
					// gun, and with no card DPS each gun gets half its bulletAttack.
					if (enemyDPSMin > 0.0f)
					{
						SetWeaponDPS(enemyWeapon, enemyDPSMin / 2.0f, enemyCard.damageWeaponString);
						SetWeaponDPS(secondaryWeapon, enemyDPSMin / 2.0f, enemyCard.damageWeaponString);
					}
					else
					{
						SetWeaponDPS(enemyWeapon, (float)instance.bulletAttack / 2.0f, enemyCard.damageWeaponString);
						SetWeaponDPS(secondaryWeapon, (float)instance.bulletAttack / 2.0f, enemyCard.damageWeaponString);
					}
				}
				else
				{
					if (enemyDPSMin > 0.0f)
					{
						SetWeaponDPS(enemyWeapon, enemyDPSMin, enemyCard.damageWeaponString);
					}
					else
					{
						SetWeaponDPS(enemyWeapon, instance.bulletAttack, enemyCard.damageWeaponString);
					}
				}

				Renderer[] renderers2 = enemyWeapon.GetComponentsInChildren<Renderer>(true);
				foreach (Renderer renderer in renderers2)
				{
					renderer.castShadows = false;
					renderer.receiveShadows = false;
				}
			}

			int secondaryWeaponID2 = enemyCard.secondaryWeaponID;
			// Grenade-capable enemies resolve their secondary weapon through the controller.
			// Others set up the card's secondary weapon directly.
			if (eController.CanUseGrenades())
			{
				secondaryWeaponID2 = eController.GetSecondaryWeaponID(secondaryWeaponID2);
				if (secondaryWeaponID2 != 0)
				{
					WeaponDatabase.WeaponInstance grenadeInstance = WeaponDatabase.CreateWeaponInstance(secondaryWeaponID2);
					// A grenade entry with no prefab path borrows the primary weapon's path when
					// there is one.
					if (grenadeInstance.prefabPath == string.Empty && instance != null)
					{
						grenadeInstance.prefabPath = instance.prefabPath;
					}
					GameObject enemyGrenade = MonoSingletonAuto<WeaponManager>.Instance.CreateWeapon(grenadeInstance, Weapon.OwnerType.Enemy, 0);
					eController.grenadeWeapon = enemyGrenade.transform;
					eController.grenadeWeaponProjectile = enemyGrenade.GetComponent<WeaponProjectile>();
					if (eController.grenadeWeaponProjectile != null)
					{
						eController.grenadeWeaponProjectile.BindWeaponDB(grenadeInstance);
					}

					WeaponDatabase.WeaponDBItem thrownGrenade = WeaponDatabase.GetWeaponByID(secondaryWeaponID2);
					if (thrownGrenade != null)
					{
						eController.grenadeWeaponIsThrown = thrownGrenade.type == WeaponDatabase.WeaponType.ThrownGrenade;
					}

					// The grenade is attached to a prop bone and its meshes are hidden, so it has
					// a transform to throw from without being drawn in the hand.
					eController.AttachWeaponToPropBone(2, eController.grenadeWeapon);

					// The grenade is attached to the hand but its model is not rendered.
					MeshRenderer[] grenadeRenderers = enemyGrenade.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer r in grenadeRenderers)
					{
						r.enabled = false;
					}

					// Grenade damage uses the card's DPSMax when positive. Otherwise it takes the
					// primary weapon's bulletAttack, or the grenade's own when there is no
					// primary.
					if (enemyDPSMax > 0.0f)
					{
						SetWeaponDPS(enemyGrenade, enemyDPSMax, enemyCard.damageWeaponString);
					}
					else
					{
						SetWeaponDPS(enemyGrenade, instance != null ? instance.bulletAttack : grenadeInstance.bulletAttack, enemyCard.damageWeaponString);
					}
				}
			}
			else
			{
				eController.SetupSecondaryWeapon(enemyCard);
			}
			eController.PostWeaponSetup();
		}

		// These run for unarmed spawns too, which is what resets a reused object to the Unarmed
		// set and no override.
		eController.SetAnimSet(animSet);
		eController.SetAnimOverride(animOverride);

		if (eController.aiBrain)
		{
			eController.aiBrain.PostWeaponAdd();
		}

		// A successful spawn claims the shared 0.1 s slot.
		MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout = 0.1f;

		// EPP-1131
		if (spawnPoint.isPVP &&
			enemyCard != null)
		{
			// Only PvP spawn points consume the pulled card from their deck.
			MissionManager.ActiveMissionInstance.ConsumeCard(pvpDeckPulled, enemyCard);
		}

		MonoSingletonAuto<EnemyManager>.Instance.enemyInfo.Append("|EMSp OK|");

		return true;
	}

	/// <summary>
	/// Returns the half-built enemy through the object pool, clears the spawn point's reference and
	/// claims the 0.1 s slot. It does nothing when no enemy was attached.
	/// </summary>
	private static void CleanupSpawnFailure(EnemyBaseSpawn spawnPoint)
	{
		if (spawnPoint.enemy != null)
		{
			SceneManager.ObjectPools.Destroy(spawnPoint.enemy.gameObject);
			spawnPoint.enemy = null;
			MonoSingletonAuto<EnemyManager>.Instance.newEnemyTimeout = 0.1f;
		}
	}

	//////////////////////////////////////////////////////
	public static void SetupCharacterControllers(Transform enemyOb, CharBaseSpawn spawnPoint, string animSetString, EnemyCard enemyCard)
	{
		// The Animator may sit on the root or on a child. The later brain setup assumes one was
		// found.
		CharBaseSpawn bSpawn = spawnPoint.GetComponent<CharBaseSpawn>();
		Animator anim = enemyOb.GetComponent<Animator>();
		if (!anim)
		{
			anim = enemyOb.GetComponentInChildren<Animator>();
		}

		// Don't override AIBrain setup of animator components
		if (!bSpawn.useAIBrain)
		{
			// Spawn points using an AIBrain let the brain set the animator controller itself.
			anim.runtimeAnimatorController = MonoSingletonAuto<EnemyManager>.Instance.GetAnimatorController(bSpawn);
		}

		CharController charController = enemyOb.gameObject.GetComponent<CharController>();
		if (!charController)
		{
			// Objects without any CharController get an EnemyBaseController, which the re-fetch
			// below then picks up.
			enemyOb.gameObject.AddComponent<EnemyBaseController>();
		}

		CharacterController characterController = enemyOb.gameObject.GetComponent<CharacterController>();
		if (characterController)
		{
			characterController = enemyOb.gameObject.AddComponent<CharacterController>();
		}

		charController = enemyOb.gameObject.GetComponent<CharController>();

		if(charController is EnemyBaseController)
		{
			EnemyBaseController enemyBaseController = charController as EnemyBaseController;
			if(enemyBaseController)
				enemyBaseController.aggression = enemyCard.aggression / 100.0f;
		}

		if (bSpawn.useAIBrain)
		{
			// The brain is reset and bound to its owner before the card, archetype name and spawn
			// node are assigned, so those values are not wiped by the reset.
			AIBrain aiBrain = Helper.GetOrAddComponent<AIBrain>(enemyOb.gameObject);
			if (aiBrain != null)
			{
				aiBrain.Reset();
				aiBrain.SetupOwnerInfo();
				aiBrain.archetypeName = enemyCard.name + enemyCard.equipment;
				aiBrain.enemyCard = enemyCard;
				aiBrain.spawnNode = spawnPoint;
				if (charController != null)
				{
					charController.aiBrain = aiBrain;
					charController.SetSpawnNode(spawnPoint);	// so boss flag get set
				}

				// this called from AIBrain::onAwake because the anim controller weapontypeis set in SetAnimController() called from here
				aiBrain.SetAnimControllerWeaponType(animSetString);
				// The weapon-type string must already be set when the animator controller is
				// applied, as the comment above says.
				aiBrain.SetAnimController(bSpawn.AnimController);
				aiBrain.SetAIActionFromSpawnNode();
				aiBrain.debugBrainActions = bSpawn.displayBrainDebug;
			}
		}
		else
		{
			// When the spawn point opts out of brains, a brain already on the object is destroyed.
			AIBrain aiBrain = enemyOb.gameObject.GetComponent<AIBrain>();
			if (aiBrain)
			{
				GameObject.Destroy(aiBrain);
			}
		}
		if (charController != null)
		{
			// The boss flag follows the spawn point on every setup, whether or not a brain is
			// used.
			charController.SetIsBoss(bSpawn.isBoss);
		}
	}

	//////////////////////////////////////////////////////
	public static void SetWeaponDPS(GameObject weapon, float DPS, string deckWeaponStringAppend = "")
	{
		// [Weapon Damage Parse] 
		//
		// Parse Here | We use 2 strings to parse for damages. We could use more to get more complicated.
		WeaponProjectile weaponProj = weapon.GetComponent<WeaponProjectile>();
		// Builds a damage string for the weapon and has its attack handler parse it. Weapons
		// without a WeaponProjectile or a bound database instance are left unchanged, and a
		// missing handler is created first.
		if (weaponProj != null && weaponProj.WeaponDBInstance != null)
		{
			if (weaponProj.attackDamageHandler == null)
			{
				weaponProj.attackDamageHandler = new DamageHandler();
			}

			if (weaponProj.attackDamageHandler != null)
			{
				// Damage Strings
				string damageString;

				// Explosive ammo types give "EXPLOSIVE=<dps> explosive_ON", and everything else
				// gives "BASE=<dps>". For example, DPS 12 on a rifle with deck string "crit_ON"
				// gives "BASE=12 crit_ON" before meta abilities adjust it.
				float incomingDamage = DPS;
				// Weapon type Test
				if (weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.RPG
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.TNT
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.GrenadeFrag
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.ClusterGrenade
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.GrenadeLaunched
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Mine
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Pipebomb
					|| weaponProj.WeaponDBInstance.ammoType == WeaponDatabase.AmmoType.Molotov
					)
				{
					damageString = "EXPLOSIVE=" + incomingDamage + " explosive_ON";
				}
				else
				{
					// Still default to BASE, and overwrite on explosive.
					damageString = "BASE=" + incomingDamage;
				}

				// Add in the string from the deck
				if (deckWeaponStringAppend != string.Empty)
				{
					damageString += " " + deckWeaponStringAppend;
				}

				// Meta abilities may rewrite the whole string before it is parsed.
				damageString = MetaAbilityManager.Instance.ModifyEnemyDamageString(damageString, weaponProj);
				
				weaponProj.attackDamageHandler.ParseAttacker(damageString, weaponProj.WeaponDBInstance);
				weaponProj.attackDamageHandler.ParseConditionStrings();
			}
		}
	}


	//////////////////////////////////////////////////////
	public bool IsSpecialEventTarget(CharBaseSpawn spawnNode)
	{
		return (spawnNode.eventSpecialTarget);
	}

	//////////////////////////////////////////////////////
	public void SetEventSpecialTarget(CharController charController)
	{
		// A spawn node flagged as an event special, or the debug force option, makes the enemy
		// special and sets the node's respawnCount to 1. Controllers with no spawn node are
		// explicitly set to None.
		if (charController.spawnNode != null)
		{
			if (charController.spawnNode.eventSpecialTarget
				|| HUD_DebugOptions.Instance.forceSpecialEnemiesOn
				)
			{
				// Counted per spawn, so a node that respawns its enemy adds to the level count
				// each time.
				numberEventSpecialsSpawned++;

				CharController.EventSpecialTarget st = CharController.EventSpecialTarget.Special;

				charController.InitEventSpecialTarget(st);
				charController.spawnNode.respawnCount = 1.0f;
			}
			return;
		}
		charController.InitEventSpecialTarget(CharController.EventSpecialTarget.None);
	}

	//////////////////////////////////////////////////////
	public void SetSpecialTarget(CharController charController)
	{
		// Bosses and event specials are always special targets. Any other enemy is special only
		// when its spawn ordinal matches a pick. For example, picks {3, 5, 7} mark the 4th, 6th
		// and 8th such spawns, counting from ordinal 0.
		if (charController.IsBoss() || charController.eventSpecialTarget == CharController.EventSpecialTarget.Special)
		{
			charController.InitSpecialTarget(true);
		}
		else
		{
			charController.InitSpecialTarget(false);

			// The loop stops at coverNumSpecialTargets and also checks the array length, so a
			// short or missing array simply matches nothing.
			for (int i = 0; i < MonoSingletonAuto<MissionManager>.Instance.coverNumSpecialTargets; i++)
			{
				if (specialTargetNums != null && specialTargetNums.Count() > i && specialTargetNums[i] == specialTargetCount)
				{
					charController.InitSpecialTarget(true);
				}
			}

			// Only non-boss, non-event-special spawns advance the ordinal.
			specialTargetCount++;
		}
	}

	//////////////////////////////////////////////////////
	private static ArmedCharBaseSpawn.AnimSet AnimSetFromAnimType(string type)
	{
		// Weapon anim types map onto the armed anim sets. RPG and Minigun share Heavy, and
		// unlisted strings fall to MachineGun.
		switch (type)
		{
		case "Regular": return ArmedCharBaseSpawn.AnimSet.MachineGun;
		case "Pistol": return ArmedCharBaseSpawn.AnimSet.HandGun;
		case "DualWield": return ArmedCharBaseSpawn.AnimSet.DualWield;
		case "RPG": return ArmedCharBaseSpawn.AnimSet.Heavy;
		case "Minigun": return ArmedCharBaseSpawn.AnimSet.Heavy;
		default: return ArmedCharBaseSpawn.AnimSet.MachineGun;
		}
	}

	//////////////////////////////////////////////////////
	private static AnimOverride AnimOverrideFromAnimType(string type)
	{
		// Only "Melee_DoubleHanded" yields an override. Every other type, listed or not, gives
		// None.
		switch (type)
		{
			case "Regular":				return AnimOverride.None;
			case "Pistol":				return AnimOverride.None;
			case "DualWield":			return AnimOverride.None;
			case "RPG":					return AnimOverride.None;
			case "Minigun":				return AnimOverride.None;
			case "Melee_SingleHanded":	return AnimOverride.None;	// Animations exist for one-handed.
			case "Melee_DoubleHanded":	return AnimOverride.MeleeTwoHanded;
		default:						return AnimOverride.None;
		}
	}

	//////////////////////////////////////////////////////
	public static void SetupCharacterColliders(GameObject gameObject, GameObject sourceCollisionObject, int layer, float armour, WeaponDatabase.WeaponType weapType, string receiveDamageString, DamageHandler damageHandler)
	{
		// Copies collision components from the source setup onto the character with the given
		// armour, weapon type, damage string and handler. A null source logs an error, and a
		// source without a CharacterColliderSetup does nothing.
		if (sourceCollisionObject == null)
		{
			Debug.LogError("Failed to find source collision object - this character will have no collision");
		}
		else
		{
			CharacterColliderSetup ccs = sourceCollisionObject.GetComponent<CharacterColliderSetup>();
			if (ccs)
			{
				// refactored the layer's code so we could reset it again elsewhere if need be
				ccs.CopyCollisionComponentsToCharacter(gameObject, armour, true, weapType, receiveDamageString, damageHandler);
			}
		}
	}

	//////////////////////////////////////////////////////
	public static void SetupCharacterComponents(GameObject gameObject, float scale, EnemyCard card, string damageString)
	{
		GameObject sourceCollisionObject = null;

		bool isLowImpact = true;
		if (SectionController.ValidInstance())
		{
			isLowImpact = false;
		}

		// find source collision setup
		CharacterColliderSets colliderSets = gameObject.GetComponentInChildren<CharacterColliderSets>();
		// Prefabs without collider sets fall back to the shared setup held by AIBrainManager.
		if (colliderSets)
		{
			CharacterColliderSetup collsionSetup = isLowImpact ? colliderSets.collidersHigh : colliderSets.collidersLow;

			if (collsionSetup != null)
			{
				sourceCollisionObject = collsionSetup.gameObject;
			}
		}
		else
		{
			// use the fallback prefab

			sourceCollisionObject = AIBrainManager.Instance.ccsFallback.gameObject;
		}

		// The weapon type stays Undefined when the card's weapon ID is negative or not in the
		// database.
		WeaponDatabase.WeaponType weapType = WeaponDatabase.WeaponType.Undefined;
		if (card.weaponID >= 0)
		{
			WeaponDatabase.WeaponDBItem weapon = WeaponDatabase.GetWeaponByID(card.weaponID);
			if (weapon != null)
			{
				weapType = weapon.type;
			}
		}

		DamageHandler damageHandler = new DamageHandler();

		// The same DamageHandler passed into the armour modifier is handed on to the colliders.
		float armour = MetaAbilityManager.Instance.ModifyStat(card.armour, "EnemyArmour", true, damageHandler);
		SetupCharacterColliders(gameObject, sourceCollisionObject, 9 /*character*/, armour, weapType, damageString, damageHandler);

		SetupHealthBar(gameObject, scale);

		// The rigidbody is kinematic, so physics forces do not move it. Freezing X and Z rotation
		// keeps the enemy upright.
		Rigidbody rigidbody = gameObject.GetComponent<Rigidbody>();
		if (!rigidbody)
		{
			rigidbody = gameObject.AddComponent<Rigidbody>();
		}
		if (rigidbody)
		{
			rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			rigidbody.isKinematic = true;
			rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		}
		// Every descendant, inactive ones included, is moved to layer 9, the character layer named
		// in the collider call above.
		foreach (Transform gO in gameObject.GetComponentsInChildren<Transform>(true))
		{
			gO.gameObject.layer = 9;
		}
	}

	//////////////////////////////////////////////////////
	public static void SetupHealthBar(GameObject gameObject, float scale)
	{
		// Copies offset, shield HUD prefab and starting health from the Health on the common enemy
		// components object, which must exist and carry a Health. SpawnEnemy passes a scale of 1.
		GameObject commonEnemyComps = MonoSingletonAuto<EnemyManager>.Instance.GetEnemyCommonComponents();
		Health health = gameObject.GetComponent<Health>();
		if (!health)
		{
			health = gameObject.AddComponent<Health>();
		}
		if (health)
		{
			Health healthTemplate = commonEnemyComps.GetComponent<Health>();
			health.offset = healthTemplate.offset;
			health.shieldHUDPrefab = healthTemplate.shieldHUDPrefab;
			health.health = healthTemplate.health;
			health.healthBarScale = scale;
		}
	}

	//////////////////////////////////////////////////////
	public static void RecreateTargetHUD(CharController character)
	{
		// A stored HUD is treated as stale when its HUD_3DEnemyTarget component is missing,
		// belongs to another object, or is dying. A fresh HUD is then created only for event
		// specials.
		GameObject targetHUD = character.targetHUD;
		// check if still valid and not killed
		if (targetHUD)
		{
			HUD_3DEnemyTarget et = targetHUD.GetComponent<HUD_3DEnemyTarget>();
			if (!et || et.ownerEnemy != character.gameObject || et.dying)
			{
				character.targetHUD = null;
			}
		}

		if (character.targetHUD == null)
		{
			if (character.eventSpecialTarget == CharController.EventSpecialTarget.Special)
			{
				CreateSpecialEventTargetHUD(character.gameObject);
			}
		}
	}

	//////////////////////////////////////////////////////
	public static void RemoveTargetHUD(CharController character)
	{
		// The reference is cleared only after KillMe runs. A HUD object without the target
		// component keeps its reference.
		GameObject targetHUD = character.targetHUD;
		// check if still valid and not killed
		if (targetHUD)
		{
			HUD_3DEnemyTarget et = targetHUD.GetComponent<HUD_3DEnemyTarget>();
			if (et)
			{
				et.KillMe();
				character.targetHUD = null;
			}
		}
	}

	//////////////////////////////////////////////////////
	public static void CreateSpecialEventTargetHUD(GameObject gameObject, Vector3 vWorldAdjust = new Vector3())
	{
		// Takes the HUD from the pool under the HUD partition and tracks the object, or its neck
		// when it has one. vWorldAdjust offsets the tracked point and defaults to the zero vector.
		GameObject prefabRef = HUDManager_Crime.Instance.hudBossTargetPrefab;
		if (prefabRef)
		{
			GameObject newHUD = SceneManager.ObjectPools.Instantiate(prefabRef, Vector3.zero, Quaternion.identity, SceneManager.GetPartition(PartitionID.HUD));
			if (newHUD)
			{
				HUD_3DHUDWorldPositioner eBillboard = newHUD.GetComponent<HUD_3DHUDWorldPositioner>();
				if (eBillboard)
				{
					eBillboard.trackObject = gameObject.transform;
					eBillboard.worldTargetAdjust = vWorldAdjust;

					CharController enemy = gameObject.GetComponent<CharController>();
					if (enemy)
					{
						enemy.targetHUD = newHUD;

						// use neck if we can
						Transform neck = enemy.GetNeck();
						if (neck)
						{
							eBillboard.trackObject = neck;
						}
					}
				}

				HUD_3DEnemyTarget enemyTarget = newHUD.GetComponent<HUD_3DEnemyTarget>();
				if (enemyTarget)
				{
					enemyTarget.ownerEnemy = gameObject;
				}

				HUD_TimelineController hc = newHUD.GetComponent<HUD_TimelineController>();
				if (hc)
				{
					hc.StartHUD(false);
				}
			}
		}
	}

	//////////////////////////////////////////////////////
	public void UpdateTarget(ref GameObject target)
	{
		// Same selection as UpdateTargetWithinAngle, without the angle test. Here even the first
		// candidate must be hittable or win the 1-in-4 roll.
		Player newTarget = null;
		// Current target valid
		if (target)
		{
			newTarget = target.GetComponent<Player>();
			if (newTarget && !newTarget.CanBeHit(false))
			{
				newTarget = null;
			}
		}

		// If we're to change the target, retry up to three times if it's hidden
		if (!newTarget || UnityEngine.Random.Range(0, 4) == 0)
		{
			int count = 0;
			foreach (Player player in playerList)
			{
				if (!player.IsDead() && !player.inactiveAtCover)
				{
					// Prefer seen players, but if we rejected a player
					// for being unseen, there's a 1/4 chance we'll switch
					// to an unseen target anyway
					if (player.CanBeHit(false) || UnityEngine.Random.Range(0, 4) == 0)
					{
						// Reservoir selection again: the k-th accepted player replaces the choice
						// with probability 1/k.
						++count;
						if (UnityEngine.Random.Range(0, count) == 0)
						{
							newTarget = player;
						}
					}
				}
			}

			// Set the target; with no good target, leave it the same as before
			if (newTarget)
			{
				target = newTarget.gameObject;
			}
		}
	}

	private void RegisterEventListeners()
	{
		// Each event name maps to one handler. The static handlers are wrapped in lambdas so they
		// match the listener signature.
		EventManager.AddListener("OnSceneReady", (MonoBehaviour obj, EventArgs args) => { OnSceneReady(); });
		EventManager.AddListener("OnLevelReady", (MonoBehaviour obj, EventArgs args) => { OnLevelReady(); });
		EventManager.AddListener("OnLevelAwake", (MonoBehaviour obj, EventArgs args) => { OnLevelAwake(); });
		EventManager.AddListener("OnLevelExit", (MonoBehaviour obj, EventArgs args) => { OnLevelExit(); });
		EventManager.AddListener("OnNewCoverPoint", (MonoBehaviour obj, EventArgs args) => { OnNewCoverPoint(); });
	}
}
