/*
 * Maps player XP to levels, golden promotion levels, their rewards and per-attribute caps, using a
 * table loaded from PromotionRewards.JSON. LoadData requests the file, and the callback sorts the
 * rows by neededXP. Every XP walk below depends on that order, because each one stops at the first
 * row whose neededXP exceeds the XP. Until the table loads, most queries return defaults such as
 * level 1, 0 or 99.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public static class PlayerPromotionData {
	
	public sealed class Info {
		public int neededXP;
		public int level;
		public bool golden;
		public string[] rewards;

		public int maxAttack;
		public int maxArmour;
		public int maxHealth;
		public int maxRecovery;
		public int maxBusiness;
	}

	static List<Info> promotionInfo = null;

	public static int GetLevel() {
		return GetLevel( ProfileManager.Instance.XP() );
	}

	public static int GetXPRequiredForNextLevel() {
		return GetXPRequiredForNextLevel( ProfileManager.Instance.XP() );
	}

	public static float GetNormalisedLevelProgress() {
		return GetNormalisedLevelProgress( ProfileManager.Instance.XP() );
	}

	/// <summary>
	/// Returns the level of the last row the XP has reached. Example: with rows (0, level 1), (100,
	/// level 2), (250, level 3), 150 XP stops at the 250 row and returns 2.
	/// </summary>
	public static int GetLevel(int xp) {
		int level = 1;
		if (promotionInfo != null) {
			foreach (var v in promotionInfo) {
				if (xp < v.neededXP) {
					return level;
				}
				level = v.level;
			}
		}
		return level;
	}

	/// <summary>
	/// With the same rows, 150 XP needs 100 more. The result is 0 once past the last row or before
	/// loading.
	/// </summary>
	public static int GetXPRequiredForNextLevel(int xp) {
		if (promotionInfo == null) {
			return 0;
		}
		foreach (var v in promotionInfo) {
			if (xp < v.neededXP) {
				return v.neededXP - xp;
			}
		}
		return 0;
	}

	public static float GetNormalisedLevelProgress(int xp) {
		int lastNeededXP = 0;
		if (promotionInfo != null) {
			foreach (var v in promotionInfo) {
				if (xp < v.neededXP) {
					// Progress runs between the previous threshold and the next: 150 XP gives (150
					// - 100) / (250 - 100) = 0.33. Past the last row the result is 0.
					int delta = v.neededXP - lastNeededXP;
					int pos   = xp - lastNeededXP;
					if (delta > 0) {
						return Mathf.Clamp01( (float)pos / (float)delta );
					}
					return 0;
				}
				lastNeededXP = v.neededXP;
			}
		}
		return 0;
	}

	public static bool GetIsPromotionLevel(int level) {
		if (promotionInfo == null) {
			return false;
		}
		var info = promotionInfo.Find( (x) => x.level == level );
		if (info != null) {
			return info.golden;
		}
		return false;
	}

	/// <summary>
	/// Searches upward from the level after the given one for a golden row. Returns 99 if a level
	/// is missing from the table before any golden one is found.
	/// </summary>
	public static int GetNextPromotionLevel(int level) {
		if (promotionInfo == null) {
			return 99;
		}
		int nextLevel = level + 1;
		while (true) {
			var info = promotionInfo.Find( (x) => x.level == nextLevel );
			if (info != null) {
				if (info.golden) {
					return nextLevel;
				}
			} else {
				return 99;
			}
			nextLevel++;
		}
	}

	public static int GetPreviousPromotionLevel(int level) {
		// Starts at the given level itself, so a golden level returns itself. The search stops at
		// 1 or at a missing level.
		int prevLevel = level;
		while (prevLevel > 1) {
			var info = promotionInfo.Find( (x) => x.level == prevLevel );
			if (info != null) {
				if (info.golden) {
					return prevLevel;
				}
			} else {
				return 1;
			}
			prevLevel--;
		}
		return 1;
	}

	public static string[] GetRewardsForPromotionLevel(int level) {
		if (promotionInfo == null) {
			return new string[] { };
		}
		var info = promotionInfo.Find( (x) => x.level == level );
		// Rewards are only given for golden levels; other levels get an empty array.
		if (info != null && info.golden) {
			return info.rewards;
		}
		return new string[] { };
	}

	public static int GetMaxAttributeLevel(ProfileManager.Attribute att) {
		Info info = null;
		if (promotionInfo == null) {
			return 0;
		}
		// Uses the caps of the last row the current XP has reached. The result is 0 if the XP is
		// below the first row.
		foreach(var v in promotionInfo) {
			if (ProfileManager.Instance.XP() < v.neededXP) {
				break;
			}
			info = v;
		}
		if (info != null) {
			switch (att) {
				case ProfileManager.Attribute.Attack:
					return info.maxAttack;
				case ProfileManager.Attribute.Armour:
					return info.maxArmour;
				case ProfileManager.Attribute.Health:
					return info.maxHealth;
				case ProfileManager.Attribute.Recovery:
					return info.maxRecovery;
				case ProfileManager.Attribute.Business:
					return info.maxBusiness;
			}
		}
		return 0;
	}

	public static bool GetAreAllAttributesAtMaxLevel() {
		bool atMax = true;
		atMax = atMax && ProfileManager.Instance.AttributeArmour()   >= GetMaxAttributeLevel( ProfileManager.Attribute.Armour );
		atMax = atMax && ProfileManager.Instance.AttributeAttack()   >= GetMaxAttributeLevel( ProfileManager.Attribute.Attack );
		atMax = atMax && ProfileManager.Instance.AttributeBusiness() >= GetMaxAttributeLevel( ProfileManager.Attribute.Business );
		atMax = atMax && ProfileManager.Instance.AttributeHealth()   >= GetMaxAttributeLevel( ProfileManager.Attribute.Health );
		atMax = atMax && ProfileManager.Instance.AttributeRecovery() >= GetMaxAttributeLevel( ProfileManager.Attribute.Recovery );
		return atMax;
	}

	public static bool ArmourAttributeAtMaxLevel() {
		return ProfileManager.Instance.AttributeArmour() >= GetMaxAttributeLevel(ProfileManager.Attribute.Armour);
	}

	public static int GetFirstLevelWhichRewardsItem(string friendlyID) {
		// Rows are in neededXP order after loading, so this finds the earliest level that offers
		// the item, or -1 if none does.
		foreach (var v in promotionInfo) {
			if (v.rewards.Contains(friendlyID)) {
				return v.level;
			}
		}
		return -1;
	}

	static ServerDataManager.ServerResponseDataFile OnPromotionDataLoaded = (string data) => {
		try {
			promotionInfo = JsonMapper.ToObject<List<Info>>( data );
		} catch { // parsin fail
			return false;
		}
		// Sorting keeps the XP walks correct even if the file lists rows out of order.
		promotionInfo.Sort( (Info x, Info y) => x.neededXP.CompareTo( y.neededXP ) );
		return true;
	};

	public static void LoadData() {
		ServerDataManager.Instance.RequestDataFile( "PromotionRewards.JSON", OnPromotionDataLoaded );
	}
}
