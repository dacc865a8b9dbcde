/*
 * Runs the pause menu and its settings panel: it wires the Continue, Settings, Done, Quit and
 * music/SFX toggle buttons, closes whichever panel is open on Escape, and switches between the two
 * panels by showing one and hiding the other a frame later. Awake must find the pause timeline
 * before Show(true) plays its "Show" range. InitButtons runs on Start and again on every
 * Show(true), so labels, toggle states, the version line and the Quit button's visibility are
 * re-read from MissionManager each time the menu opens. Each listener first checks
 * PauseManager.appHasPaused, and most also check for an open connectivity error, before acting.
 */
using UnityEngine;
using System;
using System.Collections;

public sealed class HUD_3DPause : HUD_ElementBase
{
	//members

	ZALVATIA.TimelineController	pauseTimeline;
	/// <summary>
	/// Timelines on the music and SFX toggle objects; they play "ButtonOn" or "ButtonOff" to match
	/// the current setting.
	/// </summary>
	ZALVATIA.TimelineController	musicTimeline;
	ZALVATIA.TimelineController	sfxTimeline;

	/// <summary>
	/// On/Off labels for the toggles; OnReleaseMusic and OnReleaseSFX only rewrite a label and set
	/// the audio group volume when that label was found.
	/// </summary>
	UITextBlockCustom musicValue;
	UITextBlockCustom sfxValue;


	//INITIALISATION
	void Awake()
	{
		InitTimelines();
	}

	//INITs

	protected override void Start()
	{
		InitButtons();
	}


	//UPDATE

