/*
 * Wraps one server mission record and turns it into what the mission screens show: timing state,
 * status text and colours, per-stage rules and detail text, rewards, entry requirements, skip
 * costs and boss progress. Timing comes from the record's start time plus its Duration in hours,
 * checked against server time on every call, with peek and reveal windows before the start.
 * Per-stage data is empty until EnumerateStages finishes its coroutine; it then fills several
 * lists indexed by stage position, and most per-stage accessors return a fixed value while the
 * stage list is still null. Resolved rewards and gold skip costs are cached per stage, and the
 * reward cache for a stage is cleared when its pending results are closed. Stage results are
 * appended from outside, refreshed by EnumeratePendingResults_Async and closed by
 * ClosePendingRewards; they drive WaitingForRewards and the Rewards reveal state.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public sealed class MissionData
{
	
    // Mission states
    public enum RevealState
    {
        /// <summary>
        /// GetRevealState checks in the order Rewards, Active, Reveal, Peek, Hidden and returns
        /// only those five values; TimeAndStatusRGB also has branches for Expired and Unknown.
        /// </summary>
        Active = 0,
        Reveal,
        Peek,
        Hidden,
        Expired,
        Rewards,
        Unknown,
    };


    /// <summary>
    /// GetDisplayType parses this from the mission's DisplayType string. Standard missions are
    /// handled as a progression ladder with no timers, and every other value goes through the start
    /// and end time logic.
    /// </summary>
    public enum DisplayType
    {
        Standard = 0,
        Special,		// Needs SSO to be available
		Cartel,			// Needs cartel
        Unknown,
        DEBUG,          // need to trigger from debug.cs
        PVP,
    };

    /// <summary>
    /// Server record passed in at construction; it supplies UID, text keys, start time, duration,
    /// peek and reveal hours, visibility criteria, display and mission type.
    /// </summary>
    private MetaNewMission metaMission;
    /// <summary>
    /// One runtime stage per loaded stage, in the same order as metaMissionStages, built in
    /// EnumerateStages_Async and read at selectedStage.
    /// </summary>
    private List<RuntimeMissionStage> runtimeStages;
    /// <summary>
    /// For each stage, one MissionRequirement per entryCriteria string, in stage order.
    /// </summary>
    private List<List<MissionRequirement>> allEntryRequirements;
    /// <summary>
    /// Gold cost to skip each stage's unmet requirements. -1 marks a stage not computed yet, and
    /// EntryRequirementsGoldCost replaces it on its first call for that stage.
    /// </summary>
    private List<int> allSkipCosts;
    /// <summary>
    /// Null until the stage request succeeds. Nearly every per-stage accessor treats null as not
    /// loaded.
    /// </summary>
    private List<MetaStage> metaMissionStages;
    public int totalPlacesAvailable;
    public int placesTaken;
    public bool waitlistActive;
    /// <summary>
    /// Set to 0 when stages load and changed afterwards only by SelectStage, which rejects indices
    /// outside the loaded stage count.
    /// </summary>
    private int selectedStage;
    /// <summary>
    /// Computed once in the constructor from the start time and Duration; Active and RemainingTime
    /// compare against it.
    /// </summary>
    private ServerTime endTime;
    /// <summary>
    /// Total boss damage per stage, clamped to the stage's bossHealth. It stays 0 for non-raid
    /// stages and for raid stages while the mission is pending.
    /// </summary>
    private List<int> stageBossDamage;
    /// <summary>
    /// Per stage, the server Completed flag; for raid stages it is instead whether total damage has
    /// reached bossHealth.
    /// </summary>
    private List<bool> stageShowAsCompleted;
    /// <summary>
    /// Starts as each stage's Completed flag and is set true when ClosePendingRewards succeeds.
    /// RewardFriendlyIDs uses it to choose between rewards and replayRewards.
    /// </summary>
    private List<bool> stageRewardsCollected;
    /// <summary>
    /// Number of box statuses fetched for deposit-box stages, and 0 for every other stage type.
    /// </summary>
    private List<int> stageBoxesOpened;
    /// <summary>
    /// Created empty at declaration so HasPendingResults and the reward checks work before any
    /// results are added.
    /// </summary>
    private List<MetaStageResults> pendingStageResults = new List<MetaStageResults>();

    public MissionData( MetaNewMission mission )
    {
        metaMission = mission;
        // Duration is read as whole hours, so a start of 10:00 with Duration 48 gives an end time
        // of 10:00 two days later.
        endTime = new ServerTime( metaMission.StartDT.Time() + new TimeSpan( metaMission.Duration, 0, 0 ) );
    }

    // Predicate to sort active missions
    public static int PredicateActiveSort( MissionData x, MissionData y )
    {
        // When both are Standard, a higher visibility progression sorts first (y − x, so x=5 and
        // y=12 gives 7 and x goes after y). Missions with no progression criterion read as -1 and
        // go last. Any pair that is not both Standard, mixed pairs included, is ordered by
        // remaining time with the soonest end first.
        if ( x.GetDisplayType() == MissionData.DisplayType.Standard && y.GetDisplayType() == MissionData.DisplayType.Standard )
        {
            return ( y.VisibilityProgression() - x.VisibilityProgression() );
        }
        else
        {
            return TimeSpan.Compare( x.RemainingTime(), y.RemainingTime() );
        }
    }

    // Predicate to sort pending missions
    public static int PredicatePendingSort( MissionData x, MissionData y )
    {
        // Soonest start first. An active mission's TimeTillStart is zero, so active missions sort
        // ahead of pending ones.
        return TimeSpan.Compare( x.TimeTillStart(), y.TimeTillStart() );
    }

    // propogate the message to the same flag in METAMISSION - although will change per stage
    public bool alarmActive
    {
        get
        {
            // The alarm flag lives in JobReadyNotificationTask under the mission UID, not on this
            // object. It reads false when there is no record.
            return ( metaMission != null ) ? JobReadyNotificationTask.IsAlarmSet( metaMission.UID ) : false;
        }
        set
        {
            if ( metaMission != null )
            {
                if ( value )
                {
                    // The alarm stores the name as it reads at this moment, so a pending mission
                    // registers its peek text from PText. It fires at the start time converted to
                    // local time.
                    JobReadyNotificationTask.SetAlarm( metaMission.UID, Name(), StartTime().LocalTime() );
                }
                else
                {
                    JobReadyNotificationTask.UnSetAlarm( metaMission.UID );
                }
            }
        }
    }

    public Dictionary<string, string> ActiveTargetCriteriaNames()
    {
        // Returns null until stages have loaded; after that it returns the map of the currently
        // selected stage.
        if ( metaMissionStages == null ) { return null; }
        if ( runtimeStages == null ) { return null; }
        return runtimeStages[selectedStage].targetCriteriaNamesMap;
    }

	public string Name()
	{
		if (metaMission == null) {
			return "<INVALID>";
		}

		// A mission that has not started and is inside its peek window shows the PText key. Before
		// that window, and once it is active, it shows Text.
		if( Pending() )
		{
			return TextManager.Msg(metaMission.PText);
		}

		return TextManager.Msg(metaMission.Text);
	}

    public string NameRaw()
    {
        // Returns the raw Text key without localisation.
        return metaMission.Text;  // PText is optional - always a Text field.
    }

	/// <summary>
	/// Stages must already be loaded, since this reads metaMissionStages.Count directly. An index
	/// past the end, or a stage whose difficulty is null, returns the caller's fallback.
	/// </summary>
	public string StageDifficulty( int stageIndex, string fallBack )
	{
		if( stageIndex >= metaMissionStages.Count )
		{
			return fallBack;
		}

		if( metaMissionStages[stageIndex].StageSS.difficulty == null )  //missing entryThreatRatingFriendlyID
		{
			return fallBack;
		}

		return metaMissionStages[stageIndex].StageSS.difficulty;
	}

    public string StageDifficulty( int stageIndex )
    {
        // Only indices 0–3 consult the stage data, each with its own default word. Any other index
        // returns "?????" without reading the stage. ValidateCraftWeaponRarity and
        // MinimumCraftWeaponRarity compare the result against these same four words.
        if( stageIndex == 0 ) { return StageDifficulty( 0, "Easy" ); }    //convenience call
        if( stageIndex == 1 ) { return StageDifficulty( 1, "Medium" ); }    //convenience call
        if( stageIndex == 2 ) { return StageDifficulty( 2, "Hard" ); }    //convenience call
        if( stageIndex == 3 ) { return StageDifficulty( 3, "Extreme" ); }    //convenience call
        return "?????";
    }

	public string UID()
	{
		return metaMission.UID;
	}

    public string[] RewardFriendlyIDs( int stageIndex )
    {
        // Before the record or the stages exist, a new empty array is returned and nothing is
        // cached.
        if ( metaMission == null ) { return new string[0]; }
        if ( metaMissionStages == null ) { return new string[0]; }

        // Results are cached per stage. ClosePendingRewards removes the entry so that the next
        // call rebuilds it from replayRewards.
        if ( !resolvedRewards.ContainsKey( stageIndex ) )
        {
            // stage rewards containing these will have the cards filtered out
            string[] filterValues = MetaConstsManager.metaConsts.filterRewardCards;

            StageSpreadSheet stageSS = metaMissionStages[ stageIndex ].StageSS;
            List<KeyValuePair<string, bool>> expandedRewards = null;
            // if we have collected the rewards already then we get the replayRewards
            if ( !stageRewardsCollected[ stageIndex ] )
            {
                expandedRewards = MetaGachaManager.ExpandRewardsEx( stageSS.rewards );
            }
            else
            {
                expandedRewards = MetaGachaManager.ExpandRewardsEx( metaMissionStages[ stageIndex ].StageSS.replayRewards );
            }

            // A non-empty boxRewards spec is expanded as one extra entry and appended after the
            // main rewards.
            if ( stageSS.boxRewards != null && stageSS.boxRewards != string.Empty )
            {
                expandedRewards.AddRange( MetaGachaManager.ExpandRewardsEx( new string[] { stageSS.boxRewards } ) );
            }

            // filter out card rewards
            List<KeyValuePair<string, bool>> rewards = new List<KeyValuePair<string, bool>>();
            foreach ( KeyValuePair<string, bool> reward in expandedRewards )
            {
                // Each reward key has the form "id:amount", and only the id part is matched
                // against the filter list. For "commodityCash:500" the id checked is
                // "commodityCash".
                string[] rewardSplit = reward.Key.Split( ':' );
                if ( !filterValues.Contains( rewardSplit[ 0 ] ) )
                {
                    rewards.Add( reward );
                }
            }
            // If nothing is left after filtering and the stage has a positive cashCap, one cash
            // reward equal to the cap is added with its guaranteed flag false. For example,
            // cashCap 2000 gives "commodityCash:2000".
            if ( rewards.Count == 0 && stageSS.cashCap > 0 )
            {
                rewards.Add( new KeyValuePair<string, bool>( "commodityCash:" + stageSS.cashCap, false ) );
            }

            List<string> strRewards = new List<string>();
            foreach ( KeyValuePair<String, bool> reward in rewards )
            {
                strRewards.Add( reward.Key );
            }
            resolvedRewards[ stageIndex ] = strRewards.ToArray();

            // A stage counts as guaranteed only if each of its first three rewards (or fewer, if
            // the list is shorter) carries a true flag. Flags true, true, false give false. An
            // empty list runs the loop zero times and stays true.
            bool allGuaranteed = true;
            int maxRewardsToShow = Mathf.Min( 3, rewards.Count );
            for ( int i = 0; i < maxRewardsToShow; i++ )
            {
                allGuaranteed &= rewards[ i ].Value;
            }

            resolvedRewardsAreGuaranteed[ stageIndex ] = allGuaranteed;
        }

        return resolvedRewards[ stageIndex ];
    }

    /// <summary>
    /// Returns an empty string for a reward whose id is on the filter list. BestRewardString treats
    /// the empty string as "drop this reward".
    /// </summary>
    string FilterReward ( string reward )
    {
        // stage rewards containing these will have the cards filtered out
        string[] filterValues = MetaConstsManager.metaConsts.filterRewardCards;

        string[] rewardSplit = reward.Split( ':' );
        if ( filterValues.Contains( rewardSplit[ 0 ] ) )
        {
            return string.Empty;
        }
        return reward;
    }

	public string GetLocation( int stageIndex )
	{
		if( metaMission == null )
		{
			return string.Empty;
		}

		if( metaMissionStages == null )
		{
			return string.Empty;
		}

		return metaMissionStages[ stageIndex ].StageSS.missionLocation;
    }

    /// <summary>
    /// After loading this is stageShowAsCompleted, so raid stages report completion from their
    /// damage totals, not from the server's Completed flag.
    /// </summary>
    public bool GetIsStageCompleted( int stageIndex )
    {
		if( metaMission == null )
		{
			return false;
		}

		if( metaMissionStages == null )
		{
			return false;
		}

		return stageShowAsCompleted[ stageIndex ];
	}

	public int GetStageWins( int stageIndex )
	{
		if( metaMission == null )
		{
			return 0;
		}

		if( metaMissionStages == null )
		{
			return 0;
		}

		// Win count taken straight from the stage record; 0 before stages load.
		return metaMissionStages[ stageIndex ].Won;
	}

	public int GetMaxBoxes( int stageIndex )
	{
		if( metaMission == null )
		{
			return 0;
		}

		if( metaMissionStages == null )
		{
			return 0;
		}

		// The stage's box cap, which MissionDetails2 also uses for the boxes-remaining count.
		return metaMissionStages[ stageIndex ].StageSS.boxCap;
	}

    public MissionData.DisplayType GetDisplayType()
    {
        if ( metaMission == null )
        {
            return MissionData.DisplayType.Unknown;
        }

        // An empty DisplayType string gives Unknown without calling EnumHelper.
        if ( metaMission.DisplayType.Length == 0 )
        {
            return MissionData.DisplayType.Unknown;
        }

		// EnumHelper maps the string to this enum by name, so the record's text has to match a
		// member name.
		return (MissionData.DisplayType)EnumHelper.EnumIntValue( typeof(MissionData.DisplayType), metaMission.DisplayType );
    }

    public string MissionRulesHeader( int stageIndex )
    {
        if ( metaMission == null )
        {
            return "NOT LOADED";
        }

        if ( metaMissionStages == null )
        {
            return "NOT LOADED";
        }

        // The text key is "MRULES_HDR_" plus the stage type, unless a non-empty rulesOverride
        // replaces the type. Type X with override Y looks up "MRULES_HDR_Y".
        StageSpreadSheet stageSS = metaMissionStages[ stageIndex ].StageSS;
        string missionType = stageSS.type;

        if ( stageSS.rulesOverride != null && stageSS.rulesOverride != string.Empty )
        {
            missionType = stageSS.rulesOverride;
        }

        return TextManager.TokenisedMsg( "MRULES_HDR_" + missionType );
    }

    public string MissionRules( int stageIndex )
    {
        if ( metaMission == null )
        {
            return "NOT LOADED";
        }

        if ( metaMissionStages == null )
        {
            return "NOT LOADED";
        }


        // Uses the same override rule as the header, with the "MRULES_" prefix.
        StageSpreadSheet stageSS = metaMissionStages[ stageIndex ].StageSS;
        string missionType = stageSS.type;

        if ( stageSS.rulesOverride != null && stageSS.rulesOverride != string.Empty )
        {
            missionType = stageSS.rulesOverride;
        }

        return TextManager.TokenisedMsg( "MRULES_" + missionType );
    }

    public string MissionDetails1( int stageIndex )
    {
        if ( metaMission == null )
        {
            return "NOT LOADED";
        }

        if ( metaMissionStages == null )
        {
            return "NOT LOADED";
        }

        // This key always uses the plain stage type; rulesOverride is not consulted here.
        return TextManager.TokenisedMsg( "MDETAILS1_" + metaMissionStages[ stageIndex ].StageSS.type );
    }

	public string MissionDetails2( int stageIndex )
	{
		if( metaMission == null )
		{
			return "NOT LOADED";
		}

		if( metaMissionStages == null )
		{
			return "NOT LOADED";
		}

		StageSpreadSheet stageSS = metaMissionStages[stageIndex].StageSS;

        string c = TextManager.TokenisedMsg( "MDETAILS2_" + stageSS.type );
		// Only deposit-box stages fill the <BOXESREMAINING> token; other stage types return the
		// text as looked up. The count is clamped at zero: boxCap 5 with 2 opened gives 3, and
		// with 7 opened gives 0.
		if( GetIsDepositBoxType( stageIndex ) )
		{
			int numBoxesRemaining = Mathf.Max( stageSS.boxCap - StageBoxesOpened( stageIndex ), 0 );
			c = c.Replace( "<BOXESREMAINING>", numBoxesRemaining.ToString() );
		}
		return c;
	}

	public string MissionDetails3( int stageIndex )
	{
		if( metaMission == null )
		{
			return "NOT LOADED";
		}

		if( metaMissionStages == null )
		{
			return "NOT LOADED";
		}

        // Called for its side effect of filling resolvedRewardsAreGuaranteed for this stage; the
        // returned array is discarded.
        RewardFriendlyIDs( stageIndex );
        bool rewardIsGuaranteed = true;
        if ( !resolvedRewardsAreGuaranteed.TryGetValue( stageIndex, out rewardIsGuaranteed ) )
        {
            // If no flag was stored, for example because the stage list was null when rewards were
            // resolved, the guaranteed wording is used.
            rewardIsGuaranteed = true; //default
        }

        // Reward lists that are not fully guaranteed get the Gacha wording, and fully guaranteed
        // lists get the Specified wording, both keyed by stage type.
        if( !rewardIsGuaranteed )
		{
			return TextManager.TokenisedMsg( "MDETAILS3Gacha_" + metaMissionStages[ stageIndex ].StageSS.type );
		}
		return TextManager.TokenisedMsg( "MDETAILS3Specified_" + metaMissionStages[ stageIndex ].StageSS.type );
	}

	public int MissionHighScore()
	{
		// Always the same constant, whatever the mission or its stages.
		return 100000;
	}

	public bool StandardMissionCompleted()
	{
		// Only Standard missions that are currently visible can count as completed.
		if( GetDisplayType() == DisplayType.Standard && IsVisible() )
		{
			int progression = MonoSingletonAuto<ProfileManager>.Instance.Progression();
			int missionProgression = VisibilityProgression();
            // A mission with no parseable progression criterion never counts as completed.
            if( missionProgression == -1 )
			{
				return false;
			}
			// Completion needs the player's progression to be strictly higher than the mission's
			// threshold. With player progression 10, a threshold of 9 is completed and a threshold
			// of 10 is not.
			if( missionProgression >= progression )
			{
				return false;
			}
            return true;
        }
        return false;
	}

	public string TimeAndStatus( bool showPrefix = true )
	{
        // Standard missions never show a timer: completed comes first, then waiting to claim, then
        // play now.
        if ( GetDisplayType() == DisplayType.Standard )
		{
			if( StandardMissionCompleted() )
			{
				return TextManager.Msg( "JOBLIST_Completed" );
			}
			if( WaitingForRewards() )
			{
				return TextManager.Msg( "JOBLIST_CompletedClaimRewards" );
			}
			return TextManager.Msg( "JOBLIST_PlayNow" );
        }
        else
        {
            // For timed missions, the time left can be wrapped in the "active" message, and a
            // claim prompt is appended when a finished stage is waiting for rewards.
            if( Active() )
            {
                string timeLeftStr = MenuMode_Helpers.FormatTime( RemainingTime() );
                string msg = timeLeftStr;
                if( showPrefix )
                {
                    msg = TextManager.Msg( "JOBLIST_JobActiveTime" ).Replace( "<VALUE>", timeLeftStr );
                }
                if( WaitingForRewards() )
                {
                    msg += " " + TextManager.Msg( "JOBLIST_ClaimRewards" );
                }
                return msg;
            }

            // A mission that is not active but still has finished, unclaimed stage results shows
            // the claim message, not a start countdown.
            if( WaitingForRewards() )
            {
                return TextManager.Msg( "JOBLIST_CompletedClaimRewards" );
            }

            // Otherwise the text is the time until start, optionally wrapped in the start message.
            string timeTillStart = MenuMode_Helpers.FormatTime( TimeTillStart() );
            if( showPrefix )
            {
                return TextManager.Msg( "JOBLIST_JobStartTime" ).Replace( "<VALUE>", timeTillStart );
            }

            return timeTillStart;
        }
	}
    /// <summary>
    /// Same as TimeAndStatus except in the timed branch: no claim suffix while active, and plain
    /// "completed" when rewards are waiting after the mission ends. The Standard branch still shows
    /// the claim text.
    /// </summary>
    public string TimeAndStatusNoRewards( bool showPrefix = true )
    {
        if ( GetDisplayType() == DisplayType.Standard )
        {
            if ( StandardMissionCompleted() )
            {
                return TextManager.Msg( "JOBLIST_Completed" );
            }
            if ( WaitingForRewards() )
            {
                return TextManager.Msg( "JOBLIST_CompletedClaimRewards" );
            }
            return TextManager.Msg( "JOBLIST_PlayNow" );
        }
        else
        {
            if ( Active() )
            {
                string timeLeftStr = MenuMode_Helpers.FormatTime( RemainingTime() );
                string msg = timeLeftStr;
                if ( showPrefix )
                {
                    msg = TextManager.Msg( "JOBLIST_JobActiveTime" ).Replace( "<VALUE>", timeLeftStr );
                }
                return msg;
            }

            if ( WaitingForRewards() )
            {
                return TextManager.Msg( "JOBLIST_Completed" );
            }

            string timeTillStart = MenuMode_Helpers.FormatTime( TimeTillStart() );
            if ( showPrefix )
            {
                return TextManager.Msg( "JOBLIST_JobStartTime" ).Replace( "<VALUE>", timeTillStart );
            }
            return timeTillStart;
        }
    }

	public string StatusClaimText()
	{
        // Only timed missions produce a claim prompt here. Standard missions always get an empty
        // string.
        if ( GetDisplayType() != DisplayType.Standard )
        {
            if( WaitingForRewards() )
            {
                return TextManager.Msg( "JOBLIST_ClaimRewards" );
            }
        }
		return string.Empty;
	}

	public bool GetIsNearEnd()
	{
		if ( GetDisplayType() == DisplayType.Standard )
		{
			return false;
		}
		// Because GetRevealState puts Rewards ahead of Active, a mission with claimable rewards
		// never reports near end, even inside its last 30 minutes.
		RevealState state = GetRevealState();
		if( state != RevealState.Active )
		{
			return false;
		}
		return NearEnd();
	}	
		
    /// <summary>
    /// Active missions with less than this much time left count as near end and turn the warning
    /// colour.
    /// </summary>
    static TimeSpan nearEndDuration = new TimeSpan( 0, 30, 0 );
	/// <summary>
	/// Status colours returned by TimeAndStatusRGB, one per display case.
	/// </summary>
	static readonly Color rgbUpcomingPeek = new Color32( 128, 128, 128, 255 );
	static readonly Color rgbUpcomingReveal = new Color32( 200, 255, 200, 255 );
	static readonly Color rgbActive = new Color32( 255, 181, 19, 255 );
	static readonly Color rgbActiveWarning = new Color32( 255, 32, 32, 255 );
    static readonly Color rgbExpired = new Color32( 128, 128, 128, 255 );
	static readonly Color rgbRewards = new Color32( 255, 181, 19, 255 );
	static readonly Color rgbLadderCompleted = new Color32( 32, 127, 0, 255 );
	static readonly Color rgbLadderPlayable = new Color32( 255, 181, 19, 255 );
    static readonly Color rgbUnknown = new Color32( 255, 255, 255, 255 );

    public Color TimeAndStatusRGB()
	{
        // Standard missions use only the two ladder colours. Timed missions are coloured by
        // GetRevealState, and Hidden falls through to rgbUnknown.
        if ( GetDisplayType() == DisplayType.Standard )
		{
			if( StandardMissionCompleted() )
			{
				return rgbLadderCompleted;
			}
			return rgbLadderPlayable;
		}

		RevealState state = GetRevealState();
		if( state == RevealState.Peek )
		{
			return rgbUpcomingPeek;
		}
		if( state == RevealState.Reveal )
		{
			return rgbUpcomingReveal;
		}
		if( state == RevealState.Active )
		{
			if( NearEnd() )
			{
				return rgbActiveWarning;
            }
			return rgbActive;
		}
		if( state == RevealState.Expired )
		{
			return rgbExpired;
        }
		if( state == RevealState.Rewards )
		{
			return rgbRewards;
        }
		return rgbUnknown;
	}

	public ServerTime EndTime()
	{
		return endTime;
	}

	public ServerTime StartTime()
	{
		return metaMission.StartDT;
	}

	public TimeSpan RemainingTime()
	{
		// Zero whenever the mission is not active, whether it has not started or has already
		// ended.
		if( !Active() )
		{
			return new TimeSpan(0,0,0);
		}
		return EndTime().AbsSpanFromServer();
	}

	public TimeSpan TimeTillStart()
	{
		// Zero while active. Otherwise it is the span between server time and the start time.
		if( Active() )
		{
			return new TimeSpan(0,0,0);
		}
		return StartTime().AbsSpanFromServer();
	}

	public TimeSpan AbsPeekTime()
	{
		// PTime is read as whole hours and its sign is ignored, so -24 and 24 both give a 24-hour
		// peek window.
		return new TimeSpan( Mathf.Abs( metaMission.PTime ), 0, 0 );
	}

	public TimeSpan AbsRevealTime()
	{
		// Like AbsPeekTime, but for the reveal window from RTime.
		return new TimeSpan( Mathf.Abs( metaMission.RTime ), 0, 0 );
	}

	public bool Active()
	{
		// True only when the start is in the past and the end is still in the future.
		return ( StartTime().IsInThePast() && EndTime().IsInTheFuture() );
	}

	public bool Pending()
	{
		if( Active() )
		{
			return false;
		}
		// True when the start is closer than the peek window. With PTime 24 and a start 10 hours
		// away this is true; with the start 30 hours away it is false.
		return ( TimeTillStart() < AbsPeekTime() );
	}

	public bool NearEnd()
	{
		if( Active() )
		{
			// True only while active with under 30 minutes left: 29 minutes gives true, 31 gives
			// false.
			return ( RemainingTime() < nearEndDuration );
		}
		return false;
	}

	public bool Reveal()
	{
		if( Active() )
		{
			return false;
		}
		// Same test as Pending, but against the reveal window.
		return ( TimeTillStart() < AbsRevealTime() );
	}

	public RevealState GetRevealState()
	{
		if( WaitingForRewards() )
		{
			return RevealState.Rewards;
		}
		if( Active() )
		{
			return RevealState.Active;
		}
		// Reveal is tested before Pending. With PTime 48 and RTime 12, a start 20 hours away gives
		// Peek and a start 5 hours away gives Reveal.
		if( Reveal() )
		{
			return RevealState.Reveal;
		}
		if( Pending() )
		{
			return RevealState.Peek;
		}
		return RevealState.Hidden;
	}

	// stage is awaiting rewards after being cleared
	public bool WaitingForRewards()
	{
		// Pending results alone are not enough. At least one must have total damage at or above
		// its stage's boss health, and results with no stage data are skipped.
		if( !HasPendingResults() )
		{
			return false;
		}

		int completedPendingStages = CountCompletedPendingStages();
		if( completedPendingStages <= 0 )
		{
			return false;
		}

		return true;
	}

    // column of criteria fields, in Google docs
    public bool SatisfyEntryCriteria()
    {
        // Checks the stage chosen by SelectStage.
        return SatisfyEntryCriteria( selectedStage );
    }

    public bool SatisfyEntryCriteria( int stageIndex )
    {
        // Requirements are resolved first so each one's passed flag reflects the current profile
        // before it is read.
        MissionRequirement.ResolveRequirements( EntryRequirements( stageIndex ) );

        foreach ( MissionRequirement requirement in EntryRequirements( stageIndex ) )   // specific checks
        {
            // Any requirement not passed fails entry, and jigsaw requirements must pass this check
            // before the weapon checks run.
            if ( !requirement.passed )
            {
                return false;
            }

            MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.DummyCardFromFriendlyID( requirement.friendlyID );
            // Jigsaw requirements also check the equipped melee weapon: the requirement's
            // friendlyID must begin with that weapon's jigsaw prefix.
            if ( metaCard.IsJigsawCard() )
            {
                MetaCard meleeWeapon = MonoSingletonAuto<ProfileManager>.Instance.FindCard( MonoSingletonAuto<ProfileManager>.Instance.GetWeapon() );
                WeaponBaseCardDefinition meleeWeaponCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( meleeWeapon.externalID ) as WeaponBaseCardDefinition;

                if ( !requirement.friendlyID.StartsWith( meleeWeaponCardDef.jigsawFriendlyID ) )
                {
                    return false;
                }

                // A non-negative param is a minimum: every non-Skin craft part must have rarity
                // index × 5 of at least param. With param 15, index 2 gives 10 and fails; index 3
                // gives 15 and passes.
                if ( requirement.param >= 0 )
                {
                    foreach ( string cardID in meleeWeapon.Data )
                    {
                        MetaCard craftPart = MonoSingletonAuto<ProfileManager>.Instance.FindCard( new MetaID( cardID ) );
                        WeaponCraftPartCardDefinition partCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( craftPart.externalID ) as WeaponCraftPartCardDefinition;

                        int currentRarity = EnumHelper.EnumIntValue( typeof( CardRarity ), partCardDef.rarity );

                        // we multiple our enums by 5, because CraftPartLevel stars from 5 upwards - is 1to1 map between enum index (0..8) and 5 to 45
                        if ( (currentRarity * 5) < requirement.param && partCardDef.partType != "Skin" )
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // A negative param is a maximum of -param: every non-Skin part must have
                    // rarity index × 5 of at most -param. With param -20, index 5 gives 25 and
                    // fails; index 4 gives 20 and passes.
                    foreach ( string cardID in meleeWeapon.Data )
                    {
                        MetaCard craftPart = MonoSingletonAuto<ProfileManager>.Instance.FindCard( new MetaID( cardID ) );
                        WeaponCraftPartCardDefinition partCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( craftPart.externalID ) as WeaponCraftPartCardDefinition;

                        int currentRarity = EnumHelper.EnumIntValue( typeof( CardRarity ), partCardDef.rarity );

                        // we multiple our enums by 5, because CraftPartLevel stars from 5 upwards - is 1to1 map between enum index (0..8) and 5 to 45
                        if ( ( currentRarity * 5 ) > -requirement.param && partCardDef.partType != "Skin" )
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true as soon as any jigsaw requirement fails the weapon prefix or the part rarity
    /// checks, using the same thresholds as SatisfyEntryCriteria. Passed flags are never read here,
    /// so other unmet requirements do not affect the result. With no jigsaw requirement, or all
    /// weapon checks met, it returns false.
    /// </summary>
    public bool FailWeaponRequirements( int stageIndex )  // gets all other requirements minus weapon failure - prepares for a weapon skip
    {
        MissionRequirement.ResolveRequirements( EntryRequirements( stageIndex ) );

        foreach ( MissionRequirement requirement in EntryRequirements( stageIndex ) )   // specific checks
        {
            MetaCard metaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.DummyCardFromFriendlyID( requirement.friendlyID );
            if ( metaCard.IsJigsawCard() )
            {
                MetaCard meleeWeapon = MonoSingletonAuto<ProfileManager>.Instance.FindCard( MonoSingletonAuto<ProfileManager>.Instance.GetWeapon() );
                WeaponBaseCardDefinition meleeWeaponCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( meleeWeapon.externalID ) as WeaponBaseCardDefinition;

                if ( !requirement.friendlyID.StartsWith( meleeWeaponCardDef.jigsawFriendlyID ) )
                {
                    return true; //wrong mission for weapon
                }

                if ( requirement.param >= 0 )
                {
                    foreach ( string cardID in meleeWeapon.Data )
                    {
                        MetaCard craftPart = MonoSingletonAuto<ProfileManager>.Instance.FindCard( new MetaID( cardID ) );
                        WeaponCraftPartCardDefinition partCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( craftPart.externalID ) as WeaponCraftPartCardDefinition;

                        int currentRarity = EnumHelper.EnumIntValue( typeof( CardRarity ), partCardDef.rarity );

                        // we multiple our enums by 5, because CraftPartLevel stars from 5 upwards - is 1to1 map between enum index (0..8) and 5 to 45
                        if ( ( currentRarity * 5 ) < requirement.param && partCardDef.partType != "Skin" )
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    foreach ( string cardID in meleeWeapon.Data )
                    {
                        MetaCard craftPart = MonoSingletonAuto<ProfileManager>.Instance.FindCard( new MetaID( cardID ) );
                        WeaponCraftPartCardDefinition partCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( craftPart.externalID ) as WeaponCraftPartCardDefinition;

                        int currentRarity = EnumHelper.EnumIntValue( typeof( CardRarity ), partCardDef.rarity );

                        // we multiple our enums by 5, because CraftPartLevel stars from 5 upwards - is 1to1 map between enum index (0..8) and 5 to 45
                        if ( ( currentRarity * 5 ) > -requirement.param && partCardDef.partType != "Skin" )
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public IList<MissionRequirement> EntryRequirements()
    {
        return EntryRequirements( selectedStage );
    }

    public IList<MissionRequirement> EntryRequirements( int stageIndex )
    {
        // Before stages load, this returns a new empty list that is not stored anywhere.
        if ( metaMissionStages == null )
        {
            return new List<MissionRequirement>();
        }

        return allEntryRequirements[ stageIndex ];
    }

    public int EntryRequirementsGoldCost()
    {
        return EntryRequirementsGoldCost( selectedStage );
    }
    public int EntryRequirementsGoldCost( int stageIndex )
    {
        // The cost is worked out once per stage from the passed flags at the time of the first
        // call; after that the stored value is returned as it is. It expects stages to be loaded,
        // because allSkipCosts is created only in EnumerateStages_Async.
        if ( allSkipCosts[ stageIndex ] == -1 )
        {
            IList<MissionRequirement> entryRequirements = EntryRequirements( stageIndex );
            int localSkipCost = 0;
            foreach ( MissionRequirement requirement in entryRequirements )   // specific checks
            {
                if ( !requirement.passed )
                {
                    string rawStr = requirement.rawRequirement;
                    // Commodity requirements have the form "id:amount". Cash is converted to gold
                    // through MetaConstsManager.CashToGold, gold is added as it is, and any other
                    // commodity adds nothing.
                    if ( MonoSingletonAuto<ProfileManager>.Instance.GetIsCommodity( rawStr ) )
                    {
                        string[] split = rawStr.Split( ':' );
                        if ( split[ 0 ] == "commodityCash" )
                        {
                            int cashAmount = int.Parse( split[ 1 ] );
                            localSkipCost += MetaConstsManager.CashToGold( cashAmount );
                        }
                        else if ( split[ 0 ] == "commodityGold" )
                        {
                            int goldAmount = int.Parse( split[ 1 ] );
                            localSkipCost += goldAmount;
                        }
                        else
                        {
                            // not considered to be purchasable
                        }
                    }
                    else
                    {
                        // Card requirements are priced by the first purchase item listed for that
                        // card, and only if it can be bought with gold. An unmet
                        // "commodityGold:50" plus a card costing 30 gold gives a cost of 80.
                        List<PurchaseItem> items = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID( requirement.rawRequirement );
                        if ( items != null && items.Count > 0 )
                        {
                            PurchaseItem purchaseItem = items[ 0 ];
                            if ( purchaseItem.CanBuyWithGold )
                            {
                                localSkipCost += purchaseItem.GoldCost;
                            }
                        }
                    }
                }
            }
            allSkipCosts[ stageIndex ] = localSkipCost;
        }
        return allSkipCosts[ stageIndex ];
    }
    public bool IsAvailable()
    {
        // First check version
        if( !MonoSingletonAuto<MissionManager>.Instance.CheckClientMissionCompatibility( metaMission.dataVersion ) )
        {
            return false;
        }

        // DEBUG missions skip the visibility criteria. They are available only if their UID
        // appears in the armoured-car or PvP UID lists.
        if( GetDisplayType() == DisplayType.DEBUG )
        {
            if( Array.FindIndex( MetaConstsManager.metaConsts.armouredCarMissionUIDs, x => x == UID() ) != -1 )
            {
                return true;
            }
            if( Array.FindIndex( MetaConstsManager.metaConsts.pvpMissionUIDs, x => x == UID() ) != -1 )
            {
                return true;
            }
            return false;
        }

        List<string> visibilityCriteriaResult = MonoSingletonAuto<ProfileManager>.Instance.CheckCriteria( metaMission.CriteriaVisibility );
        // Any entry in the list returned by CheckCriteria makes the mission unavailable; only an
        // empty list lets it through.
        if( visibilityCriteriaResult.Count > 0 )
        {
            return false;
        }
        return true;
    }

    public bool IsVisible()
    {
        // First check version
		if (!MonoSingletonAuto<MissionManager>.Instance.CheckClientMissionCompatibility(metaMission.dataVersion))
		{
			return false;
		}

        // Unlike IsAvailable, DEBUG missions are never visible, even when their UID is in one of
        // the configured lists.
        if ( GetDisplayType() == DisplayType.DEBUG )
        {
            return false;
        }
		
		// To see the mission, all visibility criteria need passing
		List<string> visibilityCriteriaResult = MonoSingletonAuto<ProfileManager>.Instance.CheckCriteria(metaMission.CriteriaVisibility);
		if (visibilityCriteriaResult.Count > 0)
		{
			return false;
		}

		return true;
	}

    // mission progression index
    private int VisibilityProgression()
    {
		// Takes the first visibility criterion containing "commodityProgression". It must split
		// into exactly two parts with an integer second part, so "commodityProgression:12" gives
		// 12. A missing criterion, the wrong number of parts, or a non-integer gives -1.
		int commodityProgressionIndex =  Array.FindIndex( metaMission.CriteriaVisibility, x => x.Contains("commodityProgression") );
		if( commodityProgressionIndex == -1 )
		{
			return -1;
		}

		string[] splitSRP = metaMission.CriteriaVisibility[commodityProgressionIndex].Split( ':' );
		if( splitSRP.Length != 2 )
		{
			return -1;
		}

        int result;
        if ( !int.TryParse( splitSRP[ 1 ], out result ) )
        {
            return -1;
        }

        return result;
    }

    public int CashReward( int stageIndex )
    {
        string rewardStr = CashRewardString( stageIndex );
        // A stage with no cash reward yields "-1" from RewardValueString, so this returns -1;
        // int.Parse throws if the amount text is not an integer.
        return int.Parse( rewardStr );
    }

    public string CashRewardString( int stageIndex )
    {
        return RewardValueString( stageIndex, "commodityCash" );
    }

    public int XPReward( int stageIndex )
    {
        string rewardStr = XPRewardString( stageIndex );
        // Same as CashReward, for the XP commodity.
        return int.Parse( rewardStr );
    }

    public string XPRewardString( int stageIndex )
    {
        return RewardValueString( stageIndex, "commodityXP" );
    }

    private string RewardValueString( int stageIndex, string rewardID )
    {
        string[] rewards = RewardFriendlyIDs( stageIndex );
        // Takes the first resolved reward whose text contains the id followed by a colon, and
        // returns the part after the first colon. "commodityXP:250" gives "250".
        string targetReward = Array.Find( rewards, x => x.Contains( rewardID + ":" ) );
        if ( targetReward == null )
        {
            return "-1";
        }

        string[] tokens = targetReward.Split( ':' );
        if ( tokens.Length == 1 )
        {
            return "-1";
        }

        return tokens[ 1 ];
    }

    public string BestRewardString()
    {
        // The list is filled only while it is empty. The "commodityCash:0" fallback below keeps it
        // non-empty afterwards, so the work is done once per instance.
        if ( resolvedBestRewards.Count == 0 )
        {
            if ( metaMission.BestRewards != null )
            {
                List<string> rewards = new List<string>();
                rewards = MetaGachaManager.ExpandRewards( metaMission.BestRewards );
				foreach(string reward in rewards)
				{
					// Filtered card rewards come back as empty strings and are left out.
					string filter = FilterReward(reward);
					if( filter != string.Empty )
					{
						resolvedBestRewards.Add(filter);
					}
				}
            }
            if ( resolvedBestRewards.Count == 0 )
            {
                resolvedBestRewards.Add( "commodityCash:0" );
            }
        }

        // Only the first surviving best reward is returned.
        return resolvedBestRewards[ 0 ];
    }

    public void EnumerateStages( ServerDataManager.ServerResponseDel del )
    {
        // The coroutine runs on the MissionManager singleton, because this class is not a
        // MonoBehaviour and cannot start coroutines itself.
        MonoSingletonAuto<MissionManager>.Instance.StartCoroutine( EnumerateStages_Async( del ) );
    }

    IEnumerator EnumerateStages_Async( ServerDataManager.ServerResponseDel del )
    {
        bool responseComplete = false;
        bool responseError = false;

        // Stages are fetched only once. If they are already loaded, the coroutine goes straight to
        // reporting success through del.
        if ( metaMissionStages == null )
        {
            MonoSingletonAuto<MissionManager>.Instance.RequestCachedStagesData( metaMission.UID,
                delegate ( List<MetaStage> stages, bool error )
                {
                    responseComplete = true;
                    responseError = error;
                    // The stage list is stored inside the callback before the error flag is
                    // checked below.
                    metaMissionStages = stages;

                    return true;
                } );

            // Waits one frame at a time until the request callback has run.
            while ( !responseComplete )
            {
                yield return null;
            }

            if ( responseError )
            {
                del( true );
                yield break;
            }

            // Loading resets the selection to the first stage.
            selectedStage = 0;

            List<MetaStage> stageList = metaMissionStages;

            runtimeStages = new List<RuntimeMissionStage>();
            foreach ( MetaStage stage in stageList )
            {
                runtimeStages.Add( new RuntimeMissionStage( stage.StageSS, metaMission.UID ) );
            }

            allEntryRequirements = new List<List<MissionRequirement>>();
            allSkipCosts = new List<int>();

            foreach ( MetaStage stage in stageList )
            {
                List<MissionRequirement> missionRequirementList = new List<MissionRequirement>();
                foreach ( string cardID in stage.StageSS.entryCriteria )
                {
                    missionRequirementList.Add( new MissionRequirement( cardID ) );
                }

                allEntryRequirements.Add( missionRequirementList );
                // The -1 sentinel tells EntryRequirementsGoldCost that this stage's cost still has
                // to be computed.
                allSkipCosts.Add( -1 );
                // Passed flags are resolved once at load. SatisfyEntryCriteria and
                // FailWeaponRequirements resolve them again on each call.
                MissionRequirement.ResolveRequirements( missionRequirementList );
            }

            // Counts the stage position; it is passed to the per-stage box and damage requests and
            // goes up once per stage.
            int i = 0;

            stageBossDamage = new List<int>();
            stageShowAsCompleted = new List<bool>();
            stageRewardsCollected = new List<bool>();
            stageBoxesOpened = new List<int>();
            foreach ( MetaStage stage in metaMissionStages )
            {
                stageRewardsCollected.Add( stage.Completed );
                int totalDamage = 0;
                // For a deposit-box stage, the box statuses for stage i are requested. The opened
                // count is then read from the profile manager right after that request completes,
                // before the next stage's request starts.
                if ( MonoSingletonAuto<MissionManager>.Instance.IsDepositBoxType( stage.StageSS.type ) )
                {
                    responseComplete = false;
                    MonoSingletonAuto<ProfileManager>.Instance.RequestBoxStatuses( metaMission.UID, i, delegate ( bool error )
                    {
                        responseComplete = true;
                        responseError = error;
                    } );

                    while ( !responseComplete )
                    {
                        yield return null;
                    }

                    // Any failed per-stage request ends loading early and reports an error,
                    // leaving the per-stage lists only partly filled.
                    if ( responseError )
                    {
                        del( true );
                        yield break;
                    }

                    stageBoxesOpened.Add( MonoSingletonAuto<ProfileManager>.Instance.BoxStatuses.Count );
                }
                else
                {
                    stageBoxesOpened.Add( 0 );
                }

                bool showAsCompleted = stage.Completed;
                if ( MonoSingletonAuto<MissionManager>.Instance.IsRaidType( stage.StageSS.type ) )
                {
                    // A raid stage on a mission still in its peek window is not queried: it shows
                    // zero damage and is not completed.
                    if ( Pending() )
                    {
                        totalDamage = 0;
                        showAsCompleted = false;
                    }
                    else
                    {
                        responseComplete = false;
                        MonoSingletonAuto<ProfileManager>.Instance.RequestTotalDamage( metaMission.UID, i, delegate ( bool error )
                        {
                            responseComplete = true;
                            responseError = error;
                        } );

                        while ( !responseComplete )
                        {
                            yield return null;
                        }

                        if ( responseError )
                        {
                            del( true );
                            yield break;
                        }

                        // A raid stage counts as completed once its server damage total reaches
                        // boss health, even if the stage record says otherwise.
                        showAsCompleted = MonoSingletonAuto<ProfileManager>.Instance.TotalDamage >= stage.StageSS.bossHealth;
                        totalDamage = MonoSingletonAuto<ProfileManager>.Instance.TotalDamage;
                    }
                }

                // Damage is clamped to boss health: bossHealth 1000 with 1250 damage is stored as
                // 1000. RemainingBossHealth depends on this so it never goes below zero.
                if ( totalDamage > stage.StageSS.bossHealth )
                {
                    totalDamage = stage.StageSS.bossHealth;
                }
                stageShowAsCompleted.Add( showAsCompleted );
                stageBossDamage.Add( totalDamage );

                i++;
            }
        }
        // del is called here with responseError, which is false when stages were already loaded or
        // every request succeeded.
        if ( del != null )
        {
            del( responseError );
        }
    }

    public void SelectStage( int stage )
    {
        if ( metaMissionStages != null )
        {
            // Indices outside the loaded range, and any call made before stages load, leave the
            // selection unchanged without reporting anything.
            if ( stage >= 0 && stage < metaMissionStages.Count )
            {
                selectedStage = stage;
            }
        }
    }

    public int SelectedStage()
    {
        return selectedStage;
    }

    public int NumMetaStages()
    {
        // Stage count from the mission record, available before the stage list has been fetched.
        return metaMission.NumStages;
    }

    public int NumStages()
    {
        if ( metaMissionStages != null )
        {
            // Count of fetched stages, 0 until they load.
            return metaMissionStages.Count;
        }
        return 0;
    }

    public int SelectedStageTime()
    {
        if ( runtimeStages == null )
        {
            return 1234;
        }

        return runtimeStages[ selectedStage ].timeLimit;
    }

    public bool IsSwat()
    {
        IList<string> enemyDeckList;
        // A SWAT mission is one where the first entry in the selected stage's "grunt" enemy deck
        // contains "Swat".
        if ( runtimeStages[ selectedStage ] != null
            && runtimeStages[ selectedStage ].enemyDeckMap.TryGetValue( "grunt", out enemyDeckList ) )
        {
            if ( enemyDeckList.Count > 0 )
            {
                if ( enemyDeckList[ 0 ].Contains( "Swat" ) )
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsBoss()
    {
        if ( metaMission != null )
        {
            // The same three mission type names decide whether GetEnemyIcons adds a boss icon.
            if ( metaMission.MissionType == "BossHits" ||
                metaMission.MissionType == "RaidBoss" ||
                metaMission.MissionType == "CartelRaidBoss" )
            {
                return true;
            }
        }
        return false;
    }

    public List<Material> GetEnemyIcons()
    {
        // Icon index 1 is used when the first grunt deck entry contains "Crew"; every other case,
        // including no grunt deck, uses index 0.
        int iconIndex = 0;

        List<Material> iconMaterials = new List<Material>();

        if ( runtimeStages[ selectedStage ] != null )
        {
            // Logic to select colour / type of gang
            IList<string> enemyDeckList;
            if ( runtimeStages[ selectedStage ].enemyDeckMap.TryGetValue( "grunt", out enemyDeckList ) )
            {
                if ( enemyDeckList.Count > 0 )
                {
                    if ( enemyDeckList[ 0 ].Contains( "Crew" ) )
                    {
                        iconIndex = 1;
                    }
                    else if ( enemyDeckList[ 0 ].Contains( "Swat" ) )
                    {
                        iconIndex = 0;
                    }
                }
            }

            // The grunt icon always comes first in the list.
            iconMaterials.Add( MonoSingleton<MenuController>.Instance.uiMaterials.material_GruntIcon[ iconIndex ] );

            // At most one commander icon is added, for the first action stage whose name contains
            // that token.
            foreach ( string entryStage in runtimeStages[ selectedStage ].actionStages )
            {
                if ( entryStage.Contains( "_12b_" ) )
                {
                    iconMaterials.Add( MonoSingleton<MenuController>.Instance.uiMaterials.material_CommanderIcon[ iconIndex ] );
                    break;
                }
            }

            if ( metaMission.MissionType == "BossHits" ||
                    metaMission.MissionType == "RaidBoss" ||
                    metaMission.MissionType == "CartelRaidBoss" )
            {
                iconMaterials.Add( MonoSingleton<MenuController>.Instance.uiMaterials.material_BossIcon[ iconIndex ] );
            }

            // If there is no commander or boss icon, one alternate grunt icon is added so the list
            // holds two icons. It is only added if the A variant exists.
            if ( iconMaterials.Count < 2 )
            {
                if ( MonoSingleton<MenuController>.Instance.uiMaterials.material_AlternateGruntIconA[ iconIndex ] != null )
                {
                    if ( MonoSingleton<MenuController>.Instance.uiMaterials.material_AlternateGruntIconB[ iconIndex ] != null )
                    {
                        // Random.Range with int arguments returns 0–99, so A and B each have a 50%
                        // chance when both exist.
                        iconMaterials.Add( ( UnityEngine.Random.Range( 0, 100 ) < 50 ) ? MonoSingleton<MenuController>.Instance.uiMaterials.material_AlternateGruntIconA[ iconIndex ] : MonoSingleton<MenuController>.Instance.uiMaterials.material_AlternateGruntIconB[ iconIndex ] );
                    }
                    else
                    {
                        iconMaterials.Add( MonoSingleton<MenuController>.Instance.uiMaterials.material_AlternateGruntIconA[ iconIndex ] );
                    }
                }
            }
        }

        return iconMaterials;
    }

    public bool GetIsRaidType( int stageIndex )
    {
        // All three stage type checks return false before stages load and pass the stage's type
        // string to MissionManager for classification.
        if ( metaMissionStages == null )
        {
            return false;
        }
        MetaStage stage = metaMissionStages[ stageIndex ];
        return MonoSingletonAuto<MissionManager>.Instance.IsRaidType( stage.StageSS.type );
    }

    public bool GetIsDepositBoxType( int stageIndex )
    {
        if ( metaMissionStages == null )
        {
            return false;
        }
        MetaStage stage = metaMissionStages[ stageIndex ];
        return MonoSingletonAuto<MissionManager>.Instance.IsDepositBoxType( stage.StageSS.type );
    }

    public bool GetIsCartelType( int stageIndex )
    {
        if ( metaMissionStages == null )
        {
            return false;
        }
        MetaStage stage = metaMissionStages[ stageIndex ];
        return MonoSingletonAuto<MissionManager>.Instance.IsCartelType( stage.StageSS.type );
    }

    public float RemainingNormalisedBossHealth()
    {
        return RemainingNormalisedBossHealth( selectedStage );
    }

    public float RemainingNormalisedBossHealth( int stageIndex )
    {
        if ( metaMissionStages == null )
        {
            // Returns 2.0 before stages load; loaded stages give values in the 0–1 range.
            return 2.0f;
        }
        MetaStage stage = metaMissionStages[ stageIndex ];
        int damage = stageBossDamage[ stageIndex ];

        // countdown is always true here, so the result is the fraction of health left: undamaged
        // gives 1.0, and 250 damage against 1000 health gives 0.75.
        bool countdown = true;  // if in playback mode then we tell bossbar to counting back from 100% based on the previous playback result
        if ( damage == 0 )
        {
            return countdown ? 1.0f : 0.0f;
        }

        float normalDamage = (float)damage / (float)stage.StageSS.bossHealth;
        if ( countdown )
        {
            return 1.0f - normalDamage;
        }
        return normalDamage;
    }

    public int RemainingBossHealth()
    {
        if ( metaMissionStages == null )
        {
            return 0;
        }

        MetaStage stage = metaMissionStages[ selectedStage ];
        int damage = stageBossDamage[ selectedStage ];

        // Damage was clamped to bossHealth at load, so the result is at least zero.
        return ( stage.StageSS.bossHealth - damage );
    }

    public int StartingBossHealth()
    {
        if ( metaMissionStages == null )
        {
            return 0;
        }

        MetaStage stage = metaMissionStages[ selectedStage ];
        return stage.StageSS.bossHealth;
    }

    public int StageBoxesOpened( int stageIndex )
    {
        if ( metaMissionStages == null )
        {
            return 0;
        }

        // Guarded three ways: no stages, no box list yet, or an index past the list all give 0.
        if ( stageBoxesOpened == null )
        {
            return 0;
        }

        if ( stageIndex >= stageBoxesOpened.Count )
        {
            return 0;
        }

        return stageBoxesOpened[ stageIndex ];
    }

    // ---- Specialised Mission Info ---- 

    // CARTEL

    public bool IsCartelMission()
    {
        // A case-sensitive comparison of the raw DisplayType string with the enum name, which does
        // not go through EnumHelper.
        return metaMission.DisplayType == DisplayType.Cartel.ToString();
    }

    public bool IsCartelMissionPlayable()
    {
        // Missions that are not cartel missions always count as playable here.
        if ( !IsCartelMission() )
        {
            return true;
        }

        // A cartel mission needs the player to belong to a cartel, the cartel data to be loaded,
        // and at least the configured minimum number of members.
        if ( !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() )
        {
            return false;
        }

        if ( MonoSingletonAuto<ProfileManager>.Instance.CartelData == null )
        {
            return false;
        }

        if ( MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers < MetaConstsManager.metaConsts.cartelMinMembersForMission )
        {
            return false;
        }

        return true;
    }

    // SPECIAL

    public bool IsSpecialMission()
    {
        return metaMission.DisplayType == DisplayType.Special.ToString();
    }

    public bool IsSpecialMissionPlayable()
    {
        // Missions that are not special always pass. A special mission needs the player's
        // progression to be at least the configured unlock level.
        if ( !IsSpecialMission() )
        {
            return true;
        }

        if ( MonoSingletonAuto<ProfileManager>.Instance.Progression() < MetaConstsManager.metaConsts.specialMissionUnlockProgression )
        {
            return false;
        }

        return true;
    }

    // ARMOURED CAR

    public bool IsArmouredCarMission()
    {
        // Armoured car missions are identified only by their UID being in the configured list, not
        // by display type.
        if ( Array.FindIndex( MetaConstsManager.metaConsts.armouredCarMissionUIDs, x => x == metaMission.UID ) != -1 )
        {
            return true;
        }

        return false;
    }


    // ---- Rewards code ---- 

    public void AddPendingStageResults( List<MetaStageResults> results )
    {
        // Appends the results without checking for duplicates. EnumeratePendingResults_Async later
        // rebuilds the list from the server.
        pendingStageResults.AddRange( results );
    }

    public bool HasPendingResults()
    {
        return pendingStageResults.Count > 0;
    }

    public IEnumerator EnumeratePendingResults_Async( ServerDataManager.ServerResponseDel del )
    {
        // With no pending results, del is called with true and nothing is requested.
        if ( !HasPendingResults() )
        {
            del( true );
            yield break;
        }

        bool requestComplete = false;
        bool requestError = false;

        List<MetaStageResults> newStageResults = new List<MetaStageResults>();
        // Results are refreshed one at a time. Each request is awaited, and the matching entries
        // are then copied out of the profile manager's shared StageResults.
        foreach ( MetaStageResults stage in pendingStageResults )
        {
            requestComplete = false;
            MonoSingletonAuto<ProfileManager>.Instance.RequestStageResults( stage.UID,
                delegate ( bool error )
                {
                    requestComplete = true;
                    requestError = error;
                } );

            while ( !requestComplete )
            {
                yield return null;
            }

            if ( requestError )
            {
                del( true );
                yield break;
            }

            foreach ( MetaStageResults newStage in MonoSingletonAuto<ProfileManager>.Instance.StageResults )
            {
                if ( stage.UID == newStage.UID )
                {
                    newStageResults.Add( newStage );
                }
            }
        }

        // The list is replaced as a whole, so any pending result the server did not return again
        // is dropped.
        pendingStageResults = newStageResults;

        //missions are still active, but ended so close all open pending results
        if ( !Active() )
        {
            List<MetaStageResults> closeResults = new List<MetaStageResults>();

            foreach ( MetaStageResults stage in pendingStageResults )
            {
                if ( stage.TotalDamage < stage.StageSS.bossHealth )
                {
                    closeResults.Add( stage );
                }
            }

            foreach ( MetaStageResults stage in closeResults )
            {
                bool responseComplete = false;
                bool responseError = false;
                MonoSingletonAuto<ProfileManager>.Instance.RequestCloseStageResults( stage.UID,
                    delegate ( bool error )
                    {
                        responseComplete = true;
                        responseError = error;
                    } );

                while ( !responseComplete )
                {
                    yield return null;
                }

                if ( responseError )
                {
                    del( true );
                    yield break;
                }

                // A result is removed locally only after its close request succeeds. An error
                // stops the loop and leaves the rest in place.
                pendingStageResults.Remove( stage );
            }
        }
        del( false );
    }

    int CountCompletedPendingStages()
    {
        int completed = 0;
        foreach ( MetaStageResults pendingResult in pendingStageResults )
        {
            // Results with no stage data cannot be compared with boss health and are not counted.
            if ( pendingResult.StageSS == null )
            {
                continue;
            }

            if ( pendingResult.TotalDamage >= pendingResult.StageSS.bossHealth )
            {
                completed++;
            }
        }

        return completed;
    }

    public bool HasPendingStageRewards( int stageIndex )
    {
        if ( !HasPendingResults() )
        {
            return false;
        }

        MetaStageResults stageResults = GetStageResultByIndex( stageIndex );
        if ( stageResults == null )
        {
            return false;
        }

        if ( stageResults.StageSS == null )
        {
            return false;
        }

        // Rewards are pending only when this stage's result has damage at or above its boss
        // health.
        return ( stageResults.TotalDamage >= stageResults.StageSS.bossHealth );
    }

    MetaStageResults GetStageResultByIndex( int stageIndex )
    {
        foreach ( MetaStageResults pendingResult in pendingStageResults )
        {
            // The stage number is the second colon-separated part of the result UID: "abc:2"
            // matches stage 2. Entries with a non-numeric second part are skipped, and the first
            // match is returned.
            string[] splitUid = pendingResult.UID.Split( ':' );
            int stageNum = 0;
            if ( !int.TryParse( splitUid[ 1 ], out stageNum ) )
            {
                continue;
            }

            if ( stageNum == stageIndex )
            {
                return pendingResult;
            }
        }

        return null;
    }

    public void ClosePendingRewards( int stageIndex, ServerDataManager.ServerResponseDel del )
    {
        // The card snapshot is taken before the check below, so it happens even when there is
        // nothing to close.
        MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();

        if ( !HasPendingStageRewards( stageIndex ) )
        {
            // With nothing to claim for this stage, del is called with true and no request is
            // sent.
            del( true );
            return;
        }

        MetaStageResults result = GetStageResultByIndex( stageIndex );
        MonoSingletonAuto<ProfileManager>.Instance.RequestCloseStageResults( result.UID,
            delegate ( bool error )
            {
                if ( error )
                {
                    del( error );
                }
                else
                {
                    // On success the result is removed, the stage is marked collected and
                    // completed, and its cached rewards are rebuilt. From then on
                    // RewardFriendlyIDs lists replay rewards for the stage.
                    pendingStageResults.Remove( result );
                    stageRewardsCollected[ stageIndex ] = true;
                    metaMissionStages[ stageIndex ].Completed = true;
                    resolvedRewards.Remove( stageIndex );

                    RewardFriendlyIDs( stageIndex );
                    del( false );
                }
            } );
    }

    public bool RewardsClaimed( int stageIndex )
    {
        // Only raid stages can report claimed rewards. The stage must show as completed, with no
        // pending result left whose StageIndex matches.
        if( !MonoSingletonAuto<MissionManager>.Instance.IsRaidType( metaMissionStages[ stageIndex ].StageSS.type ) )
        {
            return false;
        }

        if( !stageShowAsCompleted[stageIndex] )
        {
            return false;
        }

        foreach ( MetaStageResults result in pendingStageResults )
        {
            if ( stageIndex == result.StageIndex() )
            {
                return false;
            }
        }

        return true;
    }

    public bool ValidateCraftWeaponRarity( int stageIndex, string weaponRarity )
    {
        string difficulty = StageDifficulty( stageIndex );
        // The rarity names at enum indices 1–4 are matched against the difficulty words. A stage's
        // difficulty rejects weapons whose rarity is one of the names below its own index. A Hard
        // stage rejects the index 1 and 2 names. Difficulties outside the four words, including
        // "?????" for stage indices above 3, accept any weapon.
        string easy = EnumHelper.EnumName( typeof( CardRarity ), 1 );
        string medium = EnumHelper.EnumName( typeof( CardRarity ), 2 );
        string hard = EnumHelper.EnumName( typeof( CardRarity ), 3 );
        string extreme = EnumHelper.EnumName( typeof( CardRarity ), 4 );

        if ( difficulty == "Easy" )
        {
            return true;
        }
        else if ( difficulty == "Medium" )
        {
            if ( weaponRarity == easy )
            {
                return false;
            }
            return true;
        }
        else if ( difficulty == "Hard" )
        {
            if ( weaponRarity == easy || weaponRarity == medium )
            {
                return false;
            }
            return true;
        }
        else if ( difficulty == "Extreme" )
        {
            if ( weaponRarity == easy || weaponRarity == medium || weaponRarity == hard )
            {
                return false;
            }
        }
        return true;
    }

    public string MinimumCraftWeaponRarity( int stageIndex )
    {
        string difficulty = StageDifficulty( stageIndex );
        string easy = EnumHelper.EnumName( typeof( CardRarity ), 1 );
        string medium = EnumHelper.EnumName( typeof( CardRarity ), 2 );
        string hard = EnumHelper.EnumName( typeof( CardRarity ), 3 );
        string extreme = EnumHelper.EnumName( typeof( CardRarity ), 4 );
        string insane = EnumHelper.EnumName( typeof( CardRarity ), 5 );

        // Maps Easy to Extreme onto rarity indices 1–4. Any other difficulty string gives the name
        // at index 5.
        if ( difficulty == "Easy" )
        {
            return easy;
        }
        else if ( difficulty == "Medium" )
        {
            return medium;
        }
        else if ( difficulty == "Hard" )
        {
            return hard;
        }
        else if ( difficulty == "Extreme" )
        {
            return extreme;
        }

        return insane;
    }

   	/// <summary>
   	/// Per-stage reward strings filled by RewardFriendlyIDs and cleared for one stage when its
   	/// rewards are claimed.
   	/// </summary>
   	private Dictionary<int,string[]> resolvedRewards = new Dictionary<int,string[]>();
    /// <summary>
    /// Per-stage guaranteed flags, written alongside resolvedRewards and read by MissionDetails3.
    /// </summary>
    private Dictionary<int, bool> resolvedRewardsAreGuaranteed = new Dictionary<int, bool>();
    /// <summary>
    /// Filled on the first BestRewardString call and never cleared.
    /// </summary>
    private List<string> resolvedBestRewards = new List<string>();

    public bool RewardsUnderCashCap( int currentCash, int cashCap, int stageIndex )
    {
        string[] rewards = RewardFriendlyIDs( stageIndex );
        int potentialCash = 0;
        // Adds up every cash commodity among the stage's resolved rewards. Entries that do not
        // split into exactly two parts or have a non-integer amount add nothing.
        foreach ( string reward in rewards )
        {
            if ( MonoSingletonAuto<ProfileManager>.Instance.GetIsCommodity( reward ) )
            {
                if ( reward.Contains( "commodityCash" ) )
                {
                    string[] cashSplit = reward.Split( ':' );
                    int cashAmount = 0;
                    if ( ( cashSplit.Length == 2 ) && ( int.TryParse( cashSplit[ 1 ], out cashAmount ) ) )
                    {
                        potentialCash += cashAmount;
                    }
                }
            }
        }

        // Reaching the cap exactly is allowed. With current 900 and cap 1000, 100 potential cash
        // returns true and 101 returns false.
        if ( ( currentCash + potentialCash ) > cashCap )
        {
            return false;
        }

        return true;
    }
}
