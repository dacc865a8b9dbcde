using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using LitJson;
using UnityEngine;

#region Old types - these are all being deleted, please don't use

public class StageSpreadSheet
{
    public string familiarName;
    public string description;
    public string type;
    public string difficulty;
    public string rulesOverride;
    public string[] entryCriteria;
    public string[] entryConsume;
    public int timeLimit;
    public string[] targetParam;
    public string[] completionString;
    public string[] failureString;

    public string[] rewards;
    public string[] replayRewards;

    // boxes in a stage
    public string boxRewards;
    public int boxCap;
    public int cashCap;
    public int playCap;
    public int winCap;
    public int bossHealth;
    public int[] maxEnemiesPerActionStage;
    public string missionLocation;

    // specific stage types
    public string[] actionStages;
    public string[] stageFlow;
    public string[] enemyDecks;
    public string[] destructionDecks;
    public string[] timeOverrides;
    public string[] textOverrides;
    public string[] deckOverrides;
    public string[] stageEnemies;

    public string userData;


    /// <summary>
    /// Any string assigned where a StageSpreadSheet is expected goes through here. It is
    /// Base85-decoded and read as UTF-8 before JSON parsing, so JSON text has to be Base85-encoded
    /// first.
    /// </summary>
    public static implicit operator StageSpreadSheet(string s)
    {
        // old stage blobs were compressed up with gzip
        // in the interest of smaller patches these are no longer
        // compressed.

        string clear = System.Text.Encoding.UTF8.GetString(ServerDataManager.Base85Decode(s));
        StageSpreadSheet result = JsonMapper.ToObject<StageSpreadSheet>(clear);

        return result;
    }
}
#endregion


#region CardMessage

public class CardMessageRequest
{
    public int nonce;
    public string sessionID;
    public string sessionRandom;
    public string lastRequestType;

	// This constructor is called in all derived classes - Must call this to ensure data is valid
    public CardMessageRequest() 
    {
        // The profile fill runs first and nonce is set after it, so any nonce the fill writes is
        // replaced by Int32.MaxValue. lastRequestType is read when the request is built, not when
        // it is sent.
        MonoSingletonAuto<ProfileManager>.Instance.FillCardMessageRequest(this);
        nonce = Int32.MaxValue;
        lastRequestType = MonoSingletonAuto<ServerDataManager>.Instance.lastRequestType;
    }
}

public class CardMessageResponse 
{
    public CardMessageResponseID CID;
}


#endregion

public class CardMessageEmpty : CardMessageRequest
{

}

// this class can be used to send a message with generic data to the server
// it will have all the common information included, as well as any extra data provided up to a maxium
// of one array of strings and one array of ints.  Could easily be extended to contain more
public class CardMessageMulti : CardMessageRequest
{
	/// <summary>
	/// Any field a constructor does not set stays null.
	/// </summary>
	public string[] strs;
	public int[] ints;
	public string[] UIDs;   // all IDs in the message as for Response Generic

	public CardMessageMulti() : base() {}
	
    public CardMessageMulti(string[] strings) : base()
    {
        strs = strings;
    }

    public CardMessageMulti(string[] strings, int[] ints) : base()
    {
        this.ints = ints;
        strs = strings;
    }

    public CardMessageMulti(string[] strings, int int32) : base()
    {
        this.strs = strings;
        this.ints = new int[] { int32 };
    }

	public CardMessageMulti(string[] strings, int[] ints, MetaID[] IDs) : base()
	{
		this.ints = ints;
		strs = strings;
		AddIDs(IDs);
	}

    public CardMessageMulti(string str) : base()
    {
        strs = new string[1] {str};
    }

    public CardMessageMulti(int int32) : base()
    {
        ints = new int[1] {int32};
    }

    public CardMessageMulti(int[] ints) : base()
    {
        this.ints = ints;
    }

    /// <summary>
    /// Chains to the string[]/int[] constructor, so the base constructor still runs only once.
    /// </summary>
    public CardMessageMulti(string str, int[] ints) : this(new string[1]{str}, ints)
    {
    }

	public CardMessageMulti(string str, int int32) : this(new string[1]{str}, new int[1]{int32})
	{
	}

	public CardMessageMulti(MetaID[] metaIDs) : base()
	{
		AddIDs(metaIDs);
	}

