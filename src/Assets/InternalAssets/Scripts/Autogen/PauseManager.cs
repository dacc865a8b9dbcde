/*
 * Singleton that turns pause requests into a deferred, once-per-frame change of game state.
 * PauseGame(bool) only records the wanted state. Each LateUpdate compares it with GamePaused, and
 * when they differ it does the following: on pausing it rebuilds the list of active IPauseable
 * behaviours, notifies each one, sets Time.timeScale, pauses or resumes the audio groups and tells
 * analytics. When the OS suspends the app, a flag makes the next LateUpdate pause any level in
 * play through LevelController. Level exit clears the cached list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZALVATIA;

public sealed class PauseManager : MonoSingletonAuto< PauseManager >
{
	/// <summary>
	/// Requested state, written by PauseGame and applied in UpdatePause; GamePaused holds the state
	/// actually applied.
	/// </summary>
	private bool	doPause			= false;
	
	public  bool	appHasPaused	= false;
	
	public bool	GamePaused	{ get; set; }

	/// <summary>
	/// Filled only when pausing, so unpausing notifies the same objects that were paused; cleared
	/// on level exit.
	/// </summary>
	List<IPauseable> pauseableObjects	= new List<IPauseable>();
	
	//----------------------------------------------------------------------------- 
	// Events
	//----------------------------------------------------------------------------- 
	private void Awake()
	{
		RegisterEventListeners();
		
		appHasPaused = false;				
	}
			
	//----------------------------------------------------------------------------- 
	private void OnApplicationPause( bool pauseStatus )
	{
		// Only suspension sets the flag; resuming (false) is ignored, so the game stays paused on
		// return until unpaused.
		if ( pauseStatus )
		{
			appHasPaused = true;
		}
	}

	//----------------------------------------------------------------------------- 
	private void LateUpdate()
	{
		if ( appHasPaused )
		{
			appHasPaused = false;

			// Skips the pause when the game is already paused or no level is playing; the flag is
			// consumed either way.
			if ( GamePaused == false && LevelController.IsLevelPlaying() )
			{
				LevelController.PauseGame();
			}
		}
		
		// Runs after the suspension check, so a pause requested this frame is applied in this same
		// LateUpdate.
		UpdatePause();
	}
	
	//----------------------------------------------------------------------------- 
	// Private methods
	//----------------------------------------------------------------------------- 
	private void RegisterEventListeners()
	{
		EventManager.AddListener( "OnLevelExit", delegate( MonoBehaviour obj, EventArgs args )
		{
			OnLevelExit();
		});
	}
	
	//----------------------------------------------------------------------------- 
	private void OnLevelExit()
	{
		ReleasePauseableObjects();
	}

	//----------------------------------------------------------------------------- 
	private void EnumeratePauseableObjects()
	{
		Type pauseableType		= typeof( IPauseable );
		
		// Clear list
		pauseableObjects.Clear();
		
		// Enumerate objects
		MonoBehaviour[] behaviours = Resources.FindObjectsOfTypeAll( typeof( MonoBehaviour ) ) as MonoBehaviour[];
		
		// FindObjectsOfTypeAll also returns inactive objects and assets, hence the
		// activeInHierarchy filter below.
		foreach ( MonoBehaviour behaviour in behaviours )
		{
			Type behaviourType	= behaviour.GetType();
			
			if ( pauseableType.IsAssignableFrom( behaviourType ) )	
			{
				if ( behaviour.gameObject.activeInHierarchy )
				{		
					pauseableObjects.Add( behaviour as IPauseable );
				}
			}
		}
	}

	//----------------------------------------------------------------------------- 
	private void ReleasePauseableObjects()
	{
		pauseableObjects.Clear();
	}

	//-----------------------------------------------------------------------------
	// Public methods
	//-----------------------------------------------------------------------------
	public static void PauseGame( bool pause )
	{
		PauseManager pm = PauseManager.Instance;
		// Takes effect at the next UpdatePause, not now; PauseGame(true) then PauseGame(false) in
		// one frame leaves nothing changed.
		pm.doPause		= pause;
	}
	
	//----------------------------------------------------------------------------- 
	private void UpdatePause()
	{
		// Acts only on a change, so repeated requests with the same value do nothing.
		if ( GamePaused != doPause )
		{
			if (doPause)
			{
				EnumeratePauseableObjects();
			}
			
			// On unpause this walks the list from the last pause; if level exit cleared it, no
			// object receives OnPause(false).
			foreach ( IPauseable pauseObj in pauseableObjects )
			{
				pauseObj.OnPause( doPause );
			}
			
			GamePaused		= doPause;
			// Resuming always sets 1.0, whatever timeScale was before the pause.
			Time.timeScale	= ( doPause == true ) ? 0.0f : 1.0f;
			
			PauseAudio(doPause);
			
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PauseGame(doPause);
		}
	}
	
	/// <summary>
	/// Pause and resume all game audio including mixer groups
	/// </summary>
	/// <param name="pauseGame"></param>
	private void PauseAudio(bool pauseGame)
	{
		if (pauseGame)
		{		
			//HACK -- Need to reset select sound before pausing to force a play on unpause
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			
			// Pausing and resuming both act on the same two groups, Sfx and Music.
			Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.PauseSound);
			Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.PauseSound);
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent("Group_Sfx", Fabric.EventAction.UnpauseSound);
			Fabric.EventManager.Instance.PostEvent("Group_Music", Fabric.EventAction.UnpauseSound);
		}			
	}
}
