using UnityEngine;
using System.Collections.Generic;
using System;

public class PVPStageCardDefinition : CardDefinition
{
	public string[] 	   stageUIDs;
	public int	    	   unlockLevel;

	// The number of slots given to the defender
	public int			   defenderSlots;

	// Cost in time to open the stage for defense
	public int			   buildDays;
	public int	    	   buildTime;

	// Cost in resources to open the stage for defense
	public string[]		   buildCost;

	// These fields allow designers to specify cards to exclude from
	// the AI defender's deck for a given stage.
	public string []	   excludeDefenders;
	public string []	   excludeDefenderRanges;

	// The stage number of this card used for campaign placement.
	public int			   stageNumber;

	// Which deck to lookup to build defenses
	public string		   deckSuffix;

	private	List<string>	resolvedExcludeDefenders = null;

	/// <summary>
	/// Built once and cached, so later changes to either exclude array are not seen. A range such
	/// as "PREFIX_1:17" expands to PREFIX_1 through PREFIX_17 inclusive, and duplicates are added
	/// only once.
	/// </summary>
	public List<string> ResolvedExcludeDefenders()
	{
		if( resolvedExcludeDefenders == null )
		{
			resolvedExcludeDefenders = new List<string>();
			if( excludeDefenders != null )
			{
				resolvedExcludeDefenders.AddRange( excludeDefenders );
			}
			if( excludeDefenderRanges == null )
			{
				return resolvedExcludeDefenders;
			}
			System.Text.StringBuilder compositeName = new System.Text.StringBuilder();
			foreach (string range in excludeDefenderRanges)
			{
				// Parse the range specifier:  PREFIX_1:17
				string[] parts = range.Split(new char[]{'_'});
				if( parts.Length != 2) 
				{
					continue; 
				}
				
				string[] levelSpecifier = parts[1].Split(new char[]{':'});
				if( levelSpecifier.Length != 2 )
				{
					continue;
				}
				
				int levelLow, levelHigh;
				if( !int.TryParse( levelSpecifier[0], out levelLow ))
				{
					continue;
				}
				
				if( !int.TryParse( levelSpecifier[1], out levelHigh ))
				{
					continue;
				}
				
				string prefix = parts[0];
				// If low is greater than high, nothing is added.
				for (int i = levelLow; i <= levelHigh; i++)
				{
					// The builder is reused across iterations, and setting Length to 0 empties it.
					compositeName.Length = 0;
					compositeName.Append( prefix);
					compositeName.Append( "_");
					compositeName.Append( i.ToString() );
					string name = compositeName.ToString();
					if( !resolvedExcludeDefenders.Contains( name ))
					{
						resolvedExcludeDefenders.Add( name );
					}
				}
			}
		}
		return resolvedExcludeDefenders;
	}
}
