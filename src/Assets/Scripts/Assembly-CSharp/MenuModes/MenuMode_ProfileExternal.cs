/*
 * Shows another player's profile from a server peek rather than from the local player's data.
 * ShowProfileForPlayer requests the peek, stores the player ID and any caller-supplied XP and
 * trophy values in static fields, and only then transitions to this mode. InitMenuScene reads
 * ProfileManager.ProfilePeek, copies its card list and derives the shown counts from cards in that
 * list, mostly by summing commodity values. It also picks weapon base cards by name, finds the
 * head part, fills the level bar, offers a cartel view or invite, and dresses a 3D character from
 * the body card's parts. The statics persist between openings, so InitMenuScene relies on
 * ShowProfileForPlayer having run first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class MenuMode_ProfileExternal : MenuMode_ProfileBase
{
  public static readonly string modeScene = "MenuScene_ProfileExternal";
  /// <summary>
  /// Peek copied from ProfileManager in InitMenuScene; OnCartelAction reads it later.
  /// </summary>
  private MetaProfilePeek profile;
  /// <summary>
  /// Static so the value set in the server callback is still there when the mode opens;
  /// OnCartelAction invites this player.
  /// </summary>
  private static MetaID playerID;
  private List<MetaCard> profileCardList = new List<MetaCard>();
  /// <summary>
  /// -1 means no caller value; InitMenuScene treats any value of 0 or less as absent and falls back
  /// to the peeked commodity count.
  /// </summary>
  private static int playerVisibleXP = -1;
  private static int playerVisibleTrophies = -1;
  private UIImage uiImageLevelBar;
  private UITextBlock uiTextBlockLevel;
  
  public static void ShowProfileForPlayer(MetaID playerID)
  {
    // Passes -1 for both values, so XP and trophies come from the peeked commodity cards.
    MenuMode_ProfileExternal.ShowProfileForPlayer(playerID, -1, -1);
  }

  public static void ShowProfileForPlayer(MetaID playerID, int playerVisibleXP, int playerVisibleTrophies)
  {
    UIHelper.ShowServerWaitDialog(-1f);
    // The statics are set and the transition made only on success; on failure ProcessServerError
    // runs and this callback does not dismiss the wait dialog.
    ProfileManager.Instance.RequestPeekProfile(playerID, (ServerDataManager.ServerResponseDel) (errorOccurred =>
    {
      if (!errorOccurred)
      {
        UIHelper.DismissServerWaitDialog();
        MenuMode_ProfileExternal.playerID = playerID;
        MenuMode_ProfileExternal.playerVisibleXP = playerVisibleXP;
        MenuMode_ProfileExternal.playerVisibleTrophies = playerVisibleTrophies;
        MenuController.TransitionToMode(MenuController.MenuModes.profileExternal, playerID, playerVisibleXP, playerVisibleTrophies);
      }
      else
        ServerErrorHandler.ProcessServerError();
    }));
  }

  public override void Awake(MenuController menuController)
  {
    base.Awake(menuController);
    this.Bind(MenuMode_ProfileExternal.modeScene);
    GameObject root = MenuController.GetSceneRootNode(MenuMode_ProfileExternal.modeScene);
    // Characters for the ProfileExternal context go under the "3DScene" node; End releases the
    // same context.
    PlayerManager.Instance.CreateUIPlayers(CraftCharacterContext.ProfileExternal, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabUIPlayer, Helper.FindInChildren(root, "3DScene"));
    this.uiImageLevelBar = Helper.FindInChildren<UIImage>(root, "Image: LevelBar");
    this.uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(root, "TextBlock: Level");
  }

  public override void Begin(MenuController menuController, int prevMode)
  {
    base.Begin(menuController, prevMode);
    // Hides the bottom strip dialog while this screen is up; End enables it again.
    ModalBottomStripDialog.Disable();
    MenuController.ForceUIRootUpdate(MenuMode_ProfileExternal.modeScene);
  }

  public override void End(MenuController menuController, int nextMode)
  {
    base.End(menuController, nextMode);
    ModalBottomStripDialog.Enable();
    this.ReleaseCharacters(CraftCharacterContext.ProfileExternal);
  }

  protected override void InitMenuScene(MenuController menuController)
  {
    base.InitMenuScene(menuController);
    MenuController.DisableAllCameras();
    Camera camera = MenuController.GetSceneCamera(MenuMode_ProfileExternal.modeScene);
    camera.GetComponent<Camera>().enabled = true;
    MenuController.SetUIRootCamera(MenuMode_ProfileExternal.modeScene);
    this.profile = ProfileManager.Instance.ProfilePeek;
    // Cleared first so a peek with null Cards leaves an empty list rather than the previous
    // player's cards; otherwise the list is replaced by a new copy.
    this.profileCardList.Clear();
    if (this.profile.Cards != null)
      this.profileCardList = new List<MetaCard>((IEnumerable<MetaCard>) this.profile.Cards);
    // For example, a playerVisibleXP of 1200 is used as it is, while -1 or 0 makes the XP the sum
    // of "commodityXP" cards in the peek.
    int xp = MenuMode_ProfileExternal.playerVisibleXP <= 0 ? this.GetCommodityCount("commodityXP") : MenuMode_ProfileExternal.playerVisibleXP;
    int trophies = MenuMode_ProfileExternal.playerVisibleTrophies <= 0 ? this.GetCommodityCount("commodityTrophy") : MenuMode_ProfileExternal.playerVisibleTrophies;
    int level = PlayerPromotionData .GetLevel(xp);
    // Jigsaw piece and VIP token counts are looked up by fixed external IDs rather than by
    // friendly IDs.
    int automaticJigsawPieces = this.GetCommodityCount(4003);
    int pistolJigsawPieces = this.GetCommodityCount(4000);
    int rifleJigsawPieces = this.GetCommodityCount(4002);
    int shotgunJigsawPieces = this.GetCommodityCount(4001);
    int vipTokens = this.GetCommodityCount(18012);
    this.haloPersonalTime = this.profile.HaloPersonal;
    this.haloCartelTime = this.profile.HaloCartel;
    int attributeCount = this.GetCommodityCount("commodityAttributeArmour") + this.GetCommodityCount("commodityAttributeAttack") + this.GetCommodityCount("commodityAttributeBusiness") + this.GetCommodityCount("commodityAttributeHealth") + this.GetCommodityCount("commodityAttributeRecovery");
    string uidHead = string.Empty;
    MetaCard bodyCard = (MetaCard) null;
    // Weapon base card slots are keyed by the integer value of a CraftWeaponTypes member. Keys 0
    // to 3 are pre-filled with null so the Populate call can index all four even when a slot has
    // no card.
    Dictionary<int, MetaCard> dictionary = new Dictionary<int, MetaCard>();
    dictionary[3] = (MetaCard) null;
    dictionary[1] = (MetaCard) null;
    dictionary[0] = (MetaCard) null;
    dictionary[2] = (MetaCard) null;
    // In one pass, the card matching BodyID leads to the head lookup, and weapon base cards fill
    // the dictionary.
    for (int index1 = 0; index1 < this.profileCardList.Count; ++index1)
    {
      if (this.profileCardList[index1].InternalID == this.profile.BodyID)
      {
        bodyCard = this.profileCardList[index1];
        // Only the first part ID in the body card's Data is checked; the inner loop stops at the
        // first card with that ID and sets uidHead only if that card is a Head part.
        MetaID internalId = (MetaID) bodyCard.Data[0];
        for (int index2 = 0; index2 < this.profileCardList.Count; ++index2)
        {
          if (this.profileCardList[index2].InternalID == internalId)
          {
            MetaCard metaCard = this.profileCardList[index2];
            CharacterPartCardDefinition cardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID(metaCard.externalID) as CharacterPartCardDefinition;
            if (cardDefinition != null && cardDefinition.bodyPart == "Head")
            {
              uidHead = cardDefinition.friendlyID;
              break;
            }
            break;
          }
        }
      }
      else if (this.profileCardList[index1].IsWeaponBaseCard())
      {
        // A friendly ID ending in "Base" is cut before its first "Base" and the prefix is parsed
        // as a CraftWeaponTypes name; for example, "PistolBase" gives "Pistol". A negative result
        // skips the card, and a later card of the same type overwrites an earlier one.
        string key = CardDefinitionManager.Instance.ExternalIDToFriendlyID(this.profileCardList[index1].externalID);
        if (key.EndsWith("Base"))
        {
          int length = key.IndexOf("Base");
          if (length > 0)
          {
            int weaponType = EnumHelper.EnumIntValue(typeof (CraftWeaponTypes), key.Substring(0, length));
            if (weaponType >= 0)
              dictionary[weaponType] = this.profileCardList[index1];
          }
        }
      }
    }
    string attributesText;
    // The count is the summed attribute commodities; singular text is used only at 1, so 0 gets
    // the plural message with "0".
    if (attributeCount == 1)
      attributesText = TextManager.Msg("PROFILE_External_Attributes_Single");
    else
      attributesText = TextManager.Msg("PROFILE_External_Attributes").Replace("<VALUE>", attributeCount.ToString());
    // Dictionary keys 3, 1, 0 and 2 are passed in that order to the four weapon-card parameters.
    this.Populate((string) this.profile.Name, MenuMode_Helpers.GetRank(level), this.profile.IconLeaguePersonal, this.GetAbilityCardsCount(), this.GetAccessCardsCount(), this.GetPropertyCardsCount(), attributesText, this.profile.FaceBookID, uidHead, automaticJigsawPieces, pistolJigsawPieces, rifleJigsawPieces, shotgunJigsawPieces, dictionary[3], dictionary[1], dictionary[0], dictionary[2], this.profileCardList, vipTokens, trophies, this.profile.HaloPersonal);
    // Progress is clamped to 0..1 before it sets the bar's fill, and the bar takes the colour of
    // the rank for this level.
    float normalisedLevelProgress = PlayerPromotionData.GetNormalisedLevelProgress(xp);
    this.uiImageLevelBar.FillAmount = Mathf.Clamp01(normalisedLevelProgress);
    this.uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(level));
    this.uiTextBlockLevel.Text = string.Format("{0}", (object) level);
    // The viewed player's cartel is shown if they have one; otherwise, if the local player has a
    // cartel, the panel offers an invite; with neither, no cartel panel is populated.
    if (this.profile.CartelUID.Valid())
      this.PopulateCartel(this.profile.CartelName, this.profile.Rank, this.profile.Icon, this.profile.IconLeagueCartel, this.profile.HaloCartel);
    else if (ProfileManager.Instance.GetProfile().CartelUID.Valid())
    {
      this.PopulateCartelForInvite(true);
    }
    // Collects the external IDs of the body's part definitions. It is set to null, and no
    // character is shown, if any part ID has no card in the list or no
    // CharacterPartCardDefinition.
    List<int> intList = new List<int>();
    // Without a body card no character is shown.
    if (bodyCard == null)
      return;
    using (List<string>.Enumerator enumerator = bodyCard.Data.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        string valueGUID = enumerator.Current;

        MetaCard metaCard = this.profileCardList.Find(x =>
        {
          return x.internalID == (MetaID) valueGUID;
        });
        if (metaCard == null)
        {
          intList = (List<int>) null;
          break;
        }
        CharacterPartCardDefinition cardDefinition = CardDefinitionManager.Instance.CardDefinitionFromExternalID(metaCard.externalID) as CharacterPartCardDefinition;
        if (cardDefinition == null)
        {
          intList = (List<int>) null;
          break;
        }
        intList.Add(cardDefinition.externalID);
      }
    }
    if (intList == null)
      return;
    // The body card must resolve to a CharacterCardDefinition; its bodyType goes through
    // PlayerManager.ValidateBodyType before the parts are applied.
    CharacterCardDefinition cardDefinition1 = CardDefinitionManager.Instance.CardDefinitionFromExternalID(bodyCard.externalID) as CharacterCardDefinition;
    if (cardDefinition1 == null)
      return;
    string str = PlayerManager.Instance.ValidateBodyType(cardDefinition1.bodyType);
    this.ShowCharacter(str, intList.ToArray(), CraftCharacterContext.ProfileExternal);
  }

  /// <summary>
  /// Maps a friendly ID to its external ID and sums the cards with that ID.
  /// </summary>
  private int GetCommodityCount(string friendlyID)
  {
    int externalID = CardDefinitionManager.Instance.FriendlyIDToExternalID(friendlyID);
    return this.GetCommodityCount(externalID);
  }

  /// <summary>
  /// Sums GetValue over every card in the list with this external ID, so a commodity split across
  /// cards adds up; no match gives 0. For example, two cards worth 3 and 4 give 7.
  /// </summary>
  private int GetCommodityCount(int externalID)
  {
    int commodityCount = 0;
    List<MetaCard> all = this.profileCardList.FindAll(x =>
    {
      return x.externalID == externalID;
    });
    if (all != null)
    {
      using (List<MetaCard>.Enumerator enumerator = all.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          MetaCard metaCard = enumerator.Current;
          commodityCount += metaCard.GetValue();
        }
      }
    }
    return commodityCount;
  }

  private int GetAbilityCardsCount()
  {
    // Counts every card of type AbilityCard, duplicates included, unlike the property count.
    return ((IEnumerable<MetaCard>) this.profileCardList).Where<MetaCard>((Func<MetaCard, bool>) (x => x.CardType() == typeof (AbilityCard))).Select<MetaCard, MetaCard>((Func<MetaCard, MetaCard>) (x => x)).Count<MetaCard>();
  }

  private int GetAccessCardsCount()
  {
    return ((IEnumerable<MetaCard>) this.profileCardList).Where<MetaCard>((Func<MetaCard, bool>) (x => x.CardType() == typeof (AccessCard))).Select<MetaCard, MetaCard>((Func<MetaCard, MetaCard>) (x => x)).Count<MetaCard>();
  }

  private int GetPropertyCardsCount()
  {
    // Property cards are counted by distinct externalID, so repeated copies of one property count
    // once.
    IEnumerable<MetaCard> source = ((IEnumerable<MetaCard>) this.profileCardList).Where<MetaCard>((Func<MetaCard, bool>) (x => x.CardType() == typeof (PropertyCard))).Select<MetaCard, MetaCard>((Func<MetaCard, MetaCard>) (x => x));
    Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
    using (IEnumerator<MetaCard> enumerator = source.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        MetaCard current = enumerator.Current;
        dictionary[current.externalID] = true;
      }
    }
    return dictionary.Count;
  }

  /// <summary>
  /// If the viewed player has a cartel, this opens the cartel view for it. Otherwise, when the
  /// local player has a cartel, it sends an invite for playerID with an empty string argument and
  /// confirms with a dialog on success. With neither, it does nothing.
  /// </summary>
  protected override void OnCartelAction(UIControl uiControl)
  {
    if (this.profile.CartelUID.Valid())
    {
      MenuMode_CartelView.ShowWithCartel(this.profile.CartelUID);
    }
    else
    {
      if (!ProfileManager.Instance.GetProfile().CartelUID.Valid())
        return;
      UIHelper.ShowServerWaitDialog(-1f);
      ProfileManager.Instance.RequestCartelInviteMember(MenuMode_ProfileExternal.playerID, string.Empty, (ServerDataManager.ServerResponseDel) (errorOccurred =>
      {
        if (!errorOccurred)
        {
          UIHelper.DismissServerWaitDialog();
          ModalDialog modalDialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
          if ((UnityEngine.Object) modalDialog != (UnityEngine.Object) null)
          {
            if (modalDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
              modalDialog.SetActionHandler(null, true);
              modalDialog.SetCloseHandler(null, true);
              modalDialog.InvokeDialogForText(TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_Title"), TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_Prompt"), TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_ButtonText"));
            }
          }
        }
        else
          ServerErrorHandler.ProcessServerError();
      }));
    }
  }

  protected override void OnClickLinkAttributes(UIControl uiControl)
  {
    // Each attribute value is base plus the peeked commodity count times the increment; for
    // example, base 100, count 3 and increment 10 give 130. The values reach the attributes screen
    // through static fields set before the transition.
    MenuMode_AttributesExternal.attributeValueArmour = MetaConstsManager.metaConsts.playerBaseArmour + this.GetCommodityCount("commodityAttributeArmour") * MetaConstsManager.metaConsts.playerArmourIncrement;
    MenuMode_AttributesExternal.attributeValueAttack = MetaConstsManager.metaConsts.playerBaseAttack + this.GetCommodityCount("commodityAttributeAttack") * MetaConstsManager.metaConsts.playerAttackIncrement;
    MenuMode_AttributesExternal.attributeValueBusiness = MetaConstsManager.metaConsts.playerBaseBusiness + this.GetCommodityCount("commodityAttributeBusiness") * MetaConstsManager.metaConsts.playerBusinessIncrement;
    MenuMode_AttributesExternal.attributeValueHealth = MetaConstsManager.metaConsts.playerBaseHealth + this.GetCommodityCount("commodityAttributeHealth") * MetaConstsManager.metaConsts.playerHealthIncrement;
    MenuMode_AttributesExternal.attributeValueRecovery = MetaConstsManager.metaConsts.playerBaseRecovery + this.GetCommodityCount("commodityAttributeRecovery") * MetaConstsManager.metaConsts.playerRecoveryIncrement;
    MenuController.TransitionToMode(MenuController.MenuModes.attributesExternal);
  }

  protected override void OnClickLinkCardCollection(UIControl uiControl)
  {
    // SetCards receives this mode's own list instance before the transition, so the collection
    // screen shows the viewed player's cards.
    MenuMode_CardCollection logicMode = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.cardCollection) as MenuMode_CardCollection;
    logicMode.SetCards(this.profileCardList);
    MenuController.TransitionToMode(MenuController.MenuModes.cardCollection);
  }

  protected override void OnClickLinkIncome(UIControl uiControl)
  {
  }

  protected override string[] DoEnumerateScenes()
  {
    return new string[1]
    {
      MenuMode_ProfileExternal.modeScene
    };
  }
}
