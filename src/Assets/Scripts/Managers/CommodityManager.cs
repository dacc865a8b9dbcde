/*
 * Keeps integer counts for two ranges of external IDs, commodities 18000–18013 and jigsaw pieces
 * 4000–4003, packed into one list of slots. ExtToSlot maps commodities to slots 0–13 and jigsaw
 * pieces to slots 14–17. Get reads a slot, Add grows the list on demand and adds to a slot, and
 * Sub adds the negated value. The string overloads first resolve a friendly ID through
 * CardDefinitionManager, and the MetaCard overloads ignore IDs outside both ranges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CommodityManager
{
	int						commodityBase	= 18000;
	int						commodityLast	= 18013;
	int						jigsawBase		= 4000;
	int						jigsawLast		= 4003;

	private List<int>		commodityValue = new List<int>();

	public CommodityManager()
	{
	}
	
	public void Reset()
	{
		// Drops all counts, so every Get returns 0 until the next Add.
		commodityValue = new List<int>();
	}

	// check range
	public bool ValidExtID( int externalID )
	{
		if ( externalID >= commodityBase && externalID <= commodityLast ) return true;
		if ( externalID >= jigsawBase && externalID <= jigsawLast ) return true;
		
		return false;
	}

	// arranges external ID to range known by profile manager and CD Manager
	public int ExtToSlot( int externalID )
	{
		if ( externalID >= commodityBase && externalID <= commodityLast )
		{
			return externalID - commodityBase;
		}
		if ( externalID >= jigsawBase && externalID <= jigsawLast )
		{
			// Jigsaw slots start right after the 14 commodity slots; for example, 4002 gives
			// (4002-4000)+(18013+1-18000) = 2+14 = 16.
			return ( externalID - jigsawBase ) + ( commodityLast + 1 - commodityBase );
		}
		// IDs outside both ranges throw, so the int and string Get, Add and Sub overloads throw
		// for them; only the MetaCard overloads check ValidExtID first.
		throw new ArgumentOutOfRangeException();
	}

	public int Get( int externalID )
	{
		int slot = ExtToSlot( externalID );
		if ( slot < commodityValue.Count )
		{
			return commodityValue[slot];
		}		
		// A slot that has never been written reads as 0 instead of going past the end of the list.
		return (int)0;
	}
	
	public int Get( string friendlyID )
	{
		return Get( CardDefinitionManager.Instance.FriendlyIDToExternalID( friendlyID ) );
	}

	public void Add( int externalID, int value )
	{
		int slot = ExtToSlot( externalID );
		// Pads the list with zeros up to the slot; for example, the first Add for 18005 creates
		// slots 0 to 5.
		while( slot >= commodityValue.Count )
		{
			commodityValue.Add( 0 );
		}
		commodityValue[slot] += value;
	}

	public void Sub( int externalID, int value )
	{
		Add( externalID, -value );
	}

	public void Add( string friendlyID, int value )
	{
		Add( CardDefinitionManager.Instance.FriendlyIDToExternalID( friendlyID ), value );
	}

	public void Sub( string friendlyID, int value )
	{
		Add( friendlyID, -value );
	}

	public void Add( MetaCard metaCard )
	{
		if ( ValidExtID(metaCard.ExternalID) ) Add( metaCard.ExternalID, metaCard.GetValue() );
	}

	public void Sub( MetaCard metaCard )
	{
		if ( ValidExtID(metaCard.ExternalID) ) Sub( metaCard.ExternalID, metaCard.GetValue() );
	}
}
