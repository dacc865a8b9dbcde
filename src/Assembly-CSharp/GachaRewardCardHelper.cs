/*
 * Builds the list of cards to show as rewards by merging the profile's new, modified and delta
 * card lists with its raw reward strings. The constructor and Prepare clear recorded spends and
 * take a snapshot of ability card levels keyed by the part of the friendly ID before the first
 * underscore. RecordCommoditySpend stores amounts per external ID that AddDeltaCards later adds
 * back onto commodity totals. GatherRewards runs the new, modified and delta passes in that order,
 * then turns each raw ability reward into a card whose level builds on the snapshot and on earlier
 * raw rewards in the same call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public sealed class GachaRewardCardHelper
{
    /// <summary>
    /// Spend per commodity external ID, filled by RecordCommoditySpend and read only in
    /// AddDeltaCards; cleared by Prepare.
    /// </summary>
    private Dictionary<int, int> purchaseCommodityExtIDToValue = new Dictionary<int, int>();
    /// <summary>
    /// Running ability level per base friendly ID, uncapped, so it can exceed the display cap of 5
    /// used in GatherRewards.
    /// </summary>
    private Dictionary<string, int> abilityCardBaseFIDToLevel = new Dictionary<string, int>();

    public GachaRewardCardHelper()
    {
        Prepare();
    }

    public void Prepare()
    {
        purchaseCommodityExtIDToValue.Clear();
        abilityCardBaseFIDToLevel.Clear();

        RecordAbilityCardLevels();
    }

    public void RecordCommoditySpend(int externalID, int amount)
    {
        // Dictionary.Add throws if the same external ID is recorded twice before Prepare clears
        // the map.
        purchaseCommodityExtIDToValue.Add(externalID, amount);
    }

    public void RecordAbilityCardLevels()
    {
        abilityCardBaseFIDToLevel.Clear();

        MetaCard[] abilityMetaCards = MonoSingletonAuto<ProfileManager>.Instance.AbilityCards();

        foreach (MetaCard metaCard in abilityMetaCards)
        {
            AbilityCardDefinition abilityCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(metaCard.externalID) as AbilityCardDefinition;
            if (abilityCardDefinition != null)
            {
                // Actual level is the definition's level plus the card's value, e.g. definition
                // level 2 with value 1 gives 3.
                int cardLevel = abilityCardDefinition.level + metaCard.GetValue();
                // The base ID is the text before the first underscore, e.g. "Abc_3" gives "Abc";
                // an ID with no underscore is used whole.
                string[] parts = abilityCardDefinition.friendlyID.Split('_');
                string baseFID = parts[0];
                // Indexer assignment, so when two owned cards share a base ID the later one in the
                // array wins.
                abilityCardBaseFIDToLevel[baseFID] = cardLevel;
            }
        }
    }

    public List<MetaCard> GatherRewards()
    {
        List<MetaCard> rewardCards = new List<MetaCard>();

        AddNewCards(rewardCards);
        AddModifiedCards(rewardCards);
        AddDeltaCards(rewardCards);

        List<string> rawRewards = MonoSingletonAuto<ProfileManager>.Instance.RawRewards;

        foreach (string rawReward in rawRewards)
        {
            // filter out 'reward' cards ...

            if (!MetaConstsManager.metaConsts.filterRewardCards.Contains(rawReward))
            {
                AbilityCardDefinition card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(rawReward) as AbilityCardDefinition;
                if (card != null)
                {
                    int rewardCardLevel = card.level;
                    string[] parts = card.friendlyID.Split('_');
                    string baseFID = parts[0];

                    int lastKnownLevel;
                    // A base ID the player never owned starts from level 0.
                    if (!abilityCardBaseFIDToLevel.TryGetValue(baseFID, out lastKnownLevel))
                    {
                        lastKnownLevel = 0;
                    }

                    // Example: last known 4 plus reward level 3 gives total 7, display level
                    // min(5, 7) = 5 and upgrade power 7 - 5 = 2; last known 1 plus reward 2 gives
                    // 3, 3 and 0.
                    int totalLevel = lastKnownLevel + rewardCardLevel;
                    int displayLevel = Mathf.Min(5, totalLevel);
                    int abilityUpgradePower = totalLevel - displayLevel;

                    // Rebuilds an ID like "Abc_5", so a card definition must exist for every base
                    // at each level from the reward's up to 5.
                    string rewardFID = string.Format("{0}_{1}", baseFID, displayLevel);
                    MetaCard rewardCard = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(rewardFID);
                    rewardCard.SetValue(abilityUpgradePower);

                    rewardCards.Add(rewardCard);
                    // Stores the uncapped total so a second raw reward for the same base in this
                    // call continues from 7, not from 5.
                    abilityCardBaseFIDToLevel[baseFID] = totalLevel;
                }
            }
        }

        return rewardCards;
    }

    private void AddNewCards(List<MetaCard> rewardCards)
    {
        List<MetaCard> newCards = MonoSingletonAuto<ProfileManager>.Instance.NewCards;

        foreach (MetaCard newCard in newCards)
        {
            // filter PVP & out 'reward' cards ...

            string friendlyCardID = MonoSingletonAuto<CardDefinitionManager>.Instance.ExternalIDToFriendlyID(newCard.externalID);
            // PVP cards and IDs in the filter list are dropped before any type checks.
            if (!newCard.IsPVPCard() && !MetaConstsManager.metaConsts.filterRewardCards.Contains(friendlyCardID))
            {
                // special case: new ability cards don't count; these are kept by the raw rewards ...

                if (newCard.CardType() == typeof(AbilityCard))
                {
                    // Ability cards are skipped here because the raw reward loop in GatherRewards
                    // builds them with the right level.
                    continue;
                }

                if (newCard.CardType() == typeof(AccessCard))
                {
                    // An access card's value is a count expanded into that many fresh instances,
                    // e.g. value 3 adds three cards; value 0 or less adds none.
                    int count = newCard.GetValue();

                    for (int j = 0; j < count; ++j)
                    {
                        MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(friendlyCardID);
                        rewardCards.Add(metaCard);
                    }
                    continue;
                }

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

                // special case: new ability cards don't count; these are kept by the raw rewards ...

                else if (card.CardType() == typeof(AbilityCard))
                {
                }

                // else cards we want to record  here are not pieces but known cards : ie. upgraded / gained ...

                else if (card.CardType() == typeof(AccessCard))
                {
                    // assuming these are 'new' additions and therefore we should only need to calculate the new amount

                    int currentCount = card.GetValue();
                    // The old entry is matched by external ID; Find returns the first match.
                    MetaCard oldCard = oldCards.Find(x => x.externalID == card.externalID);
                    int oldCount = oldCard.GetValue();
                    // Only the increase is shown, e.g. current 5 and old 3 adds two fresh
                    // instances; a drop or no change adds none.
                    int newCount = currentCount - oldCount;

                    for (int j = 0; j < newCount; ++j)
                    {
                        MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.InstanceCardFromFriendlyID(friendlyCardID);
                        rewardCards.Add(metaCard);
                    }
                }
                else
                {
                    // Other modified cards, not commodity, ability or access, are added as they
                    // are.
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
