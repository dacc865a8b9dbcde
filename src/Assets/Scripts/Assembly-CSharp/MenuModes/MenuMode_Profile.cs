/*
 * Drives the menu screen that shows the local player's own profile, taking its values from the
 * ProfileManager singleton. Awake binds the scene, finds three platform buttons and their borders
 * by child name, and creates the UI player objects. InitMenuScene then fills the base class's
 * panels each time the mode opens. It also starts a chained cartel-data then cartel-member request
 * when the player has a cartel, and dresses the character from the equipped body card. The
 * leaderboard and achievement buttons run coroutines on the MenuController that sign in to Google
 * Play if needed before showing its UI or a fallback dialog.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public sealed class MenuMode_Profile : MenuMode_ProfileBase
{
  /// <summary>
  /// Scene name used to bind this mode and to look up its root node, camera and UI root;
  /// DoEnumerateScenes reports it as this mode's only scene.
  /// </summary>
  public static readonly string modeScene = "MenuScene_Profile";
  private XUIButton buttonLeaderboards_iOS = new XUIButton();
  private XUIButton buttonAchievements_Android = new XUIButton();
  private XUIButton buttonLeaderboards_Android = new XUIButton();
  /// <summary>
  /// Border elements found by name in Awake; their Visibility decides which of the three buttons
  /// the player can see.
  /// </summary>
  private UIElement uiElementLeaderboards_iOS;
  private UIElement uiElementAchievements_Android;
  private UIElement uiElementLeaderboards_Android;

  public override void Awake(MenuController menuController)
  {
    base.Awake(menuController);
    this.Bind(MenuMode_Profile.modeScene);
    GameObject root = MenuController.GetSceneRootNode(MenuMode_Profile.modeScene);
    // The string arguments must match the child object names in the scene exactly.
    this.uiElementLeaderboards_iOS = Helper.FindInChildren<UIElement>(root, "Border: Leaderboards_iOS");
    this.uiElementAchievements_Android = Helper.FindInChildren<UIElement>(root, "Border: Achievements_Android");
    this.uiElementLeaderboards_Android = Helper.FindInChildren<UIElement>(root, "Border: Leaderboards_Android");
    // Both leaderboard buttons route to the same OnClickLeaderboards handler; AddButtonHandlers
    // and RemoveButtonHandlers later call InstallEventHandlers and RemoveEventHandlers on these
    // same wrappers.
    this.buttonLeaderboards_iOS.Bind(Helper.FindInChildren<UIButton>(root, "Button: Leaderboards_iOS"), new System.Action<UIControl>(this.OnClickLeaderboards), XUIButton.StateType.AnimateBorderColours);
    this.buttonAchievements_Android.Bind(Helper.FindInChildren<UIButton>(root, "Button: Achievements_Android"), new System.Action<UIControl>(this.OnClickAchievements), XUIButton.StateType.AnimateBorderColours);
    this.buttonLeaderboards_Android.Bind(Helper.FindInChildren<UIButton>(root, "Button: Leaderboards_Android"), new System.Action<UIControl>(this.OnClickLeaderboards), XUIButton.StateType.AnimateBorderColours);
    // The iOS leaderboard border is collapsed and both Android borders are shown, so only the
    // Google Play entry points are reachable from this screen.
    this.uiElementLeaderboards_iOS.Visibility = UIElement.VisibilityType.Collapsed;
    this.uiElementAchievements_Android.Visibility = UIElement.VisibilityType.Visible;
    this.uiElementLeaderboards_Android.Visibility = UIElement.VisibilityType.Visible;
    // Builds the UI player objects for the Profile context under the scene's "3DScene" node;
    // ShowCharacter in InitMenuScene and ReleaseCharacters in End use the same context.
    PlayerManager.Instance.CreateUIPlayers(CraftCharacterContext.Profile, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabUIPlayer, Helper.FindInChildren(root, "3DScene"));
  }

  public override void Begin(MenuController menuController, int prevMode)
  {
    base.Begin(menuController, prevMode);
    MenuController.ForceUIRootUpdate(MenuMode_Profile.modeScene);
  }

  public override void End(MenuController menuController, int nextMode)
  {
    // Releases the Profile-context character that InitMenuScene showed, before the base class ends
    // the mode.
    this.ReleaseCharacters(CraftCharacterContext.Profile);
    base.End(menuController, nextMode);
  }

  protected override void InitMenuScene(MenuController menuController)
  {
    base.InitMenuScene(menuController);
    // Turns off every camera and then re-enables only this scene's camera, so only the profile
    // scene renders; the UI root is then pointed at the same scene.
    MenuController.DisableAllCameras();
    Camera camera = MenuController.GetSceneCamera(MenuMode_Profile.modeScene);
    camera.GetComponent<Camera>().enabled = true;
    MenuController.SetUIRootCamera(MenuMode_Profile.modeScene);
    // Stays empty if no head part is found among the body card's parts.
    string uidHead = string.Empty;
    // The equipped body card's Data holds the IDs of its part cards; they are scanned in order and
    // the loop stops at the first whose definition has bodyPart "Head".
    MetaCard card = ProfileManager.Instance.FindCard(ProfileManager.Instance.GetBody());
    using (List<string>.Enumerator enumerator = card.Data.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        string current = enumerator.Current;
        MetaCard     metaCard       = ProfileManager.Instance.FindCard((MetaID) current);
        CharacterPartCardDefinition cardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID(metaCard.externalID) as CharacterPartCardDefinition;
        if (cardDefinition.bodyPart == "Head")
        {
          uidHead = cardDefinition.friendlyID;
          break;
        }
      }
    }
    string attributesText;
    // When AttributeAny is zero, the five attribute values are summed instead, with the singular
    // message only at exactly 1. For example, armour 2, attack 1 and the rest 0 give 3, and the
    // "PROFILE_External_Attributes" text has <VALUE> replaced by "3". Otherwise AttributeAny
    // itself is shown with the PROFILE_Attributes messages, singular again only at 1.
    if (ProfileManager.Instance.AttributeAny() == 0)
    {
      int num = ProfileManager.Instance.AttributeArmour() + ProfileManager.Instance.AttributeAttack() + ProfileManager.Instance.AttributeBusiness() + ProfileManager.Instance.AttributeHealth() + ProfileManager.Instance.AttributeRecovery();
      attributesText = num != 1 ? TextManager.Msg("PROFILE_External_Attributes").Replace("<VALUE>", num.ToString()) : TextManager.Msg("PROFILE_External_Attributes_Single");
    }
    else
      attributesText = ProfileManager.Instance.AttributeAny() != 1 ? TextManager.Msg("PROFILE_Attributes").Replace("<VALUE>", ProfileManager.Instance.AttributeAny().ToString()) : TextManager.Msg("PROFILE_Attributes_Single");

    // The cartel halo timer starts as a ServerTime built from null and is replaced once cartel
    // data arrives.
    this.haloPersonalTime = ProfileManager.Instance.HaloPersonal();
    this.haloCartelTime = new ServerTime((string) null);

    // The five null arguments sit where the external profile mode passes its four weapon base
    // cards and its card list.
    this.Populate(ProfileManager.Instance.GetName(), MenuMode_Helpers.GetRank(PlayerPromotionData .GetLevel()), ProfileManager.Instance.IconLeaguePersonal(), this.GetAbilityCardsCount(), this.GetAccessCardsCount(), this.GetPropertyCardsCount(), attributesText, ProfileManager.Instance.GetFacebookID(), uidHead, ProfileManager.Instance.AutomaticJigsawPieces(), ProfileManager.Instance.PistolJigsawPieces(), ProfileManager.Instance.RifleJigsawPieces(), ProfileManager.Instance.ShotgunJigsawPieces(), null, null, null, null, null, ProfileManager.Instance.VIPToken(), ProfileManager.Instance.Trophies(), ProfileManager.Instance.HaloPersonal());
    this.linkPanelAttributes.UpdateNotification(ProfileManager.Instance.AttributeAny() > 0);
    if (ProfileManager.Instance.GetProfile().CartelUID.Valid())
    {
      // The wait dialog is dismissed only after both requests succeed; on either failure
      // ServerErrorHandler.ProcessServerError runs instead. ShowCartel is called before any data
      // has arrived.
      UIHelper.ShowServerWaitDialog(-1f);
      this.ShowCartel();
      // The member request is sent only after the cartel data request succeeds, because
      // PopulateCartel reads both CartelData and CartelMember.
      ProfileManager.Instance.RequestCartelData(ProfileManager.Instance.GetProfile().CartelUID, (ServerDataManager.ServerResponseDel) (errorOccurred =>
      {
        if (!errorOccurred)
        {
          ProfileManager.Instance.RequestCartelMember((ServerDataManager.ServerResponseDel)(errorOccurred2 =>
          {
            if (!errorOccurred2)
            {
              this.PopulateCartel(ProfileManager.Instance.CartelData.Name, ProfileManager.Instance.CartelMember.Rank, ProfileManager.Instance.CartelData.Icon, ProfileManager.Instance.CartelData.IconLeagueCartel, ProfileManager.Instance.CartelData.HaloCartel);
              // Keeps the cartel halo timer in step with the fetched data, falling back to a
              // null-built ServerTime when CartelData is null.
              this.haloCartelTime = ProfileManager.Instance.CartelData == null ? new ServerTime((string) null) : ProfileManager.Instance.CartelData.HaloCartel;
              UIHelper.DismissServerWaitDialog();
            }
            else
              ServerErrorHandler.ProcessServerError();
          }));
        }
        else
          ServerErrorHandler.ProcessServerError();
      }));
    }
    // The character is dressed straight after the cartel request is started, so it does not wait
    // for the server reply.
    MetaID body = ProfileManager.Instance.GetBody();
    MetaCard bodyCard = ProfileManager.Instance.FindCard(body);
    this.ShowCharacter(bodyCard, CraftCharacterContext.Profile);
  }

  private int GetAbilityCardsCount()
  {
    return ProfileManagerExtensions.AbilityCards(ProfileManager.Instance).Length;
  }

  private int GetAccessCardsCount()
  {
    return ProfileManagerExtensions.AccessCards(ProfileManager.Instance).Length;
  }

  /// <summary>
  /// Counts distinct externalID values among property cards, so copies of one property count once;
  /// for example, IDs 7, 7 and 9 give 2.
  /// </summary>
  private int GetPropertyCardsCount()
  {
    MetaCard[] metaCardArray = ProfileManagerExtensions.PropertyCards(ProfileManager.Instance);
    Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
    foreach (MetaCard metaCard in metaCardArray)
      dictionary[metaCard.externalID] = true;
    return dictionary.Count;
  }

  protected override void AddButtonHandlers()
  {
    base.AddButtonHandlers();
    this.buttonLeaderboards_iOS.InstallEventHandlers();
    this.buttonAchievements_Android.InstallEventHandlers();
    this.buttonLeaderboards_Android.InstallEventHandlers();
  }

  protected override void RemoveButtonHandlers()
  {
    base.RemoveButtonHandlers();
    this.buttonLeaderboards_iOS.RemoveEventHandlers();
    this.buttonAchievements_Android.RemoveEventHandlers();
    this.buttonLeaderboards_Android.RemoveEventHandlers();
  }

  /// <summary>
  /// Opens the cartel screen for the local player's own cartel UID.
  /// </summary>
  protected override void OnCartelAction(UIControl uiControl)
  {
    MenuMode_Cartel.ShowWithCartel(ProfileManager.Instance.GetProfile().CartelUID);
  }

  protected override void OnClickLinkAttributes(UIControl uiControl)
  {
    MenuMode_Attributes.ShowFromProfile();
  }

  protected override void OnClickLinkCardCollection(UIControl uiControl)
  {
  }

  protected override void OnClickLinkIncome(UIControl uiControl)
  {
    MenuController.TransitionToMode(MenuController.MenuModes.incomeMilestones);
  }

  private void OnClickLeaderboards(UIControl uiControl)
  {
    // The coroutine is started on the MenuController singleton.
    MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowSocialLeaderboardAsync());
  }

  private System.Collections.IEnumerator ShowSocialLeaderboardAsync()
  {
    // The wait dialog covers the whole flow and is dismissed at the end, whether the board or the
    // fallback dialog was shown.
    UIHelper.ShowServerWaitDialog(-1f);
    // If the player is not signed in, this waits for Google Play's InitAsync to finish, then
    // checks authentication again, since sign-in can still fail.
    if (!GooglePlaySingleton.Instance.IsUserAuthenticated())
      yield return (object) MonoSingleton<MenuController>.Instance.StartCoroutine(GooglePlaySingleton.Instance.InitAsync(null, GooglePlaySingleton.InitCallbackStage.AfterInitComplete, false));
    if (GooglePlaySingleton.Instance.IsUserAuthenticated())
    {
      // XP is reported as the score before the board opens, so the board can include the current
      // value.
      long score = ProfileManager.Instance.XP();
      bool scoreReported = false;
      GooglePlaySingleton.Instance.ReportScore(score, "agbleaderboard1", (GooglePlaySingleton.ReportScoreDelegate) (success =>
      {
        scoreReported = true;
      }));
      // Waits frame by frame for the report callback but gives up once the summed deltaTime passes
      // gameCenterPostScoreTimeout, and the board is shown either way. For example, a timeout of 2
      // at 60 frames per second allows about 120 frames.
      float timer = 0.0f;
      while (!scoreReported)
      {
        timer += Time.deltaTime;
        if ((double) timer <= (double) MetaConstsManager.metaConsts.gameCenterPostScoreTimeout)
          yield return (object) null;
        else
          break;
      }
      GooglePlaySingleton.Instance.ShowLeaderboardUI("agbleaderboard1");
    }
    else
      this.ShowNoLeaderboardDialog();
    UIHelper.DismissServerWaitDialog();
  }

  private void OnClickAchievements(UIControl uiControl)
  {
    MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowSocialAchievementsAsync());
  }

  /// <summary>
  /// Same sign-in flow as the leaderboard coroutine, with no score to report before the
  /// achievements UI opens.
  /// </summary>
  private System.Collections.IEnumerator ShowSocialAchievementsAsync()
  {
    UIHelper.ShowServerWaitDialog(-1f);
    if (!GooglePlaySingleton.Instance.IsUserAuthenticated())
      yield return (object) MonoSingleton<MenuController>.Instance.StartCoroutine(GooglePlaySingleton.Instance.InitAsync(null, GooglePlaySingleton.InitCallbackStage.AfterInitComplete, false));
    if (GooglePlaySingleton.Instance.IsUserAuthenticated())
      GooglePlaySingleton.Instance.ShowAchievementUI();
    else
      this.ShowNoAchievementDialog();
    UIHelper.DismissServerWaitDialog();
  }

  private void ShowNoLeaderboardDialog()
  {
    // Nothing is shown if the dialog object is missing or its camera cannot be set to the current
    // primary menu scene.
    ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
    if (!((UnityEngine.Object) modalDialog != (UnityEngine.Object) null) || !modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
      return;
    modalDialog.SetActionHandler(null, true);
    modalDialog.SetCloseHandler(null, true);

    string title = TextManager.Msg("LBOARD_NoGameCenter_Title");
    string body = TextManager.Msg("LBOARD_NoGooglePlay_Body");
    string buttonText = TextManager.Msg("LBOARD_NoGameCenter_Btn");
    modalDialog.InvokeDialogForText(title, body, buttonText);
  }

  private void ShowNoAchievementDialog()
  {
    // Same guard as the leaderboard dialog: nothing is shown if the dialog or its camera setup is
    // unavailable.
    ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
    if (!((UnityEngine.Object) modalDialog != (UnityEngine.Object) null) || !modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
      return;
    modalDialog.SetActionHandler(null, true);
    modalDialog.SetCloseHandler(null, true);
    string title = TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Title");
    string body = TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Body");
    string buttonText = TextManager.Msg("ACHIEVEMENT_NoGooglePlay_Btn");
    modalDialog.InvokeDialogForText(title, body, buttonText);
  }

  protected override string[] DoEnumerateScenes()
  {
    return new string[1]
    {
      MenuMode_Profile.modeScene
    };
  }
}
