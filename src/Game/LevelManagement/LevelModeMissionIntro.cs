using UnityEngine;

using P31;


public sealed class LevelModeMissionIntro : LevelMode
{

	// Called at the start of your mode to perform Mode Entry
	public override void Begin( int prevMode ) 
	{
		// get mission config constants from where the squads start
		string trackID = "Music/Mission";
		// If LocationInfo returns null, no ambience plays and the track stays "Music/Mission".
		ActionStageLocationInfo locationInfo = MonoSingletonAuto<ActionStageManager>.Instance.LocationInfo(MissionManager.ActiveMissionInstance.missionLocation);
		if (locationInfo != null)
		{
			// environmental
			if (locationInfo.locationAmbience.Length > 0)
			{
				Fabric.EventManager.Instance.PostEvent(locationInfo.locationAmbience);
			}
			
			// location music
			if (!string.IsNullOrEmpty(locationInfo.locationMusic))
			{
				trackID = locationInfo.locationMusic;
			}
		}
		
		// boss music
		if (MissionManager.ActiveMissionInstance.IsBossMission())
		{
			// Boss music overrides any location music.
			trackID = "Music/Mission_Boss";
		}
		
		// general game background
		Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.StopAll);
		// The track is first set up inactive and then posted to play, the same pattern the end
		// modes use.
		Fabric.EventManager.Instance.PostEvent(trackID, Fabric.EventAction.StartSoundInactive);
		Fabric.EventManager.Instance.PostEvent(trackID);
		
		// mission objective text
		string missionText = TextManager.TokenisedMsg(MissionManager.ActiveMissionInstance.missionDescription);
		// Empty or whitespace-only text shows no prompt, so Update goes straight to playing on the
		// first frame.
		if (missionText.Trim() != string.Empty)
		{
			HUDManager.Show("HUD_TextPrompt_MissionReminder");
			GameObject missionHud = HUDManager.GetHUDElementObject("HUD_TextPrompt_MissionReminder");
			if (missionHud)
			{
				HUD_3DTextBase missionText3D = missionHud.GetComponent<HUD_3DTextBase>();
				if (missionText3D)
				{
					missionText3D.SetText(missionText, true);
				}
			}
		}
	}
	
	// Called at the start of each frame
	public override void Update() 				
	{
		// Wait until the mission intro is complete before swapping to Play (most conditions are met at the start as we are responding to the scene fully loaded event.
		if (HUDManager.isShowing("HUD_TextPrompt_MissionReminder"))
		{
			// Any left mouse press dismisses the prompt.
			if (Input.GetMouseButtonDown(0))
			{
				HUDManager.Hide("HUD_TextPrompt_MissionReminder");
			}
		}
		else
		{
			// The level is marked awake and OnLevelAwake is broadcast before the switch to
			// playing, which starts looting.
			LevelController.AwakeLevel();
			LevelController.SetMode(LevelController.Mode.playing);
		}
	}
	
	// Called at the end of your Mode, use this to perform Exit reseets
	public override void End( int nextMode ) 	
	{ }
	
}	
