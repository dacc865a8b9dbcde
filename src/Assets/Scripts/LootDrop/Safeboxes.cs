using UnityEngine;
using System.Collections.Generic;

using ExtensionMethods;
using ZALVATIA;
using ZALVATIA.Extension;
using Fabric;

// Safeboxes  - Custom actionScene element that checks if the number of boxes it contains are greater than the number of boxes opened.
//				If there are boxes to open it hooks input to flip open a box for the user.  If all the boxes have been opened it passes
//				events back and continues to the next element.

public class Safeboxes : MonoBehaviour
{
	public List<GameObject> safeBoxList = new List<GameObject>();

	public ActionSceneCounter actionSceneCounter = null;

	bool foleyActive = false;

	int openingBoxIndex = -1;
	public int openCount = 1;

	UIElement uiRewardCard = null;
	UIRoot cardRoot = null;
	bool cardPresented = false;

	bool shownHUD = false;

	bool allBoxesOpen = false;

	public string    foleySound = "Foley/TruckRaidAmb";

	GameObject goRarityPrefabInstance = null;
	TimelineController rarityTimelineController = null;

	XUICard  xuiRewardCard = new XUICard();

	public string textPromptKey = "COVERPOINT_UnlockBox";

//-----------------------------------------------------------------------------
// Start
//-----------------------------------------------------------------------------
	void Start()
	{
		// match the open/closed state with the number of boxes opened.  Play an animation for boxes that aren't opened
		int boxIndex = 0;
		int boxesOpened = 0;
		foreach( GameObject box in safeBoxList )
		{
			bool isBoxOpened = MonoSingletonAuto<MissionManager>.Instance.DepositBoxOpened( boxIndex );

			TimelineController boxTimeline = box.transform.GetComponentInChildren<TimelineController>();
			if ( boxTimeline != null )
			{
				boxTimeline.PlayRange( isBoxOpened ? "Opened" : "Closed" );
				boxTimeline.EventCallback += this.EventControlCallback;
			}

			boxIndex++;
			if ( isBoxOpened )
			{
				boxesOpened++;
			}
		}

		if ( boxesOpened == boxIndex )
		{
			allBoxesOpen = true;
		}

		// Grab ref to the prefab for the card reward.  This is so we can adjust the button colliders, use our own scaling, etc.
		cardRoot = MonoSingleton<UIGameRoot>.Instance.UIRoot();

		xuiRewardCard.Bind( Helper.FindInChildren( cardRoot.gameObject, "Grid: Reward Card"), false );

		uiRewardCard = xuiRewardCard.GetObject().GetComponent<UIElement>();
	}

	void OnDestroy()
	{
		RestoreAudio();
	}

	void OnDisable()
	{
		RestoreAudio();
	}

