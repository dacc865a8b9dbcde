/*
 * Builds a deck with one EnemyCard per profile entry; without doShuffle the cards stay in profile
 * order and pullRandomCard stays false.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyDeck : ItemDeck
{
	public EnemyDeck(IEnumerable<string> enemyProfile, bool doShuffle)
	{
		normalisedFrequencies = true;
			
		foreach (string enemyType in enemyProfile)
		{
			itemCards.Add(new EnemyCard(enemyType));
		}
			
		if (doShuffle)
			ShuffleDeck();
			
		pullRandomCard = doShuffle;
	}
		
	public void TryApplyBuffCard(EnemyBuffCard buffCard)
	{
		foreach (ItemCard itemCard in itemCards)
		{
			// The constructor adds only EnemyCards, which this cast relies on.
			EnemyCard enemyCard = itemCard as EnemyCard;
			enemyCard.TryApplyBuffCard(buffCard);
		}
	}
}
