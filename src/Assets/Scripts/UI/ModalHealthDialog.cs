/*
 * Shows a modal health dialog with a radial bar that animates toward the player's normalised
 * health and a countdown to full recovery. It offers an instant restore priced in gold from that
 * countdown, and a token restore when the token cost constant is positive. InvokeDialog must run
 * first: it binds the widgets once, picks the token or level-up layout, seeds the displayed health
 * and draws. Each frame, Update calls PopulateDynamic, which steps the bar and recomputes the
 * price and button states; the purchase callbacks only change the profile health or
 * hasAllHealthBeenRestored, which it then reads. DismissDialog reports token restores to analytics
 * and hides the dialog.
 */
using UnityEngine;


using TheCartel.Xcode;

public sealed class ModalHealthDialog : ModalDialogBase
{
    public ModalHealthDialog()
    {
        
    }
    
    private void        Start()
    {
        // Widgets are not bound here; binding happens lazily in InvokeDialog.
        base.Start();
    }
    
//  ------------------------------------- private data ------------------------------------    
    
    private UIImage             uiImageHealth;
    private UITextBlock         uiTextBlockHealth;
    
    private UITextBlock         uiTextBlockLevelUpRecovery;
    private UITextBlock         uiTextBlockLevelUpRecoveryPrompt;
    private UITextBlock         uiTextBlockRecoveryTime;
    private UIElement           uiElementMarkings1;
    private UIImage             uiImageMarkings1;
    private UIElement           uiElementLevelUpRecoveryDetails;
    private UIBorder            uiBorderRecoveryTimeBgrd;
    
    /// <summary>
    /// Created with the instance so that DoBindings can attach it to the scene button found by
    /// name.
    /// </summary>
    private XUIButton           buttonInstantRecovery = new XUIButton();

    private XUIButton           buttonTokenRecovery = new XUIButton();

    /// <summary>
    /// Tint used by UpdateHealthBarUI below 0.99 normalised health; colorHealthBarFull is used at
    /// or above that value.
    /// </summary>
    static private readonly Color   colorHealthBar              = new Color32(230,  76,  60, 255);
    static private readonly Color   colorHealthBarFull          = new Color32(230,  76,  60, 255);
    /// <summary>
    /// Border colours for the recovery time: gold when the VIP healthRestore value exceeds 100,
    /// otherwise grey.
    /// </summary>
    static private readonly Color   colorRecoveryBgrdGold       = new Color32(254, 180,  20, 255);
    static private readonly Color   colorRecoveryBgrdGrey       = new Color32( 32,  34,  36, 255);

    
//  --------------------------------------- private ---------------------------------------
    
    private void        DoBindings()
    {
        // Each widget is found by its exact child name under this dialog.
        uiImageHealth                   = Helper.FindInChildren<UIImage>             (gameObject, "Image: Health");
        uiTextBlockHealth               = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Health");
        uiTextBlockLevelUpRecovery      = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Level Up Recovery");
        uiTextBlockLevelUpRecoveryPrompt= Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Level Up Recovery Prompt");
        uiTextBlockRecoveryTime         = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Recovery Time");
        // This lookup is scoped to the parent of the recovery text block, and the markings image
        // to the markings grid, so both depend on the lookups above them.
        uiBorderRecoveryTimeBgrd        = Helper.FindInChildren<UIBorder>            (uiTextBlockRecoveryTime.transform.parent.gameObject, "Border:BG");
        uiElementMarkings1              = Helper.FindInChildren<UIElement>           (gameObject, "Grid:Markings1");
        uiImageMarkings1                = Helper.FindInChildren<UIImage>             (uiElementMarkings1, "Image");
        uiElementLevelUpRecoveryDetails = Helper.FindInChildren<UIElement>           (gameObject, "Grid: Level Up Recovery Details");
        
        // Each Bind is followed by InstallEventHandlers; this pair runs only once per instance,
        // because DoBindings is reached only while uiImageHealth is still null.
        buttonInstantRecovery.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Instant Recovery"), OnClickInstantRecovery, XUIButton.StateType.AnimateBorderColours);
        buttonInstantRecovery.InstallEventHandlers();
        
        buttonTokenRecovery.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Token Recovery"), OnClickTokenRecovery, XUIButton.StateType.AnimateBorderColours);
        buttonTokenRecovery.InstallEventHandlers();
    }
    
