// The players' crime leagues (CartelLeagueManager holds the cartels' leagues): dates, sizes, promotion places and rewards.
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public class CrimeLeagueManager : MonoSingletonAuto<CrimeLeagueManager> 
{
    List<Info> infoList;

    public sealed class Info
    {
        public string sDate;
        public string eDate;
        public string[] rewards;
        public string name;
        public int leagueSize;
        public int[] movePlaces;

        private ServerTime resolvedStartDate;
        private ServerTime resolvedEndDate;

        public ServerTime StartDate ()
        {
            if (resolvedStartDate == null)
            {
                resolvedStartDate = ServerTimeFromDate(sDate);
            }
            return resolvedStartDate;
        }

        public ServerTime EndDate ()
        {
            if (resolvedEndDate == null)
            {
                resolvedEndDate = ServerTimeFromDate(eDate);
            }
            return resolvedEndDate;
        }

        public ServerTime ServerTimeFromDate (string time)
        {
            string[] timeComponents = time.Split('-');

            int year = int.Parse (timeComponents[0]);
            int month = int.Parse (timeComponents[1]);
            int day = int.Parse (timeComponents[2]);

            DateTime dt = new DateTime (year, month, day);

            return new ServerTime (dt);
        }
    }

    public void LoadData ()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("CrimeLeague.JSON",
        (string data)=>{
            try
            {
                infoList = JsonMapper.ToObject<List<Info>>(data);                
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        });
    }

    public Info GetPrevious ()
    {
        Info returnInfo = null;
        if (infoList != null)
        {
            foreach (Info info in infoList)
            {
                if (info.EndDate ().IsInThePast())
                {
                    if (returnInfo == null || info.EndDate().Time() > returnInfo.EndDate().Time())
                    { 
                        returnInfo = info;
                    }
                }
            }
        }
        return returnInfo;
    }

    public Info GetActive ()
    {
        if (infoList != null)
        {
            foreach (Info info in infoList)
                {
                if (info.StartDate ().IsInThePast () && info.EndDate ().IsInTheFuture())
                {
                    return info;
                }
            }
        }
        return null;
    }

    public Info GetNext ()
    {
        Info returnInfo = null;
        if (infoList != null)
        {
            foreach (Info info in infoList)
            {
                if (info.StartDate ().IsInTheFuture())
                {
                    if (returnInfo == null || info.StartDate().Time () < returnInfo.StartDate ().Time ())
                    { 
                        returnInfo = info;
                    }
                }
            }
        }
        return returnInfo;
    }

}