	void RestoreAudio()
	{
		if ( foleyActive == true )
		{
			foleyActive = false;

			Fabric.EventManager.Instance.PostEvent(foleySound, EventAction.StopSound);
			Fabric.EventManager.Instance.PostEvent("Music/Mission",      EventAction.SetVolume, 0.5f);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Boss", EventAction.SetVolume, 0.5f);
			Fabric.EventManager.Instance.PostEvent("Music/Mission_Xmas", EventAction.SetVolume, 0.5f);
			Fabric.EventManager.Instance.PostEvent("Group_SfxAmbs",      EventAction.SetVolume, 1.0f);
		}
	}

//-----------------------------------------------------------------------------
// Update
//-----------------------------------------------------------------------------
	void Update()
	{
		if ( actionSceneCounter.gameObject.activeInHierarchy == false )
		{
			return;
		}

		// on activation show the opening prompt
		if ( shownHUD == false )
		{
			shownHUD = true;

			if ( allBoxesOpen == false )
			{
				// show the prompt
				string prompt = TextManager.Msg( textPromptKey );
				HUDManager.Show( "HUD_TextPrompt_CoverPoint", true, true );
				HUD_3DTextBase textPrompt = HUDManager.GetHUDElementComponent<HUD_3DTextBase>("HUD_TextPrompt_CoverPoint");
				if (textPrompt) 
				{
					textPrompt.SetText(prompt, true);
				}

				// play some ambience
				if ( this.foleySound != string.Empty && foleyActive == false )
				{
					foleyActive = true;

					Fabric.EventManager.Instance.PostEvent("Music/Mission",      EventAction.SetVolume, 0.25f);
					Fabric.EventManager.Instance.PostEvent("Music/Mission_Boss", EventAction.SetVolume, 0.25f);
					Fabric.EventManager.Instance.PostEvent("Music/Mission_Xmas", EventAction.SetVolume, 0.25f);
					Fabric.EventManager.Instance.PostEvent("Group_SfxAmbs",      EventAction.SetVolume, 0.25f);

					Fabric.EventManager.Instance.PostEvent(foleySound);
				}
			}
			else
			{
				actionSceneCounter.OnChildElementComplete();
			}
		}

		// handle input and card presentation...
		if ( openingBoxIndex == -1 && allBoxesOpen == false )
		{
			Player.mainPlayerStatic.DisableAiming = true;

			// track touch/mouse input on the state boxes and send the box information to the timeline when the box is selected
			if (Input.GetMouseButtonDown(0))
			{
				Vector3 mousePos = Input.mousePosition;
				Ray ray = Camera.main.ScreenPointToRay(mousePos);
				RaycastHit raycastHit;

				bool hit = Physics.Raycast(ray.origin, ray.direction, out raycastHit, 100.0f);

				if ( hit == true )
				{
					ProcessSafeDepositSelected( raycastHit.collider.transform );
				}
			}
		}
		else 
		if ( cardPresented == true )
		{
			if ( Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Escape) )
			{
				CardHandlingComplete();
			}
		}
	}

//-----------------------------------------------------------------------------
// ProcessSafeDepositSelected
//-----------------------------------------------------------------------------
	void ProcessSafeDepositSelected( Transform safeDep )
	{
		// retrieve the timeline from the parent transform
		HUDManager.Hide( "HUD_TextPrompt_CoverPoint" );

		TimelineController depositBoxTimeline = safeDep.parent.GetComponentInChildren<TimelineController>();
		if ( depositBoxTimeline != null )
		{
			if ( depositBoxTimeline.ActiveRange.identifier == "Closed" )
			{
				// set the "opening" range
				// look up the deposit box index.
				depositBoxTimeline.PlayRange("opening");

				int curIndex = 0;
				bool validIndex = false;
				foreach( GameObject box in safeBoxList )
				{
					if ( box.name == safeDep.parent.parent.name )
					{
						validIndex = true;
						break;
					}

					curIndex++;
				}

				if ( validIndex == true )
				{
					openingBoxIndex = curIndex;
				}
			}
		}
	}