	void Update()
	{
		// leave menu on key-press
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// Settings is checked first, so Escape on the settings panel goes back to the pause
			// panel instead of resuming the game.
			if (HUDManager.isShowing("HUD_Pause_Settings")) ReleaseDone();
			else if (HUDManager.isShowing("HUD_Pause")) ContinueFromPause();
		}
	}


	/// <summary>
	/// Waits frameDelay frames, then hides the named HUD; with frameDelay 1 the hide happens one
	/// frame after the other HUD was shown, and with 0 or less it hides on the coroutine's first
	/// step without yielding.
	/// </summary>
	public IEnumerator HideDelayed(string HUDName, int frameDelay)
	{
		int count = 0;
		while (count < frameDelay) {
			yield return 0;
			count++;
		}
		HUDManager.Hide(HUDName);
	}

	//PUBLIC
	
	public override void Show(bool show)
	{
		base.Show(show);

		if (show)
		{
			// Rebinding is repeatable because every button's events are reset before its one
			// listener is added, so reopening the menu never stacks handlers.
			InitButtons();
			pauseTimeline.PlayRange("Show");
		}
	}


	//PRIVATE

	void InitTimelines()
	{
		// Only searches this object, not its children; Show(true) depends on this being found.
		pauseTimeline = gameObject.GetComponent<ZALVATIA.TimelineController>();
	}


	void InitButtons()
	{
		//find buttons

		GameObject Root = Helper.FindInChildren(gameObject, "Root");

		musicTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(Root, "HUD_ButtonOnOff_Music");
		sfxTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(Root, "HUD_ButtonOnOff_SFX");

		// Searched from the whole object rather than from Root; its visibility is what hides or
		// shows the Quit button.
		UIGrid grid = Helper.FindInChildren<UIGrid>(gameObject, "Grid:ButtonQuit");

		HUD_3DPressHandling buttonContinue = Helper.FindInChildren<HUD_3DPressHandling>(Root, "ButtonContinue");
		HUD_3DPressHandling buttonQuit = Helper.FindInChildren<HUD_3DPressHandling>(Root, "ButtonQuit");
		HUD_3DPressHandling buttonSettings = Helper.FindInChildren<HUD_3DPressHandling>(Root, "ButtonSettings");
		HUD_3DPressHandling buttonDone = Helper.FindInChildren<HUD_3DPressHandling>(Root, "ButtonDone");

		musicValue = Helper.FindInChildren<UITextBlockCustom>(Root, "uiTextBlockValue_Music");

		sfxValue = Helper.FindInChildren<UITextBlockCustom>(Root, "uiTextBlockValue_Sound");

		// Unity's bool conversion on a component is false when the lookup found nothing, so a
		// missing label is simply skipped.
		if (musicValue)
		{
			musicValue.Text = (MonoSingletonAuto<MissionManager>.Instance.GameMusicOn) ? TextManager.Msg("SETTINGS_On") : TextManager.Msg("SETTINGS_Off");
			musicValue.Refresh();
		}

		if (sfxValue)
		{
			sfxValue.Text = (MonoSingletonAuto<MissionManager>.Instance.GameSfxOn) ? TextManager.Msg("SETTINGS_On") : TextManager.Msg("SETTINGS_Off");
			sfxValue.Refresh();
		}

		if (musicTimeline)
		{
			musicTimeline.PlayRange((MonoSingletonAuto<MissionManager>.Instance.GameMusicOn) ? "ButtonOn" : "ButtonOff");
		}

		if (sfxTimeline)
		{
			sfxTimeline.PlayRange((MonoSingletonAuto<MissionManager>.Instance.GameSfxOn) ? "ButtonOn" : "ButtonOff");
		}
	
		//start only should add listeners

		if (buttonDone) 
		{
			// ResetAllEvents clears all four events on the button, so any listener attached
			// elsewhere is removed here too.
			buttonDone.ResetAllEvents();
			buttonDone.onReleaseEvent += OnReleaseDone;
		}

		if (buttonContinue)
		{
			buttonContinue.ResetAllEvents();
			buttonContinue.onReleaseEvent += OnReleaseContinue;
		}

		if (buttonSettings)
		{
			buttonSettings.ResetAllEvents();
			buttonSettings.onReleaseEvent += OnReleaseSettings;
		}

		if (buttonQuit)
		{
			buttonQuit.ResetAllEvents();
			buttonQuit.onReleaseEvent += OnReleaseQuit;
		}

		GameObject musicButton = Helper.FindInChildren(Root, "HUD_ButtonOnOff_Music");
		GameObject sfxButton = Helper.FindInChildren(Root, "HUD_ButtonOnOff_SFX");

		// The toggles are bound only when both toggle objects exist; the pressable part of each is
		// its "ButtonOn" child.
		if (musicButton && sfxButton)
		{
			HUD_3DPressHandling musicButtonOnOff = Helper.FindInChildren<HUD_3DPressHandling>(musicButton, "ButtonOn");
			HUD_3DPressHandling sfxButtonOnOff = Helper.FindInChildren<HUD_3DPressHandling>(sfxButton, "ButtonOn");

			if (musicButtonOnOff) 
			{
				musicButtonOnOff.ResetAllEvents();
				musicButtonOnOff.onReleaseEvent += OnReleaseMusic;
			}

			if (sfxButtonOnOff)
			{
				sfxButtonOnOff.ResetAllEvents();
				sfxButtonOnOff.onReleaseEvent += OnReleaseSFX;
			}
		}

		GameObject recordingVersion = Helper.FindInChildren(Root, "Line_VersionNumber");
		if (recordingVersion)
		{
			// Every text block under the version line, including inactive ones, receives the same
			// "Ver. " text.
			UITextBlockCustom[] versionNumber = recordingVersion.GetComponentsInChildren<UITextBlockCustom>(true); // include inactive versions for fallback text
			foreach (UITextBlockCustom version in versionNumber)
			{
				version.Text = "Ver. " + GlobalVersion.Version;
			}
		}


		// No grid means the Quit button's visibility is left as it is, although OnReleaseQuit
		// still applies ShowQuitButton.
		if (grid != null)
		{
			if (!ShowQuitButton())
			{
				grid.Visibility = UIElement.VisibilityType.Collapsed;
			}
			else
			{
				grid.Visibility = UIElement.VisibilityType.Visible;
			}
		}
	}

	/// <summary>
	/// Returns true only inside an active mission that is not a first-play tutorial (missionPlays
	/// 0) and while no MenuController is in dailyLogin mode; for example, a tutorial on its second
	/// play with no daily login shows Quit, and no active mission hides it.
	/// </summary>
	bool ShowQuitButton()
	{
		if (MissionManager.ActiveMissionInstance != null)
		{
			if (MissionManager.ActiveMissionInstance.IsTutorialMission() && MissionManager.ActiveMissionInstance.missionPlays == 0)
			{
				return false;
			}

			if (MonoSingleton<MenuController>.Instance	!= null && 
				MenuController.GetMode() == MenuController.MenuModes.dailyLogin)
			{
				return false;
			}

			return true;
		}

		return false;
	}

	//LISTENERS

	void OnReleaseSettings(HUD_3DPressHandling hudPress)
	{
		if (MonoSingletonAuto<PauseManager>.Instance.appHasPaused)
			return;
		
		// A pause caused by the application itself, or an open connectivity error, makes the press
		// do nothing.
		if (ServerErrorHandler.ConnectivityErrorOpen()) { // if connectivity error open, block input to hud elements behind
			return;
		}
		
		
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		
		HUDManager.Show("HUD_Pause_Settings");
		// The settings panel is shown first and the pause panel hidden a frame later, so both are
		// never absent for a frame.
		StartCoroutine(HideDelayed("HUD_Pause", 1)); // wait one frame so animations trigger nicely
	}


	void OnReleaseDone(HUD_3DPressHandling hudPress)
	{
		ReleaseDone();
	}

	void ReleaseDone()
	{
		if (MonoSingletonAuto<PauseManager>.Instance.appHasPaused)
			return;
		
		if (ServerErrorHandler.ConnectivityErrorOpen()) { // if connectivity error open, block input to hud elements behind
			return;
		}
		
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		
		HUDManager.Show("HUD_Pause");
		// Mirror of OnReleaseSettings: the pause panel returns and settings hides one frame later.
		StartCoroutine(HideDelayed("HUD_Pause_Settings", 1)); // wait one frame so animations trigger nicely
	}

	void OnReleaseContinue(HUD_3DPressHandling hudPress)
	{
		ContinueFromPause();
	}


	void ContinueFromPause()
	{
		if (MonoSingletonAuto<PauseManager>.Instance.appHasPaused)
			return;
		
		if (ServerErrorHandler.ConnectivityErrorOpen()) { // if connectivity error open, block input to hud elements behind
			return;
		}
		
		
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		
		// With a LevelController present unpausing goes through it; otherwise this HUD hides the
		// pause panel and resumes PauseManager directly.
		if (MonoSingleton<LevelController>.Instance != null)
		{
			LevelController.UnpauseGame();
		} 
		else
		{
			HUDManager.Show("HUD_Pause", false);
			PauseManager.PauseGame(false);
		}
	}

	void OnReleaseQuit(HUD_3DPressHandling hudPress)
	{
		// Repeats the visibility rule, so Quit does nothing in the cases where the grid would be
		// collapsed.
		if (!ShowQuitButton())
		{
			return;
		}
		if (MonoSingletonAuto<PauseManager>.Instance.appHasPaused)
			return;
		
		if (ServerErrorHandler.ConnectivityErrorOpen()) { // if connectivity error open, block input to hud elements behind
			return;
		}
		
		
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		
		// The game is unpaused before QuitGame is called.
		LevelController.UnpauseGame();
			
		LevelController.QuitGame();

	}

	void OnReleaseMusic(HUD_3DPressHandling hudPress)
	{
		if (MonoSingletonAuto<PauseManager>.Instance.appHasPaused)
			return;
		
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		
		// Flips the stored flag first; the label and the "Group_Music" volume (1.0 on, 0.0 off)
		// are then derived from the new value.
		MonoSingletonAuto<MissionManager>.Instance.GameMusicOn = !MonoSingletonAuto<MissionManager>.Instance.GameMusicOn;

		if (musicValue)
		{
			musicValue.Text = (MonoSingletonAuto<MissionManager>.Instance.GameMusicOn) ? TextManager.Msg("SETTINGS_On") : TextManager.Msg("SETTINGS_Off");
			musicValue.Refresh();

			Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.SetVolume, MonoSingletonAuto<MissionManager>.Instance.GameMusicOn ? 1.0f : 0.0f);
		}
	}

	void OnReleaseSFX(HUD_3DPressHandling hudPress)
	{
		if (MonoSingletonAuto<PauseManager>.Instance.appHasPaused)
			return;
		
		Fabric.EventManager.Instance.PostEvent("Hud/Select");

		// Same toggle as music, for the SFX flag and the "Group_SfxALL" volume; no connectivity
		// check is made here.
		MonoSingletonAuto<MissionManager>.Instance.GameSfxOn = !MonoSingletonAuto<MissionManager>.Instance.GameSfxOn;

		if (sfxValue)
		{
			sfxValue.Text = (MonoSingletonAuto<MissionManager>.Instance.GameSfxOn) ? TextManager.Msg("SETTINGS_On") : TextManager.Msg("SETTINGS_Off");
			sfxValue.Refresh();

			Fabric.EventManager.Instance.PostEvent("Group_SfxALL", Fabric.EventAction.SetVolume, MonoSingletonAuto<MissionManager>.Instance.GameSfxOn ? 1.0f : 0.0f);
		}
	}
}
