/*
 * Loads VIP tiers from VIPBuffs.JSON and picks a tier from a token count. It keeps a snapshot of
 * the token value, taken by SetVIPToken, for HasVIPChanged to compare against.
 */
using UnityEngine;
using System.Collections.Generic;

using LitJson;

public sealed class MetaVIPManager : MonoSingletonAuto<MetaVIPManager>
{
	public class Info
	{
		public int		tokensNeeded;
		public bool		playerAccess;
		public bool		cartelAccess;
		public int		freePvPConsume;
		public int		healthRestore;
		public int		freeShuffle;
		public bool		noGameplayAds;
		public string	badgeSprite;
	}
	
	public List<Info> items;

	public int prevVIPTokens;

	public float overrideVIPLevel = -1;

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
			"VIPBuffs.JSON",
			(string data) =>
			{
				try
				{
					items = JsonMapper.ToObject<List<Info>>(data);
				}
				catch (System.Exception)
				{
					return false;
				}
				return true;
			});
	}

	public Info GetVIPInfo()
	{
		return GetVIPLevel( MonoSingletonAuto<ProfileManager>.Instance.VIPToken());
	}
	
	/// <summary>
	/// Returns the first tier whose tokensNeeded is at least tokens, or the last tier when none
	/// qualifies.
	/// </summary>
	public Info GetVIPLevel(int tokens)
	{
		foreach(Info item in items)
		{
			if (item.tokensNeeded >= tokens)
			{
				return item;
			}
		}

		return items[items.Count-1];
	}

	public bool HasVIPChanged()
	{
		return ((int)GetCurrVIPToken() > prevVIPTokens) ? true : false;
	}

	public float GetCurrVIPToken()
	{
		// A non-negative override replaces the profile value. The result is capped at 5.
		float currLevel = (overrideVIPLevel < 0) ? MonoSingletonAuto<ProfileManager>.Instance.VIPToken() : overrideVIPLevel;
		return Mathf.Min(currLevel, 5);
	}

	public void SetVIPToken()
	{
		prevVIPTokens = (int)GetCurrVIPToken();
	}

	public int GetPrevVIPToken()
	{
		return prevVIPTokens;
	}
}
