/*
 * Drives a cartel details screen: it shows one cartel's header (icon, name, trophies, member
 * count, access type, entry limit, motto), lists its members sorted by trophies, and offers join,
 * request-to-join or leave through one action button. Bind must run first to find the child
 * controls. PrePopulate hides everything and covers the member list with an opaque shutter.
 * Populate or Populate_Async then fills the view, and Update fades the details in and the shutter
 * out. The nested MemberPanel builds each member row and its popup menu of rank changes, and after
 * a rank change it refetches the cartel and calls back into the parent to rebuild both the details
 * and the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CartelViewUI
{
    /// <summary>
    /// PlayerPrefs key holding the cartel ID of the last invite-only join request sent.
    /// PopulateWithCartelDetails compares it with the viewed cartel so the request button stays
    /// disabled for that cartel, even in later sessions, until a request to another cartel
    /// overwrites it.
    /// </summary>
    private static readonly string playerPrefLastJoinRequestID = "UI_Cartel_LastJoinRequestID";
    private XUIButton buttonAction = new XUIButton();
    private XUIButton buttonSettings = new XUIButton();
    private GameObject goSectionMinLevel;
    private GameObject goSectionMinTrophy;
    private UIImage uiImageClan;
    private UIImage uiImageClanOverlay;
    private UIImage uiImageClanLeague;
    private UIImage uiImageClanMinLevel;
    private UIImage uiImageClanMinTrophy;
    private UIImage uiImageClanTrophies;
    private UISystemText uiSystemTextName;
    private UISystemText uiSystemTextMotto;
    private UITextBlock uiTextBlockTrophies;
    private UITextBlock uiTextBlockMembers;
    private UITextBlock uiTextBlockAccessibility;
    private UITextBlock uiTextBlockRequiredLevel;
    private UITextBlock uiTextBlockRequiredTrophy;
    private UIBorder uiBorderMembersShutter;
    private UIStackPanel uiStackPanel;
    private List<MemberPanel> memberPanels = new List<MemberPanel>();
    /// <summary>
    /// Set while Populate_Async is running; CleanUp clears it, and the member coroutine checks it
    /// before each row so it stops adding rows to a view that is being torn down.
    /// </summary>
    private bool asyncPopulateActive;
    /// <summary>
    /// Seconds since the VIP display last flipped; Update resets it to zero each time it passes 5.
    /// </summary>
    private float toggleTimer;
    /// <summary>
    /// Current VIP display state pushed to every member panel, flipped by Update every 5 seconds.
    /// </summary>
    private bool toggleVip;
    /// <summary>
    /// True while Update is raising the alpha of the header texts and images towards 1.
    /// </summary>
    private bool fadeInDetails;
    /// <summary>
    /// True while Update is lowering the alpha of the members shutter towards 0, revealing the
    /// member list under it.
    /// </summary>
    private bool fadeInMembers;
    /// <summary>
    /// Cartel ID captured in OnLeaveCartel before the leave request, so the response handler can
    /// report it to analytics; empty when the profile had no valid cartel.
    /// </summary>
    private string lastCartelId = string.Empty;

    /// <summary>
    /// Looks up every child control by its scene name under goParent and wires both buttons to
    /// their click handlers. The uiButtonAction parameter is not read; the action button is found
    /// by name instead. Must run before any other method, since all of them use the fields set
    /// here.
    /// </summary>
    public void Bind(GameObject goParent, UIButton uiButtonAction)
    {
        this.buttonAction.Bind(goParent.FindInChildren<UIButton>("Button: Action"), new Action<UIControl>(this.OnClickAction), XUIButton.StateType.AnimateBorderColours);
        this.buttonAction.InstallEventHandlers();
        this.buttonSettings.Bind(goParent.FindInChildren<UIButton>("Button: Settings"), new Action<UIControl>(this.OnClickSettings), XUIButton.StateType.AnimateBorderColours);
        this.buttonSettings.InstallEventHandlers();
        this.uiImageClan = goParent.FindInChildren<UIImage>("Image: Clan");
        this.uiImageClanOverlay = goParent.FindInChildren<UIImage>("Image: Clan Overlay");
        this.uiImageClanLeague = goParent.FindInChildren<UIImage>("Image: Clan League");
        this.uiImageClanMinLevel = goParent.FindInChildren<UIImage>("Image: Clan Min Level");
        this.uiImageClanMinTrophy = goParent.FindInChildren<UIImage>("Image: Clan Min Trophy");
        this.uiImageClanTrophies = goParent.FindInChildren<UIImage>("Image: Clan Trophies Icon");
        this.uiSystemTextName = goParent.FindInChildren<UISystemText>("SystemText: Clan Name");
        this.uiSystemTextMotto = goParent.FindInChildren<UISystemText>("SystemText: Motto");
        this.uiTextBlockTrophies = goParent.FindInChildren<UITextBlock>("TextBlock: Clan Trophies");
        this.uiTextBlockMembers = goParent.FindInChildren<UITextBlock>("TextBlock: Clan Members");
        this.uiTextBlockAccessibility = goParent.FindInChildren<UITextBlock>("TextBlock: Clan Type");
        this.uiTextBlockRequiredLevel = goParent.FindInChildren<UITextBlock>("TextBlock: Clan Min Level");
        this.uiTextBlockRequiredTrophy = goParent.FindInChildren<UITextBlock>("TextBlock: Clan Min Trophy");
        this.uiBorderMembersShutter = goParent.FindInChildren<UIBorder>("Border:MembersShutter");
        this.uiStackPanel = goParent.FindInChildren<UIStackPanel>("StackPanel");
        this.goSectionMinLevel = goParent.FindInChildren("Grid: Min Level");
        this.goSectionMinTrophy = goParent.FindInChildren("Grid: Min Trophy");
        // Only one entry-limit row is shown: the trophy row when the game limits entry by
        // trophies, otherwise the level row. OnClickAction uses the same flag to choose which
        // refusal dialog to show.
        bool useTrophyEntryConditions = MetaConstsManager.metaConsts.cartelLimitEntryByTrophy;
        this.goSectionMinLevel.SetActive(!useTrophyEntryConditions);
        this.goSectionMinTrophy.SetActive(useTrophyEntryConditions);
    }

    /// <summary>
    /// Resets the view before data arrives: clears the header, then sets the shutter fully opaque
    /// so the member list stays hidden until a later populate starts the fade. With
    /// showCartelDetails set, the header is filled at once from the cartel data already held.
    /// </summary>
    public void PrePopulate(bool showCartelDetails)
    {
        this.ClearCartelDetails();
        this.uiBorderMembersShutter.Colour = this.SetAlpha(this.uiBorderMembersShutter.Colour, 1.0f);
        if (showCartelDetails)
        {
            this.PopulateMinimalCartelDetails();
        }
    }

    /// <summary>
    /// Fills the header and all member rows in one frame, then points the tutorial arrow at the
    /// action button if the join tutorial wants it. The VIP toggle is reset so every new list
    /// starts on the non-VIP state with a full 5 seconds before the first flip.
    /// </summary>
    public void Populate()
    {
      PopulateWithCartelDetails();
      PopulateWithCartelMembers();
      if (UITutorialArrowHelpers.GetFocusOn_CartelView_Join())
      {
        UITutorialArrow.Track(this.buttonAction.GetUIButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
      }
      this.toggleTimer = 0.0f;
      this.toggleVip = false;
    }
      
    /// <summary>
    /// Coroutine form of Populate: the header is filled at once, then member rows are built one per
    /// frame by a nested coroutine run on the MenuController singleton. The tutorial arrow is only
    /// placed after all rows exist. The flag is cleared on exit so later CleanUp calls see no
    /// running population.
    /// </summary>
    public IEnumerator Populate_Async()
    {
        this.asyncPopulateActive = true;
        this.PopulateWithCartelDetails();
        yield return MonoSingleton<MenuController>.Instance.StartCoroutine(this.PopulateWithCartelMembers_Async());
        if (UITutorialArrowHelpers.GetFocusOn_CartelView_Join())
        {
          UITutorialArrow.Track(this.buttonAction.GetUIButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
        }
        this.asyncPopulateActive = false;
    }

    /// <summary>
    /// Must be called each frame. It flips the VIP display on all member panels every 5 seconds and
    /// advances the two fades.
    /// </summary>
    public void Update()
    {
        this.toggleTimer += Time.deltaTime;
        // Example: at 60 frames a second deltaTime is about 0.0167, so the timer passes 5.0 after
        // roughly 300 frames; it is then reset to 0 rather than reduced by 5, so any overshoot is
        // dropped.
        if (this.toggleTimer > 5.0f)
        {
            this.toggleTimer = 0.0f;
            this.toggleVip = !this.toggleVip;
            foreach (MemberPanel memberPanel in this.memberPanels)
            {
                memberPanel.ToggleRespectVIP(this.toggleVip);
            }
        }
        if (this.fadeInDetails == true)
        {
            // The fade reads its current alpha only from the name text and writes the same value
            // to every header element, so all of them stay in step. Example: with a fade duration
            // of 0.5 seconds and deltaTime 0.0167, alpha rises by about 0.033 a frame and reaches
            // 1 after about 30 frames.
            float newAlpha = this.uiSystemTextName.FontColour.a + (Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration);
            // Clamped to 1 and the fade flag cleared, so the fade ends on exactly opaque and stops
            // running.
            if (newAlpha >= 1.0f)
            {
                newAlpha = 1.0f;
                this.fadeInDetails = false;
            }
            this.uiSystemTextName.FontColour = this.SetAlpha(this.uiSystemTextName.FontColour, newAlpha);
            this.uiTextBlockTrophies.FontColour = this.SetAlpha(this.uiTextBlockTrophies.FontColour, newAlpha);
            this.uiTextBlockMembers.FontColour = this.SetAlpha(this.uiTextBlockMembers.FontColour, newAlpha);
            this.uiTextBlockAccessibility.FontColour = this.SetAlpha(this.uiTextBlockAccessibility.FontColour, newAlpha);
            this.uiTextBlockRequiredLevel.FontColour = this.SetAlpha(this.uiTextBlockRequiredLevel.FontColour, newAlpha);
            this.uiTextBlockRequiredTrophy.FontColour = this.SetAlpha(this.uiTextBlockRequiredTrophy.FontColour, newAlpha);
            this.uiSystemTextMotto.FontColour = this.SetAlpha(this.uiSystemTextMotto.FontColour, newAlpha);
            this.uiImageClan.TintColour = this.SetAlpha(this.uiImageClan.TintColour, newAlpha);
            this.uiImageClanOverlay.TintColour = this.SetAlpha(this.uiImageClanOverlay.TintColour, newAlpha);
            this.uiImageClanLeague.TintColour = this.SetAlpha(this.uiImageClanLeague.TintColour, newAlpha);
            this.uiImageClanMinLevel.TintColour = this.SetAlpha(this.uiImageClanMinLevel.TintColour, newAlpha);
            this.uiImageClanMinTrophy.TintColour = this.SetAlpha(this.uiImageClanMinTrophy.TintColour, newAlpha);
            this.uiImageClanTrophies.TintColour = this.SetAlpha(this.uiImageClanTrophies.TintColour, newAlpha);
        }
        if (this.fadeInMembers == true)
        {
            // The shutter fades the opposite way, from the alpha 1 set in PrePopulate down to 0,
            // at the same rate as the header fade.
            float newAlpha = this.uiBorderMembersShutter.Colour.a - (Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration);
            if (newAlpha <= 0.0f)
            {
                newAlpha = 0.0f;
                this.fadeInMembers = false;
            }
            this.uiBorderMembersShutter.Colour = this.SetAlpha(this.uiBorderMembersShutter.Colour, newAlpha);
        }
    }

    public void OnLoseFocus()
    {}

    /// <summary>
    /// Color is a struct, so this builds a copy with only alpha replaced; callers must assign the
    /// result back to the control's colour property for it to take effect.
    /// </summary>
    protected Color SetAlpha(Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// Makes every header text and image fully transparent and hides both buttons, so a stale or
    /// half-filled header never shows. It also stops any running header fade, otherwise Update
    /// would keep raising the alpha of cleared elements.
    /// </summary>
    public void ClearCartelDetails()
    {
        this.uiSystemTextName.FontColour = this.SetAlpha(this.uiSystemTextName.FontColour, 0.0f);
        this.uiTextBlockTrophies.FontColour = this.SetAlpha(this.uiTextBlockTrophies.FontColour, 0.0f);
        this.uiTextBlockMembers.FontColour = this.SetAlpha(this.uiTextBlockMembers.FontColour, 0.0f);
        this.uiTextBlockAccessibility.FontColour = this.SetAlpha(this.uiTextBlockAccessibility.FontColour, 0.0f);
        this.uiTextBlockRequiredLevel.FontColour = this.SetAlpha(this.uiTextBlockRequiredLevel.FontColour, 0.0f);
        this.uiTextBlockRequiredTrophy.FontColour = this.SetAlpha(this.uiTextBlockRequiredTrophy.FontColour, 0.0f);
        this.uiSystemTextMotto.FontColour = this.SetAlpha(this.uiSystemTextMotto.FontColour, 0.0f);
        this.uiImageClan.TintColour = this.SetAlpha(this.uiImageClan.TintColour, 0.0f);
        this.uiImageClanOverlay.TintColour = this.SetAlpha(this.uiImageClanOverlay.TintColour, 0.0f);
        this.uiImageClanLeague.TintColour = this.SetAlpha(this.uiImageClanLeague.TintColour, 0.0f);
        this.uiImageClanMinLevel.TintColour = this.SetAlpha(this.uiImageClanMinLevel.TintColour, 0.0f);
        this.uiImageClanMinTrophy.TintColour = this.SetAlpha(this.uiImageClanMinTrophy.TintColour, 0.0f);
        this.uiImageClanTrophies.TintColour = this.SetAlpha(this.uiImageClanTrophies.TintColour, 0.0f);
        this.fadeInDetails = false;
        this.buttonAction.SetActive(false);
        this.buttonSettings.SetActive(false);
    }

    /// <summary>
    /// Fills the header from the cartel data held by ProfileManager and starts the header fade.
    /// With no cartel data it does nothing, leaving whatever ClearCartelDetails set. It does not
    /// touch the buttons; PopulateWithCartelDetails sets those.
    /// </summary>
    public void PopulateMinimalCartelDetails()
    {
        if (MonoSingletonAuto<ProfileManager>.Instance.CartelData != null)
        {
            this.uiImageClan.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(MonoSingletonAuto<ProfileManager>.Instance.CartelData.Icon);
            // The overlay image is visible only while the cartel's HaloCartel time is still in the
            // future.
            this.uiImageClanOverlay.Visibility = MonoSingletonAuto<ProfileManager>.Instance.CartelData.HaloCartel.IsInTheFuture() ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            this.uiSystemTextName.Text = (string)MonoSingletonAuto<ProfileManager>.Instance.CartelData.Name;
            this.uiTextBlockTrophies.Text = string.Format("{0}", MonoSingletonAuto<ProfileManager>.Instance.CartelData.Trophies);
            // The localized template has its <VALUE> and <MAX> placeholders replaced. Example: a
            // template "<VALUE>/<MAX>" with 12 members and a maximum of 50 gives "12/50".
            this.uiTextBlockMembers.Text = TextManager.Msg("CARTEL_Details_Members").Replace("<VALUE>", MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers.ToString()).Replace("<MAX>", MetaConstsManager.metaConsts.cartelMaxMembers.ToString());
            this.uiTextBlockAccessibility.TextManagerMessage = MenuMode_Helpers.GetCartelAccessibilityAsManagedText(MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access);
            this.uiTextBlockRequiredLevel.Text = string.Format("{0}", MonoSingletonAuto<ProfileManager>.Instance.CartelData.MinLevel);
            this.uiTextBlockRequiredTrophy.Text = string.Format("{0}", MonoSingletonAuto<ProfileManager>.Instance.CartelData.MinTrophies);
            this.uiSystemTextMotto.Text = (string)MonoSingletonAuto<ProfileManager>.Instance.CartelData.Motto;
            this.uiImageClanLeague.AtlasSprite = MenuMode_Helpers.GetCartelLeagueIconFromIndex_Large(MonoSingletonAuto<ProfileManager>.Instance.CartelData.IconLeagueCartel);
            // A negative league icon index hides the league image; the sprite is still assigned
            // above.
            this.uiImageClanLeague.Visibility = MonoSingletonAuto<ProfileManager>.Instance.CartelData.IconLeagueCartel >= 0 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            // The min-level icon is tinted by the rank colour for the cartel's minimum level, and
            // its alpha is then forced to 0 on the next line so it fades in together with the rest
            // of the header instead of appearing at once.
            this.uiImageClanMinLevel.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(MonoSingletonAuto<ProfileManager>.Instance.CartelData.MinLevel));
            this.uiImageClanMinLevel.TintColour = this.SetAlpha(this.uiImageClanMinLevel.TintColour, 0.0f);
            this.fadeInDetails = true;
        }
    }

    /// <summary>
    /// Fills the header and then sets up the two buttons according to whether the viewed cartel is
    /// the player's own.
    /// </summary>
    public void PopulateWithCartelDetails()
    {
        this.PopulateMinimalCartelDetails();

        // Viewing the player's own cartel: the action button becomes Leave, and Settings appears
        // if the player's rank is allowed any of the three options read from the permit table at
        // indexes 8, 7 and 6. A rank other than Elder, Leader or Member leaves all three false, so
        // Settings stays hidden.
        if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID)
        {
            bool showSettings = false;
            bool canVIPTopUpFunds = false;
            bool canVIPPromote = false;
            switch (MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank)
            {
                case MetaCartelRank.Elder:
                    showSettings = MetaConstsManager.metaConsts.cartelElderPermit[8];
                    canVIPTopUpFunds = MetaConstsManager.metaConsts.cartelElderPermit[7];
                    canVIPPromote = MetaConstsManager.metaConsts.cartelElderPermit[6];
                    break;
                case MetaCartelRank.Leader:
                    showSettings = MetaConstsManager.metaConsts.cartelLeaderPermit[8];
                    canVIPTopUpFunds = MetaConstsManager.metaConsts.cartelLeaderPermit[7];
                    canVIPPromote = MetaConstsManager.metaConsts.cartelLeaderPermit[6];
                    break;
                case MetaCartelRank.Member:
                    showSettings = MetaConstsManager.metaConsts.cartelMemberPermit[8];
                    canVIPTopUpFunds = MetaConstsManager.metaConsts.cartelMemberPermit[7];
                    canVIPPromote = MetaConstsManager.metaConsts.cartelMemberPermit[6];
                    break;
            }
            this.buttonSettings.SetActive(showSettings || canVIPTopUpFunds || canVIPPromote);
            this.buttonAction.SetText(TextManager.Msg("CARTEL_Details_LeaveButton"));
            this.buttonAction.EnableButton();
            this.buttonAction.SetActive(true);
        }
        else
        {
            this.buttonSettings.SetActive(false);
            // Viewing another cartel: Settings is always hidden, and the action button offers join
            // or request-to-join.
            if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access == MetaCartel.Accessibility.InviteOnly)
            {
                this.buttonAction.SetText(TextManager.Msg("CARTEL_Details_RequestJoinButton"));
                // The request button is enabled only if the player is in no cartel and the last
                // stored request was not for this cartel. Example: after requesting to join cartel
                // X the key holds X's ID, so returning to X shows a disabled button, while cartel
                // Y still shows an enabled one.
                bool enableButtonIfInviteOnly = !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() && (PlayerPrefs.GetString(CartelViewUI.playerPrefLastJoinRequestID, string.Empty) != MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID.ToString());
                this.buttonAction.EnableButton(enableButtonIfInviteOnly);
            }
            else
            {
                this.buttonAction.SetText(TextManager.Msg("CARTEL_Details_JoinButton"));
                // Open cartels can be joined only by a player who is in no cartel.
                this.buttonAction.EnableButton(!MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid());
            }
            this.buttonAction.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds the member list in one frame: old rows are destroyed, the held member list is
    /// copied and sorted, and one panel is created per member, numbered from 1. The shutter fade
    /// then starts.
    /// </summary>
    public void PopulateWithCartelMembers()
    {
        this.ClearCartelMembers();
        // Sorting a copy leaves ProfileManager's own list in its original order.
        List<MetaCartelMember> displayList = new List<MetaCartelMember>(MonoSingletonAuto<ProfileManager>.Instance.CartelMembers);
        MetaID playerProfileID = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
        displayList.Sort(delegate(MetaCartelMember memberA, MetaCartelMember memberB)
        {
            // Sorts by trophies, highest first, because B is compared with A. The player's own
            // entry uses the live trophy count from ProfileManager instead of the stored member
            // value. Example: A with 100 trophies and B with 250 gives 250.CompareTo(100) > 0, so
            // B comes first and is numbered "1.". The float cast makes both sides of each
            // conditional float.
            return (memberB.ProfileID == playerProfileID ? (float)MonoSingletonAuto<ProfileManager>.Instance.Trophies() : memberB.Trophies).CompareTo(memberA.ProfileID == playerProfileID ? MonoSingletonAuto<ProfileManager>.Instance.Trophies() : memberA.Trophies);
        });
        // The panel list is emptied here without calling CleanUp on its panels; their scene
        // objects were already destroyed by ClearCartelMembers above.
        this.memberPanels.Clear();
        for (int memberIndex = 0; memberIndex < displayList.Count; memberIndex++)
        {
            MemberPanel memberPanel = MemberPanel.Create(this, this.uiStackPanel, displayList[memberIndex], memberIndex + 1);
            this.memberPanels.Add(memberPanel);
        }
        this.fadeInMembers = true;
    }

    /// <summary>
    /// Same ordering and numbering as PopulateWithCartelMembers, but it builds one row per frame.
    /// The shutter fade only starts once every row exists.
    /// </summary>
    public IEnumerator PopulateWithCartelMembers_Async()
    {
        this.ClearCartelMembers();
        List<MetaCartelMember> displayList = new List<MetaCartelMember>(MonoSingletonAuto<ProfileManager>.Instance.CartelMembers);
        MetaID playerProfileID = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
        displayList.Sort(delegate(MetaCartelMember memberA, MetaCartelMember memberB)
        {
            return (memberB.ProfileID == playerProfileID ? (float)MonoSingletonAuto<ProfileManager>.Instance.Trophies() : memberB.Trophies).CompareTo(memberA.ProfileID == playerProfileID ? MonoSingletonAuto<ProfileManager>.Instance.Trophies() : memberA.Trophies);
        });
        this.memberPanels.Clear();
        for (int memberIndex = 0; memberIndex < displayList.Count; memberIndex++)
        {
            // Checked before each row, so CleanUp during population stops further rows from being
            // created. It also skips the shutter fade, because the method returns before reaching
            // it.
            if (this.asyncPopulateActive == false)
            {
                yield break;
            }
            MemberPanel memberPanel = MemberPanel.Create(this, this.uiStackPanel, displayList[memberIndex], memberIndex + 1);
            this.memberPanels.Add(memberPanel);
            yield return Core.WaitForEndOfFrame;
        }
        this.fadeInMembers = true;
    }

    /// <summary>
    /// Tears down the view: the header is hidden, any running member coroutine is told to stop,
    /// each panel cleans itself up, and the panel list is emptied. Finally the stack panel's
    /// remaining children are destroyed.
    /// </summary>
    public void CleanUp()
    {
        this.ClearCartelDetails();
        this.asyncPopulateActive = false;
        foreach (MemberPanel memberPanel in this.memberPanels)
        {
            memberPanel.CleanUp();
        }
        this.memberPanels.Clear();
        this.ClearCartelMembers();
    }

    /// <summary>
    /// Returns both buttons to their state from before Bind wired them.
    /// </summary>
    public void Shutdown()
    {
        this.buttonAction.RestoreToOriginal();
        this.buttonSettings.RestoreToOriginal();
    }

    /// <summary>
    /// Destroys every child under the stack panel, whether or not it was created as a member row,
    /// then forces a layout update so the panel does not keep stale layout after its children are
    /// removed.
    /// </summary>
    private void ClearCartelMembers()
    {
        List<GameObject> childList = Helper.FetchChildList(this.uiStackPanel.transform);
        foreach (GameObject childGameObject in childList)
        {
            UIElement childElement = childGameObject.GetComponent<UIElement>();
            this.uiStackPanel.DestroyChild(childElement);
        }
        this.uiStackPanel.ForceUpdate();
    }

    /// <summary>
    /// Leave response. On success it closes the wait dialog, returns to the main menu, reports that
    /// the cartel changed with no follow-up callback, and sends analytics with the ID captured in
    /// OnLeaveCartel. On error only the shared server error handler runs.
    /// </summary>
    private void OnServerResponseRequestLeaveCartel(bool errorOccurred)
    {
        if (errorOccurred == false)
        {
            UIHelper.DismissServerWaitDialog();
            MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
            CartelHelpers.OnCartelChanged(null);
            MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerLeavesCartel(this.lastCartelId);
        }
        else
        {
            ServerErrorHandler.ProcessServerError();
        }
    }

    /// <summary>
    /// Join response for an open cartel. On success the menu change is passed as a callback to
    /// CartelHelpers.OnCartelChanged, and that callback runs it. The achievement, analytics and
    /// offer trigger run straight away.
    /// </summary>
    private void OnServerResponseRequestJoinCartel(bool errorOccurred)
    {
        if (errorOccurred == false)
        {
            UIHelper.DismissServerWaitDialog();
            CartelHelpers.OnCartelChanged(delegate
            {
                // The mode stack is reset and the chat mode's default tab set to Cartel before the
                // transition, so chat opens on the cartel tab.
                MenuController.ResetModeStack();
                (MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.chat) as MenuMode_Chat).SetDefaultTab(MenuMode_Chat.ActiveTab.Cartel);
                MenuController.TransitionToMode(MenuController.MenuModes.chat);
            });
            MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementJoinACartel");
            MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerJoinsCartel(string.Empty, string.Empty, MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID.ToString(), true);
            MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_JoinCartel);
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }

    /// <summary>
    /// Request-to-join response. On success it shows a notice dialog when one can be found. It
    /// stores this cartel's ID under the PlayerPrefs key and disables the button at once, matching
    /// what PopulateWithCartelDetails would now compute.
    /// </summary>
    private void OnServerResponseRequestJoinInviteOnlyCartel(bool errorOccurred)
    {
        if (errorOccurred == false)
        {
            UIHelper.DismissServerWaitDialog();
            ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
            if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                modalDialog.SetActionHandler(null, true);
                modalDialog.SetCloseHandler(null, true);
                modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_JoinInviteOnly_Title"), TextManager.Msg("CARTEL_JoinInviteOnly_Message"), TextManager.Msg("CARTEL_JoinInviteOnly_ButtonText"));
            }
            PlayerPrefs.SetString(CartelViewUI.playerPrefLastJoinRequestID, MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID.ToString());
            this.buttonAction.EnableButton(false);
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }

    /// <summary>
    /// Action handler of the leave confirmation dialog. The leave request is refused with a notice
    /// while the jobCards mode is in the menu history.
    /// </summary>
    private void OnLeaveCartel(UIControl uiControl)
    {
        if (MenuController.GetHasPreviousMode(MenuController.MenuModes.jobCards) == false)
        {
            UIHelper.ShowServerWaitDialog(-1.0f);
            // Captured before the request is sent so the response handler can report the cartel
            // that was left.
            this.lastCartelId = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() ? MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.ToString() : string.Empty;
            MonoSingletonAuto<ProfileManager>.Instance.RequestLeaveCartel(new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestLeaveCartel));
        }
        else
        {
            ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
            if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                modalDialog.SetActionHandler(null, true);
                modalDialog.SetCloseHandler(null, true);
                modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_LeaveBlockedAsInMission_Title"), TextManager.Msg("CARTEL_LeaveBlockedAsInMission_Message"), TextManager.Msg("CARTEL_LeaveBlockedAsInMission_ButtonText"));
            }
        }
    }

    /// <summary>
    /// Single handler for the action button, whose meaning PopulateWithCartelDetails set. For the
    /// player's own cartel it asks for leave confirmation. For a player in no cartel it checks, in
    /// order, mansion ownership, the entry criteria, free space, and that jobCards is not in the
    /// menu history, and shows a notice dialog at the first check that fails. A player who is in
    /// another cartel gets no response here.
    /// </summary>
    private void OnClickAction(UIControl uiControl)
    {
      // Any click ends the join tutorial, so the arrow guidance is cleared even if the join is
      // then refused.
      if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.CartelMansionBuilt_Join)
      {
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
      }
        if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID)
        {
            ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
            if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                // Leaving happens only after confirmation: OnLeaveCartel is the dialog's action
                // handler and closing does nothing.
                modalDialog.SetActionHandler(new Action<UIControl>(this.OnLeaveCartel), true);
                modalDialog.SetCloseHandler(null, true);
                modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_LeavePrompt_Title"), TextManager.Msg("CARTEL_LeavePrompt_Message"), TextManager.Msg("CARTEL_LeavePrompt_ButtonText"));
            }
        }
        else if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() == false)
        {
            // Joining requires at least one owned "blueprintCartelMansion".
            if (PlayerMapManager.GetNumberOwned("blueprintCartelMansion") > 0)
            {
                if (CartelHelpers.CheckCartelJoinCriteria(PlayerPromotionData.GetLevel(), MonoSingletonAuto<ProfileManager>.Instance.Trophies(), MonoSingletonAuto<ProfileManager>.Instance.CartelData))
                {
                    // Full when NumMembers reaches cartelMaxMembers. Example: with a maximum of
                    // 50, a cartel with 49 members can still be joined and one with 50 cannot.
                    if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers < MetaConstsManager.metaConsts.cartelMaxMembers)
                    {
                        if (MenuController.GetHasPreviousMode(MenuController.MenuModes.jobCards) == false)
                        {
                            UIHelper.ShowServerWaitDialog(-1.0f);
                            // The wait dialog is shown before branching on access type. Open
                            // cartels are joined directly; invite-only cartels get a join request,
                            // which is logged to analytics first.
                            if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access == MetaCartel.Accessibility.AnyoneCanJoin)
                            {
                                Fabric.EventManager.Instance.PostEvent("Hud/JoinCartel");
                                MonoSingletonAuto<ProfileManager>.Instance.RequestJoinCartel(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestJoinCartel));
                            }
                            else if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access == MetaCartel.Accessibility.InviteOnly)
                            {
                                MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerRequestsJoinsCartel(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID.ToString(), false);
                                MonoSingletonAuto<ProfileManager>.Instance.RequestRequestJoinCartel(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, string.Empty, new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestJoinInviteOnlyCartel));
                            }
                        }
                        else
                        {
                            ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                            if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                            {
                                modalDialog.SetActionHandler(null, true);
                                modalDialog.SetCloseHandler(null, true);
                                modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_JoinBlockedAsInMission_Title"), TextManager.Msg("CARTEL_JoinBlockedAsInMission_Message"), TextManager.Msg("CARTEL_JoinBlockedAsInMission_ButtonText"));
                            }
                        }
                    }
                    else
                    {
                        ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                        if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            modalDialog.SetActionHandler(null, true);
                            modalDialog.SetCloseHandler(null, true);
                            modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_IsFull_Title"), TextManager.Msg("CARTEL_IsFull_Message"), TextManager.Msg("CARTEL_IsFull_ButtonText"));
                        }
                    }
                }
                else
                {
                    // The refusal text follows the same trophy-or-level flag that chose the
                    // visible entry-limit row in Bind.
                    if (MetaConstsManager.metaConsts.cartelLimitEntryByTrophy)
                    {
                        ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                        if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            modalDialog.SetActionHandler(null, true);
                            modalDialog.SetCloseHandler(null, true);
                            modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_NotEnoughTrophies_Title"), TextManager.Msg("CARTEL_NotEnoughTrophies_Message"), TextManager.Msg("CARTEL_NotEnoughTrophies_ButtonText"));
                        }
                    }
                    else
                    {
                        ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                        if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                        {
                            modalDialog.SetActionHandler(null, true);
                            modalDialog.SetCloseHandler(null, true);
                            modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_NotHighEnoughLevel_Title"), TextManager.Msg("CARTEL_NotHighEnoughLevel_Message"), TextManager.Msg("CARTEL_NotHighEnoughLevel_ButtonText"));
                        }
                    }
                }
            }
            else
            {
                ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                {
                    modalDialog.SetActionHandler(null, true);
                    modalDialog.SetCloseHandler(null, true);
                    modalDialog.InvokeDialogForText(TextManager.Msg("CARTEL_NoCartelMansion_Title"), TextManager.Msg("CARTEL_NoCartelMansion_Message"), TextManager.Msg("CARTEL_NoCartelMansion_ButtonText"));
                }
            }
        }
    }

    /// <summary>
    /// Opens the cartel config mode; the button is only active when PopulateWithCartelDetails found
    /// a settings permit for the player's rank.
    /// </summary>
    private void OnClickSettings(UIControl uiControl)
    {
        MenuController.TransitionToMode(MenuController.MenuModes.cartelConfig);
    }

    /// <summary>
    /// One row of the member list, built on PlayerInfoPanel. It keeps its member record and its
    /// parent view so its popup menu can act on that member and then rebuild the parent after a
    /// rank change.
    /// </summary>
    private sealed class MemberPanel : PlayerInfoPanel
    {
        /// <summary>
        /// Bit flags, so several options combine into one value with |. GetMenuOptions builds the
        /// set and OnClickMenu tests each bit.
        /// </summary>
        [Flags]
        private enum MenuOptions
        {
            None = 0,
            DemoteToMember = 1,
            Kick = 2,
            PromoteToElder = 4,
            PromoteToLeader = 8,
            ViewProfile = 16,
            TestPVPSafehouse = 32
        }
        private CartelViewUI parentObject;
        private MetaCartelMember memberData;

        /// <summary>
        /// Factory for a row: the scene objects must be created and bound under the stack panel
        /// before Populate fills them.
        /// </summary>
        public static CartelViewUI.MemberPanel Create(CartelViewUI parentObject, UIStackPanel uiParent, MetaCartelMember memberData, int position)
        {
            CartelViewUI.MemberPanel memberPanel = new CartelViewUI.MemberPanel();
            memberPanel.CreateAndBind(parentObject, uiParent);
            memberPanel.Populate(memberData, position);
            return memberPanel;
        }

        /// <summary>
        /// Stores the parent view first, because the rank-change callbacks use it to repopulate. It
        /// then binds the base panel under the stack panel.
        /// </summary>
        public void CreateAndBind(CartelViewUI parentObject, UIStackPanel uiParent)
        {
            this.parentObject = parentObject;
            this.CreateAndBind(uiParent);
        }

        /// <summary>
        /// Fills the row from the member record. For the player's own row, the league icon and halo
        /// come from live ProfileManager values instead of the member record. The position is shown
        /// as "3." for the third row. The menu button is enabled only if this viewer has at least
        /// one option for this member.
        /// </summary>
        public void Populate(MetaCartelMember memberData, int position)
        {
            this.memberData = memberData;
            bool playerData = memberData.ProfileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
            int leagueIconIndex = playerData ? MonoSingletonAuto<ProfileManager>.Instance.IconLeaguePersonal() : memberData.IconLeaguePersonal;
            this.Populate(memberData.Name, MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons, MenuMode_Helpers.GetPlayerLeagueIconFromIndex_Small(leagueIconIndex), new MetaUTF8String(MenuMode_Helpers.GetCartelRankAsText(memberData.Rank)), null, string.Empty, memberData.XP, memberData.Trophies, memberData.ProfileID, memberData.FaceBookID, memberData.VIPTokens, memberData.HeadExternalID, string.Format("{0}.", position), this.GetMenuOptions() != MenuOptions.None);
            // The avatar overlay is shown while the member's halo time is in the future; for the
            // player's own row the live profile halo is also checked.
            bool useOverlay = memberData.HaloPersonal.IsInTheFuture();
            if (!useOverlay && playerData)
            {
                useOverlay = MonoSingletonAuto<ProfileManager>.Instance.HaloPersonal().IsInTheFuture();
            }
            if (useOverlay)
            {
                this.PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Player");
            }
        }

        /// <summary>
        /// After any rank change succeeds, three requests run in sequence: cartel data, then the
        /// member list, then the player's own member record. Each starts only after the previous
        /// one succeeds, and any error goes to the shared server error handler. The wait dialog is
        /// dismissed and the parent header and list rebuilt only after all three succeed, so the
        /// rebuild sees the refreshed data.
        /// </summary>
        private void OnServerResponseRequestChangeCartelMemberRank(bool errorOccurred)
        {
            if (errorOccurred == false)
            {
                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, delegate(bool errorOccurred_s1)
                {
                    if (errorOccurred_s1 == false)
                    {
                        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, delegate(bool errorOccurred_s2)
                        {
                            if (errorOccurred_s2 == false)
                            {
                                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(delegate(bool errorOccurred_s3)
                                {
                                    if (errorOccurred_s3 == false)
                                    {
                                        UIHelper.DismissServerWaitDialog();
                                        // The parent rebuild destroys every row, this one
                                        // included, so nothing after it may rely on this panel's
                                        // scene objects.
                                        this.parentObject.PopulateWithCartelDetails();
                                        this.parentObject.PopulateWithCartelMembers();
                                    }
                                    else
                                    {
                                        ServerErrorHandler.ProcessServerError();
                                    }
                                });
                            }
                            else
                            {
                                ServerErrorHandler.ProcessServerError();
                            }
                        });
                    }
                    else
                    {
                        ServerErrorHandler.ProcessServerError();
                    }
                });
            }
            else
            {
                ServerErrorHandler.ProcessServerError();
            }
        }

        /// <summary>
        /// Kick response: analytics are sent only on success, and the same refresh chain then
        /// handles both outcomes.
        /// </summary>
        private void OnServerResponseRequestChangeCartelMemberRank_Kicked(bool errorOccurred)
        {
            if (errorOccurred == false)
            {
                MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerKicksPlayerFromCartel((string)this.memberData.ProfileID);
            }
            this.OnServerResponseRequestChangeCartelMemberRank(errorOccurred);
        }

        private void OnMenuDemoteToMember(UIControl uiControl)
        {
            UIHelper.ShowServerWaitDialog(-1.0f);
            MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(this.memberData.InternalID, MetaCartelRank.Member, new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestChangeCartelMemberRank));
        }

        /// <summary>
        /// A kick is sent as a rank change to Banished.
        /// </summary>
        private void OnMenuKick(UIControl uiControl)
        {
            UIHelper.ShowServerWaitDialog(-1.0f);
            MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(this.memberData.InternalID, MetaCartelRank.Banished, new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestChangeCartelMemberRank_Kicked));
        }

        private void OnMenuPromoteToElder(UIControl uiControl)
        {
            UIHelper.ShowServerWaitDialog(-1.0f);
            MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(this.memberData.InternalID, MetaCartelRank.Elder, new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestChangeCartelMemberRank));
        }

        /// <summary>
        /// Promotion to leader needs confirmation first. The request is sent from the first
        /// button's handler; the second button and close do nothing.
        /// </summary>
        private void OnMenuPromoteToLeader(UIControl uiControl)
        {
            ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
            if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                modalDialog.SetActionHandler(delegate(UIControl acceptControl)
                {
                    UIHelper.ShowServerWaitDialog(-1.0f);
                    MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(this.memberData.InternalID, MetaCartelRank.Leader, new ServerDataManager.ServerResponseDel(this.OnServerResponseRequestChangeCartelMemberRank));
                }, true);
                modalDialog.SetAction2Handler(null, true);
                modalDialog.SetCloseHandler(null, true);
                modalDialog.InvokeDialogForText2Button(TextManager.Msg("CARTEL_PromoteToLeader_Title"), TextManager.Msg("CARTEL_PromoteToLeader_Message"), TextManager.Msg("CARTEL_PromoteToLeader_ButtonText"), TextManager.Msg("CARTEL_PromoteToLeader_ButtonText2"));
            }
        }

        private void OnMenuViewProfile(UIControl uiControl)
        {
            MenuMode_ProfileExternal.ShowProfileForPlayer(this.memberData.ProfileID, this.memberData.XP, this.memberData.Trophies);
        }

        /// <summary>
        /// Starts the PVP defence test against this member's profile.
        /// </summary>
        protected void OnMenuTestPVPSafehouse(UIControl uiControl)
        {
            MenuMode_Helpers.TestPVPDefences(this.memberData.ProfileID, 2);
        }

        /// <summary>
        /// Builds the options this viewer has for this member. Rank options are added only when the
        /// viewed cartel is the player's own, using the permit table for the player's rank. Every
        /// member except the player gets ViewProfile, guests included. Example: a Leader viewing an
        /// Elder with permits [0] and [3] set gets PromoteToLeader | Kick | TestPVPSafehouse |
        /// ViewProfile = 8 + 2 + 32 + 16 = 58.
        /// </summary>
        private MenuOptions GetMenuOptions()
        {
            MenuOptions result = MenuOptions.None;
            if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID)
            {
                switch ((MetaCartelRank)MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank)
                {
                    case MetaCartelRank.Elder:
                        result |= this.GetMenuOptions(MetaConstsManager.metaConsts.cartelElderPermit);
                        break;
                    case MetaCartelRank.Leader:
                        result |= this.GetMenuOptions(MetaConstsManager.metaConsts.cartelLeaderPermit);
                        break;
                    case MetaCartelRank.Member:
                        result |= this.GetMenuOptions(MetaConstsManager.metaConsts.cartelMemberPermit);
                        break;
                }
            }
            else
            {
                // Guest.
            }
            if (this.memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
            {
                result |= MenuOptions.ViewProfile;
            }
            return result;
        }

        /// <summary>
        /// Maps the viewer's permit table to options for the target's rank: index 0 promotes to
        /// leader (Elder and Member targets), 1 promotes to elder, 2 demotes (Elder and Leader
        /// targets), 3 kicks an Elder and 4 kicks a Member. The player's own row gets none of
        /// these. TestPVPSafehouse is added for any other target of these three ranks, regardless
        /// of permits.
        /// </summary>
        private MenuOptions GetMenuOptions(bool[] accessPermits)
        {
            MenuOptions result = MenuOptions.None;
            switch ((MetaCartelRank)this.memberData.Rank)
            {
                case MetaCartelRank.Elder:
                    if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
                    {
                        result |= accessPermits[0] ? MenuOptions.PromoteToLeader : MenuOptions.None;
                        result |= accessPermits[2] ? MenuOptions.DemoteToMember : MenuOptions.None;
                        result |= accessPermits[3] ? MenuOptions.Kick : MenuOptions.None;
                        result |= MenuOptions.TestPVPSafehouse;
                    }
                    break;
                case MetaCartelRank.Leader:
                    if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
                    {
                        result |= accessPermits[2] ? MenuOptions.DemoteToMember : MenuOptions.None;
                        result |= MenuOptions.TestPVPSafehouse;
                    }
                    break;
                case MetaCartelRank.Member:
                    if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
                    {
                        result |= accessPermits[1] ? MenuOptions.PromoteToElder : MenuOptions.None;
                        result |= accessPermits[0] ? MenuOptions.PromoteToLeader : MenuOptions.None;
                        result |= accessPermits[4] ? MenuOptions.Kick : MenuOptions.None;
                        result |= MenuOptions.TestPVPSafehouse;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Opens the popup menu at the centre of the row's menu button, with the member's name as
        /// title, the allowed actions and a last-online line. The actions are always listed in the
        /// same order: demote, promote to elder, promote to leader, kick, view profile, PVP test.
        /// </summary>
        protected override void OnClickMenu(UIControl uiControl)
        {
            ModalPopupMenuDialog modalDialog = ModalPopupMenuDialog.FindDialogObject("UIRoot:PopupMenu");
            if ((modalDialog != null) && modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                List<KeyValuePair<string, Action<UIControl>>> actions = new List<KeyValuePair<string, Action<UIControl>>>();
                MenuOptions options = this.GetMenuOptions();
                if ((options & MenuOptions.DemoteToMember) != MenuOptions.None)
                {
                    actions.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_DemoteToMember"), new Action<UIControl>(this.OnMenuDemoteToMember)));
                }
                if ((options & MenuOptions.PromoteToElder) != MenuOptions.None)
                {
                    actions.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_PromoteToElder"), new Action<UIControl>(this.OnMenuPromoteToElder)));
                }
                if ((options & MenuOptions.PromoteToLeader) != MenuOptions.None)
                {
                    actions.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_PromoteToLeader"), new Action<UIControl>(this.OnMenuPromoteToLeader)));
                }
                if ((options & MenuOptions.Kick) != MenuOptions.None)
                {
                    actions.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_Kick"), new Action<UIControl>(this.OnMenuKick)));
                }
                if ((options & MenuOptions.ViewProfile) != MenuOptions.None)
                {
                    actions.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_ViewProfile"), new Action<UIControl>(this.OnMenuViewProfile)));
                }
                if ((options & MenuOptions.TestPVPSafehouse) != MenuOptions.None)
                {
                    actions.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_TestPVPSafehouse"), new Action<UIControl>(this.OnMenuTestPVPSafehouse)));
                }
                // A span of 10000 days or more leaves the last-online text empty. Otherwise the
                // largest unit reaching 1 is chosen and floored. Example: 1 day 5 hours gives
                // TotalDays 1.2, shown as 1 day; 45 minutes gives TotalHours 0.75, so it falls
                // through to minutes and shows 45.
                TimeSpan span = this.memberData.LastActive.SpanFromServer();
                string lastOnline = string.Empty;
                if (span.TotalDays < 10000.0)
                {
                    string onlineScale = string.Empty;
                    if (span.TotalDays >= 1.0)
                    {
                        int totalDays = Mathf.FloorToInt((float)span.TotalDays);
                        onlineScale = TextManager.Msg("CHAT_PostTime_Days").Replace("<VALUE>", totalDays.ToString());
                    }
                    else if (span.TotalHours >= 1.0)
                    {
                        int totalHours = Mathf.FloorToInt((float)span.TotalHours);
                        onlineScale = TextManager.Msg("CHAT_PostTime_Hours").Replace("<VALUE>", totalHours.ToString());
                    }
                    else if (span.TotalMinutes >= 1.0)
                    {
                        int totalMinutes = Mathf.FloorToInt((float)span.TotalMinutes);
                        onlineScale = TextManager.Msg("CHAT_PostTime_Minutes").Replace("<VALUE>", totalMinutes.ToString());
                    }
                    else
                    {
                        int totalSeconds = Mathf.FloorToInt((float)span.TotalSeconds);
                        onlineScale = TextManager.Msg("CHAT_PostTime_Seconds").Replace("<VALUE>", totalSeconds.ToString());
                    }
                    lastOnline = TextManager.Msg("CARTEL_PopUpMenu_LastOnline").Replace("<VALUE>", onlineScale);
                }
                Rect popupRect = UIUtility.CalculateRenderRect(this.buttonMenu.GetUIButton());
                modalDialog.InvokeDialog(popupRect.center, this.uiSystemTextName.Text, actions, lastOnline);
            }
        }
    }
}
