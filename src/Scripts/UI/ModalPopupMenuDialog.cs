/*
 * Shows a popup menu of up to six labelled options at a requested height, each running a
 * caller-supplied action after the menu closes. Start caches the widgets and binds six option
 * buttons whose UserData holds their index. InvokeDialog fills them from the option list and
 * places the canvas at the target Y, but parks it offscreen. Update then keeps the canvas inside
 * its parent and restores its horizontal offset. Closing, the back button and picking an option
 * all go through DismissDialogI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class ModalPopupMenuDialog : ModalDialogBase
{
    // Unity Overrides

    private void Start()
    {
        base.Start();
        if (uiDialogRoot == null)
        {
        }

        uiCanvasItem = Helper.FindInChildren<UIElement>(gameObject, "Grid: Root");
        // The designed horizontal offset is saved so Update can restore it after InvokeDialog
        // parks the canvas offscreen.
        defaultCanvasOffsetX = uiCanvasItem.OffsetX;

        uiSystemTextTitle = Helper.FindInChildren<UISystemText>(gameObject, "SystemText: Title");
        uiTextBlockFooter = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Footer");
        uiButtonClose = Helper.FindInChildren<UIButton>(gameObject, "Button: Close");

        // This button needs early release
        // The click handler cannot be processed during click processing
        uiButtonClose.ResetAllEvents();
        uiButtonClose.onReleaseEvent += OnClickClose;

        for (int i = 0; i < 6; ++i)
        {
            string objName = string.Format("Button: Option {0}", i + 1);
            buttonOptions[i] = new XUIButton();
            buttonOptions[i].Bind(Helper.FindInChildren<UIButton>(gameObject, objName), OnClickOption, XUIButton.StateType.AnimateBorderColours);
            // UserData holds the option index that OnClickOption uses to pick the matching action.
            buttonOptions[i].GetUIButton().UserData = i;
            buttonOptions[i].InstallEventHandlers();
            onClickOptions[i] = null;
        }
    }

    // Unity Overrides
    //////////////////////////////////////////////////////////////////////
    // Setup

    public void InvokeDialog(Vector2 targetPosition, string title, List<KeyValuePair<string, Action<UIControl>>> optionList, string footer)
    {
        // An empty list returns before anything is shown, and entries past the sixth are ignored.
        // The widgets and uiDialogRoot come from Start, so Start must have run first.
        if (optionList.Count == 0)
        {
            return;
        }

        uiDialogRoot.Modal = true;
        uiSystemTextTitle.Text = title;

        for (int i = 0; i < 6; ++i)
        {
            if (optionList.Count > i)
            {
                buttonOptions[i].SetText(optionList[i].Key);
                buttonOptions[i].SetVisibility(UIElement.VisibilityType.Visible);
                onClickOptions[i] = optionList[i].Value;
            }
            else
            {
                buttonOptions[i].SetVisibility(UIElement.VisibilityType.Collapsed);
                onClickOptions[i] = null;
            }
        }

        // A null or empty footer collapses the footer text block.
        if (footer != null && footer.Length > 0)
        {
            uiTextBlockFooter.Text = footer;
            uiTextBlockFooter.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiTextBlockFooter.Visibility = UIElement.VisibilityType.Collapsed;
        }

        // Different -> for this dialog to be positioned prior to XUI evolution 
        uiCanvasItem.OffsetY = targetPosition.y;
        // The offscreen value works as a marker: on its next run, Update sees it and swaps in the
        // saved default offset.
        uiCanvasItem.OffsetX = offscreenCanvasOffsetX;

        ShowDialog(true);
        uiDialogRoot.ForceUpdate();
        MenuController.Instance.PushBackButtonDelegate(OnAndroidBackButton);
    }

    // We want to move up if our base is erroneouly off screen
    // to find our target position
    private void Update()
    {
        if (uiCanvasItem != null && uiCanvasItem.Parent != null)
        {
            Rect parentRect = uiCanvasItem.Parent.FinalRect;
            Rect childRect = uiCanvasItem.FinalRect;

            // If the canvas yMax is 820 and its parent's yMax is 800, OffsetY drops by 20 so the
            // two edges line up.
            if (childRect.yMax > parentRect.yMax)
            {
                uiCanvasItem.OffsetY -= childRect.yMax - parentRect.yMax;
            }

            if (uiCanvasItem.OffsetX == offscreenCanvasOffsetX)
            {
                uiCanvasItem.OffsetX = defaultCanvasOffsetX;
            }
        }
    }

    private void DismissDialogI()
    {
        MenuController.Instance.PopBackButtonDelegate(OnAndroidBackButton);
        ShowDialog(false);
        uiDialogRoot.Modal = false;
    }

    public static void DismissDialog(string dlgName)
    {
        ModalPopupMenuDialog dlg = FindDialogObject(dlgName);
        if (dlg != null)
        {
            dlg.DismissDialogI();
        }
    }

    // Setup
    //////////////////////////////////////////////////////////////////////
    // Button Events

    private void OnAndroidBackButton()
    {
        OnClickClose(uiButtonClose);
    }

    private void OnClickClose(UIControl uiControl)
    {
        DismissDialogI();
    }

    private void OnClickOption(UIControl uiControl)
    {
        // The menu is already hidden and its back-button delegate popped when the chosen action
        // runs.
        int index = (uiControl as UIButton).UserData;
        DismissDialogI();
        if (onClickOptions[index] != null)
        {
            onClickOptions[index](uiControl);
        }
    }

    public static ModalPopupMenuDialog FindDialogObject(string dlgName)
    {
        ModalPopupMenuDialog[] dlgs = Resources.FindObjectsOfTypeAll(typeof(ModalPopupMenuDialog)) as ModalPopupMenuDialog[];
        foreach (ModalPopupMenuDialog dlg in dlgs)
        {
            if (dlg.gameObject.name == dlgName)
            {
                return dlg;
            }
        }
        return null;
    }

    private static readonly float offscreenCanvasOffsetX = -10000f;

    private UIElement uiCanvasItem;
    private UISystemText uiSystemTextTitle;
    private UITextBlock uiTextBlockFooter;
    private UIButton uiButtonClose;
    private float defaultCanvasOffsetX;

    private XUIButton[] buttonOptions = new XUIButton[6];
    private Action<UIControl>[] onClickOptions = new Action<UIControl>[6];
}
