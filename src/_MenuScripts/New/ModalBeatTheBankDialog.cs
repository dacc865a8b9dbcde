/*
 * Shows a modal offer dialog whose background material is loaded asynchronously before the dialog
 * becomes visible. Invoke resets the offer counter, finds the inactive dialog object named "UI",
 * sets its camera and calls InvokeDialog. InvokeDialog binds the controls, hides the root, starts
 * the material load and reports the offer to analytics. When the load arrives, MaterialLoaded puts
 * a copy of the material on the background image, and Update then reveals the dialog once and
 * turns on the top strip's back button. The action button reports a response, dismisses the dialog
 * and opens the shop dialog, while DismissDialog releases the material and restores the strip
 * dialogs.
 */
using System;
using UnityEngine;
using ZALVATIA;

public sealed class ModalBeatTheBankDialog : ModalDialogBase
{
    UITextBlock uiTextBlockDesc2;
	ModalShopDialog 				shopDialog;
	XUIButton buttonShowMe = new XUIButton();

	bool							isShowing										= false;
	bool							timelineStarted									= false;
	/// <summary>
	/// Accumulates frame time once the material is loaded. Any positive total reveals the dialog,
	/// so the reveal happens on the first Update after loading that has a nonzero deltaTime.
	/// </summary>
	float							timelineStarting								= 0.0f;
	/// <summary>
	/// Per-slot state for the background material. Slot 0 is the only slot, and it is fed by
	/// MaterialLoadedFG.
	/// </summary>
	UIImage[]						uiImage											= new UIImage[1];
	string[]						materialAsset									= new string[1];
	bool[]							materialLoaded									= new bool[1];
	Material[]						newMaterial										= new Material[1];

	void Start()
	{
		base.Start();
	}

	private void DoBindings() 
	{
		uiImage[0] = Helper.FindInChildren<UIImage>(this.gameObject, "Image:BG");
        uiTextBlockDesc2 = Helper.FindInChildren<UITextBlock>(this.gameObject, "TextBlock2Desc");

        buttonShowMe.Bind(Helper.FindInChildren<UIButton>(this.gameObject, "Button:Action"), OnClickShowMe, XUIButton.StateType.AnimateBorderColours);
	}

	private void AddButtonHandlers ()
	{
		buttonShowMe.InstallEventHandlers();
	}
	
	private	void RemoveButtonHandlers ()
	{
		buttonShowMe.RemoveEventHandlers();
	}

	public	void InvokeDialog()
	{
		this.gameObject.SetActive(true);

		FindDialogRoot();
		DoBindings();
		
		AddButtonHandlers();
		// Top-strip buttons are ignored while the dialog is still hidden. Update turns them back
		// on when it reveals the dialog.
		ModalTopStripDialog.SetIgnoreButtons(true);
		
		uiDialogRoot.Modal = true;
		
		// The root stays hidden until Update sees that materialLoaded[0] is true.
		uiDialogRoot.Visibility = UIElement.VisibilityType.Hidden;
		
		isShowing = true;
		
		materialAsset[0] = MetaConstsManager.metaConsts.beatTheBankMaterial1;

		materialLoaded[0] = false;
		
		timelineStarted = false;
		timelineStarting = 0.0f;
		
		// Load in the material ASYNC, then show the dialog box
        MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(materialAsset[0], this.MaterialLoadedFG, CardDefinitionManager.CardGFXType.Large);

		AnalyticsDataManager analytics = MonoSingletonAuto<AnalyticsDataManager>.Instance;

		analytics.OfferPresent(MonoSingletonAuto<OfferManager>.Instance.GetCurrentOfferID());
	}

	public static ModalBeatTheBankDialog Invoke()
	{
		MonoSingletonAuto<OfferManager>.Instance.ResetBeatTheBankCounter();

		// The dialog is shown only when an object named "UI" exists, is inactive and accepts the
		// camera. Otherwise the method returns null, even though the counter has already been
		// reset.
		ModalBeatTheBankDialog diag = FindDialogObject("UI");

		if (diag != null)
		{
			if (!diag.gameObject.activeInHierarchy)
			{
				if (diag.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					diag.InvokeDialog();

					return (diag);
				}
			}
		}

		return (null);
	}
	
