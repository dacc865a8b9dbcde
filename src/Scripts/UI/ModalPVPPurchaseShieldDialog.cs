/*
 * Lets the player buy a PvP shield in one of three durations for a gold price. InvokeDialog
 * activates the dialog and binds the three slot items and the close button on first use. It then
 * fills each slot from meta constants, shows the dialog and pushes a back-button handler that
 * DismissDialog pops again. Each ShieldItem keeps its slot index, duration and cost. Tapping a
 * slot runs a gold purchase, then a server request, and the parent dialog closes only when the
 * server reports no error.
 */
using System;
using UnityEngine;

public sealed class ModalPVPPurchaseShieldDialog : ModalDialogBase
{
    // Unity Overrides

    private void Start()
    {
        base.Start();
        if (uiDialogRoot == null)
        {
        }
    }

    // Unity Overrides
    //////////////////////////////////////////////////////////////////////
    // XUI Bindings

    private ShieldItem shieldSlot1 = new ShieldItem();                  // Button: Slot 1
    private ShieldItem shieldSlot2 = new ShieldItem();                  // Button: Slot 2
    private ShieldItem shieldSlot3 = new ShieldItem();                  // Button: Slot 3

    private XUIButton buttonClose = new XUIButton();                    // Tribute: Close Button (XUIControl Wrapper Object)

    private void DoBindings()
    {
        // Slots 0 to 2 index the meta-constant duration and cost arrays in Populate, so both
        // arrays need at least three entries.
        shieldSlot1.Bind(this, Helper.FindInChildren<UIButton>(gameObject, "Button: Slot 1"), 0);
        shieldSlot2.Bind(this, Helper.FindInChildren<UIButton>(gameObject, "Button: Slot 2"), 1);
        shieldSlot3.Bind(this, Helper.FindInChildren<UIButton>(gameObject, "Button: Slot 3"), 2);

        buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Tribute: Close Button"), OnClickClose, XUIButton.StateType.AnimateBorderColours);
        buttonClose.InstallEventHandlers();
    }

    // XUI Bindings
    //////////////////////////////////////////////////////////////////////
    // Setup

    public void InvokeDialog()
    {
        gameObject.SetActive(true);
        // The next line uses uiDialogRoot, so the root is looked up after activation and before
        // any other step.
        FindDialogRoot();
        uiDialogRoot.Modal = true;

        // The close wrapper's button serves as the already-bound check, so bindings and event
        // handlers are set up on the first invoke and kept for later ones.
        if (buttonClose.GetUIButton() == null)
        {
            DoBindings();
        }

        // Slots are refilled on every invoke, so changed meta constants show the next time the
        // dialog opens.
        shieldSlot1.Populate();
        shieldSlot2.Populate();
        shieldSlot3.Populate();

        LayoutCloseButton();
        ShowDialog(true);

        uiDialogRoot.ForceUpdate();
        // DismissDialog pops this same method, so each show must be matched by a dismissal to keep
        // the back-button stack balanced.
        MenuController.Instance.PushBackButtonDelegate(OnAndroidBackButton);

        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pvpProtect"))
        {
            TutorialDialog.PVPProtect();
        }
    }

    /// <summary>
    /// Puts the close button in column 0 when left-hand mode is on, and in column 2 otherwise.
    /// </summary>
    private void LayoutCloseButton()
    {
        // Close Button
        buttonClose.GetUIButton().Column = !(MonoSingletonAuto<MissionManager>.Instance).LeftHandOn ? 2 : 0;
    }

    // Setup
    //////////////////////////////////////////////////////////////////////
    // Dismissal

    private void DismissDialog()
    {
        ShowDialog(false);
        MenuController.Instance.PopBackButtonDelegate(OnAndroidBackButton);
        uiDialogRoot.Modal = false;
    }

