using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Resolves damage from damage strings. A string is a list of space-separated tokens:
//   NAME=v     a value (attacker: damage of type NAME, e.g. BASE=100 EXPLOSIVE=250; or a stat: rof, reload, clip, sound, ammotype ...)
//   NAME#+v    a flat change of NAME (NAME#-v lowers it; on a receiver, BASE#-20 is 20 armour off every BASE hit)
//   NAME%v     NAME scaled to v percent (on a receiver, BASE%50 takes half of the BASE damage)
//   name_ON    a flag (explosive_ON, vehicle_ON, armour_ON, headshot_ON ...); a NAME%v of the other side whose name is a flag applies too
// Damage types are the upper-case names. An attacker's conditions (AddCondition) add their tokens while they hold (UpdateConditions).
[Serializable]
public class DamageHandler
{
	public enum ConditionComparison
	{
		None,
		GreatherThan,
		LessThan,
		Equals,
		Modulus,
	}

	public enum ConditionType
	{
		None,
		Shot,
		HP,
	}

	sealed class Modifiers
	{
		public readonly Dictionary<string, float> values = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, float> flats = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, float> percents = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
		public readonly HashSet<string> flags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public void Clear()
		{
			values.Clear();
			flats.Clear();
			percents.Clear();
			flags.Clear();
		}

		public void Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			foreach (string token in text.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
			{
				ParseToken(token);
			}
		}

