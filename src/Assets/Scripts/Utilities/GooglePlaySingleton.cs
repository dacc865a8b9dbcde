using GooglePlayGames;
using UnityEngine;
using System.Collections.Generic;
#if UNITY_ANDROID
using UnityEngine.SocialPlatforms;
using SP = UnityEngine.SocialPlatforms;
#endif

//======================================================================================
//	GooglePlayServicesManager
//======================================================================================

public class GooglePlaySingleton : MonoSingletonAuto<GooglePlaySingleton> {

	public enum InitCallbackStage { AfterUserAuthenticate, AfterInitComplete };
	public delegate void LoginDelegate( bool isAuthenticated, string authID );
	public delegate void ReportScoreDelegate( bool success );
	public delegate void UserChangedDelegate( string authID );

	private bool singletonReady = false;

	private string authID = string.Empty;
	private string lastKnownAuthID = string.Empty;

	private Dictionary<string, string> achievementIDRemap = new Dictionary<string, string>(32);
	private Dictionary<string, string> leaderboardIDRemap = new Dictionary<string, string>(16);

	private event UserChangedDelegate userChangedListeners;

	void Start() {
		GooglePlayGames.PlayGamesPlatform.Activate();
		singletonReady = true;
	}

	void Update() {
		CheckLoginStatusChange();
	}

	//----------------------------------------------------------------------------------
	//	Social Services
	//----------------------------------------------------------------------------------
	public bool IsUserAuthenticated() {
#if UNITY_ANDROID
		if ( Social.localUser.authenticated ) { return true; }
		else { return false; }
#else
		return false;
#endif
	}

	//----------------------------------------------------------------------------------
	//	Leaderboards
	//----------------------------------------------------------------------------------
	public void ShowLeaderboardUI() {
#if UNITY_ANDROID
		if ( IsUserAuthenticated() ) {
			Social.ShowLeaderboardUI();
		}
#endif
	}
	public void ShowLeaderboardUI( string leaderboardID ) {
#if UNITY_ANDROID
		if ( IsUserAuthenticated() ) {
			if ( string.IsNullOrEmpty( leaderboardID ) ) {
				Social.ShowLeaderboardUI();
			}
			else {
				string internalID = GetInternalLeaderboardID( leaderboardID );
				GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI( internalID );
			}
		}
#endif
	}

	// Report Score
	public void ReportScore( long score, string leaderboardID, ReportScoreDelegate del = null ) {
#if UNITY_ANDROID
		if ( IsUserAuthenticated() ) {
			string internalID = GetInternalLeaderboardID( leaderboardID );
			Debug.Log ("Reporting score " + score + " on leaderboard " + leaderboardID + " (" + internalID + ")");
			Social.ReportScore( score, internalID, (bool success) => {
				Debug.Log (success ? "Reported score successfully" : "Failed to report score");
				if ( del != null ) { del( success ); }
			});
		}
		else {
			if ( del != null ) { del( false ); }
		}
#endif
	}

	private string GetInternalLeaderboardID( string friendlyID ) {
		if ( leaderboardIDRemap.Count == 0 ) {
			BuildLeaderboardIDRemapTable();
		}

		// see if we have a substitute
		string remappedID = string.Empty;
		if ( leaderboardIDRemap.TryGetValue( friendlyID, out remappedID ) ) {
			return remappedID;
		}

		return friendlyID;
	}

	private void BuildLeaderboardIDRemapTable() {
		leaderboardIDRemap.Clear();

		string[] mappingList = MetaConstsManager.metaConsts.googlePlayLeaderboards;
		if ( mappingList == null || mappingList.Length == 0 ) { return; }
		foreach ( string mapping in mappingList ) {
			string[] kvPair = mapping.Split( '=' );
			if ( kvPair != null && kvPair.Length >= 2 ) {
				leaderboardIDRemap.Add( kvPair[0], kvPair[1] );
			}
		}
	}

	//----------------------------------------------------------------------------------
	//	Achievements
	//----------------------------------------------------------------------------------
	public void UnlockAchievement( string achievementID ) {
		ReportAchievementProgress( achievementID, 100.0 );
	}

	public void ReportAchievementProgress( string achievementID, int currentStepValue, int maxStepValue ) {
		currentStepValue = Mathf.Clamp( currentStepValue, 0, maxStepValue );
		double progressCompleted = 0.0;
		if ( maxStepValue > 0 ) {
			progressCompleted = (double)currentStepValue / (double)maxStepValue;
		}
		if ( progressCompleted >= 1.0 ) {
			progressCompleted = 1.0;
		}
		ReportAchievementProgress( achievementID, progressCompleted * 100.0 );
	}

	public void ReportAchievementProgress( string achievementID, double progressCompleted ) {
#if UNITY_ANDROID
		if ( IsUserAuthenticated() ) {
			string internalID = GetInternalAchievementID( achievementID );
			if ( progressCompleted < 0.0 ) { progressCompleted = 0.0; }
			else if ( progressCompleted > 100.0 ) { progressCompleted = 100.0; }

			Social.ReportProgress( internalID, progressCompleted, (bool result) => {
				if ( result ) { Debug.Log ( "GOOGLEPLAYSINGLETON : Successfully reported achievement (" + achievementID + ") progress" ); }
				else { Debug.Log ( "GOOGLEPLAYSINGLETON : Failed to report achievement (" + achievementID + ") progress" ); }
			});
		}
#endif
	}