    /// <summary>
    /// Searches every loaded instance, inactive ones included, and returns the first whose
    /// GameObject name matches. It returns null when none does, and the static DismissDialog then
    /// does nothing.
    /// </summary>
    public static ModalPVPPurchaseShieldDialog FindDialogObject(string dlgName)
    {
        ModalPVPPurchaseShieldDialog[] dlgs = Resources.FindObjectsOfTypeAll(typeof(ModalPVPPurchaseShieldDialog)) as ModalPVPPurchaseShieldDialog[];
        foreach (ModalPVPPurchaseShieldDialog dlg in dlgs)
        {
            if (dlg.gameObject.name == dlgName)
            {
                return dlg;
            }
        }
        return null;
    }

    public static void DismissDialog(string dlgName)
    {
        ModalPVPPurchaseShieldDialog dlg = FindDialogObject(dlgName);
        if (dlg != null)
        {
            dlg.DismissDialog();
        }
    }

    // Dismissal
    //////////////////////////////////////////////////////////////////////
    // Button Events

    private void OnAndroidBackButton()
    {
        OnClickClose(buttonClose.GetUIButton());
    }

    private void OnClickClose(UIControl uiControl)
    {
        DismissDialog();
    }

    /// <summary>
    /// One purchasable shield option. Bind must run before Populate, and Populate before any click,
    /// because the click uses the duration and cost that Populate stored.
    /// </summary>
    private sealed class ShieldItem
    {
        // Button Events
        //////////////////////////////////////////////////////////////////////

        public void Bind(ModalPVPPurchaseShieldDialog parentObject, UIButton uiButton, int slot)
        {
            this.parentObject = parentObject;
            slotIndex = slot;

            uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(uiButton, "TextBlock: Prompt");
            button.Bind(uiButton, OnClickSlot, XUIButton.StateType.AnimateBorderColours, true);
            button.InstallEventHandlers();
        }

        public void Populate()
        {
            // Duration
            duration = MetaConstsManager.metaConsts.pvpShieldDays[slotIndex];

            // Price
            string priceString = MetaConstsManager.metaConsts.pvpShieldCosts[slotIndex];
            // The cost entry is split on ':' and the second token parsed, so "A:150" gives
            // costInGold 150. An entry without a colon throws IndexOutOfRangeException, and a
            // non-numeric second token throws FormatException.
            string[] tokens = priceString.Split(':');

            string priceValue = tokens[1];
            costInGold = Convert.ToInt32(priceValue);

            // Populate
            uiTextBlockPrompt.Text = string.Format(TextManager.Msg("PVPPROTECTDIALOG_DurationPrompt").Replace("<VALUE>", duration.ToString()));
            button.SetText(costInGold.ToString());
        }

        private void OnClickSlot(UIControl uiControl)
        {
            MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();

            // The callback's flag is true when the gold purchase was cancelled; only a false flag
            // sends the shield request to the server.
            MenuMode_Helpers.AttemptPurchaseWithGold(costInGold,
                delegate (bool purchaseCancelled)
                {
                    if (purchaseCancelled == false)
                    {
						UIHelper.ShowServerWaitDialog();
                        // The wait dialog is dismissed on both outcomes. On an error the shield
                        // dialog stays open and the server error handler takes over.
                        MonoSingletonAuto<ProfileManager>.Instance.RequestPvPBuyShield(duration, delegate (bool errorOccurred)
                        {
                            if (errorOccurred == false)
                            {
                                // The item label is the duration followed by "day", so a duration
                                // of 3 is logged as "3day" together with the gold cost.
                                MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok, string.Empty, "pvp_shield", string.Format("{0}day", duration), 1, 0, costInGold, 0, false);
                                UIHelper.DismissServerWaitDialog();
                                parentObject.DismissDialog();
                            }
                            else
                            {
                                UIHelper.DismissServerWaitDialog();
                                ServerErrorHandler.ProcessServerError();
                            }
                        });
                    }
                }, null);            
        }

        // Instance Data
        //////////////////////////////////////////////////////////////////////

        private ModalPVPPurchaseShieldDialog parentObject;
        private int slotIndex;
        private int duration;
        private int costInGold;

        // Widgets

        private XUIButton button = new XUIButton();
        private UITextBlock uiTextBlockPrompt;
    }
}