    public CardMessageMulti(MetaID ID1) : this(new MetaID[1]{ID1})
    {
    }

    public CardMessageMulti(MetaID ID1, MetaID ID2) : this(new MetaID[2]{ID1, ID2})
    {
    }

	public CardMessageMulti(MetaID internalID, int int32) : base()
	{
		UIDs = new string[1] {internalID};
		ints = new int[1] {int32};
	}

    public CardMessageMulti(MetaID internalID, string str) : base()
    {
        UIDs = new string[1] {internalID};
        strs = new string[1] {str};
    }

    public CardMessageMulti(MetaID internalID, MetaID[] metaIDs, int[] ints) : base()
    {
        List<string> sl = new List<string>();
        sl.Add(internalID);

        // The internal ID is always first in UIDs, followed by metaIDs in their order. Each MetaID
        // is stored through its conversion to string, and a null metaIDs array throws.
        foreach (MetaID id in metaIDs)
        {
            sl.Add(id);
        }

        UIDs = sl.ToArray();
        this.ints = ints;
    }

    public CardMessageMulti(MetaID internalID, MetaID[] metaIDs, int[] ints, string str) : base()
    {
        List<string> sl = new List<string>();
        sl.Add(internalID);

        foreach (MetaID id in metaIDs)
        {
            sl.Add(id);
        }

        UIDs = sl.ToArray();
        this.ints = ints;
        this.strs = new string[1] {str};
    }

    public CardMessageMulti(MetaID internalID, string[] strings) : base()
    {
        this.UIDs = new string[1] {internalID};
        this.strs = strings;
    }

	/// <summary>
	/// Replaces UIDs rather than appending to them. A null array throws.
	/// </summary>
	private void AddIDs(MetaID[] metaIDs)
	{
		List<string> sl = new List<string>();
		foreach(MetaID id in metaIDs)
		{
			sl.Add(id);
		}

		UIDs = sl.ToArray();
	}
}

public class MetaConnectData
{
    public bool ScheduleDown;               // if set the server is not running;
    public ServerTime DownDateTime;           // server will go down at this time
    public ServerTime UpDateTime;             // and this is for notification messages when the server is down
}

// This class should be used for response messages that play everything by UID and or a string/int pair
// If you can design for a response that is specific to the request then use another response class.
public class CardMessageResponseGeneric : CardMessageResponse
{
	public string[] Strs;
	public int[] Ints;
	public MetaID[] UIDs;   // all IDs in the message as for Multirequest - first generally the Internal ID
}

public class CardMessageInternalID
{
	public string InternalID;
}

public class CardMessageID
{
	public int ID;
}

public class CardMessageResponseServerError : CardMessageResponse
{
    // make sure you call ServerDataManager.Base85Encode before sending this message
    public string Str;
	public CardMessageResponseServerError()
	{
		CID = CardMessageResponseID.ResponseError;
		// Encoding.ASCII replaces characters outside ASCII with '?'. After either constructor Str
		// is already Base85, so Str should only be set directly with text that is already encoded.
		Str = ServerDataManager.Base85Encode(System.Text.Encoding.ASCII.GetBytes("Unknown"));
	}
    public CardMessageResponseServerError(string text)
    {
        CID = CardMessageResponseID.ResponseError;
        Str = ServerDataManager.Base85Encode(System.Text.Encoding.ASCII.GetBytes(text));
    }
}

public class MetaCartel
{
    public MetaID InternalID;
    public MetaUTF8String Name;
    public MetaUTF8String Motto;
    public int Icon;
    /// <summary>
    /// _firstEntry and _lastEntry alias the first and last values for range checks, so a member
    /// added after InviteOnly needs _lastEntry moved. Because of the aliases, .NET does not fix
    /// which name ToString returns for a value.
    /// </summary>
    public enum Accessibility
    {
        AnyoneCanJoin,
        InviteOnly,     
        _firstEntry = AnyoneCanJoin,
        _lastEntry = InviteOnly
    }
    public Accessibility Access;
    public int NumMembers;						//	Max members 50
    public int Score;
    public int Trophies;

    //	From cartel sheet
    public int MinLevel;
    public int MinTrophies;
    public int MaxVIPToken;				//	Max VIP Token to join the cartel
    public int IconLeagueCartel;        //  Icon for Cartels league
    public ServerTime HaloCartel;		//	Halo for Cartels league

