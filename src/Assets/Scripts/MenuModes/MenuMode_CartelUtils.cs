/*
 * Runs a three-tab cartel dialog (join, settings and search), laid out in a horizontal scroll
 * viewer one viewer width per tab and indexed by the ActiveTab ints. Awake binds the pages and tab
 * buttons. Begin switches cameras, populates and activates every page, jumps to the start tab,
 * then fetches random cartels and fills the join list one panel per frame. Update highlights the
 * tab under the scroll target and updates the page under the scroll position, calling OnLoseFocus
 * on the page it replaces. End clears a join tutorial state unless the next mode is the cartel
 * mode, then cleans up all pages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_CartelUtils : MenuMode
{
    public static readonly string modeScene  = "MenuScene_CartelDialog";

    /// <summary>
    /// The values are tab IDs and scroll slots: Join 0, Settings 1, Search 2. Awake adds the
    /// buttons in a different order, but their IDs come from these values.
    /// </summary>
    private enum ActiveTab
    {
        Join,
        Settings,
        Search,
    }

    /// <summary>
    /// Stores the page root for SetActive; it has no Shutdown hook in this mode.
    /// </summary>
    private class PageBase
    {
        protected GameObject goParent;

        public virtual void Bind(GameObject goParent)
        {
            this.goParent = goParent;
        }

        public virtual void Populate() { }
        public virtual void SetActive(bool active) { goParent.SetActive(active); }
        public virtual void OnLoseFocus() { }
        public virtual void Update() { }
        public virtual void CleanUp() { }
    }

    private sealed class PageJoin : PageBase
    {
        private UIScrollViewer uiScrollViewer;
        private UIStackPanel uiStackPanel;
        /// <summary>
        /// Set while Populate_Async runs; CleanUp clears it so the loop stops at its next check,
        /// and it is also cleared when the loop finishes.
        /// </summary>
        private bool asyncPopulateActive;
        private List<CartelInfoPanel> cartelPanels = new List<CartelInfoPanel>();

        public override void Bind(GameObject goParent)
        {
            this.goParent = goParent;
            uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(this.goParent, "ScrollViewer");
            // The stack panel is looked up inside the scroll viewer, not the page root.
            uiStackPanel = Helper.FindInChildren<UIStackPanel>(uiScrollViewer, "StackPanel");
        }

        /// <summary>
        /// Clears old panels, copies and sorts the overviews with CartelHelpers.Compare, then adds
        /// one panel per distinct InternalID. If there are no overviews, nothing is built and
        /// asyncPopulateActive stays true.
        /// </summary>
        public IEnumerator Populate_Async()
        {
            asyncPopulateActive = true;
            cartelPanels.Clear();
            uiStackPanel.DestroyChildElements();

            if(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews() != null)
            {
                // Sorting the copy leaves the profile's own list in its original order.
                List<MetaCartel> cartelList = new List<MetaCartel>(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews());
                cartelList.Sort(delegate(MetaCartel x, MetaCartel y) { return CartelHelpers.Compare(x, y); });

                // This index is compared with the sorted position i, which counts skipped
                // duplicates. Example: index 2 with item 1 a duplicate of item 0 puts the arrow on
                // the second panel created.
                int tutorialTrackIndex = UITutorialArrowHelpers.GetFocusOn_CartelListIndex();

                List<MetaID> uniqueCartelIDs = new List<MetaID>();

                for(int i = 0; i < cartelList.Count; i++)
                {
                    // Checked before each panel, so a CleanUp during population stops further
                    // panels being added.
                    if(!asyncPopulateActive)
                    {
                        yield break;
                    }

                    MetaCartel cartel = cartelList[i];

                    // A panel is built only when AddUnique returns true, so a repeated ID is
                    // skipped.
                    if(uniqueCartelIDs.AddUnique(cartel.InternalID))
                    {
                        CartelInfoPanel newPanel = new CartelInfoPanel();
                        newPanel.CreateAndBind(uiStackPanel);
                        newPanel.Populate(cartel);

                        if(i == tutorialTrackIndex)
                        {
                            newPanel.TrackWithTutorialArrow();
                        }

                        cartelPanels.Add(newPanel);

                        // Yields only after a new panel, so skipped duplicates cost no frame.
                        yield return Core.WaitForEndOfFrame;
                    }
                }

                asyncPopulateActive = false;
            }
        }

        /// <summary>
        /// Stops any running population, hides the children before destroying them and resets
        /// scroll and focus to the origin, so the next open starts at the top.
        /// </summary>
        public override void CleanUp()
        {
            asyncPopulateActive = false;
            cartelPanels.Clear();

            List<UIElement> children = uiStackPanel.Children;
            foreach(UIElement child in children)
                child.gameObject.SetActive(false);
            uiStackPanel.DestroyChildElements();

            uiScrollViewer.ScrollPosition = Vector2.zero;
            uiScrollViewer.SetFocusPosition(Vector3.zero);

            base.CleanUp();
        }
    }

    private sealed class PageSettings : PageBase
    {
        private CartelEditSettingsUI settingsUI = new CartelEditSettingsUI();

        public override void Bind(GameObject goParent)
        {
            base.Bind(goParent);
            settingsUI.Bind(goParent, Helper.FindInChildren<UIButton>(goParent, "Button: Create"));
        }

        /// <summary>
        /// InitMenuScene passes in the creation cost before the pages are populated.
        /// </summary>
        public void SetCartelInfo(int costToCreate)
        {
            settingsUI.SetCartelInfo(costToCreate);
        }

        public override void Populate()
        {
            base.Populate();
            settingsUI.Populate();
        }

        public override void OnLoseFocus()
        {
            settingsUI.OnLoseFocus();
            base.OnLoseFocus();
        }

        public override void Update()
        {
            base.Update();
            settingsUI.Update();
        }

        public override void CleanUp()
        {
            settingsUI.CleanUp();
            base.CleanUp();
        }
    }

    private sealed class PageSearch : PageBase
    {
        private CartelSearchUI searchUI = new CartelSearchUI();

        public override void Bind(GameObject goParent)
        {
            base.Bind(goParent);
            // Binds the search UI to this mode rather than the cartel mode.
            searchUI.Bind(goParent, MenuController.MenuModes.cartelUtils);
        }

        public override void Populate()
        {
            base.Populate();
            searchUI.Populate();
        }

        public override void OnLoseFocus()
        {
            searchUI.OnLoseFocus();
            base.OnLoseFocus();
        }
        
        public override void CleanUp()
        {
            searchUI.CleanUp();
            base.CleanUp();
        }
    }

    private XUITabBar uiTabBar = new XUITabBar();
    private UIScrollViewer uiScrollViewer;

    private PageJoin pageJoin = new PageJoin();
    private PageSettings pageSettings = new PageSettings();
    private PageSearch pageSearch = new PageSearch();

    /// <summary>
    /// InitMenuScene sets this to Join before it is used, so the Settings value is never read.
    /// </summary>
    private ActiveTab startUpTab = ActiveTab.Settings;
    private Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();
    private PageBase activePage;

    // -------------------------------------------------------- //

    private IEnumerator AsyncPopulate()
    {
        UIHelper.ShowServerWaitDialog(0f);

        bool responseComplete = false;
        bool responseError = false;

        MonoSingletonAuto<ProfileManager>.Instance.RequestFindRandomCartels(20, (bool error) =>
        {
            responseComplete = true;
            responseError = error;
        });

        while(!responseComplete) yield return null;
        if(responseError) { ServerErrorHandler.ProcessServerError(); yield break; }

        UIHelper.DismissServerWaitDialog();

        MonoSingleton<MenuController>.Instance.StartCoroutine(pageJoin.Populate_Async());
    }

    // -------------------------------------------------------- //

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);
        GameObject modeRoot = MenuController.GetSceneRootNode(modeScene);

        // Set Up Page Scroll Controls
        uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(modeRoot, "ScrollViewer: Tab Content");

        // Setup Tab Bar
        uiTabBar.SetEventHandler(OnClickTab);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(modeRoot, "Button: Join"), (int)ActiveTab.Join);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(modeRoot, "Button: Search"), (int)ActiveTab.Search);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(modeRoot, "Button: Settings"), (int)ActiveTab.Settings);

        // Bind Pages
        pageJoin.Bind(Helper.FindInChildren(modeRoot, "Page root: Join"));
        pageSettings.Bind(Helper.FindInChildren(modeRoot, "Page root: Settings"));
        pageSearch.Bind(Helper.FindInChildren(modeRoot, "Page root: Search"));

        // Add pages to page table
        pageTable.Add(ActiveTab.Join, pageJoin);
        pageTable.Add(ActiveTab.Settings, pageSettings);
        pageTable.Add(ActiveTab.Search, pageSearch);

        // Forces a UI pass once the pages are bound.
        MenuController.ForceUIRootUpdate(modeScene);
    }

    /// <summary>
    /// The pages are already populated and focused by InitMenuScene before the cartel fetch starts.
    /// </summary>
    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);
        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();
        ModalTopStripDialog.ShowBackButton(null);
        MenuController.EnableSkyboxCamera(true);
        MonoSingleton<MenuController>.Instance.StartCoroutine(AsyncPopulate());
    }

    /// <summary>
    /// Unlike the cartel mode, there is no initial-scroll gate; tab tracking runs from the first
    /// call.
    /// </summary>
    public override void Update(MenuController menuController)
    {
        base.Update(menuController);

        // Handle Horizontal Scroll
        //
        if(uiScrollViewer != null)
        {
            // Do Tab Scrolling
            //
            // Tab Highlighting
            //
            int numTabs = pageTable.Count;

            // Example: width 500, target x 1000 gives 2, which is Search after clamping to 0..2.
            int targetTabIndex = Mathf.RoundToInt(uiScrollViewer.GetTargetPosition().x / uiScrollViewer.RenderSize.width);
            targetTabIndex = Mathf.Clamp(targetTabIndex, 0, numTabs-1);
            uiTabBar.HighlightTab(targetTabIndex);

            // Update Active Tab Pages
            //
            int currentTabIndex = Mathf.RoundToInt(uiScrollViewer.ScrollPosition.x / uiScrollViewer.RenderSize.width);
            currentTabIndex = Mathf.Clamp(currentTabIndex, 0, numTabs-1);

            PageBase newPage = null;
            if(pageTable.TryGetValue((ActiveTab)currentTabIndex, out newPage))
            {
                if(newPage != activePage)
                {
                    if(activePage != null)
                    {
                        activePage.OnLoseFocus();
                    }

                    activePage = newPage;
                }

                activePage.Update();
            }
        }
    }

    public override void End(MenuController menuController, int nextMode)
    {
        // The join tutorial carries over only into the cartel mode; any other next mode resets it
        // to None.
        if(UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.CartelMansionBuilt_Join
           && nextMode != (int)MenuController.MenuModes.cartel)
        {
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        }

        ModalTopStripDialog.HideBackButton();

        // Call clean-up on pages
        foreach(KeyValuePair<ActiveTab, PageBase> pair in pageTable)
        {
            pair.Value.CleanUp();
        }

        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    private void AddButtonHandlers()
    {
    }

    private void RemoveButtonHandlers()
    {
    }

    private void OnClickTab(int tabID)
    {
        // Example: tabID 2 with width 500 gives target x 1000; the viewer moves there, and Update
        // follows.
        Vector2 targetPos = new Vector3(tabID * uiScrollViewer.RenderSize.width, 0f);
        uiScrollViewer.SetTargetPosition(targetPos, false);
    }

    /// <summary>
    /// Jumps at once by setting focus, target and scroll position to the same x. Example: Join (0)
    /// goes to x = 0.
    /// </summary>
    private void FocusTab(int tabID)
    {
        float initialPosX = tabID * uiScrollViewer.RenderSize.width;
        uiScrollViewer.SetFocusPosition(new Vector3(initialPosX, 0f, 0f));
        uiScrollViewer.SetTargetPosition(new Vector3(initialPosX, 0f, 0f), false);
        uiScrollViewer.ScrollPosition = new Vector2(initialPosX, 0f);
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    private void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();
        Camera menuCamera = MenuController.GetSceneCamera(MenuMode_CartelUtils.modeScene);
        menuCamera.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(MenuMode_CartelUtils.modeScene);

        // Always opens on Join, whatever startUpTab held before.
        startUpTab = ActiveTab.Join;

        pageSettings.SetCartelInfo(MetaConstsManager.metaConsts.cartelCostToCreate);

        // Every page is populated, updated and shown, not just the start page, so off-screen pages
        // are ready before they scroll into view.
        foreach(KeyValuePair<ActiveTab, PageBase> pair in pageTable)
		{
			pair.Value.Populate();
			pair.Value.Update();
			pair.Value.SetActive(true);
		}

		Populate();
	    Update(); // call this immediately to make sure pages are properly set up and ready to scroll correctly
    }

    /// <summary>
    /// Clearing activePage makes the next Update treat the start page as new, with no OnLoseFocus
    /// on an earlier page.
    /// </summary>
    private void Populate()
    {
        activePage = null;
        // Selects the start tab on the bar; the highlight is then kept in step with the scroll
        // target by Update.
        uiTabBar.SelectTab((int)startUpTab);
        FocusTab((int)startUpTab);
    }

    private void RegisterEventListeners()
    {
    }

    private void RemoveEventListeners()
    {
    }

    /// <summary>
    /// Reports the single dialog scene this mode uses.
    /// </summary>
    protected override string[] DoEnumerateScenes()
    {
        return new string[1] { modeScene };
    }
}
