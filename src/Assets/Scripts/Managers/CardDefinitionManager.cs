using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class CardDefinitionManager : MonoSingletonAuto<CardDefinitionManager>
{
	public enum CardGFXType
	{
		Small,
		Large,
		MapIcon,
		BuildingBanner,
		BuildingThumbnail,
		MapModel,
		CharHead,
		SpinForCashUI,
		HUD,
	}

	// One entry of HeistCardTypes.JSON: the external ID range the server gives a card type.
	public class CardTypeRange
	{
		public string cardType;
		public int baseExternalID;
		public int lastExternalID;
	}

	private const string interfacePath = "Assets/Interface/MetaGame_Heist/";

	private List<CardTypeRange> cardTypeRanges = new List<CardTypeRange>();
	private Dictionary<int, CardDefinition> externalIDToDefinition = new Dictionary<int, CardDefinition>();
	private Dictionary<string, CardDefinition> friendlyIDToDefinition = new Dictionary<string, CardDefinition>();
	private Dictionary<Type, List<CardDefinition>> definitionsByType = new Dictionary<Type, List<CardDefinition>>();
	private Dictionary<Type, Type> definitionTypeToCardType = new Dictionary<Type, Type>();
	private Dictionary<Type, Func<CardDefinition, MetaCard, object, MetaCard>> instanceDelegates = new Dictionary<Type, Func<CardDefinition, MetaCard, object, MetaCard>>();
	private Dictionary<Type, Func<MetaCard, string>> titleTextMaps = new Dictionary<Type, Func<MetaCard, string>>();
	private Dictionary<Type, Func<MetaCard, string>> bodyTextMaps = new Dictionary<Type, Func<MetaCard, string>>();
	private Dictionary<Type, Func<MetaCard, MetaCard, bool>> filterPredicates = new Dictionary<Type, Func<MetaCard, MetaCard, bool>>();

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistCardTypes.JSON", delegate(string data)
		{
			try
			{
				List<CardTypeRange> ranges = JsonMapper.ToObject<List<CardTypeRange>>(data);
				foreach (CardTypeRange range in ranges)
				{
					if (CardTypeFromName(range.cardType) == null)
					{
						return false;
					}
				}
				cardTypeRanges = ranges;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		});
	}

	#region Registration
	public void RegisterCardDefinitions(IEnumerable<CardDefinition> definitions, Type definitionType, Type cardType, Func<CardDefinition, MetaCard, object, MetaCard> onCardInstanced = null)
	{
		List<CardDefinition> previous;
		if (definitionsByType.TryGetValue(definitionType, out previous))
		{
			foreach (CardDefinition def in previous)
			{
				externalIDToDefinition.Remove(def.externalID);
				if (def.friendlyID != null)
				{
					friendlyIDToDefinition.Remove(def.friendlyID);
				}
			}
		}

		List<CardDefinition> list = definitions.ToList();
		foreach (CardDefinition def in list)
		{
			externalIDToDefinition[def.externalID] = def;
			if (def.friendlyID != null)
			{
				friendlyIDToDefinition[def.friendlyID] = def;
			}
		}
		definitionsByType[definitionType] = list;
		definitionTypeToCardType[definitionType] = cardType;
		instanceDelegates[definitionType] = onCardInstanced;
	}

	public void RegisterCardTitleTextMap(Type cardType, Func<MetaCard, string> titleText)
	{
		titleTextMaps[cardType] = titleText;
	}

	public void RegisterCardBodyTextMap(Type cardType, Func<MetaCard, string> bodyText)
	{
		bodyTextMaps[cardType] = bodyText;
	}

	public void RegisterCardFilterPredicate(Type cardType, Func<MetaCard, MetaCard, bool> predicate)
	{
		filterPredicates[cardType] = predicate;
	}
	#endregion

	#region Definitions
	public CardDefinition CardDefinitionFromExternalID(int externalID)
	{
		CardDefinition def;
		externalIDToDefinition.TryGetValue(externalID, out def);
		return def;
	}

	public T CardDefinitionFromExternalID<T>(int externalID) where T : CardDefinition
	{
		return CardDefinitionFromExternalID(externalID) as T;
	}

	public CardDefinition CardDefinitionFromFriendlyID(string friendlyID)
	{
		CardDefinition def;
		if (friendlyID == null)
		{
			return null;
		}
		friendlyIDToDefinition.TryGetValue(BaseFriendlyID(friendlyID), out def);
		return def;
	}

	public T CardDefinitionFromFriendlyID<T>(string friendlyID) where T : CardDefinition
	{
		return CardDefinitionFromFriendlyID(friendlyID) as T;
	}

	public List<T> CardDefinitionsFromExternalID<T>(IEnumerable<int> externalIDs) where T : CardDefinition
	{
		List<T> defs = new List<T>();
		foreach (int externalID in externalIDs)
		{
			T def = CardDefinitionFromExternalID<T>(externalID);
			if (def != null)
			{
				defs.Add(def);
			}
		}
		return defs;
	}

	public IEnumerable<CardDefinition> CardDefinitions(Type definitionType)
	{
		List<CardDefinition> defs;
		if (definitionType != null && definitionsByType.TryGetValue(definitionType, out defs))
		{
			return defs;
		}
		return new List<CardDefinition>();
	}

	public IEnumerable<T> CardDefinitions<T>() where T : CardDefinition
	{
		return CardDefinitions(typeof(T)).Cast<T>();
	}

	public string CardDefinitionRarity(string friendlyID)
	{
		CardDefinition def = CardDefinitionFromFriendlyID(friendlyID);
		return def == null ? string.Empty : def.rarity;
	}

	public string CardDefinitionRarity(int externalID)
	{
		CardDefinition def = CardDefinitionFromExternalID(externalID);
		return def == null ? string.Empty : def.rarity;
	}
	#endregion

	#region IDs and types
	public int FriendlyIDToExternalID(string friendlyID)
	{
		CardDefinition def = CardDefinitionFromFriendlyID(friendlyID);
		return def == null ? -1 : def.externalID;
	}

	public string ExternalIDToFriendlyID(int externalID)
	{
		CardDefinition def = CardDefinitionFromExternalID(externalID);
		return def == null ? string.Empty : def.friendlyID;
	}

	public string InternalIDToFriendlyID(MetaID internalID)
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
		return card == null ? string.Empty : ExternalIDToFriendlyID(card.ExternalID);
	}

	public Type CardTypeFromDefinitionType(Type definitionType)
	{
		Type cardType;
		if (definitionType != null && definitionTypeToCardType.TryGetValue(definitionType, out cardType))
		{
			return cardType;
		}
		return null;
	}

	public Type CardTypeFromExternalID(int externalID)
	{
		CardDefinition def = CardDefinitionFromExternalID(externalID);
		if (def != null)
		{
			return CardTypeFromDefinitionType(def.GetType());
		}
		foreach (CardTypeRange range in cardTypeRanges)
		{
			if (externalID >= range.baseExternalID && externalID <= range.lastExternalID)
			{
				return CardTypeFromName(range.cardType);
			}
		}
		return null;
	}

	public int CardTypeToBaseExternalID(Type cardType)
	{
		foreach (CardTypeRange range in cardTypeRanges)
		{
			if (CardTypeFromName(range.cardType) == cardType)
			{
				return range.baseExternalID;
			}
		}

		int baseID = -1;
		foreach (KeyValuePair<Type, Type> entry in definitionTypeToCardType)
		{
			if (entry.Value != cardType)
			{
				continue;
			}
			foreach (CardDefinition def in definitionsByType[entry.Key])
			{
				if (baseID == -1 || def.externalID < baseID)
				{
					baseID = def.externalID;
				}
			}
		}
		return baseID;
	}

	public bool isJigsawCard(string friendlyID)
	{
		return CardTypeFromExternalID(FriendlyIDToExternalID(friendlyID)) == typeof(WeaponBasePartCard);
	}
	#endregion

	#region Card instancing
	// A card of the definition with no server identity and no initial values.
	public MetaCard DummyCardFromFriendlyID(string friendlyID)
	{
		CardDefinition def = CardDefinitionFromFriendlyID(friendlyID);
		if (def == null)
		{
			return null;
		}
		MetaCard card = new MetaCard();
		card.InternalID = (MetaID)string.Empty;
		card.ExternalID = def.externalID;
		card.Data = new MetaCard.DataList();
		return card;
	}

	// A card of the definition initialised from the friendly ID ("friendlyID:value") by the delegate its manager registered.
	public MetaCard InstanceCardFromFriendlyID(string friendlyID)
	{
		MetaCard card = DummyCardFromFriendlyID(friendlyID);
		if (card == null)
		{
			return null;
		}
		Func<CardDefinition, MetaCard, object, MetaCard> onCardInstanced;
		CardDefinition def = CardDefinitionFromExternalID(card.ExternalID);
		if (instanceDelegates.TryGetValue(def.GetType(), out onCardInstanced) && onCardInstanced != null)
		{
			card = onCardInstanced(def, card, friendlyID);
		}
		return card;
	}
	#endregion

	#region Text
	public string CardTitleText(MetaCard card)
	{
		Func<MetaCard, string> titleText;
		Type cardType = card.CardType();
		if (cardType != null && titleTextMaps.TryGetValue(cardType, out titleText))
		{
			return titleText(card);
		}
		return TextManager.Msg("CTITLE_" + ExternalIDToFriendlyID(card.ExternalID));
	}

	public string CardTitleText(string friendlyID)
	{
		MetaCard card = InstanceCardFromFriendlyID(friendlyID);
		if (card == null)
		{
			return TextManager.Msg("CTITLE_" + BaseFriendlyID(friendlyID));
		}
		return CardTitleText(card);
	}

	public string CardBodyText(MetaCard card)
	{
		Func<MetaCard, string> bodyText;
		Type cardType = card.CardType();
		if (cardType != null && bodyTextMaps.TryGetValue(cardType, out bodyText))
		{
			return bodyText(card);
		}
		return TextManager.Msg("CBODY_" + ExternalIDToFriendlyID(card.ExternalID));
	}

	public string CardBodyText(string friendlyID)
	{
		MetaCard card = InstanceCardFromFriendlyID(friendlyID);
		if (card == null)
		{
			return TextManager.Msg("CBODY_" + BaseFriendlyID(friendlyID));
		}
		return CardBodyText(card);
	}
	#endregion

	#region Card graphics
	// Material of a card graphic: Assets/Interface/MetaGame_Heist/<folder>/Materials/1/MET_<name>.mat, named after the icon when one is given.
	public string RequestCardImageMaterialPath(string friendlyID, CardGFXType gfxType, string icon = "")
	{
		string name = string.IsNullOrEmpty(icon) ? BaseFriendlyID(friendlyID) : icon;
		if (string.IsNullOrEmpty(name))
		{
			return string.Empty;
		}
		return interfacePath + GFXFolder(gfxType) + "/Materials/1/MET_" + name + ".mat";
	}

	public string RequestCardImageTexturePath(string friendlyID, CardGFXType gfxType)
	{
		string name = BaseFriendlyID(friendlyID);
		if (string.IsNullOrEmpty(name))
		{
			return string.Empty;
		}
		return interfacePath + GFXFolder(gfxType) + "/Textures/1/TEX_" + name + ".png";
	}

	private static string GFXFolder(CardGFXType gfxType)
	{
		switch (gfxType)
		{
		case CardGFXType.Small: return "CardsSmall";
		case CardGFXType.Large: return "CardsLarge";
		case CardGFXType.MapIcon: return "MapIcons";
		case CardGFXType.BuildingBanner: return "BuildingBanners";
		case CardGFXType.BuildingThumbnail: return "BuildingThumbnails";
		case CardGFXType.MapModel: return "MapModels";
		case CardGFXType.CharHead: return "ProfilePortraits";
		case CardGFXType.SpinForCashUI: return "SpinForCashUI";
		default: return "HUD";
		}
	}
	#endregion

	// Friendly IDs in rewards and criteria carry a value after a colon ("commodityCash:500").
	private static string BaseFriendlyID(string friendlyID)
	{
		if (friendlyID == null)
		{
			return string.Empty;
		}
		int colon = friendlyID.IndexOf(':');
		return colon < 0 ? friendlyID : friendlyID.Substring(0, colon);
	}

	private static Type CardTypeFromName(string cardTypeName)
	{
		Type type = typeof(CardDefinitionManager).Assembly.GetType(cardTypeName ?? string.Empty);
		return type != null && typeof(CardTypeBase).IsAssignableFrom(type) ? type : null;
	}
}