    /// <summary>
    /// The order matters: the root is found and made modal before any drawing, and bindings exist
    /// before any widget is written.
    /// </summary>
    public void         InvokeDialog()
    {
        gameObject.SetActive(true);
        FindDialogRoot();
        uiDialogRoot.Modal = true;
        
        if (uiImageHealth == null)
        {
            DoBindings();
        }
        ModalTopStripDialog.ShowBackButton(OnClickClose);

        // In the first-death tutorial the counter starts at 2, so Update reaches 0 and fires the
        // intro on its second call, after the dialog has drawn at least one frame.
        showTutorialCount = (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.FirstDeath_Health) ? 2 : 0;
        // Counts successful token restores for this opening only; DismissDialog reports the total.
        restoredWithTokensCount = 0;

        // Token layout: the prompt has playerHealthPerToken substituted for <VALUE>, the button
        // shows the token cost, and the level-up details are hidden.
        if (MetaConstsManager.metaConsts.healthTokensForRecovery > 0)
        {
            uiTextBlockLevelUpRecoveryPrompt.Text = TextManager.Msg("HEALTH_TokenRecoveryPrompt").Replace("<VALUE>", MetaConstsManager.metaConsts.playerHealthPerToken.ToString());
            
            buttonTokenRecovery.SetText(MetaConstsManager.metaConsts.healthTokensForRecovery.ToString());
            buttonTokenRecovery.SetActive(true);
                        
            uiElementLevelUpRecoveryDetails.gameObject.SetActive(false);
        }
        else
        {
            uiTextBlockLevelUpRecoveryPrompt.Text = TextManager.Msg("HEALTH_LevelUpRecoveryPrompt");
            
            buttonTokenRecovery.SetActive(false);
            
            // Level-up layout: the next level is shown, for example 8 when the player is level 7.
            int currentLevel = PlayerPromotionData.GetLevel();
            uiTextBlockLevelUpRecovery.Text = string.Format("{0}", (currentLevel + 1));

            uiElementLevelUpRecoveryDetails.gameObject.SetActive(true);
        }
        
        if (MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPInfo().healthRestore > 100)        // special if max health has gone up (e.g. VIP increase).
        {
            uiBorderRecoveryTimeBgrd.Colour = colorRecoveryBgrdGold;
        }
        else
        {
            uiBorderRecoveryTimeBgrd.Colour = colorRecoveryBgrdGrey;
        }
        
        // Cleared so that PopulateDynamic reads real health again; a full restore from an earlier
        // opening would otherwise pin the bar at 100%.
        hasAllHealthBeenRestored = false;
        // Starting from the true value means the bar does not animate in from whatever was shown
        // last time.
        lastShownNormalisedHealth = MenuMode_Helpers.GetNormalisedHealth();
        UpdateHealthBarUI();
        
        // Filled before showing, so the time, price and button states are correct on the first
        // visible frame.
        PopulateDynamic();
        ShowDialogAndTopStrip(true);
        uiDialogRoot.ForceUpdate();
    }
    
    /// <summary>
    /// Displayed health in the range 0 to 1; it chases the real value at 0.5 per second.
    /// </summary>
    private float           lastShownNormalisedHealth;
    /// <summary>
    /// Written every frame by PopulateDynamic and read by OnClickInstantRecovery, so the amount
    /// charged is the last price displayed.
    /// </summary>
    private int             goldCostToRestoreHealth;
    
    /// <summary>
    /// Once true, PopulateDynamic targets 1.0 and disables both buttons. The instant purchase and
    /// PopulateDynamic set it; only InvokeDialog clears it.
    /// </summary>
    private bool            hasAllHealthBeenRestored;
    private int             restoredWithTokensCount;
    private int             showTutorialCount;
    
    private void        DismissDialog()
    {
        // One event covers all token restores, with quantity as the count and token spend as count
        // times the cost; 3 restores at 5 tokens report 15.
        if (restoredWithTokensCount > 0)
        {
            MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(
                AnalyticsDataManager.ItemPurchaseErrorCodes.Ok,
                string.Empty,
                "Health",
                string.Empty,
                restoredWithTokensCount,
                0,
                0,
                restoredWithTokensCount * MetaConstsManager.metaConsts.healthTokensForRecovery,
                UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.FirstDeath_Health
                );
        }

        // Buttons are put back to their original state, so a later opening does not start with
        // leftover visuals.
        buttonInstantRecovery.RestoreToOriginal();
        buttonTokenRecovery.RestoreToOriginal();
        
        ShowDialogAndTopStrip(false);
        ModalTopStripDialog.HideBackButton();
        uiDialogRoot.Modal = false;
    }
    
