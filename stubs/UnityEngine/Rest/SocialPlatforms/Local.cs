// Stand-in for Unity's UnityEngine.SocialPlatforms.Local: the platform Social uses when none is activated; here no service is reachable, so sign-in and reports fail and the user stays signed out.
using System;

namespace UnityEngine.SocialPlatforms
{
	public class Local : ISocialPlatform
	{
		readonly LocalUser m_LocalUser;

		public Local()
		{
			m_LocalUser = new LocalUser(this);
		}

		public ILocalUser localUser
		{
			get { return m_LocalUser; }
		}

		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			Debug.Log("Social: no social platform available; sign-in fails");
			if (callback != null)
			{
				callback(false);
			}
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Social: no social platform available to show achievements");
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Social: no social platform available to show leaderboards");
		}

		class LocalUser : ILocalUser
		{
			readonly Local m_Platform;

			public LocalUser(Local platform)
			{
				m_Platform = platform;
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
				m_Platform.Authenticate(this, callback);
			}
		}
	}
}
