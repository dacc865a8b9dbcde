/*
 * Shows a modal sequence of reward cards, each animated by a prefab chosen by rarity, and lets the
 * player post a brag message to their cartel chat. A typed InvokeDialog_* entry point records the
 * reward source and its brag context, then InvokeDialog binds the scene objects once and starts
 * the safe-opening timeline. Timeline event callbacks, Update and the dismiss handlers all call
 * SetupNextCard, which tears down the previous card, takes the next card and builds its rarity
 * prefab. The inExitPhase and waitLoad flags make the steps run in order: Update starts the
 * slide-on only after card assets finish loading. When no card is left, DismissDialog saves the
 * brag cooldown times and runs the completion callback.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public sealed class ModalCardRewardDialog : ModalDialogBase
{
    /// <summary>
    /// Source of the reward; it selects the brag message key, the brag cooldown entry and, for PVP,
    /// the safe-opening animation.
    /// </summary>
    public enum RewardType
    {
        Generic,
        Mission,
        PVP,
        Gacha,
        Property
    }

    /// <summary>
    /// Friendly-ID card queue, used by SetupNextCard only when cardList is null or empty; every
    /// public entry point passes null here.
    /// </summary>
    List<string> cardFriendlyIDs = new List<string>();
    List<MetaCard> cardList = new List<MetaCard>();

    /// <summary>
    /// Set by each InvokeDialog_* method before InvokeDialog runs, and read later by the brag and
    /// cooldown code.
    /// </summary>
    RewardType rewardType = RewardType.Generic;
    /// <summary>
    /// True while a brag request is pending, so repeated presses send no second request until the
    /// response callback clears it.
    /// </summary>
    bool bragInAction = false;
    string bragCardFID = string.Empty;
    string bragGachaEventName = string.Empty;
    string bragMissionName = string.Empty;
    string bragMissionDifficult = string.Empty;
    MetaUTF8String bragPlayerName = string.Empty;

    UIButton uiButtonDismiss;
    /// <summary>
    /// Cooldown record for one reward type: when the last successful brag happened (UTC), the
    /// PlayerPrefs key it is saved under, and the minimum number of seconds before the brag button
    /// may show again.
    /// </summary>
    sealed class BragDataItem
    {
        public System.DateTime lastTime;
        public string prefKey;
        public float delayInSeconds;
    }

    /// <summary>
    /// Holds one entry per RewardType, filled in Start and saved to PlayerPrefs in DismissDialog.
    /// </summary>
    Dictionary<RewardType, BragDataItem> bragData = new Dictionary<RewardType, BragDataItem>();

    XUIButton buttonBrag = new XUIButton();
    /// <summary>
    /// Whether the pointer was held over the brag button on the previous frame; Update uses it to
    /// detect press, leave and release.
    /// </summary>
    bool bragButtonIsHeld = false;
    TimelineController bragTimelineController;
    Camera bragCamera;
    GameObject goSafePrefabInstance;
    TimelineController safeTimelineController;
    GameObject goPVPSafePrefabInstance;
    TimelineController pvpSafeTimelineController;
    GameObject goLevelUpPrefabInstance;
    TimelineController levelUpTimelineController;
    GameObject goMaxLevelPrefabInstance;
    TimelineController maxLevelTimelineController;
    GameObject goRarityPrefabInstance;
    TimelineController rarityTimelineController;
    private XUICard rewardCard;
    GameObject cardObject;
    /// <summary>
    /// Set when the rarity timeline reaches "Event: Card On" and cleared by SetupNextCard, so
    /// dismiss input is ignored while a card is still arriving.
    /// </summary>
    bool canDismiss = false;
    /// <summary>
    /// Reentrancy guard: true from the start of SetupNextCard until Update starts the next
    /// slide-on, so further calls during that window return early.
    /// </summary>
    bool inExitPhase = false;
    System.Action onComplete;
    /// <summary>
    /// True while a new card's assets load; Update polls the material manager and starts the rarity
    /// timeline once loading ends.
    /// </summary>
    bool waitLoad = false;
    string currfriendlyID;

    /// <summary>
    /// Creates a cooldown entry for each of the five reward types, with durations taken from the
    /// meta constants.
    /// </summary>
    void Start()
    {
        base.Start();

        SetupBragData(RewardType.Gacha, "UICardRewardLastBrag_Gacha", MetaConstsManager.metaConsts.bragBlockerDuration_Gacha);
        SetupBragData(RewardType.Generic, "UICardRewardLastBrag_Generic", MetaConstsManager.metaConsts.bragBlockerDuration_Generic);
        SetupBragData(RewardType.Mission, "UICardRewardLastBrag_Mission", MetaConstsManager.metaConsts.bragBlockerDuration_Mission);
        SetupBragData(RewardType.Property, "UICardRewardLastBrag_Property", MetaConstsManager.metaConsts.bragBlockerDuration_Property);
        SetupBragData(RewardType.PVP, "UICardRewardLastBrag_PVP", MetaConstsManager.metaConsts.bragBlockerDuration_PVP);
    }

    /// <summary>
    /// Builds a cooldown record and loads its last brag time from PlayerPrefs, where it is stored
    /// as a tick count.
    /// </summary>
    void SetupBragData(RewardType rewardType, string prefKey, float delayInSeconds)
    {
        BragDataItem item = new BragDataItem();
        item.delayInSeconds = delayInSeconds;
        // Fallback if the stored value is not a number; a missing key reads as "0", which parses
        // to the minimum DateTime, so the cooldown counts as already elapsed.
        item.lastTime = new System.DateTime(2000, 1, 1);

        item.prefKey = prefKey;

        string prefValue = PlayerPrefsHelper.ReadString(prefKey, "0");
        long ticks;
        if (long.TryParse(prefValue, out ticks))
        {
            item.lastTime = new System.DateTime(ticks);
        }

        bragData[rewardType] = item;
    }

    /// <summary>
    /// Finds and wires the child objects once; InvokeDialog calls it only while uiButtonDismiss is
    /// still null.
    /// </summary>
    void DoBindings()
    {
        uiButtonDismiss = Helper.FindInChildren<UIButton>(gameObject, "Button: Dismiss");
        uiButtonDismiss.onReleaseEvent += OnClickDismiss;

        // Each overlay timeline starts inactive and is moved 5000 units along negative x;
        // ShowMainAnim and SetupNextCard activate them as needed.
        goSafePrefabInstance = Helper.FindInChildren(gameObject, "Timeline Controller Safe Opening");
        goSafePrefabInstance.SetActive(false);
        goSafePrefabInstance.transform.localPosition = new Vector3(-5000.0f, 0.0f, 0.0f);
        safeTimelineController = goSafePrefabInstance.GetComponent<TimelineController>();
        safeTimelineController.EventCallback = SafeTimelineEventCallback;

        goPVPSafePrefabInstance = Helper.FindInChildren(gameObject, "Timeline Controller Safe Opening PVP");
        goPVPSafePrefabInstance.SetActive(false);
        goPVPSafePrefabInstance.transform.localPosition = new Vector3(-5000.0f, 0.0f, 0.0f);
        pvpSafeTimelineController = goPVPSafePrefabInstance.GetComponent<TimelineController>();
        pvpSafeTimelineController.EventCallback = SafeTimelineEventCallback;

        goLevelUpPrefabInstance = Helper.FindInChildren(gameObject, "Timeline Controller Card LevelUp");
        goLevelUpPrefabInstance.SetActive(false);
        goLevelUpPrefabInstance.transform.localPosition = new Vector3(-5000.0f, 0.0f, 0.0f);
        levelUpTimelineController = goLevelUpPrefabInstance.GetComponent<TimelineController>();
        levelUpTimelineController.EventCallback = LevelUpTimelineEventCallback;

        goMaxLevelPrefabInstance = Helper.FindInChildren(gameObject, "Timeline Controller Card MaxLevel");
        goMaxLevelPrefabInstance.SetActive(false);
        goMaxLevelPrefabInstance.transform.localPosition = new Vector3(-5000.0f, 0.0f, 0.0f);
        maxLevelTimelineController = goMaxLevelPrefabInstance.GetComponent<TimelineController>();
        maxLevelTimelineController.EventCallback = MaxLevelTimelineEventCallback;

        // The brag button is bound for border-colour animation, but Update drives its hold, leave
        // and click states from a raycast through the brag camera.
        buttonBrag.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Brag"), OnClickBrag, XUIButton.StateType.AnimateBorderColours);
        buttonBrag.InstallEventHandlers();

        // The brag timeline is rewound and disabled here; RarityTimelineEventCallback enables it
        // once the cooldown has passed.
        bragTimelineController = Helper.FindInChildren<TimelineController>(gameObject, "Timeline Controller Show Brag");
        bragTimelineController.Time = 0.0f;
        bragTimelineController.enabled = false;

        bragCamera = Helper.FindInChildren<Camera>(gameObject, "UICameraBragOverlay");
        // Swaps the brag camera in, forces one update of the dialog root, then restores the
        // previous camera, so the root is updated once against the brag overlay camera.
        Camera prevUICamera = uiDialogRoot.CameraUI;
        uiDialogRoot.CameraUI = bragCamera;
        uiDialogRoot.ForceUpdate();
        uiDialogRoot.CameraUI = prevUICamera;
    }

    void ShowDialog(bool state)
    {
        base.ShowDialog(state);
    }


    /// <summary>
    /// Jigsaw piece counts before and after this reward; Update blends between them to animate the
    /// progress bar.
    /// </summary>
    int prevJigsawPieces;
    int newJigsawPieces;

    static Dictionary<string, int> ald;
    /// <summary>
    /// Seconds left in the jigsaw progress animation; a value of zero or less means no animation is
    /// running.
    /// </summary>
    float jigsawTimer = -1;
    /// <summary>
    /// Runs three tasks each frame: it waits for card assets before starting the slide-on, animates
    /// jigsaw progress, and tracks pointer presses on the brag button.
    /// </summary>
    public void Update()
    {
        // The jigsaw branch is an else, so its timer does not count down until the card's assets
        // have finished loading.
        if (waitLoad)
        {
            if (!MonoSingletonAuto<CardMaterialManager>.Instance.AreAssetsLoading())
            {
                waitLoad = false;
                rarityTimelineController.gameObject.SetActive(true);                    
                rarityTimelineController.Time = 0.0f;
                rarityTimelineController.PlayRange("Range: Slide On");
                this.inExitPhase = false;
            }
        }
        else if (jigsawTimer > 0)
        {
            // The card is rebuilt from currfriendlyID each frame so its body text and definition
            // can be looked up.
            var card = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(currfriendlyID);
            jigsawTimer -= Time.deltaTime;
            // With the timer set to 2, t stays at 1 for the first second and falls to 0 over the
            // last second, so the bar pauses and then fills.
            float t = Mathf.Min(jigsawTimer, 1.0f);

            bool unlocked = false;
            // On the final frame the card counts as unlocked, and the text and rarity icon are
            // refreshed to the new piece count.
            if (t <= 0)
            {
                string rarity = XUICard.GetJigsawCardRarityOrLocked(currfriendlyID, -1);

                t = 0.0f;
                unlocked = true;
                string textBody = MonoSingletonAuto<MetaWeaponManager>.Instance.GetWeaponBasePartCardBodyText(card, newJigsawPieces, unlocked);
                rewardCard.PopulateBottomText(textBody);
                rewardCard.SetRarityIcon(rarity);
            }

            // Linear blend from prev to new; for example prev 3, new 4 and t 0.25 gives 3*0.25 +
            // 4*0.75 = 3.75.
            float lerp = prevJigsawPieces * t + newJigsawPieces * (1.0f - t);
            WeaponBasePartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBasePartCardDefinition;
            rewardCard.SetJigsawProgress(cardDef, lerp, unlocked);
        }

        // Emulates a button by hand: pressing over the brag button calls OnHold, sliding off calls
        // OnLeave, and releasing after a frame over it calls OnClick.
        if (Input.GetMouseButton(0) && bragCamera != null)
        {
            Ray ray = bragCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hitInfo;
            // The mask int.MinValue has only bit 31 set, so the ray tests only colliders on layer
            // 31.
            bool didHit = Physics.Raycast(ray, out hitInfo, 10000.0f, int.MinValue);
            bool isBragHit = didHit && (hitInfo.transform != null) && (hitInfo.transform.gameObject != null) && (hitInfo.transform.gameObject.name == "Button: Brag");
            // Acts only when the hit state changes, so OnHold and OnLeave fire once per transition
            // rather than every frame.
            if (isBragHit != bragButtonIsHeld)
            {
                bragButtonIsHeld = isBragHit;
                if (bragButtonIsHeld)
                {
                    buttonBrag.OnHold(buttonBrag.GetUIButton());
                }
                else
                {
                    buttonBrag.OnLeave(buttonBrag.GetUIButton());
                }
            }
        }
        else
        {
            // A release counts as a click only if the pointer was over the brag button on the last
            // frame it was down.
            if (bragButtonIsHeld)
            {
                bragButtonIsHeld = false;
                buttonBrag.OnClick(buttonBrag.GetUIButton());
            }
        }
    }

    /// <summary>
    /// Maps a stage index of 0 to 3 onto the names Easy, Medium, Hard and Extreme, passes that name
    /// to StageDifficulty, and prefixes the result with "MISSION_Page_"; for example, index 2
    /// passes "Hard".
    /// </summary>
    public void InvokeDialog_Mission(MissionData missionData, int stageIndex, List<MetaCard> cards, System.Action onComplete)
    {
        rewardType = RewardType.Mission;
        bragMissionName = missionData.NameRaw();

        bragMissionDifficult = string.Empty;
        // Any index outside 0 to 3 leaves the difficulty empty in the brag message.
        if ((stageIndex >= 0) && (stageIndex < 4))
        {
            string[] stageDifficulties = new string[] { "Easy", "Medium", "Hard", "Extreme" };
            bragMissionDifficult = ("MISSION_Page_" + missionData.StageDifficulty(stageIndex, stageDifficulties[stageIndex]));
        }
        else
        {
            bragMissionDifficult = string.Empty;
        }

        InvokeDialog(cards, null, onComplete);
    }

    /// <summary>
    /// Overload for callers that already have the difficulty name; it is prefixed the same way
    /// without a range check.
    /// </summary>
    public void InvokeDialog_Mission(MissionData missionData, string missionDifficult, List<MetaCard> cards, System.Action onComplete)
    {
        rewardType = RewardType.Mission;
        bragMissionName = missionData.NameRaw();
        bragMissionDifficult = "MISSION_Page_" + missionDifficult;

        InvokeDialog(cards, null, onComplete);
    }

    /// <summary>
    /// The opponent's name becomes an argument of the PVP brag message, and PVP also selects the
    /// PVP safe animation.
    /// </summary>
    public void InvokeDialog_PVP(MetaUTF8String playerName, List<MetaCard> cards, System.Action onComplete)
    {
        rewardType = RewardType.PVP;
        bragPlayerName = playerName;

        InvokeDialog(cards, null, onComplete);
    }

    public void InvokeDialog_Gacha(string eventName, List<MetaCard> cards, System.Action onComplete)
    {
        rewardType = RewardType.Gacha;
        bragGachaEventName = eventName;

        InvokeDialog(cards, null, onComplete);
    }

    public void InvokeDialog_Property(List<MetaCard> cards, System.Action onComplete)
    {
        rewardType = RewardType.Property;

        InvokeDialog(cards, null, onComplete);
    }

    public void InvokeDialog_Generic(List<MetaCard> cards, System.Action onComplete)
    {
        rewardType = RewardType.Generic;

        InvokeDialog(cards, null, onComplete);
    }


    /// <summary>
    /// Shared setup for all entry points: activates the dialog, makes it modal, and starts the
    /// safe-opening animation, whose "Event: Finished" event shows the first card.
    /// </summary>
    void InvokeDialog(List<MetaCard> cards, List<string> cardFriendlyIDs, System.Action onComplete)
    {
        gameObject.SetActive(true);
        FindDialogRoot();
        uiDialogRoot.Modal = true;

        // Bindings run once per dialog instance; later invocations reuse the found objects.
        if (uiButtonDismiss == null)
        {
            DoBindings();
        }

        this.onComplete = onComplete;
        // The list is stored by reference, not copied, and SetupNextCard takes cards from it with
        // Pop.
        this.cardList = cards;
        this.cardFriendlyIDs = cardFriendlyIDs;
        this.inExitPhase = false;

        if (this.rewardCard == null)
        {
            rewardCard = new XUICard();
        }
        
        this.bragButtonIsHeld = false;

        ShowMainAnim();

        ShowDialog(true);
        uiDialogRoot.ForceUpdate();

        // Registers the back-button handler; DismissDialog removes it.
        MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
    }

    /// <summary>
    /// PVP rewards use the PVP safe timeline and all other types use the standard one; both are
    /// rewound to 0 before they are shown.
    /// </summary>
    void ShowMainAnim()
    {
        if (this.rewardType == RewardType.PVP)
        {
            this.pvpSafeTimelineController.Time = 0.0f;
            goPVPSafePrefabInstance.SetActive(true);
        }
        else
        {
            this.safeTimelineController.Time = 0.0f;
            goSafePrefabInstance.SetActive(true);
        }
    }

    /// <summary>
    /// Advances to the next card, or closes the dialog when none remain. It is called from the safe
    /// and rarity "Finished" events, the dismiss handlers and a successful brag.
    /// </summary>
    void SetupNextCard()
    {
        this.bragTimelineController.Time = 0.0f;
        this.bragTimelineController.enabled = false;
        jigsawTimer = -1.0f;
        // The brag timeline and jigsaw timer are reset before this guard, so even an ignored call
        // hides the brag button and stops the jigsaw animation.
        if (this.inExitPhase)
        {
            return;
        }

        // From here until Update starts the slide-on, dismissing is off and further calls return
        // early.
        this.canDismiss = false;
        this.inExitPhase = true;

        if (this.rarityTimelineController != null)
        {
            this.rarityTimelineController.gameObject.SetActive(false);
            this.rarityTimelineController = null;
        }

        // Tears down the previous card: its visuals, the rarity prefab instance and the level-up
        // overlays.
        rewardCard.CleanUp();

        if (this.cardObject != null)
        {
            GameObject.Destroy(this.cardObject);
            this.cardObject = null;
        }

        if (goRarityPrefabInstance != null)
        {
            goRarityPrefabInstance.SetActive(false);
            GameObject.Destroy(goRarityPrefabInstance);
            goRarityPrefabInstance = null;
        }

        goLevelUpPrefabInstance.SetActive(false);
        goMaxLevelPrefabInstance.SetActive(false);

        // Stays false if both queues are empty or Bind fails, and either case closes the dialog.
        bool didAdd = false;
        if ((this.cardList != null) && (this.cardList.Count > 0))
        {
            // The MetaCard list takes priority; the friendly-ID list is read only when this one is
            // null or empty.
            MetaCard card = this.cardList.Pop();
            string rarity = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionRarity(card.externalID);
            currfriendlyID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID);
            // Cards that carry data are bragged as "friendlyID:value", and plain cards as the
            // friendly ID alone.
            if ((card.Data != null) && (card.Data.Length > 0))
            {
                bragCardFID = string.Format("{0}:{1}", currfriendlyID, card.GetValue());
            }
            else
            {
                bragCardFID = currfriendlyID;
            }

            if (Bind(rarity,currfriendlyID))
            {
                this.rewardCard.Populate(card);
                if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(card.externalID) == typeof(AbilityCard))
                {
                    AbilityCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(currfriendlyID) as AbilityCardDefinition;
                    // Level after this reward; multiples of 5 play the max-level overlay, and
                    // other levels above 1 play level-up with stars. For example, 3+2=5 plays
                    // max-level, 3+1=4 plays level-up, and 0+1=1 plays neither.
                    int newLevel = cardDef.level + card.GetValue();
                    if ((newLevel % 5) == 0)
                    {
                        this.maxLevelTimelineController.Time = 0.0f;
                        goMaxLevelPrefabInstance.SetActive(true);
                    }
                    else if (newLevel > 1)
                    {
                        this.levelUpTimelineController.Time = 0.0f;
                        goLevelUpPrefabInstance.SetActive(true);
                        this.rewardCard.ShowStarAnimation();
                    }
                }
                else if (MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(card.externalID) == typeof(WeaponBasePartCard))
                {
                    WeaponBasePartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(currfriendlyID) as WeaponBasePartCardDefinition;
                    if (cardDef != null)
                    {
                        // Piece counts for the animation: prev is one less than the current count,
                        // floored so it is never negative, and the card first shows the prev text
                        // and icon.
                        newJigsawPieces = MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType(cardDef.type);
                        if (newJigsawPieces > 0)
                        {
                            prevJigsawPieces = newJigsawPieces - 1;
                        }
                        else
                        {
                            prevJigsawPieces = newJigsawPieces;
                        }
                        // Two seconds of jigsaw animation: one second holding, then one second
                        // filling. See Update.
                        jigsawTimer = 2.0f;
                        string textBody = MonoSingletonAuto<MetaWeaponManager>.Instance.GetWeaponBasePartCardBodyText(card, prevJigsawPieces, false);
                        rewardCard.PopulateBottomText(textBody);
                        rewardCard.SetRarityIcon(XUICard.GetJigsawCardRarityOrLocked(currfriendlyID, prevJigsawPieces));
                    }
                }

                didAdd = true;
            }
        }
        else if ((this.cardFriendlyIDs != null) && (this.cardFriendlyIDs.Count > 0))
        {
            // Fallback path: cards known only by friendly ID always get the star animation.
            currfriendlyID = this.cardFriendlyIDs.Pop();
            bragCardFID = currfriendlyID;

            string rarity = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionRarity(currfriendlyID);

            if (Bind(rarity,currfriendlyID))
            {
                this.rewardCard.Populate(currfriendlyID);
                this.rewardCard.ShowStarAnimation();

                didAdd = true;
            }
        }

        // Setting waitLoad hands control to Update, which reveals the card once assets have
        // loaded.
        if (didAdd)
        {
            waitLoad = true;
        }
        else
        {
            waitLoad = false;
            DismissDialog();
        }
    }

    /// <summary>
    /// Instantiates the rarity animation prefab and builds the reward card inside it. It returns
    /// false only when the prefab instance comes back null.
    /// </summary>
    bool Bind(string rarity, string friendlyID)
    {
        this.goRarityPrefabInstance = null;
        // Jigsaw cards use their jigsaw rarity instead of the definition rarity.
        if (MonoSingletonAuto<CardDefinitionManager>.Instance.isJigsawCard(friendlyID))
        {
            rarity = XUICard.GetJigsawCardRarity(friendlyID);
        }
        // Any rarity not listed, including null or empty, uses the Common prefab.
        switch (rarity)
        {
            case ("Epic"):
                goRarityPrefabInstance = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCardRewardAnimEpic) as GameObject;
                break;
            case ("Legendary"):
                goRarityPrefabInstance = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCardRewardAnimLegendary) as GameObject;
                break;
            case ("Rare"):
                goRarityPrefabInstance = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCardRewardAnimRare) as GameObject;
                break;
            case ("Uncommon"):
                goRarityPrefabInstance = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCardRewardAnimUncommon) as GameObject;
                break;
            case ("Common"):
            default:
                goRarityPrefabInstance = GameObject.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCardRewardAnimCommon) as GameObject;
                break;
        }

        if (goRarityPrefabInstance == null)
        {
            return false;
        }

        // PrefabLink.Awake is called by hand on every link, inactive ones included, so linked
        // content exists before the card is built.
        PrefabLink[] prefabLinks = goRarityPrefabInstance.GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink pl in prefabLinks)
        {
            pl.Awake();
        }

        // Parented under the dialog and moved to the same offset as the other overlays; it stays
        // inactive until Update starts the slide-on.
        goRarityPrefabInstance.transform.parent = this.gameObject.transform;
        goRarityPrefabInstance.transform.localPosition = new Vector3(-5000.0f, 0.0f, 0.0f);

        rarityTimelineController = goRarityPrefabInstance.GetComponent<TimelineController>();
        rarityTimelineController.EventCallback = RarityTimelineEventCallback;
        rarityTimelineController.gameObject.SetActive(false);
        // The card is built in the parent of "UI Reward Card", and that parent's existing children
        // are hidden first.
        GameObject rarityGameObject = Helper.FindInChildren(goRarityPrefabInstance, "UI Reward Card");
        rarityGameObject = rarityGameObject.transform.parent.gameObject;
        Helper.SetChildrenActive(rarityGameObject.transform, false);
        cardObject = rewardCard.CreateRewardCard(rarityGameObject.transform, friendlyID, true);
        this.rewardCard.Bind(this.cardObject,false);
        // Undoes the UI definition scale so the card appears at the prefab's own size.
        cardObject.GetComponent<UIElement>().Scale = new Vector2(1.0f / UIManager.DefinitionScalar, 1.0f / UIManager.DefinitionScalar);

        // Buttons and box colliders on the container are disabled, so the card takes no input and
        // dismissing goes through the dismiss button.
        UIButton[] buttons = rarityGameObject.GetComponents<UIButton>();
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].enabled = false;
        }

        BoxCollider[] boxColliders = rarityGameObject.GetComponents<BoxCollider>();
        for (int i = 0; i < boxColliders.Length; ++i)
        {
            boxColliders[i].enabled = false;
        }

        return true;
    }

    /// <summary>
    /// Final teardown, reached from SetupNextCard when no card is left.
    /// </summary>
    void DismissDialog()
    {
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

        // Cooldown times are written to PlayerPrefs only here, so a brag's timestamp is kept only
        // after the dialog closes this way.
        foreach (BragDataItem bragDataItem in bragData.Values)
        {
            PlayerPrefsHelper.WriteString(bragDataItem.prefKey, bragDataItem.lastTime.Ticks.ToString());
        }

        goSafePrefabInstance.SetActive(false);
        goPVPSafePrefabInstance.SetActive(false);
        goLevelUpPrefabInstance.SetActive(false);
        goMaxLevelPrefabInstance.SetActive(false);

        ShowDialog(false);
        uiDialogRoot.Modal = false;

        // The caller's callback runs last, after the dialog is hidden and no longer modal.
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Searches all loaded instances, inactive ones included, for a dialog whose game object has
    /// the given name; returns null if there is no match.
    /// </summary>
    public static ModalCardRewardDialog FindDialogObject(string dlgName)
    {
        Object[] objects = Resources.FindObjectsOfTypeAll(typeof(ModalCardRewardDialog));
        ModalCardRewardDialog[] dialogs = objects as ModalCardRewardDialog[];
        foreach (ModalCardRewardDialog dlg in dialogs)
        {
            if (dlg.gameObject.name == dlgName)
            {
                return dlg;
            }
        }

        return null;
    }

    /// <summary>
    /// Reports whether the dialog named "UIRoot:CardRewardDialog" exists and is active in the
    /// hierarchy.
    /// </summary>
    public static bool IsActive()
    {
        ModalCardRewardDialog dlg = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
        if (dlg != null)
            return dlg.gameObject.activeInHierarchy;
        return false;
    }

    /// <summary>
    /// Goes through the dismiss handler, so it does nothing until the current card has reached
    /// "Event: Card On".
    /// </summary>
    public void ForceNextCard()
    {
        OnClickDismiss(null);
    }

    /// <summary>
    /// Posts a brag message for the current card to cartel chat. On success it stamps the cooldown
    /// and advances to the next card.
    /// </summary>
    void OnClickBrag(UIControl uiControl)
    {
        if (bragInAction)
        {
            return; // don't hammer server
        }

        bragInAction = true;

        // Each message is a localisation key followed by its arguments: the card ID plus the
        // context set by the InvokeDialog_* method.
        string[] body = null;
        switch (rewardType)
        {
            case RewardType.Gacha:
                body = new string[] { "CARTELMESSAGE_Brag_Gacha", bragCardFID, bragGachaEventName };
                break;
            case RewardType.Mission:
                body = new string[] { "CARTELMESSAGE_Brag_Mission", bragCardFID, bragMissionDifficult, bragMissionName };
                break;
            case RewardType.Property:
                body = new string[] { "CARTELMESSAGE_Brag_Property", bragCardFID };
                break;
            case RewardType.PVP:
                body = new string[] { "CARTELMESSAGE_Brag_PVP", bragCardFID, bragPlayerName };
                break;
            default:
                body = new string[] { "CARTELMESSAGE_Brag_Generic", bragCardFID };
                break;
        }
        
        if (body != null)
        {
            UIHelper.ShowServerWaitDialog();
            // The callback clears the in-flight flag whether or not the request succeeded.
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelChatPutNew(body, (bool errorOccurred) =>
            { 
                this.bragInAction = false;
                if (!errorOccurred)
                {
                    // Only a successful brag starts the cooldown for this reward type; after an
                    // error the card stays shown.
                    bragData[rewardType].lastTime = System.DateTime.UtcNow;
                    UIHelper.DismissServerWaitDialog();
                    this.SetupNextCard();
                }
                else
                {
                    UIHelper.DismissServerWaitDialog();
                    ServerErrorHandler.ProcessServerError();
                }
            });
        }
        else
        {
            bragInAction = false;
        }
    }

    /// <summary>
    /// Back-button handler; it follows the same canDismiss rule as the dismiss button.
    /// </summary>
    void OnAndroidBackButton()
    {
        OnClickDismiss(uiButtonDismiss);
    }

    /// <summary>
    /// Moves to the next card only after "Event: Card On", so dismissing cannot cut short the
    /// card's arrival.
    /// </summary>
    void OnClickDismiss(UIControl uiControl)
    {
        if (canDismiss)
        {
            this.SetupNextCard();
        }
    }

    /// <summary>
    /// Shared by both safe timelines; their "Event: Finished" event shows the first card.
    /// </summary>
    private TimelineEventCallbackData.ReturnType SafeTimelineEventCallback(TimelineEventCallbackData cbData)
    {
        if ((cbData.EventType == TimelineEvent.EventTypes.OnStartTime) && (cbData.TimelineEvent.name == "Event: Finished"))
        {
            this.SetupNextCard();
        }

        return TimelineEventCallbackData.ReturnType.Continue;
    }

    private TimelineEventCallbackData.ReturnType LevelUpTimelineEventCallback(TimelineEventCallbackData cbData)
    {
        return TimelineEventCallbackData.ReturnType.Continue;
    }

    private TimelineEventCallbackData.ReturnType MaxLevelTimelineEventCallback(TimelineEventCallbackData cbData)
    {
        return TimelineEventCallbackData.ReturnType.Continue;
    }

    /// <summary>
    /// Drives each card's animation: "Event: Card On" enables dismissing and maybe the brag button,
    /// and "Event: Finished" advances to the next card.
    /// </summary>
    private TimelineEventCallbackData.ReturnType RarityTimelineEventCallback(TimelineEventCallbackData cbData)
    {
        if (cbData.EventType == TimelineEvent.EventTypes.OnStartTime)
        {
            if (cbData.TimelineEvent.name == "Event: Finished")
            {
                this.SetupNextCard();
            }
            else if (cbData.TimelineEvent.name == "Event: Card On")
            {
                this.canDismiss = true;
                // The brag button shows only if the player belongs to a cartel, meaning the
                // profile's CartelUID is valid.
                if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
                {
                    BragDataItem bragDataItem = null;
                    if (bragData.TryGetValue(rewardType, out bragDataItem))
                    {
                        // The brag button shows only after the cooldown for this reward type has
                        // passed since the last successful brag.
                        if ((System.DateTime.UtcNow - bragDataItem.lastTime).TotalSeconds > bragDataItem.delayInSeconds)
                        {
                            bragTimelineController.Time = 0.0f;
                            bragTimelineController.enabled = true;
                        }
                    }
                }
            }
        }

        return TimelineEventCallbackData.ReturnType.Continue;
    }

};
