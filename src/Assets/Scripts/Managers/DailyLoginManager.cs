/*
 * Runs a daily login "make it rain" reward. LoadData fetches the per-day reward settings as JSON,
 * and GetDayRainData picks one day's settings, copying the nearest earlier day when that day is
 * missing. RequestStartMakeItRain starts the CashSwipe with that day's data. RequestEndMakeItRain
 * saves the time and day to player prefs, caches a result string for the day and asks
 * ProfileManager for the reward. Visibility depends on a meta constant and the progression
 * commodity, and IsActive also needs enough hours since first login.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the reward settings for one day, filled by LitJson from the server file.
/// </summary>
public class MakeItRainData
{
	public	int		day;
	public	int		cashValue;
	public	int		seconds;
	public	float	maxMultiplier;
	public 	float	specialChance;
	public	float	XPMult;
	public	string	specialGacha;
	
	public	int		cashCap;
	public	int		specialCap;
	public	int		XPCap;
	
	public MakeItRainData()
	{}
	
	/// <summary>
	/// Copies every field; GetDayRainData uses this copy to make up missing days and then
	/// overwrites day.
	/// </summary>
	public MakeItRainData( MakeItRainData src )
	{
		day = src.day;
		cashValue = src.cashValue;
		seconds = src.seconds;
		maxMultiplier = src.maxMultiplier;
		specialChance = src.specialChance;
		XPMult = src.XPMult;
		specialGacha = src.specialGacha;
		cashCap = src.cashCap;
		specialCap = src.specialCap;
		XPCap = src.XPCap;
	}
}

public class DailyLoginManager : MonoSingletonAuto<DailyLoginManager>
{
	/// <summary>
	/// Each day number is appended to this prefix; for example, day 5 gives the key "dlMIRRes_D5".
	/// </summary>
	private static readonly string 	resultsCacheKey = "dlMIRRes_D";
	
	/// <summary>
	/// Stays null until the LoadData callback parses successfully, and GetDayRainData needs it to
	/// be set.
	/// </summary>
	List<MakeItRainData> 		makeItRainData;

	public bool					debugTest;
	
	public bool IsVisible()
	{
		bool visible = true;
		
		// The starting true is overwritten here, so this flag alone decides visibility before the
		// progression check.
		visible = MetaConstsManager.metaConsts.showPrintFactory_Android;

		visible &= ProfileManager.Instance.Commodity( "commodityProgression" ) >= MetaConstsManager.metaConsts.dailyLoginMinProgression;
		
		return visible;
	}
	
	public bool IsActive()
	{
		if ( !IsVisible() ) return false;
		
		DateTime start = ProfileManager.Instance.GetProfile().FirstLogin.Time();
		DateTime now = ProfileManager.Instance.GetServerTime();
		TimeSpan diff = now - start;
		
		// Converts the time since first login to fractional hours; for example, 90 minutes gives
		// 1.5.
		float hoursInSession = (float) diff.TotalMinutes / 60;
		return hoursInSession >= MetaConstsManager.metaConsts.dailyLoginMinHours;
	}

	public DateTime GetOpenTime()
	{
		return ProfileManager.Instance.GetProfile().FirstLogin.Time().AddHours( (double)MetaConstsManager.metaConsts.dailyLoginMinHours );
	}
	
	public void LoadData()
	{
		ServerDataManager.Instance.RequestDataFile( "DailyLogIn.JSON", delegate(string data)
			{
				try
				{
					makeItRainData = LitJson.JsonMapper.ToObject<List<MakeItRainData>>( data );
				}
				catch ( Exception e )
				{
					Debug.LogError( e.ToString() );
					// On a parse failure the callback returns false, and makeItRainData keeps its
					// earlier value.
					return false;
				}
				
				return true;
			}
		);
	}
	
	
	private MakeItRainData GetDayRainData( int day )
	{
		// is that the real day
		MakeItRainData data = makeItRainData.Find(
			delegate(MakeItRainData x)
				{
					return x.day == day;
				}
			);

		if ( data != null )
		{
			return data;
		}

		// we need to make one up
		MakeItRainData cache = null;
		
		// Assumes the list is sorted by day. For example, with days 1, 2, 3 and 7 and a request
		// for day 5, cache ends as day 3 and the loop stops at 7.
		foreach( MakeItRainData dataItem in makeItRainData )
		{
			if ( dataItem.day < day ) cache = dataItem;
			if ( dataItem.day > day ) break;
		}
		
		// If no entry has a smaller day, cache stays null and the copy constructor throws
		// NullReferenceException.
		return new MakeItRainData( cache ){ day = day };
	}
	
	
	public IList<DailyLoginDisplay> GetActiveRewards()
	{
		// The public overloads always cover four days.
		return GetActiveRewards( 4 );
	}

	public IList<DailyLoginDisplay> GetCompletedRewards()
	{
		return GetCompletedRewards( 4 );
	}

	private IList<DailyLoginDisplay> GetActiveRewards( int numDays )
	{
		ServerTime timeThen = GetRainNextStartTime();
		int startDay = GetRainNextStartDay();
		
		List<DailyLoginDisplay> toReturn = new List<DailyLoginDisplay>();
		
		for ( int i = 0; i < numDays; i++ )
		{
			MakeItRainData day = GetDayRainData( startDay + i );
			DailyLoginDisplay newItem = new DailyLoginDisplay( timeThen, day );
			toReturn.Add( newItem );
			// Each following day's display starts 24 hours after the one before.
			timeThen = new ServerTime( timeThen.Time() + new TimeSpan( 24, 0, 0 ) );
		}
		
		return toReturn;
	}

	public IList<DailyLoginDisplay> GetCompletedRewards( int numDays )
	{
		List<DailyLoginDisplay> toReturn = new List<DailyLoginDisplay>();
		// Counts back from the day before the next start day; days with no cached key are skipped,
		// so the list can hold fewer than numDays items.
		int startDay = GetRainNextStartDay() - 1;
		
		for ( int i = 0; i < numDays; i++ )
		{
			string key = resultsCacheKey + (startDay - i);
			if ( PlayerPrefsHelper.ContainsKey( key ) )
			{
				string data = PlayerPrefsHelper.ReadString( key, string.Empty );
				DailyLoginDisplay newItem = new DailyLoginDisplay( data );
				toReturn.Add( newItem );
			}
		}
		
		return toReturn;
	}

	private ServerTime GetRainNextStartTime()
	{
		ServerTime previous = ProfileManager.Instance.RainLastTime();
		DateTime prevTime = previous.Time();
		int prevYear 	= prevTime.Year;
		int prevMonth	= prevTime.Month;
		int prevDay 	= prevTime.Day;
		int prevHour 	= prevTime.Hour;
		int prevMin 	= prevTime.Minute;

		// Rebuilds the last rain time without its seconds.
		ServerTime fixedPrev = new ServerTime( new DateTime( prevYear, prevMonth, prevDay, prevHour, prevMin, 0 ) );
		
		DateTime now = ProfileManager.Instance.GetServerTime();
		DateTime fixedPrevTime = fixedPrev.Time();
		// This is midnight at the start of the previous rain's date; adding one day gives the
		// midnight that follows it.
		DateTime theNextDay = new DateTime( fixedPrevTime.Year, fixedPrevTime.Month, fixedPrevTime.Day);
		DateTime theDayAfterNext = theNextDay.AddDays( 1 );

		return new ServerTime( theDayAfterNext );
	}
			
	private int GetRainNextStartDay()
	{
		// The next start day is the stored rain day as it is, with nothing added.
		int prevDay = ProfileManager.Instance.RainDay();
		return prevDay;
	}
	
	public void RequestStartMakeItRain( Action<bool> del )
	{
		int rainDay = GetRainNextStartDay();
		MakeItRainData data = GetDayRainData( rainDay );
		CashSwipe.Instance.Initialise( data );
		// The callback is always called with false right after CashSwipe is initialised.
		del( false );
	}
	
	public void RequestEndMakeItRain( int _day, int cash, int special, Action<bool> del )
	{
		DateTime now = ProfileManager.Instance.GetServerTime();
		// The end time is saved as local-time year, month, day, hour and minute, each in its own
		// key.
		DateTime local = now.ToLocalTime();
		int nowY	= local.Year;
		int nowMo	= local.Month;
		int nowD	= local.Day;
		int nowH	= local.Hour;
		int nowMi	= local.Minute;
		PlayerPrefsHelper.WriteInt( "rainLastTimeYear", nowY );
		PlayerPrefsHelper.WriteInt( "rainLastTimeMonth", nowMo );
		PlayerPrefsHelper.WriteInt( "rainLastTimeDay", nowD );
		PlayerPrefsHelper.WriteInt( "rainLastTimeHour", nowH );
		PlayerPrefsHelper.WriteInt( "rainLastTimeMinute", nowMi );
		PlayerPrefsHelper.WriteInt( "rainLastDay", _day );
			
		// cache results
		MakeItRainData info = GetDayRainData( _day );
		
		string key = resultsCacheKey + _day;
		
		// The format is day|cash|special|cashValue, and DailyLoginDisplay(string) reads it back in
		// GetCompletedRewards.
		string value = _day + "|" + cash + "|" + special + "|" + info.cashValue;
		PlayerPrefsHelper.WriteString( key, value );
	
		// The error flag from the profile request is passed straight to del.
		ProfileManager.Instance.RequestRainReward(
			cash, special,
			delegate (bool error) { del(error); }
		);
	}
}
