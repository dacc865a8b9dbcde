/*
 * Extension queries over the player's cards and PVP opponents, mostly resolving cards to their
 * definitions through CardDefinitionManager. Card lookups read the ProfileManager singleton rather
 * than the instance they are called on, while the PVP methods read that instance's PvpBases.
 * Weapon base progress comes from comparing a jigsaw piece count with the thresholds in a
 * definition's partsPerRarity. Body appearance falls back to MetaConstsManager defaults when a
 * body card or its definition cannot be resolved.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public static class ProfileManagerExtensions
{
	/// <summary>
	/// Matches the card's exact type, so a subclass of T is not included; each call builds a fresh
	/// array.
	/// </summary>
	public static MetaCard[] Cards<T>( this ProfileManager mgr ) where T : CardTypeBase
	{
		return MonoSingletonAuto<ProfileManager>.Instance.GetCards().Where(x=>x.CardType()==typeof(T)).Select(x=>x).ToArray();
	}
		
	public static MetaCard[] AbilityCards( this ProfileManager mgr )			{ return Cards<AbilityCard>(mgr); }
	public static MetaCard[] CharacterCards( this ProfileManager mgr ) 			{ return Cards<CharacterCard>(mgr); }
	public static MetaCard[] CharacterPartCards( this ProfileManager mgr ) 		{ return Cards<CharacterPartCard>(mgr); }
	public static MetaCard[] AccessCards( this ProfileManager mgr )				{ return Cards<AccessCard>(mgr); }
	public static MetaCard[] GachaCards( this ProfileManager mgr )				{ return Cards<GachaCard>(mgr); }
	public static MetaCard[] WeaponBaseCards( this ProfileManager mgr )			{ return Cards<WeaponBaseCard>(mgr); }
	public static MetaCard[] WeaponBasePartCards( this ProfileManager mgr )		{ return Cards<WeaponBasePartCard>(mgr); }
	public static MetaCard[] PropertyCards( this ProfileManager mgr )			{ return Cards<PropertyCard>(mgr); }
	public static MetaCard[] CommodityCards( this ProfileManager mgr )			{ return Cards<CommodityCard>(mgr); }
	public static MetaCard[] PVPDefenderCards( this ProfileManager mgr )		{ return Cards<PVPDefenderCard>(mgr); }
	public static MetaCard[] PVPStageCards( this ProfileManager mgr )			{ return Cards<PVPStageCard>(mgr); }

	public static MetaCard CardFromID( this ProfileManager mgr, MetaID id )
	{
		// Returns the first card with this internal ID, or null when no card has it.
		var result = MonoSingletonAuto<ProfileManager>.Instance.GetCards().Where(x=>x.internalID==id).Select(x=>x).FirstOrDefault();
		return result;
	}

    public static MetaCard[] RewardedCards( this ProfileManager mgr )
	{
		return new MetaCard[0];
    }

	public static bool HasCard( this ProfileManager mgr, string friendlyID )
	{
		// True when any owned card has the external ID that this friendly ID maps to.
		var eid = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID( friendlyID );
		return MonoSingletonAuto<ProfileManager>.Instance.GetCards().Find( x => x.externalID == eid ) != null;
	}
	
	//	This is the central point for all weapon parts the player has 'obtained' in the current weapon
	public static string[] WeaponParts( this ProfileManager mgr, MetaID weaponCardID ) 
	{
		// Each early exit returns an empty array: no such card, a card that is not a
		// WeaponBaseCard, or a card with no Data.
		var card = MonoSingletonAuto<ProfileManager>.Instance.FindCard( weaponCardID );
		if( card == null )
			return new string[0];
		
		if( card.CardType() != typeof(WeaponBaseCard) )
			return new string[0];
		
		if( card.Data == null )
			return new string[0];
		
		//	Ok so we got part IDs - retrieve them.
		var items = new List<string>();
		foreach( var v in card.Data )
		{
			// Entries that are not strings become null before conversion, and any ID whose
			// friendly name comes back empty is left out.
			var vString = v as System.String;
			var friendly = MonoSingletonAuto<CardDefinitionManager>.Instance.InternalIDToFriendlyID((MetaID)vString);
			if( friendly != string.Empty )
				items.Add(friendly);
		}
		
		return items.ToArray();
	}
	
	/// <summary>
	/// How many pieces of the given weapon type away from a full tier are we?
	/// </summary>
	/// <returns>0 = weapon at or above the given rarity, otherwise the pieces still missing, 999 = not found</returns>
	/// <param name="wepType">Weapon type</param>
	/// <param name="rarity">Rarity</param>
	public static int BaseWeaponPiecesMissing( this ProfileManager mgr, string wepType, string rarity )
	{
		string baseName = wepType + "Base";
		var cd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID( baseName ) as WeaponBaseCardDefinition;
		// The definition is looked up as the weapon type plus 'Base' and must report that same
		// type, otherwise the result is 999.
		if( cd != null && cd.type == wepType)
		{
			int index = 999;
			
			// Rarity names map to indices 0 to 4. Any other name keeps 999, so the length check
			// below returns 999 unless partsPerRarity has more than 999 entries.
			switch (rarity)
			{
				case "Common":
					index = 0;
					break;
				case "Uncommon":
					index = 1;
					break;
				case "Rare":
					index = 2;
					break;
				case "Epic":
					index = 3;
					break;
				case "Legendary":
					index = 4;
					break;
			}
			
			if( cd.partsPerRarity.Length <= index )
				return 999;
			
			// With partsPerRarity {10, 20, 40} and rarity Rare this reads 40. Holding 25 pieces
			// returns 15, holding 40 or more returns 0, and Epic returns 999 because index 3 is
			// out of range.
			var val = cd.partsPerRarity[index];
			
			if( MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType( wepType) >= val )
				return 0;
			
			// return how away from the desired level we are
			return val - MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType( wepType);
		}
		
		return 999;
	}
	
	/// <summary>
	/// Return the 0 based index of the current pieces we have unlocked
	/// </summary>
	/// <param name="weapType">Weap type e.g. Knife</param>
	public static CardRarity WeaponBaseRarity( this ProfileManager mgr, string weapType)
	{
		string baseName = weapType + "Base";
		var cd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID( baseName ) as WeaponBaseCardDefinition;
		int desiredLevelIndex = 0; // Common

		if( cd != null )
		{
			var currentAmount = MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType( cd.type );
			// Each threshold the held pieces reach moves the index one past it, so with {10, 20,
			// 40} and 25 pieces indices 0 and 1 pass and the result is 2. Five pieces give 0 and
			// 40 give 3. This method does not compare the definition's type with weapType, and it
			// reads the piece count for cd.type.
			for( int i = 0; i < cd.partsPerRarity.Length; ++i )
			{
				if( cd.partsPerRarity[i] <= currentAmount )
					desiredLevelIndex = i+1;
			}            
		}
		return (CardRarity)desiredLevelIndex;
	}

	/// <summary>
	/// Given a weapon to upgrade, returns in index form what part of the next rarity we have in our total pieces
	/// e.g. how many pieces are needed to hit Epic from a blank Uncommon, a ½ progress would return 1, because we are 1 away from the next card
	/// </summary>
	/// <returns>The needed for next base weapon, if 0 we have hit the maximum core</returns>
	/// <param name="wepType">Weap type e.g. knife</param>
	public static int GetNeededForNextBaseWeapon( this ProfileManager mgr, int currPieces, string wepType, out int nextRarity, out int currLevelNeeded )
	{
		string baseName = wepType + "Base";
		var cd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID( baseName ) as WeaponBaseCardDefinition;
		if( cd != null && cd.type == wepType)
		{
			// Finds the first threshold above currPieces and returns the width of that band. With
			// {10, 20, 40}, 25 pieces gives nextRarity 2, currLevelNeeded 20 and returns 20, while
			// 5 pieces gives 0 and 0 and returns 10.
			for( int i = 0; i < cd.partsPerRarity.Length; ++i )
			{
				if( cd.partsPerRarity[i] > currPieces )
				{
					nextRarity = i;
					if( i > 0 )
					{
						currLevelNeeded = cd.partsPerRarity[i-1];
						return cd.partsPerRarity[i]-cd.partsPerRarity[i-1];
					}
					else
					{
						currLevelNeeded = 0;
						return cd.partsPerRarity[i];
					}
				}
			}
			// When every threshold is met, nextRarity is the last index and currLevelNeeded its
			// threshold; 50 pieces gives 2 and 40 and returns 0.
			nextRarity = cd.partsPerRarity.Length-1;
			currLevelNeeded = cd.partsPerRarity[nextRarity];
			return 0;
		}
		// With no matching definition, all three values are 0.
		currLevelNeeded = 0;
		nextRarity = 0;
		return 0;
	}

	public static void GetMissionAwardedCashAndXP( this ProfileManager mgr, out int cash, out int xpGained )
	{
		cash = 0;
		xpGained = 0;

		// Both outputs stay 0 unless a profile delta exists. XP comes from the level and XP change
		// of the first crew member card.
		var delta = MonoSingletonAuto<ProfileManager>.Instance.DEPRECATEDGetProfileDelta();
		if( delta != null )
		{
			cash = 0;
		
			// Check Character for ExperienceUp
			var card = MonoSingletonAuto<ProfileManager>.Instance.DEPRECATEDCrewMemberCard(0);
			int prevLevel, currLevel;
			bool levelUp = DEPRECATEDMetaUtils.DEPRECATEDCharacterLevelChange( card, out prevLevel, out currLevel );	
			int prevXP, currXP;
			bool gainedXP = DEPRECATEDMetaUtils.DEPRECATEDCharacterXPChange( card, out prevXP, out currXP );		
			if( levelUp )
			{
				// On a level-up, XP is the remainder of the starting level, plus every whole level
				// in between, plus the XP into the new level. For example, prevLevel 3 with prevXP
				// 40 and 100 to next, 150 to next at level 4, currLevel 5 and currXP 30 gives 60 +
				// 150 + 30 = 240.
				float xp = DEPRECATEDMetaUtils.DEPRECATEDExpToNextLevel( card, prevLevel ) - prevXP;
				for( int i = prevLevel + 1; i < currLevel; ++i )
					xp += DEPRECATEDMetaUtils.DEPRECATEDExpToNextLevel( card, i );
				xpGained = Mathf.RoundToInt(xp) + (currXP);
			}
			else
			if( gainedXP )
			{
				// Without a level-up the gain is the plain XP difference; with no change at all it
				// stays 0.
				xpGained = currXP - prevXP;
			}
		}
	}

	public static List<int> GetExternalProfileBodyParts( this ProfileManager mgr, MetaCard[] cards )
	{		
		// failure starts true and is cleared only once the body card and its character definition
		// resolve.
		var parts = new List<int>(4);
		bool failure = true;
		if( cards != null )
		{
			var externCards = new List<MetaCard>(cards);
			var bodyCard = externCards.Find(x=>x.IsCharacterBaseCard());
			string bodyType = string.Empty;
			if( bodyCard != null )
			{
				var bodyCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>( bodyCard.externalID );
				if( bodyCardDef != null )
				{
					failure = false;
					bodyType = bodyCardDef.bodyType;
					foreach( var id in bodyCard.Data )
					{
						// Every ID in the body card's Data must resolve to a card in the same
						// array that has a character part definition; a single miss sets failure
						// and abandons the list.
						var partCard = externCards.Find(x=>x.internalID==(MetaID)id);
						if( partCard == null )
						{
							failure = true;
							break;
						}

						var partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( partCard.externalID ) as CharacterPartCardDefinition;
						if( partDef == null )
						{
							failure = true;
							break;
						}

						parts.Add(partDef.externalID);
					}
				}
			}
		}

		// Any failure discards partial results, returns the configured fallback parts and logs an
		// error.
		if( failure )
		{
			parts.Clear();
			parts.AddRange( MetaConstsManager.metaConsts.fallbackBodyParts );
			Debug.LogError("DANGER - EXTERNAL PROFILE INCOMPLETE, FALLING BACK TO DEFAULT BODY PARTS!");
		}

		return parts;
	}

	public static string GetExternalProfileBodyType( this ProfileManager mgr, MetaCard[] cards )
	{
		// Returns the body card's bodyType, or the fallback type when cards is null or no
		// character base card or definition is found.
		if( cards != null )
		{
			var externCards = new List<MetaCard>(cards);
			var bodyCard = externCards.Find(x=>x.IsCharacterBaseCard());
			var bodyType = string.Empty;
			if( bodyCard != null )
			{
				var bodyCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>( bodyCard.externalID );
				if( bodyCardDef != null )
					return bodyCardDef.bodyType;
			}
		}
		return MetaConstsManager.metaConsts.fallbackBodyType;
	}

	public static List<int> GetLocalProfileBodyParts( this ProfileManager mgr )
	{
		var bodyID = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		var bodyCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard( bodyID );
		var parts = new List<int>(4);
		bool failure = true;
		if( bodyCard != null )
		{
			var bodyCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>( bodyCard.externalID );
			if( bodyCardDef != null )
			{
				failure = false;
				// Unlike the external version, part IDs that do not resolve are skipped rather
				// than triggering the fallback. The fallback applies only when the body card or
				// its definition is missing, and nothing is logged.
				foreach( var id in bodyCard.Data )
				{
					var partCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard( (MetaID)id );
					if( partCard != null )
						parts.Add(partCard.externalID);
				}
			}
		}
	
		if( failure )
		{
			parts.Clear();
			parts.AddRange( MetaConstsManager.metaConsts.fallbackBodyParts );
		}

		return parts;
	}
	
	public static string GetLocalProfileBodyType( this ProfileManager mgr )
	{
		var bodyID = MonoSingletonAuto<ProfileManager>.Instance.GetBody();
		var bodyCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard( bodyID );
		if( bodyCard != null )
		{
			var bodyCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID<CharacterCardDefinition>( bodyCard.externalID );
			if( bodyCardDef != null )
				return bodyCardDef.bodyType;
		}
		
		return MetaConstsManager.metaConsts.fallbackBodyType;
	}

	public static int PVPCashRewards( this ProfileManager mgr, MetaID opponentID )
	{
		if( mgr.PvpBases == null )
			return 0;
		
		// Returns the number after the colon of the first reward containing commodityCash on a
		// base with a matching ProfileID, so 'commodityCash:500' gives 500. A matching base
		// without such a reward lets the search continue to later bases, while a matching base
		// with null Rewards returns 0 at once.
		foreach( var v in mgr.PvpBases )
		{
			if( v.ProfileID == opponentID )
			{
				if( v.Rewards == null )
					return 0;
				foreach( var r in v.Rewards )
				{
					if( r.Contains("commodityCash") )
					{
						var split = r.Split(':');
						var val = Convert.ToInt32( split[1] );
						return val;
					}
				}
			}
		}
		return 0;
	}
	public static int PVPTrophyRewards( this ProfileManager mgr, MetaID opponentID )
	{
		if( mgr.PvpBases == null )
			return 0;
		
		// Same search as PVPCashRewards, for a commodityTrophy reward.
		foreach( var v in mgr.PvpBases )
		{
			if( v.ProfileID == opponentID )
			{
				if( v.Rewards == null )
					return 0;
				foreach( var r in v.Rewards )
				{
					if( r.Contains("commodityTrophy") )
					{
						var split = r.Split(':');
						var val = Convert.ToInt32( split[1] );
						return val;
					}
				}
			}
		}
		return 0;
	}

	public static int PVPOpponentTrophies( this ProfileManager mgr, MetaID opponentID )
	{
		if( mgr.PvpBases == null )
			return 0;
		
		// Trophy count of the first base with a matching ProfileID, or 0.
		foreach( var v in mgr.PvpBases )
		{
			if( v.ProfileID == opponentID )
			{
				return v.Trophies;
			}
		}
		return 0;
	}

	public static int PVPOpponentLevel( this ProfileManager mgr, MetaID opponentID )
	{
		if( mgr.PvpBases == null )
			return 0;
		
		// The level is derived from the first matching base's XP by PlayerPromotionData.GetLevel;
		// the result is 0 when no base matches.
		foreach( var v in mgr.PvpBases )
		{
			if( v.ProfileID == opponentID )
			{
				return PlayerPromotionData.GetLevel(v.XP);
			}
		}
		return 0;
	}
}
