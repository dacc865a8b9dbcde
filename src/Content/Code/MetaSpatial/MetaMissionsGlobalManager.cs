using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public static class MetaMissionsGlobalManager
{
	public class Info
	{
		 public string			UID;					// global mission
		 public int				PTime;					// how long an instance lasts
		 public int				RTime;					// how long before a global mission is reposted
		 public int				Duration;				// hours after a cycle start during which the mission is still available
		 public string[]		CriteriaVisibility;
		 public int			Runs;					//  number of cycles
		 public int			RDuration;				//  length of a cycle in days
		 public string 			PText;					//  primary text
		 public string			Text;					//  stage 1 text
		 public string			DisplayType;			//  Display it as using a POP-Up, Big missions
		 public string			StagesSS;				//  StagesSoftString
		 public ServerTime			StartDT; 				//  Starting optional date period: YYYY-MM-DDTHH:MM:SSZ
		 public string MissionType;
		 public int NumStages;
		 
		 public string[]		BestRewards;
		 public int DataVersion;

	     /// <summary>
	     /// Example: RDuration 7 gives 168-hour cycles. At 400 hours after start, cycle =
	     /// floor(400/168) = 2 and hoursAfter = 400 - 336 = 64. At 10 hours before start, Floor
	     /// gives cycle -1 and hoursAfter 158. When RDuration is 0 or less, cycle stays 0 and
	     /// hoursAfter is the total elapsed hours.
	     /// </summary>
	     public void GetMissionCycle(DateTime nowDT, out int cycle, out float hoursAfter)
		{
 			hoursAfter = (float)nowDT.Subtract(StartDT.Time()).TotalHours;
			cycle = 0;
			if(RDuration > 0)
			{
				float tim = hoursAfter/(RDuration*24.0f);
				cycle = (int)Math.Floor(tim); 
			}
			
			hoursAfter = hoursAfter - ((float)cycle*(RDuration*24.0f));
		}
	}

	public static List<Info> items;

	public static void LoadData()
	{
		// Reset to empty before the request, so the list is empty until the callback succeeds.
		items = new List<Info>();
		
		 MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(
			"BuiltMissionsGlobal.JSON",
			(string data) =>
			{
				try
				{
					items = JsonMapper.ToObject<List<Info>>(data);
					BuildData();
				}
				catch (Exception)
				{
					return false;
				}

				return true;
			});
	}

	public static void BuildData()
	{
		// Each build replaces the profile's mission list. Missions with no remaining runs are left
		// out.
		MonoSingletonAuto<ProfileManager>.Instance.Missions = new List<MetaNewMission>();

		DateTime dtNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

		foreach( Info item in items)
		{
			MetaNewMission newMission = new MetaNewMission();
			newMission.UID				= item.UID;
			newMission.PTime			= item.PTime;
			newMission.RTime			= item.RTime;
			newMission.Duration			= item.Duration;
			newMission.CriteriaVisibility = item.CriteriaVisibility;
			newMission.PText			= item.PText;
			newMission.Text				= item.Text;
			newMission.DisplayType		= item.DisplayType;
			newMission.MissionType		= item.MissionType;
			newMission.NumStages		= item.NumStages;
			newMission.BestRewards      = item.BestRewards;
			newMission.dataVersion      = item.DataVersion;

			// The start time for this given mission
			ServerTime dt = item.StartDT; 

			int				cycle;
			float			hoursAfter;

			// This tests to see if the cycle is still going or not
			item.GetMissionCycle( dtNow, out cycle, out hoursAfter );

			// The start date has not been reached yet, so use the origin time
			if(cycle < 0)
			{
				newMission.StartDT = dt;
			}
			else if(cycle < item.Runs) // We fit in a cycle
			{
				// Still inside the Duration window of this cycle, so the start is moved to this
				// cycle's start.
				if( hoursAfter < item.Duration ) // it's in one or more cycle
				{
				    dt = new ServerTime( dt.Time().AddDays( cycle*item.RDuration ) );
					
					newMission.StartDT = dt;
				}
				else // we've missed it for this cycle
				{
					// This cycle's window has passed, so the start moves to the next cycle if a
					// run remains.
					cycle++;
					if(cycle < item.Runs)
					{
					    dt = new ServerTime( dt.Time().AddDays( cycle*item.RDuration ) );

		 				newMission.StartDT = dt;
					}
					else
					{
						continue; // skipped it
					}
				}
			}
			else // only when cycles run out
			{
				continue; // skipped it
			}

			MonoSingletonAuto<ProfileManager>.Instance.Missions.Add( newMission );
		}
	}
}