    static public ModalHealthDialog FindDialogObject(string dlgName)
    {
        // FindObjectsOfTypeAll also returns inactive objects, so a hidden dialog can be found; the
        // first object whose GameObject name matches is returned, or null if none does.
        ModalHealthDialog[] health  = Resources.FindObjectsOfTypeAll(typeof(ModalHealthDialog)) as ModalHealthDialog[];
        foreach (ModalHealthDialog h in health)
        {
            if (h.gameObject.name == dlgName)
            {
                return h;
            }
        }
        return (null);
    }
    
    static public void  DismissDialog(string dlgName)
    {
        // Does nothing when no dialog has that name.
        ModalHealthDialog obj = FindDialogObject(dlgName);
        
        if (obj != null)
        {
            obj.DismissDialog();
        }
    }
    
    public void Update()
    {
        // Runs every frame while active, so the price and countdown keep pace with health
        // regeneration.
        PopulateDynamic();

        if (showTutorialCount > 0)
        {
            if (--showTutorialCount <= 0)
            {
                TutorialDialog.DoFirstDeath_RestoreIntro();
            }
        }
    }
    
    /// <summary>
    /// Steps the shown value by deltaTime times 0.5 and clamps it at the target. From 0.4 to 0.6 at
    /// 60 fps, each step is about 0.0083, so the bar arrives in about 0.4 seconds.
    /// </summary>
    private void        PopulateDynamic()
    {
        // has the health changed? if so recalc.
        //
        float newNormalisedHealth = hasAllHealthBeenRestored ? 1.0f : MenuMode_Helpers.GetNormalisedHealth();
        // An exact float comparison works here because the clamp sets the shown value equal to the
        // target, which stops further redraws.
        if (newNormalisedHealth != lastShownNormalisedHealth)
        {
            if (lastShownNormalisedHealth < newNormalisedHealth)
            {
                lastShownNormalisedHealth += Time.deltaTime * 0.5f;
                if (lastShownNormalisedHealth > newNormalisedHealth)
                        lastShownNormalisedHealth = newNormalisedHealth;
            }
            else
            {
                lastShownNormalisedHealth -= Time.deltaTime * 0.5f;
                if (lastShownNormalisedHealth < newNormalisedHealth)
                        lastShownNormalisedHealth = newNormalisedHealth;
            }
            UpdateHealthBarUI();
        }
        
        float userHealth    = MonoSingletonAuto<ProfileManager>.Instance.Health();
        float maxHealth     = MonoSingletonAuto<ProfileManager>.Instance.AttributeHealthRemapValue();
        // The countdown is the missing health divided by HealthPerHour; for example, 40 of 100 at
        // 20 per hour gives 3 hours, which TimeToGold turns into the gold price.
        if (!hasAllHealthBeenRestored && (userHealth < maxHealth))
        {
            float deltaHealth       = maxHealth - userHealth;
            float healthRecoveryHours    = deltaHealth / MonoSingletonAuto<ProfileManager>.Instance.HealthPerHour();
            
            System.TimeSpan delta         = System.TimeSpan.FromHours(healthRecoveryHours);
            
            goldCostToRestoreHealth = MetaConstsManager.TimeToGold(delta);
            
            uiTextBlockRecoveryTime.Text = MenuMode_Helpers.FormatTime(delta);
            
            buttonInstantRecovery.SetText(goldCostToRestoreHealth.ToString());
            // The instant button is enabled only when the price is positive.
            buttonInstantRecovery.EnableButton(goldCostToRestoreHealth > 0);

            buttonTokenRecovery.EnableButton(true);
        }
        else
        {
            // At or above max health, or after a restore, the countdown and price read zero and
            // both buttons are disabled. The flag latches, so until the next InvokeDialog the bar
            // heads to 100% and the buttons stay off.
            System.TimeSpan delta         = System.TimeSpan.FromSeconds(0.0);
            goldCostToRestoreHealth = 0;
            
            uiTextBlockRecoveryTime.Text = MenuMode_Helpers.FormatTime(delta);
            
            buttonInstantRecovery.SetText(goldCostToRestoreHealth.ToString());
            buttonInstantRecovery.EnableButton(false);

            buttonTokenRecovery.EnableButton(false);
            
            hasAllHealthBeenRestored = true;
        }
    }
    
