/*
 * Collects UI chores for menus that reach shared elements through the MenuController singleton's
 * uiCommonElements. The fader methods keep a stack of earlier fader Z indices, so nested ShowFader
 * and HideFader pairs unwind in reverse order. The fader stays active until the last HideFader
 * pops the stack empty. The static button and text helpers look up a child control by ID under a
 * root object and do nothing if it is missing. The wait-dialog helpers show or hide that dialog
 * together with the controller's spinner.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Wrapper for doing common UI tasks such as showing the fader at a raised Z Index,
/// hooking up button handlers and showing the server wait dialog.
/// </summary>
public class UIHelper
{
    /// <summary>
    /// Stack of the fader's Z indices from before each ShowFader call. Its count equals the number
    /// of ShowFader calls not yet matched by HideFader.
    /// </summary>
    private List<int> faderLastGoodZIndices = new List<int>();

    public UIHelper()
    {
    }

    /// <summary>
    /// Pushes the fader's current Z index and assigns it again. This raises the nesting count
    /// without moving the fader, so a matching HideFader is still needed.
    /// </summary>
    public void ShowFader()
    {
        if (MonoSingleton<MenuController>.Instance.uiCommonElements == null || MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage == null)
        {
            return;
        }
        ShowFader(MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.ZIndex);
    }

    /// <summary>
    /// Saves the current Z index before replacing it, and activates the fader only on the outermost
    /// call. For example, with the fader at 10, ShowFader(50) pushes 10, sets 50 and activates it.
    /// ShowFader(80) then pushes 50 and sets 80.
    /// </summary>
    public void ShowFader(int newFaderZIndex)
    {
        if (MonoSingleton<MenuController>.Instance.uiCommonElements == null || MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage == null)
        {
            return;
        }
        faderLastGoodZIndices.Add(MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.ZIndex);
        MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.ZIndex = newFaderZIndex; 
        if (faderLastGoodZIndices.Count == 1)
        {
            MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.gameObject.SetActive (true);
        }
    }

    public bool FaderActive()
    {
        return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.gameObject.activeSelf;
    }

    /// <summary>
    /// Does nothing when no ShowFader is pending, so extra calls do not hide a fader that something
    /// else owns.
    /// </summary>
    public void HideFader()
    {
        if (MonoSingleton<MenuController>.Instance.uiCommonElements == null || MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage == null)
        {
            return;
        }
        if (faderLastGoodZIndices.Count == 0)
        {
            return;
        }

        // Restores the newest saved index. Continuing the example, the first HideFader restores
        // 50, and the second restores 10 and deactivates the fader.
        int lastGoodZIndex = faderLastGoodZIndices.Pop(faderLastGoodZIndices.Count - 1);
        MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.ZIndex = lastGoodZIndex;
        if (faderLastGoodZIndices.Count == 0)
        {
            MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_faderImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Every button helper below finds the UIButton by controlID and silently skips a missing
    /// control. To detach, Remove must be given the same delegate instance that Add attached.
    /// </summary>
    static public void AddButtonReleaseHandler(GameObject root, string controlID, Action<UIControl> buttonHandler)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.onReleaseEvent += buttonHandler;
        }
    }

    static public void RemoveButtonReleaseHandler(GameObject root, string controlID, Action<UIControl> buttonHandler)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.onReleaseEvent -= buttonHandler;
        }
    }

    static public void AddButtonClickHandler(GameObject root, string controlID, Action<UIControl> buttonHandler)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.onClickEvent += buttonHandler;
        }
    }

    static public void RemoveButtonClickHandler(GameObject root, string controlID, Action<UIControl> buttonHandler)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.onClickEvent -= buttonHandler;
        }
    }

    static public void AddButtonLeaveHandler(GameObject root, string controlID, Action<UIControl> buttonHandler)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.onLeaveEvent += buttonHandler;
        }
    }

    static public void RemoveButtonLeaveHandler(GameObject root, string controlID, Action<UIControl> buttonHandler)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.onLeaveEvent -= buttonHandler;
        }
    }

    /// <summary>
    /// Clears every handler on the button, including ones attached by other callers.
    /// </summary>
    static public void ResetButtonEventsAll(GameObject root, string controlID)
    {
        UIButton btn = Helper.FindInChildren(root, controlID, typeof(UIButton)) as UIButton;
        if (btn != null)
        {
            btn.ResetAllEvents();
        }
    }

    static public void SetTextBlockText(GameObject root, string controlID, string text)
    {
        UITextBlock tb = Helper.FindInChildren(root, controlID, typeof(UITextBlock)) as UITextBlock;
        if (tb != null)
        {
            tb.Text = text;
        }
    }

    /// <summary>
    /// Checks each link of the chain in turn, so callers get null rather than an exception when the
    /// controller or its elements are absent.
    /// </summary>
    static GameObject GetWaitDialogGo() 
    {
        if (MonoSingleton<MenuController>.Instance != null && MonoSingleton<MenuController>.Instance.uiCommonElements != null && MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog != null && MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog.gameObject != null)
        {
            return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_waitDialog.gameObject;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Toggles only the "Border:Wait" child; the dialog object itself keeps its current active
    /// state.
    /// </summary>
    static public void SetWaitDialogBoxVisibility(bool makeVisible)
    {
        GameObject waitDialog = GetWaitDialogGo();
        if (waitDialog)
        {
            GameObject borderObj = Helper.FindInChildren(waitDialog, "Border:Wait");
            if (borderObj)
            {
                borderObj.SetActive(makeVisible);
            }
        }
    }
    
    /// <summary>
    /// Uses activeInHierarchy, so this is false whenever the dialog object itself is inactive, even
    /// if the border is set active.
    /// </summary>
    static public bool WaitDialogIsActive()
    {
        GameObject waitDialog = GetWaitDialogGo();
        if (waitDialog)
        {
            GameObject borderObj = Helper.FindInChildren(waitDialog, "Border:Wait");
            return borderObj != null && borderObj.activeInHierarchy;
        }
        return false;
    }

    /// <summary>
    /// The dialog is activated and force-updated before the spinner is shown. The delay argument is
    /// passed to ShowSpinner unchanged.
    /// </summary>
    public static void ShowServerWaitDialog(float visibilityDelaySecs = -1.0f)
    {
        GameObject waitDialog = GetWaitDialogGo();

        if (waitDialog)
        {
            waitDialog.SetActive(true);
            MenuMode_Helpers.ForceUpdate(waitDialog);
            MonoSingleton<MenuController>.Instance.ShowSpinner(true, visibilityDelaySecs);
        }
    }

    /// <summary>
    /// Deactivates the dialog and hides the spinner. If the dialog cannot be found, the spinner is
    /// left as it is.
    /// </summary>
    public static void DismissServerWaitDialog()
    {
        GameObject waitDialog = GetWaitDialogGo();
        if (waitDialog)
        {
            waitDialog.SetActive(false);
            MonoSingleton<MenuController>.Instance.ShowSpinner(false, -1.0f);
        }
    }
}
