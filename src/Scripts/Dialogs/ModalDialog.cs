/*
 * Drives one reusable modal prompt that each InvokeDialogFor… call fills with new content and
 * buttons. Start looks up the title, prompt, banner, card, cash-for-gold and button elements by
 * child name and binds the buttons, so it must run before any invoke. Callers register callbacks
 * with the Set…Handler methods. Each invoke then sets the text, chooses which action button is
 * active, shows the dialog over a fader and pushes a back-button delegate. A tap or the back
 * button goes through an OnClick… method, which may call DismissDialogI before it runs the
 * registered callback.
 */
using UnityEngine;
using System;


public sealed class ModalDialog : ModalDialogBase
{
	private UITextBlock 				uiTextBlockTitle;
	private UITextBlock 				uiTextBlockPrompt;
	private UIImage						uiImageBanner;
	private UIElement					uiElementCard;
	/// <summary>
	/// Bound once in Start to the "Card 1" child. Each invoke that has a card ID repopulates it,
	/// and DismissDialogI cleans it up.
	/// </summary>
	private XUICard						card1 = new XUICard();
	private UIElement					uiElementCashForGold;
	private UITextBlock					uiTextBlockCashForGoldValue;

	private XUIButton					buttonClose = new XUIButton();
	private XUIButton					buttonActionText = new XUIButton();
	private XUIButton 					buttonAction2Text = new XUIButton();
	private XUIButton					buttonActionSoft = new XUIButton();
	private XUIButton					buttonActionHard = new XUIButton();

    /// <summary>
    /// DismissDialogI does not clear these callbacks and flags, so a handler set for one dialog
    /// still fires for the next unless it is replaced. The flags start false, so a tap dismisses
    /// nothing until a Set…Handler call sets them.
    /// </summary>
    private Action<UIControl>			onClickAction;
	private bool 						autoDismissOnAction;

	private Action<UIControl>			onClickAction2;
	private bool 						autoDismissOnAction2;

	private Action<UIControl>			onClickClose;
	private bool						autoDismissOnClose;

	/// <summary>
	/// Names the scene whose UIRoot EnableOwnerSceneRoot toggles; DismissDialogI resets it.
	/// </summary>
	private string						currentUIScene = string.Empty;
	
	/// <summary>
	/// Static, so it needs no dialog instance. It changes the layer of the shared common-dialog
	/// root held by MenuController's uiCommonElements, not the layer of this component's own root.
	/// </summary>
	public static void SetLayer(int layer)
	{
		UIRoot dialogRoot = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_commonDialog as UIRoot;
		dialogRoot.Layer = layer;
	}
	
	void Start()
	{
      base.Start();
      uiDialogRoot = GetComponent<UIRoot>();

	  uiTextBlockTitle			= Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Title" );
      uiTextBlockPrompt			= Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Prompt" );
	  uiImageBanner				= Helper.FindInChildren<UIImage>( gameObject, "Image: Banner" );

	  // card
	  uiElementCard				= Helper.FindInChildren<UIElement>( gameObject, "Grid: Card" );
	  // The card is bound here only once; later invokes just call Populate on it.
	  card1.Bind( Helper.FindInChildren( uiElementCard.gameObject, "Card 1" ), true );
	  card1.EnabledPreviewOnClick();
	 
	  // cash for gold
	  uiElementCashForGold		= Helper.FindInChildren<UIElement>( gameObject, "Grid: CashForGold" );
	  uiTextBlockCashForGoldValue = Helper.FindInChildren<UITextBlock>( uiElementCashForGold, "TextBlock: CashForGold Value" );

	  // buttons
      buttonClose		 .Bind( Helper.FindInChildren<UIButton>( gameObject, "Button: Close" ), OnClickClose, XUIButton.StateType.AnimateBorderColours );
      // The Text, Soft Currency and Hard Currency buttons all call OnClickAction, so one action
      // handler serves whichever of the three an invoke shows. Only AlternateText calls
      // OnClickAction2, and Close calls OnClickClose.
      buttonActionText	 .Bind( Helper.FindInChildren<UIButton>( gameObject, "Button: Text" ), OnClickAction, XUIButton.StateType.AnimateBorderColours );
      buttonAction2Text  .Bind( Helper.FindInChildren<UIButton>( gameObject, "Button: AlternateText" ), OnClickAction2, XUIButton.StateType.AnimateBorderColours );
      buttonActionSoft	 .Bind( Helper.FindInChildren<UIButton>( gameObject, "Button: Soft Currency" ), OnClickAction, XUIButton.StateType.AnimateBorderColours );
      buttonActionHard   .Bind( Helper.FindInChildren<UIButton>( gameObject, "Button: Hard Currency" ), OnClickAction, XUIButton.StateType.AnimateBorderColours );
      buttonClose		 .InstallEventHandlers();
      buttonActionText	 .InstallEventHandlers();
      buttonAction2Text	 .InstallEventHandlers();
      buttonActionSoft	 .InstallEventHandlers();
      buttonActionHard	 .InstallEventHandlers();
	}