    public override string ToString()
    {
        string s = string.Empty;

        s += Name + "\n";
        s += Motto + "\n";
        s += "Icon " + Icon + "\n";
        s += Access + "\n";
        s += "Num Members " + NumMembers + "\n";
        s += "MinTrophies " + MinTrophies + "\n";
        s += "Trophies " + Trophies + "\n";
        s += "Max VIPToken " + MaxVIPToken + "\n";
        s += "League " + IconLeagueCartel + "\n";
        // HaloCartel must be set; a null ServerTime throws here.
        s += "Halo " + HaloCartel.Time().ToShortDateString() + "\n";
        return s;
    }
}

public class CardMessageResponseCartelOverview : CardMessageResponse
{
	public MetaCartel[] Cartels;
}

public class CardMessageResponseCartel : CardMessageResponse
{
    public MetaCartel CartelData;
}

public class MetaCartelMember
{
    public MetaUTF8String Name;
    public MetaCartelRank Rank;
    public int XP;
    public int Respect;

    public MetaID InternalID;
    public MetaID ProfileID;
    public string FaceBookID;
    public int VIPTokens;               //ms
    public int HeadExternalID;

    public int Trophies;                //ms     — league = C(“IconLeague”, trophies)
    public int IconLeaguePersonal;      //postback — Icon for Personal league
    public ServerTime HaloPersonal;     //postback — Halo for Personal league
    public ServerTime LastActive;

    public override string ToString()
    {
        string s = string.Empty;

        s += Name + "\n";
        // LastActive and HaloPersonal must both be non-null.
        s += "LastActive " + LastActive.Time().ToShortDateString() + "\n";
        s += Rank + "\n";
        s += "XP " + XP + "\n";
        s += "VIPTokens " + VIPTokens + "\n";
        s += "HeadExternalID " + HeadExternalID + "\n";
        s += "Trophies " + Trophies + "\n";
        s += "IconLeaguePersonal " + IconLeaguePersonal + "\n";
        s += "P Halo " + HaloPersonal.Time().ToShortDateString() + "\n";
        return s;
    }
}

public class CardMessageResponseCartelMembers : CardMessageResponse
{
    public MetaCartelMember[] Members;
}


public class MetaProfilePeek
{
    public MetaUTF8String Name;
    public MetaID CartelUID;
    public string FaceBookID;
    public MetaUTF8String CartelName;
    public int Icon;
    public MetaCartelRank Rank;
    public MetaID BodyID;                   // For arena battles

    public int IconLeaguePersonal;      //ms     — league = C(“IconLeague”, trophies)
    public int IconLeagueCartel;        //ms — Cartel League
    public ServerTime HaloPersonal;     //ms — Halo for Personal league
    public ServerTime HaloCartel;       //ms — Halo for Cartel league

    public MetaCard[] Cards;            // People can see our cards now
}

public class CardMessageResponseServerTime : CardMessageResponse
{
    public string Time;
}

public class CardMessageResponseOpen : CardMessageResponse
{
    public int nonce;
}

public class CardMessageResponseProfile : CardMessageResponse
{
    public string Name;
}

public class ServerTime 
{
    private DateTime time;

    // This string is manifested as a UTC string
    public ServerTime(string time)
    {
        // Null, "Empty" and "" all map to tick zero (0001-01-01, Kind Unspecified). That is
        // earlier than any real server time, so IsInThePast is true for such a value.
        if (time == null || time == "Empty" || time == String.Empty)
        {
            this.time = new DateTime(0);
        }
        else
        {
            // The input is an integer count of nanoseconds since the Unix epoch. Dividing by 100
            // gives ticks from 0001-01-01, and AddYears(1969) moves that base to 1970-01-01 UTC.
            // For example, "3600000000000" becomes 36000000000 ticks, which is one hour, so the
            // result is 1970-01-01 01:00 UTC. Non-numeric text makes Int64.Parse throw.
            this.time = new DateTime(Int64.Parse(time) / 100, DateTimeKind.Utc).AddYears(1969);
        }
    }

    public ServerTime(DateTime time)
    {
        this.time = time;
    }

