/*
 * Builds an enemy's stats from a pipe-separated definition string, using ItemCard's regex
 * extractors. It then looks up the enemy definition by archetype name to get weapon IDs and the
 * damage-receive string. Buff cards use the same parser, but their name comes from a deck field,
 * and they scale the stats of cards whose defDeck matches.
 */
using UnityEngine;
public class EnemyCard : ItemCard
{
    public string name;
    public float aggression;
    public int weaponID;
    public int secondaryWeaponID;
    public int characterMask;
    public float DPSMin;
    public float DPSMax;
    public float HPMin;
    public float HPMax;
    public float armour;
    public string equipment;
    private string attributeString = string.Empty;
    private string rxHealth = "\\|H:([^\\|]+)";
    private string rxAggression = "\\|AGG:([^\\|]+)";
    private string rxDPS = "\\|DPS:([^\\|]+)";
    private string rxDPS2 = "\\|DPS2:([^\\|]+)";
    private string rxArmour = "\\|ARM:([^\\|]+)";
    private string rxArchetype = "enemy:([^\\|]+)";
    private string rxFrequency = "\\|FRQ:([^\\|]+)";
    private string rxEquipment = "\\|EQP:([^\\|]+)";
    public string damageReceiveString;
    private string rxDamageString = "\\|DMG:([^\\|]+)";
    public string damageWeaponString;
    private string rxAIType = "\\|AI:([^\\|]+)";
    public string aiType;
    private string rxAIMod = "\\|AIMOD:([^\\|]+)";
    public string aiModifier;
    public string defDeck;
    private string rxDefDeck = "\\|DFDK:([^\\|]+)";
    public EnemyCard()
    {
    }
    /// <summary>
    /// Keeps the raw string so the archetype-copy constructor can parse it again. Attributes must
    /// be built first because the definition lookup uses the parsed name.
    /// </summary>
    public EnemyCard(string enemyDef)
    {
        attributeString = enemyDef;
        BuildAttributes(enemyDef);
        BuildDefinition(name);
    }
    /// <summary>
    /// Parses the source card's stored string again, then swaps in the given archetype name before
    /// looking up weapons and damage data.
    /// </summary>
    public EnemyCard(EnemyCard src, string archetypeDef)
    {
        BuildAttributes(src.attributeString);
        name = archetypeDef;
        BuildDefinition(name);
    }
    protected void BuildAttributes(string enemyDef)
    {
        characterMask = 0;
        name = ExtractString(enemyDef, rxArchetype);
        aggression = ExtractInt(enemyDef, rxAggression);
        // Frequency is stored as a percentage, so FRQ:0.25 becomes 25.
        frequency = ExtractFloat(enemyDef, rxFrequency) * 100f;
        DPSMin = ExtractFloat(enemyDef, rxDPS);
        HPMin = ExtractFloat(enemyDef, rxHealth);
        armour = ExtractFloat(enemyDef, rxArmour);
        equipment = ExtractString(enemyDef, rxEquipment);
        damageWeaponString = ExtractString(enemyDef, rxDamageString);

        // HP has a single value, so the maximum copies the minimum. A missing or non-positive DPS2
        // also makes the DPS range a single value.
        HPMax = HPMin;
        DPSMax = ExtractFloat(enemyDef, rxDPS2);
        if (DPSMax <= 0)
        {
            DPSMax = DPSMin;
        }
        aiType = ExtractString(enemyDef, rxAIType);
        aiModifier = ExtractString(enemyDef, rxAIMod);
        defDeck = ExtractString(enemyDef, rxDefDeck);
    }
    /// <summary>
    /// Takes the first two weapon IDs from the definition as primary and secondary. Any that are
    /// missing stay 0.
    /// </summary>
    private void BuildDefinition(string defName)
    {
        EnemyDefinition eDef = EnemyManager.Instance.EnemyDefinition(defName);
        weaponID = 0;
        secondaryWeaponID = 0;
        if (eDef.weaponExternalID != null)
        {
            if (eDef.weaponExternalID.Length > 1)
            {
                secondaryWeaponID = eDef.weaponExternalID[1];
            }
            if (eDef.weaponExternalID.Length > 0)
            {
                weaponID = eDef.weaponExternalID[0];
            }
        }
        damageReceiveString = eDef.damageReceiveString;
    }

    /// <summary>
    /// Applies only when the buff card's deck name equals this card's defDeck, and then scales
    /// frequency, HP, armour and DPS.
    /// </summary>
    public void TryApplyBuffCard(EnemyBuffCard buffCard)
    {
        if(buffCard.name != defDeck)
        {
            return;
        }
        // apply the buff
        frequency = ApplyBuff(frequency, buffCard.frequency);
        HPMin = ApplyBuff(HPMin, buffCard.HPMin);
        HPMax = ApplyBuff(HPMax, buffCard.HPMax);
        armour = ApplyBuff(armour, buffCard.armour);
        DPSMin = ApplyBuff(DPSMin, buffCard.DPSMin);
        DPSMax = ApplyBuff(DPSMax, buffCard.DPSMax);
    }

    private float ApplyBuff(float src, float buff)
    {
        if(buff == 0)
        {
            return src;
        }
        // Treats the buff as a percentage of the current value: 200 with a buff of 25 becomes 250,
        // and with -50 becomes 100.
        float buffAmount = (buff / 100f) * src;
        return src + buffAmount;
    }
}
// NOTE:: this is a variant of the EnemyCard, but with no name, and a special case for 
//        buff cards - which is a transient definition
public class EnemyBuffCard : EnemyCard
{
    private string rxDeck = "deck:([^\\|]+)";

    /// <summary>
    /// The deck name is read after the attributes and overwrites the name taken from the enemy
    /// field.
    /// </summary>
    public EnemyBuffCard(string enemyDef)
    {
        BuildAttributes(enemyDef);
        name = ExtractString(enemyDef, rxDeck);
    }
}