	public void IncrementAchievement( string achievementID, int steps ) {
#if UNITY_ANDROID
		if ( IsUserAuthenticated() ) {
			string internalID = GetInternalAchievementID( achievementID );
			GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement( internalID, steps, (bool result) => {
				if ( result ) { Debug.Log ( "GOOGLEPLAYSINGLETON : Successfully reported achievement (" + achievementID + ") incremented by " + steps ); }
				else { Debug.Log ( "GOOGLEPLAYSINGLETON : Failed to report achievement (" + achievementID + ") progress" ); }
			});
		}
#endif
	}

	private string GetInternalAchievementID( string friendlyID ) {
		if ( achievementIDRemap.Count == 0 ) {
			BuildAchievementIDRemapTable();
		}

		// see if we have a substitute
		string remappedID = string.Empty;
		if ( achievementIDRemap.TryGetValue( friendlyID, out remappedID ) ) {
			return remappedID;
		}

		return friendlyID;
	}

	private void BuildAchievementIDRemapTable() {
		achievementIDRemap.Clear();

		string[] mappingList = MetaConstsManager.metaConsts.googlePlayAchievements;
		if ( mappingList == null || mappingList.Length == 0 ) { return; }
		foreach ( string mapping in mappingList ) {
			string[] kvPair = mapping.Split( '=' );
			if ( kvPair != null && kvPair.Length >= 2 ) {
				achievementIDRemap.Add( kvPair[0], kvPair[1] );
			}
		}
	}

	public void ShowAchievementUI() {
#if UNITY_ANDROID
		if ( IsUserAuthenticated() ) {
			Social.ShowAchievementsUI();
		}
#endif
	}

	//----------------------------------------------------------------------------------
	//	Set-up
	//----------------------------------------------------------------------------------

	public bool CanSilentSignIn() {
#if UNITY_ANDROID
		return true;
#else
		return false;
#endif
	}

	public void SignOut() {
#if UNITY_ANDROID
		((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
		authID = string.Empty;
#endif
	}

	// this means the first time ANDROID user logs into our app we use this
	public void SignIn( LoginDelegate del = null, InitCallbackStage callbackAtStage = InitCallbackStage.AfterInitComplete ) {
#if UNITY_ANDROID
		StartCoroutine( InitAsync( del, callbackAtStage, false ) );
#endif
	}

	// this means the any additional times we just get the user Authed so don't be alarmed if it says that user already logged in
	public void TrySilentSignIn( LoginDelegate del = null, InitCallbackStage callbackAtStage = InitCallbackStage.AfterInitComplete ) {
		StartCoroutine( InitAsync( del, callbackAtStage, true ) );
	}

	public System.Collections.IEnumerator InitAsync( LoginDelegate del, InitCallbackStage callbackAtStage, bool trySilentSignIn ) {
		// 1. Return if already Authed
		while ( !singletonReady ) { yield return Core.WaitForEndOfFrame; }
		if ( IsUserAuthenticated() ) {
#if UNITY_ANDROID
			authID = Social.localUser.id;
#endif
			if ( del != null ) { del( true, authID ); }
			yield break;
		}

		bool authComplete = false;
		bool authError = false;
#if UNITY_ANDROID
		if ( trySilentSignIn && CanSilentSignIn() ) {
			((GooglePlayGames.PlayGamesPlatform)Social.Active).Authenticate( (bool success) => {
				authError = !success;
				authComplete = true;
			}, true );
		}
		else {
			Social.localUser.Authenticate( (bool success) => {
				authError = !success;
				authComplete = true;
			});
		}
#else
		authError = true;
		authComplete = true;
#endif
		// block
		while ( !authComplete ) { yield return Core.WaitForEndOfFrame; }

		if ( !authError ) {
#if UNITY_ANDROID
			authID = Social.localUser.id;
#endif
		}
		else {
			authID = string.Empty;
		}

		// callback
		if ( callbackAtStage == InitCallbackStage.AfterUserAuthenticate && del != null ) {
			del( !authError, authID );
		}

		// callback
		if ( callbackAtStage == InitCallbackStage.AfterInitComplete && del != null ) {
			del( !authError, authID );
		}
	}

	private void CheckLoginStatusChange() {
		// check if just login
		bool authenticated = false;
		string currAuthID = string.Empty;
#if UNITY_ANDROID
		authenticated = Social.localUser.authenticated;
		if ( authenticated ) { currAuthID = Social.localUser.id; }
#endif
		bool userChanged = !( string.Equals( currAuthID, lastKnownAuthID ) );
		if ( userChanged ) {
			Debug.Log ( "GOOGLEPLAYSINGLETON : User Changed: authenticated= " + authenticated + "; authID=" + lastKnownAuthID + " -> " + currAuthID );

			// cache the user changed data
			authID = lastKnownAuthID = currAuthID;

			// notify
			if ( userChangedListeners != null ) {
				userChangedListeners( currAuthID );
			}
		}
	}

	public void AddUserChangedListener( UserChangedDelegate del ) {
		userChangedListeners += del;
	}
	public void RemoveUserChangedListener( UserChangedDelegate del ) {
		userChangedListeners -= del;
	}
}
