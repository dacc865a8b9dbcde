/*
 * Loads three weapon card definition lists from server JSON files, registers them with the card
 * definition manager, and then answers questions about the player's equipped weapon. The equipped
 * weapon is found through the profile manager's weapon card, whose Data entries name its
 * craft-part cards. The external IDs of those parts feed three things: prefab lookup, the damage
 * string a DamageHandler parses, and the ability damage multiplier. Base-part (jigsaw) cards get
 * two extras: an instancing hook that reads an owned count, and a body-text builder that reports
 * progress toward the next base weapon rarity. LoadData must have filled the base weapon list
 * before GetAbilityWeaponDamageMultiplier iterates it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// Auto-created singleton; this class also reaches itself through
/// MonoSingletonAuto&lt;MetaWeaponManager&gt;.Instance rather than through this.
/// </summary>
public class MetaWeaponManager : MonoSingletonAuto<MetaWeaponManager>
{
    /// <summary>
    /// Assigned only inside the LoadData callbacks, so each list stays null until its file has been
    /// delivered and parsed.
    /// </summary>
    private List<WeaponBaseCardDefinition> weaponBaseCardDefs;
    private List<WeaponBasePartCardDefinition> weaponBasePartCardDefs;
    private List<WeaponCraftPartCardDefinition> weaponCraftPartCardDefs;

    /// <summary>
    /// Sends three independent file requests. Each callback parses its JSON array with LitJson,
    /// stores the list in the matching field and registers the definitions under their definition
    /// and card types. Both steps run inside the try, so an exception in either makes that callback
    /// return false. If only the registration threw, the field already holds the parsed list.
    /// </summary>
    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
            "HeistWeaponBaseCards.JSON",
            delegate(String data)
            {
                try
                {
                    weaponBaseCardDefs = LitJson.JsonMapper.ToObject<List<WeaponBaseCardDefinition>>(data);
                    MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions(
                        weaponBaseCardDefs.Cast<CardDefinition>(),
                        typeof(WeaponBaseCardDefinition),
                        typeof(WeaponBaseCard));
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        );

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
            "HeistWeaponBasePartCards.JSON",
            delegate(String data)
            {
                try
                {
                    weaponBasePartCardDefs = LitJson.JsonMapper.ToObject<List<WeaponBasePartCardDefinition>>(data);
                    // Only base-part cards get an instancing hook, which sets each card's owned
                    // amount from its initialiser.
                    MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions(
                        weaponBasePartCardDefs.Cast<CardDefinition>(),
                        typeof(WeaponBasePartCardDefinition),
                        typeof(WeaponBasePartCard),
                        OnWeaponBasePartCardInstanced);

                    // Makes the single-argument GetWeaponBasePartCardBodyText the text source for
                    // every WeaponBasePartCard body.
                    MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardBodyTextMap(
                        typeof(WeaponBasePartCard),
                        GetWeaponBasePartCardBodyText);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        );

        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
            "HeistWeaponCraftPartCards.JSON",
            delegate(String data)
            {
                try
                {
                    weaponCraftPartCardDefs = LitJson.JsonMapper.ToObject<List<WeaponCraftPartCardDefinition>>(data);
                    MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions(
                        weaponCraftPartCardDefs.Cast<CardDefinition>(),
                        typeof(WeaponCraftPartCardDefinition),
                        typeof(WeaponCraftPartCard));
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        );
    }

    /// <summary>
    /// Returns the player's weapon damage relative to the starter loadout of the same weapon type,
    /// passed through MetaConstsManager's remap. The reference is the BASE damage parsed from the
    /// matching base definition's initialCraftParts. The player's value is the BASE damage of the
    /// equipped parts. Example: reference 20 and player 30 give a raw ratio of 1.5, which is then
    /// remapped. Returns 1 when scaling is disabled, when no definition matches the type, or when
    /// the reference is not positive, which also keeps the division from running on zero.
    /// </summary>
    public float GetAbilityWeaponDamageMultiplier()
    {
        if (!MetaConstsManager.metaConsts.abilityWeaponScalingEnabled)
            return 1.0f;

        float basicBaseWeaponDamage = 0.0f;

        foreach (WeaponBaseCardDefinition baseWeaponCardDef in weaponBaseCardDefs)
        {
            // Only the first definition whose type matches is used; the break ends the search
            // there.
            if (baseWeaponCardDef.type == MonoSingletonAuto<MetaWeaponManager>.Instance.PlayerMetaWeaponType())
            {
                string damageString = String.Empty;

                foreach (String initialCraftPart in baseWeaponCardDef.initialCraftParts)
                {
                    WeaponCraftPartCardDefinition partDefCraft = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(initialCraftPart) as WeaponCraftPartCardDefinition;
                    if (partDefCraft != null)
                    {
                        // Part strings are joined with trailing spaces so one DamageHandler parses
                        // the whole loadout in a single pass.
                        damageString += partDefCraft.damageString + " ";
                    }
                }

                DamageHandler bdmg = new DamageHandler();
                bdmg.ParseAttacker(damageString, null);
                basicBaseWeaponDamage = bdmg.GetResolvedDamage("BASE");
                break;
            }
        }

        if (basicBaseWeaponDamage > 0.0f)
        {
            string damageString = String.Empty;

            // With no equipped weapon card this yields the default part list, so the ratio is
            // measured for those parts.
            IEnumerable<int> weaponParts = EnumeratePlayerMetaWeaponPartExternalIDs();

            foreach (int partCardExId in weaponParts)
            {
                WeaponCraftPartCardDefinition partDefCraft = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partCardExId) as WeaponCraftPartCardDefinition;
                if (partDefCraft != null)
                {
                    damageString += partDefCraft.damageString + " ";
                }
            }

            DamageHandler playerBaseDamageHandler = new DamageHandler();
            playerBaseDamageHandler.ParseAttacker(damageString, null);
            float weaponMultiplier = playerBaseDamageHandler.GetResolvedDamage("BASE") / basicBaseWeaponDamage;
            return MetaConstsManager.AbilityWeaponScalingRemap(weaponMultiplier);
        }

        return 1.0f;
    }

    /// <summary>
    /// Instancing hook for base-part cards; it returns the same card after setting its amount from
    /// a string initialiser of the form noted below, for example "SomePart:3" sets 3. A null
    /// initialiser leaves the amount untouched.
    /// </summary>
    private MetaCard OnWeaponBasePartCardInstanced(CardDefinition d, MetaCard c, object initialiser)
    {
        WeaponBasePartCardDefinition partDefinition = d as WeaponBasePartCardDefinition;
        MetaCard partCard = c;

        //	For JIGsaws, initialiser is a string with "<def friendly ID>:<owned count>" 
        String contextIn = (String)initialiser;
        if (contextIn != null)
        {
            String[] nvPair = contextIn.Split(new Char[] { ':' });
            int amount = 0;
            if (nvPair.Length == 2)
            {
                // TryParse leaves amount at 0 on failure, and a string without exactly one colon
                // skips parsing, so in both cases the amount becomes 0.
                Int32.TryParse(nvPair[1], out amount);
            }
            
            partCard.SetWeaponBasePartCardAmount(amount);
        }

        return partCard;
    }

    /// <summary>
    /// Body-text entry registered in LoadData. A card whose value is 0 or less is shown as a
    /// profile view: the count becomes the profile's total jigsaw pieces for the part's weapon
    /// type, and the progress branch of the four-argument overload is used. Otherwise the card's
    /// own value is shown as a plain piece count.
    /// </summary>
    public string GetWeaponBasePartCardBodyText(MetaCard card)
    {
        if (card == null)
            return String.Empty;
        bool isProfile = false;
        int currPieces = card.GetValue();

        //  Specific conditions for showing total owner count as well as total needed
        if (currPieces <= 0)
        {
            WeaponBasePartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBasePartCardDefinition;
            currPieces = MonoSingletonAuto<ProfileManager>.Instance.GetJigsawPiecesForType(cardDef.type);
            isProfile = true;
        }

        return GetWeaponBasePartCardBodyText(card, currPieces, false, isProfile);
    }

    /// <summary>
    /// Builds text from localised templates by replacing placeholder tokens. When profile is false,
    /// currPieces is reported as a part count: the singular template is used for 0 or 1 pieces and
    /// the plural above 1. When profile is true, the profile extension supplies three values: the
    /// piece total for the next base weapon (nextNeeded), the rarity it unlocks (needRarity) and
    /// remainder. One of four texts is then picked in the order below.
    /// </summary>
    public string GetWeaponBasePartCardBodyText(MetaCard card, int currPieces, bool showFull, bool profile = false)
    {
        if (card == null)
            return String.Empty;

        WeaponBasePartCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBasePartCardDefinition;

        if (profile)
        {
            String showText = TextManager.Msg("CBODY_" + cardDef.friendlyID);

            int needRarity;
            int remainder;
            int nextNeeded = ProfileManagerExtensions.GetNeededForNextBaseWeapon(
                MonoSingletonAuto<ProfileManager>.Instance,
                currPieces,
                cardDef.type,
                out needRarity,
                out remainder);

            // A needRarity of 0 shows how many pieces remain, nextNeeded minus currPieces; for
            // example, 10 needed with 4 owned shows 6. Both the split placeholders and the
            // combined one are filled, so either template wording works.
            if (needRarity == 0)
            {
                String remainingText = TextManager.Msg("WEPN_MoreJigsawsWeaponNum")
                    .Replace("<JIGSAWSNEEDEDNUM>", (nextNeeded - currPieces).ToString())
                    .Replace("<JIGSAWSNEEDEDPART>", TextManager.Msg("WEAP_Name_" + cardDef.type));
                remainingText = remainingText.Replace("<JIGSAWSNEEDED>", (nextNeeded - currPieces).ToString() + " " + TextManager.Msg("WEAP_Name_" + cardDef.type));
                return remainingText;
            }

            else if (nextNeeded == 0 && currPieces >= remainder)
            {
                // Chosen when nextNeeded is 0 and currPieces has reached remainder; the text names
                // rarity needRarity together with the weapon type.
                String completeText = TextManager.Msg("CBODY_AllJigsawPieces");
                CardRarity unlocked = (CardRarity)needRarity;
                return completeText.Replace("<RARITY>", TextManager.Msg("RARITY_" + needRarity) + " " + TextManager.Msg("WEAP_Name_" + cardDef.type));
            }

            // Only callers passing showFull get this: owning exactly remainder pieces shows the
            // completed text for the rarity one below needRarity.
            if (showFull && currPieces == remainder)
            {
                String completeText = TextManager.Msg("CBODY_AllJigsawPieces");
                CardRarity unlocked = (CardRarity)(needRarity - 1);
                return completeText.Replace("<RARITY>", TextManager.Msg("RARITY_" + (needRarity - 1)) + " " + TextManager.Msg("WEAP_Name_" + cardDef.type));
            }

            // The value shown is nextNeeded minus the pieces owned beyond remainder. For example,
            // nextNeeded 8, currPieces 13 and remainder 10 give 8 - 3 = 5.
            showText = showText.Replace("<VALUE>", (nextNeeded - (currPieces - remainder)).ToString());
            return showText.Replace("<RARITY>", TextManager.Msg("RARITY_" + needRarity));
        }

        String problemText = (currPieces > 1) ? TextManager.Msg("CBODY_JigsawsParts") : TextManager.Msg("CBODY_JigsawsPart");
        problemText = problemText.Replace("<JIGSAWSNUM>", currPieces.ToString());
        problemText = problemText.Replace("<JIGSAWSPART>", TextManager.Msg("WEAP_Name_" + cardDef.type));

        return problemText;
    }

    /// <summary>
    /// Prefab path of the definition with this friendly ID, or an empty string when no definition
    /// has that ID.
    /// </summary>
    public String WeaponAssetFromFriendlyID(String id)
    {
        CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromFriendlyID(id);
        if (def == null)
            return String.Empty;

        WeaponCraftPartCardDefinition partDefCraft = def as WeaponCraftPartCardDefinition;
        return partDefCraft.prefabPath;
    }

    /// <summary>
    /// Same as WeaponAssetFromFriendlyID, but looked up by external ID.
    /// </summary>
    public String WeaponAssetFromExternalID(int id)
    {
        CardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(id);
        if (def == null)
            return String.Empty;

        WeaponCraftPartCardDefinition partDefCraft = def as WeaponCraftPartCardDefinition;
        return partDefCraft.prefabPath;
    }

    /// <summary>
    /// Case-sensitive mapping of the four weapon type names to fixed IDs; any other string gives
    /// -1.
    /// </summary>
    public int CraftWeaponDBidFromType(String type)
    {
        switch (type)
        {
            case ("Automatic"):
                return 1103;
            case ("Pistol"):
                return 1100;
            case ("Rifle"):
                return 1101;
            case ("Shotgun"):
                return 1102;

            default:
                return -1;
        }
    }

    /// <summary>
    /// Same four names as CraftWeaponDBidFromType but mapped to a separate ID set; any other string
    /// gives -1.
    /// </summary>
    public int CraftWeaponBaseIDFromType(String type)
    {
        switch (type)
        {
            case ("Automatic"):
                return 3002;
            case ("Pistol"):
                return 3000;
            case ("Rifle"):
                return 3003;
            case ("Shotgun"):
                return 3001;

            default:
                return -1;
        }
    }

    /// <summary>
    /// Friendly IDs of every registered craft-part definition whose weapon type and part type both
    /// match exactly, in the definition manager's order; the list is empty when nothing matches.
    /// </summary>
    public IList<String> EnumerateWeaponPartFriendlyIDs(
        String weaponType,
        String weaponPartType)
    {
        List<string> partFriendlyIDs = new List<string>();
        IEnumerable<WeaponCraftPartCardDefinition> craftParts = MonoSingletonAuto<CardDefinitionManager>.Instance.
            CardDefinitions(typeof(WeaponCraftPartCardDefinition)).Cast<WeaponCraftPartCardDefinition>();

        partFriendlyIDs.AddRange(
            craftParts.Where(x => x.type == weaponType && x.partType == weaponPartType).
            Select(x => x.friendlyID));

        return partFriendlyIDs;
    }

    /// <summary>
    /// Gathers the parts for each CraftWeaponPartTypes name in enum order, so a part whose partType
    /// is not an enum name is never returned.
    /// </summary>
    public IList<String> EnumerateWeaponPartFriendlyIDs(
        String weaponType)
    {
        List<string> partFriendlyIDs = new List<string>();

        foreach (String part in EnumHelper.EnumNames(typeof(CraftWeaponPartTypes)))
        {
            partFriendlyIDs.AddRange(EnumerateWeaponPartFriendlyIDs(weaponType, part));
        }

        return partFriendlyIDs;
    }

    public String CraftWeaponName(String weaponType)
    {
        return TextManager.Msg("WEAP_Name_" + weaponType);
    }

    /// <summary>
    /// Resolves each metaID string in the equipped weapon card's Data to a card and returns those
    /// cards' external IDs in Data order, skipping strings that find no card. With no equipped
    /// card, four fixed IDs are returned instead.
    /// </summary>
    public IEnumerable<int> EnumeratePlayerMetaWeaponPartExternalIDs()
    {
        List<int> extIds = new List<int>();

        MetaID meta = MonoSingletonAuto<ProfileManager>.Instance.GetWeapon();
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(meta);

        if (card != null)
        {
            foreach (String partMetaId in card.Data)
            {
                MetaCard partCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard((MetaID)partMetaId);
                if (partCard != null)
                {
                    extIds.Add(partCard.ExternalID);
                }
            }
        }
        else
        {
            //Just default to pistol
            extIds.Add(6120);
            extIds.Add(6130);
            extIds.Add(6140);
            extIds.Add(6150);
        }

        return extIds;
    }

    /// <summary>
    /// Returns "Unknown" when there is no equipped card or its definition is not a base weapon
    /// definition; GetAbilityWeaponDamageMultiplier then finds no match and returns 1.
    /// </summary>
    public String PlayerMetaWeaponType()
    {
        MetaID meta = MonoSingletonAuto<ProfileManager>.Instance.GetWeapon();
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(meta);

        if (card != null)
        {
            WeaponBaseCardDefinition partDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(card.externalID) as WeaponBaseCardDefinition;
            if (partDef != null)
            {
                return partDef.type;
            }
        }
        return "Unknown";
    }

    /// <summary>
    /// Prefab paths in equipped-part order, skipping IDs that do not resolve to craft-part
    /// definitions.
    /// </summary>
    public IEnumerable<String> EnumeratePlayerMetaWeaponAssets()
    {
        List<String> assets = new List<String>();
        IEnumerable<int> extIds = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponPartExternalIDs();

        foreach (int partCardExId in extIds)
        {
            WeaponCraftPartCardDefinition partDefCraft = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partCardExId) as WeaponCraftPartCardDefinition;
            if (partDefCraft != null)
            {
                assets.Add(partDefCraft.prefabPath);
            }
        }

        return assets;
    }

    /// <summary>
    /// Builds the player's damage handler for a projectile and attaches it. The equipped parts'
    /// non-empty damage strings are joined, and a BASE bonus from the profile's attack attribute is
    /// appended. The ability manager may then rewrite the string. The result is stored as the
    /// projectile's normal-ammo string and parsed against its weapon database entry. The handler is
    /// assigned to the projectile before the ability manager sees the projectile.
    /// </summary>
    public DamageHandler SetupPlayerWeaponDamageHandler(WeaponProjectile wproj)
    {
        IEnumerable<int> extIds = MonoSingletonAuto<MetaWeaponManager>.Instance.EnumeratePlayerMetaWeaponPartExternalIDs();
        string damageString = String.Empty;

        foreach (int partCardExId in extIds)
        {
            WeaponCraftPartCardDefinition partDefCraft = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(partCardExId) as WeaponCraftPartCardDefinition;
            if (partDefCraft != null && partDefCraft.damageString != String.Empty)
            {
                damageString += " " + partDefCraft.damageString;
            }
        }

        float baseDamageRemapped = MonoSingletonAuto<ProfileManager>.Instance.AttributeAttackRemapValue();
        // The bonus is scaled by 10 divided by bullets per second; for example, 30 on a weapon
        // firing 20 per second becomes 15. Scaling is skipped when there is no weapon entry or its
        // rate is not positive, which avoids dividing by zero.
        if (wproj.WeaponDBInstance != null && wproj.WeaponDBInstance.bulletsPerSecond > 0.0f)
        {
            //  Normalises damage to the DPS of the pistol, so mags are of equal time value
            baseDamageRemapped *=  (10.0f / wproj.WeaponDBInstance.bulletsPerSecond);
        }
        if (baseDamageRemapped > 0.0f)
        {
            // The bonus is truncated to an int and appended as a BASE term only when positive; for
            // example, 15.7 becomes " BASE#+15".
            damageString += string.Format(" BASE#+{0}", (int)baseDamageRemapped);
        }

        DamageHandler damageHandler = new DamageHandler();
        wproj.attackDamageHandler = damageHandler;

        //  Override damage string with an upgraded bonus string, if available
        damageString = MonoSingletonAuto<MetaAbilityManager>.Instance.ModifyPlayerDamageString(damageString, wproj);

        wproj.normalAmmoDamageString = damageString;
        // Records normal ammo as the current projectile type, matching the normal-ammo string just
        // stored.
        wproj.prevProjectileType = WeaponDatabase.AmmoType.Normal;

        damageHandler.ParseAttacker(damageString, wproj.WeaponDBInstance);
        damageHandler.ParseConditionStrings();

        return damageHandler;
    }
}
