/*
 * Shows a modal tooltip next to a focused UI element and closes it through its close button or the
 * back button. ShowTip looks up the named tooltip dialog and sets its camera to the current
 * primary menu scene. It then calls InvokeDialog, which sets the text, anchors the tip by the
 * element's screen half, shows it and pushes a back-button handler. Dismissal pops that handler
 * before hiding, so show and dismiss stay paired on the menu controller's stack.
 */
using UnityEngine;

public sealed class ModalToolTipDialog : ModalDialogBase {

  private UIElement uiCanvasItem;
  private UITextBlock uiTextBlockMessage;
  private UIButton uiButtonClose;

  // Use this for initialization
  void Start() {
    base.Start();

    uiCanvasItem = Helper.FindInChildren<UIElement>(gameObject, "Grid: Root");
    uiTextBlockMessage = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Message");
    uiButtonClose = Helper.FindInChildren<UIButton>(gameObject, "Button: Close");

    // Clearing earlier handlers keeps OnClickClose from being attached on top of them.
    uiButtonClose.ResetAllEvents();
    uiButtonClose.onReleaseEvent += OnClickClose;
  }

  public void InvokeDialog(UIElement uiFocus, string message) {

    uiDialogRoot.Modal = true;

    uiTextBlockMessage.Text = message;
    Rect renderRect = UIUtility.CalculateRenderRect(uiFocus);
    // A negative height is made positive so yMax lies below yMin as the offsets below expect.
    renderRect.height = Mathf.Abs(renderRect.height);
    if (renderRect.center.x < Screen.width / 2) {
      uiCanvasItem.HorizontalOffset = UIElement.HorizontalOffsetType.Left;
        }
        else {
      uiCanvasItem.HorizontalOffset = UIElement.HorizontalOffsetType.Right;
        }
    // With screen height 1000 and a rect at y 200, height 50, the center 225 anchors to the top,
    // giving OffsetY 250, just past the element.
    if (renderRect.center.y < Screen.height / 2) {
      uiCanvasItem.VerticalOffset = UIElement.VerticalOffsetType.Top;
      uiCanvasItem.OffsetY = renderRect.yMax;
    }
    else {
      uiCanvasItem.VerticalOffset = UIElement.VerticalOffsetType.Bottom;
      uiCanvasItem.OffsetY = Screen.height - renderRect.yMin;
    }
    
    ShowDialogWithoutFader(true);

    uiDialogRoot.ForceUpdate();

    MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
  }

  private void DismissDialogI() {
    MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
    ShowDialogWithoutFader(false);
    uiDialogRoot.Modal = false;
  }

  public static void DismissDialog(string dlgName) {
    ModalToolTipDialog dialog = FindDialogObject(dlgName);
    if ( dialog != null ) {
      dialog.DismissDialogI();
    }
  }

  private void OnAndroidBackButton() {
    OnClickClose(uiButtonClose);
  }

  private void OnClickClose(UIControl uiControl) {
    DismissDialogI();
  }

  public static ModalToolTipDialog FindDialogObject(string dlgName) {

    // This also finds inactive objects, so a hidden dialog can be located; the first name match
    // wins.
    ModalToolTipDialog[] objts = Resources.FindObjectsOfTypeAll(typeof(ModalToolTipDialog)) as ModalToolTipDialog[];

    foreach (ModalToolTipDialog dialog in objts) {
      if (dialog.gameObject.name == dlgName) {
        return dialog;
      }
    }

    return null;
  }

  public static void ShowTip(UIElement uiFocus, string tipText) {
    ModalToolTipDialog dialog = ModalToolTipDialog.FindDialogObject("UIRoot:ToolTip");
    // The tip appears only when the camera is set successfully.
    if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
    {
      dialog.InvokeDialog(uiFocus, tipText);
    }
  }

  public static void SetLayer(int layer) {
    UIRoot uiroot = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_toolTipDialog as UIRoot;
    uiroot.Layer = layer;
  }
}
