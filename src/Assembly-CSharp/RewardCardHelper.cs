/*
 * Builds the list of cards to show as rewards from the profile's new, modified and delta card
 * lists, with no ability level tracking. Prepare clears the commodity spends that
 * RecordCommoditySpend stores per external ID. GatherRewards runs the new, modified and delta
 * passes in that order into one list. Each pass drops PVP cards and friendly IDs in the filter
 * list; only the delta pass shows commodity cards, adding any recorded spend onto their amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public sealed class RewardCardHelper
{
    private Dictionary<int, int> purchaseCommodityExtIDToValue = new Dictionary<int, int>();

    public RewardCardHelper()
    {
        Prepare();
    }

    public void Prepare()
    {
        purchaseCommodityExtIDToValue.Clear();
    }

    public void RecordCommoditySpend(int externalID, int amount)
    {
        // Dictionary.Add throws if the same external ID is recorded twice before Prepare clears
        // the map.
        purchaseCommodityExtIDToValue.Add(externalID, amount);
    }

    public List<MetaCard> GatherRewards()
    {
        List<MetaCard> rewardCards = new List<MetaCard>();

        AddNewCards(rewardCards);
        AddModifiedCards(rewardCards);
        AddDeltaCards(rewardCards);

        return rewardCards;
    }

    private void AddNewCards(List<MetaCard> rewardCards)
    {
        List<MetaCard> newCards = MonoSingletonAuto<ProfileManager>.Instance.NewCards;

        foreach (MetaCard newCard in newCards)
        {
            // filter PVP & out 'reward' cards ...

            string friendlyCardID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(newCard.externalID);
            if (!newCard.IsPVPCard() && !MetaConstsManager.metaConsts.filterRewardCards.Contains(friendlyCardID))
            {
                // New cards of every type, ability and access included, are added unchanged.
                rewardCards.Add(newCard);
            }
        }
    }

    private void AddModifiedCards(List<MetaCard> rewardCards)
    {
        List<MetaCard> oldCards = MonoSingletonAuto<ProfileManager>.Instance.OldCards;
        List<MetaCard> modifiedCards = MonoSingletonAuto<ProfileManager>.Instance.ModifiedCards;

        foreach (MetaCard card in modifiedCards)
        {
            // filter PVP & out 'reward' cards ...

            string friendlyCardID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID);
            if (!card.IsPVPCard() && !MetaConstsManager.metaConsts.filterRewardCards.Contains(friendlyCardID))
            {
                // a first pass at commodities - we want total value - but you get what you paid for with this call ...

                if (card.IsCommodityCard())
                {

                }

                // else cards we want to record  here are not pieces but known cards : ie. upgraded / gained ...

                else if (card.IsJigsawCard())
                {
                    // The loop keeps the last old card with a matching external ID.
                    MetaCard oldCard = null;

                    foreach (MetaCard card2 in oldCards)
                    {
                        if (card.externalID == card2.externalID)
                        {
                            oldCard = card2;
                        }
                    }
                    
                    // A jigsaw card counts as a reward when it was not owned before or its value
                    // rose; the whole card with its current value is added, not the difference.
                    if(oldCard == null || card.GetValue() > oldCard.GetValue())
                    {
                        rewardCards.Add(card);
                        continue;
                    }
                }
                else if (card.IsAccessCard())
                {
                    // Find returns the first match or null when the card was not owned before.
                    MetaCard accessCard = oldCards.Find(x => x.externalID == card.externalID);

                    // Same rule as jigsaw cards, e.g. old value 2 and current 3 adds the card with
                    // value 3; an equal or lower value adds nothing.
                    if (accessCard == null || card.GetValue() > accessCard.GetValue())
                    {
                        rewardCards.Add(card);
                        continue;
                    }
                }
                else
                {
                    // Modified cards that are not commodity, jigsaw or access cards are added
                    // unchanged.
                    rewardCards.Add(card);
                }
            }
        }
    }

    private void AddDeltaCards(List<MetaCard> rewardCards)
    {
        // 'Delta' Cards - some new, some modified

        List<MetaCard> deltaCards = MonoSingletonAuto<ProfileManager>.Instance.DeltaCards();

        // Only commodity cards produce output here; other delta cards are ignored.
        foreach (MetaCard card in deltaCards)
        {
            // filter PVP & out 'reward' cards ...

            string friendlyCardID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(card.externalID);
            if (!card.IsPVPCard() && !MetaConstsManager.metaConsts.filterRewardCards.Contains(friendlyCardID))
            {
                // remember that things like commodities combine ...

                if (card.IsCommodityCard())
                {
                    int spentValue;

                    if (purchaseCommodityExtIDToValue.TryGetValue(card.externalID, out spentValue))
                    {
                        // Recorded spend is added back onto the delta amount, e.g. amount 20 with
                        // spend 100 shows one card worth 120.
                        int totalValue = card.CommodityCardAmount() + spentValue;

                        // A combined total of zero or less shows nothing.
                        if (totalValue > 0)
                        {
                            MetaCard totalCard = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(friendlyCardID);
                            totalCard.SetValue(totalValue);

                            rewardCards.Add(totalCard);
                        }
                    }
                    else if (card.CommodityCardAmount() > 0)
                    {
                        // With no recorded spend the delta card itself is shown, but only for a
                        // positive amount.
                        rewardCards.Add(card);
                    }
                }
            }
        }
    }
}
