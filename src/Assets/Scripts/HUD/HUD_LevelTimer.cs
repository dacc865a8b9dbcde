/*
 * Shows the mission countdown as m:ss text, reading the remaining time from MissionManager each
 * frame. It flags the last ten seconds as low and hides itself at zero. StringChanged posts a
 * voice prompt when the whole-second remaining time matches a registered key.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class HUD_LevelTimer : HUD_3DTextBase
{
	public bool countdownActive = false;
	private float lastLevelTime = 0.0f;
	Dictionary<int,string> timerAudioPrompts = new Dictionary<int, string>();

	protected override void Start()
	{
		base.Start();

		// Keys are whole seconds remaining, matched against the truncated time in StringChanged.
		timerAudioPrompts.Add(119,"VO/2minutes "); 
		timerAudioPrompts.Add(90,"VO/90seconds"); 
		timerAudioPrompts.Add(60,"VO/1minute");
		timerAudioPrompts.Add(30,"VO/30seconds");
		timerAudioPrompts.Add(20,"VO/20seconds");
		timerAudioPrompts.Add(10,"VO/10seconds");
		timerAudioPrompts.Add(5,"VO/5seconds");
		timerAudioPrompts.Add(4,"VO/4seconds");
		timerAudioPrompts.Add(3,"VO/3seconds");
		timerAudioPrompts.Add(2,"VO/2seconds");
		timerAudioPrompts.Add(1,"VO/1second");

	}

	public override void Update()
	{
		if(!countdownActive|| !IsShowing)
			return;

		lastLevelTime = MissionManager.UpdateLevelTimer();

		// Only an exact zero hides the text; with IsShowing false, later Updates return at once.
		if(lastLevelTime == 0 )
		{//time ran out, stop showing
			IsShowing = false;
		}
		if(lastLevelTime<=10)
		{
			lowValue = true;
		}
		else
		{
			lowValue = false;
		}
		textString = TimeString(); //show formatted time string

		TextUpdate();
	}

	public override void StringChanged()
	{
		// Truncation means that 10.9 seconds left already matches key 10.
		int lt = (int)lastLevelTime;
		if(timerAudioPrompts.ContainsKey(lt))
		{
			string audioPrompt = timerAudioPrompts[lt];
			if(audioPrompt != string.Empty)
			{
				Fabric.EventManager.Instance.PostEvent(audioPrompt);
			}
		}
	}

	private string TimeString(float time)
	{
		// Example: 125.7 seconds gives m=2, s=5 and "2:05".
		int m = (int)(lastLevelTime/60.0f);
		int s = (int)lastLevelTime - m*60;
		return string.Format("{0}:{1:D2}",m,s);
	}

	private string TimeString()
	{
		return TimeString(lastLevelTime);
	}

	public void SetCountdownActive(bool active = true)
	{
		countdownActive = active;
	}

}
