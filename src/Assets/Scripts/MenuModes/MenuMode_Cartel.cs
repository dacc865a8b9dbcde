/*
 * Runs a two-tab cartel menu, with a cartel view and a search page placed side by side in one
 * horizontal scroll viewer, each tab one viewer width apart. Awake binds the pages and tab buttons
 * once. Begin sets up the camera, pre-populates the pages and starts a coroutine that loads the
 * cartel data, then its members, then the player's own member record when the profile has a
 * cartel, and finally fills the cartel view. Each Update takes the highlighted tab from the scroll
 * target and the active page from the actual scroll position. When the transition ends, the mode
 * change waits until an offer trigger point has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_Cartel : MenuMode
{
    /// <summary>
    /// Scene name used to find the root node, camera and UI root, and the single scene this mode
    /// reports in DoEnumerateScenes.
    /// </summary>
    public static readonly string modeScene  = "MenuScene_Cartel";

    /// <summary>
    /// The enum values double as tab button IDs and as page slots along the scroll axis: Cartel is
    /// 0 at x = 0, and Search is 1 at x = one viewer width.
    /// </summary>
    private enum ActiveTab
    {
        Cartel,
        Search
    }

    /// <summary>
    /// The page root object is stored here; SetActive toggles that root, so Bind must run first or
    /// goParent is still null. The other hooks do nothing unless a page overrides them.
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
        public virtual void Shutdown() { }
    }

    /// <summary>
    /// Forwards every lifecycle hook to its CartelViewUI. viewUI is public because the mode calls
    /// PrePopulate and Populate_Async on it directly.
    /// </summary>
    private sealed class PageCartel : PageBase
    {
        public CartelViewUI viewUI = new CartelViewUI();

        public override void Bind(GameObject goParent)
        {
            base.Bind(goParent);
            viewUI.Bind(goParent, Helper.FindInChildren<UIButton>(goParent, "Button: Create"));
        }

        public override void Populate()
        {
            base.Populate();
            viewUI.Populate();
        }

        public override void OnLoseFocus()
        {
            viewUI.OnLoseFocus();
            base.OnLoseFocus();
        }

        public override void Update()
        {
            viewUI.Update();
        }
        
        public override void CleanUp()
        {
            viewUI.CleanUp();
            base.CleanUp();
        }

        public override void Shutdown()
        {
            viewUI.Shutdown();
            base.Shutdown();
        }
    }

    /// <summary>
    /// Has no Update or Shutdown override, so those fall back to the empty base hooks; the search
    /// UI is told it belongs to the cartel mode.
    /// </summary>
    private sealed class PageSearch : PageBase
    {
        private CartelSearchUI searchUI = new CartelSearchUI();

        public override void Bind(GameObject goParent)
        {
            base.Bind(goParent);
            searchUI.Bind(goParent, MenuController.MenuModes.cartel);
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

    /// <summary>
    /// Static, so it outlives mode instances. It is null until ShowWithCartel sets it, and it is
    /// not cleared afterwards, so every later Begin passes the last stored ID to PopulateAsync.
    /// </summary>
    private static MetaID showCartelID = null;

    /// <summary>
    /// Stores the ID before the transition, because Begin reads showCartelID when it starts
    /// loading.
    /// </summary>
    public static void ShowWithCartel(MetaID internalID)
    {
        showCartelID = internalID;
        MenuController.TransitionToMode(MenuController.MenuModes.cartel, internalID);
    }

    /// <summary>
    /// First link of a callback chain: on success it asks for the members of the cartel now held in
    /// CartelData, and that response continues the chain. On error it closes the wait dialog and
    /// hands off to the server error handler.
    /// </summary>
    private static void OnServerResponseRequestCartelData(bool errorOccurred)
    {
        if (!errorOccurred)
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, new ServerDataManager.ServerResponseDel(OnServerResponseRequestCartelMembers));
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }
    private static void OnServerResponseRequestCartelMembers(bool errorOccurred)
    {
        if (!errorOccurred)
        {
            // If the profile has a members UID (because it is a member) let's request the info about it
            // Then we can transition to the Members Page.
            if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
            {
                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(new ServerDataManager.ServerResponseDel(OnServerResponseRequestCartelMember));
            }

            // This profiles does not have a cartel so we just transition
            else
            {
                UIHelper.DismissServerWaitDialog();
                MenuController.TransitionToMode(MenuController.MenuModes.cartel, MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID);
            }
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }
    /// <summary>
    /// Last link of the chain: switches to cartel mode and closes the wait dialog.
    /// </summary>
    private static void OnServerResponseRequestCartelMember(bool errorOccurred)
    {
        if (!errorOccurred)
        {
            MenuController.TransitionToMode(MenuController.MenuModes.cartel, MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID);
            UIHelper.DismissServerWaitDialog();
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }

    // ---------------------------------- //

    private XUITabBar uiTabBar = new XUITabBar();
    private UIScrollViewer uiScrollViewer;

    private PageCartel pageCartel = new PageCartel();
    private PageSearch pageSearch = new PageSearch();

    /// <summary>
    /// Set from the scroll position in Update and read by the initial scroll, so it decides which
    /// tab the viewer jumps to after Populate.
    /// </summary>
    private ActiveTab activeTab = ActiveTab.Cartel;
    /// <summary>
    /// Its Count sets the upper bound when scroll positions are clamped to tab indexes, here 0..1.
    /// </summary>
    private Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();
    /// <summary>
    /// Null until the first Update after the initial scroll, so the first page found never receives
    /// OnLoseFocus.
    /// </summary>
    private PageBase activePage;

    /// <summary>
    /// Populate sets doInitialScroll; Update waits for the viewer to have a width, jumps to the
    /// tab, then sets doneInitialScroll, which turns on tab tracking.
    /// </summary>
    private bool doInitialScroll;
    private bool doneInitialScroll;

    // ---------------------------------- //

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);
        GameObject modeRoot = MenuController.GetSceneRootNode(modeScene);

        // Set Up Page Scroll Controls
        uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(modeRoot, "ScrollViewer: Tab Content");

        // Set Up Tab Bar
        uiTabBar.SetEventHandler(OnClickTab);
        // The IDs are the enum ints, so OnClickTab receives values that map straight onto scroll
        // slots.
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(modeRoot, "Button: Cartel"), (int)ActiveTab.Cartel);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(modeRoot, "Button: Search"), (int)ActiveTab.Search);

        // Bind Pages
        pageCartel.Bind(Helper.FindInChildren(modeRoot, "Page root: Cartel"));
        pageSearch.Bind(Helper.FindInChildren(modeRoot, "Page root: Search"));

        // Add pages to page table
        pageTable.Add(ActiveTab.Cartel, pageCartel);
        pageTable.Add(ActiveTab.Search, pageSearch);
    }

    /// <summary>
    /// InitMenuScene runs Populate and one Update before the layout passes below, so the initial
    /// scroll may still be waiting for a width at that point.
    /// </summary>
    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);
        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();
        ModalTopStripDialog.ShowBackButton(null);
        MenuController.EnableSkyboxCamera(true);
        // This will prepopulate the page
        MenuController.ForceUIRootUpdate(modeScene);
        // Marks the viewer tree for layout and arrange, so the second forced update lays the pages
        // out again.
        uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.Layout | UIElement.InvalidateFlags.Arrange, false);
        MenuController.ForceUIRootUpdate(modeScene);
        MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateAsync(showCartelID));
    }
    /// <summary>
    /// Each step lets its callback set responseComplete and polls once per frame. Any error closes
    /// the dialog, reports the error and stops, which leaves the cartel view unfilled.
    /// </summary>
    private IEnumerator PopulateAsync(MetaID internalID)
    {
        bool responseComplete = false;
        bool responseError = false;

        // The wait dialog stays up until the last step finishes or an error stops the coroutine.
        UIHelper.ShowServerWaitDialog(-1f);

        // step 1/3
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(internalID, delegate(bool error)
        {
            responseComplete = true;
            responseError = error;
        });

        while (!responseComplete)
        {
            yield return null;
        }

        if(responseError)
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
            yield break;
        }

        // step 2/3
        responseComplete = false;
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, delegate(bool error)
        {
            responseComplete = true;
            responseError = error;
        });

        while (!responseComplete)
        {
            yield return null;
        }

        if(responseError)
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
            yield break;
        }

        // this is optional
        if(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
        {
            responseComplete = false;
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(delegate(bool error)
            {
                responseComplete = true;
                responseError = error;
            });

            while (!responseComplete)
            {
                yield return null;
            }

            if(responseError)
            {
                UIHelper.DismissServerWaitDialog();
                ServerErrorHandler.ProcessServerError();
                yield break;
            }
        }

        // Waits for the cartel view's own population coroutine, so the dialog covers it too.
        yield return MonoSingleton<MenuController>.Instance.StartCoroutine(pageCartel.viewUI.Populate_Async());

        UIHelper.DismissServerWaitDialog();
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);

        // Handle Horizontal Scroll
        //
        if(uiScrollViewer != null)
        {
            // Initial Scroll
            //
            if(doInitialScroll)
            {
                int tabIndex = (int)activeTab;
                // Width is 0 before layout, so the jump is retried each frame until it is known.
                // Example: width 640 with Search active gives x = 1 × 640 = 640.
                if(uiScrollViewer.RenderSize.width > 0f)
                {
                    float initialPosX = tabIndex * uiScrollViewer.RenderSize.width;
                    // Focus, target and scroll position are all set to the same x, so the viewer
                    // jumps without animating.
                    uiScrollViewer.SetFocusPosition(new Vector3(initialPosX, 0f, 0f));
                    uiScrollViewer.SetTargetPosition(new Vector3(initialPosX, 0f, 0f), false);
                    uiScrollViewer.ScrollPosition = new Vector2(initialPosX, 0f);
                    uiTabBar.HighlightTab(tabIndex);
                    uiScrollViewer.Root.InvalidateRecursive(UIElement.InvalidateFlags.Arrange, false);
                    doInitialScroll = false;
                    doneInitialScroll = true;
                }
            }

            // Do Tab Scrolling
            //
            if(doneInitialScroll)
            {
                // Tab Highlighting
                //
                int numTabs = pageTable.Count;

                // Example: width 640, target x 900 gives 900 / 640 ≈ 1.41, which rounds to 1, then
                // clamps to 0..1. The highlight follows where the viewer is heading.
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
                        activeTab = (ActiveTab)currentTabIndex;
                    }

                    // Only the page under the scroll position gets its per-frame Update.
                    activePage.Update();
                }
            }
        }
    }

    /// <summary>
    /// Cleans up every page, not just the active one, so pages left off-screen are reset as well.
    /// </summary>
    public override void End(MenuController menuController, int nextMode)
    {
        ModalTopStripDialog.HideBackButton();

        // Call clean-up on pages
        foreach(KeyValuePair<ActiveTab, PageBase> pair in pageTable)
        {
            pair.Value.CleanUp();
        }

        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    /// <summary>
    /// Shuts down all pages before the base mode; PageSearch uses the empty base hook.
    /// </summary>
    public override void Shutdown(MenuController menuController)
    {
        foreach(KeyValuePair<ActiveTab, PageBase> pair in pageTable)
        {
            pair.Value.Shutdown();
        }
        base.Shutdown(menuController);
    }

    private void AddButtonHandlers()
    {
    }

    private void RemoveButtonHandlers()
    {
    }

    /// <summary>
    /// Only moves the target; the highlight follows on the next Update, and the page switches once
    /// the scroll passes the midpoint. Example: tabID 1 with width 640 gives target x 640. The
    /// Vector3 is converted to Vector2, which drops z.
    /// </summary>
    private void OnClickTab(int tabID)
    {
        Vector2 targetPos = new Vector3(tabID * uiScrollViewer.RenderSize.width, 0f);
        uiScrollViewer.SetTargetPosition(targetPos, false);
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }
    
    /// <summary>
    /// Resets the tab so the next initial scroll lands on the cartel page.
    /// </summary>
    public void InitialiseForSetup()
    {
        activeTab = ActiveTab.Cartel;
    }

    /// <summary>
    /// Disables every camera and then enables only this scene's camera before the UI root is
    /// pointed at it.
    /// </summary>
    private void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();
        Camera menuSetCamera = MenuController.GetSceneCamera(MenuMode_Cartel.modeScene);
        menuSetCamera.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(MenuMode_Cartel.modeScene);

        Populate();
        Update(); // call this immediately to make sure pages are properly set up and ready to scroll correctly
    }

    /// <summary>
    /// Clears activePage and both scroll flags so Update does no tab tracking until the jump is
    /// done. The cartel view is only pre-populated here, because its data arrives later in
    /// PopulateAsync. doInitialScroll is set last.
    /// </summary>
    private void Populate()
    {
        activePage = null;

        doInitialScroll = false;
        doneInitialScroll = false;

        pageCartel.viewUI.PrePopulate(true);
        pageCartel.SetActive(true);

        pageSearch.Populate();
        pageSearch.Update();
        pageSearch.SetActive(true);

        doInitialScroll = true;
    }

    private void RegisterEventListeners()
    {
    }

    private void RemoveEventListeners()
    {
    }

    protected override string[] DoEnumerateScenes()
    {
        return new string[1] { modeScene };
    }

    /// <summary>
    /// Returning false holds the mode change; TransitionEnd_Async makes the change itself once the
    /// offer flow completes.
    /// </summary>
    public override bool CanChangeModeOnTransitionEnd()
    {
        MonoSingleton<MenuController>.Instance.StartCoroutine(TransitionEnd_Async());
        return false;
    }

    private IEnumerator TransitionEnd_Async()
    {
        bool complete = false;
        // Saved and restored afterwards, so the offer flow leaves the control event setting as it
        // found it.
        bool processControlEvents = UIManager.ProcessControlEvents;

        MenuMode_Helpers.ProcessOfferTriggerPoint(OfferManager.triggerPointID_OnCartelMenu_End, delegate(bool error)
        {
            complete = true;
        });

        while(!complete) { yield return Core.WaitForEndOfFrame; }

        UIManager.ProcessControlEvents = processControlEvents;
        ChangeModeOnTransitionEnd();
    }
}
