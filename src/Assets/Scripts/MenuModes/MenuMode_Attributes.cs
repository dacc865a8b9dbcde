/*
 * Runs the screen where the player spends unspent attribute points on five attributes and previews
 * the rewards of the next promotion level. ShowFromProfile or ShowFromPromotion records the entry
 * route in the static currentMode before the transition, and Begin reads it to choose the layout
 * and how the screen is left. Each AttributeItem row raises its own level locally when its button
 * is clicked and calls SpendPoints on this class, which lowers the shared pointsToSpend and
 * refreshes every row. No server request is made until CommitChangesAndExit compares each row's
 * level with ProfileManager's, queues the differences in spendList, and sends them one at a time
 * through OnServerResponseSpendAttribute before returning to the previous mode.
 */
using System;
using Exitgames.UnityMiniJSON;
using UnityEngine;
using System.Collections.Generic;

//////////////////////////////////////////////////////////////////////////////
//
//////////////////////////////////////////////////////////////////////////////
public sealed class MenuMode_Attributes : MenuMode
{
	/// <summary>
	/// Entry route into this screen. Begin uses it to pick the top margin and top-strip behaviour,
	/// and SpendPoints only auto-commits in Promotion.
	/// </summary>
	public enum Mode
	{
		None=0,
		Profile,
		Promotion
	}

	/// <summary>
	/// Static so it can be set before this mode's Begin runs; it keeps its last value until one of
	/// the Show methods sets it again.
	/// </summary>
	public static MenuMode_Attributes.Mode	currentMode;

	public static readonly string			modeScene = "MenuScene_Attributes";

	public MenuMode_Attributes()
	{
	}

	/// <summary>
	/// currentMode must be assigned before the transition, because Begin reads it to decide the
	/// layout.
	/// </summary>
	public static void ShowFromProfile()
	{
		currentMode=Mode.Profile;
		MenuController.TransitionToMode(MenuController.MenuModes.attributes);
	}

	public static void ShowFromPromotion()
	{
		currentMode=Mode.Promotion;
		MenuController.TransitionToMode(MenuController.MenuModes.attributes);
	}

	/// <summary>
	/// Looks up the scene's UI elements and binds the five rows and three milestone cards to them;
	/// Shutdown restores the row buttons bound here.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject goParent=MenuController.GetSceneRootNode(modeScene);

		uiGridRoot=Helper.FindInChildren<UIGrid>(goParent,"Grid: Root");

		uiTextBlockSkillPoints=Helper.FindInChildren<UITextBlock>(goParent,"TextBlock: Skill Points");
		uiTextBlockNumPoints=Helper.FindInChildren<UITextBlock>(goParent,"TextBlock:NumPoints");

		uiImageNextMilestone=Helper.FindInChildren<UIImage>(goParent,"Image: Next Milestone");
		uiTextBlockNextMilestone=Helper.FindInChildren<UITextBlock>(goParent,"TextBlock: Next Milestone");

		attributeArmour.Bind(this,Helper.FindInChildren(goParent,"Grid: Armour"));
		attributeAttack.Bind(this,Helper.FindInChildren(goParent,"Grid: Attack"));
		attributeBusiness.Bind(this,Helper.FindInChildren(goParent,"Grid: Business"));
		attributeHealth.Bind(this,Helper.FindInChildren(goParent,"Grid: Health"));
		attributeRecovery.Bind(this,Helper.FindInChildren(goParent,"Grid: Recovery"));

		nextMilestoneCard0.Bind(Helper.FindInChildren(goParent,"Milestone Card 0"),true);
		nextMilestoneCard1.Bind(Helper.FindInChildren(goParent,"Milestone Card 1"),true);
		nextMilestoneCard2.Bind(Helper.FindInChildren(goParent,"Milestone Card 2"),true);

