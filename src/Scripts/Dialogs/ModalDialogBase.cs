/*
 * Shared plumbing for modal dialogs: it caches the UIRoot, binds the camera and provides the
 * show/hide variants. Every Show… method first points the root at the primary menu scene's camera,
 * then activates or deactivates the root. The variants differ only in whether they also move a
 * fader and the top strip. They all dereference uiDialogRoot, so Start or FindDialogRoot must run
 * before any of them.
 */
using UnityEngine;

public class ModalDialogBase : MonoBehaviour 
{
	protected UIRoot uiDialogRoot;
	
  	protected void Start()
	{
		FindDialogRoot();
	}
	
	public UIRoot FindDialogRoot()
	{
      	if (uiDialogRoot == null)
		{
          	uiDialogRoot = GetComponent<UIRoot>();
		}
		return uiDialogRoot;
	}
	
	protected void SetAspectAndExpandToFit(float aspect)
	{
		// Sizes the root's first child to the root's height, with width equal to that height times
		// aspect, and centers it. For example, height 600 and aspect 1.5 give 900 by 600.
		Transform child = uiDialogRoot.transform.GetChild(0);
		if (child != null && child.gameObject != null)
		{
			UIElement uiElement = child.gameObject.GetComponent<UIElement>();
			if (uiElement != null)
			{
				uiElement.Width  = uiDialogRoot.Height * aspect;
				uiElement.Height = uiDialogRoot.Height;
				uiElement.HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
				uiElement.VerticalAlignment   = UIElement.VerticalAlignmentType.Center;
			}
		}
	}

	protected void ShowDialogAndTopStripWithoutFader(bool state)
	{
		ShowDialogAndTopStripWithoutFader(state, 0);
	}
	
	/// <summary>
	/// Without a fader, this only moves the top strip: it is promoted to the dialog's ZIndex plus
	/// zRelOffset when shown and reverted when hidden.
	/// </summary>
	protected void ShowDialogAndTopStripWithoutFader(bool state, int zRelOffset)
	{
		SetDialogCamera();
		if (state)
		{
			uiDialogRoot.Activate ();
		}
		else
		{
			uiDialogRoot.Deactivate(true, false);
		}
		if (state)
		{
			ModalTopStripDialog.PromoteDepth(uiDialogRoot.ZIndex + zRelOffset);
		}
		else
		{
			ModalTopStripDialog.RevertDepth();
		}
	}

	protected void ShowDialogAndTopStrip(bool state)
	{
		SetDialogCamera();
		if (state)
		{
			uiDialogRoot.Activate ();
			// The fader sits one ZIndex below the dialog; for example, a dialog at 40 puts it at
			// 39.
			MonoSingleton<MenuController>.Instance.UIHelper.ShowFader(uiDialogRoot.ZIndex - 1);
		}
		else
		{
			uiDialogRoot.Deactivate(true, false);
			MonoSingleton<MenuController>.Instance.UIHelper.HideFader();
		}
		if (state)
		{
			ModalTopStripDialog.PromoteDepth(uiDialogRoot.ZIndex);
		}
		else
		{
			ModalTopStripDialog.RevertDepth();
		}
	}

    /// <summary>
    /// True only while the root's GameObject is active in the hierarchy.
    /// </summary>
    public bool Showing()
    {
		return uiDialogRoot.gameObject.activeInHierarchy;
	}
	
	protected void ShowDialog(bool state)
	{
		SetDialogCamera();
		if (state)
		{
			uiDialogRoot.Activate ();
		}
		else
		{
			uiDialogRoot.Deactivate(true, false);
		}
		if (state)
		{
			MonoSingleton<MenuController>.Instance.UIHelper.ShowFader(uiDialogRoot.ZIndex - 1);
		}
		else
		{
			MonoSingleton<MenuController>.Instance.UIHelper.HideFader();
		}
	}
	
	protected void ShowDialogWithoutFader(bool state)
	{
		SetDialogCamera();
		if (state)
		{
			uiDialogRoot.Activate ();
		}
		else
		{
			uiDialogRoot.Deactivate(true, false);
		}
	}
	
	public bool SetDialogCamera()
	{
		// Returns true whenever the primary menu scene has a camera, even if uiDialogRoot is not
		// cached yet and so was not updated.
		Camera sceneCamera = MenuController.GetSceneCamera(MenuController.CurrentPrimaryMenuScene());
		if (sceneCamera != null)
		{
			if (uiDialogRoot != null)
			{
				uiDialogRoot.CameraUI = sceneCamera;
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The argument is ignored.
	/// </summary>
	public bool SetDialogCamera(string unused)
	{
		return SetDialogCamera();
	}
	
	public int GetDialogRootZIndex()
	{
		return uiDialogRoot.ZIndex;
	}
}
