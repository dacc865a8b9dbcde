/*
 * Shows daily-login rewards as five day panels and runs a timed cash-collecting session with a HUD
 * while its 3D scene is active. Awake binds every scene object by child name once. Begin populates
 * the panels and shows only the UI root. Pressing play on today's panel resets the HUD state and
 * asks DailyLoginManager to start a session; its callback swaps the UI root for the HUD and game
 * roots. Update drives the panels or the HUD depending on which root is active. Once CashSwipe
 * reports the session finished, the reward cards are shown and then the panels are shown again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_DailyLogin : MenuMode
{
	public static readonly string modeScene = "MenuScene_DailyLogin";

	private GameObject gameSceneRoot;

	private GameObject uiSceneRoot;

	private GameObject hudSceneRoot;

	/// <summary>
	/// The time border pulses between these two colours once the countdown reaches hud_CriticalTime
	/// or less, and shows the default colour otherwise.
	/// </summary>
	private static readonly Color hud_ColourTimeDefault = new Color32(43, 44, 45, 255);

	private static readonly Color hud_ColourTimeCritical = new Color32(191, 57, 43, 255);

	/// <summary>
	/// Countdown value at or below which the border pulses and tick sounds start. It is also the
	/// starting value of hud_ClickTime for each session.
	/// </summary>
	private static readonly int hud_CriticalTime = 10;

	private UIBorder hud_Border_Time;

	private UITextBlock hud_TextBlock_Rate;

	private UITextBlock hud_TextBlock_Time;

	/// <summary>
	/// Last cash total pushed to the digit wheels. UpdateHUD compares it with the live total each
	/// frame to detect a change. It is set to 0 on play to match the wheels, which Reset sets to
	/// "0".
	/// </summary>
	private int hud_LastGoodEarned;

	/// <summary>
	/// Grows by deltaTime only while the countdown is critical. Its fractional part sets the pulse
	/// phase.
	/// </summary>
	private float hud_TimePulseTimer;

	/// <summary>
	/// The next countdown value at which to post a tick sound. It drops by one after each sound so
	/// each value sounds once.
	/// </summary>
	private int hud_ClickTime;

	/// <summary>
	/// Seconds left until the rate text is rebuilt. OnClickPlay sets it to -1 so the first
	/// UpdateHUD call writes the text at once.
	/// </summary>
	private float hud_updateRateTimeout;

	/// <summary>
	/// Guards the end-of-session handling in UpdateHUD so it runs once per session; OnClickPlay
	/// clears it.
	/// </summary>
	private bool menu_handledGameRewards;

	/// <summary>
	/// PopulateRewards fills Xm1 and Xm2 from completed rewards 0 and 1. X, Xp1 and Xp2 take active
	/// rewards 0 to 2. Only X gets the play callback.
	/// </summary>
	private MenuMode_DailyLogin.DayPanel menu_DayPanel_Xm2 = new MenuMode_DailyLogin.DayPanel();

	private MenuMode_DailyLogin.DayPanel menu_DayPanel_Xm1 = new MenuMode_DailyLogin.DayPanel();

	private MenuMode_DailyLogin.DayPanel menu_DayPanel_X = new MenuMode_DailyLogin.DayPanel();

	private MenuMode_DailyLogin.DayPanel menu_DayPanel_Xp1 = new MenuMode_DailyLogin.DayPanel();

	private MenuMode_DailyLogin.DayPanel menu_DayPanel_Xp2 = new MenuMode_DailyLogin.DayPanel();

	/// <summary>
	/// One wheel per decimal place of the cash total, formatted as eight zero-padded characters.
	/// hud_SpinDigit_1 shows the last character and hud_SpinDigit_10000000 the first.
	/// </summary>
	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_1 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_10 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_100 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_1000 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_10000 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_100000 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_1000000 = new MenuMode_DailyLogin.SpinDigit();

	private MenuMode_DailyLogin.SpinDigit hud_SpinDigit_10000000 = new MenuMode_DailyLogin.SpinDigit();

	/// <summary>
	/// Caches the three scene roots and binds every panel and wheel by child name. Begin, Update
	/// and the Enable methods all use these references, so this must run first. Binding "Panel X"
	/// through the two-argument overload also marks it as today's panel.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject sceneRootNode = MenuController.GetSceneRootNode(MenuMode_DailyLogin.modeScene);
		this.gameSceneRoot = Helper.FindInChildren(sceneRootNode, "3DScene");
		this.hudSceneRoot = Helper.FindInChildren(sceneRootNode, "UIGame");
		this.uiSceneRoot = Helper.FindInChildren(sceneRootNode, "UI");
		this.menu_DayPanel_Xm2.Bind(Helper.FindInChildren(this.uiSceneRoot, "Panel Xm2"));
		this.menu_DayPanel_Xm1.Bind(Helper.FindInChildren(this.uiSceneRoot, "Panel Xm1"));
		this.menu_DayPanel_X.Bind(Helper.FindInChildren(this.uiSceneRoot, "Panel X"), new Action<UIControl>(this.OnClickPlay));
		this.menu_DayPanel_Xp1.Bind(Helper.FindInChildren(this.uiSceneRoot, "Panel Xp1"));
		this.menu_DayPanel_Xp2.Bind(Helper.FindInChildren(this.uiSceneRoot, "Panel Xp2"));
		this.hud_SpinDigit_1.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_1"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_1"));
		this.hud_SpinDigit_10.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_10"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_10"));
		this.hud_SpinDigit_100.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_100"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_100"));
		this.hud_SpinDigit_1000.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_1000"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_1000"));
		this.hud_SpinDigit_10000.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_10000"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_10000"));
		this.hud_SpinDigit_100000.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_100000"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_100000"));
		this.hud_SpinDigit_1000000.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_1000000"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_1000000"));
		this.hud_SpinDigit_10000000.Bind(Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Earned_10000000"), Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: NextEarned_10000000"));
		this.hud_Border_Time = Helper.FindInChildren<UIBorder>(this.hudSceneRoot, "Border: Time");
		this.hud_TextBlock_Rate = Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Rate");
		this.hud_TextBlock_Time = Helper.FindInChildren<UITextBlock>(this.hudSceneRoot, "TextBlock: Time");
	}

	/// <summary>
	/// InitMenuScene populates the panels, which starts their note material loads, before the
	/// button handlers are installed. Only the UI root is left active, so Update runs UpdateMenu
	/// and not UpdateHUD. An active "dailyLogin" tutorial event is consumed here, and the tutorial
	/// arrow type is cleared.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		this.RegisterEventListeners();
		this.InitMenuScene(menuController);
		this.AddButtonHandlers();
		ModalTopStripDialog.ShowBackButton(new Action<UIControl>(this.OnClickClose));
		ModalBottomStripDialog.Disable();
		this.EnableUIScene(true);
		this.EnableHUDScene(false);
		this.EnableGameScene(false);
		RenderSettings.ambientLight = new Color(0.52156866f, 0.63529414f, 0.6509804f);
		MenuController.ForceUIRootUpdate(MenuMode_DailyLogin.modeScene);
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("dailyLogin"))
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("dailyLogin");
			UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
		}
	}

	/// <summary>
	/// Returns to the previous mode only when the tutorial helper declines to launch a tutorial in
	/// its place.
	/// </summary>
	private void OnClickClose(UIControl uiControl)
	{
		if (!UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu))
		{
			MenuController.TransitionToPreviousMode();
		}
	}

	/// <summary>
	/// Each branch depends on which root is active. While the reward dialog is up, all three roots
	/// are hidden and neither branch runs.
	/// </summary>
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		if (this.uiSceneRoot.activeInHierarchy)
		{
			this.UpdateMenu();
		}
		if (this.hudSceneRoot.activeInHierarchy)
		{
			this.UpdateHUD();
		}
	}

	/// <summary>
	/// Panels hidden through SetActive(false), for lack of data, are skipped, so their note fade
	/// and button state stop updating.
	/// </summary>
	private void UpdateMenu()
	{
		if (this.menu_DayPanel_Xm2 != null && this.menu_DayPanel_Xm2.GetIsActive())
		{
			this.menu_DayPanel_Xm2.Update();
		}
		if (this.menu_DayPanel_Xm1 != null && this.menu_DayPanel_Xm1.GetIsActive())
		{
			this.menu_DayPanel_Xm1.Update();
		}
		if (this.menu_DayPanel_X != null && this.menu_DayPanel_X.GetIsActive())
		{
			this.menu_DayPanel_X.Update();
		}
		if (this.menu_DayPanel_Xp1 != null && this.menu_DayPanel_Xp1.GetIsActive())
		{
			this.menu_DayPanel_Xp1.Update();
		}
		if (this.menu_DayPanel_Xp2 != null && this.menu_DayPanel_Xp2.GetIsActive())
		{
			this.menu_DayPanel_Xp2.Update();
		}
	}

	/// <summary>
	/// Both totals are formatted with D8, so index 0 is the ten-millions place and index 7 the
	/// units. When a place differs, that wheel and every lower wheel get a target, so lower places
	/// roll on with it. For example, going from 95 to 103 changes index 5 (0 to 1), index 6 (9 to
	/// 0) and index 7 (5 to 3). Each wheel then steps upward one digit at a time, so the units
	/// wheel shows 6, 7, 8, 9, 0, 1, 2 and then 3.
	/// </summary>
	private void UpdateHUD()
	{
		int cashCollected = MonoSingleton<CashSwipe>.Instance.GetCashCollected();
		if (this.hud_LastGoodEarned != cashCollected)
		{
			string text = string.Format("{0:D8}", this.hud_LastGoodEarned);
			string text2 = string.Format("{0:D8}", cashCollected);
			if (text2[7] != text[7])
			{
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[6] != text[6])
			{
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[5] != text[5])
			{
				this.hud_SpinDigit_100.SetNext(text2[5]);
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[4] != text[4])
			{
				this.hud_SpinDigit_1000.SetNext(text2[4]);
				this.hud_SpinDigit_100.SetNext(text2[5]);
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[3] != text[3])
			{
				this.hud_SpinDigit_10000.SetNext(text2[3]);
				this.hud_SpinDigit_1000.SetNext(text2[4]);
				this.hud_SpinDigit_100.SetNext(text2[5]);
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[2] != text[2])
			{
				this.hud_SpinDigit_100000.SetNext(text2[2]);
				this.hud_SpinDigit_10000.SetNext(text2[3]);
				this.hud_SpinDigit_1000.SetNext(text2[4]);
				this.hud_SpinDigit_100.SetNext(text2[5]);
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[1] != text[1])
			{
				this.hud_SpinDigit_1000000.SetNext(text2[1]);
				this.hud_SpinDigit_100000.SetNext(text2[2]);
				this.hud_SpinDigit_10000.SetNext(text2[3]);
				this.hud_SpinDigit_1000.SetNext(text2[4]);
				this.hud_SpinDigit_100.SetNext(text2[5]);
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			if (text2[0] != text[0])
			{
				this.hud_SpinDigit_10000000.SetNext(text2[0]);
				this.hud_SpinDigit_1000000.SetNext(text2[1]);
				this.hud_SpinDigit_100000.SetNext(text2[2]);
				this.hud_SpinDigit_10000.SetNext(text2[3]);
				this.hud_SpinDigit_1000.SetNext(text2[4]);
				this.hud_SpinDigit_100.SetNext(text2[5]);
				this.hud_SpinDigit_10.SetNext(text2[6]);
				this.hud_SpinDigit_1.SetNext(text2[7]);
			}
			this.hud_LastGoodEarned = cashCollected;
			// The print sound is posted once per frame in which the total changed, not once per
			// digit.
			Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney");
		}
		// Update returns true each time a wheel finishes one step. Every lower wheel is then lit,
		// because a roll of a higher place leaves the lower places settled. The units wheel has
		// nothing below it, so its branch is empty.
		if (this.hud_SpinDigit_1.Update())
		{
		}
		if (this.hud_SpinDigit_10.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
		}
		if (this.hud_SpinDigit_100.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
			this.hud_SpinDigit_10.ShowAsSet();
		}
		if (this.hud_SpinDigit_1000.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
			this.hud_SpinDigit_10.ShowAsSet();
			this.hud_SpinDigit_100.ShowAsSet();
		}
		if (this.hud_SpinDigit_10000.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
			this.hud_SpinDigit_10.ShowAsSet();
			this.hud_SpinDigit_100.ShowAsSet();
			this.hud_SpinDigit_1000.ShowAsSet();
		}
		if (this.hud_SpinDigit_100000.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
			this.hud_SpinDigit_10.ShowAsSet();
			this.hud_SpinDigit_100.ShowAsSet();
			this.hud_SpinDigit_1000.ShowAsSet();
			this.hud_SpinDigit_10000.ShowAsSet();
		}
		if (this.hud_SpinDigit_1000000.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
			this.hud_SpinDigit_10.ShowAsSet();
			this.hud_SpinDigit_100.ShowAsSet();
			this.hud_SpinDigit_1000.ShowAsSet();
			this.hud_SpinDigit_10000.ShowAsSet();
			this.hud_SpinDigit_100000.ShowAsSet();
		}
		if (this.hud_SpinDigit_10000000.Update())
		{
			this.hud_SpinDigit_1.ShowAsSet();
			this.hud_SpinDigit_10.ShowAsSet();
			this.hud_SpinDigit_100.ShowAsSet();
			this.hud_SpinDigit_1000.ShowAsSet();
			this.hud_SpinDigit_10000.ShowAsSet();
			this.hud_SpinDigit_100000.ShowAsSet();
			this.hud_SpinDigit_1000000.ShowAsSet();
		}
		// The rate text is rebuilt at most every 0.5 s. Mathf.Ceil rounds the rate up to a whole
		// number before "{0:0.00}" formats it, so the decimals always read .00.
		this.hud_updateRateTimeout -= Time.deltaTime;
		if (this.hud_updateRateTimeout < 0f)
		{
			this.hud_TextBlock_Rate.Text = TextManager.Msg("DAILYPLAY_Game_Rate").Replace("<VALUE>", string.Format("{0:0.00}", Mathf.Ceil(MonoSingleton<CashSwipe>.Instance.cashAwardRate)));
			this.hud_updateRateTimeout = 0.5f;
		}
		int countDownTime = MonoSingleton<CashSwipe>.Instance.GetCountDownTime();
		if (countDownTime <= MenuMode_DailyLogin.hud_CriticalTime)
		{
			if (countDownTime == this.hud_ClickTime)
			{
				if (this.hud_ClickTime > 0)
				{
					if (this.hud_ClickTime == 2)
					{
						Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney_2SecondsToGo");
					}
					else
					{
						Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney_Timer");
					}
				}
				else
				{
					Fabric.EventManager.Instance.PostEvent("Hud/PrintMoney_TimerZero");
					Fabric.EventManager.Instance.PostEvent("Amb/PrintMoney", Fabric.EventAction.StopSound);
					Fabric.EventManager.Instance.PostEvent("Music/PrintMoney", Fabric.EventAction.StopSound);
				}
				this.hud_ClickTime--;
			}
			// The fractional part of the timer is folded into a triangle wave that peaks at 0.5.
			// For example, 0.25 and 0.75 both give 0.25. The colour is therefore fully critical on
			// each whole second and only halfway toward the default at each half second.
			this.hud_TimePulseTimer += Time.deltaTime;
			float num = this.hud_TimePulseTimer % 1f;
			if (num > 0.5f)
			{
				num = 1f - num;
			}
			this.hud_Border_Time.Colour = Color.Lerp(MenuMode_DailyLogin.hud_ColourTimeCritical, MenuMode_DailyLogin.hud_ColourTimeDefault, num);
		}
		else
		{
			this.hud_Border_Time.Colour = MenuMode_DailyLogin.hud_ColourTimeDefault;
		}
		this.hud_TextBlock_Time.Text = countDownTime.ToString();
		// The flag is set first so later frames skip this block. The back-button delegate pushed
		// in OnClickPlay is popped, and all three roots are hidden before the rewards are
		// gathered. With cards to show, the panels come back only through the dialog's dismiss
		// callback. With no cards, they come back at once.
		if (MonoSingleton<CashSwipe>.Instance.Finished() && !this.menu_handledGameRewards)
		{
			this.menu_handledGameRewards = true;
			MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(new MenuController.BackButtonDelegate(this.OnAndroidBackButton));
			MonoSingleton<CashSwipe>.Instance.TidyUpEnd();
			this.EnableUIScene(false);
			this.EnableHUDScene(false);
			this.EnableGameScene(false);
			RewardCardHelper rewardCardHelper = new RewardCardHelper();
			List<MetaCard> list = rewardCardHelper.GatherRewards();
			if (list != null && list.Count > 0)
			{
				ModalCardRewardDialog modalCardRewardDialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
				if (modalCardRewardDialog != null && modalCardRewardDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					modalCardRewardDialog.InvokeDialog_Generic(list, delegate
					{
						this.OnDismissRewardCards();
					});
				}
			}
			else
			{
				this.OnDismissRewardCards();
			}
		}
	}

	/// <summary>
	/// Rebuilds the panels from the manager's current lists. It also re-enables the top strip,
	/// which was disabled when the session started, and shows the UI root again.
	/// </summary>
	private void OnDismissRewardCards()
	{
		this.PopulateRewards();
		ModalTopStripDialog.Enable();
		this.EnableUIScene(true);
	}

	/// <summary>
	/// Undoes what Begin and a session changed: the back button, bottom strip, ambient light and
	/// root visibility. CleanUp on each panel releases its note materials before the handlers are
	/// removed.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();
		RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f);
		this.EnableUIScene(false);
		this.EnableHUDScene(false);
		this.EnableGameScene(false);
		this.menu_DayPanel_Xm2.CleanUp();
		this.menu_DayPanel_Xm1.CleanUp();
		this.menu_DayPanel_X.CleanUp();
		this.menu_DayPanel_Xp1.CleanUp();
		this.menu_DayPanel_Xp2.CleanUp();
		this.RemoveButtonHandlers();
		this.RemoveEventListeners();
	}

	/// <summary>
	/// Only today's panel has its alarm and play buttons installed. The other panels' buttons are
	/// bound but never receive handlers.
	/// </summary>
	private void AddButtonHandlers()
	{
		this.menu_DayPanel_X.InstallEventHandlers();
	}

	private void RemoveButtonHandlers()
	{
		this.menu_DayPanel_X.RemoveEventHandlers();
	}

	/// <summary>
	/// Pushed when a session starts and popped when it finishes. Its body does nothing.
	/// </summary>
	private void OnAndroidBackButton()
	{
	}

	/// <summary>
	/// Disables every camera before enabling this scene's own camera and pointing the UI root at
	/// it.
	/// </summary>
	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		Camera sceneCamera = MenuController.GetSceneCamera(MenuMode_DailyLogin.modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(MenuMode_DailyLogin.modeScene);
		this.PopulateRewards();
	}

	/// <summary>
	/// num counts the completed slots given placeholder content, so the first empty slot uses dummy
	/// index 0. With no completed rewards, Xm1 takes dummy 0 and Xm2 dummy 1. With one, Xm1 shows
	/// it and Xm2 takes dummy 0. SetupActive(null) hides any upcoming panel that has no matching
	/// entry.
	/// </summary>
	private void PopulateRewards()
	{
		IList<DailyLoginDisplay> completedRewards = MonoSingletonAuto<DailyLoginManager>.Instance.GetCompletedRewards();
		IList<DailyLoginDisplay> activeRewards = MonoSingletonAuto<DailyLoginManager>.Instance.GetActiveRewards();
		int num = 0;
		if (completedRewards.Count > 0)
		{
			this.menu_DayPanel_Xm1.SetupCompleted(completedRewards[0]);
		}
		else
		{
			this.menu_DayPanel_Xm1.SetupDummy(num);
			num++;
		}
		if (completedRewards.Count > 1)
		{
			this.menu_DayPanel_Xm2.SetupCompleted(completedRewards[1]);
		}
		else
		{
			this.menu_DayPanel_Xm2.SetupDummy(num);
			num++;
		}
		this.menu_DayPanel_X.SetupActive((activeRewards.Count <= 0) ? null : activeRewards[0]);
		this.menu_DayPanel_Xp1.SetupActive((activeRewards.Count <= 1) ? null : activeRewards[1]);
		this.menu_DayPanel_Xp2.SetupActive((activeRewards.Count <= 2) ? null : activeRewards[2]);
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[]
		{
			MenuMode_DailyLogin.modeScene
		};
	}

	/// <summary>
	/// If the cached root is null, it is looked up again under the scene root before its active
	/// state is set. The two methods below work the same way.
	/// </summary>
	private void EnableGameScene(bool state)
	{
		if (this.gameSceneRoot == null)
		{
			this.gameSceneRoot = Helper.FindInChildren<Transform>(MenuController.GetSceneRootNode(MenuMode_DailyLogin.modeScene), "3DScene").gameObject;
		}
		this.gameSceneRoot.SetActive(state);
	}

	private void EnableUIScene(bool state)
	{
		if (this.uiSceneRoot == null)
		{
			this.uiSceneRoot = Helper.FindInChildren<Transform>(MenuController.GetSceneRootNode(MenuMode_DailyLogin.modeScene), "UI").gameObject;
		}
		this.uiSceneRoot.SetActive(state);
	}

	private void EnableHUDScene(bool state)
	{
		if (this.hudSceneRoot == null)
		{
			this.hudSceneRoot = Helper.FindInChildren<Transform>(MenuController.GetSceneRootNode(MenuMode_DailyLogin.modeScene), "UIGame").gameObject;
		}
		this.hudSceneRoot.SetActive(state);
	}

	/// <summary>
	/// Does nothing without an active reward. The wheels and HUD state are reset, and UpdateHUD
	/// runs once while the HUD is hidden so its texts hold the initial values. ForceUpdate then
	/// lays out the HUD before it is shown. The start callback does not read its error flag. It
	/// snapshots the profile's cards and swaps the UI root for the HUD and game roots.
	/// </summary>
	private void OnClickPlay(UIControl ctrl)
	{
		IList<DailyLoginDisplay> activeRewards = MonoSingletonAuto<DailyLoginManager>.Instance.GetActiveRewards();
		if (activeRewards != null && activeRewards.Count > 0)
		{
			this.hud_SpinDigit_1.Reset();
			this.hud_SpinDigit_10.Reset();
			this.hud_SpinDigit_100.Reset();
			this.hud_SpinDigit_1000.Reset();
			this.hud_SpinDigit_10000.Reset();
			this.hud_SpinDigit_100000.Reset();
			this.hud_SpinDigit_1000000.Reset();
			this.hud_SpinDigit_10000000.Reset();
			this.hud_LastGoodEarned = 0;
			this.hud_TimePulseTimer = 0f;
			this.hud_ClickTime = MenuMode_DailyLogin.hud_CriticalTime;
			this.hud_updateRateTimeout = -1f;
			this.menu_handledGameRewards = false;
			MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(new MenuController.BackButtonDelegate(this.OnAndroidBackButton));
			this.UpdateHUD();
			this.hudSceneRoot.GetComponent<UIRoot>().ForceUpdate();
			MonoSingletonAuto<DailyLoginManager>.Instance.RequestStartMakeItRain(delegate(bool error)
			{
				MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
				ModalTopStripDialog.Disable();
				this.EnableUIScene(false);
				this.EnableHUDScene(true);
				this.EnableGameScene(true);
			});
		}
	}

	/// <summary>
	/// One day card: a note image that fades in once its material loads, header and footer texts,
	/// and alarm and play buttons. Only the panel marked as today switches its buttons in Update.
	/// </summary>
	public sealed class DayPanel
	{
		private static readonly Color colourWhite = new Color32(255, 255, 255, 255);

		private static readonly Color colourGrey = new Color32(166, 166, 166, 255);

		private GameObject goPanel;

		private UIImage uiImageNote;

		private bool fadeInNote;

		private UIBorder uiBorderFooterText;

		private UIBorder uiBorderFooterCash;

		private UITextBlock uiTextBlockHeader;

		private UITextBlock uiTextBlockFooterText;

		private UITextBlock uiTextBlockFooterCash;

		private XUIButton buttonAlarm = new XUIButton();

		private XUIButton buttonPlay = new XUIButton();

		private string materialAsset = string.Empty;

		private string materialAssetOld = string.Empty;

		private DailyLoginDisplay data;

		private bool isToday;

		private Color defaultNoteColour = Color.white;

		/// <summary>
		/// The getter reads a single alarm state shared by every panel. Setting it true schedules
		/// the alarm at the start time of this panel's data, converted to local time, and does
		/// nothing without data. Setting it false clears the alarm.
		/// </summary>
		public bool alarmActive
		{
			get
			{
				return DailyPlayReadyNotificationTask.IsAlarmSet();
			}
			set
			{
				if (value)
				{
					if (this.data != null)
					{
						DailyPlayReadyNotificationTask.SetAlarm(this.data.startTime.LocalTime());
					}
				}
				else
				{
					DailyPlayReadyNotificationTask.UnSetAlarm();
				}
			}
		}

		/// <summary>
		/// Non-today panels fade their note to a dark grey of 100/255 per channel; today's panel,
		/// below, fades it to white.
		/// </summary>
		public void Bind(GameObject goPanel)
		{
			this.isToday = false;
			this.defaultNoteColour = new Color32(100, 100, 100, 255);
			this.BindI(goPanel, null);
		}

		public void Bind(GameObject goPanel, Action<UIControl> onClickPlay)
		{
			this.isToday = true;
			this.defaultNoteColour = new Color32(255, 255, 255, 255);
			this.BindI(goPanel, onClickPlay);
		}

		/// <summary>
		/// The note tint starts black so the fade in Update has a dark starting point. The play
		/// button is bound with whatever callback is passed, which is null for non-today panels.
		/// </summary>
		private void BindI(GameObject goPanel, Action<UIControl> onClickPlay)
		{
			this.goPanel = goPanel;
			this.uiImageNote = Helper.FindInChildren<UIImage>(this.goPanel, "Image: Note");
			this.uiImageNote.TintColour = Color.black;
			this.uiBorderFooterText = Helper.FindInChildren<UIBorder>(this.goPanel, "Border: FooterText");
			this.uiBorderFooterCash = Helper.FindInChildren<UIBorder>(this.goPanel, "Border: FooterCash");
			this.uiTextBlockHeader = Helper.FindInChildren<UITextBlock>(this.goPanel, "TextBlock: Header");
			this.uiTextBlockFooterText = Helper.FindInChildren<UITextBlock>(this.goPanel, "TextBlock: FooterText");
			this.uiTextBlockFooterCash = Helper.FindInChildren<UITextBlock>(this.goPanel, "TextBlock: FooterCash");
			this.buttonAlarm.Bind(Helper.FindInChildren<UIButton>(this.goPanel, "Button: Alarm"), new Action<UIControl>(this.OnClickAlarm), XUIButton.StateType.AnimateBorderColours);
			this.buttonPlay.Bind(Helper.FindInChildren<UIButton>(this.goPanel, "Button: Play"), onClickPlay, XUIButton.StateType.AnimateBorderColours);
		}

		public void InstallEventHandlers()
		{
			this.buttonAlarm.InstallEventHandlers();
			this.buttonPlay.InstallEventHandlers();
		}

		public void RemoveEventHandlers()
		{
			this.buttonAlarm.RemoveEventHandlers();
			this.buttonPlay.RemoveEventHandlers();
		}

		/// <summary>
		/// Shows placeholder text keyed by index with a note of denomination 10. The footer text
		/// spans both columns and the cash box is hidden. Visibility is left as it was.
		/// </summary>
		public void SetupDummy(int index)
		{
			this.data = null;
			this.SetupNote(10);
			this.uiBorderFooterText.ColumnSpan = 2;
			this.uiBorderFooterCash.Visibility = UIElement.VisibilityType.Hidden;
			this.uiTextBlockHeader.Text = TextManager.Msg(string.Format("DAILYPLAY_Menu_DummyHeader_{0}", index));
			this.uiTextBlockHeader.FontColour = MenuMode_DailyLogin.DayPanel.colourWhite;
			this.uiTextBlockHeader.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Center;
			this.uiTextBlockFooterText.Text = TextManager.Msg(string.Format("DAILYPLAY_Menu_DummyFooter_{0}", index));
			this.uiTextBlockFooterText.FontColour = MenuMode_DailyLogin.DayPanel.colourWhite;
			this.uiTextBlockFooterText.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Center;
		}

		/// <summary>
		/// The panel is shown only for a day number above 0. Its footer reads as printed, with the
		/// cash amount, in grey left-aligned text.
		/// </summary>
		public void SetupCompleted(DailyLoginDisplay data)
		{
			this.data = data;
			if (this.data != null)
			{
				this.SetActive(this.data.day > 0);
				this.SetupGeneric();
				this.SetupNote(this.data.denomination);
				this.uiBorderFooterText.ColumnSpan = 1;
				this.uiBorderFooterCash.Visibility = UIElement.VisibilityType.Visible;
				this.uiTextBlockFooterText.Text = TextManager.Msg("DAILYPLAY_Menu_Printed");
				this.uiTextBlockFooterCash.Text = string.Format("${0}", this.data.CashRewarded());
				this.uiTextBlockHeader.FontColour = MenuMode_DailyLogin.DayPanel.colourGrey;
				this.uiTextBlockHeader.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Left;
				this.uiTextBlockFooterText.FontColour = MenuMode_DailyLogin.DayPanel.colourGrey;
				this.uiTextBlockFooterText.TextHorizontalAlignment = UITextBlock.TextHorizontalAlignmentType.Left;
			}
			else
			{
				this.SetActive(false);
			}
		}

		/// <summary>
		/// Update is called at once so today's play or alarm button is correct before the next
		/// frame.
		/// </summary>
		public void SetupActive(DailyLoginDisplay data)
		{
			this.data = data;
			if (this.data != null)
			{
				this.SetActive(true);
				this.SetupGeneric();
				this.SetupNote(this.data.denomination);
				this.uiTextBlockFooterText.Text = TextManager.Msg("DAILYPLAY_Menu_PrintPrompt").Replace("<VALUE>", this.data.denomination.ToString()).Replace("<TIME>", this.data.timeSeconds.ToString());
				this.Update();
			}
			else
			{
				this.SetActive(false);
			}
		}

		private void SetupGeneric()
		{
			if (this.isToday)
			{
				this.uiTextBlockHeader.Text = TextManager.Msg("DAILYPLAY_Menu_DayToday").Replace("<VALUE>", this.data.day.ToString());
			}
			else
			{
				this.uiTextBlockHeader.Text = TextManager.Msg("DAILYPLAY_Menu_DayX").Replace("<VALUE>", this.data.day.ToString());
			}
		}

		/// <summary>
		/// The current path moves into materialAssetOld so it can be released once the new material
		/// arrives. For example, denomination 10 loads the file ending "_10_MAT.mat".
		/// </summary>
		private void SetupNote(int denomination)
		{
			this.materialAssetOld = this.materialAsset;
			string text = "Assets/Interface/MetaGame_Heist/SpinForCashUI/Materials/1/MET_SpinForCash_" + denomination.ToString() + "_MAT.mat";
			this.materialAsset = text;
			MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset(text, new AssetManager.AssetLoadedDelegate(this.OnMaterialLoaded), CardDefinitionManager.CardGFXType.SpinForCashUI);
		}

		/// <summary>
		/// Both paths are emptied so a load that completes later returns early from
		/// OnMaterialLoaded.
		/// </summary>
		public void CleanUp()
		{
			this.uiImageNote.ImageMaterial = null;
			this.uiImageNote.Type = UIImage.ImageType.Atlas;
			this.uiImageNote.TintColour = Color.black;
			this.fadeInNote = false;
			if (this.materialAsset != string.Empty)
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(this.materialAsset);
				this.materialAsset = string.Empty;
			}
			if (this.materialAssetOld != string.Empty)
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(this.materialAssetOld);
				this.materialAssetOld = string.Empty;
			}
		}

		/// <summary>
		/// An empty materialAsset means CleanUp has already run, so the result is ignored. A load
		/// with no asset is unloaded and its loading flag cleared. A loaded asset is applied only
		/// if AddAsset succeeds; the note then restarts its fade from black and the previous
		/// material is released. Otherwise the asset is unloaded.
		/// </summary>
		private void OnMaterialLoaded(AssetRef aref)
		{
			if (this.materialAsset == string.Empty)
			{
				return;
			}
			if (aref.Asset == null)
			{
				MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
				MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
			}
			else
			{
				bool flag = MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath);
				if (flag)
				{
					this.materialAsset = aref.AssetPath;
					this.uiImageNote.ImageMaterial = (aref.Asset as Material);
					this.uiImageNote.Type = UIImage.ImageType.Material;
					this.uiImageNote.TintColour = Color.black;
					this.fadeInNote = true;
					if (this.materialAssetOld != string.Empty)
					{
						MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(this.materialAssetOld);
						this.materialAssetOld = string.Empty;
					}
				}
				else
				{
					MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
				}
			}
		}

		public bool GetIsActive()
		{
			return this.goPanel.activeInHierarchy;
		}

		public void SetActive(bool active)
		{
			this.goPanel.SetActive(active);
		}

		/// <summary>
		/// Each tint channel rises by deltaTime per second until it reaches the target, so a fade
		/// from black to white takes about 1 s. The fade stops once all three channels reach the
		/// target. While today's reward is pending, the alarm button shows the time until start;
		/// once it is available, the play button replaces it.
		/// </summary>
		public void Update()
		{
			if (this.fadeInNote)
			{
				this.uiImageNote.TintColour = new Color(Mathf.Min(this.defaultNoteColour.r, this.uiImageNote.TintColour.r + Time.deltaTime), Mathf.Min(this.defaultNoteColour.g, this.uiImageNote.TintColour.g + Time.deltaTime), Mathf.Min(this.defaultNoteColour.b, this.uiImageNote.TintColour.b + Time.deltaTime), this.uiImageNote.TintColour.a);
				if (this.uiImageNote.TintColour.r >= this.defaultNoteColour.r && this.uiImageNote.TintColour.g >= this.defaultNoteColour.g && this.uiImageNote.TintColour.b >= this.defaultNoteColour.b)
				{
					this.fadeInNote = false;
				}
			}
			if (this.isToday && this.data != null)
			{
				if (this.data.Pending())
				{
					this.buttonPlay.SetActive(false);
					this.buttonAlarm.SetActive(true);
					string text = (!this.alarmActive) ? TextManager.Msg("DAILYPLAY_Menu_PrintAlarm") : TextManager.Msg("DAILYPLAY_Menu_PrintAlarmSet");
					text = text.Replace("<TIME>", MenuMode_Helpers.FormatTime(this.data.TimeTillStart()));
					this.buttonAlarm.SetText(text);
				}
				else
				{
					this.buttonPlay.SetActive(true);
					this.buttonAlarm.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Flips the shared alarm state; Update then shows "set" or "unset" text on the next frame.
		/// </summary>
		public void OnClickAlarm(UIControl uiControl)
		{
			this.alarmActive = !this.alarmActive;
		}
	}

	/// <summary>
	/// Rolls one decimal place of the counter. The visible digit slides up while the next digit
	/// slides in from one digitHeight below. spinOffset 0 means idle, and any other value is the
	/// distance travelled in the current step. At 4000 units per second, a 68-unit step takes about
	/// 0.017 s.
	/// </summary>
	public sealed class SpinDigit
	{
		private static readonly float spinRate = 4000f;

		private static readonly float digitHeight = 68f;

		private static readonly Color colourEarnedUnlit = new Color32(128, 128, 128, 255);

		private static readonly Color colourEarnedLit = new Color32(255, 255, 255, 255);

		private UITextBlock uiTextBlockVisible;

		private UITextBlock uiTextBlockNext;

		private int requiredDigit;

		private float spinOffset;

		public void Bind(UITextBlock uiTextBlockVisible, UITextBlock uiTextBlockNext)
		{
			this.uiTextBlockVisible = uiTextBlockVisible;
			this.uiTextBlockNext = uiTextBlockNext;
		}

		/// <summary>
		/// Shows "0" in the unlit colour. The next block is parked one digit height below, and the
		/// wheel is left idle with target 0.
		/// </summary>
		public void Reset()
		{
			this.uiTextBlockVisible.Text = "0";
			this.uiTextBlockVisible.FontColour = MenuMode_DailyLogin.SpinDigit.colourEarnedUnlit;
			this.uiTextBlockVisible.MarginFloat = Rect.MinMaxRect(0f, 0f, 0f, 0f);
			this.uiTextBlockNext.FontColour = MenuMode_DailyLogin.SpinDigit.colourEarnedLit;
			this.uiTextBlockNext.MarginFloat = Rect.MinMaxRect(0f, MenuMode_DailyLogin.SpinDigit.digitHeight, 0f, -MenuMode_DailyLogin.SpinDigit.digitHeight);
			this.requiredDigit = 0;
			this.spinOffset = 0f;
		}

		/// <summary>
		/// Throws on a character that is not a digit. If a step is already running, only the target
		/// changes, and Update picks it up when the step ends. An idle wheel starts a step toward
		/// the visible digit plus one, modulo 10. It starts at 1 rather than 0 because 0 marks the
		/// idle state.
		/// </summary>
		public void SetNext(char digit)
		{
			this.requiredDigit = Convert.ToInt32(digit.ToString());
			if (this.spinOffset == 0f)
			{
				int num = Convert.ToInt32(this.uiTextBlockVisible.Text);
				this.uiTextBlockNext.Text = ((num + 1) % 10).ToString();
				this.spinOffset = 1f;
			}
		}

		public void ShowAsSet()
		{
			this.uiTextBlockVisible.FontColour = MenuMode_DailyLogin.SpinDigit.colourEarnedLit;
		}

		/// <summary>
		/// Returns true on each completed step, whether or not the target has been reached. When a
		/// step completes, the next digit becomes the visible digit, lit, and both blocks return to
		/// their rest positions. A new step starts if the target is still not shown. For example,
		/// from 7 toward 9 the wheel completes two steps and stops on 9.
		/// </summary>
		public bool Update()
		{
			bool result = false;
			if (this.spinOffset != 0f)
			{
				this.uiTextBlockVisible.MarginFloat = Rect.MinMaxRect(0f, -this.spinOffset, 0f, this.spinOffset);
				this.uiTextBlockNext.MarginFloat = Rect.MinMaxRect(0f, MenuMode_DailyLogin.SpinDigit.digitHeight - this.spinOffset, 0f, -(MenuMode_DailyLogin.SpinDigit.digitHeight - this.spinOffset));
				this.spinOffset += MenuMode_DailyLogin.SpinDigit.spinRate * Time.deltaTime;
				if (this.spinOffset >= MenuMode_DailyLogin.SpinDigit.digitHeight)
				{
					this.uiTextBlockVisible.MarginFloat = Rect.MinMaxRect(0f, 0f, 0f, 0f);
					this.uiTextBlockVisible.FontColour = MenuMode_DailyLogin.SpinDigit.colourEarnedLit;
					this.uiTextBlockVisible.Text = this.uiTextBlockNext.Text;
					this.uiTextBlockNext.MarginFloat = Rect.MinMaxRect(0f, MenuMode_DailyLogin.SpinDigit.digitHeight, 0f, -MenuMode_DailyLogin.SpinDigit.digitHeight);
					this.spinOffset = 0f;
					int num = Convert.ToInt32(this.uiTextBlockVisible.Text);
					if (num != this.requiredDigit)
					{
						this.uiTextBlockNext.Text = ((num + 1) % 10).ToString();
						this.spinOffset = 1f;
					}
					result = true;
				}
			}
			return result;
		}
	}
}
