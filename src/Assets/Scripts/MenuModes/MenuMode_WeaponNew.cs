using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#if WEAPONMANAGER_NESTED_CRAFT_TYPES // CraftWeaponTypes and CraftWeaponPartTypes are global enums in this build
using CraftWeaponPartTypes = WeaponManager.CraftWeaponPartTypes;
using CraftWeaponTypes = WeaponManager.CraftWeaponTypes;
#endif

public sealed class MenuMode_WeaponNew : MenuMode
{
    public enum Mode
    {
        Weapon,
        Parts,
    }

    public enum ActionMode
    {
        None,       // disable button
        Edit,       // taking you to edit mode
        Equip,      // equips a part you have unlocked
        Equipped,   // disables button
        BuyCash,    // buys a part with cash and swaps to it
        BuyGold,    // buys a part with gold and swaps to it
        BuyToken,   // buys a part with token and swaps to it
    }

    // MENU MODE INTERFACE ==========================================================

    public static readonly string modeScene = "MenuScene_WeaponNew";
    
    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        GameObject goRoot = MenuController.GetSceneRootNode(modeScene);

        uiButtonBody = Helper.FindInChildren<UIButton>(goRoot, "Button: Body");
        uiButtonClip = Helper.FindInChildren<UIButton>(goRoot, "Button: Clip");
        uiButtonSpecial = Helper.FindInChildren<UIButton>(goRoot, "Button: Special");
        uiButtonTrigger = Helper.FindInChildren<UIButton>(goRoot, "Button: Trigger");
        uiButtonStyle = Helper.FindInChildren<UIButton>(goRoot, "Button: Style");

        if (uiButtonBody)
        {
            buttonBody.Bind(uiButtonBody, OnClickBody, XUIButton.StateType.AnimateBorderColours);
            uiTextBody = Helper.FindInChildren<UITextBlock>(uiButtonBody, "TextBlock");
        }

        if (uiButtonClip)
        {
            buttonClip.Bind(uiButtonClip, OnClickClip, XUIButton.StateType.AnimateBorderColours);
            uiTextClip = Helper.FindInChildren<UITextBlock>(uiButtonClip, "TextBlock");
        }

        if (uiButtonSpecial)
        {
            buttonSpecial.Bind(uiButtonSpecial, OnClickSpecial, XUIButton.StateType.AnimateBorderColours);
            uiTextSpecial = Helper.FindInChildren<UITextBlock>(uiButtonSpecial, "TextBlock");
        }

        if (uiButtonStyle)
        {
            buttonStyle.Bind(uiButtonStyle, OnClickStyle, XUIButton.StateType.AnimateBorderColours);
            uiTextStyle = Helper.FindInChildren<UITextBlock>(uiButtonStyle, "TextBlock");
        }

        if (uiButtonTrigger)
        {
            buttonTrigger.Bind(uiButtonTrigger, OnClickTrigger, XUIButton.StateType.AnimateBorderColours);
            uiTextTrigger = Helper.FindInChildren<UITextBlock>(uiButtonTrigger, "TextBlock");
        }

        detailsPanel.Bind(Helper.FindInChildren(goRoot, "Grid: WeaponDetails"), this);
        namePanel.Bind(Helper.FindInChildren(goRoot, "Grid: WeaponName"), this);
        iconPanel = Helper.FindInChildren<UIGrid>(goRoot, "Grid: PartIcons");
        uiBorderProgressSlider = Helper.FindInChildren<UIGrid>(goRoot, "Grid:Progress");
        uiGridWeaponScreen = Helper.FindInChildren<UIGrid>(goRoot, "Grid: WeaponScreen");

        goEquippedPrefabInstance = Helper.FindInChildren(goRoot, "Timeline Controller Weapon Equip");
        equippedTimelineController = goEquippedPrefabInstance.GetComponent<ZALVATIA.TimelineController>();
        equippedTimelineController.EventCallback = EquippedTimelineEventCallback;
        equippedTextBlock = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: EquippedName");

