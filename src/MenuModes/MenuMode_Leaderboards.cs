/*
 * Drives a leaderboards menu screen made of a horizontal strip of tab buttons and a paged content
 * scroll viewer, where each page shows one leaderboard. Awake binds the UI and the six page
 * objects once. Begin calls Populate, which shows only the pages switched on in the meta
 * constants, gives them consecutive page indices in a fixed order, and queues a focus on the saved
 * tab that LateUpdate applies after layout. Each frame, Update works out the current page from the
 * content scroll position, highlights its tab, moves focus between pages, saves the active tab and
 * forwards Update to that page. Most pages request server data on first focus unless a recent
 * fetch is cached, then build rows one per frame in a coroutine until End cleans them up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public sealed class MenuMode_Leaderboards : MenuMode
{
	/// <summary>
	/// Tab identifiers. Their int values are the button IDs registered with the tab bar and the
	/// value stored in player prefs. A tab's page index is assigned separately by Populate and
	/// shifts when earlier pages are switched off.
	/// </summary>
	public enum ActiveTab
	{
		TopCartels,
		CartelKings,
		BestCriminals,
		CrimeLeague,
		HighestRank,
		HallOfFame,
	};

	/// <summary>
	/// Scene name used to find the scene root and camera, to force UI layout passes, and as the
	/// only entry returned by DoEnumerateScenes.
	/// </summary>
	public static readonly string modeScene = "MenuScene_Leaderboards";

    /// <summary>
    /// Player prefs key holding the last active tab as its ActiveTab int value. It is read in Awake
    /// and written whenever the focused page changes.
    /// </summary>
    static readonly string prefKeyActiveTab = "LeaderboardsActiveTab";

    // ui card data

    private class CardData
	{
		public int externalID;
		public CardRarity rarity;
		public int count;
	}

	// ui root

	UIGrid uiGridMainRoot;
	/// <summary>
	/// Horizontal viewer that holds the tab buttons. Its width is compared with the width of
	/// uiStackPanelButtons to decide whether the button strip needs scrolling.
	/// </summary>
	UIScrollViewer uiScrollViewerButtons;
	UIStackPanel uiStackPanelButtons;
	/// <summary>
	/// Paged content viewer. Page N occupies x from N times RenderSize.width, so scroll x divided
	/// by that width gives the page index.
	/// </summary>
	UIScrollViewer uiScrollViewer;

    // ui tab bar
    
    XUITabBar uiTabBar = new XUITabBar();

    // ui overall progress

	UITextBlock			uiTextBlockOverall;
	XUIProgressBar		progressBarOverall = new XUIProgressBar();

    // ui pages

    ActiveTab activeTab = ActiveTab.TopCartels;
    /// <summary>
    /// Page that last received OnGainFocus. Populate sets it to null so the first page tracked in
    /// Update always gets a fresh OnGainFocus.
    /// </summary>
    PageBase activePage = null;

    PageTopCartels pageTopCartels = new PageTopCartels();
    PageCartelKings pageCartelKings = new PageCartelKings();
    PageBestCriminals pageBestCriminals = new PageBestCriminals();
    PageCrimeLeague pageCrimeLeague = new PageCrimeLeague();
    PageHighestRank pageHighestRank = new PageHighestRank();
    PageHallOfFame pageHallOfFame = new PageHallOfFame();

    /// <summary>
    /// Holds all six pages, including switched-off ones, so its Count is six. Update clamps page
    /// indices to that range.
    /// </summary>
    Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();
    /// <summary>
    /// The page index maps cover enabled pages only and are rebuilt by Populate. The two maps are
    /// inverses of each other.
    /// </summary>
    Dictionary<ActiveTab, int> activeTabToPageIndex = new Dictionary<ActiveTab, int>();
    Dictionary<int, ActiveTab> pageIndexToActiveTab = new Dictionary<int, ActiveTab>();

    /// <summary>
    /// Tab ID waiting to be focused in LateUpdate, or -1 when none is pending. While a focus is
    /// pending, Update skips page tracking so an old scroll position cannot change the active tab.
    /// </summary>
    int deferredFocusTab = -1;

    //=========================================================================
    //	Mode Base
    //=========================================================================

    public override void Awake(MenuController menuController)
	{
		// Everything bound here lives for the whole mode. Begin, End and Shutdown work with these
		// references and do not look them up again.
		base.Awake(menuController);

		// scene root

		GameObject goSceneRoot = MenuController.GetSceneRootNode(modeScene);
		
		// uiRoot
		uiGridMainRoot = Helper.FindInChildren<UIGrid>(goSceneRoot, "Grid: Main Root");
		uiScrollViewerButtons = Helper.FindInChildren<UIScrollViewer>(goSceneRoot, "ScrollViewer: Tab Buttons");
        // The button strip's stack panel is searched under the tab scroll viewer rather than the
        // scene root, so the generic "StackPanel" name resolves to the strip and not to a page's
        // list.
        uiStackPanelButtons = Helper.FindInChildren<UIStackPanel>(uiScrollViewerButtons, "StackPanel");
		uiScrollViewer		= Helper.FindInChildren<UIScrollViewer>(goSceneRoot, "ScrollViewer: Tab Content");

        // ui tab bar

        uiTabBar.SetEventHandler((int tabID) => OnClickTab(tabID));

        // Buttons are registered under (int)ActiveTab values. GetTabButtonUI, HighlightTab,
        // SelectTab and SetTabButtonVisibility later take those same IDs.
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Top Cartels"), (int)ActiveTab.TopCartels);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Cartel Kings"), (int)ActiveTab.CartelKings);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Best Criminals"), (int)ActiveTab.BestCriminals);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Crime League"), (int)ActiveTab.CrimeLeague);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Highest Rank"), (int)ActiveTab.HighestRank);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Hall Of Fame"), (int)ActiveTab.HallOfFame);

        // ui pages

        pageTopCartels.Bind (this, Helper.FindInChildren(goSceneRoot, "Grid: Top Cartels"));
		// Each page is bound to its own grid under the scene root and keeps a reference back to
		// this mode.
		pageCartelKings.Bind(this, Helper.FindInChildren(goSceneRoot, "Grid: Cartel Kings"));
        pageBestCriminals.Bind(this, Helper.FindInChildren(goSceneRoot, "Grid: Best Criminals"));
        pageCrimeLeague.Bind(this, Helper.FindInChildren(goSceneRoot, "Grid: Crime League"));
        pageHighestRank.Bind(this, Helper.FindInChildren(goSceneRoot, "Grid: Highest Rank"));
        pageHallOfFame.Bind(this, Helper.FindInChildren(goSceneRoot, "Grid: Hall Of Fame"));

        // The table is filled in the same order as the enum. Calling Add twice with the same key
        // would throw, so this runs only once, from Awake.
        pageTable.Add(ActiveTab.TopCartels, pageTopCartels);
        pageTable.Add(ActiveTab.CartelKings, pageCartelKings);
        pageTable.Add(ActiveTab.BestCriminals, pageBestCriminals);
        pageTable.Add(ActiveTab.CrimeLeague, pageCrimeLeague);
        pageTable.Add(ActiveTab.HighestRank, pageHighestRank);
        pageTable.Add(ActiveTab.HallOfFame, pageHallOfFame);

        // load saved preference
        activeTab = (ActiveTab)PlayerPrefsHelper.ReadInt(prefKeyActiveTab, (int)ActiveTab.TopCartels);
    }

	/// <summary>
	/// Order matters here. InitMenuScene populates the pages and queues the deferred focus before
	/// the tab strip offset is computed from the button rectangles.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		
        RegisterEventListeners();

		InitMenuScene(menuController);

        AddButtonHandlers();

        ModalTopStripDialog.ShowBackButton(null);


		MenuController.EnableSkyboxCamera(true);

        // Make sure buttons scroll to correct position - we need to let the grid do it's initial update so we have all its final rects

        Vector3 scrollPosition = Vector3.zero;
        Vector2 scrollOffset = Vector2.zero;
        // The strip offset is computed from the restored active tab's button. If that tab had no
        // button, the strip stays at zero.
        UIButton tabButton = uiTabBar.GetTabButtonUI((int)activeTab);
        if (tabButton != null)
        {
            Rect rect = tabButton.FinalRect;

            float maxWidth = uiStackPanelButtons.FinalRect.width;
            float visibleWidth = uiScrollViewerButtons.FinalRect.width;
            // The strip scrolls only when it is wider than its viewport and the active button ends
            // past the visible width. Example: visible 600, strip 1000, button xMin 550, width 100
            // (xMax 650). Then delta = 650 + 50 - 600 = 100 and move = min(400, 100) = 100, which
            // leaves half a button of margin on the right.
            if (visibleWidth < maxWidth && rect.xMax > visibleWidth)
            {
                float delta = rect.xMax + rect.width * 0.5f - visibleWidth;
                float move = Mathf.Min(maxWidth - visibleWidth, delta);

                scrollPosition = new Vector3(move, 0, 0);
                scrollOffset = new Vector2(move, 0);
            }
        }

        // Focus, target and current scroll position all get the same offset, so the viewer's
        // current position and its goal agree from the start.
        uiScrollViewerButtons.SetFocusPosition(scrollPosition);
        uiScrollViewerButtons.SetTargetPosition(scrollPosition);
        uiScrollViewerButtons.ScrollPosition = scrollOffset;

        MenuController.ForceUIRootUpdate(modeScene);
        // The content viewer is invalidated between two forced UI root updates, so it lays out
        // again after the first pass has settled the final rectangles.
        uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.All);

        MenuController.ForceUIRootUpdate(modeScene);
    }

    /// <summary>
    /// Runs every frame, and also once directly from InitMenuScene. At that point Populate has just
    /// queued a deferred focus, so only base.Update does anything.
    /// </summary>
    public override void Update(MenuController menuController)
	{
		base.Update(menuController);

        if (uiScrollViewer != null && deferredFocusTab == -1)
        {
            int pageIndex;

            // Current active page

            pageIndex = Mathf.RoundToInt(uiScrollViewer.GetTargetPosition().x / uiScrollViewer.RenderSize.width);
            // Page index from the target position: with a width of 800 and a target x of 1700,
            // 1700 / 800 = 2.125 rounds to 2. The result is clamped to 0..5. Because it follows
            // the target, the highlight moves as soon as a click or swipe starts heading for a
            // page.
            pageIndex = Mathf.Clamp(pageIndex, 0, pageTable.Count-1);
            ActiveTab highlightedTab;
            // Indices beyond the enabled pages have no entry, and then no highlight is changed.
            if (pageIndexToActiveTab.TryGetValue(pageIndex, out highlightedTab))
            {
                uiTabBar.HighlightTab((int)highlightedTab);
            }

            // If updating *to* a new page, send events

            pageIndex = Mathf.RoundToInt(uiScrollViewer.ScrollPosition.x / uiScrollViewer.RenderSize.width);
            // This second index uses the actual scroll position. Focus changes, the swipe sound
            // and the saved preference therefore wait until the view has scrolled past the
            // midpoint towards the new page.
            pageIndex = Mathf.Clamp(pageIndex, 0, pageTable.Count-1);
            if(pageIndexToActiveTab.ContainsKey(pageIndex))
            {
                var target = pageIndexToActiveTab[pageIndex];
                PageBase pageUI = null;
                if (pageTable.TryGetValue(target, out pageUI))
                {
                    // Reacts only when the page under the scroll differs from the last focused
                    // one. The old page loses focus before the new page gains it, and OnGainFocus
                    // is where most pages start their server request.
                    if (pageUI != activePage)
                    {
                        if (activePage != null)
                        {
                            activePage.OnLoseFocus();
                        }
                        if (pageUI != null)
                        {
                            pageUI.OnGainFocus();
                        }

                        if((int)activeTab != pageIndex)
                            Fabric.EventManager.Instance.PostEvent("Hud/Swipe");

                        activePage = pageUI;
                        // activeTab now follows the page under the scroll. The same value is
                        // written to player prefs at the end of this block.
                        activeTab = pageIndexToActiveTab[pageIndex];

                        // Scroll the tab button if needed

                        UIButton tabButton = uiTabBar.GetTabButtonUI((int)highlightedTab);
                        if (tabButton != null)
                        {
                            Rect rect = tabButton.FinalRect;

                            float maxWidth = uiStackPanelButtons.FinalRect.width;
                            float visibleWidth = uiScrollViewerButtons.FinalRect.width;
                            // Only scrolls when the strip overflows. If the button's left edge is
                            // left of the visible window, the target becomes xMin minus half a
                            // width, floored at 0. Example: xMin 300, width 100, scroll 400 gives
                            // a target of 250.
                            if (visibleWidth < maxWidth)
                            {
                                float rightOffset = uiScrollViewerButtons.ScrollPosition.x;
                                float minVisibleEdge = rightOffset;
                                float maxVisibleEdge = rightOffset + visibleWidth;
                                if (rect.xMin < minVisibleEdge)
                                {
                                    float delta = rect.xMin - rect.width * 0.5f;
                                    float move = Mathf.Max(0f, delta);
                                    uiScrollViewerButtons.SetTargetPosition(new Vector3(move, 0, 0));
                                }
                                else if (rect.xMax > maxVisibleEdge)
                                {
                                    float delta = rect.xMax + rect.width * 0.5f - visibleWidth;
                                    float move = Mathf.Min(maxWidth-visibleWidth, delta);
                                    uiScrollViewerButtons.SetTargetPosition(new Vector3(move, 0, 0));
                                }
                            }
                        }

                        // Save active tab


                        PlayerPrefsHelper.WriteInt(prefKeyActiveTab, (int)activeTab);
                    }


                    // Only the page under the scroll receives Update each frame. Its populate
                    // flag, countdown and VIP timer therefore advance only while it is on screen.
                    pageUI.Update();
                }
            }
        }
    }

    /// <summary>
    /// LateUpdate is the only caller of UpdateDeferredFocusTab.
    /// </summary>
    public override void LateUpdate(MenuController menuController)
    {
        base.LateUpdate(menuController);

        // If we need to defer focus setting then we do it here, after UIScrollViewer has had a chance to layout, etc

        UpdateDeferredFocusTab();
    }

    /// <summary>
    /// Every page is cleaned up, including switched-off ones. Each page's CleanUp stops its row
    /// coroutine, keeps its scroll offset, destroys its rows and resets its populated flag, so the
    /// next visit checks the cache again.
    /// </summary>
    public override void End(MenuController menuController, int nextMode)
	{
        pageTopCartels.CleanUp();
        pageCartelKings.CleanUp();
        pageBestCriminals.CleanUp();
        pageCrimeLeague.CleanUp();
        pageHighestRank.CleanUp();
        pageHallOfFame.CleanUp();

        ModalTopStripDialog.HideBackButton();

        RemoveButtonHandlers();

        RemoveEventListeners();
	}

	/// <summary>
	/// Pages are shut down before the base mode.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
        pageTopCartels.Shutdown();
        pageCartelKings.Shutdown();
        pageBestCriminals.Shutdown();
        pageCrimeLeague.Shutdown();
        pageHighestRank.Shutdown();
        pageHallOfFame.Shutdown();

        base.Shutdown(menuController);
	}

    /// <summary>
    /// Only stores the tab. It takes effect when Populate next runs from Begin, which selects it,
    /// falls back to the first enabled tab if it is switched off, and queues its focus.
    /// </summary>
    public void SetDefaultTab(ActiveTab tab)
    {
        activeTab = tab;
    }

    void AddButtonHandlers()
    {

    }

    void RemoveButtonHandlers()
    {

    }

    /// <summary>
    /// Clicking starts an animated scroll by setting only the target. Update then moves the
    /// highlight and later the focus as the scroll progresses. Clicks on tabs with no enabled page
    /// are ignored.
    /// </summary>
    void OnClickTab(int tabID)
    {
        int pageIndex;

        if (activeTabToPageIndex.TryGetValue((ActiveTab)tabID, out pageIndex))
        {
            // The target x is the page index times the page width. Example: index 2 with width 800
            // gives 1600.
            var scrollPos = new Vector2(pageIndex * uiScrollViewer.RenderSize.width, 0);
            uiScrollViewer.SetTargetPosition(scrollPos);

            // Also smoothly try to move the selected button toward the center if it's off center

            Rect rect = uiTabBar.GetTabButtonUI(tabID).FinalRect;
            // Moves the button strip so the clicked button starts 0.6 of its width from the left
            // edge, floored at 0. Example: xMin 500, width 100 gives 440.
            float move = Mathf.Max(0f, rect.xMin - rect.width * 0.6f);
            uiScrollViewerButtons.SetTargetPosition(new Vector2(move, 0));
        }
    }

    /// <summary>
    /// Draws the MenuController debug menu, passing the mainMenu mode.
    /// </summary>
    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    /// <summary>
    /// Turns off every camera, then turns on only this scene's camera and makes it the UI root
    /// camera before the pages are populated.
    /// </summary>
    void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();

		Camera cameraMenuScene = MenuController.GetSceneCamera(modeScene);
		cameraMenuScene.GetComponent<Camera>().enabled = true;

		MenuController.SetUIRootCamera(modeScene);

        Populate();

        // Populate has just set deferredFocusTab, so this call skips page tracking. Tracking
        // resumes after LateUpdate has applied the focus.
        Update(menuController);
    }
    
	/// <summary>
	/// Rebuilds the set of visible pages from the meta constants on every Begin. activePage and
	/// both index maps are reset first, so Add never meets a leftover key.
	/// </summary>
	void Populate()
	{
        activePage = null;
        activeTabToPageIndex.Clear();
        pageIndexToActiveTab.Clear();

        // Next free page index. Switched-off pages take no slot. Example: with CartelKings off,
        // TopCartels is 0, BestCriminals 1, CrimeLeague 2, HighestRank 3 and HallOfFame 4.
        int nextPosition = 0;

        bool leaderboardsActive_BestCriminals = MetaConstsManager.metaConsts.leaderboardsActive_BestCriminals;
        bool leaderboardsActive_CartelKings = MetaConstsManager.metaConsts.leaderboardsActive_CartelKings;
        bool leaderboardsActive_CrimeLeague = MetaConstsManager.metaConsts.leaderboardsActive_CrimeLeague;
        bool leaderboardsActive_TopCartels = MetaConstsManager.metaConsts.leaderboardsActive_TopCartels;
        bool leaderboardsActive_HighestRank = MetaConstsManager.metaConsts.leaderboardsActive_HighestRank;
        bool leaderboardsActive_HallOfFame = MetaConstsManager.metaConsts.leaderboardsActive_HallOfFame;

        // Top Cartels
        if (leaderboardsActive_TopCartels)
        {
            // Enabled page: the button and page are shown and the GameObject activated, then
            // Populate runs and one Update follows. Populate clears the page's populate flag, so
            // this Update starts no coroutine.
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.TopCartels, UIElement.VisibilityType.Visible);
            pageTopCartels.SetActive(true);
            pageTopCartels.SetVisibility(UIElement.VisibilityType.Visible);
            pageTopCartels.Populate();
            pageTopCartels.Update();

            // Index recorded in both directions so Update can map a scroll position to a tab and
            // OnClickTab and FocusTab can map a tab to a scroll position.
            activeTabToPageIndex.Add(ActiveTab.TopCartels, nextPosition);
            pageIndexToActiveTab.Add(nextPosition, ActiveTab.TopCartels);
            nextPosition++;
        }
        else
        {
            // Switched-off page: the button and page grid are collapsed and the GameObject
            // deactivated. The page gets no index and cannot be reached by scrolling or clicking.
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.TopCartels, UIElement.VisibilityType.Collapsed);
            pageTopCartels.SetActive(false);
            pageTopCartels.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        // Cartel Kings
        if (leaderboardsActive_CartelKings)
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.CartelKings, UIElement.VisibilityType.Visible);
            pageCartelKings.SetActive(true);
            pageCartelKings.SetVisibility(UIElement.VisibilityType.Visible);
            pageCartelKings.Populate();
            pageCartelKings.Update();

            activeTabToPageIndex.Add(ActiveTab.CartelKings, nextPosition);
            pageIndexToActiveTab.Add(nextPosition, ActiveTab.CartelKings);
            nextPosition++;
        }
        else
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.CartelKings, UIElement.VisibilityType.Collapsed);
            pageCartelKings.SetActive(false);
            pageCartelKings.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        // Best Criminals
        if (leaderboardsActive_BestCriminals)
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.BestCriminals, UIElement.VisibilityType.Visible);
            pageBestCriminals.SetActive(true);
            pageBestCriminals.SetVisibility(UIElement.VisibilityType.Visible);
            pageBestCriminals.Populate();
            pageBestCriminals.Update();

            activeTabToPageIndex.Add(ActiveTab.BestCriminals, nextPosition);
            pageIndexToActiveTab.Add(nextPosition, ActiveTab.BestCriminals);
            nextPosition++;
        }
        else
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.BestCriminals, UIElement.VisibilityType.Collapsed);
            pageBestCriminals.SetActive(false);
            pageBestCriminals.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        // Crime League
        if (leaderboardsActive_CrimeLeague)
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.CrimeLeague, UIElement.VisibilityType.Visible);
            pageCrimeLeague.SetActive(true);
            pageCrimeLeague.SetVisibility(UIElement.VisibilityType.Visible);
            pageCrimeLeague.Populate();
            pageCrimeLeague.Update();

            activeTabToPageIndex.Add(ActiveTab.CrimeLeague, nextPosition);
            pageIndexToActiveTab.Add(nextPosition, ActiveTab.CrimeLeague);
            nextPosition++;
        }
        else
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.CrimeLeague, UIElement.VisibilityType.Collapsed);
            pageCrimeLeague.SetActive(false);
            pageCrimeLeague.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        // Highest Rank
        if (leaderboardsActive_HighestRank)
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.HighestRank, UIElement.VisibilityType.Visible);
            pageHighestRank.SetActive(true);
            pageHighestRank.SetVisibility(UIElement.VisibilityType.Visible);
            pageHighestRank.Populate();
            pageHighestRank.Update();

            activeTabToPageIndex.Add(ActiveTab.HighestRank, nextPosition);
            pageIndexToActiveTab.Add(nextPosition, ActiveTab.HighestRank);
            nextPosition++;
        }
        else
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.HighestRank, UIElement.VisibilityType.Collapsed);
            pageHighestRank.SetActive(false);
            pageHighestRank.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        // Hall Of Fame
        if (leaderboardsActive_HallOfFame)
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.HallOfFame, UIElement.VisibilityType.Visible);
            pageHallOfFame.SetActive(true);
            pageHallOfFame.SetVisibility(UIElement.VisibilityType.Visible);
            pageHallOfFame.Populate();
            pageHallOfFame.Update();

            activeTabToPageIndex.Add(ActiveTab.HallOfFame, nextPosition);
            pageIndexToActiveTab.Add(nextPosition, ActiveTab.HallOfFame);
            nextPosition++;
        }
        else
        {
            uiTabBar.SetTabButtonVisibility((int)ActiveTab.HallOfFame, UIElement.VisibilityType.Collapsed);
            pageHallOfFame.SetActive(false);
            pageHallOfFame.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        // Falls back to the first entry of activeTabToPageIndex when the restored or default tab
        // has no enabled page.
        if (!activeTabToPageIndex.ContainsKey(activeTab))
        {
            activeTab = activeTabToPageIndex.ElementAt(0).Key;
        }

        // The button is selected now, but the scroll jump waits for LateUpdate, when the content
        // viewer has a RenderSize to multiply by.
        uiTabBar.SelectTab((int)activeTab);
        SetDeferredFocusTab((int)activeTab);
    }

    void SetDeferredFocusTab(int tabID)
    {
        deferredFocusTab = tabID;
    }
    /// <summary>
    /// Applies a pending focus once, then clears it. pageOnly is true, so the button strip keeps
    /// the offset Begin computed, and the forced update lays out the new scroll position straight
    /// away.
    /// </summary>
    void UpdateDeferredFocusTab()
    {
        if(deferredFocusTab != -1)
        {
            FocusTab(deferredFocusTab, true);
            MenuController.ForceUIRootUpdate(modeScene);
        }
        deferredFocusTab = -1;
    }

    /// <summary>
    /// Jumps the content viewer to the tab's page by setting focus, target and current position to
    /// index times width (index 3, width 720 gives 2160). Update then sees the page under the
    /// scroll and fires the focus change. With pageOnly false it also jumps the strip using the
    /// 0.6-width rule from OnClickTab.
    /// </summary>
    void FocusTab(int tabID, bool pageOnly)
    {
        int pageIndex;

        if (activeTabToPageIndex.TryGetValue((ActiveTab)tabID, out pageIndex))
        {
            // Move scroll view to center button

            var scrollPos = new Vector3(pageIndex * uiScrollViewer.RenderSize.width, 0, 0);
            uiScrollViewer.SetFocusPosition(scrollPos);
            uiScrollViewer.SetTargetPosition(scrollPos);
            uiScrollViewer.ScrollPosition = scrollPos;

            if (!pageOnly)
            {
                Rect rect = uiTabBar.GetTabButtonUI(tabID).FinalRect;
                float move = Mathf.Max(0f, rect.xMin - rect.width * 0.6f);
                uiScrollViewerButtons.SetFocusPosition(new Vector3(move, 0, 0));
                uiScrollViewerButtons.SetTargetPosition(new Vector3(move, 0, 0));
                uiScrollViewerButtons.ScrollPosition = new Vector3(move, 0, 0);
            }
        }
    }

    void RegisterEventListeners()
	{

	}

	void RemoveEventListeners()
	{

	}

	/// <summary>
	/// The mode uses this one scene only.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}

	//=========================================================================
	//	UI
	//=========================================================================

    class PageBase
    {
        protected MenuMode_Leaderboards parentObject;
        protected GameObject goParent;

        public virtual void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
        {
            this.parentObject = parentObject;
            this.goParent = goParent;
        }
        public virtual void Populate()
        {

        }

        public virtual void SetActive(bool active)
        {
            // SetActive switches the bound grid's GameObject on or off.
            goParent.SetActive(active);
        }
        public virtual void SetVisibility(UIElement.VisibilityType visibility)
        {
            // Requires a UIElement component on the bound grid GameObject.
            goParent.GetComponent<UIElement>().Visibility = visibility;
        }

        public virtual void OnGainFocus()
        {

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

        public virtual void Shutdown()
        {

        }
    }

	/// <summary>
	/// Personal leaderboard page fed by ProfileManager's LBPersonal data. It shows the top list
	/// and, when the local entry falls below it, a separate block of entries around that position.
	/// </summary>
	class PageBestCriminals : PageBase
	{
		UIScrollViewer uiScrollViewer;
        UIStackPanel uiStackPanel;

        /// <summary>
        /// Row wrappers kept alongside the stack panel's children so every row can be VIP-toggled
        /// and cleaned up.
        /// </summary>
        List<PlayerPanel> playerPanels = new List<PlayerPanel>();

        /// <summary>
        /// Scroll offset captured in CleanUp and reapplied after each added row, so a revisited
        /// list reopens where it was left. It starts at zero.
        /// </summary>
        Vector2 lastGoodScrollPos = Vector2.zero;
        /// <summary>
        /// Gap passed to AddSpacerAbove on the first around-us row to separate it from the top
        /// list.
        /// </summary>
        static readonly int spacerAroundUs = 80;

        /// <summary>
        /// Static, so it is shared by all instances of this class. It is set by the server callback
        /// or the cache path, consumed by Update, and cleared by Populate.
        /// </summary>
        static bool populateNow = false;
        /// <summary>
        /// True once this focus visit has started a fetch or populate. Only CleanUp clears it.
        /// </summary>
        bool populated = false;
        /// <summary>
        /// Checked before each row. CleanUp sets it false so a running coroutine stops at its next
        /// row.
        /// </summary>
        bool asyncPopulateActive = false;

        /// <summary>
        /// Accumulates frame time so every row's VIP display can flip every five seconds.
        /// </summary>
        float toggleTimer = 0.0f;
        bool toggleVip = false;

        public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);

			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
            uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
        }
		public override void Populate()
		{
			base.Populate();
            // Rows are not built here. Building waits for focus, and any stale request flag is
            // dropped.
            populateNow = false;
        }
        public override void OnGainFocus()
        {
            base.OnGainFocus();

            // Runs only on the first focus after a CleanUp. Example: a last fetch 2.5 hours ago
            // with a valid window of 2 triggers a request. On success the timestamp is refreshed
            // only if data came back, and rows are requested either way. On error no rows are
            // requested and populated stays true, so the next attempt waits for the next CleanUp.
            if (!populated)
            {
                populated = true;

                // Contact server

                double hours = (DateTime.Now - MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_BestCriminals).TotalHours;
                if (hours > MetaConstsManager.metaConsts.leaderboardsValidHours_BestCriminals)
                {
                    MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLB((bool errorOccurred) => 
                        {
                        if (!errorOccurred)
                        {
                            if (MonoSingletonAuto<ProfileManager>.Instance.LBPersonal != null)
                            {
                                MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_BestCriminals = DateTime.Now;
                            }
                            populateNow = true;
                        }
                        else
                        {
                            ServerErrorHandler.ProcessServerError();
                        }
                    });
                }
                else
                {
                    // Skip server request and just do population instantly
                    populateNow = true;
                }
            }
        }

        /// <summary>
        /// Pages are plain classes, so their coroutines run on the MenuController singleton. The
        /// nested coroutine is awaited so asyncPopulateActive stays true while rows are added.
        /// </summary>
        IEnumerator Populate_Async()
        {
            asyncPopulateActive = true;

            // Leaderboard

            yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPlayers_Async());

            asyncPopulateActive = false;
        }
        /// <summary>
        /// Any earlier rows are removed first. One row is added per frame, and after each frame the
        /// saved scroll offset is reapplied so the growing list does not jump.
        /// </summary>
        IEnumerator PopulateWithPlayers_Async()
        {
            RemovePanels();

            var lbData = MonoSingletonAuto<ProfileManager>.Instance.LBPersonal;

            if (lbData != null && lbData.Top50 != null)
            {
                // First the top 50
                int position = 0;
                while (position < lbData.Top50.Count())
                {
                    if (!asyncPopulateActive)
                    {
                        yield break;
                    }

                    var playerData = lbData.Top50[position];

                    // Top list labels are 1-based: the entry at index 0 shows "1.".
                    var panel = PlayerPanel.Create(uiStackPanel, playerData, string.Format("{0}.", position + 1));
                    playerPanels.Add(panel);

                    yield return Core.WaitForEndOfFrame;
                    FocusOnLastGoodScroll();
                    position++;
                }

                // Now the "around us" if we don't appear in the top 50
                if(lbData.AroundUs != null && lbData.OurPosition >= lbData.Top50.Count())
                {
                    // The around-us block appears only when OurPosition is at least the top list's
                    // length. Labels are OurPosition + index - 1: with OurPosition 120 the rows
                    // read "119.", "120.", "121." and so on.
                    position = 0;
                    while (position < lbData.AroundUs.Count())
                    {
                        if (!asyncPopulateActive)
                        {
                            yield break;
                        }

                        var playerData = lbData.AroundUs[position];

                        var panel = PlayerPanel.Create(uiStackPanel, playerData, string.Format("{0}.", lbData.OurPosition + position - 1));
                        if (position == 0) panel.AddSpacerAbove(spacerAroundUs);
                        playerPanels.Add(panel);

                        yield return Core.WaitForEndOfFrame;
                        FocusOnLastGoodScroll();
                        position++;
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // The flag is consumed once, starting a single populate coroutine per request.
            if (populateNow)
            {
                populateNow = false;
                MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
            }

            // After more than five seconds of updates, the timer resets to 0 and every current row
            // is switched to the opposite VIP state.
            toggleTimer += Time.deltaTime;
            if (toggleTimer > 5.0f)
            {
                toggleTimer = 0f;
                toggleVip = !toggleVip;
                foreach (var p in playerPanels)
                {
                    p.ToggleRespectVIP(toggleVip);
                }
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            // The coroutine is stopped before the scroll offset is saved and the rows are
            // destroyed. populated is reset so the next focus checks the cache again.
            asyncPopulateActive = false;

            lastGoodScrollPos = uiScrollViewer.ScrollPosition;

            RemovePanels();

            populated = false;
        }

        /// <summary>
        /// Sets the current, target and focus positions to the saved offset. The second argument to
        /// SetTargetPosition is true.
        /// </summary>
        void FocusOnLastGoodScroll()
        {
            uiScrollViewer.ScrollPosition = lastGoodScrollPos;
            uiScrollViewer.SetTargetPosition(lastGoodScrollPos, true);
            uiScrollViewer.SetFocusPosition(lastGoodScrollPos);
        }

        /// <summary>
        /// Each row's CleanUp runs before the list is emptied and the stack panel's children are
        /// destroyed.
        /// </summary>
        void RemovePanels()
        {
            foreach (var p in playerPanels)
            {
                p.CleanUp();
            }
            playerPanels.Clear();
            uiStackPanel.DestroyChildElements();
        }

        /// <summary>
        /// One row of the personal leaderboard. Create builds the panel inside the given stack
        /// panel and then fills it from a MetaPersonalLBSlot.
        /// </summary>
        class PlayerPanel : PlayerInfoPanel
        {
            MetaPersonalLBSlot playerData;


            public static PlayerPanel Create(UIStackPanel uiParent, MetaPersonalLBSlot playerData, string position)
            {
                var obj = new PlayerPanel();
                obj.CreateAndBind(uiParent);
                obj.Populate(playerData, position);
                return obj;
            }

            public void Populate(MetaPersonalLBSlot playerData, string position)
            {
                this.playerData = playerData;

                // The last argument is true when the row's ProfileID differs from the value
                // returned by GetAnalID, which marks rows of other players.
                base.Populate(
                    playerData.Name,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons,
                    MenuMode_Helpers.GetPlayerLeagueIconFromIndex_Small(playerData.IconLeaguePersonal),
                    playerData.CartelName,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasCartelIcons,
                    MenuMode_Helpers.GetCartelIconFromIndex(playerData.CartelIcon),
                    playerData.XP,
                    playerData.Trophies,
                    playerData.ProfileID,
                    playerData.FaceBookID,
                    playerData.VIPTokens,
                    playerData.HeadExternalID,
                    position,
                    playerData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID()
                );

                // Halo special case

                bool hasHalo = playerData.HaloPersonal.IsInTheFuture();
                // While the slot's HaloPersonal date is still in the future, the row gets a
                // "Top_Player" avatar overlay.
                if (hasHalo)
                {
                    PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Player");
                }
            }

            /// <summary>
            /// Opening the row's menu shows the external profile for that row's ProfileID.
            /// </summary>
            protected override void OnClickMenu(UIControl uiControl)
            {
                MenuMode_ProfileExternal.ShowProfileForPlayer(playerData.ProfileID);
            }
        }
    }

    /// <summary>
    /// Cartel league page fed by ProfileManager's LeagueCartel data and CartelLeagueManager's
    /// league schedule. It shows league tier icons, the reward for the cartel's tier, a countdown,
    /// and green or red avatar edges for promotion and demotion places.
    /// </summary>
    class PageCartelKings : PageBase
    {
        /// <summary>
        /// Two sections: Populate shows the Disabled grid with its text hidden, and the async
        /// populate switches to Available once league data arrives.
        /// </summary>
        GameObject goSectionAvailable;
        GameObject goSectionDisabled;

        UIImage uiImageReward;
        UITextBlock uiTextBlockName;
        UITextBlock uiTextBlockTime;
        UITextBlock uiTextBlockRewardPrompt;
        UITextBlock uiTextBlockRewardValue;

        UITextBlock uiTextBlockDisabled;

        UIScrollViewer uiScrollViewer;
        UIStackPanel uiStackPanel;

        /// <summary>
        /// Seven tier icons and seven glows indexed by league index 0..6. The icon at the current
        /// index is scaled up and only its glow is shown.
        /// </summary>
        List<UIImage> leagueImageList = new List<UIImage>();
        List<UIImage> leagueGlowImageList = new List<UIImage>();

        List<CartelPanel> cartelPanels = new List<CartelPanel>();

        Vector2 lastGoodScrollPos = Vector2.zero;

        static bool populateNow = false;
        bool populated = false;
        bool asyncPopulateActive = false;

        /// <summary>
        /// True only when GetActive returned a league. leagueInfo still falls back to the previous
        /// league so its name and countdown can be shown.
        /// </summary>
        bool leagueIsActive = false;
        CartelLeagueManager.Info leagueInfo = null;
        CartelLeagueManager.Info nextLeagueInfo = null;

        /// <summary>
        /// Current tier icon at full size, the others at 80 percent.
        /// </summary>
        static readonly Vector2 scaleCurrentLeagueIcon = new Vector2(1.0f, 1.0f);
        static readonly Vector2 scaleDefaultLeagueIcon = new Vector2(0.8f, 0.8f);

        /// <summary>
        /// Green edge for rows in promotion places.
        /// </summary>
        static readonly Color colorAvatarEdgePromote = new Color32(37, 173, 96, 255);
        static readonly Color colorAvatarEdgeDemote = new Color32(192, 57, 43, 255);// flat UI red

        public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);

            goSectionAvailable = Helper.FindInChildren(goParent, "Grid: Available");
            goSectionDisabled = Helper.FindInChildren(goParent, "Grid: Disabled");


            uiImageReward	    = Helper.FindInChildren<UIImage>(goParent, "Image: Reward");
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 0"));
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 1"));
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 2"));
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 3"));
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 4"));
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 5"));
        leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 6"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 0"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 1"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 2"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 3"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 4"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 5"));
        leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 6"));
            uiTextBlockName 	    = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Name");
            uiTextBlockTime 	    = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Time");
            uiTextBlockRewardPrompt = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Reward Prompt");
            uiTextBlockRewardValue  = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Reward Value");

            uiTextBlockDisabled = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Disabled");


            uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
            uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
        }
		public override void Populate()
		{
			base.Populate();
            populateNow = false;

            // Prefers the active league, otherwise the previous one. The next league is fetched
            // separately for the countdown.
            leagueInfo = MonoSingletonAuto<CartelLeagueManager>.Instance.GetActive();
            leagueIsActive = ( leagueInfo != null );
            if (leagueInfo == null)
            {
                leagueInfo = MonoSingletonAuto<CartelLeagueManager>.Instance.GetPrevious();
            }
            nextLeagueInfo = MonoSingletonAuto<CartelLeagueManager>.Instance.GetNext();
            // With no league info at all, this method changes nothing on screen and Update skips
            // the countdown.
            if(leagueInfo != null)
            {
                uiTextBlockName.Text = TextManager.Msg(leagueInfo.name);
                goSectionAvailable.SetActive(false);
                goSectionDisabled.SetActive(true);
                uiTextBlockDisabled.Visibility = UIElement.VisibilityType.Hidden;
            }
        }

        public override void OnGainFocus()
        {
            base.OnGainFocus();

            if (!populated)
            {
                populated = true;

                // Contact server

                double hours = (DateTime.Now - MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_CartelKings).TotalHours;
                // Same cache rule as PageBestCriminals, keyed on the cartel league timestamp and
                // validity window.
                if (hours > MetaConstsManager.metaConsts.leaderboardsValidHours_CartelKings)
                {
                    MonoSingletonAuto<ProfileManager>.Instance.RequestCartelLeague ((bool errorOccurred) => 
                        {
                            if (!errorOccurred)
                            {
                                if (MonoSingletonAuto<ProfileManager>.Instance.LeagueCartel != null)
                                {
                                MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_CartelKings = DateTime.Now;
                                }
                                populateNow = true;
                            }
                            else
                            {
                                ServerErrorHandler.ProcessServerError ();
                            }
                        }
                    );
                }
                else
                {
                    // Skip server request and just do population instantly
                    populateNow = true;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (populateNow)
            {
                populateNow = false;
                MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
            }

            // Countdown: while the league's end is ahead, it shows the time remaining. After it
            // ends, it shows the time until the next league starts. Once that start has also
            // passed, rows are removed and Populate picks up the now-active league. With no next
            // league, it shows the finished text.
            if(leagueInfo != null)
            {
                // Reward section
                var timeSpan = leagueInfo.EndDate().SpanToServer();
                if (timeSpan.TotalSeconds > 0)
                {
                    string str = TextManager.Msg("LEADERBOARDS_TimeRemaining").Replace("<VALUE>", MenuMode_Helpers.FormatTime(timeSpan));
                    uiTextBlockTime.Text = str;
                }
                else if (nextLeagueInfo != null)
                {
                    var timeSpan2 = nextLeagueInfo.StartDate().SpanToServer();
                    if (timeSpan2.TotalSeconds > 0)
                    {
                        string str = TextManager.Msg("LEADERBOARDS_TimeToNext").Replace("<VALUE>", MenuMode_Helpers.FormatTime(timeSpan2));
                        uiTextBlockTime.Text = str;
                    }
                    else
                    {
                        RemovePanels();
                        Populate();
                    }
                }
                else
                {
                    uiTextBlockTime.Text = TextManager.Msg("LEADERBOARDS_TimeFinished");
                }
            }
        }

        /// <summary>
        /// Same teardown as PageBestCriminals.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            asyncPopulateActive = false;

            lastGoodScrollPos = uiScrollViewer.ScrollPosition;

            RemovePanels();

            populated = false;
        }

        void FocusOnLastGoodScroll()
        {
            uiScrollViewer.ScrollPosition = lastGoodScrollPos;
            uiScrollViewer.SetTargetPosition(lastGoodScrollPos, true);
            uiScrollViewer.SetFocusPosition(lastGoodScrollPos);
        }

        /// <summary>
        /// Rows are dropped from the list and destroyed via the stack panel without a per-row
        /// CleanUp.
        /// </summary>
        void RemovePanels()
        {
            cartelPanels.Clear();
            uiStackPanel.DestroyChildElements();
        }

        /// <summary>
        /// Fills the reward header and tier icons first, then streams the member rows.
        /// </summary>
        IEnumerator Populate_Async()
        {
            asyncPopulateActive = true;

            // Reward section

            var data = MonoSingletonAuto<ProfileManager>.Instance.LeagueCartel;

            // The reward section needs league data with a non-negative league index. Otherwise the
            // Disabled text is revealed, but only while a league is running.
            if (data != null && data.LeagueIndex >= 0)
            {
                if (leagueInfo.EndDate().IsInTheFuture())
                {
                    // The league name text key is built from the index: index 2 reads
                    // "LEADERBOARDS_LeagueName_2".
                    string leagueName = TextManager.Msg(string.Format("LEADERBOARDS_LeagueName_{0}", data.LeagueIndex));
                    uiTextBlockRewardPrompt.Text = TextManager.Msg("LEADERBOARDS_CartelKings_Reward").Replace("<LEAGUE>", leagueName);

                    // The reward for the cartel's tier is a string. When it contains
                    // "commodityCash" or "commodityGold", the part after the first ':' is shown:
                    // "commodityCash:500" shows "500" with the dollar sprite. Any other reward
                    // leaves the value and icon unchanged.
                    string reward = leagueInfo.rewards[data.LeagueIndex];
                    if (reward.Contains("commodityCash"))
                    {
                        string[] split = reward.Split(new char[] { ':' });
                        uiTextBlockRewardValue.Text = split[1];
                        uiImageReward.AtlasSprite = "DollarSmall";
                        uiImageReward.Visibility = UIElement.VisibilityType.Visible;
                    }
                    else if (reward.Contains("commodityGold"))
                    {
                        string[] split = reward.Split(new char[] { ':' });
                        uiTextBlockRewardValue.Text = split[1];
                        uiImageReward.AtlasSprite = "GoldSmall";
                        uiImageReward.Visibility = UIElement.VisibilityType.Visible;
                    }
                }
                else
                {
                    // Once the league has ended, it prompts to collect rewards and hides the
                    // reward value and icon.
                    uiTextBlockRewardPrompt.Text = TextManager.Msg("LEADERBOARDS_CartelKings_CollectRewards");
                    uiImageReward.Visibility = UIElement.VisibilityType.Collapsed;
                    uiTextBlockRewardValue.Text = string.Empty;
                }
                for (int i = 0; i < leagueImageList.Count; ++i)
                {
                    UIImage image = leagueImageList[i];
                    image.Scale = (i == data.LeagueIndex) ? scaleCurrentLeagueIcon : scaleDefaultLeagueIcon;
                }
                for (int i = 0; i < leagueGlowImageList.Count; ++i)
                {
                    UIImage image = leagueGlowImageList[i];
                    image.Visibility = (i == data.LeagueIndex) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
                }

                // Switches from the Disabled section to Available only after the header has been
                // filled.
                goSectionAvailable.SetActive(true);
                goSectionDisabled.SetActive(false);
            }
            else if (leagueIsActive)
            {
                uiTextBlockDisabled.Visibility = UIElement.VisibilityType.Visible;
            }
            

            // Leaderboard

            yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPlayers_Async());

            asyncPopulateActive = false;
        }
        /// <summary>
        /// Places before promoteIndex get the green edge and places from demoteIndex on get red.
        /// Example: leagueSize 20 with movePlaces {3, 5} gives green for rows 0..2 and red for rows
        /// 15..19.
        /// </summary>
        IEnumerator PopulateWithPlayers_Async()
        {
            RemovePanels();

            var data = MonoSingletonAuto<ProfileManager>.Instance.LeagueCartel;

            if (data != null && data.Members != null)
            {
                int maxPersonalLeagues = 7;
                int promoteIndex = leagueInfo.movePlaces[0];
                int demoteIndex = leagueInfo.leagueSize - leagueInfo.movePlaces[1];
                int position = 0;
                while (position < data.Members.Count)
                {
                    if (!asyncPopulateActive)
                    {
                        yield break;
                    }

                    var playerData = data.Members[position];

                    var panel = CartelPanel.Create(uiStackPanel, playerData, string.Format("{0}.", position + 1));
                    cartelPanels.Add(panel);
                    // The bottom league, index 0, shows no demotion edge.
                    if(data.LeagueIndex != 0 && position >= demoteIndex)
                    {
                        panel.PopulateAvatarEdge(colorAvatarEdgeDemote);
                    }
                    // The top league, index 6 (maxPersonalLeagues - 1), shows no promotion edge.
                    // If a row meets both conditions, green is applied last.
                    if(data.LeagueIndex != maxPersonalLeagues - 1 && position < promoteIndex)
                    {
                        panel.PopulateAvatarEdge(colorAvatarEdgePromote);
                    }

                    yield return Core.WaitForEndOfFrame;
                    FocusOnLastGoodScroll();
                    position++;
                }
            }
        }

        /// <summary>
        /// One cartel row. Create builds it in the stack panel and fills it from a
        /// MetaCartelLBSlot, with membership text from the count of members over the configured
        /// maximum.
        /// </summary>
        class CartelPanel : CartelInfoPanel
        {
            MetaCartelLBSlot cartelData;

            public static CartelPanel Create(UIStackPanel uiParent, MetaCartelLBSlot cartelData, string position)
            {
                var obj = new CartelPanel();
                obj.CreateAndBind(uiParent);
                obj.Populate(cartelData, position);
                return obj;
            }

            public void Populate(MetaCartelLBSlot cartelData, string position)
            {
                this.cartelData = cartelData;

                base.Populate(
                    cartelData.CartelKey,
                    cartelData.CartelName,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons,
                    MenuMode_Helpers.GetCartelLeagueIconFromIndex_Small(cartelData.IconLeagueCartel),
                    TextManager.Msg("CARTEL_Info_Membership")
                        .Replace("<VALUE>", cartelData.NumMembers.ToString())
                        .Replace("<MAX>", MetaConstsManager.metaConsts.cartelMaxMembers.ToString()),
                    cartelData.CartelIcon,
                    0,
                    cartelData.Trophies,
                    0,
                    position,
                    null,
                    string.Empty,
                    false,
                    true
                );
                
                // Halo special case

                bool hasHalo = cartelData.HaloCartel.IsInTheFuture();
                if (hasHalo)
                {
                    PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Cartel");
                }
            }

            /// <summary>
            /// Clicks are passed to the base panel only when the cartel has at least one member.
            /// </summary>
            protected override void OnClick(UIControl uiControl)
            {
                if (cartelData.NumMembers > 0)
                {
                    base.OnClick(uiControl);
                }
            }
        }
    }

    /// <summary>
    /// Personal league page fed by ProfileManager's LeaguePersonal data and CrimeLeagueManager's
    /// schedule. It follows the same header, countdown and promotion/demotion steps as
    /// PageCartelKings, with player rows and the five-second VIP toggle of PageBestCriminals.
    /// </summary>
    class PageCrimeLeague : PageBase
    {
        GameObject goSectionAvailable;
        GameObject goSectionDisabled;

        UIImage uiImageReward;
        UITextBlock uiTextBlockName;
        UITextBlock uiTextBlockTime;
        UITextBlock uiTextBlockRewardPrompt;
        UITextBlock uiTextBlockRewardValue;

        UITextBlock uiTextBlockDisabled;

        UIScrollViewer uiScrollViewer;
        UIStackPanel uiStackPanel;

        List<UIImage> leagueImageList = new List<UIImage>();
        List<UIImage> leagueGlowImageList = new List<UIImage>();

        List<PlayerPanel> playerPanels = new List<PlayerPanel>();

        Vector2 lastGoodScrollPos = Vector2.zero;

        bool populated = false;
        bool asyncPopulateActive = false;

        bool leagueIsActive = false;
        CrimeLeagueManager.Info leagueInfo = null;
        CrimeLeagueManager.Info nextLeagueInfo = null;
        static bool populateNow = false;

        static readonly Vector2 scaleCurrentLeagueIcon = new Vector2(1.0f, 1.0f);
        static readonly Vector2 scaleDefaultLeagueIcon = new Vector2(0.8f, 0.8f);

        static readonly Color colorAvatarEdgePromote = new Color32(37, 173, 96, 255);
        static readonly Color colorAvatarEdgeDemote = new Color32(192, 57, 43, 255);// flat UI red

        float toggleTimer = 0.0f;
        bool toggleVip = false;

        public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);

            goSectionAvailable = Helper.FindInChildren(goParent, "Grid: Available");
            goSectionDisabled = Helper.FindInChildren(goParent, "Grid: Disabled");


            uiImageReward		= Helper.FindInChildren<UIImage>(goParent, "Image: Reward");
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 0"));
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 1"));
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 2"));
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 3"));
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 4"));
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 5"));
            leagueImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League 6"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 0"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 1"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 2"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 3"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 4"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 5"));
            leagueGlowImageList.Add(Helper.FindInChildren<UIImage>(goParent, "Image: League Glow 6"));
            uiTextBlockName 	= Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Name");
            uiTextBlockTime 	= Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Time");
            uiTextBlockRewardPrompt = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Reward Prompt");
            uiTextBlockRewardValue  = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Reward Value");

            uiTextBlockDisabled = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Disabled");


            uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
            uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
        }
		public override void Populate()
		{
			base.Populate();
            populateNow = false;

			// Prefers the active league, falls back to the previous one, and reads the next league
			// for the countdown.
			leagueInfo = MonoSingletonAuto<CrimeLeagueManager>.Instance.GetActive();
            leagueIsActive = ( leagueInfo != null );
            if (leagueInfo == null)
            {
                leagueInfo = MonoSingletonAuto<CrimeLeagueManager>.Instance.GetPrevious();
            }
            nextLeagueInfo = MonoSingletonAuto<CrimeLeagueManager>.Instance.GetNext();
            if(leagueInfo != null)
            {
                uiTextBlockName.Text = TextManager.Msg(leagueInfo.name);
                goSectionAvailable.SetActive(false);
                goSectionDisabled.SetActive(true);
                uiTextBlockDisabled.Visibility = UIElement.VisibilityType.Hidden;
            }
        }

        public override void OnGainFocus()
        {
            base.OnGainFocus();

            if (!populated)
            {
                populated = true;

                // Contact server

                double hours = (DateTime.Now - MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_CrimeLeague).TotalHours;
                // Same cache rule, keyed on the crime league timestamp and validity window.
                if (hours > MetaConstsManager.metaConsts.leaderboardsValidHours_CrimeLeague)
                {
                    MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLeague((bool errorOccurred) => 
                        {
                            if (!errorOccurred)
                            {
                                if (MonoSingletonAuto<ProfileManager>.Instance.LeaguePersonal != null)
                                {
                                MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_CrimeLeague = DateTime.Now;
                                }
                                populateNow = true;
                            }
                            else
                            {
                                ServerErrorHandler.ProcessServerError ();
                            }
                        }
                    );
                }
                else
                {
                    // Skip server request and just do population instantly
                    populateNow = true;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (populateNow)
            {
                populateNow = false;
                MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
            }

            // Flips the VIP display on all current rows after more than five seconds of updates.
            toggleTimer += Time.deltaTime;
            if (toggleTimer > 5.0f)
            {
                toggleTimer = 0f;
                toggleVip = !toggleVip;
                foreach (var p in playerPanels)
                {
                    p.ToggleRespectVIP(toggleVip);
                }
            }

            // Same countdown sequence as PageCartelKings: time remaining, then time to the next
            // league, then a Populate once the next league has started, or the finished text.
            if (leagueInfo != null)
            {
                // Reward section
                var timeSpan = leagueInfo.EndDate().SpanToServer();
                if (timeSpan.TotalSeconds > 0)
                {
                    string str = TextManager.Msg("LEADERBOARDS_TimeRemaining").Replace("<VALUE>", MenuMode_Helpers.FormatTime(timeSpan));
                    uiTextBlockTime.Text = str;
                }
                else if (nextLeagueInfo != null)
                {
                    var timeSpan2 = nextLeagueInfo.StartDate().SpanToServer();
                    if (timeSpan2.TotalSeconds > 0)
                    {
                        string str = TextManager.Msg("LEADERBOARDS_TimeToNext").Replace("<VALUE>", MenuMode_Helpers.FormatTime(timeSpan2));
                        uiTextBlockTime.Text = str;
                    }
                    else
                    {
                        RemovePanels();
                        Populate();
                    }
                }
                else
                {
                    uiTextBlockTime.Text = TextManager.Msg("LEADERBOARDS_TimeFinished");
                }
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            asyncPopulateActive = false;

            // The saved offset is reapplied while rows stream in on the next visit.
            lastGoodScrollPos = uiScrollViewer.ScrollPosition;

            RemovePanels();

            populated = false;
        }

        void FocusOnLastGoodScroll()
        {
            uiScrollViewer.ScrollPosition = lastGoodScrollPos;
            uiScrollViewer.SetTargetPosition(lastGoodScrollPos, true);
            uiScrollViewer.SetFocusPosition(lastGoodScrollPos);
        }

        void RemovePanels()
		{
            foreach (var p in playerPanels)
            {
                p.CleanUp();
            }

            playerPanels.Clear();
            uiStackPanel.DestroyChildElements();
        }

        IEnumerator Populate_Async()
        {
            asyncPopulateActive = true;

            
            // Reward section

            var data = MonoSingletonAuto<ProfileManager>.Instance.LeaguePersonal;

            // Tier reward, tier icons and section switching work exactly as in PageCartelKings,
            // using personal league data.
            if (data != null && data.LeagueIndex >= 0)
            {
                if (leagueInfo.EndDate().IsInTheFuture())
                {
                    string leagueName = TextManager.Msg(string.Format("LEADERBOARDS_LeagueName_{0}", data.LeagueIndex));
                    uiTextBlockRewardPrompt.Text = TextManager.Msg("LEADERBOARDS_CrimeLeague_Reward").Replace("<LEAGUE>", leagueName);

                    string reward = leagueInfo.rewards[data.LeagueIndex];
                    if (reward.Contains("commodityCash"))
                    {
                        string[] split = reward.Split(new char[] { ':' });
                        uiTextBlockRewardValue.Text = split[1];
                        uiImageReward.AtlasSprite = "DollarSmall";
                        uiImageReward.Visibility = UIElement.VisibilityType.Visible;
                    }
                    else if (reward.Contains("commodityGold"))
                    {
                        string[] split = reward.Split(new char[] { ':' });
                        uiTextBlockRewardValue.Text = split[1];
                        uiImageReward.AtlasSprite = "GoldSmall";
                        uiImageReward.Visibility = UIElement.VisibilityType.Visible;
                    }
                }
                else
                {
                    uiTextBlockRewardPrompt.Text = TextManager.Msg("LEADERBOARDS_CrimeLeague_CollectRewards");
                    uiImageReward.Visibility = UIElement.VisibilityType.Collapsed;
                    uiTextBlockRewardValue.Text = string.Empty;
                }
                for(int i = 0; i < leagueImageList.Count; ++i)
                {
                    UIImage image = leagueImageList[i];
                    image.Scale = (i == data.LeagueIndex) ? scaleCurrentLeagueIcon : scaleDefaultLeagueIcon;
                }
                for (int i = 0; i < leagueGlowImageList.Count; ++i)
                {
                    UIImage image = leagueGlowImageList[i];
                    image.Visibility = (i == data.LeagueIndex) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
                }

                goSectionAvailable.SetActive(true);
                goSectionDisabled.SetActive(false);
            }
            else if (leagueIsActive)
            {
                uiTextBlockDisabled.Visibility = UIElement.VisibilityType.Visible;
            }


            // Leaderboard

            yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPlayers_Async());

            asyncPopulateActive = false;
        }
        IEnumerator PopulateWithPlayers_Async()
        {
            RemovePanels();

            var data = MonoSingletonAuto<ProfileManager>.Instance.LeaguePersonal;

            if (data != null && data.Members != null)
            {
                // Top index 6 and bottom index 0 suppress the promotion and demotion edges
                // respectively. The places come from leagueInfo.movePlaces and leagueSize.
                int maxPersonalLeagues = 7;
                int promoteIndex = leagueInfo.movePlaces[0];
                int demoteIndex = leagueInfo.leagueSize - leagueInfo.movePlaces[1];
                int position = 0;
                while (position < data.Members.Count)
                {
                    if (!asyncPopulateActive)
                    {
                        yield break;
                    }

                    var playerData = data.Members[position];

                    var panel = PlayerPanel.Create(uiStackPanel, playerData, string.Format("{0}.", position + 1));
                    playerPanels.Add(panel);
                    if (data.LeagueIndex != 0 && position >= demoteIndex)
                    {
                        panel.PopulateAvatarEdge(colorAvatarEdgeDemote);
                    }
                    if (data.LeagueIndex != maxPersonalLeagues -1 && position < promoteIndex)
                    {
                        panel.PopulateAvatarEdge(colorAvatarEdgePromote);
                    }

                    yield return Core.WaitForEndOfFrame;
                    FocusOnLastGoodScroll();
                    position++;
                }
            }
        }

        /// <summary>
        /// Player row for the personal league.
        /// </summary>
        class PlayerPanel : PlayerInfoPanel
        {
            MetaPersonalLBSlot playerData;


            public static PlayerPanel Create(UIStackPanel uiParent, MetaPersonalLBSlot playerData, string position)
            {
                var obj = new PlayerPanel();
                obj.CreateAndBind(uiParent);
                obj.Populate(playerData, position);
                return obj;
            }

            public void Populate(MetaPersonalLBSlot playerData, string position)
            {
                this.playerData = playerData;

                // Unlike the other player rows, it passes no league icon atlas and an empty league
                // sprite name.
                base.Populate(
                    playerData.Name,
                    null,
                    string.Empty,
                    playerData.CartelName,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasCartelIcons,
                    MenuMode_Helpers.GetCartelIconFromIndex(playerData.CartelIcon),
                    playerData.XP,
                    playerData.Trophies,
                    playerData.ProfileID,
                    playerData.FaceBookID,
                    playerData.VIPTokens,
                    playerData.HeadExternalID,
                    position,
                    playerData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID()
                );

                // Halo special case

                bool hasHalo = playerData.HaloPersonal.IsInTheFuture();
                if (hasHalo)
                {
                    PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Player");
                }
            }

            protected override void OnClickMenu(UIControl uiControl)
            {
                MenuMode_ProfileExternal.ShowProfileForPlayer(playerData.ProfileID);
            }
        }
    }



    /// <summary>
    /// Cartel leaderboard page fed by ProfileManager's LBCartel data, with a tournament name, three
    /// reward slots for the top places, and a countdown from CartelTournamentManager.
    /// </summary>
    class PageTopCartels : PageBase
    {

        UITextBlock uiTextBlockName;
        UITextBlock uiTextBlockTime;

        /// <summary>
        /// Parallel lists with one entry per reward grid ("Grid: Reward 1" to "Grid: Reward 3").
        /// Index i of each refers to the same grid.
        /// </summary>
        List<UIImage> listUIImageRewards = new List<UIImage>();
        List<UITextBlock> listUITextBlockRewards = new List<UITextBlock>();

        UIScrollViewer uiScrollViewer;
        UIStackPanel uiStackPanel;

        List<CartelPanel> cartelPanels = new List<CartelPanel>();

        Vector2 lastGoodScrollPos = Vector2.zero;
        static readonly int spacerAroundUs = 80;

        static bool populateNow = false;
        bool populated = false;
        bool asyncPopulateActive = false;

        CartelTournamentManager.Info leagueInfo = null;
        CartelTournamentManager.Info nextLeagueInfo = null;

        public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);

            uiTextBlockName     = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Name");
            uiTextBlockTime     = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Time");

            UIGrid uiGridReward = Helper.FindInChildren<UIGrid>(goParent, "Grid: Reward 1");
            listUIImageRewards.Add(Helper.FindInChildren<UIImage>(uiGridReward, "Image: Reward Type"));
            listUITextBlockRewards.Add(Helper.FindInChildren<UITextBlock>(uiGridReward, "TextBlock: Reward Value"));

            uiGridReward = Helper.FindInChildren<UIGrid>(goParent, "Grid: Reward 2");
            listUIImageRewards.Add(Helper.FindInChildren<UIImage>(uiGridReward, "Image: Reward Type"));
            listUITextBlockRewards.Add(Helper.FindInChildren<UITextBlock>(uiGridReward, "TextBlock: Reward Value"));

            uiGridReward = Helper.FindInChildren<UIGrid>(goParent, "Grid: Reward 3");
            listUIImageRewards.Add(Helper.FindInChildren<UIImage>(uiGridReward, "Image: Reward Type"));
            listUITextBlockRewards.Add(Helper.FindInChildren<UITextBlock>(uiGridReward, "TextBlock: Reward Value"));

            uiScrollViewer	    = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
            uiStackPanel	    = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
		}
		public override void Populate()
		{
			base.Populate();

            populateNow = false;

            leagueInfo = MonoSingletonAuto<CartelTournamentManager>.Instance.GetActive();
            if (leagueInfo == null)
            {
                leagueInfo = MonoSingletonAuto<CartelTournamentManager>.Instance.GetPrevious();
            }
            nextLeagueInfo = MonoSingletonAuto<CartelTournamentManager>.Instance.GetNext();
            // Without tournament info, it returns before touching the name or rewards, and Update
            // shows no countdown.
            if (leagueInfo == null)
            {
                return;
            }

            uiTextBlockName.Text = TextManager.Msg(leagueInfo.name);
            // Fills rewards[0..2] into the three slots. Only cash and gold rewards are handled,
            // with the value after the first ':' shown. A slot with any other reward is left as it
            // was.
            for (int i = 0; i < 3; ++i)
            {
                UIImage image = listUIImageRewards[i];
                UITextBlock text = listUITextBlockRewards[i];

                string reward = leagueInfo.rewards[i];
                if (reward.Contains("commodityCash"))
                {
                    string[] split = reward.Split(new char[] { ':' });
                    text.Text = split[1];
                    image.AtlasSprite = "DollarSmall";
                }
                else if (reward.Contains("commodityGold"))
                {
                    string[] split = reward.Split(new char[] { ':' });
                    text.Text = split[1];
                    image.AtlasSprite = "GoldSmall";
                }
            }
        }

        public override void OnGainFocus()
        {
            base.OnGainFocus();

            if (!populated)
            {
                populated = true;

                // Contact server

                double hours = (DateTime.Now - MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_TopCartels).TotalHours;
                // Same cache rule, keyed on the top cartels timestamp and validity window.
                if (hours > MetaConstsManager.metaConsts.leaderboardsValidHours_TopCartels)
                {
                    MonoSingletonAuto<ProfileManager>.Instance.RequestCartelLB((bool errorOccurred) => 
                        {
                        if (!errorOccurred)
                        {
                            if (MonoSingletonAuto<ProfileManager>.Instance.LBCartel != null)
                            {
                                MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_TopCartels = DateTime.Now;
                            }
                            populateNow = true;
                        }
                        else
                        {
                            ServerErrorHandler.ProcessServerError();
                        }
                    });
                }
                else
                {
                    // Skip server request and just do population instantly
                    populateNow = true;
                }
            }
        }

        IEnumerator Populate_Async()
		{
            asyncPopulateActive = true;

            yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithCartels_Async());

            asyncPopulateActive = false;
        }
        /// <summary>
        /// Rows stream one per frame as on the player pages, but the cartel row takes the rank as
        /// an int and formats it itself.
        /// </summary>
        IEnumerator PopulateWithCartels_Async ()
        {
            RemovePanels();

            var lbData = MonoSingletonAuto<ProfileManager>.Instance.LBCartel;

            if (lbData != null && lbData.Top50 != null)
            {
                // First the top 50
                int position = 0;
                while (position < lbData.Top50.Count())
                {
                    if (!asyncPopulateActive)
                    {
                        yield break;
                    }

                    var cartelData = lbData.Top50[position];

                    var panel = CartelPanel.Create(uiStackPanel, cartelData, position + 1);
                    cartelPanels.Add(panel);

                    yield return Core.WaitForEndOfFrame;
                    FocusOnLastGoodScroll();
                    position++;
                }

                // Now the "around us" if we don't appear in the top 50
                if(lbData.AroundUs != null && lbData.OurPosition >= lbData.Top50.Count())
                {
                    position = 0;
                    while (position < lbData.AroundUs.Count())
                    {
                        if (!asyncPopulateActive)
                        {
                            yield break;
                        }

                        var cartelData = lbData.AroundUs[position];

                        // The around-us rank is OurPosition + index - 1: with OurPosition 75 the
                        // first row gets 74.
                        var panel = CartelPanel.Create(uiStackPanel, cartelData, lbData.OurPosition + position - 1);
                        if (position == 0) panel.AddSpacerAbove(spacerAroundUs);
                        cartelPanels.Add(panel);

                        yield return Core.WaitForEndOfFrame;
                        FocusOnLastGoodScroll();
                        position++;
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (populateNow)
            {
                populateNow = false;
                MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
            }

            // Same countdown sequence as the league pages, driven by the tournament's end date and
            // the next tournament's start date.
            if (leagueInfo != null)
            {
                // Reward section
                var timeSpan = leagueInfo.EndDate().SpanToServer();
                if (timeSpan.TotalSeconds > 0)
                {
                    string str = TextManager.Msg("LEADERBOARDS_TimeRemaining").Replace("<VALUE>", MenuMode_Helpers.FormatTime(timeSpan));
                    uiTextBlockTime.Text = str;
                }
                else if (nextLeagueInfo != null)
                {
                    var timeSpan2 = nextLeagueInfo.StartDate().SpanToServer();
                    if (timeSpan2.TotalSeconds > 0)
                    {
                        string str = TextManager.Msg("LEADERBOARDS_TimeToNext").Replace("<VALUE>", MenuMode_Helpers.FormatTime(timeSpan2));
                        uiTextBlockTime.Text = str;
                    }
                    else
                    {
                        RemovePanels();
                        Populate();
                    }
                }
                else
                {
                    uiTextBlockTime.Text = TextManager.Msg("LEADERBOARDS_TimeFinished");
                }
            }
        }

        public override void CleanUp ()
		{
			base.CleanUp();

            asyncPopulateActive = false;

            lastGoodScrollPos = uiScrollViewer.ScrollPosition;

            RemovePanels();

            populated = false;
        }

        void FocusOnLastGoodScroll()
        {
            uiScrollViewer.ScrollPosition = lastGoodScrollPos;
            uiScrollViewer.SetTargetPosition(lastGoodScrollPos, true);
            uiScrollViewer.SetFocusPosition(lastGoodScrollPos);
        }

        void RemovePanels()
		{
			cartelPanels.Clear();
			uiStackPanel.DestroyChildElements();
		}

        /// <summary>
        /// One cartel row of the top leaderboard. Ranks 1 to 3 show a large sprite instead of a
        /// number.
        /// </summary>
        class CartelPanel : CartelInfoPanel
		{
            MetaCartelLBSlot cartelData;

			public static CartelPanel Create(UIStackPanel uiParent, MetaCartelLBSlot cartelData, int position)
			{
				var obj = new CartelPanel();
				obj.CreateAndBind (uiParent);
				obj.Populate (cartelData, position);
				return obj;
			}
				
            public void Populate(MetaCartelLBSlot cartelData, int position)
            {
                this.cartelData = cartelData;

                // Ranks above 3 get a "N." label and no rank sprite. Ranks 1 to 3 get no label and
                // the sprite "LeagueTopCartelLarge_" + (3 - rank), so rank 1 maps to _2 and rank 3
                // to _0.
                string str_position = position > 3 ? string.Format("{0}.", position) : string.Empty;
                UIAtlas atlas = position > 3 ? null : MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons;
                string sprite_position = position > 3 ? null : string.Format("LeagueTopCartelLarge_{0}", 3 - position);

                base.Populate(
                    cartelData.CartelKey,
                    cartelData.CartelName,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons,
                    MenuMode_Helpers.GetCartelLeagueIconFromIndex_Small(cartelData.IconLeagueCartel),
                    TextManager.Msg("CARTEL_Info_Membership")
                        .Replace("<VALUE>", cartelData.NumMembers.ToString())
                        .Replace("<MAX>", MetaConstsManager.metaConsts.cartelMaxMembers.ToString()),
                    cartelData.CartelIcon,
                    0,
                    cartelData.Trophies,
                    0,
                    str_position,
                    atlas,
                    sprite_position,
                    false,
                    true
                );

                // Halo special case

                bool hasHalo = cartelData.HaloCartel.IsInTheFuture();
                if (hasHalo)
                {
                    PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Cartel");
                }
            }

            /// <summary>
            /// Clicks are passed to the base panel only when the cartel has at least one member.
            /// </summary>
            protected override void OnClick(UIControl uiControl)
            {
                if (cartelData.NumMembers > 0)
                {
                    base.OnClick(uiControl);
                }
            }
        }
	}

    /// <summary>
    /// Rank leaderboard page fed by ProfileManager's LBRank data. Fetching, row streaming, the
    /// around-us block and the VIP toggle follow PageBestCriminals.
    /// </summary>
    class PageHighestRank : PageBase
    {
        UIScrollViewer uiScrollViewer;
        UIStackPanel uiStackPanel;

        List<PlayerPanel> playerPanels = new List<PlayerPanel>();

        Vector2 lastGoodScrollPos = Vector2.zero;

        bool populated = false;
        bool asyncPopulateActive = false;

        static bool populateNow = false;

        float toggleTimer = 0.0f;
        bool toggleVip = false;

        static readonly int spacerAroundUs = 80;

        public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);

			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
            uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
        }
		public override void Populate()
		{
			base.Populate();

            populateNow = false;
        }

        public override void OnGainFocus()
        {
            base.OnGainFocus();

            if (!populated)
            {
                populated = true;

                // Contact server

                double hours = (DateTime.Now - MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_HighestRank).TotalHours;
                // Same cache rule, keyed on the highest rank timestamp and validity window.
                if (hours > MetaConstsManager.metaConsts.leaderboardsValidHours_HighestRank)
                {
                    MonoSingletonAuto<ProfileManager>.Instance.RequestRankLB((bool errorOccurred) => 
                        {
                        if (!errorOccurred)
                        {
                            if (MonoSingletonAuto<ProfileManager>.Instance.LBRank != null)
                            {
                                MonoSingletonAuto<LeaderboardUIManager>.Instance.lastServerFetch_HighestRank = DateTime.Now;
                            }
                            populateNow = true;
                        }
                        else
                        {
                            ServerErrorHandler.ProcessServerError();
                        }
                    });
                }
                else
                {
                    // Skip server request and just do population instantly
                    populateNow = true;
                }
            }
        }

        IEnumerator Populate_Async()
        {
            asyncPopulateActive = true;

            // Leaderboard

            yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPlayers_Async());

            asyncPopulateActive = false;
        }
        IEnumerator PopulateWithPlayers_Async()
        {
            RemovePanels();

            var lbData = MonoSingletonAuto<ProfileManager>.Instance.LBRank;

            if (lbData != null && lbData.Top50 != null)
            {
                // First the top 50
                int position = 0;
                while (position < lbData.Top50.Count())
                {
                    if (!asyncPopulateActive)
                    {
                        yield break;
                    }

                    var playerData = lbData.Top50[position];

                    var panel = PlayerPanel.Create(uiStackPanel, playerData, string.Format("{0}.", position + 1));
                    playerPanels.Add(panel);

                    yield return Core.WaitForEndOfFrame;
                    FocusOnLastGoodScroll();
                    position++;
                }

                // Now the "around us" if we don't appear in the top 50
                if(lbData.AroundUs != null && lbData.OurPosition >= lbData.Top50.Count())
                {
                    position = 0;
                    while (position < lbData.AroundUs.Count())
                    {
                        if (!asyncPopulateActive)
                        {
                            yield break;
                        }

                        var playerData = lbData.AroundUs[position];

                        // The around-us rank is OurPosition + index - 1, and a spacer is added
                        // above the first of those rows.
                        var panel = PlayerPanel.Create(uiStackPanel, playerData, string.Format("{0}.", lbData.OurPosition + position - 1));
                        if (position == 0) panel.AddSpacerAbove(spacerAroundUs);
                        playerPanels.Add(panel);

                        yield return Core.WaitForEndOfFrame;
                        FocusOnLastGoodScroll();
                        position++;
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();

            if (populateNow)
            {
                populateNow = false;
                MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
            }

            toggleTimer += Time.deltaTime;
            if (toggleTimer > 5.0f)
            {
                toggleTimer = 0f;
                toggleVip = !toggleVip;
                foreach (var p in playerPanels)
                {
                    p.ToggleRespectVIP(toggleVip);
                }
            }
        }

        public override void CleanUp ()
		{
			base.CleanUp();

            asyncPopulateActive = false;

            lastGoodScrollPos = uiScrollViewer.ScrollPosition;

            RemovePanels();

            populated = false;
		}

        void FocusOnLastGoodScroll()
        {
            uiScrollViewer.ScrollPosition = lastGoodScrollPos;
            uiScrollViewer.SetTargetPosition(lastGoodScrollPos, true);
            uiScrollViewer.SetFocusPosition(lastGoodScrollPos);
        }

        void RemovePanels()
        {
            foreach (var p in playerPanels)
            {
                p.CleanUp();
            }
            playerPanels.Clear();
            uiStackPanel.DestroyChildElements();
        }
        
	/// <summary>
	/// Player row for the rank leaderboard, with the same content, halo overlay and profile click
	/// as the BestCriminals row.
	/// </summary>
	class PlayerPanel : PlayerInfoPanel
		{
            MetaPersonalLBSlot playerData;

            public static PlayerPanel Create(UIStackPanel uiParent, MetaPersonalLBSlot playerData, string position)
            {
                var obj = new PlayerPanel();
                obj.CreateAndBind(uiParent);
                obj.Populate(playerData, position);
                return obj;
            }

            public void Populate(MetaPersonalLBSlot playerData, string position)
            {
                this.playerData = playerData;

                base.Populate(
                    playerData.Name,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons,
                    MenuMode_Helpers.GetPlayerLeagueIconFromIndex_Small(playerData.IconLeaguePersonal),
                    playerData.CartelName,
                    MonoSingleton<MenuController>.Instance.uiAtlases.atlasCartelIcons,
                    MenuMode_Helpers.GetCartelIconFromIndex(playerData.CartelIcon),
                    playerData.XP,
                    playerData.Trophies,
                    playerData.ProfileID,
                    playerData.FaceBookID,
                    playerData.VIPTokens,
                    playerData.HeadExternalID,
                    position,
                    playerData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID()
                );
                
                // Halo special case

                bool hasHalo = playerData.HaloPersonal.IsInTheFuture();
                if (hasHalo)
                {
                    PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Player");
                }
            }

            protected override void OnClickMenu(UIControl uiControl)
            {
                MenuMode_ProfileExternal.ShowProfileForPlayer(playerData.ProfileID);
            }
        }
    }


    /// <summary>
    /// Static page built from localized text, with no server request and no per-frame work. Entries
    /// are created on first focus and destroyed on CleanUp.
    /// </summary>
    class PageHallOfFame : PageBase
    {
        UIStackPanel uiStackPanel;

        bool populated = false;

        public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);
            
            uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
        }
        public override void OnGainFocus()
        {
            base.OnGainFocus();

            if (!populated)
            {
                populated = true;

                // Numbering starts at 1 and stops at the first number missing either key, with at
                // most 99 entries. Example: if keys 1 to 4 exist and 5 does not, four entries are
                // built.
                for (int i = 1; i < 100; ++i)
                {
                    string titleKey = string.Format("LEADERBOARDS_HallOfFrame_Title_{0}", i);
                    string contentKey = string.Format("LEADERBOARDS_HallOfFrame_Content_{0}", i);
                    if (TextManager.GetHasMessage(titleKey) && TextManager.GetHasMessage(contentKey))
                    {
                        // Each entry is a new instance of the hall of fame prefab with its title
                        // and content text set. The prefab root must carry a UIElement to be added
                        // to the stack panel.
                        var prefab = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabLeaderboardHallOfFameItem) as GameObject;
                        if (prefab != null)
                        {
                            var uiTitle = Helper.FindInChildren<UITextBlock>(prefab, "TextBlock: Title");
                            uiTitle.Text = TextManager.Msg(titleKey);

                            var uiContent = Helper.FindInChildren<UISystemText>(prefab, "SystemText: Content");
                            uiContent.Text = TextManager.Msg(contentKey);

                            uiStackPanel.AddChild(prefab.GetComponent<UIElement>());
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();

            RemovePanels();

            // Resetting populated makes the next focus rebuild the entries from the text keys.
            populated = false;
        }

        void RemovePanels()
        {
            uiStackPanel.DestroyChildElements();
        }
    }
}