    public void ServerTimeFromDate(string s)
    {
        // Expects day/month/year order, as in "d/m/yyyy". Fewer than three parts throws
        // IndexOutOfRangeException. The result is midnight with Kind Unspecified.
        string[] parts = s.Split ('/');
        this.time = new DateTime (int.Parse (parts[2]), int.Parse (parts[1]), int.Parse (parts[0]));
    }

    public override string ToString()
    {
        string s = String.Empty;

        // Uses DateTime's default formatting for the current culture.
        s += this.time;

        return s;
    }

    public DateTime Time()
    {
        return time;
    }

    // Obviously this just forcibly converts it to something we can use.
    public DateTime LocalTime()
    {
        // ToLocalTime treats a Kind of Unspecified as UTC, so the tick-zero value and results of
        // ServerTimeFromDate are shifted as well.
        return time.ToLocalTime();
    }

    // FROM server TO now
    public TimeSpan SpanFromServer()
    {
        return MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() - Time();
    }

    // FROM now TO server
    public TimeSpan SpanToServer()
    {
        return Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
    }

    public TimeSpan AbsSpanFromServer()
    {
        // The result is never negative, because future times are subtracted the other way round.
        if(IsInTheFuture())
        {
            return Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        }

        return SpanFromServer();
    }

    // Compares current client time to server time
    // Returns true if event hasn't started yet
    public Boolean IsInTheFuture()
    {
        // DateTime comparison uses ticks only and ignores Kind. Equal times are not in the future,
        // so IsInThePast is true at the exact instant.
        if (Time().CompareTo(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()) > 0)
        {
            return true;
        }

        return false;
    }

    // Compares time to another servertime
    // Returns true if event hasn't started yet
    public Boolean IsInTheFuture(ServerTime comparedTo)
    {
        if (Time().CompareTo(comparedTo.Time()) > 0)
        {
            return true;
        }

        return false;
    }

    // Returns false if event hasn't started yet
    public Boolean IsInThePast()
    {
        return !IsInTheFuture();
    }

    // Returns false if event hasn't started yet
    public Boolean IsInThePast(ServerTime comparedTo)
    {
        return !IsInTheFuture(comparedTo);
    }

    /// <summary>
    /// Converts 24-hour time by hand, using the stored value with no time zone conversion. 13:05
    /// gives "01:05 PM" and 12:30 gives "12:30 PM". Hour 0 is left as 0, so 00:15 gives "00:15 AM".
    /// </summary>
    public String SendString()
    {
        // Standard ISO 8601 doesn't support 12 hour with AM/PM so we have to do it manually
        int hour = time.Hour;
        int minute = time.Minute;

        string ampm = "AM";
        if (hour >= 12)
        {
            ampm = "PM";
        }

        if (hour > 12)
        {
            hour -= 12;
        }

        return string.Format("{0}-{1:d2}-{2:d2} {3:d2}:{4:d2} {5}", time.Year, time.Month, time.Day, hour, minute, ampm);
    }

    public static implicit operator ServerTime(String s)
    {
        return new ServerTime(s);
    }
}

public class MetaNewMission
{
	public string UID;
	public string MissionType;
	public int NumStages;
	public ServerTime StartDT;
	public int PTime;
	public int RTime;
	public int Duration;
	public string[] CriteriaVisibility;
	public string PText;
	public string Text;
    public string[] BestRewards;
    public string DisplayType;              // set in mission sheet

    // A version number for the data
    public int dataVersion;

    public override string ToString()
    {
        string s = string.Empty;

        s += "UID : " + UID + "\n";
        s += MissionType + "\n";

        // StartDT must be set. Negating SpanFromServer gives the hours still to wait.
        if (StartDT.IsInTheFuture())
        {
            s += "Pending mission\n";
            s += (float)(-StartDT.SpanFromServer().TotalHours) + " hours to start\n";
        }
        else
        {
            TimeSpan ts = StartDT.SpanFromServer();
            // Duration is in hours and is compared with the hours elapsed since the start. A
            // mission that started 2.5 hours ago with Duration 6 reports 3.5 hours to end.
            if (ts.TotalHours < Duration)
            {
                s += "Mission active\n";
                s += (float)(Duration - ts.TotalHours) + " hours to end\n";
            }
            else
            {
                s += "We should never get here only pending or active missions in this structure\n";
            }
        }

        s += "Duration : " + Duration + "\n";

        s += "PText:\n" + PText + "\n";
        s += "Text:\n" + Text + "\n";

        return s;
    }
}