//-----------------------------------------------------------------------------
// EventControlCallback
//-----------------------------------------------------------------------------
	public TimelineEventCallbackData.ReturnType EventControlCallback( TimelineEventCallbackData cbData )
	{
		// Request the open of the deposit box...
		MonoSingletonAuto<MissionManager>.Instance.RequestOpenDepositBox( openingBoxIndex, delegate (bool error)
		{
			if ( error == false )
			{
				// Now find out if the contents was a card
				// If we have a card, we'll present it below and use the callback from that to tell the action scene counter we're done.
				// If we don't have a card, we'll fire off the completion response that happens when the card callback happens.
				string cardContent = MonoSingletonAuto<ProfileManager>.Instance.BoxContent;
				if ( cardContent != null )
				{
					// Present the reward card
					PresentCard( cardContent );
				}
				else
				{
					CardHandlingComplete();
				}
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		});

		return TimelineEventCallbackData.ReturnType.Continue;
	}

//-----------------------------------------------------------------------------
// PresentCard
//-----------------------------------------------------------------------------
	void PresentCard( string friendlyID )
	{
		Fabric.EventManager.Instance.PostEvent("Hud/DepositBox_CardReward");

		// Create the cool gradient animation and all the frilly bits based upon friendlyID --^_^--  
		// ...then animate a big GUI Card to appear and do the lerp to card position...
		if ( Bind( friendlyID ) == true )
		{
			// Drive visual display of the reward card
			xuiRewardCard.Populate( friendlyID );
		}

		cardPresented = true;//wait for tap to continue
	}

//-----------------------------------------------------------------------------
// Bind
//-----------------------------------------------------------------------------
	bool Bind( string friendlyID )
	{
		goRarityPrefabInstance = null;
		string cardRarity = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionRarity( friendlyID );

		switch(cardRarity)
		{	
			case "Epic":		goRarityPrefabInstance = Instantiate(HUDManager_Crime.Instance.hudCardRewardAnimEpic) as GameObject;						break;
			case "Legendary":	goRarityPrefabInstance = Instantiate(HUDManager_Crime.Instance.hudCardRewardAnimLegendary) as GameObject;					break;
			case "Rare":		goRarityPrefabInstance = Instantiate(HUDManager_Crime.Instance.hudCardRewardAnimRare) as GameObject;						break;
			case "Uncommon":	goRarityPrefabInstance = Instantiate(HUDManager_Crime.Instance.hudCardRewardAnimUncommon) as GameObject;					break;
			case "Common":
			default:			goRarityPrefabInstance = Instantiate(HUDManager_Crime.Instance.hudCardRewardAnimCommon) as GameObject;					break;
		}

		if ( goRarityPrefabInstance == null )
		{
			return false;
		}

		PrefabLink[] prefabLinks = goRarityPrefabInstance.GetComponentsInChildren<PrefabLink>(true);

		foreach( PrefabLink prefabLink in prefabLinks )
		{
			prefabLink.Awake();	// prep the bindings on the prefab copy.  Avoid using cached prefab
		}

		// Put it slightly in front of the local camera..
		Vector3 playerCameraPos	      = Camera.main.transform.position;
		Vector3 playerCameraDirection = Camera.main.transform.forward;

		goRarityPrefabInstance.transform.parent        = gameObject.transform; // parent to the safe box for cleanliness
		goRarityPrefabInstance.transform.position      = playerCameraPos + playerCameraDirection * 1.5f;											// constant distance in front of camera
		goRarityPrefabInstance.transform.rotation      = Camera.main.transform.rotation;															// align with the camera
		goRarityPrefabInstance.transform.localScale    = new Vector3 (0.002f, 0.002f, 0.002f);														// best fit at a distance of about 1.5

		rarityTimelineController = goRarityPrefabInstance.GetComponent<TimelineController>();
		rarityTimelineController.EventCallback = null;

		// Rip the revealed card into the bling environment...
		GameObject uiRewardCard = Helper.FindInChildren( goRarityPrefabInstance, "UI Reward Card" );

		uiRewardCard = uiRewardCard.transform.parent.gameObject;

		Helper.SetChildrenActive(uiRewardCard.transform, false);

		GameObject rewardCardObject = xuiRewardCard.CreateRewardCard( uiRewardCard.transform, friendlyID, false );

		xuiRewardCard.Bind( rewardCardObject, false );

		rewardCardObject.GetComponent<UIElement>().Scale = new Vector2(1.0f / UIManager.DefinitionScalar,
																	   1.0f / UIManager.DefinitionScalar);

		// We're in-game, Remove the colliders from the cards
		UIButton[] uiButtons = uiRewardCard.GetComponents<UIButton>();

		foreach( UIButton uiButton in uiButtons )
		{
			uiButton.enabled = false;
		}

		BoxCollider[] boxColliders = uiRewardCard.GetComponents<BoxCollider>();

		foreach( BoxCollider boxCollider in boxColliders )
		{
			boxCollider.enabled = false;
		}

		return true;
	}

//-----------------------------------------------------------------------------
// CardHandlingComplete
//-----------------------------------------------------------------------------
	void CardHandlingComplete()
	{
		// We'll just set the root off.  We may want to keep this root around in the future
		xuiRewardCard.CleanUp();
		cardPresented = false;

		if ( goRarityPrefabInstance != null )
		{
			goRarityPrefabInstance.SetActive( false );
		}

		if ( this.cardRoot != null )
		{
			cardRoot.gameObject.SetActive( false );
		}

		openCount--;
		if ( actionSceneCounter != null )
		{
			actionSceneCounter.OnChildElementComplete();
		}

		Player.mainPlayerStatic.DisableAiming = false;
	}

}
