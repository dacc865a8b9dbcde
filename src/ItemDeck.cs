using System.Collections.Generic;
using UnityEngine;
public abstract class ItemDeck
{
    protected int cardIndex;
    protected bool pullRandomCard;
    protected List<ItemCard> itemCards = new List<ItemCard>();
    protected bool normalisedFrequencies
    {
        private get; set;
    }
    protected ItemDeck()
    {
    }
    public int CardCount()
    {
        return itemCards.Count;
    }
    protected void ShuffleDeck()
    {
        //make a new deck
        List<ItemCard> newDeck = new List<ItemCard>();
        //transfer cards from old deck to new deck by popping from old deck stack
        while (itemCards.Count > 0)
        {
            ItemCard pulled = itemCards.PopRandom();
            newDeck.Add(pulled);
        }
        //replace old cardlist with new cardlist
        itemCards = newDeck;
    }
    public ItemCard PullCard()
    {
        if (pullRandomCard)
        {
            return PullRandomCard();
        }
        return PullNextCard();
    }
    public ItemCard PullNextCard()
    {
        if (itemCards == null || itemCards.Count == 0)
        {
            return null;
        }
        // Wraps to the start once the index passes the end, so cards cycle in list order.
        if (cardIndex >= itemCards.Count)
        {
            cardIndex = 0;
        }
        //will return index cardIndex and then increment the index
        return itemCards[cardIndex++];
    }
    public bool ConsumeCard(ItemCard consumeCard)
    {
        if (itemCards == null || itemCards.Count == 0 || consumeCard == null)
        {
            return false;
        }
        //just remove the card - should be quicker than searching for the card though!
        bool ret = itemCards.Remove(consumeCard);
		if ( ret )
		{
			// Any successful removal restarts sequential pulls from the first card.
			cardIndex = 0;
		}
        return ret;
    }
    public ItemCard PullRandomCard()
    {
        if (itemCards == null || itemCards.Count == 0)
        {
            return null;
        }
        // Frequencies are rescaled to sum to 100. For example 10 and 30 give toProb 2.5, so
        // weights of 25 and 75.
        float chance = UnityEngine.Random.Range(0f, 100f);
        float totalChance = 0f;
        ItemCard ret = null;
        foreach (ItemCard card in this.itemCards)
        {
            totalChance += card.frequency;
        }
        // Totals below 1 are treated as 1. For example a total of 0.5 covers only 50 of 100, and
        // all-zero frequencies always return null.
        totalChance = Mathf.Max(totalChance, 1f);
        float toProb = 100f / totalChance;
        foreach (ItemCard crd in itemCards)
        {
            chance -= crd.frequency * toProb;
            if (chance <= 0)
            {
                ret = crd;
                break;
            }
        }
        return ret;
    }
    public System.Collections.Generic.IList<ItemCard> AllCards()
    {
        // Returns the live list, so changes made by callers change the deck.
        return itemCards;
    }
}