public class MetaStageResults
{
	public string UID;
	public StageSpreadSheet StageSS;
    public int TotalDamage;

    public override string ToString()
    {
        string s = string.Empty;

        s += UID + "\n";

        if (StageSS==null)
        {
            s += "Use\nRequestStageResults(UID)\n";
        }
        else
        {
            s += StageSS.type + "\n";
            s += "Total Damage = " + TotalDamage + "\n";
        }
        return s;
    }
}

public class MetaStage
{
	public StageSpreadSheet StageSS;
    public int Score;
    public int Played;
    public int Won;
    public bool Completed;

    public override string ToString()
    {
        string s = string.Empty;

        // StageSS must be non-null here. MetaStageResults checks for null, but this method does
        // not.
        s += "Type : " + StageSS.type + "\n";
        s += "Score : " + Score + "\n";
        s += "Played : " + Played + "\n";
        s += "Won : " + Won + "\n";
        s += "Completed : " + Completed + "\n";

        if (StageSS.entryConsume != null && StageSS.entryConsume.Length > 0)
        {
            s += "entryConsume\n";
            foreach (string str in StageSS.entryConsume)
            {
                s += str + "\n";
            }
        }

        return s;
    }
}

public class MetaProceedPlayStage
{
    public bool GoodToGo;

// From Old Cap Messages into a single message to get us going
    public int CashCap;
    public int BoxCap;

    public int TotalDamage;

	// Free when you send this in the request 
	public int ShuffleCost;
	public MetaCard[] PvPCards;
	public int PvPMaxStage;
}

// A wrapper for our utf8 strings
// Doesn't do jispy junk like the stage spreadsheet parsing does
public class MetaUTF8String
{
    public string text;

    public MetaUTF8String(string s)
    {
        text = s;
    }

    /// <summary>
    /// This is the counterpart of the implicit decode. ToString and the string conversion give the
    /// plain text, while this gives the Base85 form. A null text makes GetBytes throw.
    /// </summary>
    public string SendString()
    {
        // Only used when sending the data
        return ServerDataManager.Base85Encode(System.Text.Encoding.UTF8.GetBytes(text));
    }

    public static string Encode(string s)
    {
        // Only used when sending the data
        return ServerDataManager.Base85Encode(System.Text.Encoding.UTF8.GetBytes(s));
    }

    public override string ToString()
    {
        return text;
    }

    /// <summary>
    /// Assigning a string to a MetaUTF8String decodes it as Base85 UTF-8. Text that is already
    /// plain has to go through the constructor instead, because the two paths give different
    /// results for the same string.
    /// </summary>
    public static implicit operator MetaUTF8String(string s)
    {
        return new MetaUTF8String(System.Text.Encoding.UTF8.GetString(ServerDataManager.Base85Decode(s)));
    }

    /// <summary>
    /// A null MetaUTF8String makes this conversion throw.
    /// </summary>
    public static implicit operator string(MetaUTF8String x)
    {
        return x.text;
    }
}

public class MetaChest
{
    public int ID;
    public MetaID InternalID;
	public ServerTime ActiveTime;			// This is the time from opening until the contents are show (IsInThePast())
	// If the string is null it's a chest else its a tribute
	public string[] Rewards;                // Don't touch these static strings via code, they are the reward strings from the spreadsheet
	public string[] Requests;				// Don't touch these static strings via code, they are the request strings from the spreadsheet

    public bool IsChest()
    {
        // Only a null Requests marks a chest; an empty array counts as a tribute.
        if (Requests == null)
        {
            return true;
        }
        return false;
    }
    public override string ToString()
    {
        string s = String.Empty;
        s += "Plot " + ID + "\n";
        s += "InternalID " + InternalID + "\n";
        if (IsChest())
        {
            s += "Chest\n";
        }
        else
        {
            s += "Tribute\n";
        }

        if (ActiveTime.IsInTheFuture())
        {
            s += "Active in " + ActiveTime.SpanToServer().ToString() + "\n";
        }
        else
        {
            s += "Active\n";
        }

        if (IsChest() == false)
        {
            s += "Requested\n";
            foreach(string r in Requests)
            {
                s += r + "\n";
            }
        }

        s += "Rewards\n";
        // Rewards must be non-null for this loop.
        foreach(string r in Rewards)
        {
            s += r + "\n";
        }
        
        return s;
    }
}