	/// <summary>
	/// autoDismissDialog defaults to true here and in SetCloseHandler, but SetAction2Handler
	/// requires the caller to pass it.
	/// </summary>
	public void SetActionHandler(Action<UIControl> onClick, bool autoDismissDialog = true)
	{
		onClickAction = onClick;
		autoDismissOnAction = autoDismissDialog;
	}

	public void SetAction2Handler(Action<UIControl> onClick, bool autoDismissDialog)
	{
		onClickAction2 = onClick;
		autoDismissOnAction2 = autoDismissDialog;
	}

	public void SetCloseHandler(Action<UIControl> onClick, bool autoDismissDialog = true)
	{
		onClickClose = onClick;
		autoDismissOnClose = autoDismissDialog;
	}

	public void InvokeDialogForText(string title, string prompt, string buttonText)
	{
		// The overloads without a card ID pass string.Empty, which the full overload treats as no
		// card, so it collapses the card grid.
		InvokeDialogForText(title, prompt, buttonText, string.Empty);
	}

	public void InvokeDialogForText(string title, string prompt, string buttonText, string cardFriendlyID)
	{
		// Every invoke uses the same setup order: make the root modal, disable the owner scene's
		// UIRoot, place the close button, then collapse the banner, which no invoke path shows.
		uiDialogRoot.Modal = true;
		EnableOwnerSceneRoot(false);
		LayoutCloseButton();

		uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;

		// A null or empty ID collapses the card grid. Any other ID repopulates card1 with that
		// card and makes the grid visible.
		if (cardFriendlyID != null && cardFriendlyID.Length > 0)
		{
			card1.Populate(cardFriendlyID);
			uiElementCard.Visibility = UIElement.VisibilityType.Visible;
			uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;
		}
		else
		{
			uiElementCard.Visibility = UIElement.VisibilityType.Collapsed;
		}

		// Only the cashForGoldAmount overload of InvokeDialogForHardCurrency shows this grid.
		// Every other invoke collapses it so that an earlier value does not stay on screen.
		uiElementCashForGold.Visibility = UIElement.VisibilityType.Collapsed;
		
		uiTextBlockTitle.Text = title;
		uiTextBlockPrompt.Text = prompt;

		// Each invoke activates exactly one of the three primary buttons, here the text button.
		// All three call OnClickAction.
		buttonActionHard.SetActive(false);
		buttonActionSoft.SetActive(false);
		buttonActionText.SetText(buttonText);
		buttonActionText.SetActive(true);

		// In single-button dialogs the alternate button is both deactivated and set to Hidden.
		buttonAction2Text.SetActive(false);
		buttonAction2Text.SetVisibility(UIElement.VisibilityType.Hidden);

		// ShowDialog activates the root and puts the fader one ZIndex below it. ForceUpdate then
		// makes the root refresh after all the content changes.
		ShowDialog(true);
		
		uiDialogRoot.ForceUpdate();
		
		// Pushed on every invoke and popped in DismissDialogI. Each shown dialog should therefore
		// end with a dismiss so that MenuController's back-button delegates stay paired.
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	public void InvokeDialogForText2Button(string title, string prompt, string buttonText, string button2Text)
	{
		InvokeDialogForText2Button(title, prompt, buttonText, button2Text, string.Empty);
	}

	public void InvokeDialogForText2Button(string title, string prompt, string buttonText, string button2Text, string cardFriendlyID)
	{
		uiDialogRoot.Modal = true;
		EnableOwnerSceneRoot(false);
		LayoutCloseButton();

		uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;

		if (cardFriendlyID != null && cardFriendlyID.Length > 0)
		{
			card1.Populate(cardFriendlyID);
			uiElementCard.Visibility = UIElement.VisibilityType.Visible;
			uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;
		}
		else
		{
			uiElementCard.Visibility = UIElement.VisibilityType.Collapsed;
		}

		uiElementCashForGold.Visibility = UIElement.VisibilityType.Collapsed;
		
		uiTextBlockTitle.Text = title;
		uiTextBlockPrompt.Text = prompt;

		buttonActionHard.SetActive(false);
		buttonActionSoft.SetActive(false);
		buttonActionText.SetText(buttonText);
		buttonActionText.SetActive(true);

		// Unlike the single-button variant, this gives the alternate button its text and makes it
		// active and visible, so a tap reaches OnClickAction2 and the SetAction2Handler callback.
		buttonAction2Text.SetText(button2Text);
		buttonAction2Text.SetActive(true);
		buttonAction2Text.SetVisibility(UIElement.VisibilityType.Visible);

		ShowDialog(true);
		
		uiDialogRoot.ForceUpdate();
		
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	public void InvokeDialogForSoftCurrency(string title, string prompt, int amount)
	{
		InvokeDialogForSoftCurrency(title, prompt, amount, string.Empty);
	}

	public void InvokeDialogForSoftCurrency(string title, string prompt, int amount, string cardFriendlyID)
	{
		uiDialogRoot.Modal = true;
		EnableOwnerSceneRoot(false);
		LayoutCloseButton();

		uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;

		if (cardFriendlyID != null && cardFriendlyID.Length > 0)
		{
			card1.Populate(cardFriendlyID);
			uiElementCard.Visibility = UIElement.VisibilityType.Visible;
			uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;
		}
		else
		{
			uiElementCard.Visibility = UIElement.VisibilityType.Collapsed;
		}

		uiElementCashForGold.Visibility = UIElement.VisibilityType.Collapsed;

		uiTextBlockTitle.Text = title;
		uiTextBlockPrompt.Text = prompt;

		buttonActionHard.SetActive(false);
		buttonActionText.SetActive(false);
		// The amount is shown as plain integer text; for example, 250 becomes "250". This button
		// still calls OnClickAction.
		buttonActionSoft.SetText(string.Format("{0}", amount));
		buttonActionSoft.SetActive(true);

		buttonAction2Text.SetActive(false);
		buttonAction2Text.SetVisibility(UIElement.VisibilityType.Hidden);

		ShowDialog(true);

		uiDialogRoot.ForceUpdate();

		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	public void InvokeDialogForHardCurrency(string title, string prompt, int amount)
	{
		InvokeDialogForHardCurrency(title, prompt, amount, string.Empty);
	}

	public void InvokeDialogForHardCurrency(string title, string prompt, int amount, string cardFriendlyID)
	{
		uiDialogRoot.Modal = true;
		EnableOwnerSceneRoot(false);
		LayoutCloseButton();

		uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;

		if (cardFriendlyID != null && cardFriendlyID.Length > 0)
		{
			card1.Populate(cardFriendlyID);
			uiElementCard.Visibility = UIElement.VisibilityType.Visible;
			uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;
		}
		else
		{
			uiElementCard.Visibility = UIElement.VisibilityType.Collapsed;
		}

		uiElementCashForGold.Visibility = UIElement.VisibilityType.Collapsed;
		
		uiTextBlockTitle.Text = title;
		uiTextBlockPrompt.Text = prompt;

		buttonActionSoft.SetActive(false);
		buttonActionText.SetActive(false);
		buttonActionHard.SetText(string.Format("{0}", amount));
		buttonActionHard.SetActive(true);

		buttonAction2Text.SetActive(false);
		buttonAction2Text.SetVisibility(UIElement.VisibilityType.Hidden);

		ShowDialog(true);
		
		uiDialogRoot.ForceUpdate();
		
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	public void InvokeDialogForHardCurrency(string title, string prompt, int amount, int cashForGoldAmount)
	{
		InvokeDialogForHardCurrency(title, prompt, amount, cashForGoldAmount, string.Empty);
	}

	public void InvokeDialogForHardCurrency(string title, string prompt, int amount, int cashForGoldAmount, string cardFriendlyID)
	{
		uiDialogRoot.Modal = true;
		EnableOwnerSceneRoot(false);
		LayoutCloseButton();

		uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;
		
		if (cardFriendlyID != null && cardFriendlyID.Length > 0)
		{
			card1.Populate(cardFriendlyID);
			uiElementCard.Visibility = UIElement.VisibilityType.Visible;
			uiImageBanner.Visibility = UIElement.VisibilityType.Collapsed;
		}
		else
		{
			uiElementCard.Visibility = UIElement.VisibilityType.Collapsed;
		}

		// cashForGoldAmount goes into the cash-for-gold value text (30 shows "30") and the grid is
		// shown next to the hard-currency button, which carries amount.
		uiTextBlockCashForGoldValue.Text = string.Format("{0}", cashForGoldAmount);
		uiElementCashForGold.Visibility = UIElement.VisibilityType.Visible;

		uiTextBlockTitle.Text = title;
		uiTextBlockPrompt.Text = prompt;

		buttonActionSoft.SetActive(false);
		buttonActionText.SetActive(false);
		buttonActionHard.SetText(string.Format("{0}", amount));
		buttonActionHard.SetActive(true);

		buttonAction2Text.SetActive(false);
		buttonAction2Text.SetVisibility(UIElement.VisibilityType.Hidden);

		ShowDialog(true);
		
		uiDialogRoot.ForceUpdate();
		
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);
	}

	private void LayoutCloseButton()
	{
		// Column 0 when left-handed mode is on, otherwise column 2; for example, LeftHandOn true
		// puts the close button in column 0.
		bool leftHanded = MonoSingletonAuto<MissionManager>.Instance.LeftHandOn;
		buttonClose.GetUIButton().Column = leftHanded ? 0 : 2;
	}

	private void DismissDialogI()
	{
		// Undoes an invoke: pops the back-button delegate, re-enables the owner scene's UIRoot,
		// clears the scene name and the card, hides the dialog and fader, then turns off modality.
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

		EnableOwnerSceneRoot(true);

		currentUIScene = string.Empty;
		card1.CleanUp();

		ShowDialog(false);

		uiDialogRoot.Modal = false;
	}
	
	public static void DismissDialog(string dlgName)
	{
		// Finds the dialog by GameObject name; an unknown name does nothing.
		ModalDialog modalDialog = FindDialogObject(dlgName);
		if (modalDialog != null)
		{
			modalDialog.DismissDialogI();
		}
	}
	
	/// <summary>
	/// Treats the back button as a tap on Close. It passes the close button's control, so the close
	/// callback gets the same argument and follows the same autoDismissOnClose rule.
	/// </summary>
	private void OnAndroidBackButton()
	{
		// emulate a virtual button click
		OnClickClose(buttonClose.GetUIButton());
	}

	void OnClickClose(UIControl uiControl)
	{
		// Dismissing before the callback runs lets the callback open a new dialog on this same
		// object without that new dialog being torn down right after.
		if (autoDismissOnClose)
		{
			DismissDialogI();
		}

		if (onClickClose != null)
		{
			onClickClose(uiControl);
		}
	}

	void OnClickAction(UIControl uiControl)
	{
		// Same order as OnClickClose: dismiss first, then call the registered handler.
		if (autoDismissOnAction)
		{
			DismissDialogI();
		}
		
		if (onClickAction != null)
		{
			onClickAction(uiControl);
		}
	}

	void OnClickAction2(UIControl uiControl)
	{
		if (autoDismissOnAction2)
		{
			DismissDialogI();
		}
		
		if (onClickAction2 != null)
		{
			onClickAction2(uiControl);
		}
	}
	
	/// <summary>
	/// Resources.FindObjectsOfTypeAll also returns inactive objects, so hidden dialogs are found.
	/// The first one whose GameObject name equals dlgName is returned, or null if none matches.
	/// </summary>
	public static ModalDialog FindDialogObject(string dlgName)
	{
		System.Object[] allDialogControllers = Resources.FindObjectsOfTypeAll(typeof(ModalDialog));
		foreach (ModalDialog dialogControllerObj in allDialogControllers)
		{
			if (dialogControllerObj.gameObject.name == dlgName)
			{
				return dialogControllerObj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Generic form of the same lookup for any ModalDialogBase subclass, for example
	/// FindDialogObject&lt;ModalFullCardDialog&gt;(name). It uses the same first-match and null
	/// rules.
	/// </summary>
	public static T FindDialogObject<T>(string dlgName) where T:ModalDialogBase
	{
		T[] allDialogControllers = Resources.FindObjectsOfTypeAll<T>();
		foreach (T dialogControllerObj in allDialogControllers)
		{
			if (dialogControllerObj.gameObject.name == dlgName)
			{
				return dialogControllerObj;
			}
		}
		return null;
	}
	
	private void EnableOwnerSceneRoot(bool state)
	{
		// Does nothing if no scene root node, or no UIRoot under it, is found. Otherwise it
		// disables that UIRoot while the dialog is up (invokes pass false) and re-enables it on
		// dismiss (true).
		GameObject gameObjScene = MenuController.GetSceneRootNode(currentUIScene);
		if (gameObjScene)
		{
			UIRoot uiSceneRoot = gameObjScene.GetComponentInChildren<UIRoot>();
			if (uiSceneRoot)
			{
				uiSceneRoot.enabled = state;
			}
		}
	}
		
}
