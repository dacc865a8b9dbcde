/*
 * Loads named reward bundles from a server data file and expands reward names through them. The
 * response callback stores the parsed list and indexes it by Name in metaGachaBestDic, which every
 * lookup and expansion reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MetaGachaBest
{
	public string Name;
	public List<string> Rewards;
};

public static class MetaGachaManager
{
	public static List<MetaGachaBest> metaGachaBest;
	public static Dictionary<string, MetaGachaBest> metaGachaBestDic;

	static ServerDataManager.ServerResponseDataFile GachaBestsResponse = delegate(string data)
	{
		try
		{
			metaGachaBest = LitJson.JsonMapper.ToObject<List<MetaGachaBest>>(data);
			metaGachaBestDic = new Dictionary<string, MetaGachaBest>();
			foreach (MetaGachaBest m in metaGachaBest)
			{
				// A duplicate or null Name throws here; the catch returns false, but metaGachaBest
				// has already been replaced and the dictionary is left partly filled.
				metaGachaBestDic.Add(m.Name, m);
			}			
		}
		catch(System.Exception)
		{
			return false;
		}

		return true;
	};

	public static void LoadData()
	{
		ServerDataManager.Instance.RequestDataFile("GachaBests.JSON", GachaBestsResponse);
	}

	public static MetaGachaBest FindGachaItem(string gacha)
	{
		MetaGachaBest item = null;
		
		// Returns null for an unknown name; the dictionary must have been built by a successful
		// load first.
		metaGachaBestDic.TryGetValue(gacha, out item);

		return item;
	}
	
	public static List<string> ExpandReward(string reward)
	{
		List<string> expanded = new List<string>();
		
		MetaGachaBest metaGachaBest = FindGachaItem(reward);

		if(metaGachaBest == null)
		{
			// A name that is not a bundle passes through as itself.
			expanded.Add(reward);
		}
		else
		{
			expanded.AddRange(metaGachaBest.Rewards);
		}
		return expanded;
	}
	
	public static List<string> ExpandRewards(string[] rewards)
	{
		List<string> expanded = new List<string>();
		foreach(string reward in rewards)
		{
			expanded.AddRange(ExpandReward(reward));
		}
		return expanded;

	}	
	
	/// <summary>
	/// The flag is true when the expanded entry is certain: an unknown name, or a bundle with
	/// exactly one reward. A bundle with several rewards yields each one with false, so a
	/// three-reward bundle gives three false pairs.
	/// </summary>
	public static List<KeyValuePair<string, bool>> ExpandRewardEx(string reward)
	{
		List<KeyValuePair<string, bool>> expanded = new List<KeyValuePair<string, bool>>();
		
		MetaGachaBest metaGachaBest = FindGachaItem(reward);

		if(metaGachaBest == null)
		{
			expanded.Add(new KeyValuePair<string, bool>(reward, true));
		}
		else
		{
			if (metaGachaBest.Rewards.Count == 1)
			{
				expanded.Add(new KeyValuePair<string, bool>(metaGachaBest.Rewards[0], true));
			}
			else
			{
				foreach (string R in metaGachaBest.Rewards)
				{
					expanded.Add(new KeyValuePair<string, bool>(R, false));
				}
			}
		}
		return expanded;
	}
	
	public static List<KeyValuePair<string, bool>> ExpandRewardsEx(string[] rewards)
	{
		List<KeyValuePair<string, bool>> expanded = new List<KeyValuePair<string, bool>>();
		foreach(string reward in rewards)
		{
			expanded.AddRange(ExpandRewardEx(reward));
		}
		return expanded;
	}	
};
