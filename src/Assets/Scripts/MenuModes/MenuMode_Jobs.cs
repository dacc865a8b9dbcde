/*
 * Drives the screen for one mission. It shows a header (name, time and status text, enemy icons
 * that slide in, and a banner material that loads in the background and then fades in) above a
 * horizontally scrolling row of pages: a rules page plus one page for each existing stage, up to
 * four, linked to a tab bar. SetMissionData must run before Begin, because InitMenuScene numbers
 * the visible pages in order and fills two dictionaries that map tabs to page indices and back.
 * Each frame, DoUpdate reads the content scroll position to pick the highlighted tab and the
 * active page, and LateUpdate applies any pending snap to a remembered tab. Stage pages build
 * requirement rows and choose their action buttons from the reveal state and the player's
 * resources, then route play and skip through StartMission, which shows the cash-cap and
 * weapon-rarity warnings before entering the mission. The last tab viewed for each mission UID is
 * kept in memory and the latest one is saved to PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

public sealed class MenuMode_Jobs : MenuMode
{
  /// <summary>
  /// Tab identifiers. The numeric values are also the tab-bar button IDs given to AddTabButton in
  /// Awake and the keys of pageTable. They are not scroll page indices: those depend on how many
  /// stages the mission has and come from activeTabToPageIndex.
  /// </summary>
  public enum ActiveTab
  {
    Rules = 0,
    MissionEasy = 1,
    MissionMedium = 2,
    MissionHard = 3,
    MissionExtreme = 4,
  }

  /// <summary>
  /// Time-text colours picked in DoUpdate by reveal state: grey for Reveal and Peek, the active
  /// colour for Active and Rewards, and grey again for Expired.
  /// </summary>
  private static readonly UnityEngine.Color colourUpcoming = (UnityEngine.Color) new Color32((byte) 128, (byte) 128, (byte) 128, byte.MaxValue);

  private static readonly UnityEngine.Color colourActive = (UnityEngine.Color) new Color32((byte) byte.MaxValue, (byte) 181, (byte) 19, byte.MaxValue);

  private static readonly UnityEngine.Color colourActiveWarning = (UnityEngine.Color) new Color32((byte) byte.MaxValue, (byte) 32, (byte) 32, byte.MaxValue);

  private static readonly UnityEngine.Color colourExpired = (UnityEngine.Color) new Color32((byte) 128, (byte) 128, (byte) 128, byte.MaxValue);

  /// <summary>
  /// PlayerPrefs key holding the time of the last cartel help request, stored as the string form of
  /// DateTime.ToBinary. RequestHelp writes it and GetCanRequestHelp reads it back.
  /// </summary>
  private static readonly string prefKeyCartelHelpLastRequested = "UIJobCartelHelpLastRequested";

  public static readonly string modeScene = "MenuScene_Jobs";

  /// <summary>
  /// UID of the mission the tutorial arrow should follow, or null when no tutorial applies. Begin
  /// sets it, and DoUpdate and PageMission.TrackTutorialArrow compare it with the UID of the shown
  /// mission.
  /// </summary>
  public string tutorialTrackMission;

  /// <summary>
  /// The mission being shown. Begin needs it set already, because InitMenuScene, Populate and
  /// DoUpdate read it directly. Update skips all work while it is null.
  /// </summary>
  private MissionData missionData;

  /// <summary>
  /// Last reveal state applied to the time-text colours, so the colours are reassigned only when
  /// the state changes. Starting at Unknown means the first frame that sees any other state sets
  /// them.
  /// </summary>
  private MissionData.RevealState missionLastGoodRevealState = MissionData.RevealState.Unknown;

  private UIImage uiImageBanner;

  /// <summary>
  /// Four enemy icon slots. Populate hides all of them and then fills one slot per icon from
  /// GetEnemyIcons, in list order.
  /// </summary>
  private UIImage[] uiImageEnemy = new UIImage[4];

  private UITextBlock uiTextBlockName;

  private UITextBlock uiTextBlockTimeLeft;

  /// <summary>
  /// Shared state icon in the header. Populate sets it up, and DoUpdate switches it to its hurry
  /// display once the mission reports it is near its end.
  /// </summary>
  private XUIMissionStateIcon stateIcon = new XUIMissionStateIcon();

  private UIButton uiButtonTabEasy;

  private UIScrollViewer uiScrollViewerButtons;

  private UIStackPanel uiStackPanelButtons;

  private UIScrollViewer uiScrollViewer;

  private UIStackPanel uiStackPanel;

  private XUITabBar uiTabBar = new XUITabBar();

  private UIGrid uiVIPOverlay;

  private UIImage uiVIPLevel;

  /// <summary>
  /// One page object per possible stage, bound to fixed scene roots. The easy page shows stage 0,
  /// medium stage 1, hard stage 2 and extreme stage 3, and a page is filled only when the mission
  /// has that many stages.
  /// </summary>
  private MenuMode_Jobs.PageMission pageMissionEasy = new MenuMode_Jobs.PageMission();

  private MenuMode_Jobs.PageMission pageMissionMedium = new MenuMode_Jobs.PageMission();

  private MenuMode_Jobs.PageMission pageMissionHard = new MenuMode_Jobs.PageMission();

  private MenuMode_Jobs.PageMission pageMissionExtreme = new MenuMode_Jobs.PageMission();

  private MenuMode_Jobs.PageRules pageRules = new MenuMode_Jobs.PageRules();

  /// <summary>
  /// The page currently under the content scroll position. Populate resets it to null, so the next
  /// DoUpdate treats whatever page is showing as newly focused and records its tab.
  /// </summary>
  private MenuMode_Jobs.PageBase activePage;

  /// <summary>
  /// The selected tab. DoUpdate changes it when the user swipes, Populate chooses it for each
  /// mission, and End saves it to PlayerPrefs.
  /// </summary>
  private MenuMode_Jobs.ActiveTab activeTab = MenuMode_Jobs.ActiveTab.MissionEasy;

  /// <summary>
  /// All five tabs mapped to their page objects, filled once in Awake. Because of this,
  /// pageTable.Count is five even when fewer pages are shown, and DoUpdate uses that count to clamp
  /// page indices.
  /// </summary>
  private Dictionary<MenuMode_Jobs.ActiveTab, MenuMode_Jobs.PageBase> pageTable = new Dictionary<MenuMode_Jobs.ActiveTab, MenuMode_Jobs.PageBase>();

  /// <summary>
  /// Rebuilt by InitMenuScene for the pages that are shown only, numbered from 0 with no gaps. For
  /// example, a two-stage mission gives Rules 0, MissionEasy 1 and MissionMedium 2, and Hard and
  /// Extreme have no entry.
  /// </summary>
  private Dictionary<MenuMode_Jobs.ActiveTab, int> activeTabToPageIndex = new Dictionary<MenuMode_Jobs.ActiveTab, int>();

  private Dictionary<int, MenuMode_Jobs.ActiveTab> pageIndexToActiveTab = new Dictionary<int, MenuMode_Jobs.ActiveTab>();

  /// <summary>
  /// Remembers the last tab per mission UID. Awake seeds one entry from PlayerPrefs, DoUpdate and
  /// SetActiveTab write to it, and Populate reads it to choose the starting tab.
  /// </summary>
  private Dictionary<string, MenuMode_Jobs.ActiveTab> missionUIDToActiveTab = new Dictionary<string, MenuMode_Jobs.ActiveTab>();

  private bool materialLoaded;

  /// <summary>
  /// Path of the banner material being loaded or held. An empty string means none is held:
  /// BannerMaterialLoaded then ignores late callbacks, and End and Shutdown skip RemoveAsset.
  /// </summary>
  private string materialAsset = string.Empty;

  /// <summary>
  /// Set once the loaded banner material has been assigned. While it is set, DoUpdate raises the
  /// banner tint each frame until it reaches full brightness.
  /// </summary>
  private bool fadeInBannerImage;

  /// <summary>
  /// Tab ID waiting to be snapped to in LateUpdate, or -1 when nothing is pending. While a snap is
  /// pending, DoUpdate does not derive the active page from the scroll position.
  /// </summary>
  private int deferredFocusTab = -1;

  /// <summary>
  /// Runs once to look up the UI nodes by name under the scene root and bind them. It registers the
  /// five tab buttons with IDs equal to the ActiveTab values, binds each page to its own root, and
  /// fills pageTable.
  /// </summary>
  public override void Awake(MenuController menuController)
  {
    base.Awake(menuController);



    GameObject rootnode = MenuController.GetSceneRootNode(MenuMode_Jobs.modeScene);
    this.uiImageBanner = Helper.FindInChildren<UIImage>(rootnode, "Image: Banner");
    this.uiImageEnemy[0] = Helper.FindInChildren<UIImage>(rootnode, "Image: Enemy1");
    this.uiImageEnemy[1] = Helper.FindInChildren<UIImage>(rootnode, "Image: Enemy2");
    this.uiImageEnemy[2] = Helper.FindInChildren<UIImage>(rootnode, "Image: Enemy3");
    this.uiImageEnemy[3] = Helper.FindInChildren<UIImage>(rootnode, "Image: Enemy4");
    this.uiTextBlockName = Helper.FindInChildren<UITextBlock>(rootnode, "TextBlock: Name");
    this.uiTextBlockTimeLeft = Helper.FindInChildren<UITextBlock>(rootnode, "TextBlock: TimeLeft");
    this.stateIcon.Bind(Helper.FindInChildren<UIElement>(rootnode, "Grid: Recommended"));
    this.uiScrollViewerButtons = Helper.FindInChildren<UIScrollViewer>(rootnode, "ScrollViewer: Tab Buttons");
    this.uiStackPanelButtons = Helper.FindInChildren<UIStackPanel>((MonoBehaviour) this.uiScrollViewerButtons, "StackPanel");
    this.uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(rootnode, "ScrollViewer: Tab Content");
    this.uiStackPanel = Helper.FindInChildren<UIStackPanel>((MonoBehaviour) this.uiScrollViewer, "StackPanel");



    // Clicks on tab buttons arrive as the integer ID given to AddTabButton, which OnClickTab maps
    // back to an ActiveTab.
    this.uiTabBar.SetEventHandler(new System.Action<int>(this.OnClickTab));
    UIButton uibutton1 = Helper.FindInChildren<UIButton>(rootnode, "Button: Rules");
    this.uiButtonTabEasy = Helper.FindInChildren<UIButton>(rootnode, "Button: MissionEasy");
    UIButton uibutton2 = Helper.FindInChildren<UIButton>(rootnode, "Button: MissionMedium");
    UIButton uibutton3 = Helper.FindInChildren<UIButton>(rootnode, "Button: MissionHard");
    UIButton uibutton4 = Helper.FindInChildren<UIButton>(rootnode, "Button: MissionExtreme");
    this.uiTabBar.AddTabButton(uibutton1, 0);
    this.uiTabBar.AddTabButton(this.uiButtonTabEasy, 1);
    this.uiTabBar.AddTabButton(uibutton2, 2);
    this.uiTabBar.AddTabButton(uibutton3, 3);
    this.uiTabBar.AddTabButton(uibutton4, 4);


    this.uiVIPOverlay = Helper.FindInChildren<UIGrid>(rootnode, "Grid:VipOverlay");
    this.uiVIPLevel = Helper.FindInChildren<UIImage>(rootnode, "Image:VipLevel");

    this.pageRules.Bind(this, Helper.FindInChildren(rootnode, "Page root: Rules"));
    this.pageMissionEasy.Bind(this, Helper.FindInChildren(rootnode, "Page root: MissionEasy"));
    this.pageMissionMedium.Bind(this, Helper.FindInChildren(rootnode, "Page root: MissionMedium"));
    this.pageMissionHard.Bind(this, Helper.FindInChildren(rootnode, "Page root: MissionHard"));
    this.pageMissionExtreme.Bind(this, Helper.FindInChildren(rootnode, "Page root: MissionExtreme"));
    this.pageTable.Add(MenuMode_Jobs.ActiveTab.Rules, (MenuMode_Jobs.PageBase) this.pageRules);
    this.pageTable.Add(MenuMode_Jobs.ActiveTab.MissionEasy, (MenuMode_Jobs.PageBase) this.pageMissionEasy);
    this.pageTable.Add(MenuMode_Jobs.ActiveTab.MissionMedium, (MenuMode_Jobs.PageBase) this.pageMissionMedium);
    this.pageTable.Add(MenuMode_Jobs.ActiveTab.MissionHard, (MenuMode_Jobs.PageBase) this.pageMissionHard);
    this.pageTable.Add(MenuMode_Jobs.ActiveTab.MissionExtreme, (MenuMode_Jobs.PageBase) this.pageMissionExtreme);

    // The header text starts empty and is filled by Populate and DoUpdate once a mission is shown.
    this.uiTextBlockName.Text = string.Empty;
    this.uiTextBlockTimeLeft.Text = string.Empty;

    this.missionUIDToActiveTab.Clear();
    // Restores the pair saved by End. A missing tab key reads as 1, which is MissionEasy.
    MenuMode_Jobs.ActiveTab tab = (MenuMode_Jobs.ActiveTab) PlayerPrefsHelper.ReadInt("JobsActiveTab", 1);
    string uid = PlayerPrefsHelper.ReadString("JobsMissionUID", string.Empty);
    // An empty saved UID means no pair was stored, so nothing is seeded and Populate falls back to
    // its default tab.
    if (uid != null && uid.Length > 0)
    {
      this.missionUIDToActiveTab[uid] = tab;
    }
  }

  /// <summary>
  /// Sets up the scene in order: it builds the pages and their indices for the current mission,
  /// scrolls the tab strip so the active tab's button is visible, and then runs DoUpdate once so
  /// the header and pages are current before the first frame is drawn.
  /// </summary>
  public override void Begin(MenuController menuController, int prevMode)
  {
    base.Begin(menuController, prevMode);
    this.RegisterEventListeners();
    this.InitMenuScene(menuController);
    this.AddButtonHandlers();

    this.tutorialTrackMission = UITutorialArrowHelpers.GetFocusOn_Jobs_Play();

    ModalTopStripDialog.ShowBackButton((System.Action<UIControl>) null);
    ModalBottomStripDialog.Disable();
    MenuController.EnableSkyboxCamera(true);
    Vector3 focus = Vector3.zero;
    Vector2 target = Vector2.zero;
    // If the tab strip is wider than its viewer and the active button ends past the right edge,
    // the strip is scrolled to show it. Otherwise focus and target stay at zero and the strip
    // starts from the left.
    UIButton uiButton = this.uiTabBar.GetTabButtonUI((int) this.activeTab);

    if (uiButton != null)
    {
      Rect finalRect = uiButton.FinalRect;
      float buttonPanelWidth = this.uiStackPanelButtons.FinalRect.width;
      float scrollViewWidth = this.uiScrollViewerButtons.FinalRect.width;
      if ((double) scrollViewWidth < (double) buttonPanelWidth && (double) finalRect.xMax > (double) scrollViewWidth)
      {
        // The scroll is half a button past the button's right edge, limited to the largest scroll
        // allowed. Example: panel 800, viewer 500, button xMax 550 and width 100 give min(300, 550
        // + 50 - 500) = 100.
        float num = Mathf.Min(buttonPanelWidth - scrollViewWidth, (float) ((double) finalRect.xMax + (double) finalRect.width * 0.5 - (double) scrollViewWidth));
        focus = new Vector3(num, 0.0f, 0.0f);
        target = new Vector2(num, 0.0f);
      }
    }

    // Focus, target and current position all get the same value, so the strip starts at that
    // offset instead of animating towards it.
    this.uiScrollViewerButtons.SetFocusPosition(focus);
    this.uiScrollViewerButtons.SetTargetPosition(focus);
    this.uiScrollViewerButtons.ScrollPosition = target;

    this.DoUpdate();
    MenuController.ForceUIRootUpdate(MenuMode_Jobs.modeScene);
  }

  private void UpdateMissionStatus()
  {
  }

  /// <summary>
  /// Leaves the screen unchanged until mission data has been assigned.
  /// </summary>
  public override void Update(MenuController menuController)
  {
    base.Update(menuController);
    if (this.missionData == null)
      return;
    this.DoUpdate();
  }

  /// <summary>
  /// Per-frame refresh. It updates the time text and its colour, animates the header, derives the
  /// highlighted tab and active page from the content scroller, updates the active page, steers the
  /// tutorial arrow, and advances the banner fade.
  /// </summary>
  private void DoUpdate()
  {
    // Armoured car missions show no time or status text. All other missions show TimeAndStatus.
    if (this.missionData.IsArmouredCarMission())
      this.uiTextBlockTimeLeft.Text = string.Empty;
    else
      this.uiTextBlockTimeLeft.Text = this.missionData.TimeAndStatus(true);

    MissionData.RevealState revealState = this.missionData.GetRevealState();
    if (revealState != this.missionLastGoodRevealState)
    {
      this.missionLastGoodRevealState = revealState;
      switch (revealState)
      {
        case MissionData.RevealState.Reveal:
        case MissionData.RevealState.Peek:
          this.uiTextBlockTimeLeft.FontColour = MenuMode_Jobs.colourUpcoming;
          this.uiTextBlockTimeLeft.FontTertiaryColour = MenuMode_Jobs.colourUpcoming;
          break;
        case MissionData.RevealState.Active:
        case MissionData.RevealState.Rewards:
          this.uiTextBlockTimeLeft.FontColour = MenuMode_Jobs.colourActive;
          this.uiTextBlockTimeLeft.FontTertiaryColour = MenuMode_Jobs.colourActive;
          break;
        case MissionData.RevealState.Expired:
          this.uiTextBlockTimeLeft.FontColour = MenuMode_Jobs.colourExpired;
          this.uiTextBlockTimeLeft.FontTertiaryColour = MenuMode_Jobs.colourExpired;
          break;
      }
    }

    // Once the mission reports it is near its end, the header state icon switches to its hurry
    // display.
    if (this.missionData.GetIsNearEnd())
      this.stateIcon.ShowForHurry();

    // Easing factor: three times the frame time, capped at 0.2. At 60 fps this is 0.05, so an icon
    // covers 5% of its remaining distance that frame. A slow frame never moves more than 20% of
    // the distance.
    float amount = Mathf.Min(0.2f, Time.deltaTime * 3f);
    for (int obj = 0; obj < this.uiImageEnemy.Length; ++obj)
    {
      // Icon i rests at x = i * 150 (0, 150, 300, 450). Populate starts it at 700 + i * 700, so
      // each icon glides left into place.
      float num = (float) (obj * 150);
      float offset = num - this.uiImageEnemy[obj].RenderTransform.offset.x;
      this.uiImageEnemy[obj].RenderTransform.offset.x += offset * amount;
      // The changed render offset is drawn only after the element is invalidated. Arrange, mesh,
      // measure and render are all marked.
      this.uiImageEnemy[obj].InvalidateArrange();
      this.uiImageEnemy[obj].InvalidateMesh();
      this.uiImageEnemy[obj].InvalidateMeasure();
      this.uiImageEnemy[obj].InvalidateRender();
    }

    // The banner eases from the -40 offset set in Populate towards +40, using the same factor as
    // the icons.
    float offset1 = 40f - this.uiImageBanner.RenderTransform.offset.x;
    this.uiImageBanner.RenderTransform.offset.x += offset1 * amount;
    this.uiImageBanner.InvalidateArrange();
    this.uiImageBanner.InvalidateMesh();
    this.uiImageBanner.InvalidateMeasure();
    this.uiImageBanner.InvalidateRender();

    // Skipped while a deferred focus is pending, so the scroll position before the snap is not
    // taken as a swipe to another page.
    if ((UnityEngine.Object) this.uiScrollViewer != (UnityEngine.Object) null && this.deferredFocusTab == -1)
    {
      // The target position (where the scroller is heading) decides the highlighted tab. Example:
      // page width 640 and target x 1280 give index 2.
      int index = Mathf.RoundToInt(this.uiScrollViewer.GetTargetPosition().x / this.uiScrollViewer.RenderSize.width);
      // Clamped to 0..4 because pageTable always holds five tabs. An index past the last shown
      // page has no entry in pageIndexToActiveTab, so the lookup fails and nothing is highlighted.
      index = Mathf.Clamp(index, 0, this.pageTable.Count - 1);
      MenuMode_Jobs.ActiveTab tab1;
      if (this.pageIndexToActiveTab.TryGetValue(index, out tab1))
        this.uiTabBar.HighlightTab((int) tab1);
      // The current scroll position, not the target, decides the active page. The page therefore
      // changes only once the content has actually scrolled there, and the highlight can lead it
      // during a swipe.
      int num = Mathf.RoundToInt(this.uiScrollViewer.ScrollPosition.x / this.uiScrollViewer.RenderSize.width);
      num = Mathf.Clamp(num, 0, this.pageTable.Count - 1);
      MenuMode_Jobs.ActiveTab tab2;
      if (this.pageIndexToActiveTab.TryGetValue(num, out tab2))
      {
        MenuMode_Jobs.PageBase pageBase = (MenuMode_Jobs.PageBase) null;
        if (this.pageTable.TryGetValue(tab2, out pageBase))
        {
          // Focus changes run once per page change. The old page is told it lost focus, the swipe
          // event is posted only if the tab really differs, and the new tab is stored for this
          // mission UID.
          if ((object) pageBase != (object) this.activePage)
          {
            if (this.activePage != null)
              this.activePage.OnLoseFocus();
            if (this.activeTab != this.pageIndexToActiveTab[num])
              Fabric.EventManager.Instance.PostEvent("Hud/Swipe");
            this.activePage = pageBase;
            this.activeTab = this.pageIndexToActiveTab[num];
            this.missionUIDToActiveTab[this.missionData.UID()] = this.activeTab;

            // The tab strip follows the highlighted tab, using the button found from the target
            // position.
            UIButton uibutton = this.uiTabBar.GetTabButtonUI((int) tab1);
            if ((UnityEngine.Object) uibutton != (UnityEngine.Object) null)
            {
              Rect finalRect = uibutton.FinalRect;
              float buttonPanelWidth = this.uiStackPanelButtons.FinalRect.width;
              float scrollViewWidth = this.uiScrollViewerButtons.FinalRect.width;
              if ((double) scrollViewWidth < (double) buttonPanelWidth)
              {
                float scrollPosX = this.uiScrollViewerButtons.ScrollPosition.x;
                float viewMin = scrollPosX;
                float viewMax = scrollPosX + scrollViewWidth;
                // A button cut off on the left is scrolled to half a button before its left edge,
                // not below 0. A button cut off on the right is scrolled to half a button past its
                // right edge, not beyond the largest scroll.
                if ((double) finalRect.xMin < (double) viewMin)
                {
                  float num1 = finalRect.xMin - finalRect.width * 0.5f;
                  float num2 = Mathf.Max(0.0f, num1);
                  this.uiScrollViewerButtons.SetTargetPosition(new Vector3(num2, 0.0f, 0.0f));
                }
                else if ((double) finalRect.xMax > (double) viewMax)
                {
                  float num1 = (float) ((double) finalRect.xMax + (double) finalRect.width * 0.5 - (double) scrollViewWidth);
                  float x = Mathf.Min(buttonPanelWidth - scrollViewWidth, num1);
                  this.uiScrollViewerButtons.SetTargetPosition(new Vector3(x, 0.0f, 0.0f));
                }
              }
            }
          }
          // The active page is updated every frame. Only mission pages do work in Update; the
          // rules page keeps the empty base version.
          this.activePage.Update();
        }
      }
    }
    // With a tutorial mission set, the arrow points at the easy tab button until that tab is
    // active, then at that page's play button. If the shown mission is not the tutorial mission,
    // the arrow points at the back button.
    if (this.tutorialTrackMission != null)
    {
      if (this.pageMissionEasy != null && this.pageMissionEasy.missionData.UID() == this.tutorialTrackMission)
      {
        if (this.activeTab != MenuMode_Jobs.ActiveTab.MissionEasy)
          UITutorialArrow.Track(this.uiButtonTabEasy, UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
        else
          this.pageMissionEasy.TrackTutorialArrow();
      }
      else
        UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
    }
    else
    {
      // Without a tutorial, a mission page with unclaimed stage rewards draws the arrow to its
      // claim button.
      MenuMode_Jobs.PageMission pageMission = this.activePage as MenuMode_Jobs.PageMission;
      if (pageMission != null && pageMission.missionData != null && pageMission.missionData.HasPendingStageRewards(pageMission.stageIndex))
        UITutorialArrow.Track(pageMission.buttonClaimRewards.GetUIButton(), UITutorialArrow.Position.AboveLeft, UITutorialArrow.ZTrack.Relative, 10);
    }
    if (!this.fadeInBannerImage)
      return;
    // Fades the banner up by two units per second on each colour channel. Starting from the black
    // tint set by RestoreBannerAtlasMaterial, this reaches full brightness after half a second,
    // and then the fade stops.
    float num3 = this.uiImageBanner.TintColour.r + Time.deltaTime * 2f;
    if ((double) num3 >= 1.0)
    {
      num3 = 1f;
      this.fadeInBannerImage = false;
    }
    this.uiImageBanner.TintColour = new UnityEngine.Color(num3, num3, num3, 255f);
  }

  /// <summary>
  /// Runs after the frame's Update calls. It applies the tab snap that Populate requested, once the
  /// scroller has its size.
  /// </summary>
  public override void LateUpdate(MenuController menuController)
  {
    this.UpdateDeferredFocusTab();
  }

  /// <summary>
  /// For every next mode except 34, the back button and bottom strip are restored, the banner
  /// material is released, and every page is cleaned up. For mode 34 they are left in place. The
  /// tab and mission UID are saved in both cases.
  /// </summary>
  public override void End(MenuController menuController, int nextMode)
  {
    if (nextMode != 34)
    {
      ModalTopStripDialog.HideBackButton();
      ModalBottomStripDialog.Enable();
      this.RestoreBannerAtlasMaterial();
      if (this.materialAsset != string.Empty)
      {
        MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(this.materialAsset);
        this.materialAsset = string.Empty;
      }
      foreach (KeyValuePair<MenuMode_Jobs.ActiveTab, MenuMode_Jobs.PageBase> page in this.pageTable)
        page.Value.CleanUp();
    }
    // These two values are read back in Awake to seed missionUIDToActiveTab.
    PlayerPrefsHelper.WriteInt("JobsActiveTab", (int) this.activeTab);
    PlayerPrefsHelper.WriteString("JobsMissionUID", this.missionData.UID());
    this.RemoveButtonHandlers();
    this.RemoveEventListeners();
  }

  /// <summary>
  /// Final teardown. Each page is cleaned up and shut down, which returns the page buttons to their
  /// original state, and the banner material is released if one is held.
  /// </summary>
  public override void Shutdown(MenuController menuController)
  {
    foreach (KeyValuePair<MenuMode_Jobs.ActiveTab, MenuMode_Jobs.PageBase> page in this.pageTable)
    {
      page.Value.CleanUp();
      page.Value.Shutdown();
    }
    this.RestoreBannerAtlasMaterial();
    if (!(this.materialAsset != string.Empty))
      return;
    MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(this.materialAsset);
    this.materialAsset = string.Empty;
  }

  private void AddButtonHandlers()
  {
  }

  private void RemoveButtonHandlers()
  {
  }

  /// <summary>
  /// Scrolls the content to the clicked tab's page, moves the tab strip so the button sits with 0.6
  /// of its width showing before it, and selects the matching stage. Tabs without a page are
  /// ignored.
  /// </summary>
  private void OnClickTab(int tabID)
  {
    int index;
    if (!this.activeTabToPageIndex.TryGetValue((MenuMode_Jobs.ActiveTab) tabID, out index))
      return;
    // Page n starts at n times the viewer width. Example: page 2 in a 640-wide viewer targets x =
    // 1280.
    Vector2 target = (Vector2) new Vector3((float) index * this.uiScrollViewer.RenderSize.width, 0.0f);
    this.uiScrollViewer.SetTargetPosition((Vector3) target);
    Rect finalRect = this.uiTabBar.GetTabButtonUI(tabID).FinalRect;
    float num = Mathf.Max(0.0f, finalRect.xMin - finalRect.width * 0.6f);
    this.uiScrollViewerButtons.SetTargetPosition((Vector3) new Vector2(num, 0.0f));
    // Page 0 is the rules page, so no stage is selected for it. For page n > 0 the stage is n - 1:
    // InitMenuScene adds stage pages in order with no gaps, so page index minus one is the stage
    // index.
    if (index <= 0)
      return;
    int index1 = index - 1;
    if (index1 >= this.missionData.NumStages())
      return;
    this.missionData.SelectStage(index1);
  }

  /// <summary>
  /// Same positioning as OnClickTab, but it sets focus, target and current position together so the
  /// scroller jumps instead of animating. With pageOnly set, the tab strip is left as it is.
  /// </summary>
  private void FocusTab(int tabID, bool pageOnly)
  {
    int index;
    if (!this.activeTabToPageIndex.TryGetValue((MenuMode_Jobs.ActiveTab) tabID, out index))
      return;
    float num1 = (float) index * this.uiScrollViewer.RenderSize.width;
    this.uiScrollViewer.SetFocusPosition(new Vector3(num1, 0.0f, 0.0f));
    this.uiScrollViewer.SetTargetPosition(new Vector3(num1, 0.0f, 0.0f));
    this.uiScrollViewer.ScrollPosition = new Vector2(num1, 0.0f);
    if (pageOnly)
      return;
    Rect finalRect = this.uiTabBar.GetTabButtonUI(tabID).FinalRect;
    float num2 = Mathf.Max(0.0f, finalRect.xMin - finalRect.width * 0.6f);
    this.uiScrollViewerButtons.SetFocusPosition(new Vector3(num2, 0.0f, 0.0f));
    this.uiScrollViewerButtons.SetTargetPosition(new Vector3(num2, 0.0f, 0.0f));
    this.uiScrollViewerButtons.ScrollPosition = new Vector2(num2, 0.0f);
  }

  private void SetDeferredFocusTab(int tabID)
  {
    this.deferredFocusTab = tabID;
  }

  /// <summary>
  /// Applies a pending snap, then forces a UI root update so the new position is laid out this
  /// frame. The pending ID is cleared even when FocusTab finds no page for it.
  /// </summary>
  private void UpdateDeferredFocusTab()
  {
    if (this.deferredFocusTab != -1)
    {
      this.FocusTab(this.deferredFocusTab, true);
      MenuController.ForceUIRootUpdate(MenuMode_Jobs.modeScene);
    }
    this.deferredFocusTab = -1;
  }

  public void PerformOnGUI()
  {
    MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
  }

  /// <summary>
  /// Enables only this scene's camera and rebuilds the page index maps. The rules page is always
  /// page 0, and each stage page that exists takes the next index. Example: NumStages 3 gives Rules
  /// 0, Easy 1, Medium 2, Hard 3, with Extreme collapsed and unindexed.
  /// </summary>
  private void InitMenuScene(MenuController menuController)
  {
    MenuController.DisableAllCameras();
    GameObject rootnode = MenuController.GetSceneRootNode(MenuMode_Jobs.modeScene);
    Camera sceneCamera = MenuController.GetSceneCamera(MenuMode_Jobs.modeScene);
    sceneCamera.GetComponent<Camera>().enabled = true;
    MenuController.SetUIRootCamera(MenuMode_Jobs.modeScene);
    this.activeTabToPageIndex.Clear();
    this.pageIndexToActiveTab.Clear();

    int pageIndex = 0;
    this.pageRules.Populate(this.missionData);
    this.pageRules.Update();
    this.pageRules.SetActive(true);
    this.activeTabToPageIndex.Add(MenuMode_Jobs.ActiveTab.Rules, pageIndex);
    this.pageIndexToActiveTab.Add(pageIndex, MenuMode_Jobs.ActiveTab.Rules);
    ++pageIndex;

    // The first stage tab is labelled Details for Standard and Unknown display types. Other types
    // label it with stage 0's difficulty, using Easy if none is given.
    if (missionData.NumStages() >= 1)
    {
      this.uiTabBar.SetTabButtonVisibility(1, UIElement.VisibilityType.Visible);
      switch (missionData.GetDisplayType())
      {
        case MissionData.DisplayType.Standard:
        case MissionData.DisplayType.Unknown:
          this.uiTabBar.SetTabButtonName(1, TextManager.Msg("MISSION_Page_Details"));
          break;
        default:
          this.uiTabBar.SetTabButtonName(1, TextManager.Msg("MISSION_Page_" + this.missionData.StageDifficulty(0, "Easy")));
          break;
      }

      this.pageMissionEasy.Populate(this.missionData, 0);
      this.pageMissionEasy.Update();
      this.pageMissionEasy.SetActive(true);
      this.pageMissionEasy.SetVisibility(UIElement.VisibilityType.Visible);
      this.activeTabToPageIndex.Add(MenuMode_Jobs.ActiveTab.MissionEasy, pageIndex);
      this.pageIndexToActiveTab.Add(pageIndex, MenuMode_Jobs.ActiveTab.MissionEasy);
      ++pageIndex;
    }
    else
    {
      // Missing stages have their tab button collapsed and their page both deactivated and
      // collapsed, so the scroller never shows an empty page.
      this.uiTabBar.SetTabButtonVisibility(1, UIElement.VisibilityType.Collapsed);
      this.pageMissionEasy.SetActive(false);
      this.pageMissionEasy.SetVisibility(UIElement.VisibilityType.Collapsed);
    }

    if (missionData.NumStages() >= 2)
    {
      this.uiTabBar.SetTabButtonVisibility(2, UIElement.VisibilityType.Visible);
      this.uiTabBar.SetTabButtonName(2, TextManager.Msg("MISSION_Page_" + this.missionData.StageDifficulty(1, "Medium")));
      this.pageMissionMedium.Populate(this.missionData, 1);
      this.pageMissionMedium.Update();
      this.pageMissionMedium.SetActive(true);
      this.pageMissionMedium.SetVisibility(UIElement.VisibilityType.Visible);
      this.activeTabToPageIndex.Add(MenuMode_Jobs.ActiveTab.MissionMedium, pageIndex);
      this.pageIndexToActiveTab.Add(pageIndex, MenuMode_Jobs.ActiveTab.MissionMedium);
      ++pageIndex;
    }
    else
    {
      this.uiTabBar.SetTabButtonVisibility(2, UIElement.VisibilityType.Collapsed);
      this.pageMissionMedium.SetActive(false);
      this.pageMissionMedium.SetVisibility(UIElement.VisibilityType.Collapsed);
    }

    if (missionData.NumStages() >= 3)
    {
      this.uiTabBar.SetTabButtonVisibility(3, UIElement.VisibilityType.Visible);
      this.uiTabBar.SetTabButtonName(3, TextManager.Msg("MISSION_Page_" + this.missionData.StageDifficulty(2, "Hard")));
      this.pageMissionHard.Populate(this.missionData, 2);
      this.pageMissionHard.Update();
      this.pageMissionHard.SetActive(true);
      this.pageMissionHard.SetVisibility(UIElement.VisibilityType.Visible);
      this.activeTabToPageIndex.Add(MenuMode_Jobs.ActiveTab.MissionHard, pageIndex);
      this.pageIndexToActiveTab.Add(pageIndex, MenuMode_Jobs.ActiveTab.MissionHard);
      ++pageIndex;
    }
    else
    {
      this.uiTabBar.SetTabButtonVisibility(3, UIElement.VisibilityType.Collapsed);
      this.pageMissionHard.SetActive(false);
      this.pageMissionHard.SetVisibility(UIElement.VisibilityType.Collapsed);
    }

    if (missionData.NumStages() >= 4)
    {
      this.uiTabBar.SetTabButtonVisibility(4, UIElement.VisibilityType.Visible);
      this.uiTabBar.SetTabButtonName(4, TextManager.Msg("MISSION_Page_" + this.missionData.StageDifficulty(3, "Extreme")));
      this.pageMissionExtreme.Populate(this.missionData, 3);
      this.pageMissionExtreme.Update();
      this.pageMissionExtreme.SetActive(true);
      this.pageMissionExtreme.SetVisibility(UIElement.VisibilityType.Visible);
      this.activeTabToPageIndex.Add(MenuMode_Jobs.ActiveTab.MissionExtreme, pageIndex);
      this.pageIndexToActiveTab.Add(pageIndex, MenuMode_Jobs.ActiveTab.MissionExtreme);
      ++pageIndex;
    }
    else
    {
      this.uiTabBar.SetTabButtonVisibility(4, UIElement.VisibilityType.Collapsed);
      this.pageMissionExtreme.SetActive(false);
      this.pageMissionExtreme.SetVisibility(UIElement.VisibilityType.Collapsed);
    }
    // Populate must run after the index maps are built, because it checks the chosen tab against
    // activeTabToPageIndex.
    this.Populate();
  }

  /// <summary>
  /// Fills the header for the current mission and chooses the starting tab. It uses the tab
  /// remembered for this UID, or MissionEasy if none is remembered. A remembered Rules tab, or a
  /// tab with no page, also falls back to MissionEasy.
  /// </summary>
  private void Populate()
  {
    this.activePage = (MenuMode_Jobs.PageBase) null;
    this.uiTextBlockName.Text = this.missionData.Name();
    this.stateIcon.Setup(this.missionData);
    this.stateIcon.SetVisibility(UIElement.VisibilityType.Visible);
    if (!this.missionUIDToActiveTab.TryGetValue(this.missionData.UID(), out this.activeTab))
      this.activeTab = MenuMode_Jobs.ActiveTab.MissionEasy;
    if (!this.activeTabToPageIndex.ContainsKey(this.activeTab) || this.activeTab == MenuMode_Jobs.ActiveTab.Rules)
      this.activeTab = MenuMode_Jobs.ActiveTab.MissionEasy;
    // The tab bar selection is immediate, but the page scroll waits until LateUpdate through the
    // deferred focus.
    this.uiTabBar.SelectTab((int) this.activeTab);
    this.SetDeferredFocusTab((int) this.activeTab);

    // The banner goes back to its black atlas image before the new material is requested, so
    // nothing from the previous mission shows while the new one loads.
    this.RestoreBannerAtlasMaterial();
    string bannerMaterialAssetPath = this.GetBannerMaterialAssetPath(this.missionData.GetLocation(0));
    this.materialAsset = bannerMaterialAssetPath;
    this.materialLoaded = false;
    MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(bannerMaterialAssetPath, new AssetManager.AssetLoadedDelegate(this.BannerMaterialLoaded), CardDefinitionManager.CardGFXType.BuildingBanner);

    // Enemy icons
    List<Material> enemyIcons = this.missionData.GetEnemyIcons();
    // Index of the next free enemy slot, moved forward as each icon is placed.
    int num = 0;
    for (int index = 0; index < this.uiImageEnemy.Length; ++index)
      this.uiImageEnemy[index].Visibility = UIElement.VisibilityType.Hidden;
    foreach (Material material in enemyIcons)
    {
      this.uiImageEnemy[num].Type = UIImage.ImageType.Material;
      this.uiImageEnemy[num].TintColour = UnityEngine.Color.white;
      this.uiImageEnemy[num].ImageMaterial = material;
      this.uiImageEnemy[num].RenderTransform.offset.x = (float) (700 + (num * 700));
      this.uiImageEnemy[num].Visibility = UIElement.VisibilityType.Visible;
      ++num;
    }
    // Starting banner offset. DoUpdate eases it towards +40.
    this.uiImageBanner.RenderTransform.offset.x = -40f;
    // The VIP overlay depends on the first stage page. Its requiredEntryVIP was set by
    // PageMission.Populate during InitMenuScene, just before this call.
    if (this.pageMissionEasy != null && this.pageMissionEasy.requiredEntryVIP > 0)
    {
      MetaVIPManager.Info VIPLevel = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel(this.pageMissionEasy.requiredEntryVIP);
      this.uiVIPOverlay.gameObject.SetActive(true);
      this.uiVIPOverlay.Visibility = UIElement.VisibilityType.Visible;
      this.uiVIPLevel.AtlasSprite = VIPLevel.badgeSprite;
    }
    else
      this.uiVIPOverlay.Visibility = UIElement.VisibilityType.Hidden;
  }

  private string GetBannerMaterialAssetPath(string location)
  {
    string str = location.Substring(0, 3);
    string path = "Assets/Interface/MetaGame_Heist/MissionBanner/Materials/1/MET_MissionBanner_mat_" + str;
    bool flag = UIManager.Definition == UIDefinition.HD;
    return !flag ? path + ".mat" : path + "@2x.mat";
  }

  /// <summary>
  /// Callback from CardMaterialManager. It does nothing once materialAsset has been cleared. If the
  /// asset is null, the path is unloaded and its loading flag cleared. If AddAsset accepts the
  /// path, the material is recorded and shown. If AddAsset refuses it, the asset is unloaded.
  /// </summary>
  public void BannerMaterialLoaded(AssetRef aref)
  {
    if (this.materialAsset == string.Empty)
      return;
    if (aref.Asset == (UnityEngine.Object) null)
    {
      MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
      MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
    }
    else if (MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath))
    {
      this.materialAsset = aref.AssetPath;
      this.materialLoaded = true;
      this.AssignBannerMaterial(aref);
    }
    else
      MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
  }

  private void AssignBannerMaterial(AssetRef aref)
  {
    this.uiImageBanner.Type = UIImage.ImageType.Material;
    this.uiImageBanner.ImageMaterial = aref.Asset as Material;
    // The fade starts from whatever tint the banner has, which is black after
    // RestoreBannerAtlasMaterial.
    this.fadeInBannerImage = true;
  }

  /// <summary>
  /// Returns the banner to its atlas image with a black tint and stops any fade. Populate, End and
  /// Shutdown call it before loading or releasing a material.
  /// </summary>
  public void RestoreBannerAtlasMaterial()
  {
    this.uiImageBanner.ImageMaterial = (Material) null;
    this.uiImageBanner.Type = UIImage.ImageType.Atlas;
    this.uiImageBanner.TintColour = UnityEngine.Color.black;
    this.fadeInBannerImage = false;
  }

  /// <summary>
  /// Lets other modes preselect a tab for a mission before this mode begins. Populate still changes
  /// Rules, or a tab with no page, to MissionEasy.
  /// </summary>
  public void SetActiveTab(string missionUID, MenuMode_Jobs.ActiveTab tab)
  {
    this.missionUIDToActiveTab[missionUID] = tab;
  }

  public void SetMissionData(MissionData missionData)
  {
    this.missionData = missionData;
  }

  /// <summary>
  /// Help can be requested only for cartel-display missions in the Active state whose stage is not
  /// completed. It is then allowed if no request was ever stored, or if the last one is more than
  /// the configured number of hours old. Example: with a 4-hour delay, a request 5 hours ago allows
  /// help and one 3 hours ago does not.
  /// </summary>
  public bool GetCanRequestHelp(int stageIndex)
  {
    bool flag = false;
    if (this.missionData.GetDisplayType() == MissionData.DisplayType.Cartel && this.missionData.GetRevealState() == MissionData.RevealState.Active && !this.missionData.GetIsStageCompleted(stageIndex))
    {
      string s = PlayerPrefsHelper.ReadString(MenuMode_Jobs.prefKeyCartelHelpLastRequested, string.Empty);
      if (s.Length > 0)
      {
        // Rebuilds the DateTime that RequestHelp stored with ToBinary. Convert.ToInt64 throws if
        // the stored text is not a number.
        DateTime dt = DateTime.FromBinary(System.Convert.ToInt64(s));
        ServerTime serverTime = new ServerTime(dt);
        TimeSpan span = serverTime.SpanFromServer();
        if (span.TotalHours > (double) MetaConstsManager.metaConsts.chatCartelDelayBetweenHelpRequests)
          flag = true;
      }
      else
        flag = true;
    }
    return flag;
  }

  public void RequestHelp(int stageIndex)
  {
    // Stores the current server time and disables the help button on all four pages, then posts
    // the help message for this stage to chat.
    PlayerPrefsHelper.WriteString(MenuMode_Jobs.prefKeyCartelHelpLastRequested, MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().ToBinary().ToString());
    this.pageMissionEasy.DisableHelpButton();
    this.pageMissionMedium.DisableHelpButton();
    this.pageMissionHard.DisableHelpButton();
    this.pageMissionExtreme.DisableHelpButton();
    MenuMode_Chat.PostCartelMissionHelpMessage(this.missionData, stageIndex);
  }

  /// <summary>
  /// Entry point for playing or skipping into a stage. It finds the highest rarity among the
  /// player's crafted weapon parts and checks it against the stage, and checks whether the rewards
  /// stay under the cash cap. Then it starts the mission or shows the right warning first.
  /// </summary>
  public void StartMission(int stageIndex, int skipCost, bool skipped)
  {
    MetaID weapon = MonoSingletonAuto<ProfileManager>.Instance.GetWeapon();
    MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(weapon);
    WeaponBaseCardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBaseCardDefinition;
    string difficulty = this.missionData.StageDifficulty(stageIndex);
    ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
    int num1 = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
    // The highest rarity starts at value 1, so a player with no parts is treated as rarity 1.
    // Example: parts with rarity values 2 and 3 give 3.
    int num2 = 1;
    foreach (int friendlyID in MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponPartExternalIDs())
    {
      WeaponCraftPartCardDefinition cardDefinition2 = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(friendlyID) as WeaponCraftPartCardDefinition;
      int num3 = EnumHelper.EnumIntValue(typeof (CardRarity), cardDefinition2.rarity);
      if (num3 > num2)
        num2 = num3;
    }
    string weaponRarity = EnumHelper.EnumName(typeof (CardRarity), num2);
    bool flag1 = this.missionData.ValidateCraftWeaponRarity(stageIndex, weaponRarity);
    bool flag2 = this.missionData.RewardsUnderCashCap(MonoSingletonAuto<ProfileManager>.Instance.Cash(), num1, stageIndex);
    // The cap counts as satisfied if the rewards fit under it or if the warning for this exact cap
    // value was already shown. The key includes the cap, so a new cap value shows the warning
    // again.
    bool flag3 = flag2 | PlayerPrefsHelper.ReadBool("CashCapWarning_" + (object) num1, false);
    // StartMission act as a function pointer in some cases, activated during the cash cap check and weapon rarity check
    Func<bool> StartMission = (Func<bool>) (() =>
    {
      // Selects the stage and hands the mission to the job-cards mode before switching to it. The
      // skipped flag is passed on.
      this.missionData.SelectStage(stageIndex);
      MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_JobCards>().SetMissionData(this.missionData, skipped, false, null, null);
      MenuController.TransitionToMode(MenuController.MenuModes.jobCards);
      return true;
    });
    // Starts the mission without the job-cards screen. It consumes the pending selectHomeState
    // tutorial event if there is one, then runs the server sequence and exits the menu on success
    // or reports the server error.
    Func<bool> startMissionBypass = (Func<bool>) (() =>
    {
      TutorialEventManager eventManager = MonoSingletonAuto<TutorialEventManager>.Instance;
      if (eventManager.GetActive("selectHomeState") != null)
        eventManager.Consume("selectHomeState");
      this.missionData.SelectStage(stageIndex);
      MonoSingleton<MenuController>.Instance.StartCoroutine(this.StartMissionBypassJobCards_Async((System.Action<bool>) (error =>
      {
        if (error)
          ServerErrorHandler.ProcessServerError();
        else
          MenuController.TransitionToMode(MenuController.MenuModes.exit);
      })));
      return true;
    });
    // Goes through the job cards, or past them while their UI is off
    Func<bool> startChosenMission = (Func<bool>) (() => MonoSingleton<MenuController>.Instance.JobCardsUIEnabled ? StartMission() : startMissionBypass());
    // Pops up dialog to warn player about missing weapon rarity
    Func<bool> ShowWeaponDialog = (Func<bool>) (() =>
    {
      // The weapon-rarity dialog fills the body placeholders with stage difficulty, weapon type,
      // current rarity and the stage's minimum rarity. Accepting it still starts the mission.
      if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
      {
        modalDialog.SetActionHandler((System.Action<UIControl>) (x => startChosenMission()), true);
        modalDialog.SetCloseHandler((System.Action<UIControl>) null, true);
        string title = TextManager.Msg("JOBS_WeaponRarity_Title");
        string txt = TextManager.Msg("JOBS_WeaponRarity_Body");
        string str1 = TextManager.Msg("JOBS_WeaponRarity_Button");
        string nextWeaponRarity = this.missionData.MinimumCraftWeaponRarity(stageIndex);
        string str2 = txt.Replace("<DIFFICULTY>", TextManager.Msg("STAGE_Difficulty_" + difficulty));
        string str3 = str2.Replace("<TYPE>", TextManager.Msg("WEAP_Name_" + cardDefinition.type));
        string str4 = str3.Replace("<RARITY>", TextManager.Msg("RARITY_" + weaponRarity + "L"));
        string newValue = str4.Replace("<NEXTRARITY>", TextManager.Msg("RARITY_" + nextWeaponRarity + "L"));
        modalDialog.InvokeDialogForText(title, newValue, str1);
      }
      return true;
    });
    // Pops up dialog to warn player about cash/reward limitations
    Func<bool> cashCapFunc = (Func<bool>) (() =>
    {
      // The cash-cap dialog's accept button continues to the rarity warning if the rarity check
      // failed, and otherwise starts the mission.
      if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
      {
        modalDialog.SetActionHandler((System.Action<UIControl>) (x =>
        {
          if (!flag1)
            ShowWeaponDialog();
          else
            startChosenMission();
        }), true);
        modalDialog.SetCloseHandler((System.Action<UIControl>) null, true);
        string title = TextManager.Msg("JOBS_CashCap_Title");
        string body = TextManager.Msg("JOBS_CashCap_Body");
        string button = TextManager.Msg("JOBS_CashCap_Button");
        modalDialog.InvokeDialogForText(title, body, button);
      }
      return true;
    });
    // Both checks pass: start at once. The cap warning is due: mark it shown for this cap value
    // and show it, and the rarity warning follows from it if needed. Otherwise only the rarity
    // check failed.
    if (flag1 && flag3)
    {
      startChosenMission();
    }
    else if (!flag3)
    {
      PlayerPrefsHelper.WriteBool("CashCapWarning_" + (object) num1, true);
      cashCapFunc();
    }
    else
      ShowWeaponDialog();
  }

  /// <summary>
  /// Sends enter and then proceed for the selected stage, one after the other. Each reply is waited
  /// for by polling a closure flag once per frame. On either error, the wait dialog is dismissed
  /// and del gets true. On success, cards are snapshotted, the tutorial is told the mission
  /// started, and del gets false.
  /// </summary>
  private IEnumerator StartMissionBypassJobCards_Async(System.Action<bool> del)
  {
    bool responseComplete = false;
    bool errorOccurred = false;
    UIHelper.ShowServerWaitDialog(-1f);
    MonoSingletonAuto<MissionManager>.Instance.RequestEnterMission(this.missionData.UID(), this.missionData.SelectedStage(), (ServerDataManager.ServerResponseDel) (error =>
    {
      responseComplete = true;
      errorOccurred = error;
    }));
    while (!responseComplete)
      yield return (object) null;
    if (errorOccurred)
    {
      UIHelper.DismissServerWaitDialog();
      del.Invoke(true);
    }
    else
    {
      // Ability cards are registered between the two requests. responseComplete is reset before
      // the second one, so the loop waits for its own reply.
      MonoSingletonAuto<MetaAbilityManager>.Instance.RegisterCards(MonoSingletonAuto<ProfileManager>.Instance.RandomAbilities, null, null);
      responseComplete = false;
      MonoSingletonAuto<MissionManager>.Instance.RequestProceedMission(this.missionData.UID(), this.missionData.SelectedStage(), false, 0, (ServerDataManager.ServerResponseDel) (error =>
      {
        responseComplete = true;
        errorOccurred = error;
      }));
      while (!responseComplete)
        yield return (object) null;
      if (errorOccurred)
      {
        UIHelper.DismissServerWaitDialog();
        del.Invoke(true);
      }
      else
      {
        MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
        UITutorialArrowHelpers.HandleOnStartMission(this.missionData.UID(), this.missionData.SelectedStage());
        UIHelper.DismissServerWaitDialog();
        del.Invoke(false);
      }
    }
  }

  /// <summary>
  /// Full only when a positive capacity is set and every place is taken. A capacity of 0 never
  /// counts as full.
  /// </summary>
  public bool GetIsMissionFull()
  {
    return this.missionData != null && this.missionData.totalPlacesAvailable > 0 && this.missionData.placesTaken == this.missionData.totalPlacesAvailable;
  }

  private void RegisterEventListeners()
  {
  }

  private void RemoveEventListeners()
  {
  }

  /// <summary>
  /// The single scene this mode loads and returns from MenuController.GetSceneRootNode.
  /// </summary>
  protected override string[] DoEnumerateScenes()
  {
    return new string[1]{ MenuMode_Jobs.modeScene };
  }

  /// <summary>
  /// Common base for the pages. It holds the owning mode, the page root object and the mission
  /// shown. Its focus, update, cleanup and shutdown hooks do nothing unless a page overrides them.
  /// </summary>
  private class PageBase
  {
    protected MenuMode_Jobs parentObject;
    protected GameObject goParent;
    public MissionData missionData;

    public virtual void Bind(MenuMode_Jobs parentObject, GameObject goParent)
    {
      this.parentObject = parentObject;
      this.goParent = goParent;
    }

    public virtual void Populate(MissionData missionData)
    {
      this.missionData = missionData;
    }

    /// <summary>
    /// SetActive switches the whole root GameObject. SetVisibility changes only the root
    /// UIElement's layout visibility, and InitMenuScene sets both for each stage page.
    /// </summary>
    public virtual void SetActive(bool active)
    {
      this.goParent.SetActive(active);
    }

    public virtual void SetVisibility(UIElement.VisibilityType visibility)
    {
      this.goParent.GetComponent<UIElement>().Visibility = visibility;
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
  /// Page that shows the mission's rules header and rules text, using index 0 for both.
  /// </summary>
  private sealed class PageRules : MenuMode_Jobs.PageBase
  {
    private UITextBlock uiTextBlockHeader;
    private UITextBlock uiTextBlockDetails;

    public override void Bind(MenuMode_Jobs parentObject, GameObject goParent)
    {
      base.Bind(parentObject, goParent);
      this.uiTextBlockHeader = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Header");
      this.uiTextBlockDetails = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Details");
      this.uiTextBlockHeader.Text = string.Empty;
      this.uiTextBlockDetails.Text = string.Empty;
    }

    public override void Populate(MissionData missionData)
    {
      base.Populate(missionData);
      this.uiTextBlockHeader.Text = this.missionData.MissionRulesHeader(0);
      this.uiTextBlockDetails.Text = this.missionData.MissionRules(0);
    }
  }

  /// <summary>
  /// Page for one stage. It shows entry requirements or a claim-rewards section, reward cards,
  /// progress, and the play, skip, request, alarm, weapons and help buttons. Update changes which
  /// buttons show as the reveal state and the player's cash, gold and tokens change.
  /// </summary>
  private sealed class PageMission : MenuMode_Jobs.PageBase
  {
    private XUIProgressBar progress = new XUIProgressBar();
    private XUICard rewardCard_Left = new XUICard();
    private XUICard rewardCard_Middle = new XUICard();
    private XUICard rewardCard_Right = new XUICard();
    private List<MenuMode_Jobs.PageMission.UIRequirementItemBase> requirementPanels = new List<MenuMode_Jobs.PageMission.UIRequirementItemBase>();
    private List<string> requestableCardList = new List<string>();
    private List<string> unskipableCardList = new List<string>();
    /// <summary>
    /// Entry costs and thresholds parsed in Populate. A value of -1 means the stage has no such
    /// requirement, so the &gt;= checks in Update always pass for it.
    /// </summary>
    private int requiredEntryCash = -1;
    private int requiredEntryGold = -1;
    private int requiredEntryLevel = -1;
    private int requiredEntryTokens = -1;
    public int requiredEntryVIP = -1;
    private GameObject goSectionClaimRewards;
    private GameObject goSectionRequirements;
    private XUIButton buttonAlarm = new XUIButton();
    private XUIButton buttonPlay = new XUIButton();
    private XUIButton buttonRequest = new XUIButton();
    private XUIButton buttonSkip = new XUIButton();
    private XUIButton buttonWeapons = new XUIButton();
    public XUIButton buttonClaimRewards = new XUIButton();
    private XUIButton buttonRequestHelp = new XUIButton();
    private UITextBlock uiTextBlockPrompt1;
    private UITextBlock uiTextBlockPrompt2;
    private UITextBlock uiTextBlockPrompt3;
    private UITextBlock uiTextBlockState;
    private UITextBlock uiTextBlockClaimRewardsPrompt;
    private UITextBlock uiTextBlockClaimRewardsPrompt2;
    private UIBorder uiPlayBorder;
    private UIBorder uiPlayBorderDark;
    private UIImage uiImagePlayCommodity;
    private UITextBlock uiTextBlockPlayCommodity;
    private UIImage uiImageState;
    private UIGrid uiGridRewardLayout;
    private UIElement uiElementSectionProgress;
    private UIStackPanel uiStackPanelRequirements;
    /// <summary>
    /// Set when the stage's only entry requirement is a cash, gold or token cost. Play then opens a
    /// purchase, and skip goes straight to the purchase delegate without the gold dialog.
    /// </summary>
    private bool promptForRequiredCommodity;
    private MissionData.RevealState missionLastGoodRevealState = MissionData.RevealState.Unknown;
    /// <summary>
    /// Last seen cash, gold and tokens. If any of them changes, Update resets the cached reveal
    /// state to Unknown so the button layout is worked out again.
    /// </summary>
    private int missionLastGoodPlayerCash;
    private int missionLastGoodPlayerGold;
    private int missionLastGoodPlayerToken;
    private readonly UnityEngine.Color fontColorStateCompleted = (UnityEngine.Color) new Color32((byte) 48, (byte) 187, (byte) 85, byte.MaxValue);
    private readonly UnityEngine.Color fontColorStateNotCompleted = (UnityEngine.Color) new Color32((byte) 223, (byte) 72, (byte) 62, byte.MaxValue);
    private readonly UnityEngine.Color playColorVIP = (UnityEngine.Color) new Color32((byte) 250, (byte) 176, (byte) 26, byte.MaxValue);
    private readonly UnityEngine.Color playBorderColorVIP = (UnityEngine.Color) new Color32((byte) 242, (byte) 154, (byte) 18, byte.MaxValue);
    private readonly UnityEngine.Color playColor = (UnityEngine.Color) new Color32((byte) 36, (byte) 116, (byte) 192, byte.MaxValue);
    private readonly UnityEngine.Color playBorderColor = (UnityEngine.Color) new Color32((byte) 26, (byte) 104, (byte) 184, byte.MaxValue);
    private readonly UnityEngine.Color progressBarColorVIP = (UnityEngine.Color) new Color32((byte) 250, (byte) 176, (byte) 26, byte.MaxValue);
    private readonly UnityEngine.Color progressBarColor = (UnityEngine.Color) new Color32((byte) 238, (byte) 39, (byte) 39, byte.MaxValue);
    private MenuMode_Jobs.PageMission.UILimitedPlacesItem LimitPlaces;
    /// <summary>
    /// Stage shown by this page. Populate sets it, and it is passed to every MissionData query and
    /// to StartMission.
    /// </summary>
    public int stageIndex;

    /// <summary>
    /// Binds the page's nodes once and installs button handlers. Shutdown later restores the
    /// buttons. Reward cards open a preview when clicked, and the progress bar runs from 0 to 1
    /// with its text hidden.
    /// </summary>
    public override void Bind(MenuMode_Jobs parentObject, GameObject goParent)
    {
      base.Bind(parentObject, goParent);
      this.goSectionClaimRewards = Helper.FindInChildren(goParent, "Grid: ClaimRewards");
      this.goSectionRequirements = Helper.FindInChildren(goParent, "Grid: Requirements");
      this.uiTextBlockPrompt1 = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Prompt 1");
      this.uiTextBlockPrompt2 = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Prompt 2");
      this.uiTextBlockPrompt3 = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Prompt 3");
      this.uiTextBlockState = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock:Completed");
      this.uiTextBlockClaimRewardsPrompt = Helper.FindInChildren<UITextBlock>(this.goSectionClaimRewards, "TextBlock: ClaimPrompt");
      this.uiTextBlockClaimRewardsPrompt2 = Helper.FindInChildren<UITextBlock>(this.goSectionClaimRewards, "TextBlock: ClaimPrompt2");
      this.uiImageState = Helper.FindInChildren<UIImage>(goParent, "Image: State");
      this.uiGridRewardLayout = Helper.FindInChildren<UIGrid>(goParent, "Grid: Reward Layout");
      GameObject rewardCard1 = Helper.FindInChildren(goParent, "Card Root 1");
      this.rewardCard_Left.Bind(rewardCard1, true);
      this.rewardCard_Left.EnabledPreviewOnClick();
      GameObject rewardCard2 = Helper.FindInChildren(goParent, "Card Root 2");
      this.rewardCard_Middle.Bind(rewardCard2, true);
      this.rewardCard_Middle.EnabledPreviewOnClick();
      GameObject rewardCard3 = Helper.FindInChildren(goParent, "Card Root 3");
      this.rewardCard_Right.Bind(rewardCard3, true);
      this.rewardCard_Right.EnabledPreviewOnClick();
      this.uiElementSectionProgress = Helper.FindInChildren<UIElement>(goParent, "Grid:Pro");
      this.progress.Bind(Helper.FindInChildren<UIElement>(goParent, "Grid: Progress"));
      this.progress.ShowText(false);
      this.progress.SetRange(0.0f, 1f);
      this.progress.SetValueMax(1f);
      this.progress.SetValueBarColour(this.progressBarColor);
      this.uiStackPanelRequirements = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
      this.buttonAlarm.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Alarm"), new System.Action<UIControl>(this.OnClickAlarm), XUIButton.StateType.AnimateBorderColours);
      this.buttonAlarm.InstallEventHandlers();
      UIButton button1 = Helper.FindInChildren<UIButton>(goParent, "Button: Play");
      this.buttonPlay.Bind(button1, new System.Action<UIControl>(this.OnClickPlay), XUIButton.StateType.AnimateBorderColours);
      this.buttonPlay.InstallEventHandlers();
      this.uiPlayBorder = Helper.FindInChildren<UIBorder>((MonoBehaviour) button1, "Border");
      this.uiPlayBorderDark = Helper.FindInChildren<UIBorder>((MonoBehaviour) button1, "Border:Dark");
      this.uiImagePlayCommodity = Helper.FindInChildren<UIImage>((MonoBehaviour) button1, "Image: Commodity");
      this.uiTextBlockPlayCommodity = Helper.FindInChildren<UITextBlock>((MonoBehaviour) button1, "TextBlock: Commodity");
      this.buttonRequest.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Request"), new System.Action<UIControl>(this.OnClickRequest), XUIButton.StateType.AnimateBorderColours);
      this.buttonRequest.InstallEventHandlers();
      this.buttonSkip.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Skip"), new System.Action<UIControl>(this.OnClickSkip), XUIButton.StateType.AnimateBorderColours);
      this.buttonSkip.InstallEventHandlers();
      this.buttonWeapons.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Weapons"), new System.Action<UIControl>(this.OnClickWeapons), XUIButton.StateType.AnimateBorderColours);
      this.buttonWeapons.InstallEventHandlers();
      this.buttonClaimRewards.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: ClaimRewards"), new System.Action<UIControl>(this.OnClickClaimRewards), XUIButton.StateType.AnimateBorderColours);
      this.buttonClaimRewards.InstallEventHandlers();
      this.buttonRequestHelp.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: RequestHelp"), new System.Action<UIControl>(this.OnClickRequestHelp), XUIButton.StateType.AnimateBorderColours);
      this.buttonRequestHelp.InstallEventHandlers();
    }

    /// <summary>
    /// Rebuilds the page for a stage and also selects that stage on the shared MissionData. It
    /// clears old rows first, then shows either the claim section or the requirement rows, then the
    /// description, progress, rewards, help button and completed mark. It ends by resetting the
    /// cached state and calling Update.
    /// </summary>
    public void Populate(MissionData missionData, int stageIndex)
    {
      base.Populate(missionData);
      this.stageIndex = stageIndex;
      missionData.SelectStage(stageIndex);
      this.progress.SetValueBarColour(this.progressBarColor);
      this.CleanUp();
      bool flag1 = missionData.HasPendingStageRewards(stageIndex);
      if (flag1)
      {
        this.goSectionClaimRewards.SetActive(true);
        this.goSectionRequirements.SetActive(false);
        // True when every other stage is completed, which shows the second claim prompt. A
        // one-stage mission has no other stage, so it stays true.
        bool othersCompleted = true;
        for (int stage = 0; stage < missionData.NumStages(); ++stage)
        {
          if (stage != this.stageIndex)
            othersCompleted &= missionData.GetIsStageCompleted(stage);
        }
        this.uiTextBlockClaimRewardsPrompt.Visibility = UIElement.VisibilityType.Hidden;
        this.uiTextBlockClaimRewardsPrompt2.Visibility = othersCompleted ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
        this.buttonClaimRewards.SetVisibility(UIElement.VisibilityType.Visible);
        // Points the tutorial arrow at the claim button only if no arrow is already active.
        if (!UITutorialArrow.IsActive())
          UITutorialArrow.Track(this.buttonClaimRewards.GetUIButton(), UITutorialArrow.Position.AboveLeft, UITutorialArrow.ZTrack.Relative, 10);
      }
      else
      {
        this.goSectionClaimRewards.SetActive(false);
        this.goSectionRequirements.SetActive(true);
        this.requestableCardList.Clear();
        this.unskipableCardList.Clear();
        int num = 0;
        this.requiredEntryCash = -1;
        this.requiredEntryGold = -1;
        this.requiredEntryLevel = -1;
        this.requiredEntryTokens = -1;
        this.requiredEntryVIP = -1;
        this.uiImagePlayCommodity.Visibility = UIElement.VisibilityType.Hidden;
        this.uiTextBlockPlayCommodity.Visibility = UIElement.VisibilityType.Hidden;
        // Each requirement becomes one row, classified by a substring of its raw text. Level and
        // VIP get their own rows. Everything else gets a card row, including cash, gold and token
        // costs. An empty list gives a single "none" row.
        IList<MissionRequirement> missionRequirementList = missionData.EntryRequirements(this.stageIndex);
        if (missionRequirementList.Count > 0)
        {
          foreach (MissionRequirement requirement in (IEnumerable<MissionRequirement>) missionRequirementList)
          {
            if (requirement.rawRequirement.Contains("commodityLevel"))
            {
              MenuMode_Jobs.PageMission.UIRequirementItem_Level UIRequirementItemLevel = new MenuMode_Jobs.PageMission.UIRequirementItem_Level();
              GameObject requirementLevelItemObject = UIRequirementItemLevel.CreateAndBind();
              UIRequirementItemLevel.Populate(requirement.param);
              this.uiStackPanelRequirements.AddChild(requirementLevelItemObject.GetComponent<UIElement>());
              this.requirementPanels.Add((MenuMode_Jobs.PageMission.UIRequirementItemBase) UIRequirementItemLevel);
              this.requiredEntryLevel = requirement.param;
            }
            else if (requirement.rawRequirement.Contains("commodityVIP"))
            {
              // The number after the first ':' is the value. Example: a raw text of
              // "commodityVIP:3" gives 3. int.Parse throws if that part is not a whole number.
              string[] strArray = requirement.rawRequirement.Split(':');
              this.requiredEntryVIP = int.Parse(strArray[1]);
              MenuMode_Jobs.PageMission.UIRequirementItem_VIP UIRequirementItemVip = new MenuMode_Jobs.PageMission.UIRequirementItem_VIP();
              GameObject requirementVIPItemObject = UIRequirementItemVip.CreateAndBind();
              UIRequirementItemVip.Populate(this.requiredEntryVIP);
              this.uiStackPanelRequirements.AddChild(requirementVIPItemObject.GetComponent<UIElement>());
              this.requirementPanels.Add((MenuMode_Jobs.PageMission.UIRequirementItemBase) UIRequirementItemVip);
              this.progress.SetValueBarColour(this.progressBarColorVIP);
            }
            else
            {
              // Each cost sets the play button's icon and amount. If several appear, the last one
              // in list order is what shows.
              if (requirement.rawRequirement.Contains("commodityToken"))
              {
                string[] strArray = requirement.rawRequirement.Split(':');
                this.requiredEntryTokens = int.Parse(strArray[1]);
                this.uiImagePlayCommodity.AtlasSprite = "TokensSmall_Icon";
                this.uiImagePlayCommodity.Visibility = UIElement.VisibilityType.Visible;
                this.uiTextBlockPlayCommodity.Text = strArray[1];
                this.uiTextBlockPlayCommodity.Visibility = UIElement.VisibilityType.Visible;
              }
              if (requirement.rawRequirement.Contains("commodityCash"))
              {
                string[] strArray = requirement.rawRequirement.Split(':');
                this.requiredEntryCash = int.Parse(strArray[1]);
                this.uiImagePlayCommodity.AtlasSprite = "DollarSmall";
                this.uiImagePlayCommodity.Visibility = UIElement.VisibilityType.Visible;
                this.uiTextBlockPlayCommodity.Text = strArray[1];
                this.uiTextBlockPlayCommodity.Visibility = UIElement.VisibilityType.Visible;
              }
              if (requirement.rawRequirement.Contains("commodityGold"))
              {
                string[] strArray = requirement.rawRequirement.Split(':');
                this.requiredEntryGold = int.Parse(strArray[1]);
                this.uiImagePlayCommodity.AtlasSprite = "GoldSmall";
                this.uiImagePlayCommodity.Visibility = UIElement.VisibilityType.Visible;
                this.uiTextBlockPlayCommodity.Text = strArray[1];
                this.uiTextBlockPlayCommodity.Visibility = UIElement.VisibilityType.Visible;
              }

              MenuMode_Jobs.PageMission.UIRequirementItem_Card UIRequirementItemCard = new MenuMode_Jobs.PageMission.UIRequirementItem_Card();
              GameObject requirementCardItemObject = UIRequirementItemCard.CreateAndBind();
              UIRequirementItemCard.Populate(requirement.rawRequirement, requirement.passed);
              this.uiStackPanelRequirements.AddChild(requirementCardItemObject.GetComponent<UIElement>());
              this.requirementPanels.Add((MenuMode_Jobs.PageMission.UIRequirementItemBase) UIRequirementItemCard);
              // Only card-type requirements change the lists. Unmet access cards can be requested
              // from the cartel, and unmet ability cards stop the skip button from appearing.
              int friendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(requirement.rawRequirement);
              Type type = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(friendlyID);
              if (type == typeof (AccessCard))
              {
                ++num;
                if (!requirement.passed)
                  this.requestableCardList.Add(requirement.rawRequirement);
              }
              else if (type == typeof (AbilityCard) && !requirement.passed)
                this.unskipableCardList.Add(requirement.rawRequirement);
              // Once any access card has been seen, the play button shows a card icon with the
              // count. This replaces an earlier cost icon. Example: "cash:500" then one access
              // card shows the card icon with "1".
              if (num > 0)
              {
                this.uiImagePlayCommodity.AtlasSprite = "CardSmall_Icon";
                this.uiImagePlayCommodity.Visibility = UIElement.VisibilityType.Visible;
                this.uiTextBlockPlayCommodity.Text = num.ToString();
                this.uiTextBlockPlayCommodity.Visibility = UIElement.VisibilityType.Visible;
              }
            }
          }
        }
        else
        {
          MenuMode_Jobs.PageMission.UIRequirementItem_None UIRequirementItemNone = new MenuMode_Jobs.PageMission.UIRequirementItem_None();
          GameObject requirementNoneItemObject = UIRequirementItemNone.CreateAndBind();
          this.uiStackPanelRequirements.AddChild(requirementNoneItemObject.GetComponent<UIElement>());
          this.requirementPanels.Add((MenuMode_Jobs.PageMission.UIRequirementItemBase) UIRequirementItemNone);
        }
      }
      // Fills the description template with the player's weapon type and this stage's first detail
      // text.
      string txt = TextManager.Msg("MISSION_Description");
      string newValue = txt.Replace("<WEAPONTYPE>", TextManager.Msg("WEAP_Name_" + MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType())).Replace("<DESCRIPTION>", this.missionData.MissionDetails1(stageIndex));
      this.uiTextBlockPrompt1.Text = newValue;
      this.uiTextBlockPrompt2.Text = this.missionData.MissionDetails2(stageIndex);
      this.uiTextBlockPrompt3.Text = this.missionData.MissionDetails3(stageIndex);
      // Raid stages show the remaining boss health on the bar. Deposit-box stages show the section
      // with the bar turned off. Other stages collapse the section.
      if (this.missionData.GetIsRaidType(this.stageIndex))
      {
        this.progress.SetValue(this.missionData.RemainingNormalisedBossHealth(this.stageIndex));
        this.progress.SetActive(true);
        this.uiElementSectionProgress.Visibility = UIElement.VisibilityType.Visible;
      }
      else if (this.missionData.GetIsDepositBoxType(this.stageIndex))
      {
        this.progress.SetActive(false);
        this.uiElementSectionProgress.Visibility = UIElement.VisibilityType.Visible;
      }
      else
        this.uiElementSectionProgress.Visibility = UIElement.VisibilityType.Collapsed;
      this.rewardCard_Left.SetVisibility(UIElement.VisibilityType.Collapsed);
      this.rewardCard_Middle.SetVisibility(UIElement.VisibilityType.Collapsed);
      this.rewardCard_Right.SetVisibility(UIElement.VisibilityType.Collapsed);
      // Rewards are placed middle first, then left, then right, so a single reward appears
      // centred. Any reward after the third is not shown.
      bool flag2 = true;
      bool flag3 = true;
      bool flag4 = true;
      string[] strArray1 = this.missionData.RewardFriendlyIDs(this.stageIndex);
      foreach (string friendlyID in strArray1)
      {
        if (flag3)
        {
          rewardCard_Middle.Populate(friendlyID);
          rewardCard_Middle.SetVisibility(UIElement.VisibilityType.Visible);
          flag3 = false;
        } 
        else if (flag2)
        {
          rewardCard_Left.Populate(friendlyID);
          rewardCard_Left.SetVisibility(UIElement.VisibilityType.Visible);
          flag2 = false;
        }
        else if (flag4)
        {
          rewardCard_Right.Populate(friendlyID);
          rewardCard_Right.SetVisibility(UIElement.VisibilityType.Visible);
          flag4 = false;
        }
      }
      if (parentObject.GetCanRequestHelp(this.stageIndex))
      {
        this.buttonRequestHelp.EnableButton();
        this.buttonRequestHelp.SetVisibility(UIElement.VisibilityType.Visible);
      }
      else
        this.DisableHelpButton();
      if (this.missionData.GetIsStageCompleted(this.stageIndex))
      {
        this.uiTextBlockState.TextManagerMessage = "MISSION_Completed";
        this.uiTextBlockState.FontColour = this.fontColorStateCompleted;
        this.uiImageState.AtlasSprite = "Tick";
      }
      else
      {
        this.uiTextBlockState.TextManagerMessage = "MISSION_NotCompleted";
        this.uiTextBlockState.FontColour = this.fontColorStateNotCompleted;
        this.uiImageState.AtlasSprite = "Cross";
      }
      // Clearing the cached values makes the Update below work out the button layout from scratch.
      this.missionLastGoodRevealState = MissionData.RevealState.Unknown;
      this.missionLastGoodPlayerCash = 0;
      this.missionLastGoodPlayerGold = 0;
      this.missionLastGoodPlayerToken = 0;
      this.Update();
    }

    /// <summary>
    /// Only the first stage of the tutorial mission points the arrow at its play button.
    /// </summary>
    public void TrackTutorialArrow()
    {
      if (this.parentObject.tutorialTrackMission == null || !(this.missionData.UID() == this.parentObject.tutorialTrackMission) || this.stageIndex != 0)
        return;
      UITutorialArrow.Track(this.buttonPlay.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10);
    }

    /// <summary>
    /// Releases the three reward cards and the requirement rows, then destroys every child of the
    /// requirements stack panel so Populate can add new rows.
    /// </summary>
    public override void CleanUp()
    {
      base.CleanUp();
      this.rewardCard_Left.CleanUp();
      this.rewardCard_Middle.CleanUp();
      this.rewardCard_Right.CleanUp();
      foreach (MenuMode_Jobs.PageMission.UIRequirementItemBase requirementPanel in this.requirementPanels)
        requirementPanel.CleanUp();
      List<GameObject> gameObjectList = Helper.FetchChildList(this.uiStackPanelRequirements.transform);
      foreach (GameObject gameObject in gameObjectList)
      {
        UIElement component = gameObject.GetComponent<UIElement>();
        this.uiStackPanelRequirements.DestroyChild(component);
      }
    }

    public override void Shutdown()
    {
      this.buttonAlarm.RestoreToOriginal();
      this.buttonClaimRewards.RestoreToOriginal();
      this.buttonPlay.RestoreToOriginal();
      this.buttonRequest.RestoreToOriginal();
      this.buttonRequestHelp.RestoreToOriginal();
      this.buttonSkip.RestoreToOriginal();
      this.buttonWeapons.RestoreToOriginal();
      base.Shutdown();
    }

    /// <summary>
    /// Works out the button layout only when the reveal state differs from the cached value, or
    /// when cash, gold or tokens changed. The progress bar and play colour refresh on every call.
    /// </summary>
    public override void Update()
    {
      base.Update();
      if (this.missionData == null)
        return;
      this.progress.Update();
      if (this.LimitPlaces != null)
        this.LimitPlaces.Update();
      if (MonoSingletonAuto<ProfileManager>.Instance.Cash() != this.missionLastGoodPlayerCash)
      {
        this.missionLastGoodPlayerCash = MonoSingletonAuto<ProfileManager>.Instance.Cash();
        this.missionLastGoodRevealState = MissionData.RevealState.Unknown;
      }
      if (MonoSingletonAuto<ProfileManager>.Instance.Gold() != this.missionLastGoodPlayerGold)
      {
        this.missionLastGoodPlayerGold = MonoSingletonAuto<ProfileManager>.Instance.Gold();
        this.missionLastGoodRevealState = MissionData.RevealState.Unknown;
      }
      if (MonoSingletonAuto<ProfileManager>.Instance.Token() != this.missionLastGoodPlayerToken)
      {
        this.missionLastGoodPlayerToken = MonoSingletonAuto<ProfileManager>.Instance.Token();
        this.missionLastGoodRevealState = MissionData.RevealState.Unknown;
      }
      MissionData.RevealState revealState = this.missionData.GetRevealState();
      if (revealState != this.missionLastGoodRevealState)
      {
        this.missionLastGoodRevealState = revealState;
        this.promptForRequiredCommodity = false;
        switch (revealState)
        {
          case MissionData.RevealState.Active:
          case MissionData.RevealState.Rewards:
            // Rewards already claimed: play is shown but disabled, and weapons is shown.
            if (this.missionData.RewardsClaimed(this.stageIndex))
            {
              this.buttonAlarm.SetActive(false);
              this.buttonRequest.SetActive(false);
              this.buttonSkip.SetActive(false);
              this.buttonPlay.SetActive(true);
              this.buttonPlay.EnableButton(false);
              this.buttonWeapons.SetActive(true);
              break;
            }
            if (this.missionData.Active())
            {
              // Entry criteria met: play is enabled. When every place is taken it shows the
              // waitlist icon, with alpha 1 or 0.25 depending on alarmActive.
              if (this.missionData.SatisfyEntryCriteria(this.stageIndex))
              {
                this.buttonAlarm.SetActive(false);
                this.buttonRequest.SetActive(false);
                this.buttonSkip.SetActive(false);
                if (this.missionData.totalPlacesAvailable > 0 && this.missionData.placesTaken == this.missionData.totalPlacesAvailable)
                {
                  this.buttonPlay.SetImageAtlasSprite("StoneIcons_Waitlist");
                  this.buttonPlay.SetImageAlpha(this.missionData.alarmActive ? 1f : 0.25f);
                }
                else
                {
                  this.buttonPlay.SetImageAtlasSprite("StoneIcons_Play");
                  this.buttonPlay.SetImageAlpha(1f);
                }
                this.buttonPlay.SetActive(true);
                this.buttonPlay.EnableButton();
                this.buttonWeapons.SetActive(true);
                break;
              }
              // VIP level too low: play and skip are shown and both open the VIP dialog when
              // clicked. Request also appears if access cards can be requested and the player is
              // in a cartel.
              if (!this.CanPlayVIPMission(this.requiredEntryVIP))
              {
                if (this.requestableCardList.Count > 0 && MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
                {
                  this.buttonRequest.EnableButton();
                  this.buttonRequest.SetManagedText("MISSION_EntryRequirements_Request");
                  this.buttonRequest.SetActive(true);
                }
                else
                  this.buttonRequest.SetActive(false);
                this.buttonSkip.SetActive(true);
                this.buttonAlarm.SetActive(false);
                this.buttonPlay.SetActive(true);
                this.SetPlayButtonColor();
                this.buttonWeapons.SetActive(false);
                break;
              }
              // Weapon requirement failed: only the weapons button is shown.
              if (this.missionData.FailWeaponRequirements(this.stageIndex))
              {
                this.buttonSkip.SetActive(false);
                this.buttonAlarm.SetActive(false);
                this.buttonPlay.SetActive(false);
                this.SetPlayButtonColor();
                this.buttonWeapons.SetActive(true);
                this.buttonRequest.SetActive(false);
                break;
              }
              if (this.requestableCardList.Count > 0 && MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
              {
                this.buttonRequest.EnableButton();
                this.buttonRequest.SetManagedText("MISSION_EntryRequirements_Request");
                this.buttonRequest.SetActive(true);
              }
              else
                this.buttonRequest.SetActive(false);
              IList<MissionRequirement> missionRequirementList = this.missionData.EntryRequirements(this.stageIndex);
              // The only requirement is a cash, gold or token cost: play is shown and will prompt
              // the purchase.
              if (missionRequirementList.Count == 1 && (this.requiredEntryCash > 0 || this.requiredEntryGold > 0 || this.requiredEntryTokens > 0))
              {
                this.buttonSkip.SetActive(false);
                this.buttonAlarm.SetActive(false);
                this.buttonPlay.SetActive(true);
                this.buttonWeapons.SetActive(true);
                this.promptForRequiredCommodity = true;
                break;
              }
              // Skip appears only if level, tokens and VIP tokens reach their thresholds and no
              // unmet ability card remains. A threshold of -1 always passes.
              this.buttonSkip.SetActive(PlayerPromotionData.GetLevel() >= this.requiredEntryLevel && MonoSingletonAuto<ProfileManager>.Instance.Token() >= this.requiredEntryTokens && MonoSingletonAuto<ProfileManager>.Instance.VIPToken() >= this.requiredEntryVIP && this.unskipableCardList.Count == 0);
              this.buttonAlarm.SetActive(false);
              this.buttonPlay.SetActive(false);
              this.buttonWeapons.SetActive(false);
              break;
            }
            // Mission not active: every action button is hidden.
            this.buttonAlarm.SetActive(false);
            this.buttonRequest.SetActive(false);
            this.buttonSkip.SetActive(false);
            this.buttonPlay.SetActive(false);
            this.buttonWeapons.SetActive(false);
            break;
          // Reveal or Peek: only the alarm button is shown, together with the first
          // not-available-yet tutorial dialog.
          case MissionData.RevealState.Reveal:
          case MissionData.RevealState.Peek:
            this.buttonRequest.SetActive(false);
            this.buttonSkip.SetActive(false);
            this.buttonPlay.SetActive(false);
            this.buttonWeapons.SetActive(false);
            this.buttonAlarm.SetActive(true);
            this.UpdateAlarmButtonUI();
            TutorialDialog.DoFirstJobNotAvailableYet();
            break;
          default:
            this.buttonAlarm.SetActive(false);
            this.buttonRequest.SetActive(false);
            this.buttonSkip.SetActive(false);
            this.buttonPlay.SetActive(false);
            this.buttonWeapons.SetActive(false);
            break;
        }
      }
      this.SetPlayButtonColor();
    }

    public void DisableHelpButton()
    {
      this.buttonRequestHelp.DisableButton();
      this.buttonRequestHelp.SetVisibility(UIElement.VisibilityType.Collapsed);
    }

    /// <summary>
    /// Colours are left alone while the play button is disabled or held. Stages that need VIP use
    /// the VIP colours, and other stages use the normal colours.
    /// </summary>
    private void SetPlayButtonColor()
    {
      if (!this.buttonPlay.IsEnabled() || this.buttonPlay.IsHeld())
        return;
      if(this.requiredEntryVIP > 0) {
        this.buttonPlay.SetColours(this.playColorVIP, this.playBorderColorVIP);
      } else {
        this.buttonPlay.SetColours(this.playColor, this.playBorderColor);
      }
    }

    /// <summary>
    /// The alarm can be switched only before the mission opens, in the Reveal or Peek state.
    /// </summary>
    private void OnClickAlarm(UIControl control)
    {
      switch (this.missionData.GetRevealState())
      {
        case MissionData.RevealState.Reveal:
        case MissionData.RevealState.Peek:
          this.missionData.alarmActive = !this.missionData.alarmActive;
          this.UpdateAlarmButtonUI();
          break;
      }
    }

    private void UpdateAlarmButtonUI()
    {
      this.buttonAlarm.SetImageAlpha(this.missionData.alarmActive ? 1f : 0.25f);
      this.buttonAlarm.SetManagedText(this.missionData.alarmActive ? "MISSION_AlarmSet" : "MISSION_Alarm");
    }

    /// <summary>
    /// Below VIP 5, the player's own VIP tokens must reach the requirement. From 5 up, the player
    /// also needs the platinum token minimum, and the larger of the cartel's maximum and the
    /// player's own tokens must reach the requirement. Every call here passes requiredEntryVIP, so
    /// the branch test and the comparisons use the same value.
    /// </summary>
    private bool CanPlayVIPMission(int entryVIP)
    {
      if (requiredEntryVIP < 5) {
        return MonoSingletonAuto<ProfileManager>.Instance.VIPToken() >= entryVIP;
      } else {
        if (MonoSingletonAuto<ProfileManager>.Instance.VIPToken() >= MetaConstsManager.metaConsts.playerVIPTokensForPlatinumMissions && Math.Max(MonoSingletonAuto<ProfileManager>.Instance.CartelData.MaxVIPToken, MonoSingletonAuto<ProfileManager>.Instance.VIPToken()) >= entryVIP) {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Checks run in this order: VIP level, then a full mission, which switches the waitlist flag.
    /// Reveal and Peek do nothing. A commodity-only stage starts a purchase. Health below 10% opens
    /// a warning dialog. Otherwise the mission is tried.
    /// </summary>
    private void OnClickPlay(UIControl control)
    {
      if (!this.CanPlayVIPMission(this.requiredEntryVIP))
      {
        ModalVIPDialog.Invoke(false);
      }
      else
      {
        if (this.missionData.totalPlacesAvailable > 0 && this.missionData.placesTaken == this.missionData.totalPlacesAvailable)
        {
          this.missionData.waitlistActive = !this.missionData.waitlistActive;
          this.buttonPlay.SetImageAlpha(this.missionData.waitlistActive ? 1f : 0.25f);
        }
        else
        {
          if (this.missionData.GetRevealState() == MissionData.RevealState.Peek || this.missionData.GetRevealState() == MissionData.RevealState.Reveal)
            return;
          if (this.promptForRequiredCommodity)
          {
            if (this.requiredEntryCash > 0)
              MenuMode_Helpers.AttemptPurchaseWithCash(this.requiredEntryCash, (ServerDataManager.ServerResponseDel) (purchaseCancelled =>
              {
                if (!purchaseCancelled)
                  this.OnClickSkip(this.buttonSkip.GetUIButton());
              }));
            else if (this.requiredEntryGold > 0)
              MenuMode_Helpers.AttemptPurchaseWithGold(this.requiredEntryGold, (ServerDataManager.ServerResponseDel) (purchaseCancelled => { }));
            else if (this.requiredEntryTokens > 0)
              MenuMode_Helpers.AttemptPurchaseWithToken(this.requiredEntryTokens, (ServerDataManager.ServerResponseDel) (purchaseCancelled => { }));
          }
          else
          {
            // Below 10% health, a dialog offers healing or playing anyway. If the dialog can't be
            // shown, play goes ahead.
            if ((double) MenuMode_Helpers.GetNormalisedHealth() < 0.100000001490116)
            {
              ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
              if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
              {
                modalDialog.SetActionHandler(new System.Action<UIControl>(this.OnButtonHealth), true);
                modalDialog.SetAction2Handler(new System.Action<UIControl>(this.OnButtonContinue), true);
                modalDialog.SetCloseHandler((System.Action<UIControl>) null, true);
                modalDialog.InvokeDialogForText2Button(TextManager.Msg("HEALTH_Warning_Title"), TextManager.Msg("HEALTH_Warning"), TextManager.Msg("HEALTH_Warning_OK"), TextManager.Msg("HEALTH_Warning_PlayAnyway"));
                return;
              }
            }
            this.TryPlayMission();
          }
        }
      }
    }

    /// <summary>
    /// Cartel missions that can't be played yet show an information dialog and stop. Otherwise play
    /// needs the entry criteria met, and the stage's gold skip cost is passed with skipped false.
    /// </summary>
    private void TryPlayMission()
    {
      bool flag = true;
      if (this.missionData.IsCartelMission() && !this.missionData.IsCartelMissionPlayable())
      {
        ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
        if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        {
          modalDialog.SetActionHandler((System.Action<UIControl>) null, true);
          modalDialog.SetCloseHandler((System.Action<UIControl>) null, true);
          modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_PlayMission_Title"), TextManager.TokenisedMsg("CARTEL_PlayMission_Message"), TextManager.Msg("CARTEL_PlayMission_ButtonText"));
        }
        flag = false;
      }
      if (!flag || !this.missionData.SatisfyEntryCriteria(this.stageIndex))
        return;
      this.parentObject.StartMission(this.stageIndex, this.missionData.EntryRequirementsGoldCost(this.stageIndex), false);
    }

    /// <summary>
    /// Closes any level dialog that is open, then switches the health dialog: it is dismissed if
    /// showing, or opened if not.
    /// </summary>
    private void OnButtonHealth(UIControl uiControl)
    {
      ModalLevelDialog modalDialog1 = ModalLevelDialog.FindDialogObject("UI");
      if ((UnityEngine.Object) modalDialog1 != (UnityEngine.Object) null && modalDialog1.gameObject.activeInHierarchy)
        ModalLevelDialog.DismissDialog("UI");
      ModalHealthDialog modalDialog2 = ModalHealthDialog.FindDialogObject("UI");
      if (!((UnityEngine.Object) modalDialog2 != (UnityEngine.Object) null))
        return;
      if (modalDialog2.gameObject.activeInHierarchy)
        ModalHealthDialog.DismissDialog("UI");
      else if (modalDialog2.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        modalDialog2.InvokeDialog();
    }

    /// <summary>
    /// Play-anyway choice from the health warning. It repeats the full-mission waitlist switch from
    /// OnClickPlay and otherwise tries the mission.
    /// </summary>
    private void OnButtonContinue(UIControl uiControl)
    {
      if (this.missionData.totalPlacesAvailable > 0 && this.missionData.placesTaken == this.missionData.totalPlacesAvailable)
      {
        this.missionData.waitlistActive = !this.missionData.waitlistActive;
        this.buttonPlay.SetImageAlpha(this.missionData.waitlistActive ? 1f : 0.25f);
      }
      else
        this.TryPlayMission();
    }

    /// <summary>
    /// Disables the request button and labels it as sent, posts the unmet access cards to cartel
    /// chat, and records the request for this stage.
    /// </summary>
    private void OnClickRequest(UIControl uiControl)
    {
      this.buttonRequest.DisableButton();
      this.buttonRequest.SetManagedText("MISSION_EntryRequirements_RequestSent");
      MenuMode_Chat.PostCartelRequestMessage(this.requestableCardList.ToArray(), this.missionData.UID());
      MonoSingletonAuto<MissionManager>.Instance.RecordEntryRequirementsRequest(this.missionData.UID(), this.stageIndex);
    }

    /// <summary>
    /// Skips the requirements by paying. After the VIP check, the cash-cap warning is shown once
    /// per cap value, then either the commodity purchase runs straight away or a dialog offers the
    /// stage's gold skip cost. A successful purchase continues in OnPurchaseEntryDelegate.
    /// </summary>
    private void OnClickSkip(UIControl uiControl)
    {
      if (!this.CanPlayVIPMission(this.requiredEntryVIP))
      {
        ModalVIPDialog.Invoke(false);
      }
      else
      {
        int cashCap = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
        bool flag1 = this.missionData.RewardsUnderCashCap(MonoSingletonAuto<ProfileManager>.Instance.Cash(), cashCap, this.stageIndex);
        IList<MissionRequirement> missionRequirementList = this.missionData.EntryRequirements(this.stageIndex);
        int costToSkipInGold = this.missionData.EntryRequirementsGoldCost(this.stageIndex);
        ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
        // Same cap rule as StartMission. cashFunc writes the shown flag before opening its dialog,
        // and the dialog's accept button leads to the purchase step.
        bool flag2 = flag1 | PlayerPrefsHelper.ReadBool("CashCapWarning_" + (object) cashCap, false);
        Func<bool> StartMissionDialog = (Func<bool>) (() =>
        {
          if (this.promptForRequiredCommodity)
            this.OnPurchaseEntryDelegate(false);
          else if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
          {
            modalDialog.SetActionHandler((System.Action<UIControl>) (x => MenuMode_Helpers.AttemptPurchaseWithGold(costToSkipInGold, new ServerDataManager.ServerResponseDel(this.OnPurchaseEntryDelegate))), true);
            modalDialog.SetCloseHandler((System.Action<UIControl>) null, true);
            modalDialog.InvokeDialogForHardCurrency(TextManager.Msg("JOBS_EntryReq_Title"), TextManager.Msg("JOBS_EntryReq_Body"), costToSkipInGold);
          }
          return true;
        });
        Func<bool> cashFunc = (Func<bool>) (() =>
        {
          PlayerPrefsHelper.WriteBool("CashCapWarning_" + (object) cashCap, true);
          if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
          {
            modalDialog.SetActionHandler((System.Action<UIControl>) (x => StartMissionDialog()), true);
            modalDialog.SetCloseHandler((System.Action<UIControl>) null, true);
            string title = TextManager.Msg("JOBS_CashCap_Title");
            string body = TextManager.Msg("JOBS_CashCap_Body");
            string button = TextManager.Msg("JOBS_CashCap_Button");
            modalDialog.InvokeDialogForText(title, body, button);
          }
          return true;
        });
        if (flag2)
          StartMissionDialog();
        else
          cashFunc();
      }
    }

    private void OnClickWeapons(UIControl uiControl)
    {
      MenuController.TransitionToMode(MenuController.MenuModes.weapon);
    }

    /// <summary>
    /// A completed purchase starts buying the missing cards. A cancelled one only dismisses the
    /// wait dialog.
    /// </summary>
    private void OnPurchaseEntryDelegate(bool purchaseCancelled)
    {
      if (!purchaseCancelled)
        MonoSingleton<MenuController>.Instance.StartCoroutine(this.PurchaseEntryRequirements_Async());
      else
        UIHelper.DismissServerWaitDialog();
    }

    /// <summary>
    /// For each unmet requirement that is not a commodity, buys the first purchase item listed for
    /// it if that item can be bought with gold, waiting for each reply. The first error stops
    /// everything and reports it. Requirements with no suitable item are skipped. When it finishes,
    /// it records the gold spent and starts the mission as skipped.
    /// </summary>
    private IEnumerator PurchaseEntryRequirements_Async()
    {
      UIHelper.ShowServerWaitDialog(-1f);
      ModalTopStripDialog.SuspendUpdate();
      bool responseComplete = false;
      bool responseError = false;
      IList<MissionRequirement> allRequirements = this.missionData.EntryRequirements(this.stageIndex);
      foreach (MissionRequirement missionRequirement in (IEnumerable<MissionRequirement>) allRequirements)
      {
        if (!missionRequirement.passed)
        {
          string friendlyID = missionRequirement.rawRequirement;
          if (!MonoSingletonAuto<ProfileManager>.Instance.GetIsCommodity(friendlyID))
          {
            List<PurchaseItem> purchaseItemsByCardId = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(missionRequirement.rawRequirement);
            if (purchaseItemsByCardId != null && purchaseItemsByCardId.Count > 0)
            {
              PurchaseItem purchaseItem = purchaseItemsByCardId[0];
              if (purchaseItem.CanBuyWithGold)
              {
                responseComplete = false;
                MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(purchaseItem.id, (ServerDataManager.ServerResponseDel) (purchaseItemErrorOccurred =>
                {
                  responseComplete = true;
                  responseError = purchaseItemErrorOccurred;
                }));
                while (!responseComplete)
                  yield return (object) null;
                if (responseError)
                {
                  UIHelper.DismissServerWaitDialog();
                  ModalTopStripDialog.ResumeUpdate();
                  ServerErrorHandler.ProcessServerError();
                  yield break;
                }
              }
            }
          }
        }
      }
      UIHelper.DismissServerWaitDialog();
      ModalTopStripDialog.ResumeUpdate();
      int costToSkipInGold = this.missionData.EntryRequirementsGoldCost(this.stageIndex);
      MonoSingletonAuto<AnalyticsDataManager>.Instance.SpendGold(costToSkipInGold);
      this.parentObject.StartMission(this.stageIndex, costToSkipInGold, true);
    }

    /// <summary>
    /// Claims the stage rewards. Cards are snapshotted before the request, and new cards are
    /// gathered only after it succeeds. They are recorded for analytics and shown in the reward
    /// dialog, which calls OnClaimedRewards when it closes.
    /// </summary>
    private void OnClickClaimRewards(UIControl uiControl)
    {
      UIHelper.ShowServerWaitDialog(-1f);
      MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
      RewardCardHelper rewardsHelper = new RewardCardHelper();
      this.missionData.ClosePendingRewards(this.stageIndex, (ServerDataManager.ServerResponseDel) (error =>
      {
        UIHelper.DismissServerWaitDialog();
        if (error)
          ServerErrorHandler.ProcessServerError();
        else
        {
          // For one specific mission UID, compared in upper case, the job list mode is told to
          // refresh its list as well.
          if (missionData.UID().ToUpper() == "3398998A")
          {
            var mmjlv2 = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.jobListV2) as MenuMode_JobList_v2;
            mmjlv2.ForceListRefresh();
          }
          List<MetaCard> newCards = rewardsHelper.GatherRewards();
          MenuMode_Helpers.RecordAnalyticsForCardReward(newCards, "mission_raid", missionData.UID());
          ModalCardRewardDialog modalDialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
          if (!((UnityEngine.Object) modalDialog != (UnityEngine.Object) null) || !modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            return;
          modalDialog.InvokeDialog_Mission(this.missionData, this.stageIndex, newCards, new System.Action(this.OnClaimedRewards));
        }
      }));
    }

    /// <summary>
    /// A pending weapon level-up animation takes priority. Otherwise the page is rebuilt, which now
    /// shows the requirements instead of the claim section.
    /// </summary>
    private void OnClaimedRewards()
    {
      if (MenuMode_WeaponUpAnimation.weaponType != string.Empty)
        MenuController.TransitionToMode(MenuController.MenuModes.weaponUpAnimation);
      else
        this.Populate(this.missionData, this.stageIndex);
    }

    private void OnClickRequestHelp(UIControl uiControl)
    {
      this.parentObject.RequestHelp(this.stageIndex);
    }

    /// <summary>
    /// Base for requirement rows. It holds the row's instantiated prefab, and its CleanUp does
    /// nothing unless a row overrides it.
    /// </summary>
    public class UIRequirementItemBase : UnityEngine.Object
    {
      protected GameObject goObject;

      public virtual void Bind(GameObject goParent)
      {
        this.goObject = goParent;
      }

      public virtual void CleanUp()
      {
      }
    }

    public sealed class UIRequirementItem_Card : MenuMode_Jobs.PageMission.UIRequirementItemBase
    {
      private XUICard card = new XUICard();

      /// <summary>
      /// Instantiates the card-row prefab, binds it, and returns the object for the caller to add
      /// to the requirements stack panel.
      /// </summary>
      public GameObject CreateAndBind()
      {
        this.goObject = UnityEngine.Object.Instantiate((UnityEngine.Object) MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMissionEntryCardItem) as GameObject;
        this.Bind(this.goObject);
        return this.goObject;
      }

      public override void Bind(GameObject goParent)
      {
        base.Bind(goParent);
        this.card.Bind(Helper.FindInChildren(this.goObject, "UI Small Reward Card"), true);
        this.card.EnabledPreviewOnClick();
      }

      /// <summary>
      /// Weapon base part cards show a jigsaw requirement. The piece count is taken from the number
      /// after ':' when it parses. Example: "id:3" shows 3 pieces. The card is tinted green if
      /// owned and red if not.
      /// </summary>
      public void Populate(string friendlyID, bool owned)
      {
        MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.DummyCardFromFriendlyID(friendlyID);
        if (metaCard.CardType() == typeof (WeaponBasePartCard))
        {
          this.card.SetJigsawRequirement(true);
          string[] strArray = friendlyID.Split(':');
          int result;
          if (strArray.Length >= 2 && int.TryParse(strArray[1], out result))
            this.card.OverrideJigsawPieces(result);
        }
        this.card.Populate(friendlyID);
        this.card.SetCardColour(owned ? Color.green : Color.red);
      }

      public override void CleanUp()
      {
        base.CleanUp();
        this.card.CleanUp();
      }
    }

    public sealed class UIRequirementItem_Level : MenuMode_Jobs.PageMission.UIRequirementItemBase
    {
      private UIImage uiImageLevelBar;
      private UITextBlock uiTextBlockLevel;

      public GameObject CreateAndBind()
      {
        this.goObject = UnityEngine.Object.Instantiate((UnityEngine.Object) MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMissionEntryLevelItem) as GameObject;
        this.Bind(this.goObject);
        return this.goObject;
      }

      public override void Bind(GameObject goParent)
      {
        base.Bind(goParent);
        this.uiImageLevelBar = Helper.FindInChildren<UIImage>(this.goObject, "Image: LevelBar");
        this.uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Level");
      }

      /// <summary>
      /// Shows the level number, with the bar tinted by the rank colour for that level.
      /// </summary>
      public void Populate(int level)
      {
        int rank = MenuMode_Helpers.GetRank(level);
        this.uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank);
        this.uiTextBlockLevel.Text = level.ToString();
      }
    }

    public sealed class UIRequirementItem_None : MenuMode_Jobs.PageMission.UIRequirementItemBase
    {
      public GameObject CreateAndBind()
      {
        this.goObject = UnityEngine.Object.Instantiate((UnityEngine.Object) MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMissionEntryNoneItem) as GameObject;
        this.Bind(this.goObject);
        return this.goObject;
      }
    }

    public sealed class UIRequirementItem_VIP : MenuMode_Jobs.PageMission.UIRequirementItemBase
    {
      private UIImage uiImageVIPLevel;

      public GameObject CreateAndBind()
      {
        this.goObject = UnityEngine.Object.Instantiate((UnityEngine.Object) MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMissionEntryVIPItem) as GameObject;
        this.Bind(this.goObject);
        return this.goObject;
      }

      public override void Bind(GameObject goParent)
      {
        base.Bind(goParent);
        this.uiImageVIPLevel = Helper.FindInChildren<UIImage>(this.goObject, "Image: VIP Level");
      }

      /// <summary>
      /// A level of 0 or below keeps the prefab's default badge.
      /// </summary>
      public void Populate(int viplevel)
      {
        if (viplevel <= 0)
          return;
        this.uiImageVIPLevel.AtlasSprite = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel(viplevel).badgeSprite;
      }
    }

    /// <summary>
    /// Row showing how full a limited-places mission is, as a 0 to 100 bar and percentage text.
    /// </summary>
    private sealed class UILimitedPlacesItem
    {
      private XUIProgressBar progress = new XUIProgressBar();
      private GameObject goObject;
      private UITextBlock uiTextBlockPercentage;

      public GameObject CreateAndBind()
      {
        this.goObject = UnityEngine.Object.Instantiate((UnityEngine.Object) MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMissionEntryPlacesItem) as GameObject;
        this.Bind(this.goObject);
        return this.goObject;
      }

      public void Bind(GameObject goParent)
      {
        this.goObject = goParent;
        this.uiTextBlockPercentage = Helper.FindInChildren<UITextBlock>(this.goObject, "TextBlock: Percentage");
        this.progress.Bind(Helper.FindInChildren<UIElement>(this.goObject, "Progress"));
        this.progress.SetRange(0.0f, 100f);
        this.progress.SetValues(0.0f, 100f);
      }

      public void Populate(MissionData missionData)
      {
        // Integer percentage, truncated. Example: 30 of 120 places gives 3000 / 120 = 25, shown as
        // "25% Full". A capacity of 0 would throw DivideByZeroException.
        int num = missionData.placesTaken * 100 / missionData.totalPlacesAvailable;
        this.uiTextBlockPercentage.Text = string.Format("{0}% Full", (object) num);
        this.progress.SetValue((float) num);
      }

      public void Update()
      {
        this.progress.Update();
      }
    }
  }
}