public class MetaPlot
{
    public int ID;
    public int ExternalID;              // From 'plots' sheet
    public ServerTime TimeStartedUpgrade;   // always set
    public ServerTime TimeTillUpgrade;      // Time building a plot finishes or zero if none
    public ServerTime LastCollected;        // Last time you collected the plot resources or zero if not set
    public float Resources;                 // Resources you can collect

    public bool RewardTaken;       // If the reward is available and you select a reward it's taken.
    public bool Bust;              // A plot that has been succesfully ransacked this turn.
    public int SkipsUsed;          // The number of times you've already skipped this upgrade

	// For Extortion ( ransacking ) we don't want to see the resources in the view - but in data;
	public float GetResources()
	{
		// We no longer handle this in client code.
		return 0;
	}

    public override string ToString()
    {
        string s = String.Empty;
        return s;
    }

    public Boolean IsBuilding()
    {
        // A tick-zero TimeTillUpgrade is in the past, so a plot with no upgrade reads as not
        // building. A time equal to server time also counts as done.
        if (TimeTillUpgrade.IsInThePast())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The checks run in this order: no building, then still building, then whether the reward was
    /// already taken.
    /// </summary>
    public Boolean RewardAvailable()
    {
        // Return true if the server has given us rewards to be claimed
        if (ExternalID == 0)
        {
            // No building there.
            return false;
        }
        if (IsBuilding() == true)
        {
            return false;
        }

        return !RewardTaken;
    }
}

public class MetaBoxStatus
{
    public int ID;                          // Plot this status applies to
    public Boolean Requested;                // If the box has been requested
    public Boolean Taken;                    // If we've taken the rewards from it.
}

public class MetaPvPBase
{
    public ServerTime TimeStamp;            // Created or active on this Time - Cooldown time for Free
    public MetaPvPBaseState State;       // Base state 0, else add your match to the list
    public int InternalID;       // Our ID for saying completed rounds
    public int SafeHouseLevel;              // For picking planned/no cards.
    public MetaUTF8String Name;             // To display in the arena
    public int XP;                      // For level ups if we won.
    public int Trophies;            // For league updates
    public int HeadExternalID;  //ms      - Get our title from our level
    public MetaID ProfileID;           // So we can name and see who this is and their league details
    public string[] Rewards;                // What you get for completing this match
    public string[] Penalties;              // What you lose for losing your turn

    public override string ToString()
    {
        string s = string.Empty;
        // Nothing is printed for an empty base, and name, trophies and rewards are printed only
        // when the state is Active.
        if (State != MetaPvPBaseState.Empty)
        {
            s += TimeStamp + "\n";
            s += State + "\n";
            if (State == MetaPvPBaseState.Active)
            {
                s += Name + "\n";
                s += ProfileID + "\n";
                s += "Trophies " + Trophies + "\n";

                if (Rewards != null)
                {
                    s += "Reward for winning:\n";
                    foreach (string reward in Rewards)
                    {
                        s += reward + "\n";
                    }
                }

                if (Penalties != null)
                {
                    s += "Penalty for losing:\n";
                    foreach (string penalty in Penalties)
                    {
                        s += penalty + "\n";
                    }
                }
            }
        }
        return s;
    }
}

public class MetaPvPData
{
    public ServerTime ShieldTime;           // Null ServerTime if none active
}

public class MetaPvPBattleLog
{
    public MetaID ProfileID;
    public ServerTime TimeStamp;
    public MetaUTF8String Name;
    public int XP;
    public int HeadExternalID;  //ms      - Get our title from our level
    // Where you beset me (or not)
    public Boolean Defeated;
    public int StageReached;                    // How far I got (Server sends this int hopefully)
    public string[] RewardDelta;                    // Time stamped item that says how my jailbreak changed
}

public class MetaPersonalLBSlot
{
    public int HeadExternalID;  //ms — Title of person
    public MetaUTF8String Name;
    public MetaUTF8String CartelName;
    public string FaceBookID;
    public int XP;              // This might not make any sense really (sent for extra prender info)
    public int VIPTokens;
    public int Trophies;
    public MetaID CartelID;
    public int CartelIcon;      //ms - Icon for cartel specified in CartelID
    public MetaID ProfileID;
    public ServerTime HaloPersonal;	//ms — Halo for Personal league
    public int IconLeaguePersonal;      //ms — Icon for Personal league
    public int IconLeagueCartel;        //ms — Icon for Cartel league