	private	void OnClickShowMe(UIControl uiControl)
    {
		AnalyticsDataManager analytics = MonoSingletonAuto<AnalyticsDataManager>.Instance;

		analytics.OfferRespond(MonoSingletonAuto<OfferManager>.Instance.GetCurrentOfferID());

		this.DismissDialog();

		ModalShopDialog shopdialog = ModalShopDialog.FindDialogObject("UIRoot:ShopDialog");
        if (shopdialog != null && shopdialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
        {
			shopdialog.InvokeDialog(true);
		}
	}

	public void MaterialLoadedFG(AssetRef aref)
	{
		MaterialLoaded(aref, 0);
	}

	public void MaterialLoadedBG(AssetRef aref)
	{
		MaterialLoaded(aref, 1);
	}

	public void MaterialLoaded(AssetRef aref, int idx)
	{
		if (materialAsset[idx] == String.Empty) { return; }
		
		// A null asset means the load failed, so the path is unloaded and its loading flag is
		// cleared.
		if (aref.Asset == null)
		{
			MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
			MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag (aref.AssetPath);
		}
		else
		{
			// The image only gets the material when AddAsset accepts the path. The asset is copied
			// into a new Material, so the image gets its own instance rather than the shared
			// asset.
			if (MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath) == true)
			{
				materialAsset[idx] = aref.AssetPath;
				materialLoaded[idx] = true;
				
				newMaterial[idx] = new Material(aref.Asset as Material);
				
				if (newMaterial[idx] != null)
				{
					uiImage[idx].ImageMaterial = newMaterial[idx];
				}
			}
			else
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
			}
		}
	}
	
	private	void DismissDialog()
	{
		isShowing = false;
		
		ShowDialog(false);

		ModalTopStripDialog.Enable();

		ModalTopStripDialog.HideBackButton();

		ModalBottomStripDialog.LeaveUsingBackButton();

		RemoveButtonHandlers();
		
		uiDialogRoot.Modal = false;
		
		// Releases each loaded slot through RemoveAsset and clears the image material, so the
		// image no longer refers to the released asset.
		for (int i = 0; i < 1; i++)
		{
			if (materialAsset[i] != null)
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(materialAsset[i]);
				materialAsset[i] = null;
				materialLoaded[i] = false;
				
				uiImage[i].ImageMaterial = null;
			}
		}
		
		timelineStarted = false;
		timelineStarting = 0.0f;
	}

	public static ModalBeatTheBankDialog FindDialogObject(string dlgName)
	{
		ModalBeatTheBankDialog[] diags = Resources.FindObjectsOfTypeAll(typeof(ModalBeatTheBankDialog)) as ModalBeatTheBankDialog[];

		foreach (ModalBeatTheBankDialog diag in diags)
		{
			if (diag.gameObject.name == dlgName)
			{
				return (diag);
			}
		}

		return (null);
	}

	public static void DismissDialog(string dlgName)
	{
		ModalBeatTheBankDialog diag = FindDialogObject(dlgName);

		if (diag != null)
		{
			diag.DismissDialog();
		}
	}

	public void Update()
	{
		if (isShowing && materialLoaded[0])
		{
			timelineStarting += Time.deltaTime;

			// timelineStarted makes this reveal block run only once per showing. PopulateDynamic
			// below still runs every frame.
			if (!timelineStarted && timelineStarting > 0.0f)
			{
				timelineStarted = true;
				
				uiDialogRoot.Visibility = UIElement.VisibilityType.Visible;

				ModalTopStripDialog.SetIgnoreButtons(false);

				// Allow the backout of the screen
				ModalTopStripDialog.ShowBackButton(OnClickClose);
				ModalTopStripDialog.Enable();

				ModalBottomStripDialog.EnterUsingBackButton(true);
				
				ShowDialog(true);
				
				uiDialogRoot.ForceUpdate();

			}

			// populate the dynamic stuff before showing it
			PopulateDynamic();
		}
	}

	private	void PopulateDynamic()
	{
	}

	private	void OnClickClose(UIControl uiControl)
	{
		// Closing is ignored until Update has revealed the dialog.
		if (timelineStarted == true)
		{
			ModalBeatTheBankDialog tmpDiag = FindDialogObject("UI");
			
			tmpDiag.DismissDialog();
		}
	}
	
	/// <summary>
	/// Reports whether the object named "UI" exists and is active in the hierarchy.
	/// </summary>
	public static bool isActive(){
		ModalBeatTheBankDialog tmpDiag = FindDialogObject("UI");
		
		if (tmpDiag != null && tmpDiag.gameObject.activeInHierarchy == true)
		{
			return true;
		}
		return false;
		
	}
		
}
