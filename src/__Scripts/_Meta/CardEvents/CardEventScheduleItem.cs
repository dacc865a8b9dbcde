/*
 * Schedules a card event by a local start date and hour. StartDate parses these into a ServerTime
 * once and caches it, and TotalMinutes folds the duration into minutes.
 */
using UnityEngine;
using System;

public class CardEventScheduleItem
{
	public CardEventScheduleItem()
	{
	}

	public string friendlyID;
	public string startDate; // LOCAL YYYY-MM-DD
	public int startTime; // LOCAL HOUR OF DAY IN [0, 23]
	public int durationHours;
	public int durationMinutes;
	
	private ServerTime resolvedStartDate;
	public ServerTime StartDate()
	{
		String[] ymd = this.startDate.Split	('-');
		int year = int.Parse(ymd[0]);
		int month = int.Parse(ymd[1]);
		int day = int.Parse(ymd[2]);
		int hour = startTime;
		
		System.DateTime localTime = new System.DateTime(year, month, day, hour, 0, 0);
		
		// Later edits to startDate or startTime are still parsed but not returned, since only the
		// first ServerTime is kept.
		if(this.resolvedStartDate == null)
		{
			this.resolvedStartDate = new ServerTime(localTime);
		}

		return resolvedStartDate;
	}
	
	public int TotalMinutes()
	{
	    // For example, 2 hours and 30 minutes gives 150.
	    return this.durationHours*60 + this.durationMinutes;
	}
	
}