    private void        UpdateHealthBarUI()
    {
        // Below 0.0001 the text reads 0% and above 0.9999 it reads 100%. Otherwise it is the
        // floored percent, but at least 1: 0.005 shows 1% and 0.999 shows 99%, so partial health
        // never reads 0% or 100%.
        if (lastShownNormalisedHealth < 0.0001f)
        {
            uiTextBlockHealth.Text = "0%";
        }
        else if (lastShownNormalisedHealth > 0.9999f)
        {
            uiTextBlockHealth.Text = "100%";
        }
        else
        {
            uiTextBlockHealth.Text = string.Format("{0}%", Mathf.Max(1, Mathf.FloorToInt(lastShownNormalisedHealth * 100.0f)));
        }
        
        uiImageHealth.FillAmount = lastShownNormalisedHealth;
        // The markings turn 360 degrees times the fill; 0.25 turns them 90 degrees.
        uiElementMarkings1.Rotation = new Vector3(0.0f, 0.0f, 360.0f * lastShownNormalisedHealth);
        uiImageHealth.TintColour = (lastShownNormalisedHealth >= 0.99f) ? colorHealthBarFull : colorHealthBar;
        uiImageMarkings1.TintColour = (lastShownNormalisedHealth >= 0.99f) ? colorHealthBarFull : colorHealthBar;
    }

    private void        OnClickClose(UIControl uiControl)
    {
        DismissDialog();
    }
    
    private void        OnClickInstantRecoveryAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode)
    {
        // A server error text is attached only to Rejected events.
        string errorMsg = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;

        MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(
            errorCode,
            errorMsg,
            "Health_Instant_Recovery",            // item code
            string.Empty,           // consumable type
            1,                      // quantity
            MenuMode_Helpers.cachedPurchaseCost_CashSpent,
            MenuMode_Helpers.cachedPurchaseCost_GoldSpent,
            0,
            false       // is tutorial?
            );
    }

    private void        OnClickInstantRecovery(UIControl uiControl)
    {
        // After the gold confirmation, the server purchase runs under a wait dialog that both
        // server outcomes dismiss. Success sets the flag so the bar animates to full. Failure logs
        // Rejected and hands off to ServerErrorHandler; a cancel logs Cancelled.
        MenuMode_Helpers.AttemptPurchaseWithGold(goldCostToRestoreHealth, (bool purchaseCancelled) =>
        {
            if (!purchaseCancelled)
            {
                UIHelper.ShowServerWaitDialog();
                
                MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();
                
                MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseHealth((bool errorOccurred) =>
                {
                    if (!errorOccurred)
                    {
                        Fabric.EventManager.Instance.PostEvent ("Hud/Restore_Health");
                        
                        hasAllHealthBeenRestored = true;

                        OnClickInstantRecoveryAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok);
                            
                        UIHelper.DismissServerWaitDialog();
                    }
                    else
                    {
                        OnClickInstantRecoveryAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected);
                            
                        UIHelper.DismissServerWaitDialog();
                        ServerErrorHandler.ProcessServerError();
                    }
                });
            }
            else
            {
                OnClickInstantRecoveryAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled);
            }
        },
            null);
    }
    
    private void        OnClickTokenRecovery(UIControl uiControl)
    {
        // With too few tokens, the shared "UIRoot:Dialog" is shown. Its first action closes this
        // dialog and switches to cinema mode, while its second action and close get null handlers.
        // Nothing is shown if that dialog is missing or its camera cannot be set.
        if (MonoSingletonAuto<ProfileManager>.Instance.Token() < MetaConstsManager.metaConsts.healthTokensForRecovery)        // not enough tokens?
        {
            ModalDialog dlg = ModalDialog.FindDialogObject("UIRoot:Dialog");
            if (dlg != null && dlg.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
            {
                dlg.SetActionHandler(
                    (x) =>
                    {
                        DismissDialog();
                        
                        MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdWanted();
                        MenuController.TransitionToMode(MenuController.MenuModes.cinema);
                    }, true);
                dlg.SetAction2Handler(null, true);
                dlg.SetCloseHandler(null, true);

                dlg.InvokeDialogForText2Button(TextManager.Msg("TOKENS_NotEnough_Title"), TextManager.Msg("TOKENS_NotEnough_Message"), TextManager.Msg("TOKENS_NotEnough_ButtonText_1"), TextManager.Msg("TOKENS_NotEnough_ButtonText_2"));
            }
        }
        else
        {
            UIHelper.ShowServerWaitDialog();
            
            // On success only the counter changes; the higher health reaches the bar and price
            // through PopulateDynamic on later frames.
            MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseHealthSegment(MetaConstsManager.metaConsts.healthTokensForRecovery, (bool errorOccurred) =>
            {
                if (!errorOccurred)
                {
                    ++restoredWithTokensCount;

                    Fabric.EventManager.Instance.PostEvent ("Hud/Restore_Health");

                    UIHelper.DismissServerWaitDialog();
                }
                else
                {
                    UIHelper.DismissServerWaitDialog();
                    ServerErrorHandler.ProcessServerError();
                }
            });
        }
    }
    
}
