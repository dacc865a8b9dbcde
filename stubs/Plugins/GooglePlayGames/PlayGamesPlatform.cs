// Stand-in for Google Play Games' GooglePlayGames.PlayGamesPlatform: the social platform Activate puts behind UnityEngine.Social; the player has no Google Play services, so no one is ever authenticated and every call answers failure.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private static PlayGamesPlatform instance;

		private readonly PlayGamesLocalUser user;

		private PlayGamesPlatform()
		{
			user = new PlayGamesLocalUser(this);
		}

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		public ILocalUser localUser
		{
			get { return user; }
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public void Authenticate(Action<bool> callback, bool silent)
		{
			Debug.Log("PlayGamesPlatform: no Google Play services on this player; sign-in fails");
			Answer(callback);
		}

		// Nobody is signed in, so there is no one to sign out.
		public void SignOut()
		{
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			Answer(callback);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Answer(callback);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			Answer(callback);
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("PlayGamesPlatform: not signed in; no achievements to show");
		}

		public void ShowLeaderboardUI()
		{
			ShowLeaderboardUI(null);
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
			Debug.Log("PlayGamesPlatform: not signed in; no leaderboard to show");
		}

		private static void Answer(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		private class PlayGamesLocalUser : ILocalUser
		{
			private readonly PlayGamesPlatform platform;

			public PlayGamesLocalUser(PlayGamesPlatform platform)
			{
				this.platform = platform;
			}

			public string id
			{
				get { return string.Empty; }
			}

			public bool authenticated
			{
				get { return false; }
			}

			public void Authenticate(Action<bool> callback)
			{
				platform.Authenticate(callback, false);
			}
		}
	}
}