		nextMilestoneCard0.EnabledPreviewOnClick();
		nextMilestoneCard1.EnabledPreviewOnClick();
		nextMilestoneCard2.EnabledPreviewOnClick();
	}

	public override void Begin(MenuController menuController,int prevMode)
	{
		base.Begin(menuController,prevMode);

		// The tutorial opens only when its event is active, at least two points are unspent and
		// armour can still be raised.
		if(MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("useAttributes") && MonoSingletonAuto<ProfileManager>.Instance.AttributeAny()>=2 && !PlayerPromotionData.ArmourAttributeAtMaxLevel())
		{
			TutorialDialog.DoUseAttributes();
		}

		RegisterEventListeners();

		InitMenuScene(menuController);

		AddButtonHandlers();

		// Profile gives a top margin of 100 and a back button that commits on close. Promotion
		// clears the mode stack, uses no margin and disables the top strip. That screen is then
		// left through the automatic commit in SpendPoints or through AutoAssign.
		switch(currentMode)
		{
			case Mode.Profile:
				uiGridRoot.Margin=new RectOffset(0,0,100,0);
				ModalTopStripDialog.ShowBackButton(OnClickClose);
				break;
			case Mode.Promotion:
				MenuController.ResetModeStack();
				uiGridRoot.Margin=new RectOffset(0,0,0,0);
				ModalTopStripDialog.Disable();
				break;
		}

		ModalBottomStripDialog.Disable();

		MenuController.EnableSkyboxCamera(true);

		MenuController.ForceUIRootUpdate(modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
	}

	/// <summary>
	/// Cleans up the milestone cards, restores both strips and removes handlers; uncommitted local
	/// level raises are not sent from here.
	/// </summary>
	public override void End(MenuController menuController,int nextMode)
	{
		nextMilestoneCard0.CleanUp();
		nextMilestoneCard1.CleanUp();
		nextMilestoneCard2.CleanUp();

		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();

		RemoveButtonHandlers();

		RemoveEventListeners();
	}

	/// <summary>
	/// Restores each row's use button before the base shutdown runs.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		attributeArmour.Shutdown();
		attributeAttack.Shutdown();
		attributeBusiness.Shutdown();
		attributeHealth.Shutdown();
		attributeRecovery.Shutdown();

		base.Shutdown(menuController);
	}

	/// <summary>
	/// Spends no points itself: it commits whatever levels were already raised locally and leaves
	/// the screen.
	/// </summary>
	public void AutoAssign()
	{
		CommitChangesAndExit();
	}

	void AddButtonHandlers()
	{
	}

	void RemoveButtonHandlers()
	{
	}

	/// <summary>
	/// Back-button handler; it commits before leaving so local raises reach the server.
	/// </summary>
	void OnClickClose(UIControl uiControl)
	{
		CommitChangesAndExit();
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// Enables only this scene's camera, fills the milestone area for the next promotion level,
	/// then loads the rows from the profile.
	/// </summary>
	void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();

		// Ensure only menu scene camera active.
		Camera sceneCamera=MenuController.GetSceneCamera(modeScene);
		sceneCamera.GetComponent<Camera>().enabled=true;

		MenuController.SetUIRootCamera(modeScene);

		// Populate milestone artwork.
		int levelNext=PlayerPromotionData.GetNextPromotionLevel(PlayerPromotionData.GetLevel());

		uiImageNextMilestone.TintColour=MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(levelNext));
		uiTextBlockNextMilestone.Text=string.Format("{0}",levelNext);

		// Entries whose id starts with "commodity" are dropped before expansion. Only the first
		// three expanded rewards get cards; with two rewards, cards 0 and 1 are filled and card 2
		// is hidden.
		List<string> rewardsUnfiltered=new List<string>(PlayerPromotionData.GetRewardsForPromotionLevel(levelNext));
		rewardsUnfiltered.RemoveAll(x => x.StartsWith("commodity"));
		List<string> rewards=MetaGachaManager.ExpandRewards(rewardsUnfiltered.ToArray());
		if(rewards.Count>=1)
		{
			nextMilestoneCard0.Populate(rewards[0]);
			nextMilestoneCard0.SetActive(true);
		}
		else
		{
			nextMilestoneCard0.SetActive(false);
		}
 
		if(rewards.Count>=2)
		{
			nextMilestoneCard1.Populate(rewards[1]);
			nextMilestoneCard1.SetActive(true);
		}
		else
		{
			nextMilestoneCard1.SetActive(false);
		}
 
		if(rewards.Count>=3)
		{
			nextMilestoneCard2.Populate(rewards[2]);
			nextMilestoneCard2.SetActive(true);
		}
		else
		{
			nextMilestoneCard2.SetActive(false);
		}
 
		PopulateDynamic();
	}

	/// <summary>
	/// Reloads pointsToSpend and every row's level and value from ProfileManager, which discards
	/// any uncommitted local raises. It runs when the scene opens and after server responses.
	/// </summary>
	public void PopulateDynamic()
	{
		pointsToSpend=MonoSingletonAuto<ProfileManager>.Instance.AttributeAny();

		PopulateHeading();

		attributeArmour.SetCurrent();
		attributeAttack.SetCurrent();
		attributeBusiness.SetCurrent();
		attributeHealth.SetCurrent();
		attributeRecovery.SetCurrent();

		if(UITutorialArrowHelpers.GetFocusOn_Attributes())
		{
			UITutorialArrow.Track(attributeArmour.GetButton(),UITutorialArrow.Position.Left,UITutorialArrow.ZTrack.Relative,10);
		}
	}

	/// <summary>
	/// Picks the heading text by count: above 1 uses the plural message, exactly 1 the single one,
	/// and 0 or less the zero message. With 3 points the plural text has "&lt;VALUE&gt;" replaced
	/// by "3".
	/// </summary>
	void PopulateHeading()
	{
		if(pointsToSpend>1)
		{
			uiTextBlockSkillPoints.Text=TextManager.Msg("ATTRIBUTES_CountPlural").Replace("<VALUE>",pointsToSpend.ToString());
		}
		else if(pointsToSpend==1)
		{
			uiTextBlockSkillPoints.Text=TextManager.Msg("ATTRIBUTES_CountSingle").Replace("<VALUE>",pointsToSpend.ToString());
		}
		else
		{
			uiTextBlockSkillPoints.Text=TextManager.Msg("ATTRIBUTES_CountZero");
		}

		uiTextBlockNumPoints.Text=pointsToSpend.ToString();
	}

	public int GetPointsToSpend()
	{
		return pointsToSpend;
	}

	/// <summary>
	/// An amount larger than the remaining points is ignored with no change. pointsToSpend is
	/// lowered before the rows are repopulated so each row's button state sees the new count and is
	/// disabled at zero.
	/// </summary>
	public void SpendPoints(int amount)
	{
		int pointsToSpendLast=pointsToSpend;

		if(amount<=pointsToSpend)
		{
			pointsToSpend-=amount;

			PopulateHeading();

			attributeArmour.Populate();
			attributeAttack.Populate();
			attributeBusiness.Populate();
			attributeHealth.Populate();
			attributeRecovery.Populate();

			if(UITutorialArrowHelpers.tutorialType==UITutorialArrowHelpers.TutorialType.UseAttributes_Armour)
			{
				TutorialDialog.DoUseAttributes_Armour();
			}

			if(currentMode==Mode.Promotion)
			{
				// Auto-commit applies only in Promotion mode. With 1 point left, spending 1 gives
				// last 1 and now 0, so the screen commits and exits.
				bool maxLevelReached=  attributeArmour.GetIsAtMaxLevel()
										&& attributeAttack.GetIsAtMaxLevel()
										&& attributeBusiness.GetIsAtMaxLevel()
										&& attributeHealth.GetIsAtMaxLevel()
										&& attributeRecovery.GetIsAtMaxLevel();

				// Exit back to profile or promotion when no more attribute upgrades are possible.
				// Or exit back to profile when attribute use is has reached 0 availability remaining.
				if(maxLevelReached || (pointsToSpendLast>0 && pointsToSpend==0))
				{
					CommitChangesAndExit();
				}
			}
		}
	}

	/// <summary>
	/// One attribute row. Its level and value can run ahead of the profile until
	/// CommitChangesAndExit sends the difference.
	/// </summary>
	sealed class AttributeItem
	{
		MenuMode_Attributes		parentObject;

		/// <summary>
		/// Local level; the commit sends this level minus the profile's level as the spend amount.
		/// </summary>
		int			currentLevel;
		int			currentValue;
		/// <summary>
		/// Per-level gain shown on the use label. It is set to 0 once the row is at max level,
		/// which switches the label to the max-level text.
		/// </summary>
		int			increment;
		ProfileManager.Attribute	attributeType;
		UITextBlock uiTextBlockValue;
		UITextBlock uiTextBlockUse;
		XUIButton	buttonUse1SP=new XUIButton();

		public AttributeItem(ProfileManager.Attribute att)
		{
			attributeType=att;
		}

		public UIElement GetButton()
		{
			return buttonUse1SP.GetUIButton();
		}

		/// <summary>
		/// The button is bound only if "Button: Use 1" exists under the row. Otherwise buttonUse1SP
		/// is left unbound.
		/// </summary>
		public void Bind(MenuMode_Attributes parentObject,GameObject goParent)
		{
			this.parentObject=parentObject;

			uiTextBlockValue=Helper.FindInChildren<UITextBlock>(goParent,"TextBlock: Value");
			uiTextBlockUse=Helper.FindInChildren<UITextBlock>(goParent,"TextBlock: Use");

			UIButton uiButton=Helper.FindInChildren<UIButton>(goParent,"Button: Use 1");
			if(uiButton!=null)
			{
				buttonUse1SP.Bind(uiButton,OnClickUse1SP,XUIButton.StateType.AnimateBorderColours);
				buttonUse1SP.InstallEventHandlers();
			}
		}

		public void Shutdown()
		{
			buttonUse1SP.RestoreToOriginal();
		}

		/// <summary>
		/// Loads level, value and displayed increment for this row's attribute from ProfileManager
		/// and the meta constants. A type outside the five cases keeps increment 1 and its previous
		/// level and value.
		/// </summary>
		public void SetCurrent()
		{
			increment=1;

			switch(attributeType)
			{
				case ProfileManager.Attribute.Armour:
					currentLevel=MonoSingletonAuto<ProfileManager>.Instance.AttributeArmour();
					currentValue=MonoSingletonAuto<ProfileManager>.Instance.AttributeArmourValue();
					increment=MetaConstsManager.metaConsts.playerArmourIncrement;
					break;
				case ProfileManager.Attribute.Attack:
					currentLevel=MonoSingletonAuto<ProfileManager>.Instance.AttributeAttack();
					currentValue=MonoSingletonAuto<ProfileManager>.Instance.AttributeAttackValue();
					increment=MetaConstsManager.metaConsts.playerAttackIncrement;
					break;
				case ProfileManager.Attribute.Health:
					currentLevel=MonoSingletonAuto<ProfileManager>.Instance.AttributeHealth();
					currentValue=MonoSingletonAuto<ProfileManager>.Instance.AttributeHealthValue();
					increment=MetaConstsManager.metaConsts.playerHealthIncrement;
					break;
				case ProfileManager.Attribute.Business:
					currentLevel=MonoSingletonAuto<ProfileManager>.Instance.AttributeBusiness();
					currentValue=MonoSingletonAuto<ProfileManager>.Instance.AttributeBusinessValue();
					increment=MetaConstsManager.metaConsts.playerBusinessIncrement;
					break;
				case ProfileManager.Attribute.Recovery:
					currentLevel=MonoSingletonAuto<ProfileManager>.Instance.AttributeRecovery();
					currentValue=MonoSingletonAuto<ProfileManager>.Instance.AttributeRecoveryValue();
					increment=MetaConstsManager.metaConsts.playerRecoveryIncrement;
					break;
			}

			Populate();
		}

		/// <summary>
		/// UpdateUseButtonState must run first because it may zero increment, and that choice
		/// decides which label text is shown.
		/// </summary>
		public void Populate()
		{
			UpdateUseButtonState();

			uiTextBlockValue.Text=string.Format("{0}",currentValue);

			if(increment>0)
			{
				uiTextBlockUse.Text=string.Format("+{0}",increment);
			}
			else
			{
				uiTextBlockUse.Text=TextManager.Msg("ATTRIBUTES_MaxLevel");
			}
		}

		public int GetLevel()
		{
			return currentLevel;
		}

		/// <summary>
		/// Uses &gt;= so a level above the configured maximum still counts as maxed.
		/// </summary>
		public bool GetIsAtMaxLevel()
		{
			return currentLevel>=PlayerPromotionData.GetMaxAttributeLevel(attributeType);
		}

		/// <summary>
		/// Disabled at max level or when the parent has no points left; enabled otherwise.
		/// </summary>
		void UpdateUseButtonState()
		{
			if(currentLevel>=PlayerPromotionData.GetMaxAttributeLevel(attributeType))
			{
				increment=0;
				buttonUse1SP.DisableButton();
			}
			else if(parentObject.GetPointsToSpend()<=0)
			{
				buttonUse1SP.DisableButton();
			}
			else
			{
				buttonUse1SP.EnableButton();
			}
		}

		/// <summary>
		/// The max-level guard means a click never raises the level past the maximum. The value
		/// grows by ProfileManager's GetAttributeIncrement, not by the increment field. SpendPoints
		/// may commit and exit before this row's Populate runs.
		/// </summary>
		void OnClickUse1SP(UIControl uiControl)
		{
			// Apply locally and UI.
			if(currentLevel<PlayerPromotionData.GetMaxAttributeLevel(attributeType))
			{
				currentLevel++;
				currentValue+=MonoSingletonAuto<ProfileManager>.Instance.GetAttributeIncrement(attributeType);
				parentObject.SpendPoints(1);

				Populate();
			}
		}

		/// <summary>
		/// Acts as a click with no control, raising this row by one level if it is below max.
		/// </summary>
		public void AutoAssign()
		{
			OnClickUse1SP(null);
		}
	}

	/// <summary>
	/// Pending spends as (external id of the attribute commodity, number of levels). They are taken
	/// front-first, one per server round trip.
	/// </summary>
	List<KeyValuePair<int,int>>	spendList=new List<KeyValuePair<int, int>>();

	UIGrid						uiGridRoot;

	UITextBlock					uiTextBlockSkillPoints;
	UITextBlock					uiTextBlockNumPoints;

	UIImage						uiImageNextMilestone;
	UITextBlock					uiTextBlockNextMilestone;

	/// <summary>
	/// Unspent points, loaded in PopulateDynamic and lowered locally by SpendPoints.
	/// </summary>
	int							pointsToSpend=0;

	AttributeItem				attributeArmour=new AttributeItem(ProfileManager.Attribute.Armour);
	AttributeItem				attributeAttack=new AttributeItem(ProfileManager.Attribute.Attack);
	AttributeItem				attributeBusiness=new AttributeItem(ProfileManager.Attribute.Business);
	AttributeItem				attributeHealth=new AttributeItem(ProfileManager.Attribute.Health);
	AttributeItem				attributeRecovery=new AttributeItem(ProfileManager.Attribute.Recovery);

	XUICard						nextMilestoneCard0=new XUICard();
	XUICard						nextMilestoneCard1=new XUICard();
	XUICard						nextMilestoneCard2=new XUICard();

	/// <summary>
	/// For each attribute only a positive local-minus-profile difference is queued. Profile armour
	/// 3 and local armour 5 queue the armour commodity with 2. If nothing is queued the screen
	/// leaves at once with no server call. Otherwise the wait dialog opens and only the first
	/// request is sent; the rest follow from the response handler.
	/// </summary>
	void CommitChangesAndExit()
	{
		// Build spend list.
		spendList.Clear();

		int armourIncrement=attributeArmour.GetLevel()-MonoSingletonAuto<ProfileManager>.Instance.AttributeArmour();
		if(armourIncrement>0)
		{
			spendList.Add(new KeyValuePair<int, int>(MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID("commodityAttributeArmour"), armourIncrement));
		}

		int attackIncrement=attributeAttack.GetLevel()-MonoSingletonAuto<ProfileManager>.Instance.AttributeAttack();
		if(attackIncrement>0)
		{
			spendList.Add(new KeyValuePair<int, int>(MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID("commodityAttributeAttack"), attackIncrement));
		}

		int businessIncrement=attributeBusiness.GetLevel()-MonoSingletonAuto<ProfileManager>.Instance.AttributeBusiness();
		if(businessIncrement>0)
		{
			spendList.Add(new KeyValuePair<int, int>(MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID("commodityAttributeBusiness"), businessIncrement));
		}

		int healthIncrement=attributeHealth.GetLevel()-MonoSingletonAuto<ProfileManager>.Instance.AttributeHealth();
		if(healthIncrement>0)
		{
			spendList.Add(new KeyValuePair<int, int>(MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID("commodityAttributeHealth"), healthIncrement));
		}

		int recoveryIncrement=attributeRecovery.GetLevel()-MonoSingletonAuto<ProfileManager>.Instance.AttributeRecovery();
		if(recoveryIncrement>0)
		{
			spendList.Add(new KeyValuePair<int, int>(MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID("commodityAttributeRecovery"), recoveryIncrement));
		}

		if(spendList.Count>0)
		{
			UIHelper.ShowServerWaitDialog(-1);

			KeyValuePair<int,int> spend=spendList.Pop(0);
			MonoSingletonAuto<ProfileManager>.Instance.RequestSpendAttribute(spend.Value,spend.Key, OnServerResponseSpendAttribute);
		}
		else
		{
			// A tutorial may be launched instead of returning to the previous mode.
			if(!UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.GetPreviousMode()))
			{
				MenuController.TransitionToPreviousMode();
			}
		}
	}

	/// <summary>
	/// On success it sends the next queued spend, or after the last one refreshes from the profile,
	/// closes the wait dialog and leaves. On error it refreshes, closes the dialog and hands off to
	/// ServerErrorHandler while staying on this screen. Any unsent entries remain until the next
	/// commit clears the list.
	/// </summary>
	void OnServerResponseSpendAttribute(bool errorOccurred)
	{
		if(!errorOccurred)
		{
			if(spendList.Count>0)
			{
				KeyValuePair<int,int> spend=spendList.Pop(0);
				MonoSingletonAuto<ProfileManager>.Instance.RequestSpendAttribute(spend.Value,spend.Key, OnServerResponseSpendAttribute);
			}
			else
			{
				PopulateDynamic();
				UIHelper.DismissServerWaitDialog();

				if(!UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.GetPreviousMode()))
				{
					MenuController.TransitionToPreviousMode();
				}
			}
		}
		else
		{
			PopulateDynamic();
			UIHelper.DismissServerWaitDialog();

			ServerErrorHandler.ProcessServerError();
		}
	}

	void RegisterEventListeners()
	{
	}

	void RemoveEventListeners()
	{
	}

	/// <summary>
	/// This mode owns a single scene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[]{modeScene};
	}
};