    public override string ToString()
    {
        string s = string.Empty;

        s += Name + "\n";
        s += Trophies + "\n";
        s += CartelName + "\n";

        return s;
    }
}

public class MetaPersonalLB
{
    public int OurPosition;		//	Where you are in the league
    public MetaPersonalLBSlot[] Top50;	//	50 Top users in the League  -- You
    public MetaPersonalLBSlot[] AroundUs;	//	At least 20 users around us --   -- You
}

public class MetaPersonalLeague
{
    public int LeagueIndex;             //  Index into our current table of leagues
    public List<MetaPersonalLBSlot> Members;

    /// <summary>
    /// Sorts descending: most trophies first, then XP, then VIP tokens as tie-breaks. The
    /// subtraction assumes the difference of two values fits in an int.
    /// </summary>
    static int CompareTrophyXPVIP(MetaPersonalLBSlot x, MetaPersonalLBSlot y)
    {
        if (x.Trophies != y.Trophies)
        {
            return y.Trophies - x.Trophies;
        }

        if (x.XP != y.XP)
        {
            return y.XP - x.XP;
        }

        if (x.VIPTokens != y.VIPTokens)
        {
            return y.VIPTokens - x.VIPTokens;
        }
        
        return 0;
    }

    public void Sort()
    {
        // List.Sort is not stable, so members equal on all three keys may come out in any order.
        // Members must be non-null.
        Members.Sort (CompareTrophyXPVIP);
    }
}

public class MetaCartelLBSlot
{
    public MetaUTF8String CartelName;
    public int Trophies;
    public ServerTime HaloCartel;	//ms — Halo for Cartel league
    public MetaID CartelKey;            // Server-side unique value
    public int CartelIcon;      //ms - Icon for cartel specified in CartelKey
    public int IconLeagueCartel;        //ms — Icon for Cartel league
    public int XP;              // This might not make any sense really (sent for extra pender info)
    public int VIPTokens;
    public int NumMembers;

    public override string ToString()
    {
        string s = string.Empty;

        s += CartelName + "\n";
        s += Trophies + "\n";

        return s;
    }
}

public class MetaCartelLB
{
    public int OurPosition;		//	Where you are in the league
    public MetaCartelLBSlot[] Top50;	//	50 Top users in the League
    public MetaCartelLBSlot[] AroundUs;	//	At least 20 users around us
}

public class MetaCartelLeague
{
    public int LeagueIndex;             //  Index into our current table of leagues
    public List<MetaCartelLBSlot> Members;

    /// <summary>
    /// Same ordering and the same int range assumption as the personal league comparison.
    /// </summary>
    static int CompareTrophyXPVIP(MetaCartelLBSlot x, MetaCartelLBSlot y)
    {
        if (x.Trophies != y.Trophies)
        {
            return y.Trophies - x.Trophies;
        }

        if (x.XP != y.XP)
        {
            return y.XP - x.XP;
        }

        if (x.VIPTokens != y.VIPTokens)
        {
            return y.VIPTokens - x.VIPTokens;
        }

        return 0;
    }

    public void Sort()
    {
        Members.Sort(CompareTrophyXPVIP);
    }
}

[System.Serializable]
public static class MapPlotBuildings
{
    // used to map from a server mapID to the list of Info
    private static Dictionary<int, int> mapEIDtoIndex;

    private static List<MapPlotBuildings.Info> buildingInfo = null;

    public static MapPlotBuildings.Info GetFromExternalID(int externalID)
    {
        int i;
        // The index is built on the first lookup after a load. LoadData clears it, so the next
        // lookup rebuilds from the new list. A lookup before any successful load throws because
        // buildingInfo is null, and a repeated externalID makes Add throw.
        if (mapEIDtoIndex == null)
        {
            mapEIDtoIndex = new Dictionary<int, int>();

            for (i = 0; i < buildingInfo.Count; i++)
            {
                mapEIDtoIndex.Add(buildingInfo[i].externalID, i);
            }
        }

        // should always return true;
        if (mapEIDtoIndex.TryGetValue(externalID, out i))
        {
            return buildingInfo[i];
        }

        return null;
    }