		void ParseToken(string token)
		{
			if (token.EndsWith("_ON", StringComparison.OrdinalIgnoreCase))
			{
				flags.Add(token.Substring(0, token.Length - 3));
				return;
			}
			int index = token.IndexOfAny(new char[] { '=', '#', '%' });
			if (index <= 0)
			{
				return;
			}
			string name = token.Substring(0, index);
			char kind = token[index];
			string number = token.Substring(index + 1).TrimStart('%', '=');
			float value;
			if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return;
			}
			if (kind == '=')
			{
				values[name] = value;
			}
			else if (kind == '#')
			{
				flats[name] = Get(flats, name, 0.0f) + value;
			}
			else
			{
				percents[name] = Get(percents, name, 100.0f) * value / 100.0f;
			}
		}
	}

	sealed class Condition
	{
		public ConditionType type;
		public ConditionComparison comparison;
		public float value;
		public string amount;
		public int externalID;
		public Modifiers modifiers;
	}

	public string damageString = string.Empty;
	public string hudDamageDisplayString = string.Empty;
	public HitInfo.DamageType damageType = HitInfo.DamageType.Normal;
	public float score = -1.0f;
	public int raycastSelectWeight;
	public bool criticalHit;
	public bool hasArmour;

	readonly Modifiers modifiers = new Modifiers();
	readonly Modifiers conditionModifiers = new Modifiers();
	readonly List<Condition> conditions = new List<Condition>();
	readonly Dictionary<string, List<int>> externalIDs = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
	WeaponDatabase.WeaponDBItem weaponItem;

	static float Get(Dictionary<string, float> map, string name, float fallback)
	{
		float value;
		return map.TryGetValue(name, out value) ? value : fallback;
	}

	// The attacker side: what a weapon (or splash) deals. The weapon's database entry gives the stats the string does not set.
	public void ParseAttacker(string attackString, WeaponDatabase.WeaponDBItem weapon)
	{
		damageString = attackString ?? string.Empty;
		weaponItem = weapon;
		modifiers.Clear();
		modifiers.Parse(damageString);
	}

	// The receiver side: what a character, part or armour takes. An empty string parses the handler's own damageString.
	public void ParseReceiver(string receiveString)
	{
		if (!string.IsNullOrEmpty(receiveString))
		{
			damageString = receiveString;
		}
		modifiers.Clear();
		modifiers.Parse(damageString);
		hasArmour = modifiers.flags.Contains("armour");
		if (modifiers.flags.Contains("headshot"))
		{
			damageType = HitInfo.DamageType.HeadShot;
		}
		if (modifiers.values.ContainsKey("score"))
		{
			score = modifiers.values["score"];
		}
		if (modifiers.values.ContainsKey("select"))
		{
			raycastSelectWeight = (int)modifiers.values["select"];
		}
	}

	public void AddCondition(ConditionType type, ConditionComparison comparison, float value, string amount, int externalID)
	{
		conditions.Add(new Condition { type = type, comparison = comparison, value = value, amount = amount ?? string.Empty, externalID = externalID });
	}

	// Parses the tokens of the conditions added so far (they take effect once UpdateConditions finds them holding).
	public void ParseConditionStrings()
	{
		foreach (Condition condition in conditions)
		{
			condition.modifiers = new Modifiers();
			condition.modifiers.Parse(condition.amount);
		}
		conditionModifiers.Clear();
	}

	// Called for each shot with its number: the conditions that hold now add their tokens to the attack.
	public void UpdateConditions(int shotNumber)
	{
		conditionModifiers.Clear();
		foreach (Condition condition in conditions)
		{
			if (condition.modifiers == null)
			{
				continue;
			}
			float current = condition.type == ConditionType.HP ? EnemyManager.GetMainPlayerHealthPercent() : shotNumber;
			if (!Holds(condition.comparison, current, condition.value))
			{
				continue;
			}
			foreach (KeyValuePair<string, float> pair in condition.modifiers.values)
			{
				conditionModifiers.values[pair.Key] = pair.Value;
			}
			foreach (KeyValuePair<string, float> pair in condition.modifiers.flats)
			{
				conditionModifiers.flats[pair.Key] = Get(conditionModifiers.flats, pair.Key, 0.0f) + pair.Value;
			}
			foreach (KeyValuePair<string, float> pair in condition.modifiers.percents)
			{
				conditionModifiers.percents[pair.Key] = Get(conditionModifiers.percents, pair.Key, 100.0f) * pair.Value / 100.0f;
				AddDamageToExternalID(pair.Key, condition.externalID, false);
			}
			conditionModifiers.flags.UnionWith(condition.modifiers.flags);
		}
	}

	static bool Holds(ConditionComparison comparison, float current, float value)
	{
		switch (comparison)
		{
			case ConditionComparison.GreatherThan:
				return current > value;
			case ConditionComparison.LessThan:
				return current < value;
			case ConditionComparison.Equals:
				return Mathf.Approximately(current, value);
			case ConditionComparison.Modulus:
				return value > 0.0f && Mathf.Approximately(current % value, 0.0f);
		}
		return false;
	}

	// Remembers that an ability card (externalID) adds to the named damage: the card flashes when that damage is dealt.
	public void AddDamageToExternalID(string damage, int externalID, bool flashNow)
	{
		List<int> ids;
		if (!externalIDs.TryGetValue(damage, out ids))
		{
			ids = new List<int>();
			externalIDs[damage] = ids;
		}
		if (!ids.Contains(externalID))
		{
			ids.Add(externalID);
		}
		if (flashNow)
		{
			MetaAbilityManager.Instance.FlashCard(externalID);
		}
	}

	void FlashCardsOf(string damage)
	{
		List<int> ids;
		if (externalIDs.TryGetValue(damage, out ids))
		{
			foreach (int id in ids)
			{
				MetaAbilityManager.Instance.FlashCard(id);
			}
		}
	}

	bool HasFlag(string flag)
	{
		return modifiers.flags.Contains(flag) || conditionModifiers.flags.Contains(flag);
	}

	float BaseValue(string name)
	{
		float value;
		if (conditionModifiers.values.TryGetValue(name, out value) || modifiers.values.TryGetValue(name, out value))
		{
			return value;
		}
		if (weaponItem != null)
		{
			switch (name.ToLowerInvariant())
			{
				case "base":
					return weaponItem.bulletAttack;
				case "rof":
					return weaponItem.bulletsPerSecond;
				case "reload":
					return weaponItem.reloadTime;
				case "clip":
					return weaponItem.clipCapacity;
			}
		}
		return 0.0f;
	}

	float Percent(string name)
	{
		return Get(modifiers.percents, name, 100.0f) * Get(conditionModifiers.percents, name, 100.0f) / 100.0f;
	}

	float Flat(string name)
	{
		return Get(modifiers.flats, name, 0.0f) + Get(conditionModifiers.flats, name, 0.0f);
	}

	// A value or stat with this handler's changes applied (0 when the string and the weapon have none).
	public float GetResolvedDamage(string name)
	{
		float value = BaseValue(name);
		if (value == 0.0f && Flat(name) == 0.0f)
		{
			return 0.0f;
		}
		return (value + Flat(name)) * Percent(name) / 100.0f;
	}

	// The damage of one hit before any receiver: the sum of the damage types.
	public float GetBaseDamage()
	{
		float total = 0.0f;
		foreach (string type in DamageTypes())
		{
			total += Mathf.Max(0.0f, GetResolvedDamage(type));
		}
		return total;
	}

	List<string> DamageTypes()
	{
		List<string> types = new List<string>();
		foreach (string name in modifiers.values.Keys)
		{
			if (IsDamageType(name))
			{
				types.Add(name);
			}
		}
		foreach (string name in conditionModifiers.values.Keys)
		{
			if (IsDamageType(name) && !types.Contains(name))
			{
				types.Add(name);
			}
		}
		if (types.Count == 0 && weaponItem != null)
		{
			types.Add("BASE");
		}
		return types;
	}

	static bool IsDamageType(string name)
	{
		foreach (char c in name)
		{
			if (char.IsLower(c))
			{
				return false;
			}
		}
		return true;
	}

	// The damage this attacker deals to the receiver: each damage type scaled and cut by the receiver's changes for it,
	// by the receiver's changes for the attacker's flags and by the attacker's changes for the receiver's flags;
	// a critical hit (attacker's crit%chance, critdmg%scale, default 200) multiplies it.
	public float ApplyToReceiver(DamageHandler receiver)
	{
		receiver.criticalHit = false;
		float total = 0.0f;
		foreach (string type in DamageTypes())
		{
			float amount = GetResolvedDamage(type);
			if (amount <= 0.0f)
			{
				continue;
			}
			amount = amount * receiver.Percent(type) / 100.0f + receiver.Flat(type);
			foreach (string flag in modifiers.flags)
			{
				amount = amount * receiver.Percent(flag) / 100.0f;
			}
			foreach (string flag in conditionModifiers.flags)
			{
				amount = amount * receiver.Percent(flag) / 100.0f;
			}
			foreach (string flag in receiver.modifiers.flags)
			{
				amount = amount * Percent(flag) / 100.0f;
			}
			amount = Mathf.Max(0.0f, amount);
			if (amount > 0.0f)
			{
				FlashCardsOf(type);
				receiver.FlashCardsOf(type);
			}
			total += amount;
		}

		bool canCrit = modifiers.percents.ContainsKey("crit") || conditionModifiers.percents.ContainsKey("crit");
		if (canCrit && total > 0.0f && UnityEngine.Random.Range(0.0f, 100.0f) < Percent("crit"))
		{
			receiver.criticalHit = true;
			bool hasScale = modifiers.percents.ContainsKey("critdmg") || conditionModifiers.percents.ContainsKey("critdmg");
			total *= (hasScale ? Percent("critdmg") : 200.0f) / 100.0f;
		}

		hudDamageDisplayString = total > 0.0f ? Mathf.RoundToInt(total).ToString() : string.Empty;
		return total;
	}

	// Readable lines for the tokens of a damage string (weapon part descriptions).
	public static List<string> DamageStringToFriendlyString(string text)
	{
		List<string> lines = new List<string>();
		Modifiers parsed = new Modifiers();
		parsed.Parse(text);
		foreach (KeyValuePair<string, float> pair in parsed.values)
		{
			lines.Add(FriendlyName(pair.Key) + " " + pair.Value.ToString("0.##", CultureInfo.InvariantCulture));
		}
		foreach (KeyValuePair<string, float> pair in parsed.flats)
		{
			lines.Add(FriendlyName(pair.Key) + " " + (pair.Value >= 0.0f ? "+" : "") + pair.Value.ToString("0.##", CultureInfo.InvariantCulture));
		}
		foreach (KeyValuePair<string, float> pair in parsed.percents)
		{
			float change = pair.Value - 100.0f;
			lines.Add(FriendlyName(pair.Key) + " " + (change >= 0.0f ? "+" : "") + change.ToString("0.##", CultureInfo.InvariantCulture) + "%");
		}
		return lines;
	}

	static string FriendlyName(string name)
	{
		switch (name.ToLowerInvariant())
		{
			case "base":
				return "Damage";
			case "explosive":
				return "Explosive damage";
			case "rof":
				return "Rate of fire";
			case "reload":
				return "Reload time";
			case "clip":
				return "Clip size";
		}
		return name;
	}
}
