/*
 * Shows one card full-screen with an intro timeline. It closes on the close button, a tap on the
 * card or the back button. Start finds the card holder and timeline and wires the close button.
 * InvokeDialog builds a new reward card under the holder, fills its text, restarts the timeline
 * and shows the dialog with the holder hidden. Update then attaches the timeline's rotation
 * controller to the holder, and reveals the card once card materials finish loading.
 */
using UnityEngine;
using ZALVATIA;

public sealed class ModalFullCardDialog : ModalDialogBase
{
	private XUICard		  	currentUICard			= null;
    bool					setcontroller			= false;
	GameObject 				cardHolder				= null;
	GameObject   			rewardCard				= null;
	TimelineController 		timelineController		= null;
	bool 					waitMaterial			= false;
  
	void Start()
	{
      	base.Start();
		
		cardHolder				= Helper.FindInChildren(gameObject, "CardHolder");
		timelineController 		= Helper.FindInChildren<TimelineController>(gameObject, "Timeline Controller");

		timelineController.gameObject.SetActive(false);
		
		UIButton button	= Helper.FindInChildren<UIButton>(gameObject, "Button: Close");
		button.ResetAllEvents();
		// Both the leave and the release event of the button close the dialog.
		button.onLeaveEvent 	+= OnClickClose;
		button.onReleaseEvent  	+= OnClickClose;
	}

	public void InvokeDialog(string cardFriendlyID, int overrideJigsawPieces = -1, bool jigsawRequirement = false)
	{
		MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(cardFriendlyID);
		// An unknown friendly ID returns before any state changes, so nothing is shown.
		if (metaCard == null)
		{
			// don't pop the dialog
			return;
		}

		// We want to block you from clicking on stuff
    	uiDialogRoot.Modal		= true;
		// The holder's transform is reset because each invoke parents a new reward card under it.
		cardHolder.transform.position = Vector3.zero;
		cardHolder.transform.rotation = Quaternion.identity;

		currentUICard = new XUICard();
		currentUICard.OverrideJigsawPieces(overrideJigsawPieces);

		rewardCard = currentUICard.CreateRewardCard(cardHolder.transform, cardFriendlyID, true);

		currentUICard.Bind(rewardCard, false);

		currentUICard.GetObject().SetActive( true );
		currentUICard.Populate( cardFriendlyID );

		if (jigsawRequirement)
		{
			//need card's weapon type and rarity
			WeaponBasePartCardDefinition weaponBaseCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(cardFriendlyID) as WeaponBasePartCardDefinition;
			if (weaponBaseCardDef != null)
			{
				string body;
				// A negative override picks the max-requirement message. Rarity is looked up with
				// the absolute count, so the default -1 uses 1.
				if (overrideJigsawPieces<0)
				{
					body = TextManager.Msg("WEPN_MaxJigsawRequirement").Replace("<WEAPONTYPE>", TextManager.Msg("WEAP_Name_" + weaponBaseCardDef.type));
				}
				else
				{
					body = TextManager.Msg("WEPN_JigsawRequirement").Replace("<WEAPONTYPE>", TextManager.Msg("WEAP_Name_" + weaponBaseCardDef.type));
				}
				body = body.Replace("<RARITY>", TextManager.Msg("RARITY_" + XUICard.GetJigsawCardRarity(cardFriendlyID, Math.Abs(overrideJigsawPieces), 0)));
				
				currentUICard.PopulateBottomText( body );
			}
			// The progress grid is hidden even when the card is not a weapon base part and no
			// bottom text was set.
			currentUICard.HideProgressGrid();
		}
		else if ((overrideJigsawPieces != -1))
		{
			// Without a jigsaw requirement, any override other than -1, including other negative
			// values, takes its bottom text from MetaWeaponManager.
			currentUICard.PopulateBottomText( MonoSingletonAuto<MetaWeaponManager>.Instance.GetWeaponBasePartCardBodyText( metaCard, overrideJigsawPieces, true, true) );
		}
		// A tap on the card itself also closes the dialog.
		currentUICard.EnableClick( OnClickClose, false ); 

		currentUICard.GetObject().GetComponent<UIElement>().Rotation = Vector3.zero; 
		cardHolder.GetComponent<UIElement>().Rotation = Vector3.zero;
		// The timeline restarts from time 0 on each invoke. Clearing setcontroller makes Update
		// reattach the rotation controller to the holder.
		timelineController.gameObject.SetActive(true);
		timelineController.Time = 0;
		timelineController.PlayRange("Timeline Range");
		setcontroller = false;

		ShowDialog( true );
		uiDialogRoot.ForceUpdate();
		
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);

		// The holder stays inactive until Update sees that CardMaterialManager has finished
		// loading, so the card does not appear before its materials are ready.
		waitMaterial = true;
		cardHolder.SetActive(false);
	}

    void Update ()
    {
		// Checks every frame until a HUD_RotationController is found under the timeline, then
		// stops until the next invoke clears setcontroller.
		if (timelineController &&  !setcontroller)
		{
			HUD_RotationController cntrl = timelineController.GetComponentInChildren<HUD_RotationController>();
			if (cntrl)
			{
				cntrl.SetNewGO(cardHolder.GetComponent<UIElement>());	
				setcontroller = true;
			}
		}

		// Runs once per invoke: it clears the flag, plays the highlight animation and shows the
		// holder.
		if (waitMaterial && !MonoSingletonAuto<CardMaterialManager>.Instance.AreAssetsLoading())
        {
            waitMaterial = false;
            currentUICard.ShowHighlightAnimation();
			cardHolder.SetActive(true);
        }
	}
      
	private void DismissDialog()
	{
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
        
		// currentUICard and rewardCard are released and cleared so that the next InvokeDialog
		// starts from a new card.
		if (!object.ReferenceEquals(currentUICard, null))
		{
			currentUICard.CleanUp();
            currentUICard = null;
		}
		if (rewardCard != null)
		{
			Destroy(rewardCard);
		}
		rewardCard = null;

		ShowDialog( false );
		// The timeline is deactivated so that it no longer plays while the dialog is hidden.
		if (timelineController != null && timelineController.gameObject != null)
		{
			timelineController.gameObject.SetActive(false);
		}
		if (uiDialogRoot != null)
		{
    		uiDialogRoot.Modal = false;
		}
  	}

	public static ModalFullCardDialog FindDialogObject(string dlgName)
	{
		System.Object[] allDialogControllers = Resources.FindObjectsOfTypeAll(typeof(ModalFullCardDialog));
		foreach (ModalFullCardDialog dialogControllerObj in allDialogControllers)
		{
			if (dialogControllerObj.gameObject.name == dlgName)
			{
				return dialogControllerObj;
			}
		}
		return null;
	}

	public static void DismissDialog(string dlgName)
	{
		// Finds the dialog by GameObject name with the same first-match rule as ModalDialog; an
		// unknown name does nothing.
		ModalFullCardDialog fullCard = FindDialogObject(dlgName);
		if (fullCard != null)
		{
			fullCard.DismissDialog();
		}
	}

	private void OnAndroidBackButton()
	{
		// Passes null because OnClickClose does not use its control.
		this.OnClickClose(null);
	}

	void OnClickClose( UIControl uiControl )
	{
	    this.DismissDialog();
	}
}