    public static MapPlotBuildings.Info GetFromBlueprintID(string friendlyID, int level)
    {
        // Returns the first entry whose neededCard and level both match, or null.
        return buildingInfo.Find(x => (x.neededCard == friendlyID && x.level == level));
    }

    // returning false will cause a retry to get another version of the file;
    public static void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistPlotBuildings.JSON", (string data) =>
        {
            try
            {
                // If parsing throws, both fields keep their previous values. The index is cleared
                // only after the new list is in place.
                buildingInfo = JsonMapper.ToObject<List<Info>>(data);
                mapEIDtoIndex = null;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        });
    }

    [Serializable]
    public sealed class Info
    {
        public enum BenefitType
        {
            None,
            Cash,
            Gacha,
            Extortion,
        }

        public string friendlyID;
        public int externalID;
        public string neededCard;
        public string bType;
        public int level;
        public string icon;
        public string modelV2;
        public int buildMax;
        public int buildDays;
        public int buildTime;
        public int cost;
        public int refund;
        public int minLevel;

        public int storedCash;
        public float resourceRate;
        public int resourceMax;
        public int resourceMinIcon;

        public string resourceType;

        public string resourceGacha;

        public string buffType;

        public enum BuffType
        {
            None,
            HealthRestoreRate,
            DiscountWeaponPrice,
            ReduceBuildingTime,
            SkipBuildingTime,
            DiscountBuildingCost,
        }

        public float buffValue;

        public bool sellable; 		// BOTH C&P
        public string[] buildReward;

        public int maxBuildable;
        public int pvpCashStolen;

        public string[] pvpCostToAttack;

        public System.TimeSpan GetOriginalBuildTime()
        {
            int secondsInDay = 24 * 60 * 60;

            // buildTime is in seconds and buildDays in whole days. buildDays 2 and buildTime 3600
            // give 2*86400+3600 = 176400 s, which is 2 days 1 hour. TimeSpan accepts a seconds
            // argument above 59.
            return new System.TimeSpan(0,0,buildTime + buildDays * secondsInDay);
        }

        public System.TimeSpan GetAdjustedBuildTime()
        {
            float discount = MonoSingletonAuto<ProfileManager>.Instance.GetBuff(BuffManager.Buffs.PlotReduceBuildingTime);

            int secondsInDay = 24 * 60 * 60;

            int seconds = buildTime + buildDays * secondsInDay;

            // The buff is a percentage taken off, computed in float. With a buff of 25, 176400 s
            // becomes 176400 - 44100 = 132300 s.
            float adjustedBuildTime = seconds - (discount * 0.01f * seconds);

            return System.TimeSpan.FromSeconds(adjustedBuildTime);
        }

        public int GetAdjustedCost()
        {
            float discount = MonoSingletonAuto<ProfileManager>.Instance.GetBuff(BuffManager.Buffs.PlotDiscountBuildingCost);

            // The discount is rounded up, so the price rounds down. Cost 99 with a buff of 10
            // gives 9.9, which rounds to 10, so the cost is 89.
            int discountAmount = Mathf.CeilToInt(cost * (discount * 0.01f));

            return cost - discountAmount;
        }

        public BenefitType GetBenefitType()
        {
            // An empty string means no benefit, and a null resourceType throws here. Any other
            // text is passed to EnumHelper with BenefitType.
            if (resourceType.Length == 0)
            {
                return BenefitType.None;
            }

            return (BenefitType)EnumHelper.EnumIntValue(typeof(BenefitType), resourceType);
        }

        public BuffType GetBuffType()
        {
            // Empty means no buff, and a null buffType throws.
            if (buffType.Length == 0)
            {
                return BuffType.None;
            }

            return (BuffType)EnumHelper.EnumIntValue(typeof(BuffType), buffType);
        }

        public string GetBuildRewardAsXPString()
        {
            // Returns the text after the colon of the first "commodityXP:" entry with exactly one
            // colon, or "0" when there is none. A null buildReward throws.
            foreach (string reward in buildReward)
            {
                if (reward.StartsWith("commodityXP:"))
                {
                    string[] parts = reward.Split(':');
                    if (parts.Length == 2)
                    {
                        return parts[1];
                    }
                }
            }
            return "0";
        }
    }
}
