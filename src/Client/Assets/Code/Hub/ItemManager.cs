/*
 * Loads four card definition data files through ServerDataManager, parses each with LitJson into
 * its typed list and registers the entries with CardDefinitionManager, together with the
 * definition and card types they map to. Commodity cards also register two callbacks: one sets a
 * new card's amount from its initialiser string, and the other fills placeholders in localized
 * body text. Each data callback catches its own exceptions and reports failure by returning false.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using LitJson;

public class ItemManager : MonoSingletonAuto<ItemManager>
{
	/// <summary>
	/// Parsed definitions per card kind; each list is replaced wholesale when its data file
	/// arrives.
	/// </summary>
	List<GachaCardDefinition>		gachaCardDefs = new List<GachaCardDefinition>();
	List<CommodityCardDefinition>	commodityCardDefs = new List<CommodityCardDefinition>();
	List<PropertyCardDefinition>	propertyCardDefs = new List<PropertyCardDefinition>();
	List<AccessCardDefinition>		accessCardDefs = new List<AccessCardDefinition>();	

	/// ///////////////////////////////
	/// MonoBehaviour Functions
	/// ///////////////////////////////

	public void Awake() {}

	/// ///////////////////////////////
	/// Public Functions
	/// ///////////////////////////////

    public void LoadData()
    {
		// The callback returns false when parsing or registration throws, and true otherwise; the
		// field is assigned before registration, so a registration failure leaves the parsed list
		// in place.
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "HeistGachaCards.JSON", delegate(string data) 
		{
			try 
			{
				gachaCardDefs = JsonMapper.ToObject<List<GachaCardDefinition>>(data);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( gachaCardDefs.Cast<CardDefinition>(), typeof(GachaCardDefinition), typeof(GachaCard) );
			}
			catch( Exception ) { return false; }
			return true;
		});
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "HeistCommodityCards.JSON", delegate(string data) 
        {
			try 
			{
				commodityCardDefs = JsonMapper.ToObject<List<CommodityCardDefinition>>(data);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( commodityCardDefs.Cast<CardDefinition>(), typeof(CommodityCardDefinition), typeof(CommodityCard), OnCommodityCardInstanced );
				// Pairs CommodityCard with GetCommodityCardBodyText, so commodity body text is
				// built per card from its amount and the player's trophy count.
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardBodyTextMap( typeof(CommodityCard), GetCommodityCardBodyText );
			}
			catch( Exception ) { return false; }
			return true;
		});
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "HeistPropertyCards.JSON", delegate(string data) 
		{
			try 
			{
				propertyCardDefs = JsonMapper.ToObject<List<PropertyCardDefinition>>(data);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( propertyCardDefs.Cast<CardDefinition>(), typeof(PropertyCardDefinition), typeof(PropertyCard) );
			}
			catch( Exception ) { return false; }
			return true;
		});
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile( "HeistAccessCards.JSON", delegate(string data) 
		{
			try 
			{
				accessCardDefs = JsonMapper.ToObject<List<AccessCardDefinition>>(data);
				MonoSingletonAuto<CardDefinitionManager>.Instance.RegisterCardDefinitions( accessCardDefs.Cast<CardDefinition>(), typeof(AccessCardDefinition), typeof(AccessCard) );
			}
			catch( Exception ) { return false; }
			return true;
		});
    }

	public IEnumerator OnStartMission_Async() { yield break; }
	public IEnumerator OnEndMission_Async( int tierIndex, int missionIndex ) { yield break; }

	/// ///////////////////////////////
	/// Private Functions
	/// ///////////////////////////////

	string GetCommodityCardBodyText( MetaCard card )
	{
		if( card == null )
			return string.Empty;

		var cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( card.externalID );
		// The localized key is CBODY_ followed by the definition's friendly ID. <PLAYERTROPHIES>
		// becomes the profile's trophy count and <VALUE> the card's commodity amount, so amount
		// 250 turns 'Get <VALUE>' into 'Get 250'.
		var text = TextManager.Msg( "CBODY_" + cardDef.friendlyID );
		text = text.Replace("<PLAYERTROPHIES>", MonoSingletonAuto<ProfileManager>.Instance.Trophies().ToString());
		text = text.Replace("<VALUE>", card.CommodityCardAmount().ToString() );

		return text;
	}
	
	private MetaCard OnCommodityCardInstanced( CardDefinition d, MetaCard c, object initialiser )
	{
		var def = d as CommodityCardDefinition;
		var card = c;
		// The initialiser must be null or a string; a null initialiser leaves the card's amount
		// untouched.
		var str = (string)initialiser;
		if( str != null )
		{
			// Only a name:amount string with exactly one colon sets a parsed amount, so 'cash:250'
			// gives 250. 'cash', 'a:b:c' or a non-numeric amount all set 0, because TryParse also
			// writes 0 when it fails.
			var split = str.Split(':');
			var val = 0;
			if( split.Length == 2 )
				Int32.TryParse( split[1], out val );
			card.SetCommodityCardAmount(val);
		}
		return card;
	}

	/// 
	/// Gacha Cards
	/// 

	public void PostProcessRewards(List<MetaCard> addCards, List<MetaCard> removeCards)
	{
		var gachaCards = MonoSingletonAuto<ProfileManager>.Instance.GachaCards();
		foreach( var card in gachaCards )
		{
			var def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( card.externalID ) as GachaCardDefinition;
			if( def.type == "mystery" )
			{
			}
		}
	}
}
