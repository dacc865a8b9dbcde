/*
 * Asks the player to confirm quitting the application. InvokeDialog does nothing while the dialog
 * is already modal; otherwise it binds the Close, Quit and No buttons once and installs their
 * handlers. It then puts the dialog and the shared fader on a layer chosen by whether the shop
 * dialog is active. Close, No and the back button go through DismissDialogI, which removes the
 * handlers and resets the fader layer; Quit ends the application.
 */
using UnityEngine;

public sealed class ModalQuitDialog : ModalDialogBase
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

    private XUIButton buttonClose = new XUIButton();    // Button Close (XUIControl Wrapper Object)
    private XUIButton buttonQuit = new XUIButton();     // Button Quit (XUIControl Wrapper Object)
    private XUIButton buttonNo = new XUIButton();       // Button No (XUIControl Wrapper Object)

    private void DoBindings()
    {
        // Binding happens only once; later invokes find the close button already bound.
        if (buttonClose.GetUIButton() == null)
        {
            buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose, XUIButton.StateType.AnimateBorderColours);
            buttonQuit.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Quit"), OnClickQuit, XUIButton.StateType.AnimateBorderColours);
            buttonNo.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: No"), OnClickNo, XUIButton.StateType.AnimateBorderColours);
        }
    }

    // XUI Bindings
    //////////////////////////////////////////////////////////////////////
    // Setup

    public void InvokeDialog()
    {
        gameObject.SetActive(true);
        FindDialogRoot();

        // Attempt to prevnet user from double click exploiting
        if (uiDialogRoot.Modal)
        {
            return;
        }

        uiDialogRoot.Modal = true;

        DoBindings();
        LayoutCloseButton();

        // Handlers are installed on every invoke and removed in DismissDialogI, so each show and
        // each dismissal must pair up.
        this.buttonClose.InstallEventHandlers();
        this.buttonQuit.InstallEventHandlers();
        this.buttonNo.InstallEventHandlers();

        ModalShopDialog oShop = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");

        // With the shop active the dialog uses UI_3_14, the layer the shop moves its UI to;
        // otherwise it uses UI_3_13.
        Layers layer = ((oShop != null) && oShop.gameObject.activeInHierarchy) ? Layers.UI_3_14 : Layers.UI_3_13;

        Helper.SetLayer(uiDialogRoot.gameObject, (int)layer, true);

        // The fader shares the dialog's layer while the dialog is shown and returns to UI_3_13 on
        // dismissal.
        MenuController.Instance.uiCommonElements.uiElement_faderImage.gameObject.layer = (int)layer;

        ShowDialog(true);

        uiDialogRoot.ForceUpdate();
        MenuController.Instance.PushBackButtonDelegate(OnAndroidBackButton);
    }

    private void LayoutCloseButton()
    {
        // Close Button
        this.buttonClose.GetUIButton().Column = !(MonoSingletonAuto<MissionManager>.Instance).LeftHandOn ? 2 : 0;
    }

    // Setup
    //////////////////////////////////////////////////////////////////////
    // Dismissal

    private void OnAndroidBackButton()
    {
        OnClickClose(this.buttonClose.GetUIButton());
    }

    private void OnClickQuit(UIControl uiControl)
    {
        // The dialog is not dismissed first; in the Unity editor this call has no effect.
        Application.Quit();
    }

    private void OnClickNo(UIControl uiControl)
    {
        DismissDialogI();
    }

    private void OnClickClose(UIControl uiControl)
    {
        DismissDialogI();
    }

    private void DismissDialogI()
    {
        MenuController.Instance.PopBackButtonDelegate(OnAndroidBackButton);

        ShowDialog(false);
        uiDialogRoot.Modal = false;

        this.buttonClose.RemoveEventHandlers();
        this.buttonQuit.RemoveEventHandlers();
        this.buttonNo.RemoveEventHandlers();

        MenuController.Instance.uiCommonElements.uiElement_faderImage.gameObject.layer = (int)Layers.UI_3_13;
    }

    public static void DismissDialog(string dlgName)
    {
        ModalQuitDialog dlg = FindDialogObject(dlgName);
        if (dlg != null)
        {
            dlg.DismissDialogI();
        }
    }

    public static ModalQuitDialog FindDialogObject(string dlgName)
    {
        ModalQuitDialog[] dlgs = Resources.FindObjectsOfTypeAll(typeof(ModalQuitDialog)) as ModalQuitDialog[];
        foreach (ModalQuitDialog dlg in dlgs)
        {
            if (dlg.gameObject.name == dlgName)
            {
                return dlg;
            }
        }
        return null;
    }
}
