// Stand-in for Unity's UnityEngine.SocialPlatforms.ILocalUser: the player signed in to a social platform.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }

		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}
