/*
 * Assembles PVP missions from stage and defender cards and runs the periodic PVP heartbeat with
 * the server. Stage editors are built from the player profile, from a supplied card array or from
 * a hard-coded debug set. BuildPVPDecks, BuildPVPDeckBuffs, PVPStageIDs and PVPSkinIndex all read
 * that shared pvpStageEditors list, and some of them fill in the debug set when it is empty.
 * Update advances a timer that UpdateProfile checks against the configured heartbeat frequency. A
 * level-up event sets a flag that UpdateProfile consumes to trigger the plot unlock or a forced
 * heartbeat. Deck-building failures are gathered into a debug string readable through
 * GetStateDebugString.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using System.Linq;
using System;
using ZALVATIA;

/// <summary>
/// PVP manager. Contains logic for generating pvp missions.
/// Handles pvp hearbeats.
/// </summary>
public class PVPManager : MonoSingletonAuto<PVPManager>
{
	/// <summary>
	/// Shared by all instances and handed to every editor built from the profile;
	/// BuildPVPMissionFromCards uses its own maxStage argument instead.
	/// </summary>
	public static int pvpMaxStage = -1;
	
	/// <summary>
	/// Set by the OnLevelUp listener and cleared by the next UpdateProfile, so the level-dependent
	/// checks run once per level-up rather than on every call.
	/// </summary>
	private bool processPlayerLevelUp;
	/// <summary>
	/// Seconds since the last heartbeat; it grows every frame in Update and is reset to zero when a
	/// heartbeat is due or on boot validation.
	/// </summary>
	private float pvpHeartbeatTimer;
	
	/// <summary>
	/// Filled by LoadData; the definitions are also registered with CardDefinitionManager, which
	/// the rest of this class queries instead of these lists.
	/// </summary>
	List<PVPStageCardDefinition> pvpStageCardDefs = new List<PVPStageCardDefinition>();
	List<PVPDefenderCardDefinition> pvpDefenderCardDefs = new List<PVPDefenderCardDefinition>();
	
	/// <summary>
	/// One editor per PVP stage, rebuilt by the Build and Enumerate methods and read by the deck,
	/// buff, ID and skin queries.
	/// </summary>
	List<PVPStageEditor> pvpStageEditors = new List<PVPStageEditor>();
	
	/// <summary>
	/// Collects failure markers from BuildPVPDeck; only BuildPVPMission resets it, so it
	/// accumulates across all decks built for one mission.
	/// </summary>
	StringBuilder debugStringBuilder = new StringBuilder();
	
	// Use this for initialization
	public void Awake()
	{
		RegisterEventListeners();
	}
	
	// Update is called once per frame
	public void Update()
	{
		pvpHeartbeatTimer += Time.deltaTime;
	}
	
	/// <summary>
	/// Requests the pvp card data files and registers their card definitions
	/// </summary>
	public void LoadData()
	{
		// Each callback's bool return reports to RequestDataFile whether the data was used; any
		// exception from JSON parsing or registration yields false.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "PVPStageCards.JSON", ( string data ) =>
		{ 
			try
			{
				pvpStageCardDefs = JsonMapper.ToObject<List<PVPStageCardDefinition>>( data );
				
				// RegisterCardDefinitions takes base CardDefinition entries, so the typed list is
				// cast and copied.
				List<CardDefinition> cardData = pvpStageCardDefs.Cast<CardDefinition>().ToList();
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( cardData, typeof( PVPStageCardDefinition ), typeof( PVPStageCard ), null );
			}
			catch( Exception )
			{
				return false;
			}
			
			return true;
		} );
		
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "PVPDefenderCards.JSON", ( string data ) =>
		{ 
			try
			{
				pvpDefenderCardDefs = JsonMapper.ToObject<List<PVPDefenderCardDefinition>>( data );
				
				List<CardDefinition> cardData = pvpDefenderCardDefs.Cast<CardDefinition>().ToList();
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( cardData, typeof( PVPDefenderCardDefinition ), typeof( PVPDefenderCard ), null );
			}
			catch( Exception )
			{
				return false;
			}
			
			return true;
		} );
	}
	
	public void PVPLog( string log )
	{
	}
	
	public void EnumerateLocalPVPStages( ServerDataManager.ServerResponseDel del )
	{
		// Same profile-based rebuild as BuildPVPMissionFromProfile, but the delegate is invoked
		// synchronously with false before returning.
		pvpStageEditors.Clear();
		
		MetaCard[] defenders = MonoSingletonAuto<ProfileManager>.Instance.PVPDefenderCards();
		MetaCard[] stages = MonoSingletonAuto<ProfileManager>.Instance.PVPStageCards();
		
		foreach( MetaCard stage in stages )
		{
			pvpStageEditors.Add( new PVPStageEditor( stage, defenders, pvpMaxStage ) );
		}
		
		del( false );
	}
	
	/// <summary>
	/// Fills actionStages with entries "[letter:stageUID]" and stageFlow with the transitions
	/// between letters. For example, three distinct stage UIDs get A, B and C, and the cut scene
	/// gets D. stageFlow then becomes [START:A], [END:D], [A:B], [B:C], [C:D].
	/// </summary>
	public void BuildPVPStageFlow( int[] externalIDs, int skinIndex, List<string> actionStages, List<string> stageFlow )
	{
		char charA = 'A';
		char charB = 'A';
		char charC = 'A';
		
		actionStages.Clear();
		stageFlow.Clear();
		
		List<PVPStageCardDefinition> stageCards = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionsFromExternalID<PVPStageCardDefinition>( externalIDs );
		// Orders stages by ascending stageNumber so the letters follow stage order.
		stageCards.Sort( ( PVPStageCardDefinition x, PVPStageCardDefinition y ) =>
		{
			return x.stageNumber - y.stageNumber;
		} );
		
		foreach( PVPStageCardDefinition stageCard in stageCards )
		{
			// skinIndex picks one UID per stage card, so it must be within every card's stageUIDs
			// array.
			string stageUID = stageCard.stageUIDs[ skinIndex ];
			
			// Only include this stage if it's not already in our list
			if( actionStages.FindIndex( ( string x ) =>
			{
				return x.Contains( stageUID );
			} ) == -1 )
			{
				string actionStage = "[" + charA + ":" + stageUID + "]";
				
				actionStages.Add( actionStage );
				
				// charC tracks the last letter handed out; charA is the next free one.
				charC = charA;
				charA++;
			}
		}
		
		// Add action cut scene
		string[] stageUIDs = MonoSingletonAuto<ActionStageManager>.Instance.StageUIDsByDeck( "MAN_Mansion", "CarEscape" );
		
		// Relies on at least one action stage and on the first stage UID having at least three
		// underscore-separated parts; the third part, prefixed with PVP, selects the cut scene
		// UID.
		string stageName = actionStages[ 0 ].Replace( "[", string.Empty ).Replace( "]", string.Empty );
		string[] tokes = stageName.Split( '_' );
		string targetStageUID = string.Empty;
		
		string targetKey = "PVP" + tokes[ 2 ];
		
		// If several UIDs contain the key, the last one wins.
		foreach( string uid in stageUIDs )
		{
			if( uid.Contains( targetKey ) )
			{
				targetStageUID = uid;
			}
		}
		
		// The cut scene takes the letter right after the last stage letter.
		charC++;
		
		string pvpCutSceneStage = "[" + charC + ":" + targetStageUID + "]";
		
		actionStages.Add( pvpCutSceneStage );
		
		stageFlow.Add( "[START:" + charB + "]" );
		stageFlow.Add( "[END:" + charC + "]" );
		
		// Links each letter to the next, from the start letter up to the cut scene letter.
		for( char index = charB; index < charC; index++ )
		{
			stageFlow.Add( "[" + index + ":" + ( (char)( index + 1 ) ) + "]" );
		}
	}
	
	/// <summary>
	/// Checks the UID against the configured list of PVP mission UIDs.
	/// </summary>
	public bool IsPVPStage( string stageUID )
	{
		return MetaConstsManager.metaConsts.pvpMissionUIDs.Contains( stageUID );
	}
	
	public bool IsMission( string stageUID, int stageIndex )
	{
		if( !IsPVPStage( stageUID ) )
			return false;
		
		// Only first stage is the mission
		return stageIndex == 0;
	}
	
	public bool IsLocalTest( string stageUID, int stageIndex )
	{
		if( !IsPVPStage( stageUID ) )
			return false;
		
		// Only second stage is the local test
		return stageIndex == 1;
	}
	
	/// <summary>
	/// Resets the debug string, then builds editors from the profile when cards is null or from the
	/// given cards otherwise; on the profile path maxStage is ignored and pvpMaxStage is used.
	/// </summary>
	public void BuildPVPMission( MetaCard[] cards, int maxStage )
	{
		debugStringBuilder.Length = 0;
		
		if( cards == null )
		{
			BuildPVPMissionFromProfile();
		}
		else
		{
			BuildPVPMissionFromCards( cards, maxStage );
		}
	}
	
	void BuildPVPMissionFromProfile()
	{
		MetaCard[] stageCards = MonoSingletonAuto<ProfileManager>.Instance.PVPStageCards();
		MetaCard[] defenderCards = MonoSingletonAuto<ProfileManager>.Instance.PVPDefenderCards();
		
		pvpStageEditors.Clear();
		
		foreach( MetaCard stageCard in stageCards )
		{
			pvpStageEditors.Add( new PVPStageEditor( stageCard, defenderCards, pvpMaxStage ) );
		}
	}
	
	void BuildPVPMissionFromCards( MetaCard[] cards, int maxStage )
	{
		// Splits the mixed array by card type; cards of any other type are ignored, and every
		// stage editor receives the full defender array.
		MetaCard[] stageCards = cards.Where( x => x.CardType() == typeof( PVPStageCard ) ).Select( x => x ).ToArray();
		MetaCard[] defenderCards = cards.Where( x => x.CardType() == typeof( PVPDefenderCard ) ).Select( x => x ).ToArray();
		
		pvpStageEditors.Clear();
		
		foreach( MetaCard stageCard in stageCards )
		{
			pvpStageEditors.Add( new PVPStageEditor( stageCard, defenderCards, maxStage ) );
		}
	}
	
	/// <summary>
	/// Builds one enemy deck as a flat string array: a "deck:" header with name plus suffix,
	/// followed by randomly drawn entries. Unresolvable defenders are skipped and leave markers F1
	/// to F8 in the debug string. Example: with name "room1" and suffix "_b", a defender with
	/// sourceDecks ["grunts:3"] and targetDecks ["room1"] matches "room1_b" and adds three draws
	/// from its deck set's "grunts" pool.
	/// </summary>
	string[] BuildPVPDeck( string _outDeckName, string _outDeckSuffix, int[] externalIDs )
	{
		StringBuilder deckBuilder = new StringBuilder(); // Only used if there's an error
		
		Dictionary<string, Dictionary<string, IList<string>>> deckSetPool = new Dictionary<string, Dictionary<string, IList<string>>>();
		List<PVPDefenderCardDefinition> cardDefs = new List<PVPDefenderCardDefinition>();
		
		string localizedDeck = _outDeckName + _outDeckSuffix;
		string localizedSuffix = _outDeckSuffix;
		
		bool flag = false;
		
		//
		//  DEBUGGING FLAGS
		//
		
		int debugFlag = 0;
		
		bool debugFlag1 = debugFlag == 1;
		bool debugFlag2 = debugFlag == 2;
		bool debugFlag3 = debugFlag == 3;
		bool debugFlag4 = debugFlag == 4;
		bool debugFlag5 = debugFlag == 5;
		bool debugFlag6 = debugFlag == 6;
		bool debugFlag7 = debugFlag == 7;
		bool debugFlag8 = debugFlag == 8;
		
		// Debug string head
		deckBuilder.Append( " " + localizedDeck + ":" );
		
		foreach( int externalID in externalIDs )
		{
			PVPDefenderCardDefinition pvpDefenderCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( externalID ) as PVPDefenderCardDefinition;
			
			if( pvpDefenderCardDef == null || debugFlag1 )
			{
				deckBuilder.Append( "F1:" + externalID );
				
				flag = true;
				
				Debug.LogError( "Failed to find PVP card : " + externalID );
				continue;
			}
			
			// Each deck set is loaded once per call and cached, so later defenders sharing it skip
			// the EnemyManager lookup; a card reaches cardDefs only after its set is cached, which
			// the deckSetPool index below relies on.
			if( !deckSetPool.ContainsKey( pvpDefenderCardDef.deckSet ) )
			{
				Dictionary<string, IList<string>> cameraLimitedDecks = MonoSingletonAuto<EnemyManager>.Instance.GetTokenizedImportEnemyDeck( pvpDefenderCardDef.deckSet, "enemy" );
				
				if( cameraLimitedDecks == null || debugFlag2 )
				{
					deckBuilder.Append( "F2:" + externalID + " " + pvpDefenderCardDef.deckSet );
					
					flag = true;
					
					Debug.LogError( "Failed to find PVP deck set : " + pvpDefenderCardDef.deckSet );
					continue;
				}
				
				// Cache the entire deck
				deckSetPool[ pvpDefenderCardDef.deckSet ] = cameraLimitedDecks;
			}
			
			// Source and target arrays are read in parallel by index below, so unequal lengths
			// discard the whole card.
			if( pvpDefenderCardDef.sourceDecks.Length != pvpDefenderCardDef.targetDecks.Length || debugFlag3 )
			{
				deckBuilder.Append( "F3:" + externalID + " " + pvpDefenderCardDef.sourceDecks.Length + " " + pvpDefenderCardDef.targetDecks.Length );
				
				flag = true;
				
				Debug.LogError( "sourceDecks.Length != targetDecks.Length : PVP Defender Card : " + pvpDefenderCardDef.friendlyID );
				continue;
			}
			
			cardDefs.Add( pvpDefenderCardDef );
		}
		
		List<string> deck = new List<string>();
		
		deck.Add( "deck:" + localizedDeck );
		
		foreach( PVPDefenderCardDefinition card in cardDefs )
		{
			IList<string> sourceDeck = null;
			
			for( int i = 0; i < card.sourceDecks.Length; i++ )
			{
				string sourceDeckName = card.sourceDecks[ i ];
				string targetDeckName = card.targetDecks[ i ] + localizedSuffix;
				
				// Only pairs whose target, with the suffix added, names the deck being built
				// contribute; one defender can feed several decks through different pairs.
				if( targetDeckName != localizedDeck )
					continue;
				
				// Source entries have the form "key:count"; a wrong shape, a non-integer count or
				// an unknown key skips just this pair.
				string[] tokes = sourceDeckName.Split( ':' );
				
				if( tokes.Length != 2 || debugFlag4 )
				{
					deckBuilder.Append( "F4:" + card.externalID + " " + sourceDeckName );
					
					flag = true;
					
					Debug.LogError( "Incorrectly formatted source deck(s) (card : " + card.externalID + " )" );
					continue;
				}
				
				string sourceDeckKey = tokes[ 0 ];
				int numToChoose = 0;
				
				if( !int.TryParse( tokes[ 1 ], out numToChoose ) || debugFlag5 )
				{
					deckBuilder.Append( "F5: " + card.externalID + " " + sourceDeckName + " " + tokes[ 1 ] );
					
					flag = true;
					
					Debug.LogError( "Failed to resolve source deck pulls (card : " + card.externalID + " )" );
					continue;
				}
				
				if( !deckSetPool[ card.deckSet ].TryGetValue( sourceDeckKey, out sourceDeck ) || debugFlag6 )
				{
					deckBuilder.Append( "F6: " + card.externalID + card.deckSet + " " + sourceDeckKey );
					
					flag = true;
					
					Debug.LogError( "Failed to find deck : " + sourceDeckKey + " (card : " + card.externalID + " )" );
					continue;
				}
				
				// A zero count is flagged but not skipped; the draw loop then adds nothing.
				if( numToChoose == 0 || debugFlag7 )
				{
					deckBuilder.Append( "F7: " + card.externalID + " " + sourceDeckName );
					
					flag = true;
				}
				
				for( int j = 0; j < numToChoose; j++ )
				{
					string entry = null;
					
					entry = sourceDeck.GetRandom();
					
					deck.Add( entry );
				}
			}
		}
		
		// Safety condition for defender card without sources
		if( deck.Count() == 1 || debugFlag8 )
		{
			deckBuilder.Append( "F8" );
			
			flag = true;
			
			// Dropping the lone header leaves an empty array, so BuildPVPDecks adds nothing for
			// this deck.
			deck.Clear();
		}
		
		// Markers reach the shared debug string only when some check failed.
		if( flag )
			debugStringBuilder.Append( deckBuilder.ToString() );
		
		return deck.ToArray();
	}
	
	/// <summary>
	/// Concatenates the decks for every editor and every deck name in its defender map into one
	/// flat array, each deck starting at its "deck:" header; with no editors the debug set is
	/// created first.
	/// </summary>
	public string[] BuildPVPDecks()
	{
		List<string> decks = new List<string>();
		
		if( pvpStageEditors.Count == 0 )
			AddDebugStageEditors();
		
		foreach( PVPStageEditor editor in pvpStageEditors )
		{
			PVPStageCardDefinition stage = editor.StageDefinition();
			Dictionary<string, IList<int>> map = editor.DefenderMap();
			
			string suffix = stage.deckSuffix;
			
			foreach( KeyValuePair<string, IList<int>> kv in map )
			{
				string key = kv.Key;
				int[] value = kv.Value.ToArray();
				
				decks.AddRange( BuildPVPDeck( key, suffix, value ) );
			}
		}
		
		return decks.ToArray();
	}
	
	/// <summary>
	/// Collects deckBuffs from each distinct defender across all editors, so a defender used in
	/// several decks contributes its buffs once; unknown IDs are skipped. Unlike BuildPVPDecks it
	/// does not fill in debug editors, so with none it returns an empty list.
	/// </summary>
	public List<string> BuildPVPDeckBuffs()
	{
		List<string> buffs = new List<string>();
		
		List<int> defenderIds = new List<int>();
		
		foreach( PVPStageEditor editor in pvpStageEditors )
		{
			Dictionary<string, IList<int>> map = editor.DefenderMap();
			
			foreach( KeyValuePair<string, IList<int>> kv in map )
			{
				foreach( int defenderId in kv.Value )
				{
					defenderIds.AddUnique( defenderId );
				}
			}
		}
		
		foreach( int defenderId in defenderIds )
		{
			PVPDefenderCardDefinition defenderDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<PVPDefenderCardDefinition>( defenderId );
			
			if( defenderDef == null )
			{
				continue;
			}
			
			buffs.AddRange( defenderDef.deckBuffs );
		}
		
		return buffs;
	}
	
	/// <summary>
	/// Falls back to the debug editors when the list is empty, matching BuildPVPDecks.
	/// </summary>
	public int[] PVPStageIDs()
	{
		if( pvpStageEditors.Count == 0 )
			AddDebugStageEditors();
		
		List<int> ids = new List<int>();
		
		foreach( PVPStageEditor editor in pvpStageEditors )
		{
			PVPStageCardDefinition stage = editor.StageDefinition();
			
			ids.Add( stage.externalID );
		}
		
		return ids.ToArray();
	}
	
	/// <summary>
	/// Reads the first editor only, so at least one editor must exist.
	/// </summary>
	public int PVPSkinIndex()
	{
		return pvpStageEditors[ 0 ].EnvironmentSkin();
	}
	
	/// <summary>
	/// Returns null when the profile has no bases or the index is past the end.
	/// </summary>
	public MetaPvPBase PVPEnemyBase( int index )
	{
		List < MetaPvPBase > bases = MonoSingletonAuto<ProfileManager>.Instance.PvpBases;
		
		if( bases == null )
			return null;
		
		if( index >= bases.Count )
			return null;
		
		return bases[ index ];
	}
	
	public void AddStageEditor( PVPStageEditor editor )
	{
		pvpStageEditors.Add( editor );
	}
	
	/// <summary>
	/// Returns the live list, so changes made by callers alter the state the Build methods read.
	/// </summary>
	public List<PVPStageEditor> StageEditors()
	{
		return pvpStageEditors;
	}
	
	/// <summary>
	/// Keeps the first cover point and any cover point without an action scene; later ones are
	/// dropped when the active mission has no enemy deck named by their scene's pvpDeckName.
	/// </summary>
	public List<CoverPoint> BuildCoverPointFlow( ActionTrigger actionTrigger )
	{
		List<CoverPoint> coverPointFlow = new List<CoverPoint>();
		
		foreach( CoverPoint cp in actionTrigger.coverPointFlow )
		{
			ActionScene actionScene = cp.ActionScene();
			
			bool coverPointValid = true;
			
			if( actionScene != null && cp != actionTrigger.coverPointFlow[ 0 ] && !MissionManager.ActiveMissionInstance.HasEnemyDeck( actionScene.pvpDeckName ) )
			{
				coverPointValid = false;
			}
			
			if( coverPointValid )
				coverPointFlow.Add( cp );
		}
		
		return coverPointFlow;
	}
	
	/// <summary>
	/// During a PVP mission, stores on the active mission the stageNumber of the first stage card
	/// whose UID list contains the new stage's UID.
	/// </summary>
	public void OnNewActionStage( ActionStage stage )
	{
		if( IsPVPStage( MissionManager.ActiveMissionInstance.missionUID ) )
		{
			string uid = MonoSingleton<ActionController>.Instance.StageUID( stage );
			
			var stageCardDefs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<PVPStageCardDefinition>() as IEnumerable<PVPStageCardDefinition>;
			
			foreach( PVPStageCardDefinition stageCardDef in stageCardDefs )
			{
				// PVP Stage
				if( stageCardDef.stageUIDs.Contains( uid ) )
				{
					MissionManager.ActiveMissionInstance.pvpStageReached = stageCardDef.stageNumber;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Two thresholds: pvpShowAtLevel decides visibility, pvpUnlockAtLevel decides play.
	/// </summary>
	public bool PVPIsPlayable()
	{
		return PlayerPromotionData.GetLevel() >= MetaConstsManager.metaConsts.pvpUnlockAtLevel;
	}
	
	public bool PVPIsShowing()
	{
		return PlayerPromotionData.GetLevel() >= MetaConstsManager.metaConsts.pvpShowAtLevel;
	}
	
	/// <summary>
	/// Setting the timer to the frequency makes the next UpdateProfile pass its timer check.
	/// </summary>
	public void ForcePVPHeartBeat()
	{
		pvpHeartbeatTimer = MetaConstsManager.metaConsts.pvpHeartbeatFrequency;
	}
	
	/// <summary>
	/// Returns true when it started a coroutine that will invoke del with the error result, false
	/// when nothing was started. On a level-up landing on pvpShowAtLevel it either starts the plot
	/// unlock or, if the plot is already owned, returns false with no heartbeat that call. A
	/// level-up landing on pvpUnlockAtLevel makes the heartbeat due at once.
	/// </summary>
	public bool UpdateProfile( ServerDataManager.ServerResponseDel del )
	{
		if( processPlayerLevelUp )
		{
			processPlayerLevelUp = false;
			
			// Display PVP unlock screen if needed
			if( PlayerPromotionData.GetLevel() == MetaConstsManager.metaConsts.pvpShowAtLevel )
			{
				if( CheckForMexicoPlot() )
				{
					return false;
				}
				else
				{
					StartCoroutine( UnlockMexico_Async( del ) );
					
					return true;
				}
			}
			
			// Start firing PVP heartbeat updates
			if( PlayerPromotionData.GetLevel() == MetaConstsManager.metaConsts.pvpUnlockAtLevel )
			{
				ForcePVPHeartBeat();
			}
		}
		
		if( pvpHeartbeatTimer < MetaConstsManager.metaConsts.pvpHeartbeatFrequency )
			return false;
			
		// The timer is reset before the level check, so below the show level the wait starts over
		// without contacting the server.
		pvpHeartbeatTimer = 0f;
		
		if( PlayerPromotionData.GetLevel() < MetaConstsManager.metaConsts.pvpShowAtLevel )
		{
			// PVP features not displayed yet
			return false;
		}
		
		StartCoroutine( PVPHeartBeat_Async( del ) );
		
		return true;
	}
	
	/// <summary>
	/// Run at boot: below the show level it only resets the timer; otherwise it requests the plot
	/// unlock when the plot is not owned, or runs a heartbeat when it is.
	/// </summary>
	public IEnumerator ValidateOnBoot_Async()
	{
		pvpHeartbeatTimer = 0f;
		
		if( PlayerPromotionData.GetLevel() >= MetaConstsManager.metaConsts.pvpShowAtLevel )
		{
			if( !CheckForMexicoPlot() )
			{
				yield return StartCoroutine( UnlockMexico_Async( null ) );
			}
			else
			{
				yield return StartCoroutine( PVPHeartBeat_Async( null ) );
			}
		}
	}
	
	/// <summary>
	/// Waits frame by frame for the heartbeat response and reports an error through del. Otherwise
	/// it sends raid analytics before calling del with false.
	/// </summary>
	IEnumerator PVPHeartBeat_Async( ServerDataManager.ServerResponseDel del )
	{
		bool responseComplete = false;
		bool responseError = false;
		
		MonoSingletonAuto<ProfileManager>.Instance.RequestPvPHeartBeat( ( bool error ) =>
		{
			responseComplete = true;
			responseError = error;
		} );
		
		while( !responseComplete )
		{
			yield return null;
		}
		
		if( responseError )
		{
			if( del != null )
			{
				del( true );
			}
			
			yield break;
		}
		
		// PVP analytics
		
		ServerTime lastBattleLogAnalyticsRecorded = new ServerTime( new DateTime( 2000, 1, 1 ) );
		// The last-recorded time is stored as a DateTime binary value in string form; an empty or
		// unparsable value keeps the fixed early baseline, so every log entry counts.
		string textlastRecorded = PlayerPrefsHelper.ReadString( "analyticsLastBattleLog", string.Empty );
		
		if( textlastRecorded.Length > 0 )
		{
			long convertedTime = 0;
			
			// Converting the string to an integer may cause an exception if the value is corrupt
			// In that case, just force the long value to 0
			try
			{
				convertedTime = Convert.ToInt64( textlastRecorded );
			}
			catch
			{
				convertedTime = 0;
			}
			
			if( convertedTime != 0 )
			{
				DateTime dateTimeLastRecorded = DateTime.FromBinary( convertedTime );
				lastBattleLogAnalyticsRecorded = new ServerTime( dateTimeLastRecorded );
			}
		}
		
		// The current server time is saved before counting, so a later heartbeat counts only logs
		// stamped after it.
		PlayerPrefsHelper.WriteString( "analyticsLastBattleLog", MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().ToBinary().ToString() );
		
		int analyticsPvpCashLost = 0;
		int analyticsPvpTrophiesLost = 0;
		int analyticsPvpTimesRaided = 0;
		int analyticsPvpRaidDefeats = 0;
		int analyticsPvpRaidVictories = 0;
		
		foreach( MetaPvPBattleLog battleLog in MonoSingletonAuto<ProfileManager>.Instance.PvpBattleLog )
		{
			// Only logs newer than the last recorded time count; a defeated raid adds its losses,
			// any other outcome counts as a victory.
			if( battleLog.TimeStamp.IsInTheFuture( lastBattleLogAnalyticsRecorded ) )
			{
				analyticsPvpTimesRaided++;
				
				if( battleLog.Defeated )
				{
					analyticsPvpRaidDefeats++;
					
					foreach( string reward in battleLog.RewardDelta )
					{
						if( reward.Contains( "commodityCash" ) )
						{
							// Reward strings are read as "name:amount", e.g. "commodityCash:250"
							// adds 250; a missing or non-numeric amount throws inside the try and
							// counts as 0.
							string[] split = reward.Split( new char[1] { ':' } );
							int cashValue = 0;
							try
							{
								cashValue = Convert.ToInt32( split[ 1 ] );
							}
							catch
							{
								cashValue = 0;
							}
							analyticsPvpCashLost += cashValue;
						}
						else if( reward.Contains( "commodityTrophy" ) )
						{
							string[] split = reward.Split( new char[1] { ':' } );
							int trophyCount = 0;
							
							try
							{
								trophyCount = Convert.ToInt32( split[ 1 ] );
							}
							catch
							{
								trophyCount = 0;
							}
							
							analyticsPvpTrophiesLost += trophyCount;
						}
					}
				}
				else
				{
					analyticsPvpRaidVictories++;
				}
			}
		}
		
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PvpCashLost( analyticsPvpCashLost );
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PvpTrophiesLost( analyticsPvpTrophiesLost );
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PvpTimesRaided( analyticsPvpTimesRaided );
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PvpRaidDefeats( analyticsPvpRaidDefeats );
		MonoSingletonAuto<AnalyticsDataManager>.Instance.PvpRaidVictories( analyticsPvpRaidVictories );
		
		if( del != null )
		{
			del( false );
		}
	}
	
	/// <summary>
	/// Same wait-and-report pattern as the heartbeat, for the plot unlock request; del may be null,
	/// as on boot.
	/// </summary>
	IEnumerator UnlockMexico_Async( ServerDataManager.ServerResponseDel del )
	{
		bool responseComplete = false;
		bool responseError = false;
		
		MonoSingletonAuto<ProfileManager>.Instance.RequestPlotUnlockMexico( ( bool error ) =>
		{
			responseComplete = true;
			responseError = error;
		} );
		
		while( !responseComplete )
		{
			yield return null;
		}
		
		if( responseError )
		{
			if( del != null )
			{
				del( true );
			}
			
			yield break;
		}
		
		if( del != null )
		{
			del( false );
		}
	}
	
	/// <summary>
	/// True only when the profile's plots include the configured PVP plot ID; a null plot list
	/// counts as not owned.
	/// </summary>
	bool CheckForMexicoPlot()
	{
		if( MonoSingletonAuto<ProfileManager>.Instance.Plots == null )
		{
			return false;
		}
		
		foreach( MetaPlot plot in MonoSingletonAuto<ProfileManager>.Instance.Plots )
		{
			if( plot.ID == MetaConstsManager.metaConsts.pvpMexicoPlotID )
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// For PVP missions only, loads the opponent character base first and then the opponent's body
	/// type and parts, each finishing before the next starts.
	/// </summary>
	public IEnumerator LoadPVPEnemyAssets_Async()
	{
		if( IsPVPStage( MissionManager.ActiveMissionInstance.missionUID ) )
		{
			yield return StartCoroutine( MonoSingletonAuto<PlayerManager>.Instance.LoadCraftCharacterBase_Async( CraftCharacterContext.Opponent ) );
			
			List<int> partIDs = MissionManager.ActiveMissionInstance.pvpOpponentBodyParts;
			string bodyType = MissionManager.ActiveMissionInstance.pvpOpponentBodyType;
			
			yield return StartCoroutine( MonoSingletonAuto<PlayerManager>.Instance.LoadOpponent_Async( bodyType, partIDs.ToArray() ) );
		}
		
		yield break;
	}
	
	/// <summary>
	/// Releases the opponent character for every available character type, without checking the
	/// mission type.
	/// </summary>
	public IEnumerator UnloadPVPEnemyAssets_Async()
	{
		foreach( string type in MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes )
		{
			MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter( CraftCharacterContext.Opponent, type );
		}
		
		yield break;
	}
	
	void RegisterEventListeners()
	{
		// The listener only sets a flag; the level-dependent work waits until UpdateProfile runs.
		EventSet.EventDelegate levelUpDelegate = ( MonoBehaviour obj, EventArgs args ) =>
		{
			OnPlayerLevelUp();
		};
		
		EventManager.AddListener( "OnLevelUp", levelUpDelegate );
	}
	
	void OnPlayerLevelUp()
	{
		processPlayerLevelUp = true;
	}
	
	public float PVPHeartbeatTimer()
	{
		return pvpHeartbeatTimer;
	}
	
	/// <summary>
	/// Replaces all editors with four test stages, pairing each skin entry with the defender list
	/// at the same position; defenderDecks needs at least as many entries as skinIndexes.
	/// </summary>
	public void AddDebugStageEditors()
	{
		//
		// This is not an ideal model of pvp stages
		//
		
		int a = 0; // Variants
		int b = 4; // Move
		int c = 0; // Shoot
		int d = 1; // Hit
		int e = 0; // Power
		
		int[] stageOne = new int[]
		{
			36000 + a, // Pistol
			36000 + a, // Pistol
			36100 + a, // Rifle
			36200 + a, // Shotgun
			36900 + b, // Move Files
			37000 + c, // Logon Files
			37100 + d, // Scarebone Mole
			36500 + e // Offense Buff
		};
		
		int[] stageTwo = new int[]
		{
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36000 + a, // Pistol
			36900 + b, // Move Files
			37000 + c, // Logon Files
			37100 + d, // Scarebone Mole
			36500 + e // Offense Buff
		};
		
		int[] stageThree = new int[]
		{
			36100 + a, // Rifle
			36100 + a, // Rifle
			36400 + a, // SMGs
			36400 + a, // SMGs
			36400 + a, // SMGs
			36900 + b, // Move Files
			37000 + c, // Logon Files
			37100 + d, // Scarebone Mole
			36500 + e // Offense Buff
		};
		
		int[] stageFour = new int[]
		{
			36100 + a, // Rifle
			36100 + a, // Rifle
			36400 + a, // SMGs
			36400 + a, // SMGs
			36400 + a, // SMGs
			36500 + e // Offense Buff
		};
		
		int[] skinIndexes = new int[]
		{
			34000, // Dirty White
			34100, // Hot Red
			34200, // Toxic Green
			34300 // Royal Blue
		};
		
		int[][] defenderDecks = new int[][]
		{
			stageOne, stageTwo, stageThree, stageFour
		};
		
		ClearStageEditors();
		
		for( int i = 0; i < skinIndexes.Length; i++ )
		{
			int skinIndex = skinIndexes[ i ];
			int[] defenders = defenderDecks[ i ];
			
			PVPStageEditor editor = new PVPStageEditor( skinIndex );
			
			foreach( int defender in defenders )
			{
				editor.AddDefender( defender );
			}
			
			AddStageEditor( editor );
		}
	}
	
	public void ClearStageEditors()
	{
		pvpStageEditors.Clear();
	}
	
	/// <summary>
	/// Returns the failure markers collected since the last BuildPVPMission.
	/// </summary>
	public string GetStateDebugString()
	{
		return debugStringBuilder.ToString();
	}
}
