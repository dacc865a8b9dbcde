/*
 * Builds a deck holding one DestructionCard per profile entry, duplicates included, sets
 * normalisedFrequencies, then shuffles it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DestructionDeck : ItemDeck
{
	public DestructionDeck(IEnumerable<string> destructionProfile)
	{
		normalisedFrequencies = true;
				
		foreach (string destructionType in destructionProfile)
		{
			itemCards.Add(new DestructionCard(destructionType));
		}
		
		ShuffleDeck();
	}
}
