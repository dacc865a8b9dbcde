/*
 * Drives a two-tab job list menu, To-Do and Completed, whose pages sit side by side in one
 * horizontal scroll viewer, so the visible page is found by dividing scroll x by the viewer width.
 * Awake binds the scene and builds both lists. Begin rebuilds them only when MissionManager's
 * enumerate time stamp has changed, then applies visibility limits and refreshes panels when
 * player level or cartel state differ from the last values seen. BuildMissions sorts every mission
 * into recommended, reward, to-do and completed buckets and turns them into ListItem sequences,
 * which PageJobList instantiates as headings, separators and JobPanel rows. Each frame, Update
 * syncs the tab highlight and the active page with scrolling and updates that page's panels, which
 * remove a panel once its mission leaves the Active state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class MenuMode_JobList_v2 : MenuMode
{
	/// <summary>
	/// Scene name used to find this mode's root node and camera, and returned as the only entry by
	/// DoEnumerateScenes.
	/// </summary>
	public static readonly string modeScene = "MenuScene_JobList_v2";
	
	/// <summary>
	/// Outer horizontal viewer holding both pages; each page is one RenderSize.width wide, so the
	/// page index is x divided by width.
	/// </summary>
	private UIScrollViewer uiScrollViewer;
	private XUITabBar uiTabBar = new XUITabBar();
	private enum ActiveTab { ToDo, Completed };
	private ActiveTab activeTab;
	private PageJobList pageToDo = new PageJobList();
	private PageJobList pageCompleted = new PageJobList();
	/// <summary>
	/// Maps each tab to its page so Update can look up the page under the current scroll position;
	/// its Count also bounds the page index clamp.
	/// </summary>
	private Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();
	private PageBase activePage;
	
	/// <summary>
	/// UID of the recommended special mission from the last BuildMissions. It replaces the helper's
	/// panel UID when the tutorial asks to focus on the special job.
	/// </summary>
	private string tutorialSpecialMissionUID = string.Empty;
	
	private readonly Color colourHeadingRed = new Color32 (230, 76, 60, 255);
	private readonly Color colourHeadingGreen = new Color32 (37, 173, 96, 255);
	
	/// <summary>
	/// Set after a rebuild; Update dismisses the server wait dialog opened by InitMenuScene once
	/// card assets stop loading.
	/// </summary>
	private bool waitingForCardImages = false;
	/// <summary>
	/// Number of remaining frames in which Update fully invalidates the outer viewer; it only
	/// counts down on frames where the viewer is active in the hierarchy.
	/// </summary>
	private int invalidateOnceActiveCount = 0;
	/// <summary>
	/// MissionManager enumerate time stamp the lists were last built from; Begin compares it for
	/// inequality to decide whether to rebuild.
	/// </summary>
	private int missionEnumerateTimeStamp = -1;
	/// <summary>
	/// Player level, cartel ID and member count last seen by Begin; a change in any of them
	/// triggers RefreshPanels on both pages.
	/// </summary>
	[System.NonSerializedAttribute] private int lastGoodPlayerLevel;
	[System.NonSerializedAttribute] private int lastGoodCartelMemberCount;
	[System.NonSerializedAttribute] private MetaID lastGoodCartelID = string.Empty;
	
	private UIButton uiTodoButton;
	private UIButton uiCompletedButton;
	
	/// <summary>
	/// Static, so other code can read it through GetHasRewardsToBeCollected without an instance;
	/// BuildMissions sets it from the size of the reward bucket.
	/// </summary>
	private static bool hasRewardsToBeCollected = false;
	public static bool GetHasRewardsToBeCollected()
	{
		return hasRewardsToBeCollected;
	}
	
	public void ForceListRefresh()
	{
		// Makes the next Begin see a time stamp mismatch and rebuild, unless the manager itself
		// reports -1.
		missionEnumerateTimeStamp = - 1;
	}
	
	// Menu mode
	public override void Awake( MenuController menuController )
    {
		// The order matters: tabs and pages are bound and the saved tab is read before
		// InitMenuScene, because the build at the end orders pages and scroll focus by activeTab.
		base.Awake( menuController );
		
		GameObject goSceneRoot = MenuController.GetSceneRootNode( modeScene );
		
		uiScrollViewer = goSceneRoot.FindInChildren<UIScrollViewer>("ScrollViewer: Tab Content");
		
		uiTabBar.SetEventHandler(OnClickTab);
		
		uiTodoButton = goSceneRoot.FindInChildren<UIButton>("Button: ToDo");
		uiCompletedButton = goSceneRoot.FindInChildren<UIButton>("Button: Completed");
		
		uiTabBar.AddTabButton(uiTodoButton, (int) ActiveTab.ToDo);
		uiTabBar.AddTabButton(uiCompletedButton, (int) ActiveTab.Completed);
		
		pageToDo.Bind(goSceneRoot.FindInChildren("Page root: ToDo"), this);
		pageCompleted.Bind(goSceneRoot.FindInChildren("Page root: Completed"), this);
		
		pageTable.Add(ActiveTab.ToDo, pageToDo);
		pageTable.Add(ActiveTab.Completed, pageCompleted);
		
		activeTab = (ActiveTab)PlayerPrefsHelper.ReadInt("JobListV2ActiveTab", (int)ActiveTab.ToDo);
		
		MenuController.ForceUIRootUpdate(MenuMode_JobList_v2.modeScene);
		
		// Records the stamp before building, so the first Begin only rebuilds if missions were
		// re-enumerated after Awake.
		missionEnumerateTimeStamp = MonoSingletonAuto<MissionManager>.Instance.MissionEnumerateTimeStamp();
		InitMenuScene(menuController);
	}
	
	public override void Begin(MenuController menuController, int prevMode)
    {
		base.Begin(menuController, prevMode);
		
		// Rebuilds only when the mission set has been re-enumerated since the last build;
		// otherwise the existing panels are kept and only refreshed below.
		if (MonoSingletonAuto<MissionManager>.Instance.MissionEnumerateTimeStamp() != missionEnumerateTimeStamp)
		{
			missionEnumerateTimeStamp = MonoSingletonAuto<MissionManager>.Instance.MissionEnumerateTimeStamp();
			InitMenuScene(menuController);
		}
		
		RegisterEventListeners();
		AddButtonHandlers();
		
		hasRewardsToBeCollected = false;
		
		// -1 means no limit in JobPanel.SetMissionVisibilty. A limit applies when the player has
		// no valid cartel, cartel data is missing, or the cartel has fewer members than the
		// mission minimum.
		int effectiveCartelLimit = -1;
		if (!MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()
			|| MonoSingletonAuto<ProfileManager>.Instance.CartelData == null
			|| MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers < MetaConstsManager.metaConsts.cartelMinMembersForMission)
		{
			effectiveCartelLimit = MetaConstsManager.metaConsts.jobListLimitedCartelMissionsCount;
		}
		
		int effectiveSpecialLimit = -1;
		// Special missions are capped the same way until profile progression reaches the unlock
		// value.
		if (MonoSingletonAuto<ProfileManager>.Instance.Progression() < MetaConstsManager.metaConsts.specialMissionUnlockProgression)
		{
			effectiveSpecialLimit = MetaConstsManager.metaConsts.jobListLimitedSpecialMissionsCount;
		}
		
		// Only the To-Do page gets limits; panels on the Completed page are never hidden this way.
		pageToDo.SetMissionVisibilty(effectiveCartelLimit, effectiveSpecialLimit);
		
		// Refresh the 'to be replaced' stuff on page to-do
		bool refreshPanels = false;
		// The checks are chained so that any one difference is enough; member count is only
		// compared when there is a valid cartel with data.
		if (PlayerPromotionData.GetLevel() != lastGoodPlayerLevel)
		{
			refreshPanels = true;
		}
		else if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID != lastGoodCartelID)
		{
			refreshPanels = true;
		}
		else if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()
			&& MonoSingletonAuto<ProfileManager>.Instance.CartelData != null
			&& MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers != lastGoodCartelMemberCount)
		{
			refreshPanels = true;
		}
		if (refreshPanels)
		{
			// Stores the values just compared, so the next Begin refreshes only on a further
			// change; without cartel data the count is stored as 0.
			lastGoodPlayerLevel = PlayerPromotionData.GetLevel();
			lastGoodCartelID = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID;
			if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()
				&& MonoSingletonAuto<ProfileManager>.Instance.CartelData != null)
			{
				lastGoodCartelMemberCount = MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers;
			}
			else
			{
				lastGoodCartelMemberCount = 0;
			}
			
			// Refresh resets each panel's last reveal state, so its next Update redraws locked
			// prompts, borders and the reward card from current player data.
			pageToDo.RefreshPanels();
			pageCompleted.RefreshPanels();
		}
		
		DoTutorialArrowTracking();
		
		ModalTopStripDialog.ShowBackButton(null);
		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(modeScene);
		
		// Selects the tab, snaps to it, then invalidates and forces an update, so the stored tab
		// appears at once without a scroll animation.
		uiTabBar.SelectTab((int)activeTab);
		FocusTab((int)activeTab);
		uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.All);
		MenuController.ForceUIRootUpdate(modeScene);
		
		// Update invalidates again on the next two frames in which the viewer is active in the
		// hierarchy, on top of the invalidation just above.
		invalidateOnceActiveCount = 2;
		
		// When the upgradeWeapon event is active with the SelectJob arrow type, entering this mode
		// clears the arrow type and consumes the event.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeWeapon")
			&& UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectJob)
		{
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("upgradeWeapon");
		}
		
		// dailyLogin is consumed only while the arrow type is DailyLogin_Intro, and here the arrow
		// type is left unchanged.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("dailyLogin") && UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.DailyLogin_Intro)
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("dailyLogin");
		}
	}
	
	void DoTutorialArrowTracking()
	{
		// The target UID comes from the tutorial helper and is replaced by the recommended special
		// mission's UID when the helper asks for the special job.
		string focusOnMissionUID = UITutorialArrowHelpers.GetFocusOn_JobList_PanelUID();
		if(UITutorialArrowHelpers.GetFocusOn_JobList_Special())
		{
			focusOnMissionUID = tutorialSpecialMissionUID;
		}
		
		// Populate_Async and Update also call this, including during the build run from Awake, so
		// it stops unless the controller is in the job list mode.
		if (MenuController.GetMode() != MenuController.MenuModes.jobListV2)
        {
            return;		
        }
		
		// Both pages are searched. If the mission sits on the tab that is not shown, that tab's
		// button is tracked as well; the To-Do page takes precedence when both contain it.
		bool foundTodo = pageToDo.TrackTutorialArrow(focusOnMissionUID);
		bool foundCompleted = pageCompleted.TrackTutorialArrow(focusOnMissionUID);
		if(foundTodo && activeTab != ActiveTab.ToDo)
        {
            UITutorialArrow.Track(uiTodoButton, UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
        }
        else if(foundCompleted && activeTab != ActiveTab.Completed)
        {
            UITutorialArrow.Track(uiCompletedButton, UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
        }
	}
	
	public override void Update( MenuController menuController )
    {
		base.Update(menuController);
		
		// Repeated full invalidation requested by Begin; skipped while the viewer is inactive, so
		// the count is not spent on frames where it is hidden.
		if (invalidateOnceActiveCount > 0 && uiScrollViewer != null && uiScrollViewer.gameObject.activeInHierarchy)
		{
			uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.All);
			invalidateOnceActiveCount--;
		}
		
		if (uiScrollViewer != null)
		{
			// The tab highlight follows the scroll target, so it moves as soon as a swipe or tab
			// click sets where the viewer is heading. Example: width 1080 and target x 1080 give
			// page 1, Completed; the clamp keeps overscroll within 0 to 1.
			int pageNumber = Mathf.RoundToInt(uiScrollViewer.GetTargetPosition().x / uiScrollViewer.RenderSize.width);
			pageNumber = Mathf.Clamp(pageNumber, 0, pageTable.Count - 1);
			uiTabBar.HighlightTab((int)pageNumber);
			
			// The active page follows the actual scroll position instead, so it switches once the
			// viewer is past halfway. Example: width 1080 and x 600 give 0.56, which rounds to
			// page 1.
			pageNumber = Mathf.RoundToInt(uiScrollViewer.ScrollPosition.x / uiScrollViewer.RenderSize.width);
			pageNumber = Mathf.Clamp(pageNumber, 0, pageTable.Count - 1);
			PageBase newPage;
			if (pageTable.TryGetValue((ActiveTab)pageNumber, out newPage))
			{
				// Page change path, also taken on the first frame after Populate, because Populate
				// clears activePage.
				if (newPage != activePage)
				{
					if (activePage != null)
					{
						activePage.OnLoseFocus();
					}
					
					// The swipe sound plays only when the page differs from the stored tab, so the
					// first frame after Populate, where they match, stays silent.
					if ((int)activeTab != pageNumber)
					{
						Fabric.EventManager.Instance.PostEvent("Hud/Swipe");
					}
					
					activePage = newPage;		
					activeTab = (ActiveTab)pageNumber;
					
					// The completed-jobs tutorial dialog shows the first time the Completed page
					// becomes active while its event is pending, and the event is then consumed.
					if(activeTab == ActiveTab.Completed && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstCompletedJobsTab"))
					{
						TutorialDialog.DoCompletedJobs();
						MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstCompletedJobsTab");
					}
					
					DoTutorialArrowTracking();
					
					// Saves the new page so Awake reopens on it.
					PlayerPrefsHelper.WriteInt("JobListV2ActiveTab", (int)pageNumber);
				}
				
				// Only the active page is updated each frame, so timers, reveal state redraws and
				// replacements on the other page wait until it is shown or rebuilt.
				activePage.Update();
			}
		}
		
		// Pairs with ShowServerWaitDialog in InitMenuScene.
		if (waitingForCardImages && !MonoSingletonAuto<CardMaterialManager>.Instance.AreAssetsLoading())
		{
			waitingForCardImages = false;
			UIHelper.DismissServerWaitDialog();
		}
    }
	
	public override void End( MenuController menuController, int nextMode )
	{
		// Undoes what Begin set up; pages and panels stay alive for the next Begin.
		ModalTopStripDialog.HideBackButton();
		
		RemoveButtonHandlers();
		RemoveEventListeners();
    }
	
	public override void Shutdown( MenuController menuController )
    {			
		// Each page releases its panels' card materials and destroys its stack children.
		foreach(KeyValuePair< ActiveTab, PageBase> kvp in this.pageTable)
		{
			kvp.Value.CleanUp();
		}
    }
	
	private void AddButtonHandlers()
	{
	}
	
	private void RemoveButtonHandlers()
	{
	}
	
	private void OnClickTab(int tabID)
	{
		// Only sets the target; the viewer scrolls there, and Update then switches the active
		// page. Example: tab 1 with width 1080 targets x 1080.
		Vector2 pos = new Vector3(tabID * uiScrollViewer.RenderSize.width, 0f);
		uiScrollViewer.SetTargetPosition(pos);
	}
	
	private void FocusTab(int tabID)
	{
		// Focus, target and scroll position all get the same x, so the viewer jumps to the tab
		// instead of animating.
		float pos = tabID * uiScrollViewer.RenderSize.width;
		uiScrollViewer.SetFocusPosition(new Vector3(pos, 0f, 0f));
		uiScrollViewer.SetTargetPosition(new Vector3(pos, 0f, 0f));
		uiScrollViewer.ScrollPosition = new Vector2(pos, 0f);
	}
	
	public void PerformOnGUI() {
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }
	
	private Dictionary<string,bool> BuildMissionUIDDictionary(string[] missionUIDs)
	{
		// Turns a UID array into a lookup set whose values are unused. A null or empty array gives
		// an empty dictionary, so callers can use ContainsKey without null checks; a repeated UID
		// makes Add throw.
		Dictionary<string, bool> dict = null;
		if (missionUIDs != null && missionUIDs.Length > 0)
		{
			dict = new Dictionary<string,bool>(missionUIDs.Length);
			foreach (string uid in missionUIDs)
			{
				dict.Add (uid, false);
			}
		}
		else
		{
			dict = new Dictionary<string,bool>();
		}
		return dict;
	}
	
	private bool GetIsMissionCompleted(MissionData missionData)
	{
		// A mission is complete when every meta stage is matched by a stats entry with at least
		// one win: start from the stage count and subtract one per winning entry. Example: 3
		// stages with wins 2, 0, 1 leave 1, so not complete; wins on all three leave 0, so
		// complete. A missing or null stats entry means not complete.
		bool isComplete = false;
		LocalMissionStats localStats = MonoSingletonAuto<MissionManager>.Instance.LocalMissionStats();
		List<LocalMissionStats.StageCompletionData> missionStats = null;
		if (localStats.missionStatsMap.TryGetValue(missionData.UID(), out missionStats))
		{
			if (missionStats != null)
			{
				int numStages = missionData.NumMetaStages();
				foreach (LocalMissionStats.StageCompletionData stagedata in missionStats)
				{
					if (stagedata.wins > 0)
					{
						numStages -= 1;
					}
				}
				if (numStages == 0)
				{
					isComplete = true;
				}
			}
		}
		return isComplete;
	}
	
	private void InitMenuScene( MenuController menuController )
    {
		// Makes this scene's camera the only enabled one and the UI root camera before any panels
		// are created.
		MenuController.DisableAllCameras( );
        Camera mCam = MenuController.GetSceneCamera( modeScene );
        mCam.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera ( modeScene );
		
		// Cleared before BuildMissions sets it again, so a rebuild with no special recommendation
		// leaves no stale tutorial target.
		tutorialSpecialMissionUID = string.Empty;
		
		// Stays up until Update sees that the card materials requested by the new panels have
		// finished loading.
		UIHelper.ShowServerWaitDialog();
		
		// Populate all the panels based on current mission data
		BuildMissions();
		// Populate clears activePage and snaps to activeTab, so the Update below treats the page
		// as newly entered.
		Populate();
		
		// We need to update to dispay the strings correctly in the jobs - this would normally be done at the end of the frame, but
		// we need them now for the counting
		Update(menuController);
		
		// Set after the Update above, so only a later frame's Update can dismiss the wait dialog.
		waitingForCardImages = true;
    }
	
	private void BuildMissions()
	{
		// UID sets from meta constants. VIP membership is checked first, so a VIP UID is never
		// picked as the cartel or special recommendation.
		Dictionary<string, bool> recommendedCartelMissions = BuildMissionUIDDictionary(MetaConstsManager.metaConsts.jobListRecommendedCartelMissionUIDs);
		Dictionary<string, bool> recommendedSpecialMissions = BuildMissionUIDDictionary(MetaConstsManager.metaConsts.jobListRecommendedSpecialMissionUIDs);
		Dictionary<string, bool> vipMissions = BuildMissionUIDDictionary(MetaConstsManager.metaConsts.jobListVIPMissionUIDs);
		
		List<MissionData> missionTodoData = new List<MissionData>();
		List<MissionData> missionRewardData = new List<MissionData>();
		List<MissionData> missionCompletedData = new List<MissionData>();
		// Best pick per bucket: among listed UIDs, the mission with the least remaining time wins;
		// the strict less-than keeps the earlier mission on ties.
		MissionData listRecommendedCartel = null;
		double listRecommendedCartel_shortestRemainingTime = Double.PositiveInfinity; 
		MissionData listRecommendedCartel_firstFound = null;
		MissionData listRecommendedSpecial = null;
		double listRecommendedSpecial_shortestRemainingTime = Double.PositiveInfinity; 
		MissionData listRecommendedSpecial_firstFound = null;
		MissionData listRecommendedVIP = null;
		double listRecommendedVIP_shortestRemainingTime = Double.PositiveInfinity; 
		MissionData listRecommendedStandard = null;
		
		// Each mission is placed by reveal state, then by display type. Expired and other unlisted
		// states are dropped, and Rewards go to their own bucket, listed first in the additional
		// section.
		foreach(MissionData mdTmp in MonoSingletonAuto<MissionManager>.Instance.GetMissionData())
		{
			switch(mdTmp.GetRevealState())
			{
				// Below at normal 'To-Do' jobs
				case MissionData.RevealState.Active:
				case MissionData.RevealState.Reveal:
				case MissionData.RevealState.Peek:
					switch(mdTmp.GetDisplayType())
					{
						case MissionData.DisplayType.Cartel:
							// Only Active cartel missions can be recommended, but every cartel
							// mission, including Reveal, Peek and VIP ones, is added to To-Do; the
							// chosen ones are removed again after the loop.
							if(mdTmp.GetRevealState() == MissionData.RevealState.Active)
							{
								if(vipMissions.ContainsKey(mdTmp.UID()))
								{
									// VIP mission
									if(mdTmp.RemainingTime().TotalSeconds < listRecommendedVIP_shortestRemainingTime)
									{
										listRecommendedVIP = mdTmp;
										listRecommendedVIP_shortestRemainingTime = mdTmp.RemainingTime().TotalSeconds;
									}
								}
								else
								{
									// The first non-VIP active cartel mission, used when none of
									// the recommended UIDs is present.
									if(listRecommendedCartel_firstFound == null)
									{
										listRecommendedCartel_firstFound = mdTmp;
									}
									if(recommendedCartelMissions.ContainsKey(mdTmp.UID()))
									{
										if(mdTmp.RemainingTime().TotalSeconds < listRecommendedCartel_shortestRemainingTime)
										{
											listRecommendedCartel = mdTmp;
											listRecommendedCartel_shortestRemainingTime = mdTmp.RemainingTime().TotalSeconds;
										}
									}
								}
							}
							missionTodoData.Add(mdTmp);
							break;
						
						case MissionData.DisplayType.Special:
							if(mdTmp.GetRevealState() == MissionData.RevealState.Active)
							{
								// Active special missions that local stats show as completed
								// cannot be recommended, though they still go to To-Do.
								bool complete = GetIsMissionCompleted(mdTmp);
								if (complete == false)
								{
									if(vipMissions.ContainsKey(mdTmp.UID()))
									{
										// VIP mission
										if(mdTmp.RemainingTime().TotalSeconds < listRecommendedVIP_shortestRemainingTime)
										{
											listRecommendedVIP = mdTmp;
											listRecommendedVIP_shortestRemainingTime = mdTmp.RemainingTime().TotalSeconds;
										}
									}
									else
									{
										if(listRecommendedSpecial_firstFound == null)
										{
											listRecommendedSpecial_firstFound = mdTmp;
										}
										if(recommendedSpecialMissions.ContainsKey(mdTmp.UID()))
										{
											if(mdTmp.RemainingTime().TotalSeconds < listRecommendedSpecial_shortestRemainingTime)
											{
												listRecommendedSpecial = mdTmp;
												listRecommendedSpecial_shortestRemainingTime = mdTmp.RemainingTime().TotalSeconds;
											}
										}
									}
								}
							}
							missionTodoData.Add(mdTmp);
							break;
						
						case MissionData.DisplayType.DEBUG:
							// The DEBUG display type always lands on the Completed page.
							missionCompletedData.Add(mdTmp);
							break;
						
						case MissionData.DisplayType.Unknown:
							missionTodoData.Add(mdTmp);
							break;
						
						default:
							// standard missions
							if(mdTmp.StandardMissionCompleted())
							{
								missionCompletedData.Add(mdTmp);
							}
							else if(mdTmp.GetRevealState() == MissionData.RevealState.Active && listRecommendedStandard == null)
							{
								listRecommendedStandard = mdTmp;
							}
							else
							{
								missionTodoData.Add(mdTmp);
							}
							break;
					}
					break;
				
				// Below is 'To-Do that send you straight to reward screen 
				case MissionData.RevealState.Rewards:
					missionRewardData.Add(mdTmp);
					break;
				
				case MissionData.RevealState.Expired:
					break;
					
				default:
					break;
			}
		}
		
		// For each recommended bucket
		// if recommended mission found by uid, use it
		// else use the first found
		if (listRecommendedCartel == null)
		{
			listRecommendedCartel = listRecommendedCartel_firstFound;
		}
		
		if (listRecommendedSpecial == null)
		{
			listRecommendedSpecial = listRecommendedSpecial_firstFound;
		}
		
		if(listRecommendedCartel != null)
		{
			string removeUID = listRecommendedCartel.UID();
			// RemoveAll by UID takes the recommendation out of the To-Do list, so it appears only
			// in the recommended section.
			missionTodoData.RemoveAll(delegate(MissionData x) { return (x.UID() == removeUID); });
		}
		
		if(listRecommendedSpecial != null)
		{
			string removeUID = listRecommendedSpecial.UID();
			missionTodoData.RemoveAll(delegate(MissionData x) { return (x.UID() == removeUID); });
		}
		
		// A VIP pick is used only when no standard mission was recommended; otherwise it stays in
		// the To-Do list.
		if (listRecommendedStandard == null && listRecommendedVIP != null)
		{
			// if no standard mission is recommended, recommend the VIP mission in its place
			listRecommendedStandard = listRecommendedVIP;
			string removeUID = listRecommendedVIP.UID();
			missionTodoData.RemoveAll(delegate(MissionData x) { return (x.UID() == removeUID); });
		}
		
		// For highlighting the special mission
		tutorialSpecialMissionUID = (listRecommendedSpecial != null) ? listRecommendedSpecial.UID() : string.Empty;
		
		// List active missions first
		if (activeTab == ActiveTab.ToDo)
		{
			// The page matching the stored tab is populated first; both pages are rebuilt either
			// way.
			SetupList_ToDo(missionTodoData, missionRewardData, listRecommendedCartel, listRecommendedSpecial, listRecommendedStandard);
			SetupList_Completed(missionCompletedData);
		}
		else
		{
			SetupList_Completed(missionCompletedData);
			SetupList_ToDo(missionTodoData, missionRewardData, listRecommendedCartel, listRecommendedSpecial, listRecommendedStandard);
		}
		
		// Determine if we have any rewards to collect globally
		hasRewardsToBeCollected = (missionRewardData.Count > 0);
	}
	
	private void SetupList_Completed(List<MissionData> listGeneric)
	{
		// Only missions whose IsVisible is true are listed, and none is marked recommended.
		List<ListItem> itemList = new List<ListItem>();
		foreach(MissionData mdTmp in listGeneric)
		{
			if(mdTmp.IsVisible())
			{
				itemList.Add(ListItem.CreateMission(mdTmp.UID(), false));
			}
		}
		
		// Populate, Update, then SetActive: panels are built, given their first timed text, and
		// then the page root is shown.
		pageCompleted.Populate(itemList);
		pageCompleted.Update();
		pageCompleted.SetActive(true);
	}
	
	private void SetupList_ToDo(List<MissionData> listGeneric, List<MissionData> listRewards, MissionData listRecommendedCartel, MissionData listRecommendedSpecial, MissionData listRecommendedStandard)
	{
		// The recommended heading appears only with at least one pick. The order is standard,
		// special, cartel, with separators only between present entries. Example: no standard pick
		// gives heading, special, separator, cartel.
		List<ListItem> itemList = new List<ListItem>();
		
		// Recommended
		if(listRecommendedCartel != null || listRecommendedSpecial != null || listRecommendedStandard != null)
		{
			// Heading
			itemList.Add(ListItem.CreateHeading(TextManager.Msg("JOBLIST_Heading_Recommended"), colourHeadingRed));
			
			bool recommendedAny = false;
			
			// - standard
			if (listRecommendedStandard != null)
			{
				itemList.Add(ListItem.CreateMission(listRecommendedStandard.UID(), true));
				recommendedAny = true;
			}
			
			// - special
			if (listRecommendedSpecial != null)
			{
				if (recommendedAny)
				{
					itemList.Add(ListItem.CreateSeparator());
				}
				itemList.Add(ListItem.CreateMission(listRecommendedSpecial.UID(), true));
				recommendedAny = true;
			}
			
			// - cartel
			if (listRecommendedCartel != null)
			{
				if (recommendedAny)
				{
					itemList.Add(ListItem.CreateSeparator());
				}
				itemList.Add(ListItem.CreateMission(listRecommendedCartel.UID(), true));
				recommendedAny = true;
			}
		}
		
		// The additional section lists reward-ready missions before the rest, under one heading
		// shown only when either list is non-empty.
		if(listRewards.Count > 0 || listGeneric.Count > 0)
		{
			// Heading
			itemList.Add(ListItem.CreateHeading(TextManager.Msg("JOBLIST_Heading_Additional"), colourHeadingGreen));
			
			// Normal
			foreach(MissionData mdTmp in listRewards)
			{
				itemList.Add(ListItem.CreateMission(mdTmp.UID(), false));
			}
			foreach(MissionData mdTmp in listGeneric)
			{
				itemList.Add(ListItem.CreateMission(mdTmp.UID(), false));
			}
		}
		
		pageToDo.Populate(itemList);
		pageToDo.Update();
		pageToDo.SetActive(true);
	}
	
	private void Populate()
	{
		// Clearing activePage makes the next Update take the page-change path even if the tab is
		// unchanged, which re-runs tutorial tracking and rewrites the saved tab.
		activePage = null;
		
		uiTabBar.SelectTab((int)activeTab);
		FocusTab((int)activeTab);
	}
	
	private void RegisterEventListeners()
	{
	}
	
	private void RemoveEventListeners()
	{
	}
	
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
	
	/// <summary>
	/// Base for a tab page: it holds the page's root object, which SetActive toggles; the other
	/// hooks are empty defaults.
	/// </summary>
	private class PageBase
	{
		protected GameObject goParent;
		
		public virtual void Bind(GameObject goParent, MenuMode_JobList_v2 menu)
		{
			this.goParent = goParent;
		}
		
		public virtual void Populate()
		{
		}
        
		public virtual void SetActive(bool active)
		{
			goParent.SetActive(active);
		}
		
		public virtual void OnLoseFocus()
		{
		}
		
		public virtual void Update()
		{
		}
		
		public virtual void CleanUp()
		{
		}
	}
	
	private class PageJobList : PageBase
	{
		/// <summary>
		/// Panels in creation order; Update, tutorial tracking, refresh and visibility limits all
		/// walk this list.
		/// </summary>
		private List<JobPanel> jobPanels = new List<JobPanel>();
		
		private UIScrollViewer uiScrollViewer;
		private UIStackPanel uiStackPanel;
		
		/// <summary>
		/// Static, so the To-Do and Completed page instances read and write the same saved
		/// position; Update stores it every frame, and Bind and Populate restore it.
		/// </summary>
		private static Vector2 lastGoodScrollPosition = Vector2.zero;
		
		private bool asyncPopulateActive = false;
		
		private MenuMode_JobList_v2 menuMode;
		
		public override void Bind(GameObject goParent, MenuMode_JobList_v2 menu)
		{
			base.Bind(goParent, menu);
			
			menuMode = menu;
			
			uiScrollViewer = goParent.FindInChildren<UIScrollViewer>("ScrollViewer");
			uiStackPanel = uiScrollViewer.FindInChildren<UIStackPanel>("StackPanel");
			
			uiScrollViewer.ScrollPosition = lastGoodScrollPosition;
		}
		
		public void Populate(List<ListItem> itemList)
		{
			base.Populate();
			
			// CleanUp destroys the previous panels and stack children before the rebuild.
			CleanUp();
			
			// Unity runs a started coroutine up to its first yield at once, and Populate_Async
			// only yields at its end, so all items are built before StartCoroutine returns.
			MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async(itemList));
			
			uiScrollViewer.ScrollPosition = lastGoodScrollPosition;
		}
		
		private IEnumerator Populate_Async(List<ListItem> itemList)
		{
			foreach (ListItem item in itemList)
			{
				// Items become stack children in list order. Headings and separators are plain
				// prefab instances, while each mission gets a JobPanel that is also kept in
				// jobPanels.
				switch (item.type)
				{
					case ListItem.Type.Heading:
						GameObject goHeading = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabJobListHeading) as GameObject;
						goHeading.FindInChildren<UIBorder>("Border").Colour = item.headingColour;
						goHeading.FindInChildren<UITextBlock>("TextBlock").Text = item.heading;
						
						uiStackPanel.AddChild(goHeading.GetComponent<UIElement>());
						break;
				
					case ListItem.Type.Mission:
						JobPanel jp = new JobPanel();
						jp.CreateAndBind(this, uiStackPanel, item.missionUID, item.recommended);
						jp.Populate();
						jobPanels.Add(jp);
					
						break;
					
					case ListItem.Type.Separator:
						GameObject goSeparator = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabJobListSeparator) as GameObject;
						uiStackPanel.AddChild(goSeparator.GetComponent<UIElement>());
						break;
					
					default:
						break;
				}
			}
			// Tutorial arrows are placed again once the new panels exist.
			if (menuMode != null)
			{
			   menuMode.DoTutorialArrowTracking();
			}
			uiScrollViewer.ScrollPosition = lastGoodScrollPosition;
			yield break;
		}
		
		private void DoPopulate(List<ListItem> itemList)
		{
			jobPanels.Clear();
			uiStackPanel.DestroyChildElements();
			
			foreach (ListItem item in itemList)
			{
				switch (item.type)
				{
					case ListItem.Type.Heading:
						GameObject goHeading = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabJobListHeading) as GameObject;
						goHeading.FindInChildren<UIBorder>("Border").Colour = item.headingColour;
						goHeading.FindInChildren<UITextBlock>("TextBlock").Text = item.heading;
						uiStackPanel.AddChild(goHeading.GetComponent<UIElement>());
						break;
					
					case ListItem.Type.Mission:
						JobPanel panel = new JobPanel();
						panel.CreateAndBind(this, uiStackPanel, item.missionUID, item.recommended);
						panel.Populate();
						jobPanels.Add(panel);
						break;
					
					case ListItem.Type.Separator:
						GameObject goSeparator = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabJobListSeparator) as GameObject;
						uiStackPanel.AddChild(goSeparator.GetComponent<UIElement>());
						break;
					
					default:
						break;
				}
			}
			
			if (menuMode != null)
			{
				menuMode.DoTutorialArrowTracking();
			}
			uiScrollViewer.ScrollPosition = lastGoodScrollPosition;
		}
		
		public override void Update()
		{
			base.Update();
			
			foreach (JobPanel panel in jobPanels)
			{
				panel.Update();
			}
			// Only the first flagged panel is handled per frame; if ReplacePanel returns early,
			// the flag stays set and it is retried next frame.
			JobPanel replacableJP = jobPanels.Find (x => x.toBeReplaced);
			if (replacableJP != null)
			{
				ReplacePanel(replacableJP);
			}
			
			// Saved every frame, so a rebuild reopens at the same scroll offset.
			lastGoodScrollPosition = uiScrollViewer.ScrollPosition;
		}
		
		public override void CleanUp()
		{
			// Releases the card materials of every panel before destroying the stack children,
			// leaving the page empty.
			asyncPopulateActive = false;
			
			base.CleanUp();
			
			foreach (JobPanel panel in jobPanels)
			{
				panel.CleanUp();
			}
			jobPanels.Clear();
			
			uiStackPanel.DestroyChildElements();
		}
		
		public bool TrackTutorialArrow(string missionUIDToTrack)
		{
			// Returns on the first panel with the UID, so at most one panel per page gets the
			// arrow; returns false when none matches.
			foreach(JobPanel jp in jobPanels)
			{
				if(jp.GetMissionUID() == missionUIDToTrack)
				{
					jp.TrackWithTutorialArrow();
					return true;
				}
			}
			return false;
		}
		
		public void RefreshPanels()
		{
			foreach(JobPanel jp in jobPanels)
			{
				jp.Refresh();
			}
		}
		
		public void ReplacePanel(JobPanel panel)
		{
			// Finds the panel among the stack's children; a panel that is no longer there is
			// ignored.
			int index = uiStackPanel.Children.FindIndex(x => x.gameObject == panel.goPanel);
			if (index < 0)
			{
				return;
			}
			// Only replace once the element has been measured and arranged
			UIElement uie = panel.goPanel.GetComponent<UIElement>();
			if(!uie.IsArrangeValid || !uie.IsMeasureValid)
			{
				return;
			}
			
			// The VIP UID set is built from meta constants on each replacement; a repeated UID
			// would make Add throw.
			Dictionary<string, bool> vipMissions = new Dictionary<string, bool>();
			foreach (string uid in MetaConstsManager.metaConsts.jobListVIPMissionUIDs)
			{
				vipMissions.Add (uid, false);
			}
			
			// The type flags are read before CleanUp and removal, since the panel is discarded
			// right after.
			bool originallyCartelMission = panel.IsCartelMission;
			bool originallySpecialMission = panel.IsSpecialMission;
			bool originallyVIPMission = vipMissions.ContainsKey(panel.GetMissionUID());
			
			// Remove it for cleanup
			panel.CleanUp();
			jobPanels.Remove(panel);
			uiStackPanel.DestroyChild(uie);
			
			
			// A VIP slot is only refilled from a later VIP panel, and any other slot from the next
			// later panel with the same cartel and special flags. The match is removed and
			// reinserted at the emptied index, moving it up; if nothing matches, the stack just
			// closes the gap.
			if (originallyVIPMission)
			{
				// Find a next bloke jp which is VIP
				for (int i = index+1; i < uiStackPanel.Children.Count; ++i)
				{
					UIElement uiChild = uiStackPanel.Children[i];
					// Find jp for panel index
					JobPanel jp = jobPanels.Find(x => x.goPanel == uiChild.gameObject);
					if (jp != null)
					{
						if (vipMissions.ContainsKey(jp.GetMissionUID()) == true)
						{
							UIElement uie2 = jp.goPanel.GetComponent<UIElement>();
							uiStackPanel.RemoveChild(uie2);
							uiStackPanel.InsertChild(index, uie2);
							break;
						}
					}
				}
			}
			else
			{
				// Find a next bloke jp of the same type
				for (int i = index+1; i < uiStackPanel.Children.Count; ++i)
				{
					UIElement uiChild = uiStackPanel.Children[i];
					// Find jp for panel index
					JobPanel jp = jobPanels.Find(x => x.goPanel == uiChild.gameObject);
					if (jp != null)
					{
						if (jp.IsCartelMission == originallyCartelMission && jp.IsSpecialMission == originallySpecialMission)
						{
							UIElement uie2 = jp.goPanel.GetComponent<UIElement>();
							uiStackPanel.RemoveChild(uie2);
							uiStackPanel.InsertChild(index, uie2);
							break;
						}
					}
				}
			}
			
			// Need to resize
			uiScrollViewer.InvalidateRecursive((UIElement.InvalidateFlags.Arrange | UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Reset));
			uiScrollViewer.ForceUpdate();
		}
		
		public void SetMissionVisibilty(int limitCartelJobs, int limitSpecialJobs)
		{
			// The limits act as shared counters across panels in list order, passed by ref so each
			// panel can consume one.
			int workingCartelLimit = limitCartelJobs;
			int workingSpecialLimit = limitSpecialJobs;
			foreach (JobPanel jp in jobPanels)
			{
				jp.SetMissionVisibilty(ref workingCartelLimit, ref workingSpecialLimit);
			}
		}
	}	
	
	/// <summary>
	/// Tagged entry for a page: type decides which fields apply. Heading uses the text and colour,
	/// Mission the UID and recommended flag, and Separator neither.
	/// </summary>
	private class ListItem
	{
		public enum Type { Heading, Mission, Separator };
		public Type type;
		public string heading;
		public Color headingColour;
		public string missionUID;
		public bool recommended;

		public MissionData GetMissionData()
		{
			return MonoSingletonAuto<MissionManager>.Instance.Mission(missionUID);
		}
		
		public static ListItem CreateHeading(string heading, Color headingColour)
		{
			ListItem li = new ListItem ();
			li.type = Type.Heading;
			li.heading = heading;
			li.headingColour = headingColour;
			return li;
		}
		
		public static ListItem CreateMission(string _uid, bool recommended)
		{
			ListItem li = new ListItem ();
			li.type = Type.Mission;
			li.missionUID = _uid;
			li.recommended = recommended;
			return li;
		}
		
		public static ListItem CreateSeparator()
		{
			ListItem li = new ListItem ();
			li.type = Type.Separator;
			return li;
		}
	}
	
	private sealed class JobPanel
	{
		private readonly Color colourActive = new Color32 (255, 181, 19, 255);
		private readonly Color borderColourNormal = new Color32 (32, 34, 36, 255);
		private readonly Color borderColourVIP = new Color32 (254, 180, 18, 255);
		
		private PageJobList parentObject;
		private bool recommended;
		private bool isCartelMission;
		private bool isCartelMissionPlayable;
		private bool isSpecialMission;
		private bool isSpecialMissionPlayable;
		
		public GameObject goPanel;
		private string missionUID = string.Empty;
		/// <summary>
		/// Set by Update when the reveal state changes away from Active; PageJobList then removes
		/// the panel.
		/// </summary>
		public bool toBeReplaced = false;
		
		private UITextBlock uiTextBlockName;
		private UITextBlock uiTextBlockTimeLeft;
		private UITextBlock uiTextBlockRewards;
		private UIBorder uiBorderLeft;
		private UIBorder uiBorderRight;
		private GameObject goRewardsToBeCollected;
		
		/// <summary>
		/// Starts as Unknown, so the first Update always runs the full redraw; Refresh resets it to
		/// force another one.
		/// </summary>
		private MissionData.RevealState missionLastGoodRevealState = MissionData.RevealState.Unknown;
		
		private XUIMissionStateIcon stateIcon = new XUIMissionStateIcon();
		private XUIButton buttonPlay = new XUIButton();
		private XUICard card = new XUICard();
		private XUIProgressBar progress = new XUIProgressBar();
		
		public bool IsCartelMission
		{
			get { return isCartelMission; }
		}
		public bool IsSpecialMission
		{
			get { return isSpecialMission; }
		}
		
		public MissionData GetMissionData()
		{
			return MonoSingletonAuto<MissionManager>.Instance.Mission(missionUID);
		}
		
		public void CreateAndBind(PageJobList parentObject, UIElement uiParent, string missionUID, bool recommended)
		{
			this.parentObject = parentObject;
			this.recommended = recommended;
			this.missionUID = missionUID;
			
			goPanel = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabJobPanelLite) as GameObject;
			// The prefab root must carry a UIButton, which is both the stack child and the play
			// button bound below.
			uiParent.AddChild(goPanel.GetComponent<UIButton>());

			goPanel.name = "Job Panel " + missionUID;
			
			// Not done over prefab-link
			ZALVATIA.PrefabLink[] links = goPanel.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
			foreach (ZALVATIA.PrefabLink link in links)
			{
				link.Awake();
			}
			
			buttonPlay.Bind(goPanel.GetComponent<UIButton>(), OnClickPlay, XUIButton.StateType.AnimateBorderColours);
			buttonPlay.InstallEventHandlers();
			
			card.Bind(goPanel.FindInChildren("UI Small Reward Card"), true);
			card.EnabledPreviewOnClick();
			
			uiTextBlockName = goPanel.FindInChildren<UITextBlock>("TextBlock: Name");
			uiTextBlockTimeLeft = goPanel.FindInChildren<UITextBlock>("TextBlock: TimeLeft");
			uiTextBlockRewards = goPanel.FindInChildren<UITextBlock>("TextBlock: Rewards");
			uiBorderLeft = goPanel.FindInChildren<UIBorder>("Border:JobLeft");
			uiBorderRight = goPanel.FindInChildren<UIBorder>("Border:JobRight");
			
			stateIcon.Bind(goPanel.FindInChildren<UIElement>("Grid: Recommended"));
			
			goRewardsToBeCollected = goPanel.FindInChildren("Grid: RewardsToBeCollected");
			
			progress.Bind(goPanel.FindInChildren<UIElement>("Grid: Bar"));
			progress.ShowText(false);
			progress.SetRange(0.0f, 1.0f);
			progress.SetValueMax(1.0f);
		}
		
		public void Populate()
		{
			// Caches the type and playability flags that Update, SetMissionVisibilty and
			// ReplacePanel read, then runs Update for the first draw.
			MissionData md = GetMissionData();
			
			uiTextBlockName.Text = md.Name();
			stateIcon.Setup(md);
			isCartelMission = md.IsCartelMission();
			isCartelMissionPlayable = md.IsCartelMissionPlayable();
			isSpecialMission = md.IsSpecialMission();
			isSpecialMissionPlayable = md.IsSpecialMissionPlayable();
			toBeReplaced = false;
			
			Update();
		}
		
		public void Refresh()
		{
			// Unlike Populate, this leaves the name to Update and resets the reveal state, so
			// Update redraws in full with the new playability.
			missionLastGoodRevealState = MissionData.RevealState.Unknown;
			MissionData md = GetMissionData();
			stateIcon.Setup(md);
			isCartelMission = md.IsCartelMission();
			isCartelMissionPlayable = md.IsCartelMissionPlayable();
			isSpecialMission = md.IsSpecialMission();
			isSpecialMissionPlayable = md.IsSpecialMissionPlayable();
			
			Update();
		}
		
		public void SetMissionVisibilty(ref int workingCartelLimit, ref int workingSpecialLimit)
		{
			// Recommended panels are always visible. Otherwise a positive limit is consumed, a
			// limit of 0 hides the panel, and a negative limit such as Begin's -1 leaves it
			// visible. Example: a cartel limit of 2 with four cartel panels shows the first two
			// and moves the others Outside.
			bool isVisible = true;
			if (!recommended)
			{
				if (isCartelMission)
				{
					if (workingCartelLimit > 0)
					{
						--workingCartelLimit;
						isVisible = true;
					}
					else if (workingCartelLimit == 0)
					{
						isVisible = false;
					}
				}
				if (isSpecialMission)
				{
					if (workingSpecialLimit > 0)
					{
						--workingSpecialLimit;
						isVisible = true;
					}
					else if (workingSpecialLimit == 0)
					{
						isVisible = false;
					}
				}
				
			}
			buttonPlay.SetVisibility(isVisible ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Outside);
		}
		
		public void Update()
		{
			MissionData data = GetMissionData();
			
			// Locked cartel and special panels keep the prompt text written by the redraw below,
			// instead of live time and claim text.
			if (!(isCartelMission && !isCartelMissionPlayable)
				&& !(isSpecialMission && !isSpecialMissionPlayable))
			{
				uiTextBlockTimeLeft.Text = data.TimeAndStatusNoRewards();
				uiTextBlockRewards.Text = data.StatusClaimText();
			}
			
			// Checked every frame, independent of the reveal state redraw below.
			if (recommended && data.GetIsNearEnd())
			{
				stateIcon.ShowForHurry();
			}
			
			MissionData.RevealState missionRevealState = data.GetRevealState();
			
			// The full redraw runs only when the reveal state has changed since the last one.
			if (missionRevealState != missionLastGoodRevealState)
			{
				// Leaving Active flags the panel for replacement; changes between other states
				// only redraw.
				if(missionLastGoodRevealState == MissionData.RevealState.Active)
				{
					// Raise the flag that we need replacing
					toBeReplaced = true;
				}
				missionLastGoodRevealState = missionRevealState;
				
				if (isCartelMission && !isCartelMissionPlayable)
				{
					if (recommended)
					{
						uiTextBlockName.Text = TextManager.Msg("JOBLIST_PromptCartel_Title");
						int levelFirstReward = PlayerPromotionData.GetFirstLevelWhichRewardsItem("blueprintCartelMansion");
						// Levels left until the first level that rewards the item. Example: first
						// reward at level 10 and player level 7 give 3 and the plural text; level
						// 9 gives 1 and the single text; at level 10 or above, the member count
						// decides.
						int levelsRemaining = levelFirstReward - PlayerPromotionData.GetLevel();
						if (levelsRemaining > 1)
						{
							uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptCartel_Desc_LevelUp_Plural").Replace("<VALUE>", levelsRemaining.ToString());
						}
						else if (levelsRemaining == 1)
						{
							uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptCartel_Desc_LevelUp_Single");
						}
						else
						{
							if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()
								&& MonoSingletonAuto<ProfileManager>.Instance.CartelData != null)
							{
								// Example: a minimum of 5 members with 3 present gives 2 and the
								// plural text, and 4 present gives the single text. At or above
								// the minimum, or without cartel data, the join text is shown.
								int membersRemaining = MetaConstsManager.metaConsts.cartelMinMembersForMission - MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers;
								if (membersRemaining > 1)
								{
									uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptCartel_Desc_MoreMembers_Plural").Replace("<VALUE>", membersRemaining.ToString());
								}
								else if (membersRemaining == 1)
								{
									uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptCartel_Desc_MoreMembers_Single");
								}
								else
								{
									uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptCartel_Desc_Join");
								}
							}
							else
							{
								uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptCartel_Desc_Join");
							}
						}
					}
					else
					{
						uiTextBlockName.Text = data.Name();
						uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_Unlock_Cartel");
					}
					// Lock
					bool buttonEnable = (missionRevealState == MissionData.RevealState.Peek) ? false : true;
					buttonPlay.EnableButton(buttonEnable);
					uiTextBlockTimeLeft.FontColour = uiTextBlockTimeLeft.FontTertiaryColour = colourActive;
					goRewardsToBeCollected.SetActive(false);
				}
				else if (isSpecialMission && !isSpecialMissionPlayable)
				{
					if (recommended)
					{
						uiTextBlockName.Text = TextManager.Msg("JOBLIST_PromptSpecial_Title");
						// Only values above 1 take the plural text, so 1, 0 or less all show the
						// single text.
						int progressionRemaining = MetaConstsManager.metaConsts.specialMissionUnlockProgression - MonoSingletonAuto<ProfileManager>.Instance.Progression();
						if (progressionRemaining > 1)
						{
							uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptSpecial_Desc_Plural").Replace("<VALUE>", progressionRemaining.ToString());
						}
						else
						{
							uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_PromptSpecial_Desc_Single");
						}
					}
					else
					{
						uiTextBlockName.Text = data.Name();
						uiTextBlockTimeLeft.Text = TextManager.Msg("JOBLIST_Unlock_Special");
					}
					// Lock
					bool buttonEnable = (missionRevealState == MissionData.RevealState.Peek) ? false : true;
					buttonPlay.EnableButton(buttonEnable);
					uiTextBlockTimeLeft.FontColour = uiTextBlockTimeLeft.FontTertiaryColour = colourActive;
					goRewardsToBeCollected.SetActive(false);
				}
				else
				{
					uiTextBlockName.Text = data.Name();
		
					// The time-left and rewards text share the mission's status colour.
					Color timeLeftColour = GetMissionData().TimeAndStatusRGB();
					
					uiTextBlockTimeLeft.FontColour = uiTextBlockTimeLeft.FontTertiaryColour = timeLeftColour;
					uiTextBlockRewards.FontColour = uiTextBlockRewards.FontTertiaryColour = timeLeftColour;
					
					bool buttonEnable = (missionRevealState == MissionData.RevealState.Peek) ? false : true;
					buttonPlay.EnableButton(buttonEnable);
					
					goRewardsToBeCollected.SetActive(data.WaitingForRewards());
				}
				
				// VIP panel?
				if (MetaConstsManager.metaConsts.jobListVIPMissionUIDs.Contains(GetMissionUID()))
				{
					if (uiBorderLeft)
					{
						uiBorderLeft.Colour = borderColourVIP;
					}
					if (uiBorderRight)
					{
						uiBorderRight.Colour = borderColourVIP;
					}
				}
				else
				{
					if (uiBorderLeft)
					{
						uiBorderLeft.Colour = borderColourNormal;
					}
					if (uiBorderRight)
					{
						uiBorderRight.Colour = borderColourNormal;
					}
				}
				
				// Reward
				uiTextBlockRewards.Text = string.Empty;
				stateIcon.SetVisibility(recommended ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Outside);
				
				// Card
				card.SetActive(false);
				card.CleanUpMaterials();
				
				string missionReward = string.Empty;
				// Locked recommended panels show a fixed prompt reward from meta constants instead
				// of the mission's best reward.
				if (recommended && isCartelMission && !isCartelMissionPlayable)
				{
					missionReward = MetaConstsManager.metaConsts.jobListPromptCartelReward;
				}
				else if (recommended && isSpecialMission && !isSpecialMissionPlayable)
				{
					missionReward = MetaConstsManager.metaConsts.jobListPromptSpecialReward;
				}
				else
				{
					missionReward = data.BestRewardString();
				}
				
				if (missionReward.Length > 0)
				{
					card.Populate(missionReward);
					card.SetActive(true);
				}
				
			}
		}
		
		public void CleanUp()
		{
			// Only the card materials are released here; the panel object goes when the page
			// destroys its stack children.
			card.CleanUpMaterials();
		}
		
		public string GetMissionUID()
		{
			// Reads the UID back through MissionManager rather than returning the stored field.
			return GetMissionData().UID();
		}
		
		public void TrackWithTutorialArrow()
		{
			UITutorialArrow.Track(buttonPlay.GetUIBorder(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative);
		}
		
		private void OnClickPlay(UIControl control)
		{
			// An unplayable cartel or special mission opens the generic dialog instead of the
			// mission dialog, and file becomes the text key prefix; for example, CARTEL gives
			// CARTEL_PlayMission_Title. If both checks fail, SPECIAL wins because it is checked
			// last.
			bool play = true;
			
			string file = string.Empty;
			
			MissionData md = GetMissionData();
			
			if (md.IsCartelMission() && !md.IsCartelMissionPlayable())
			{
				play = false;
				file = "CARTEL";
			}
			
			if (md.IsSpecialMission() && !md.IsSpecialMissionPlayable())
			{
				play = false;
				file = "SPECIAL";
			}
			
			if (play)
			{
				MenuMode_MainMenu.ShowMissionDialog_Async(GetMissionData());
			}
			else
			{
				ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (dialog != null)
				{
					// The dialog is only filled and shown when it can take the current primary
					// menu scene's camera.
					if (dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
	                {
	                    // localise
	                    string txtTitle   = TextManager.Msg(file + "_PlayMission_Title");
	                    string txtMessage = TextManager.TokenisedMsg(file + "_PlayMission_Message");
	                    string txtButton1 = TextManager.Msg(file + "_PlayMission_ButtonText");
	
	                    dialog.SetActionHandler(null, true);
	                    dialog.SetCloseHandler(null, true);
	
	                    dialog.InvokeDialogForText(txtTitle, txtMessage, txtButton1);
	                }
				}
				play = false;
			}			
		}
	}
}
