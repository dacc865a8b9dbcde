/*
 * Runs the main menu mode and its 3D map: scene setup, battle-log reminders, timed offers and the
 * map's state icons. MenuController drives the lifecycle: PreAwake instantiates the map prefab,
 * Awake finds the named scene nodes and hands them to MapUI.Bind, and Begin and End install and
 * remove handlers on each visit. Shutdown destroys what PreAwake and the effect attach point
 * created. The static helpers fetch a mission's stages through a server wait dialog and then open
 * the jobs mode. Battle-log state compares the log's timestamps against a last-viewed time saved
 * in player prefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed partial class MenuMode_MainMenu : MenuMode
{
	/// <summary>
	/// The one scene this mode enumerates, and also the key for every camera and root-node lookup
	/// in this class.
	/// </summary>
	public static readonly string modeScene = "MenuScene_MainMenu";
	private static readonly TimeSpan timeSpanVFXDelay = new TimeSpan( 0, 0, 1 );
	/// <summary>
	/// Negative ids mark map items that are not numbered states: cinema is -1, the PVP enemy range
	/// runs from -2 down to -6 (five slots), and the print factory is -7.
	/// </summary>
	private static readonly int specialStateCinema = -1;
	private static readonly int specialStatePVPEnemyStart = -2;
	private static readonly int specialStatePVPEnemyEnd = -6;
	private static readonly int specialStatePrintFactory = -7;

	/// <summary>
	/// Awake prefixes this with "PF_" to find the armoured truck node that MapUI shows and hides.
	/// </summary>
	private static readonly string modelNameArmouredCar = "MET_ArmouredCar";
	private static readonly string modelNameSafe = "MET_Safe";

	/// <summary>
	/// Created in Awake and set to null in Shutdown, so it is only usable between those two calls.
	/// </summary>
	private MenuMode_MainMenu.MapUI mapUI;

	/// <summary>
	/// The map prefab instance made in PreAwake; Shutdown destroys it.
	/// </summary>
	private GameObject mapUIGo;

	/// <summary>
	/// Awake stores this so that Shutdown can destroy every effect object parented under it.
	/// </summary>
	private Transform mapUIEffectAttach;

	/// <summary>
	/// Shows a blocking wait dialog while the mission's stages load from the server, then hands the
	/// mission to the jobs mode and switches to it; on error it goes to the shared server error
	/// handler instead.
	/// </summary>
	public static void ShowMissionDialog_Async( MissionData missionData )
	{
		UIHelper.ShowServerWaitDialog( 0f );

		// The wait dialog must be dismissed in both branches, or input stays blocked behind it.
		missionData.EnumerateStages( delegate( bool error )
		{
			UIHelper.DismissServerWaitDialog();
			if ( error == false )
			{
				// The jobs mode object is fetched raw and primed with the mission before the
				// transition, so it has its data when it begins.
				MenuMode_Jobs menuModeJobs = MonoSingleton<MenuController>.Instance.RawLogicMode( MenuController.MenuModes.jobs ) as MenuMode_Jobs;
				menuModeJobs.SetMissionData( missionData );
				MissionManager.ActiveUIMissionData = missionData;
				MenuController.TransitionToMode( MenuController.MenuModes.jobs );
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		} );
	}

	/// <summary>
	/// Picks one armoured car mission at random from those with the lowest local play count, then
	/// starts it. Example: play counts 3, 1, 1 and 5 sort to 1, 1, 3, 5, so the two missions played
	/// once are the candidates.
	/// </summary>
	private static bool StartArmouredCarMission()
	{
		// we need to sort the the available array so we can pull the least used mission consistently
		List<KeyValuePair<int, string>> unsortedMissionPlays = new List<KeyValuePair<int, string>>();
		foreach ( string missionUID in MetaConstsManager.metaConsts.armouredCarMissionUIDs )
		{
			KeyValuePair<int, string> plays = new KeyValuePair<int, string>( MonoSingletonAuto<MissionManager>.Instance.LocalMissionStats().TotalPlays( missionUID ), missionUID );
			unsortedMissionPlays.Add( plays );
		}
		unsortedMissionPlays.Sort(
			delegate ( KeyValuePair<int, string> x, KeyValuePair<int, string> y ) // copying comparison code from KeyValuePair, e.g key sort
			{
				return x.Key - y.Key; 
			}
		);

		// we want to pick a random mission among the least played missions (at least one mission)
		int totalOptions = unsortedMissionPlays[0].Key; // start with the least played missions
		// Counts the leading run of entries that share the smallest play count; in the example the
		// loop stops at 3 and leaves optionsCount at 2. The first entry always matches itself, so
		// the count is at least one for a non-empty list.
		int optionsCount = 0;
		foreach ( KeyValuePair<int, string> unsortedMissionPlay in unsortedMissionPlays )
		{
			if ( totalOptions < unsortedMissionPlay.Key )
			{
				break;
			}
			else
			{
				++optionsCount;
			}
		}

		// The index comes from RandomInt(optionsCount - 1), which is RandomInt(1) in the example;
		// the list is sorted, so any index within the run points at a least-played mission.
		string selectedMissionUID = unsortedMissionPlays[ ZALVATIA.Rand.RandomInt( optionsCount - 1 ) ].Value;
		return StartArmouredCarMission_Async( selectedMissionUID );
	}

	/// <summary>
	/// Returns false only when the mission id is unknown. True means only that the stage request
	/// was sent, because its outcome arrives later in the callback.
	/// </summary>
	private static bool StartArmouredCarMission_Async( string missionUID )
	{
		MissionData missionData = MonoSingletonAuto<MissionManager>.Instance.Mission( missionUID );
		if ( missionData == null ) return false;

		UIHelper.ShowServerWaitDialog( 0f );

		missionData.EnumerateStages( delegate( bool error )
		{
			UIHelper.DismissServerWaitDialog();
			if ( error == false )
			{
				MenuMode_Jobs menuModeJobs = MonoSingleton<MenuController>.Instance.RawLogicMode( MenuController.MenuModes.jobs ) as MenuMode_Jobs;
				menuModeJobs.SetMissionData( missionData );
				MissionManager.ActiveUIMissionData = missionData;

				// Unlike ShowMissionDialog_Async, this path also turns the job cards UI on before
				// the transition.
				MonoSingleton<MenuController>.Instance.JobCardsUIEnabled = true;
				MenuController.TransitionToMode( MenuController.MenuModes.jobs );
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		} );

		return true;
	}

#region Battle Log Reminder

	/// <summary>
	/// The player-prefs key holding the last time the battle log was viewed, stored as the string
	/// form of DateTime.ToBinary.
	/// </summary>
	private static readonly string prefKeyBattleLogLastViewed = "UI_PVP_BattleLog_LastViewed";

	/// <summary>
	/// Overload for callers that want only the state, not the last-viewed time.
	/// </summary>
	public static BattleLogState GetPVPBattleLogState()
	{
		ServerTime dummy;
		return GetPVPBattleLogState( out dummy );
	}

	/// <summary>
	/// Returns None when there is no log or no entry newer than the last view. Otherwise it returns
	/// Attacked or AttackedAndDestroyed, depending on the net trophy change over the new entries.
	/// </summary>
	public static BattleLogState GetPVPBattleLogState(out ServerTime battleLogLastViewed)
	{
		// A fixed early default, so that with no saved value every log entry counts as new.
		battleLogLastViewed = new ServerTime( new DateTime( 2000, 1, 1 ) ); // earlier than trophy claim date
		BattleLogState battleLogState = BattleLogState.None;

		List<MetaPvPBattleLog> battleLog = MonoSingletonAuto<ProfileManager>.Instance.PvpBattleLog;
		if ( battleLog != null && battleLog.Count > 0 )
		{
			if ( PlayerPrefsHelper.ContainsKey( prefKeyBattleLogLastViewed ) )
			{
				string lastViewed = PlayerPrefsHelper.ReadString( prefKeyBattleLogLastViewed, string.Empty );
				if ( lastViewed.Length > 0 )
				{
					// Reverses the ToBinary string written by DoneShowPVPBattleLog.
					DateTime dateTime = DateTime.FromBinary( Convert.ToInt64( lastViewed ) );
					battleLogLastViewed = new ServerTime( dateTime );
				}
			}

			int trophyChangeCount = 0; // positive is a gain, -ve is a loss
			bool hasAttackers = false;
			foreach ( MetaPvPBattleLog entry in battleLog )
			{
				// Only entries whose timestamp passes IsInTheFuture against the last-viewed time
				// take part in the sum.
				if ( entry.TimeStamp.IsInTheFuture( battleLogLastViewed ) )
				{
					hasAttackers = true; // we count all attackers regardless of trophy count since we want to reorder plots w/ new attackers

					foreach ( string delta in entry.RewardDelta )
					{
						if ( delta.Contains( "commodityTrophy" ) )
						{							
							// Deltas have the form "commodityTrophy:<n>", and the number after the
							// colon is the amount. A value that fails to parse contributes 0.
							string[] splitDelta = delta.Split( new char[] { ':' } );

							int trophyCount = 0;
							int.TryParse( splitDelta[ 1 ], out trophyCount );
							// A defeat turns the amount into a loss. Example: a win of
							// "commodityTrophy:5" and a defeat of "commodityTrophy:8" give 5 - 8 =
							// -3, which is AttackedAndDestroyed.
							trophyCount = entry.Defeated ? -trophyCount : trophyCount;
							
							trophyChangeCount += trophyCount;
						}
					}
				}
			}

			// A new entry with no trophy deltas still sets hasAttackers, so it reports Attacked
			// with a sum of 0.
			if ( hasAttackers )
			{
				if ( trophyChangeCount >= 0 ) // count 0 as positive as well
				{
					battleLogState = BattleLogState.Attacked;
				}
				else
				{
					battleLogState = BattleLogState.AttackedAndDestroyed;
				}
			}
		}

		return battleLogState;
	}
	
	/// <summary>
	/// Saves the current server time as the last-viewed mark, so that later calls to
	/// GetPVPBattleLogState only count entries newer than this.
	/// </summary>
	public static void DoneShowPVPBattleLog()
	{
		PlayerPrefsHelper.WriteString( prefKeyBattleLogLastViewed, MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().ToBinary().ToString() );
	}

#endregion
	

#region MenuMode

	/// <summary>
	/// Instantiates the first prefab of the "Map3D" data holder and parents it there, keeping the
	/// instance in mapUIGo for Shutdown.
	/// </summary>
	public void PreAwake( MenuController menuController )
	{
		GameObject sceneRootNode = MenuController.GetSceneRootNode( modeScene );
		UIDataHolder uiDataHolderMap = Helper.FindInChildren<UIDataHolder>( sceneRootNode, "Map3D" );
		
		GameObject goMapPfb = uiDataHolderMap.prefabs[ 0 ];
		GameObject goMap = UnityEngine.Object.Instantiate( goMapPfb ) as GameObject; // better be instantiated in PreAwake because some UI items rely on being setup in Awake
		goMap.transform.localPosition = Vector3.zero;
		goMap.transform.parent = uiDataHolderMap.transform;
		mapUIGo = goMap;
	}

	/// <summary>
	/// Builds MapUI and binds it to the named nodes under the mode's scene root. The lookups search
	/// the whole root, which by now also holds the map instance that PreAwake parented under Map3D.
	/// </summary>
	public override void Awake( MenuController menuController )
	{
		base.Awake( menuController );

		this.mapUI = new MenuMode_MainMenu.MapUI();

		GameObject sceneRootNode = MenuController.GetSceneRootNode( modeScene );     
		this.mapUIEffectAttach = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: UIEffectAttach" );

		UICanvas uiCanvasMap = Helper.FindInChildren<UICanvas>( sceneRootNode, "Canvas: Map" );
		UIBorder uiBorderMapBackground = Helper.FindInChildren<UIBorder>( sceneRootNode, "Border: Map Background" );
		Transform goMap = Helper.FindInChildren<Transform>( sceneRootNode, "MAP_Mainland" );
		Transform goTreesMounts = Helper.FindInChildren<Transform>( sceneRootNode, "MAP_TreesMounts" );
		Transform goFX_Cinema_Sparkles = Helper.FindInChildren<Transform>( sceneRootNode, "PF_MET_Cinema_Sparkles" );
		Transform goFX_Extortion_Fist = Helper.FindInChildren<Transform>( sceneRootNode, "PF_MET_Fist" );
		Transform goArmouredTruck = Helper.FindInChildren<Transform>( sceneRootNode, "PF_"+modelNameArmouredCar );
		Transform goGridEffectAttach = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: EffectAttach" );
		Transform goPropertyDialog = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: PropertyOptions" );
		Transform goPVPEnemyDialog = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: PVPEnemyOptions" );
		Transform goPVPPlayerDialog = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: PVPPlayerOptions" );
		Transform goPHSRoot = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: Pick Home State" );
		Transform goGPRoot = Helper.FindInChildren<Transform>( sceneRootNode, "Grid: Generic Prompt" );

		// Bind must come before Begin, because Begin calls Setup and the Show methods on the bound
		// objects.
		mapUI.Bind(
			uiCanvasMap,
			uiBorderMapBackground,
			goMap.gameObject,
			goTreesMounts.gameObject,
			goFX_Cinema_Sparkles.gameObject,
			goFX_Extortion_Fist.gameObject,
			goArmouredTruck.gameObject,
			goGridEffectAttach.gameObject,
			mapUIEffectAttach.gameObject,
			goPropertyDialog.gameObject,
			goPVPEnemyDialog.gameObject,
			goPVPPlayerDialog.gameObject,
			goPHSRoot.gameObject,
			goGPRoot.gameObject
		);
	}

	/// <summary>
	/// The order matters: listeners first, then the scene setup (which binds the offer button and
	/// runs mapUI.Setup), and only then the choice of how the map is shown, which depends on map
	/// setup and the current tutorial step.
	/// </summary>
	public override void Begin( MenuController menuController, int prevMode )
	{
		base.Begin( menuController, prevMode );

		RegisterEventListeners();

		InitMenuScene( menuController ); // always init the menu even if the components are not visible

		AddButtonHandlers();

		ModalTopStripDialog.Enable();

		// With a set-up map, the mob bank tutorial steps hide the bottom strip, and all other
		// cases show the default map, possibly starting the job intro of the home-state tutorial.
		if ( PlayerMapManager.GetMapIsSetup() )
		{
			switch (UITutorialArrowHelpers.tutorialType) 
			{
				case UITutorialArrowHelpers.TutorialType.BuildMobBank_Intro:
					ModalBottomStripDialog.Disable();
					break;
				case UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState:
				case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot:
					ModalBottomStripDialog.Disable();
					mapUI.ShowForBuildMobBank();
					break;
				default:
					ModalBottomStripDialog.Enable();
					mapUI.ShowAsDefault();
		
					if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("selectHomeState"))
					{
						if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.None) 
						{
							TutorialDialog.DoSelectHomeState_SelectJobIntro();
						}
					}
					break;
			}
		}
		else
		{
			ModalBottomStripDialog.Disable();
			// With no map set up, the pick-home-state view shows for the ChooseState and None
			// steps or whenever debugNewTutorial is off. The enter-name view is reached only with
			// that debug flag on and the EnterName step active.
			if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState || UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.None || !MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial)
			{
				mapUI.ShowForPickHomeState();
			}
			else if ( UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_EnterName )
			{
				mapUI.ShowForEnterName();
			}
		}

		MenuController.PlayUIMusic();
		EventManager.BroadcastEvent( "OnBeginMainMenu", null, null );
		
		MenuController.EnableSkyboxCamera( true );
		MenuController.ForceUIRootUpdate( modeScene );
		ModalBottomStripDialog.ForceUpdate();

		mapUI.InitializeEffectExtortion(false, null); // Update any extortions magnets and fist

		// Coming back from one of these four modes re-selects the state the player had selected,
		// so the map reopens where it was left.
		if ( mapUI.selectedStateIndex != -1 )
		{
			if ( prevMode == ( int )MenuController.MenuModes.jobs ||
			     prevMode == ( int )MenuController.MenuModes.statsDetailed ||
			     prevMode == ( int )MenuController.MenuModes.questFinder ||
			     prevMode == ( int )MenuController.MenuModes.options )
			{
				mapUI.SelectStateIcon( mapUI.selectedStateIndex );
			}
		}

		if (prevMode == (int)MenuController.MenuModes.updatePVPBattleLog)
		{
			// coming back from the battle log viewer we need to update the safe house
			// having a battle log now is reason enough to show the player attacked and lost indicator
			mapUI.UpdatePVPSafeHouseModel( BattleLogState.None );
		}

		// The main menu offer trigger takes priority. Only when it shows nothing does the
		// beat-the-bank nag get a chance, and showing the shop returns early, which skips the VIP
		// check below.
		if ( !MenuMode_Helpers.ProcessOfferTriggerPoint( OfferManager.triggerPointID_OnMainMenu_Begin ) )
		{
			// the player should be ready before we start seeing this deal
			if ( MonoSingletonAuto<OfferManager>.Instance.ShowBeatTheBank() && 
				 MonoSingletonAuto<OfferManager>.Instance.DoBeatTheBankNag() &&
				!TutorialDialog.IsActive() )
			{
				ModalShopDialog modalShopDialog = ModalShopDialog.FindDialogObject( "UIRoot:ShopDialog" );
				if ( modalShopDialog != null && modalShopDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ) ) // if we dont have a scene to attach to we bail out
				{
					modalShopDialog.SetActionHandler( null );
					modalShopDialog.SetCloseHandler( null );
					modalShopDialog.InvokeDialog( false );
					return;
				}
			}
		}

		// The VIP dialog is held back while a tutorial dialog is active.
		if ( !TutorialDialog.IsActiveCheap() && MonoSingletonAuto<MetaVIPManager>.Instance.HasVIPChanged() )
		{
			ModalVIPDialog.Invoke( true );
		}
	}

	/// <summary>
	/// Runs every frame to refresh the timed-offer countdown.
	/// </summary>
	public override void Update( MenuController menuController )
	{
		UpdateActiveOffers();
	}

	public override void LateUpdate( MenuController menuController )
	{
		base.Update( menuController );

		mapUI.LateUpdate();

		// UpdateProfile returns true when it starts a profile request, and only then is a wait
		// dialog shown. The callback dismisses that dialog and rebuilds the map through PostSetup,
		// even on error.
		if ( MonoSingletonAuto<PVPManager>.Instance.UpdateProfile(
			delegate( bool error )
			{
				UIHelper.DismissServerWaitDialog();

				mapUI.PostSetup();

				if ( error == true )
				{
					ServerErrorHandler.ProcessServerError();
				}
			}
		) )
		{
			UIHelper.ShowServerWaitDialog( -1f );
		}
	}

	/// <summary>
	/// Undoes Begin's per-visit setup; the objects made in Awake stay alive until Shutdown.
	/// </summary>
	public override void End( MenuController menuController, int nextMode )
	{
		mapUI.OnEnd();

		RemoveButtonHandlers();

		RemoveEventListeners();
	}

	/// <summary>
	/// mapUI is null-checked because Shutdown may run without Awake having completed.
	/// </summary>
	public override void Shutdown( MenuController menuController )
	{
		if ( mapUI != null )
		{
			mapUI.OnShutdown();
		}
		
		GameObject.Destroy( mapUIGo );

		// Effect objects spawned under the UI effect attach point are not part of mapUIGo, so they
		// are destroyed one by one here.
		if ( mapUIEffectAttach != null )
		{
			List<GameObject> fxEffectsChildren = Helper.FetchChildList(mapUIEffectAttach.transform);
			
			foreach( GameObject fxChild in fxEffectsChildren)
			{
				GameObject.Destroy(fxChild);
			}
		}


		mapUI = null;
		mapUIGo = null;
	}

#endregion

#region Button Handlers

	private void AddButtonHandlers()
	{
	}

	/// <summary>
	/// Pairs with the InstallEventHandlers call in InitMenuScene, which runs on every Begin, so
	/// handlers do not pile up across visits.
	/// </summary>
	private void RemoveButtonHandlers()
	{
		activeOfferButton.RemoveEventHandlers();
	}

#endregion

#region Update

	public void PerformOnGUI() // implicit call from MenuController
	{
		MenuController.OnGUI_TestDebugMenu( MenuController.MenuModes.mainMenu );
	}

	/// <summary>
	/// Disables every camera and then enables only this scene's camera before pointing the UI root
	/// at it.
	/// </summary>
	private void InitMenuScene( MenuController menuController )
	{
		MenuController.DisableAllCameras();

		Camera camMainMenu = MenuController.GetSceneCamera( modeScene );
		camMainMenu.GetComponent<Camera>().enabled = true;

		MenuController.SetUIRootCamera( modeScene );

		GameObject rootSceneUINode = MenuController.GetSceneRootNode( modeScene );
		this.activeOfferGrid = Helper.FindInChildren<UIGrid>( rootSceneUINode, "Grid: ActiveOffer" );
		this.activeOfferText = Helper.FindInChildren<UITextBlock>( activeOfferGrid.gameObject, "TextBlock" );
		UIButton uiButtonActiveOffer = Helper.FindInChildren<UIButton>( activeOfferGrid.gameObject, "Button: ActiveOffer" );
		// The button is bound again on every visit; RemoveButtonHandlers detaches it at End.
		this.activeOfferButton.Bind( uiButtonActiveOffer, OnClickActiveOffer );
		this.activeOfferButton.InstallEventHandlers();

		this.mapUI.Setup();
	}

	public void CloseLists()
	{
		mapUI.CloseLists();
	}

	public void FocusOnHomeState()
	{
		mapUI.FocusOnHomeState();
	}

#endregion

#region Active Offers

	private UIGrid activeOfferGrid;
	private UITextBlock activeOfferText;
	private XUIButton activeOfferButton = new XUIButton();

	/// <summary>
	/// Shows the grid only while a timed offer runs, and places it just below the top strip's grid.
	/// </summary>
	private void UpdateActiveOffers()
	{
		if ( MonoSingletonAuto<OfferManager>.Instance.ActiveTimedOffer() )
		{
			TimeSpan remainingOfferTime = MonoSingletonAuto<OfferManager>.Instance.GetRemainingOfferTime();
			// Only the hours, minutes and seconds parts are shown. Example: 1 day, 2 hours, 3
			// minutes and 4 seconds displays as "02:03:04".
			string remainingOfferTimeFormatted = string.Format( "{0:00}:{1:00}:{2:00}", remainingOfferTime.Hours, remainingOfferTime.Minutes, remainingOfferTime.Seconds );

			activeOfferGrid.Visibility = UIElement.VisibilityType.Visible;
			activeOfferText.Text = remainingOfferTimeFormatted;

			UIRoot uiRootTop = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_topStrip as UIRoot;
			if ( uiRootTop )
			{
				UIGrid goTopGrid = Helper.FindInChildren<UIGrid>( uiRootTop.gameObject, "Grid" );
				// The vertical offset equals the top strip grid's rendered height, so the
				// countdown sits directly under it.
				this.activeOfferGrid.RenderTransform.offset = new Vector2( 0.0f, goTopGrid.RenderSize.height );
			}
		}
		else
		{
			this.activeOfferGrid.Visibility = UIElement.VisibilityType.Hidden;
		}
	}

	private void OnClickActiveOffer( UIControl ctrl )
	{
		string offerUID	= MonoSingletonAuto<OfferManager>.Instance.ActiveTimedOfferUID();
		// An empty UID means there is no active timed offer, so a click does nothing.
		if ( offerUID == string.Empty ) return;

		MenuMode_Helpers.PresentOffer( offerUID );
	}

#endregion

#region Event Managers

	// abstract event managers used by this mode	

	private ZALVATIA.EventSet.EventDelegate eventDelOnButtomStripCustomButton;

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

#endregion

#region Transition End

	/// <summary>
	/// Returning false holds the controller's transition. The coroutine finishes it later by
	/// calling ChangeModeOnTransitionEnd.
	/// </summary>
	public override bool CanChangeModeOnTransitionEnd() // return false if you want to halt the controller scene transition temporarily
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine( TransitionEnd_Async() );
		return false;
	}

	/// <summary>
	/// Waits, one frame at a time, for the end-of-mode offer trigger to report back, then restores
	/// the control-event flag and releases the held transition.
	/// </summary>
	private IEnumerator TransitionEnd_Async()
	{
		bool complete = false;
		// The flag's value is captured before the trigger runs, so that whatever the trigger does
		// to it is undone once it completes.
		bool prevProcessControlEvents = UIManager.ProcessControlEvents;

		MenuMode_Helpers.ProcessOfferTriggerPoint( OfferManager.triggerPointID_OnMainMenu_End, delegate ( bool error )
		{
			complete = true;
		} );

		while ( complete == false )
		{
			yield return Core.WaitForEndOfFrame;
		}

		UIManager.ProcessControlEvents = prevProcessControlEvents;

		ChangeModeOnTransitionEnd();
	}

#endregion

#region ZALVATIA.SceneManagement

	/// <summary>
	/// This mode needs only its own scene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[]
		{
			modeScene
		};
	}

#endregion

#region MapUI

	public sealed partial class MapUI
	{ 
		/// <summary>
		/// Player-prefs keys for the map camera position that Bind reads, each falling back to a
		/// fixed default.
		/// </summary>
		private static readonly string preferenceMapCamPosX = "UI_MapCam_PosX3";
		private static readonly string preferenceMapCamPosY = "UI_MapCam_PosY3";
		private static readonly string preferenceMapCamPosZ = "UI_MapCam_PosZ3";

		/// <summary>
		/// Map children whose names start with "0000" are not numbered states; these two names pick
		/// out the cinema and the print factory.
		/// </summary>
		private static readonly int stateIndexCinema = -1;
		private static readonly string stateNameCinema = "0000_Cinema";
		private static readonly string stateNamePrintFactory = "0000_PrintFactory";

		/// <summary>
		/// Static flags that other code can set to ask for the state icons, resource icons or PVP
		/// enemies to be refreshed.
		/// </summary>
		public static bool refreshStateIcons = false;
		public static bool refreshResourceIcons = false;
		public static bool refreshPVPEnemies = false;

		private UICanvas uiCanvasMap;
		private UIBorder uiBorderMapBackground;

		private GameObject go3DMap;
		private GameObject go3DTreesMounts;

		private GameObject goGridEffectAttach;
		private GameObject goGridUIEffectAttach;
		/// <summary>
		/// Indexed by the two-digit prefix of each state's child name; names whose index is outside
		/// 0 to 48 are skipped.
		/// </summary>
		private StateUIData[] stateUIData = new StateUIData[ 49 ];
		private CinemaUI cinemaUI = new CinemaUI();
		private List<PVPEnemyBaseUI> pvpEnemyBaseUI = new List<PVPEnemyBaseUI>();
		private PrintFactoryUI printFactoryUI = new PrintFactoryUI();
		private GameObject goArmouredTruck;
		private GameObject goExtortionFist;

		// state management
		public static int flagResourceAsUpgrading = -1;
		/// <summary>
		/// Plot indices grouped by ownership status, rebuilt by CachePlotLists at the start of
		/// RefreshAll.
		/// </summary>
		private HashSet<int> plotIndicesHome = new HashSet<int>();
		private HashSet<int> plotIndicesOwned = new HashSet<int>();
		private HashSet<int> plotIndicesAvailable = new HashSet<int>();
		private HashSet<int> plotIndicesUnavailable = new HashSet<int>();

		public GameObject goPickHomeStateRoot;
		private int purchaseStateIndex;
		private XUIButton buttonPHSPicked = new XUIButton();
		private UITextBlock uiTextBlockPHSStateName;

		// popup dialogs
		private PropertyOptionsUI propertyOptionsUI = new PropertyOptionsUI();
		private PVPEnemyPropertyOptionsUI pvpEnemyPropertyOptionsUI = new PVPEnemyPropertyOptionsUI();
		private PVPPlayerPropertyOptionsUI pvpPlayerPropertyOptionsUI = new PVPPlayerPropertyOptionsUI();

		// generic prompt
		private GameObject goGenericPromptRoot;
		private UITextBlock uiTextBlockGPPrompt;

		// touch controls
		private float mapScale = 1.0f;
		private float lastGoodMapScale;
		private float mapRotation = 0.0f;
		private TouchPanData touchPanData = new TouchPanData();
		private TouchPinchZoomData touchPinchZoomData = new TouchPinchZoomData();
		private Vector3 mouseDownPosStart = Vector3.zero;
		private Vector3 mouseDownPos = Vector3.zero;
		private Vector3 touchWorldPosStart = Vector3.zero;
		private Vector3 touchCameraPosStart = Vector3.zero;
		private Vector3 zoomVector = Vector3.zero;
		private readonly float minDeltaForDrag = 15.0f; // move a minimum of 15px before allowing a drag to commence
		private readonly float maxDeltaForClick = 30.0f; // move a maximum of 30px when clicking on a state icon. images are 84px wide
		/// <summary>
		/// The range that mapScale is held within during pinch zoom.
		/// </summary>
		private readonly float minMapScale = 0.7f;
		private readonly float maxMapScale = 8.0f;

		private bool touchHasOccurred = false; // when we update the map we need to know if it was our touch event that was responsible for this
		private int touchHeldFrameCount = 0;
		private bool panOrPinchZoomHasOccurred = false;
		private bool tapHasOccurred = false;

		private Camera mapCamera;

		/// <summary>
		/// Armoured truck timing values loaded from player prefs in Bind; a zero in any of them
		/// resets the cycle.
		/// </summary>
		private long armouredTruckTicksStored = 0;
		private long armouredTruckWaitTime = 0;
		private long armouredTruckAppearTime = 0;

		/// <summary>
		/// -1 means no state is selected; Begin re-selects a state that is not -1 after returning
		/// from certain modes.
		/// </summary>
		public int selectedStateIndex = -1;
		private int plotIndexUpdateCount = 0;
		private List<StateUIData> activeUIStateValueItems = new List<StateUIData>();

		// Tutorial Modifications
		private ZALVATIA.TimelineController ctrlTutorialBounce;
		private float panDeltaX = 0.0f;
		private float panDeltaY = 0.0f;
		private float scaleDeltaX = 0.0f;
		private int tutorialPickStateIndex = 0;
		/// <summary>
		/// State indices used by the tutorial; tutorialPickStateIndex holds the position in this
		/// array.
		/// </summary>
		private int[] tutorialPickStates = new int[] { 47, 13, 29, 41 };

		/// <summary>
		/// Static, so the chosen values outlive a single MapUI instance.
		/// </summary>
		public static int selectedPickHomeStateIndex = 4;
		public static int selectedBuildMobBankStateIndex = -1;

		/// <summary>
		/// Hooks the popups and prompts to their nodes, builds one StateUIData for each numbered
		/// map child, binds the cinema, print factory and PVP enemy bases, and then restores the
		/// camera pose and the armoured truck timers from player prefs.
		/// </summary>
		public void Bind( UICanvas uiCanvasMap,
			UIBorder uiBorderMapBackground, 
			GameObject go3DMap, 
			GameObject go3DTreesMounts, 
			GameObject goCinemaSparkles,
			GameObject goExtortionFist,
			GameObject goArmouredTruck,
			GameObject goGridEffectAttach, 
			GameObject goGridUIEffectAttach, 
			GameObject goPropertyOptions,
			GameObject goPVPEnemyPropertyOptions,
			GameObject goPVPPlayerPropertyOptions,
			GameObject goPickHomeStateRoot,
			GameObject goGenericPromptRoot )
		{
			this.propertyOptionsUI.Bind( goPropertyOptions );
			this.pvpEnemyPropertyOptionsUI.Bind( goPVPEnemyPropertyOptions );
			this.pvpPlayerPropertyOptionsUI.Bind( goPVPPlayerPropertyOptions );

			// The truck and fist start hidden; later map updates decide when to show them.
			this.uiCanvasMap = uiCanvasMap; // from dialog list
			this.uiBorderMapBackground = uiBorderMapBackground;

			this.goGridEffectAttach = goGridEffectAttach;
			this.goGridUIEffectAttach = goGridUIEffectAttach;

			this.mapCamera = MenuController.GetMap3DCamera();
			MenuController.SetMap3DCameraSortMode( UnityEngine.TransparencySortMode.Orthographic );

			this.go3DMap = go3DMap;
			this.go3DTreesMounts = go3DTreesMounts;
			this.goExtortionFist = goExtortionFist;
			this.goArmouredTruck = goArmouredTruck;

			if ( this.goArmouredTruck != null )
			{
				this.goArmouredTruck.gameObject.SetActive( false );
			}
			
			if ( this.goExtortionFist != null )
			{
				this.goExtortionFist.gameObject.SetActive( false ); 
			}

			this.goPickHomeStateRoot = goPickHomeStateRoot;
			uiTextBlockPHSStateName = Helper.FindInChildren<UITextBlock>( this.goPickHomeStateRoot, "TextBlock: StateName" );
			// The done button of the pick-home-state panel calls OnClickPickedHomeState; the panel
			// stays inactive until a Show method opens it.
			this.buttonPHSPicked.Bind( Helper.FindInChildren<UIButton>( this.goPickHomeStateRoot, "Button: DoneHomeState" ), OnClickPickedHomeState, XUIButton.StateType.AnimateBorderColours );
			this.buttonPHSPicked.InstallEventHandlers();
			this.goPickHomeStateRoot.SetActive( false );

			this.goGenericPromptRoot = goGenericPromptRoot;
			uiTextBlockGPPrompt = Helper.FindInChildren<UITextBlock>( this.goGenericPromptRoot, "TextBlock: Prompt" );
			this.goGenericPromptRoot.SetActive( false );

			// obtain all the state icons
			foreach ( GameObject child in Helper.FetchChildList( this.go3DMap.transform ) )
			{
				// The Mexico child is renamed from 50 to 48 so that it fits the 49-slot array, and
				// it is flagged so that its PVP enemy bases get bound.
				bool isMexico = false;

				if ( child.name == "50_Mexico" )
				{
					child.name = "48_Mexico";
					isMexico = true;
				}

				// Example: "48_Mexico" does not start with "0000", so its first two characters
				// parse to index 48.
				if ( child.name.Substring( 0, 4 ) != "0000" )
				{
					int childIndex = int.Parse( child.name.Substring( 0, 2 ) );
					if ( childIndex >= 0 && childIndex < this.stateUIData.Length )
					{
						StateUIData stateItem = new StateUIData();
						stateItem.Bind( child, this.goExtortionFist, this.go3DTreesMounts, childIndex, this.mapCamera, this.goGridEffectAttach, this.goGridUIEffectAttach );
						this.stateUIData[ childIndex ] = stateItem;
					}
					
					// The PVP enemy bases are collected in child order, and PostSetup pairs list
					// position i with PVPEnemyBase(i).
					if ( isMexico )
					{
						// building PVP enemy UI objects into the 50_Mexico hierarchy since the indices were switched without switching the art
						foreach ( GameObject childState in Helper.FetchChildList( child.transform ) )
						{
							if ( childState.name.Contains( "pvpEnemyBase" ) )
							{
								PVPEnemyBaseUI pvpEnemyBase = new PVPEnemyBaseUI();
								this.pvpEnemyBaseUI.Add( pvpEnemyBase );
								pvpEnemyBase.Bind( childState, this.mapCamera );
							}
						}
					}
				}
				else if ( child.name == MenuMode_MainMenu.MapUI.stateNameCinema )
				{
					cinemaUI.Bind( child, this.mapCamera, goCinemaSparkles );
				}
				else if ( child.name == MenuMode_MainMenu.MapUI.stateNamePrintFactory )
				{
					printFactoryUI.Bind( child, this.mapCamera );
				}
			}

			// The camera position comes from prefs with these defaults, while the rotation is
			// always forced to the fixed angle.
			Vector3 hardCodedCameraPosition = new Vector3( 0.70f, 23.00f, 5.00f );
			Vector3 hardCodedCameraRotation = new Vector3( 80.0f, 180.0f, 0.0f );

			this.mapCamera.transform.localPosition = new Vector3( 
				PlayerPrefsHelper.ReadFloat( preferenceMapCamPosX, hardCodedCameraPosition.x ),
				PlayerPrefsHelper.ReadFloat( preferenceMapCamPosY, hardCodedCameraPosition.y ),
				PlayerPrefsHelper.ReadFloat( preferenceMapCamPosZ, hardCodedCameraPosition.z )
			); // sometimes the camera x,y,z values are wrong which immediately makes the cameras partially out of the main screen bound

			this.mapCamera.transform.eulerAngles = hardCodedCameraRotation; // and sometimes the rotation is not coaxial so we have to hardcode this too
			
			// PlayerPrefs hold a persistent state, so need to retrieve those now
			string armouredTruckWaitTimeStr = PlayerPrefs.GetString( "armouredTruckWaitTime", "0" );
			string armouredTruckAppearTimeStr = PlayerPrefs.GetString( "armouredTruckAppearTime", "0" );
			string armouredTruckTicksStoredStr = PlayerPrefs.GetString( "ArmouredTruckCycleStartTime", "0" );

			long.TryParse( armouredTruckWaitTimeStr, out this.armouredTruckWaitTime );
			long.TryParse( armouredTruckAppearTimeStr, out this.armouredTruckAppearTime );
			long.TryParse( armouredTruckTicksStoredStr, out this.armouredTruckTicksStored );
			
			// If wait time, Appear Time or Stored tick are not saved properly,  initialize them
			if ( this.armouredTruckTicksStored == 0 || 
				 this.armouredTruckWaitTime == 0 || 
				 this.armouredTruckAppearTime == 0 )
			{
				// The cycle start is reset to the local clock's current ticks, and the values are
				// then stored again.
				this.armouredTruckTicksStored = System.DateTime.Now.Ticks;
				StoreArmouredTruckPlayerPrefs();
			}

			MenuController.EnableMapCamera( true );

			ctrlTutorialBounce = UITutorialArrow.GetTimelineController();
			// The shared tutorial arrow timeline calls back into this map for its bounce loop.
			ctrlTutorialBounce.EventCallback = new ZALVATIA.TimelineController.EventCallbackDelegate( EventCallback_TutorialBounceLoop );
		}

		/// <summary>
		/// Clears any touch that was in progress from the last visit before rebuilding the map.
		/// </summary>
		public void Setup()
		{
			this.touchHasOccurred = false;
			this.touchPanData.isActive = false;
			this.touchPinchZoomData.isActive = false;

			this.PostSetup();

			MenuController.EnableMapCamera( true );
		}

		public void RefreshAll()
		{
			// CachePlotLists runs first, so the colouring and icon setup that follow read fresh
			// plot sets.
			this.CachePlotLists();
			ColourStates();
			SetupAllStateIcons();
			SetupAllResourceIcons();
		}

		/// <summary>
		/// Rebuilds and repositions the map and installs the cinema, print factory and PVP enemy
		/// UIs, then points the tutorial arrow at the target of the current step. It also runs
		/// after each profile update in LateUpdate.
		/// </summary>
		public void PostSetup()
		{
			this.RefreshAll();
			this.PositionAndScaleMap();

			cinemaUI.InstallUI();

			// When daily login is visible but not yet active, an alarm is set for its open time
			// unless one already exists.
			bool dailyLoginViewable = MonoSingletonAuto<DailyLoginManager>.Instance.IsVisible();
			if ( dailyLoginViewable )
			{
				if ( !MonoSingletonAuto<DailyLoginManager>.Instance.IsActive() &&
					 !DailyPlayReadyNotificationTask.IsAlarmSet() )
				{
					DailyPlayReadyNotificationTask.SetAlarm( MonoSingletonAuto<DailyLoginManager>.Instance.GetOpenTime() );
				}

				printFactoryUI.InstallUI();
			}
			else
			{
				printFactoryUI.Disable();
			}

			// Each bound enemy base gets the PVP manager's entry at the same position.
			for ( int i = 0; i < this.pvpEnemyBaseUI.Count; ++i )
			{
				this.pvpEnemyBaseUI[ i ].InstallUI( MonoSingletonAuto<PVPManager>.Instance.PVPEnemyBase( i ) );
			}

			// Tutorial special case
			if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState ||
			    UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.BuildMobBank_Intro )
			{
				if( this.plotIndicesAvailable.Count() > 0 )
				{
					// Takes the first index that the hash set enumerates as the arrow target.
					int stateIndex = this.plotIndicesAvailable.ElementAt( 0 );
					this.stateUIData[ stateIndex ].notificationItem.TrackValueWithTutorialArrow();
				}
			}
			else if ( UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.PVPMexico_Intro ||
			          UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.PVPMexico_Safehouse)
			{
				// For the PVP Mexico steps, the arrow tracks the configured Mexico plot and the
				// map camera focuses on it.
				this.stateUIData[MetaConstsManager.metaConsts.pvpMexicoPlotID].resourceItem.TrackIconWithTutorialArrow();
				FocusOnState(MetaConstsManager.metaConsts.pvpMexicoPlotID);
			}
			else if ( UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.DailyLogin_Intro )
			{
				this.printFactoryUI.resourceItem.TrackWithTutorialArrow();
				FocusOnTransform( this.printFactoryUI.resourceItem.go3DMapItem.transform );
			}
		}
	}

#endregion
}