        craftingEditor.Init();
        EnumerateWeaponCameras(Helper.FindInChildren<Transform>(goRoot, "CraftWeaponView").gameObject);
        SetWeaponStages();
    }

    public bool SelectBestPart(string bonusType)
    {
        string bestType = craftingEditor.FindBestPart(craftingEditor.editingWeaponType, bonusType);
        if (bestType != null)
        {
            SetModeFromType(bestType);
            return true;
        }

        return false;
    }

    public void SetModeFromType(string partType)
    {
        NamePanel.EquipMode equipMode = 0;

        switch (partType)
        {
            case "Feed":        equipMode = NamePanel.EquipMode.Feed; break;
            case "Barrel":      equipMode = NamePanel.EquipMode.Barrel; break;
            case "Body":        equipMode = NamePanel.EquipMode.Body; break;
            case "Accessory":   equipMode = NamePanel.EquipMode.Accessory; break;
            case "Skin":        equipMode = NamePanel.EquipMode.Style; break;
        }

        namePanel.SetMode(equipMode);
    }

    public static MenuMode_WeaponNew GetMenuMode()
    {
        return MenuController.Instance.RawLogicMode(MenuController.MenuModes.weapon) as MenuMode_WeaponNew;
    }

    public static bool GetAffordablePart()
    {
        MenuMode_WeaponNew mode = GetMenuMode();
        if (mode != null)
        {
            string weaponType;
            mode.bestPartExternalID = mode.craftingEditor.FindAffordablePart(out weaponType);
            if (mode.bestPartExternalID >= 0)
            {
                mode.bestPartWeaponType = weaponType;
                return true;
            }
        }

        return false;
    }

    public static string GetBestGunType()
    {
        MenuMode_WeaponNew mode = GetMenuMode();
        if (mode != null && mode.bestPartExternalID >= 0)
        {
            return TextManager.Msg("WEAP_Name_" + mode.bestPartWeaponType);
        }

        return string.Empty;
    }

    public static string GetBestPartType()
    {
        MenuMode_WeaponNew mode = GetMenuMode();
        if (mode != null && mode.bestPartExternalID >= 0)
        {
            WeaponCraftPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(mode.bestPartExternalID) as WeaponCraftPartCardDefinition;
            if (partDef != null)
            {
                return TextManager.Msg("WEPPART_" + partDef.friendlyID);
            }
        }

        return string.Empty;
    }

    public static WeaponManager.CraftingEditor CraftingWeaponEditor()
    {
        MenuMode_WeaponNew mode = GetMenuMode();
        if (mode != null)
        {
            return mode.craftingEditor;
        }
        return null;
    }

    public static void ClearBestWeaponPart()
    {
        MenuMode_WeaponNew mode = MenuController.Instance.RawLogicMode(MenuController.MenuModes.weapon) as MenuMode_WeaponNew;
        if (mode != null)
        {
            mode.bestPartExternalID = -1;
            mode.bestPartWeaponType = string.Empty;
        }
    }

	public override void Begin(MenuController menuController, int prevMode)
	{
        if (prevMode != (int) MenuController.MenuModes.pickAWeaponTutorial)
        {
            prevMode = (int) MenuController.MenuModes.profile;
        }

        oldPrevMode = prevMode;

        base.Begin(menuController, prevMode);

        InitWeaponCamera();
        UpdateWeaponCamera(craftingEditor.editingWeaponType, craftingEditor.editingPartType, currentMode == Mode.Weapon);

        NotifyIcon_Weapons.SetHasNewContent(false);

        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();

        iconPanel.Visibility = UIElement.VisibilityType.Hidden;
        ModalTopStripDialog.ShowBackButton(OnClickClose);

        goEquippedPrefabInstance.SetActive(false);

		currentMode = Mode.Weapon;
        ActivatePrevNextButtons();
        GoFullScreen(false);		
        
        if (bestPartExternalID != -1)
        {
            WeaponCraftPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(bestPartExternalID) as WeaponCraftPartCardDefinition;
            if (partDef != null)
            {
                WeaponManager.CraftingWeapon weapon = craftingEditor.weaponTypeToCraftWeaponMap[bestPartWeaponType];
                weapon.partTypeToCurrentPartMap[partDef.partType] = partDef.friendlyID;
                SetModeFromType(partDef.partType);
                currentMode = Mode.Parts;
                ActivatePrevNextButtons();
                GoFullScreen(true);
            }
            bestPartExternalID = -1;
        }
        else if (selectBestBonusType != null)
        {
            SelectBestPart(selectBestBonusType);
            selectBestBonusType = null;
            currentMode = Mode.Parts;
            ActivatePrevNextButtons();
            GoFullScreen(true);

            TutorialDialog.DoBuyWeaponPart();
        }

        Populate();
		RefreshWeapon_Async(true);

        stationaryTimer = 5.0f;
        requestUseWeaponID = null;

        MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(modeScene);
	}

    public override void Shutdown(MenuController menuController)
    {
        craftingEditor.DestroyWeaponObjects();
    }

    private void OnClickClose(UIControl uiControl)
    {
        if (currentMode == Mode.Parts)
        {
            currentMode = Mode.Weapon;
            craftingEditor.SelectEquippedPart();
            ActivatePrevNextButtons();
            GoFullScreen(false);
            Populate();
            RefreshWeapon_Async(false);
        }
        else
        {
            MenuController.TransitionToPreviousMode();
        }
    }

    public void PlayEquipTimeline(int partID)
    {
        equippedTimelineController.Time = 0.0f;
        if (equippedTextBlock)
        {
            equippedTextBlock.Text = craftingEditor.CurrentPartName() + " " + TextManager.Msg("BTN_Equipped");
        }
        goEquippedPrefabInstance.SetActive(true);
    }

    private ZALVATIA.TimelineEventCallbackData.ReturnType EquippedTimelineEventCallback(ZALVATIA.TimelineEventCallbackData cbData)
    {
        return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
    }

    public void InitWeaponCamera()
    {
        Vector3 farPosition = weaponTypeToCameraMap[craftingEditor.editingWeaponType].wholeViewCamera.position;
        farPosition.x += 12;
        dampedCameraSourceRotation = Quaternion.identity;
        dampedCameraSourcePosition = farPosition;
        dampedCameraTime = 0.5f;
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);

        if (namePanel != null)
        {
            SetPartButtonColours(namePanel.GetMode());
        }

        if (false == craftingEditor.Busy())
        {
            GameObject weaponRoot = craftingEditor.GetWeaponRoot(craftingEditor.editingWeaponType);
            if (weaponRoot != null)
            {
                if (currentMode == Mode.Weapon || rotatePartCamera)
                {
                    stationaryTimer += Time.deltaTime;

                    Vector3 targetVelocity = Vector3.zero;
                    if (stationaryTimer > 5.0f)
                    {
                        targetVelocity.x = Mathf.Min(10.0f, stationaryTimer * 2.0f - 2.5f);
                    }

                    velocity += (targetVelocity - velocity) * 0.05f;

                    if (mouseDragActive == false)
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            Camera curOrbitCamera = MenuController.GetSceneCamera(MenuController.CurrentPrimaryMenuScene());
                            Ray ray = curOrbitCamera.ScreenPointToRay(Input.mousePosition);
                            RaycastHit hit;
                            bool hitUI = Physics.Raycast(ray.origin, ray.direction, out hit, 1000.0f);
                            if (hitUI == false)
                            {
                                mouseDragActive = true;
                                previousMouseDragPos = Input.mousePosition;
                                currentMouseDragPos = Input.mousePosition;
                            }
                        }
                    }
                    else
                    {
                        if (Input.GetMouseButtonUp(0))
                        {
                            mouseDragActive = false;
                        }
                        else
                        {
                            stationaryTimer = 0.0f;

                            currentMouseDragPos = Input.mousePosition;
                            velocity += (currentMouseDragPos - previousMouseDragPos) * 2.0f;
                            previousMouseDragPos = currentMouseDragPos;
                        }
                    }

                    weaponRoot.transform.Rotate(Vector3.up, -velocity.x * Time.deltaTime, Space.World);
                    weaponRoot.transform.Rotate(Vector3.right, velocity.y * Time.deltaTime, Space.World);
                }
                else
                {
                    weaponRoot.transform.localRotation = Quaternion.Slerp(weaponRoot.transform.localRotation, Quaternion.Euler(new Vector3(320, 40, 45)), 0.1f);
                }
            }
        }

        UpdateWeaponCamera(craftingEditor.editingWeaponType, craftingEditor.editingPartType, currentMode == Mode.Weapon);
    }

    private void OnClickPrevious(UIControl uiControl)
    {
        if (ignoreButtons)
        {
            return;
        }

        if (currentMode == Mode.Weapon)
        {
            craftingEditor.SelectPreviousWeapon();
            RefreshWeapon_Async(true);
            InitWeaponCamera();
        }
        else
        {
            craftingEditor.SelectPreviousPart();
            PlaySwitchPartAudio();
            RefreshWeapon_Async(false);
        }

        Populate();
    }

    private void OnClickNext(UIControl uiControl)
    {
        if (ignoreButtons)
        {
            return;
        }

        if (currentMode == Mode.Weapon)
        {
            craftingEditor.SelectNextWeapon();
            RefreshWeapon_Async(true);
            InitWeaponCamera();
        }
        else
        {
            craftingEditor.SelectNextPart();
            PlaySwitchPartAudio();
            RefreshWeapon_Async(false);
        }

        Populate();
    }

    public void OnClickAction(UIControl uiControl)
    {
        if (ignoreButtons)
        {
            return;
        }

        switch (currentAction)
        {
            case ActionMode.Edit:
                {
                    if (currentMode == Mode.Weapon)
                    {
                        SetPartMode(namePanel.GetMode());
                        Populate();
                    }
                    break;
                }

            case ActionMode.Equip:
                {
                    int partID = craftingEditor.CurrentPartExternalID();
                    MetaCard outCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partID);
                    if (outCard != null)
                    {
                        Fabric.EventManager.Instance.PostEvent("Hud/AssignWeapon");

                        MetaID storeWeaponID = requestUseWeaponID == null ? MonoSingletonAuto<ProfileManager>.Instance.GetWeapon() : requestUseWeaponID;
                        craftingEditor.EditingWeapon().CommitToProfile(storeWeaponID, partID, (bool error) =>
                        {
                            PlayEquipTimeline(partID);
                            Populate();

                            if (error)
                            {
                                ServerErrorHandler.ProcessServerError();
                            }
                            return true;
                        });
                    }

                    break;
                }

            case ActionMode.BuyCash:
            case ActionMode.BuyGold:
            case ActionMode.BuyToken:
                {
                    detailsPanel.buttonAction.DisableButton();
                    int partID = craftingEditor.CurrentPartExternalID();
                    List<PurchaseItem> purchase = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardIDAndContext(partID, "weapon");
                    if (purchase != null)
                    {
                        ServerDataManager.ServerResponseDel onPurchaseRequestComplete = (bool error) =>
                        {
                            if (!error)
                            {
                                MonoSingleton<MenuController>.Instance.StartCoroutine(PurchaseWeaponPart_Async(purchase[0], partID));
                            }
                            else
                            {
                                OnClickPurchaseWeaponPartAnalytics(purchase[0], AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
                                detailsPanel.buttonAction.EnableButton();
                            }
                        };

                        if (purchase[0].CanBuyWithGold)
                        {
                            MenuMode_Helpers.AttemptPurchaseWithGold(purchase[0].DiscountGoldCost, onPurchaseRequestComplete, null);
                        }
                        else if (purchase[0].CanBuyWithCash)
                        {
                            MenuMode_Helpers.AttemptPurchaseWithCash(purchase[0].DiscountCashCost, onPurchaseRequestComplete);
                        }
                        else
                        {
                            MenuMode_Helpers.AttemptPurchaseWithToken(purchase[0].DiscountTokenCost, onPurchaseRequestComplete);
                        }
                    }
                    else
                    {
                        detailsPanel.buttonAction.EnableButton();
                    }
                    break;
                }
        }
    }

    public void ActivatePrevNextButtons()
    {
        bool hidePrevNext = (currentMode == Mode.Weapon && MetaConstsManager.metaConsts.availableWeaponTypes.Length < 2);
        namePanel.uiButtonNext.Disabled = hidePrevNext;
        namePanel.uiButtonPrev.Disabled = hidePrevNext;
        namePanel.uiImageNext.Visibility = (hidePrevNext) ? UIElement.VisibilityType.Hidden : UIElement.VisibilityType.Visible;
        namePanel.uiImagePrev.Visibility = (hidePrevNext) ? UIElement.VisibilityType.Hidden : UIElement.VisibilityType.Visible;
    }

    private void OnClickPurchaseWeaponPartAnalytics(PurchaseItem item, AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
    {

        string errorString = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected)
            ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString()
                : string.Empty;

        MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, errorString,
                "Weapon_Part",
                item.id, 1,
                MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, MenuMode_Helpers.cachedPurchaseCost_TokenSpent,
                MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeWeapon"));
    }

    private System.Collections.IEnumerator PurchaseWeaponPart_Async(PurchaseItem item, int partID)
    {
        bool responseComplete = false;
        bool responseError = false;

        MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();

        MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(item.id, (bool error) =>
        {
            responseError = error;
            responseComplete = true;
        });

        while (!responseComplete)
            yield return null;

        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
            yield break; // out of the coroutine
        }

        this.OnClickPurchaseWeaponPartAnalytics(item, AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);
        
        MetaCard outCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partID);
        if (outCard != null)
        {
            responseComplete = false;

            // equip part
            MetaID storeWeaponID = requestUseWeaponID == null ? MonoSingletonAuto<ProfileManager>.Instance.GetWeapon() : requestUseWeaponID;
            craftingEditor.EditingWeapon().CommitToProfile(storeWeaponID, partID, (bool error) =>
            {
                PlayEquipTimeline(partID);

                responseComplete = true;
                responseError = error;
                return true;
            });

            while (!responseComplete)
                yield return null;

            if (responseError)
            {
                ServerErrorHandler.ProcessServerError();
                yield break; // out of the coroutine
            }
        }

        Populate();
        detailsPanel.buttonAction.EnableButton();
    }

	private void Populate()
	{
        namePanel.Populate();
        detailsPanel.Populate();
        iconPanel.Visibility = (currentMode == Mode.Weapon) ? UIElement.VisibilityType.Hidden : UIElement.VisibilityType.Visible;

        if (currentMode == Mode.Parts)
        {
            int equippedPartCount;
            int totalPartCount;
            craftingEditor.GetPartCounts(out equippedPartCount, out totalPartCount);
            uiBorderProgressSlider.ColumnDefinitions[0].Width = new UIGridLength(equippedPartCount, UIGridUnitType.Star);
            uiBorderProgressSlider.ColumnDefinitions[1].Width = new UIGridLength(1, UIGridUnitType.Star);
            uiBorderProgressSlider.ColumnDefinitions[2].Width = new UIGridLength(totalPartCount - 1 - equippedPartCount, UIGridUnitType.Star);
            uiBorderProgressSlider.InvalidateArrange();
            uiBorderProgressSlider.InvalidateMeasure();
            uiBorderProgressSlider.InvalidateMesh();
        }

        DoTutorialArrow();
    }

    private void DoTutorialArrow()
    {
        bool moveToJob = false;

        int currWeaponExternalID = UITutorialArrowHelpers.GetFocusOn_Weapons();
        if (currWeaponExternalID != 0)
        {
            if (MonoSingletonAuto<WeaponManager>.Instance.AlreadyEquippedTutorialWeapon() == true
                || UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseEdit
                || UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseWeapon
                || UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectJob)
            {
                moveToJob = true;
            }
            else
            {
                bool isUnavailable = false;
                MetaCard outCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(currWeaponExternalID);
                // check if you own weapon
                if (outCard != null)
                {
                    isUnavailable = false;
                }
                else
                {
                    isUnavailable = true;

                    // check if you can afford it
                    List<PurchaseItem> purchase = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardIDAndContext(currWeaponExternalID, "weapon");
                    if (purchase != null
                        && purchase[0].CanBuyWithCash
                        && MonoSingletonAuto<ProfileManager>.Instance.Cash() >= purchase[0].CashCost)
                    {
                        isUnavailable = false;
                    }
                }

                if (isUnavailable)
                {
                    moveToJob = true;
                }
                else
                {
                    if (currentMode == Mode.Weapon)
                    {
                        if (craftingEditor.editingWeaponType != CraftWeaponTypes.Automatic.ToString())
                        {
                            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectNext;
                        }
                        else
                        {
                            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectEdit;
                        }
                    }
                    else
                    {
                        if (namePanel.GetMode() != NamePanel.EquipMode.Barrel)
                        {
                            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectBarrel;
                        }
                        else
                        {
                            if (craftingEditor.CurrentPartExternalID() < currWeaponExternalID)
                            {
                                UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectNext;
                            }
                            else if (craftingEditor.CurrentPartExternalID() > currWeaponExternalID)
                            {
                                UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectPrev;
                            }
                            else
                            {
                                UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectBuy;
                            }
                        }
                    }
                }
            }

            if (moveToJob)
            {
                if (currentMode == Mode.Parts)
                {
                    if (MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial
                        && UITutorialArrowHelpers.tutorialType < UITutorialArrowHelpers.TutorialType.UpgradeWeapon_NextJob)
                    {
                        TutorialDialog.DoWeaponTutorial_NextJob();
                    }
                    else
                    {
                        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseEdit;
                    }
                }
                else
                {
                    UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseWeapon;
                }
            }

            switch (UITutorialArrowHelpers.tutorialType)
            {
                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectEdit:
                    UITutorialArrow.Track(detailsPanel.uiButtonAction, UITutorialArrow.Position.AboveLeft, UITutorialArrow.ZTrack.Relative, 10);
                    break;

                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectBarrel:
                    UITutorialArrow.Track(uiButtonTrigger, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10);
                    break;

                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectNext:
                    UITutorialArrow.Track(namePanel.uiButtonNext, UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
                    break;

                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectPrev:
                    UITutorialArrow.Track(namePanel.uiButtonPrev, UITutorialArrow.Position.Right, UITutorialArrow.ZTrack.Relative, 10);
                    break;

                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectBuy:
                    UITutorialArrow.Track(detailsPanel.uiButtonAction, UITutorialArrow.Position.AboveLeft, UITutorialArrow.ZTrack.Relative, 10);
                    break;

                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_NextJob:
                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseEdit:
                case UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseWeapon:
                    UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10);
                    break;

                case UITutorialArrowHelpers.TutorialType.None:
                    UITutorialArrow.Remove();
                    MonoSingletonAuto<TutorialEventManager>.Instance.Consume("upgradeWeapon");
                    break;
            }
        }
    }

    public override void End(MenuController menuController, int nextMode)
    {
        Camera menuCamera = MenuController.GetSceneCamera(modeScene);

        int missingParts = MonoSingletonAuto<ProfileManager>.Instance.BaseWeaponPiecesMissing(craftingEditor.editingWeaponType, "Common");
        if (missingParts <= 0)
        {
            craftingEditor.SelectEquippedPart();
            RefreshWeapon_Async(false);
        }

        if (requestUseWeaponID != null && MonoSingletonAuto<ProfileManager>.Instance.GetWeapon() != requestUseWeaponID)
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestUseWeapon(requestUseWeaponID, (bool error) => 
            {
            });
        }

        ModalTopStripDialog.HideBackButton();
        GoFullScreen(false);
        RemoveButtonHandlers();
        RemoveEventListeners();

        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeWeapon") && UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectCloseWeapon)
        {
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeWeapon_SelectJob;
        }

        NotifyIcon_Weapons.SetHasNewContent(false);
    }

    public void GoFullScreen(bool fullscreen)
    {
        if (fullscreen)
        {
            ModalBottomStripDialog.Disable();
            uiGridWeaponScreen.Margin.bottom = 0;
        }
        else
        {
            if (oldPrevMode == (int)MenuController.MenuModes.pickAWeaponTutorial)
            {
                ModalBottomStripDialog.Disable();
                uiGridWeaponScreen.Margin.bottom = 0;
            }
            else
            {
                ModalBottomStripDialog.Enable();
                uiGridWeaponScreen.Margin.bottom = 154;
            }
        }
    }

    public void RefreshWeapon_Async(bool setRotation = false)
    {
        ignoreButtons = true;
        ModalBottomStripDialog.SetIgnoreButtons(true);
        ModalTopStripDialog.SetIgnoreButtons(true);

        ResetRotation(setRotation);

        craftingEditor.Refresh_Async(() =>
         {
             ignoreButtons = false;
             ModalBottomStripDialog.SetIgnoreButtons(false);
             ModalTopStripDialog.SetIgnoreButtons(false);

             ResetRotation(setRotation);

             int missingParts = MonoSingletonAuto<ProfileManager>.Instance.BaseWeaponPiecesMissing(craftingEditor.editingWeaponType, "Common");
             if (missingParts <= 0)
             {
                 MetaCard[] weaponBases = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseCards();
                 foreach (MetaCard card in weaponBases)
                 {
                     WeaponBaseCardDefinition weaponBaseCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBaseCardDefinition;
                     if (weaponBaseCardDefinition.type == craftingEditor.editingWeaponType)
                     {
                         requestUseWeaponID = card.internalID;
                     }
                 }
             }

             return true;
         });
    }

    public void ResetRotation(bool setRotation = false)
    {
        if (setRotation)
        {
            WeaponManager.CraftingWeapon weapon = craftingEditor.weaponTypeToCraftWeaponMap[craftingEditor.editingWeaponType];
            if (weapon != null && weapon.weaponRoot != null)
            {
                weapon.weaponRoot.transform.localRotation = Quaternion.Euler(new Vector3(320, 40, 45));
            }
        }
    }
    
    // NEW CODE: buttons ==============================================================

	private void AddButtonHandlers()
	{
        buttonBody.InstallEventHandlers();
        buttonClip.InstallEventHandlers();
        buttonSpecial.InstallEventHandlers();
        buttonStyle.InstallEventHandlers();
        buttonTrigger.InstallEventHandlers();

        namePanel.InstallEventHandlers();
        detailsPanel.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{       
        buttonBody.RemoveEventHandlers();
        buttonClip.RemoveEventHandlers();
        buttonSpecial.RemoveEventHandlers();
        buttonStyle.RemoveEventHandlers();
        buttonTrigger.RemoveEventHandlers();

        namePanel.RemoveEventHandlers();
        detailsPanel.RemoveEventHandlers();
	}

    private void SetPartButtonColours(NamePanel.EquipMode mode)
    {
        buttonBody.SetImageColour(mode == NamePanel.EquipMode.Body ? selectedColour : unselectedColour);
        buttonClip.SetImageColour(mode == NamePanel.EquipMode.Feed ? selectedColour : unselectedColour);
        buttonSpecial.SetImageColour(mode == NamePanel.EquipMode.Accessory ? selectedColour : unselectedColour);
        buttonTrigger.SetImageColour(mode == NamePanel.EquipMode.Barrel ? selectedColour : unselectedColour);
        buttonStyle.SetImageColour(mode == NamePanel.EquipMode.Style ? selectedColour : unselectedColour);

        uiTextBody.FontColour = (mode == NamePanel.EquipMode.Body) ? selectedColour : unselectedColour;
        uiTextClip.FontColour = (mode == NamePanel.EquipMode.Feed) ? selectedColour : unselectedColour;
        uiTextSpecial.FontColour = (mode == NamePanel.EquipMode.Accessory) ? selectedColour : unselectedColour;
        uiTextTrigger.FontColour = (mode == NamePanel.EquipMode.Barrel) ? selectedColour : unselectedColour;
        uiTextStyle.FontColour = (mode == NamePanel.EquipMode.Style) ? selectedColour : unselectedColour;
    }

    private void SetPartMode(NamePanel.EquipMode newMode)
    {
        if (currentMode == Mode.Weapon)
        {
            namePanel.SetMode(newMode);
            currentMode = Mode.Parts;
            ActivatePrevNextButtons();
            GoFullScreen(true);
        }
        else if (currentMode == Mode.Parts)
        {
            if (namePanel.GetMode() != newMode)
            {
                craftingEditor.SelectEquippedPart();
                RefreshWeapon_Async(false);
                namePanel.SetMode(newMode);
            }
        }

        Populate();
        SetPartButtonColours(newMode);
    }

    private void OnClickBody(UIControl uiControl)
    {
        if (!ignoreButtons)
        {
            SetPartMode(NamePanel.EquipMode.Body);
        }
    }

    private void OnClickClip(UIControl uiControl)
    {
        if (!ignoreButtons)
        {
            SetPartMode(NamePanel.EquipMode.Feed);
        }
    }

    private void OnClickSpecial(UIControl uiControl)
    {
        if (!ignoreButtons)
        {
            SetPartMode(NamePanel.EquipMode.Accessory);
        }
    }

    private void OnClickStyle(UIControl uiControl)
    {
        if (!ignoreButtons)
        {
            SetPartMode(NamePanel.EquipMode.Style);
        }
    }

    private void OnClickTrigger(UIControl uiControl)
    {
        if (!ignoreButtons)
        {
            SetPartMode(NamePanel.EquipMode.Barrel);
        }
    }

    private void OnClickBack(UIControl uiControl)
    {
        if (!ignoreButtons)
        {
            if (currentMode == Mode.Parts)
            {
                SetPartMode(namePanel.GetMode());
            }
        }
    }

    private void PlaySwitchPartAudio()
    {
        string audio = string.Empty;
        switch (craftingEditor.editingPartType)
        {
            case "Barrel": audio = "Hud/CraftGun_Switch_Barrel"; break;
            case "Body": audio = "Hud/CraftGun_Switch_Body"; break;
            case "Feed": audio = "Hud/CraftGun_Switch_Clip"; break;
            case "Accessory": audio = "Hud/CraftGun_Switch_Sight"; break;
        }

        if (audio != string.Empty)
        {
            Fabric.EventManager.Instance.PostEvent(audio);
        }
    }

    private void EnumerateWeaponCameras(GameObject root)
    {
        IList<string> weaponTypes = EnumHelper.EnumNames(typeof(CraftWeaponTypes));
        IList<string> partTypes = EnumHelper.EnumNames(typeof(CraftWeaponPartTypes));
        Transform camerasRoot = Helper.FindInChildren<Transform>(root, "CraftWeaponCameras");

        foreach (string weaponType in weaponTypes)
        {
            if (weaponType != "None")
            {
                Transform stage = Helper.FindInChildren(camerasRoot, weaponType);
                WeaponPartCameras cameras = new WeaponPartCameras();
                cameras.stageTransform = stage.transform;

                foreach (string partType in partTypes)
                {
                    cameras.partTypeToCameraMap[partType] = Helper.FindInChildren<Transform>(stage.gameObject, partType);
                }

                cameras.wholeViewCamera = Helper.FindInChildren<Transform>(stage.gameObject, "Whole");
                weaponTypeToCameraMap[weaponType] = cameras;
            }
        }

        float angle = 0.0f;
        float stageCount = weaponTypeToCameraMap.Values.Count;
        float angleStep = ZALVATIA.Math.TWOPI / stageCount;
        float radius = 128.0f;
        foreach (WeaponPartCameras cameras in weaponTypeToCameraMap.Values)
        {
            cameras.stageTransform.position = new Vector3(Mathf.Sin(angle) * radius, 0.0f, Mathf.Cos(angle) * radius);
            angle += angleStep;
        }

        weaponCamera = Helper.FindInChildren<Camera>(root, "CraftWeaponCamera");
    }

    private void SetWeaponStages()
    {
        foreach (KeyValuePair<string, WeaponPartCameras> pair in weaponTypeToCameraMap)
        {
            craftingEditor.SetWeaponStage(pair.Key, pair.Value.stageTransform.gameObject);
        }
    }

    private void BeginCameraTransition()
    {
        dampedCameraTime = 0.0f;
        dampedCameraSourceRotation = weaponCamera.transform.localRotation;
        dampedCameraSourcePosition = weaponCamera.transform.localPosition;
    }

    private void UpdateWeaponCamera(string weaponType, string partType, bool weaponMode)
    {
        WeaponPartCameras cameras = null;
        if (weaponTypeToCameraMap.TryGetValue(weaponType, out cameras))
        {
            Transform target = cameras.wholeViewCamera;
            Transform cameraTransform = weaponCamera.transform;

            if (target != null)
            {
                cameraTransform.localPosition = Vector3.Lerp(dampedCameraSourcePosition, target.position, dampedCameraTime);
                cameraTransform.localRotation = Quaternion.Lerp(dampedCameraSourceRotation, target.rotation, dampedCameraTime);
            }

            float damping = 0.15f * (60.0f * Time.deltaTime);
            damping = Mathf.Clamp(damping, 0.0f, 0.1f);
            dampedCameraTime += (1.0f - dampedCameraTime) * damping;
        }
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    private void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();

        Camera menuCamera = MenuController.GetSceneCamera(modeScene);
        menuCamera.clearFlags = CameraClearFlags.Depth;
        menuCamera.enabled = true;

        MenuController.SetUIRootCamera(modeScene);

        detailsPanel.Populate();
        namePanel.Populate();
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

    private sealed class DetailsPanel
    {
        private GameObject goRoot;
        private UITextBlock uiTextBlockClipSize;
        private UITextBlock uiTextBlockDamage;
        private UITextBlock uiTextBlockReload;
        private UITextBlock uiTextBlockRateOfFire;
        private UITextBlock uiTextBlockLocked1;
        private UIGrid uiGridLocked;
        private UIGrid uiGridDetails;

        public UIButton uiButtonAction;
        private UIBorder uiBorderActionEdit;
        private UIBorder uiBorderActionEditDisabled;
        private UIBorder uiBorderActionEquip;
        private UIBorder uiBorderActionEquipped;
        private UIBorder uiBorderActionGold;
        private UIBorder uiBorderActionCash;
        private UIBorder uiBorderActionToken;
        private UITextBlock uiTextBlockGoldCost;
        private UITextBlock uiTextBlockCashCost;
        private UITextBlock uiTextBlockTokenCost;

        private MenuMode_WeaponNew menuMode;
        private XUIButton buttonPrevious = new XUIButton();
        private XUIButton buttonNext = new XUIButton();
        public XUIButton buttonAction = new XUIButton();

        public void Bind(GameObject goRoot, MenuMode_WeaponNew mode)
        {
            this.goRoot = goRoot;
            this.menuMode = mode;

            buttonPrevious.Bind(Helper.FindInChildren<UIButton>(goRoot, "Button: Previous"), menuMode.OnClickPrevious, XUIButton.StateType.AnimateBorderColours);
            buttonNext.Bind(Helper.FindInChildren<UIButton>(goRoot, "Button: Next"), menuMode.OnClickNext, XUIButton.StateType.AnimateBorderColours);

            uiTextBlockClipSize = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: ClipSize");
            uiTextBlockDamage = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Damage");
            uiTextBlockReload = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Reload");
            uiTextBlockRateOfFire = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: ROF");

            uiTextBlockLocked1 = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Locked1");
            uiGridLocked = Helper.FindInChildren<UIGrid>(goRoot, "Grid: Locked");
            uiGridDetails = Helper.FindInChildren<UIGrid>(goRoot, "Grid: Details");

            uiButtonAction = Helper.FindInChildren<UIButton>(goRoot, "Button: Action");

            uiBorderActionEdit = Helper.FindInChildren<UIBorder>(goRoot, "Border: Edit");
            uiBorderActionEditDisabled = Helper.FindInChildren<UIBorder>(goRoot, "Border: EditDisabled");
            uiBorderActionEquip = Helper.FindInChildren<UIBorder>(goRoot, "Border: Equip");
            uiBorderActionEquipped = Helper.FindInChildren<UIBorder>(goRoot, "Border: Equipped");
            uiBorderActionGold = Helper.FindInChildren<UIBorder>(goRoot, "Border: Gold");
            uiBorderActionCash = Helper.FindInChildren<UIBorder>(goRoot, "Border: Cash");
            uiBorderActionToken = Helper.FindInChildren<UIBorder>(goRoot, "Border: Token");
            uiTextBlockCashCost = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: CashCost");
            uiTextBlockGoldCost = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: GoldCost");
            uiTextBlockTokenCost = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: TokenCost");

            buttonAction.Bind(uiButtonAction, menuMode.OnClickAction, XUIButton.StateType.AnimateBorderColours, true);
        }

        public void SetActive(bool active)
        {
            goRoot.SetActive(active);

            menuMode.InitWeaponCamera();
        }

        public void InstallEventHandlers()
        {
            buttonPrevious.InstallEventHandlers();
            buttonNext.InstallEventHandlers();
            buttonAction.InstallEventHandlers();
        }

        public void RemoveEventHandlers()
        {
            buttonPrevious.RemoveEventHandlers();
            buttonNext.RemoveEventHandlers();
            buttonAction.RemoveEventHandlers();
        }

        public void Populate()
        {
            string editorType = menuMode.craftingEditor.editingWeaponType;

            int missingParts = MonoSingletonAuto<ProfileManager>.Instance.BaseWeaponPiecesMissing(editorType, "Common");
            if (missingParts > 0)
            {
                string missingJigsawsText = TextManager.Msg("WEPN_MoreJigsawsWeaponNum");

                missingJigsawsText = missingJigsawsText.Replace("<JIGSAWSNEEDEDNUM>", missingParts.ToString());
                missingJigsawsText = missingJigsawsText.Replace("<JIGSAWSNEEDEDPART>", TextManager.Msg("WEAP_Name_" + editorType));
                missingJigsawsText = missingJigsawsText.Replace("<JIGSAWSNEEDED>", missingParts.ToString() + " " + TextManager.Msg("WEAP_Name_" + editorType));

                uiGridDetails.Visibility = UIElement.VisibilityType.Hidden;
                uiGridLocked.Visibility = UIElement.VisibilityType.Visible;
                uiTextBlockLocked1.Text = missingJigsawsText;

                SetActionMode(ActionMode.None);
                return;
            }
            else
            {
                uiGridLocked.Visibility = UIElement.VisibilityType.Hidden;
                uiGridDetails.Visibility = UIElement.VisibilityType.Visible;

                if (menuMode.currentMode == Mode.Weapon)
                {
                    SetActionMode(ActionMode.Edit);
                }
                else
                {
                    int partID = menuMode.craftingEditor.CurrentPartExternalID();
                    MetaCard outCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partID);

                    WeaponCraftPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partID) as WeaponCraftPartCardDefinition;
                    if (partDef != null)
                    {
                        WeaponCraftPartCardDefinition equippedPartCard = menuMode.craftingEditor.GetEquippedWeaponPartCard();

                        if (outCard == null)
                        {
                            missingParts = MonoSingletonAuto<ProfileManager>.Instance.BaseWeaponPiecesMissing(partDef.type, partDef.rarity);
                            if (missingParts > 0)
                            {
                                string missingJigsawsText = (missingParts > 1) ? TextManager.Msg("WEPN_MoreJigsawsNumParts") : TextManager.Msg("WEPN_MoreJigsawsNumPart");
                                missingJigsawsText = missingJigsawsText.Replace("<JIGSAWSNEEDED>", missingParts.ToString() + " " + editorType);
                                missingJigsawsText = missingJigsawsText.Replace("<JIGSAWSNEEDEDNUM>", missingParts.ToString());
                                missingJigsawsText = missingJigsawsText.Replace("<JIGSAWSNEEDEDPART>", TextManager.Msg("WEAP_Name_" + editorType));

                                uiGridDetails.Visibility = UIElement.VisibilityType.Hidden;
                                uiGridLocked.Visibility = UIElement.VisibilityType.Visible;
                                uiTextBlockLocked1.Text = missingJigsawsText;

                                SetActionMode(ActionMode.None);
                            }
                            else
                            {
                                List<PurchaseItem> purchaseItems = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardIDAndContext(menuMode.craftingEditor.CurrentPartID(), "weapon");
                                if (purchaseItems != null)
                                {
                                    float discountPercentage = 1.0f;
                                    if (purchaseItems[0].discountWeapon)
                                    {
                                        discountPercentage = MonoSingletonAuto<ProfileManager>.Instance.PlotBuffDiscountWeaponPrice() / 100.0f;
                                    }

                                    uiTextBlockGoldCost.Text = purchaseItems[0].DiscountGoldCost.ToString();
                                    uiTextBlockCashCost.Text = purchaseItems[0].DiscountCashCost.ToString();
                                    uiTextBlockTokenCost.Text = purchaseItems[0].DiscountTokenCost.ToString();

                                    if (purchaseItems[0].CanBuyWithCash)
                                    {
                                        SetActionMode(ActionMode.BuyCash);
                                    }
                                    else if (purchaseItems[0].CanBuyWithGold)
                                    {
                                        SetActionMode(ActionMode.BuyGold);
                                    }
                                    else
                                    {
                                        SetActionMode(ActionMode.BuyToken);
                                    }
                                }
                                else
                                {
                                    SetActionMode(ActionMode.None);
                                }
                            }
                        }
                        else
                        {
                            // owned
                            if (equippedPartCard != null && equippedPartCard.externalID == outCard.externalID)
                            {
                                SetActionMode(ActionMode.Equipped);
                            }
                            else
                            {
                                SetActionMode(ActionMode.Equip);
                            }
                        }
                    }
                }
            }

            MetaCard[] weaponBases = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseCards();
            string damageAppender = string.Empty;
            foreach (MetaCard card in weaponBases)
            {
                WeaponBaseCardDefinition weaponBaseCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBaseCardDefinition;
                if (weaponBaseCardDefinition.type == menuMode.craftingEditor.editingWeaponType)
                {
                    MetaCard baseCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(card.internalID);
                    if (baseCard != null && baseCard.Data != null)
                    {
                        foreach (string item in baseCard.Data)
                        {
                            MetaCard outCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)item);
                            if (outCard != null)
                            {
                                WeaponCraftPartCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(outCard.ExternalID) as WeaponCraftPartCardDefinition;
                                if (def != null)
                                {
                                    if (def.damageString != string.Empty)
                                    {
                                        damageAppender += " " + def.damageString;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            WeaponManager.CraftingWeapon weapon = menuMode.craftingEditor.EditingWeapon();
            string equippedDamageString = string.Empty;
            foreach (KeyValuePair<string, string> part in weapon.partTypeToCurrentPartMap)
            {
                WeaponCraftPartCardDefinition weaponCraftPartCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(part.Value) as WeaponCraftPartCardDefinition;
                if (weaponCraftPartCardDefinition != null)
                {
                    if (weaponCraftPartCardDefinition.damageString != string.Empty)
                    {
                        equippedDamageString += " " + weaponCraftPartCardDefinition.damageString;
                    }
                }
            }

            int dbID = MonoSingletonAuto<MetaWeaponManager>.Instance.CraftWeaponDBidFromType(editorType);

            WeaponDatabase.WeaponDBItem dbItem = WeaponDatabase.GetWeaponByID(dbID);

            DamageHandler damageHandler_equipped = new DamageHandler();
            damageHandler_equipped.ParseAttacker(equippedDamageString, dbItem);

            DamageHandler damageHandler_new = new DamageHandler();
            damageHandler_new.ParseAttacker(damageAppender, dbItem);

            if (dbItem != null)
            {
                float reloadTime = damageHandler_equipped.GetResolvedDamage("reload");
                float clipSize = (int)(damageHandler_equipped.GetResolvedDamage("clip"));
                float rateOfFire = damageHandler_equipped.GetResolvedDamage("rof");
                float baseDamage = (int)(damageHandler_equipped.GetResolvedDamage("BASE"));

                float reloadTime_n = damageHandler_new.GetResolvedDamage("reload");
                float clipSize_n = (int)(damageHandler_new.GetResolvedDamage("clip"));
                float rateOfFire_n = damageHandler_new.GetResolvedDamage("rof");
                float baseDamage_n = (int)(damageHandler_new.GetResolvedDamage("BASE"));

                uiTextBlockDamage.Text = DeltaString(baseDamage, baseDamage_n, string.Empty);
                uiTextBlockReload.Text = DeltaString(reloadTime, reloadTime_n, "s");
                uiTextBlockClipSize.Text = DeltaString(clipSize, clipSize_n, string.Empty);
                uiTextBlockRateOfFire.Text = DeltaString(rateOfFire, rateOfFire_n, string.Empty);

                float dps = clipSize * baseDamage / ((clipSize / rateOfFire) + reloadTime);
            }
        }

        private string DeltaString(float newValue, float oldValue, string secs)
        {
            string text;
            const string oldColor = "<#bf392b>";
            const string newColor = "<#30ba55>";

            newValue = (float)Math.Round(newValue, 2);
            oldValue = (float)Math.Round(oldValue, 2);

            if (oldValue == newValue)
            {
                text = "<#ffb513>" + string.Format("{0:0.##}{1}", newValue, secs) + "</>";
            }
            else if (newValue > oldValue)
            {
                string deltaOperator = secs == "s" ? oldColor : newColor;
                text = "<#ffb513>" + string.Format("{0:0.##}{2}", oldValue, newValue - oldValue, secs) + "</>" + " " + deltaOperator + string.Format("+{1:0.##}{2}", oldValue, newValue - oldValue, secs) + "</>";
            }
            else
            {
                string deltaOperator = secs == "s" ? newColor : oldColor;
                text = "<#ffb513>" + string.Format("{0:0.##}{2}", oldValue, newValue - oldValue, secs) + "</>" + " " + deltaOperator + string.Format("{1:0.##}{2}", oldValue, newValue - oldValue, secs) + "</>";
            }

            return text;
        }

        public void EnableButtons(bool state)
        {
            buttonPrevious.EnableButton(state);
            buttonNext.EnableButton(state);
        }

        public void SetActionMode(ActionMode action)
        {
            menuMode.currentAction = action;
            UpdateActionMode();
        }

        public void UpdateActionMode()
        {
            uiButtonAction.Disabled = (menuMode.currentAction == ActionMode.None);
            uiBorderActionEdit.Visibility = (menuMode.currentAction == ActionMode.Edit) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiBorderActionEditDisabled.Visibility = (menuMode.currentAction == ActionMode.None) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiBorderActionEquip.Visibility = (menuMode.currentAction == ActionMode.Equip) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiBorderActionEquipped.Visibility = (menuMode.currentAction == ActionMode.Equipped) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiBorderActionGold.Visibility = (menuMode.currentAction == ActionMode.BuyGold) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiBorderActionCash.Visibility = (menuMode.currentAction == ActionMode.BuyCash) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiBorderActionToken.Visibility = (menuMode.currentAction == ActionMode.BuyToken) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
            uiButtonAction.Disabled = (menuMode.currentAction == ActionMode.Equipped || menuMode.currentAction == ActionMode.None);
        }
    }

    private sealed class NamePanel
    {
        public enum EquipMode
        {
            Body = 1,
            Feed,
            Barrel,
            Accessory,
            Style
        };

        private GameObject goRoot;
        private UITextBlock uiTextBlockItemTitle;
        private UITextBlock uiTextBlockItemDesc1;
        private UIImage uiImageIconRarity;

        public UIButton uiButtonPrev;
        public UIButton uiButtonNext;
        public UIImage uiImagePrev;
        public UIImage uiImageNext;

        private int currentEquipItemIndex;
        private MenuMode_WeaponNew menuMode;
        private XUIButton buttonPrevious = new XUIButton();
        private XUIButton buttonNext = new XUIButton();
        private EquipMode currentEquipMode = EquipMode.Body;

        public void Bind(GameObject goRoot, MenuMode_WeaponNew mode)
        {
            this.goRoot = goRoot;
            this.menuMode = mode;

            uiButtonNext = Helper.FindInChildren<UIButton>(goRoot, "Button: Next2");
            uiButtonPrev = Helper.FindInChildren<UIButton>(goRoot, "Button: Previous2");
            uiImageNext = Helper.FindInChildren<UIImage>(goRoot, "Image: Next");
            uiImagePrev = Helper.FindInChildren<UIImage>(goRoot, "Image: Prev");

            buttonPrevious.Bind(uiButtonPrev, menuMode.OnClickPrevious, XUIButton.StateType.AnimateBorderColours);
            buttonNext.Bind(uiButtonNext, menuMode.OnClickNext, XUIButton.StateType.AnimateBorderColours);

            uiTextBlockItemTitle = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Title");
            uiTextBlockItemDesc1 = Helper.FindInChildren<UITextBlock>(goRoot, "TextBlock: Description");
            uiImageIconRarity = Helper.FindInChildren<UIImage>(goRoot, "Image: Rarity");
        }

        public void SetActive(bool active)
        {
            goRoot.SetActive(active);
        }

        public void InstallEventHandlers()
        {
            buttonPrevious.InstallEventHandlers();
            buttonNext.InstallEventHandlers();
        }

        public void RemoveEventHandlers()
        {
            buttonPrevious.RemoveEventHandlers();
            buttonNext.RemoveEventHandlers();
        }

        public EquipMode GetMode()
        {
            return currentEquipMode;
        }

        public void SetMode(EquipMode newMode)
        {
            currentEquipMode = newMode;

            if (newMode == EquipMode.Body)
            {
                menuMode.craftingEditor.editingPartType = EnumHelper.EnumName(typeof(CraftWeaponPartTypes), (int)CraftWeaponPartTypes.Body);
            }
            if (newMode == EquipMode.Feed)
            {
                menuMode.craftingEditor.editingPartType = EnumHelper.EnumName(typeof(CraftWeaponPartTypes), (int)CraftWeaponPartTypes.Feed);
            }
            if (newMode == EquipMode.Accessory)
            {
                menuMode.craftingEditor.editingPartType = EnumHelper.EnumName(typeof(CraftWeaponPartTypes), (int)CraftWeaponPartTypes.Accessory);
            }
            if (newMode == EquipMode.Barrel)
            {
                menuMode.craftingEditor.editingPartType = EnumHelper.EnumName(typeof(CraftWeaponPartTypes), (int)CraftWeaponPartTypes.Barrel);
            }
            if (newMode == EquipMode.Style)
            {
                menuMode.craftingEditor.editingPartType = EnumHelper.EnumName(typeof(CraftWeaponPartTypes), (int)CraftWeaponPartTypes.Skin);
            }

            Populate();
        }

        public void Populate()
        {
            string details = string.Empty;

            if (menuMode.currentMode == Mode.Weapon)
            {
                string weaponType = menuMode.craftingEditor.editingWeaponType.ToString();
                uiTextBlockItemTitle.Text = TextManager.Msg("WEAP_Name_" + weaponType);

                CardRarity rarity = MonoSingletonAuto<ProfileManager>.Instance.WeaponBaseRarity(menuMode.craftingEditor.editingWeaponType);

                if (rarity == CardRarity.None)
                {
                    rarity = CardRarity.Common;
                }

                uiTextBlockItemDesc1.Text = TextManager.Msg("RARITY_" + rarity.ToString()).ToUpper();
                uiImageIconRarity.AtlasSprite = "Rarity_" + rarity.ToString();
            }
            else
            {
                details = menuMode.craftingEditor.CurrentPartName();
                uiTextBlockItemTitle.Text = details;

                int partID = menuMode.craftingEditor.CurrentPartExternalID();
                MetaCard outCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(partID);

                WeaponCraftPartCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partID) as WeaponCraftPartCardDefinition;
                if (partDef != null)
                {
                    List<string> partDamageStrings = DamageHandler.DamageStringToFriendlyString(partDef.damageString);

                    uiTextBlockItemDesc1.Text = partDamageStrings.Count > 0 ? "<#30ba55>" + partDamageStrings[0] + "</>" : string.Empty;
                    uiTextBlockItemDesc1.Visibility = UIElement.VisibilityType.Visible;

                    uiImageIconRarity.AtlasSprite = "Rarity_" + partDef.rarity.ToString();
                }
            }
        }

        public void EnableButtons(bool state)
        {
            buttonPrevious.EnableButton(state);
            buttonNext.EnableButton(state);
        }
    }

    private sealed class WeaponPartCameras
    {
        public Transform stageTransform;
        public Transform wholeViewCamera;
        public Dictionary<string, Transform> partTypeToCameraMap = new Dictionary<string, Transform>();
    }
    
    private Color selectedColour = new Color(1, 1, 1, 1);
    private Color unselectedColour = new Color(98.0f / 255.0f, 108.0f / 255.0f, 108.0f / 255.0f, 1);

    private XUIButton buttonBody = new XUIButton();
    private XUIButton buttonClip = new XUIButton();
    private XUIButton buttonSpecial = new XUIButton();
    private XUIButton buttonStyle = new XUIButton();
    private XUIButton buttonTrigger = new XUIButton();

    private DetailsPanel detailsPanel = new DetailsPanel();
    private NamePanel namePanel = new NamePanel();

    private UIButton uiButtonBody;
    private UIButton uiButtonClip;
    private UIButton uiButtonSpecial;
    private UIButton uiButtonTrigger;
    private UIButton uiButtonStyle;
    private UITextBlock uiTextBody;
    private UITextBlock uiTextClip;
    private UITextBlock uiTextSpecial;
    private UITextBlock uiTextTrigger;
    private UITextBlock uiTextStyle;

    public string selectBestBonusType;
    public Mode currentMode = Mode.Weapon;
    public ActionMode currentAction = ActionMode.Edit;
    
    private UIGrid iconPanel;
    private UIGrid uiGridWeaponScreen;
    private UIGrid uiBorderProgressSlider;
    private ZALVATIA.EventSet.EventDelegate eventDelOnButtomStripCustomButton;
    private WeaponManager.CraftingEditor craftingEditor = new WeaponManager.CraftingEditor();
    private bool ignoreButtons;
    private GameObject goEquippedPrefabInstance;
    private ZALVATIA.TimelineController equippedTimelineController;
    private UITextBlock equippedTextBlock;

    // rotate
    private float stationaryTimer;
    private bool mouseDragActive;
    private Vector3 velocity = Vector3.zero;
    private Vector3 previousMouseDragPos;
    private Vector3 currentMouseDragPos;

    // purchase
    private MetaID requestUseWeaponID;
    
    public bool rotatePartCamera = true;

    private int oldPrevMode = (int)MenuController.MenuModes.profile;

    // trail
    private int bestPartExternalID = -1;
    private string bestPartWeaponType = string.Empty;

    private Camera weaponCamera;
    private float dampedCameraTime = 0.0f;
    private Quaternion dampedCameraSourceRotation = Quaternion.identity;
    private Vector3 dampedCameraSourcePosition = Vector3.zero;
    private Dictionary<string, WeaponPartCameras> weaponTypeToCameraMap = new Dictionary<string, WeaponPartCameras>();    
}
