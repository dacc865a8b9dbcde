/*
 * Checks whether a player may join a cartel and orders cartels, using trophy thresholds when
 * cartelLimitEntryByTrophy is set and level thresholds otherwise. The coroutines fetch the
 * profile's cartel data and then its member data, turning each callback into flags that are polled
 * every frame. OnCartelChanged refreshes cartel data and missions behind a wait dialog, then calls
 * the callback.
 */
using System.Collections;

/// <summary>
/// Helper methods for refreshing data relating to Cartels things.
/// </summary>
public static class CartelHelpers
{
    /// <summary>
    /// The thresholds are inclusive, and only one of them applies. With trophy entry on, 500
    /// trophies against a MinTrophies of 500 passes at any level.
    /// </summary>
    public static bool CheckCartelJoinCriteria(int level, int trophies, MetaCartel cartel)
    {
        if (MetaConstsManager.metaConsts.cartelLimitEntryByTrophy)
        {
            return trophies >= cartel.MinTrophies;
        }
        else
        {
            return level >= cartel.MinLevel;
        }
    }

    /// <summary>
    /// Sorts by Access ascending, then by the active threshold ascending, then by NumMembers
    /// descending through negation. With equal access and threshold, a 10-member cartel compared
    /// with a 5-member one returns a negative value, so it sorts first.
    /// </summary>
    public static int Compare(MetaCartel x, MetaCartel y)
    {
        int v = x.Access.CompareTo(y.Access);
        if (v == 0)
        {
            if (MetaConstsManager.metaConsts.cartelLimitEntryByTrophy)
            {
                v = x.MinTrophies.CompareTo(y.MinTrophies);
            }
            else
            {
                v = x.MinLevel.CompareTo(y.MinLevel);
            }

            if (v == 0)
            {
                v = -x.NumMembers.CompareTo(y.NumMembers);
            }
        }

        return v;
    }

    public static IEnumerator RequestCartelData_Async()
    {
        // The request callback sets these flags, and the wait loop below checks them once per
        // frame.
        bool responseComplete = false;
        bool responseError = false;

        //Fetch the Cartel Data
        if (ProfileManager.Instance.GetProfile().CartelUID.Valid() == false)
        {
            // Without a valid cartel UID, nothing is requested.
            yield break;
        }

        //Fetch the Cartel Data
        ProfileManager.Instance.RequestCartelData(ProfileManager.Instance.GetProfile().CartelUID,
        (error) =>
        {
            responseComplete = true;
            responseError = error;
        });

        while (responseComplete == false) { yield return null; }
        // The error goes to ServerErrorHandler, but the member request still runs.
        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
        }

        // The flags must be reset; if they stayed true, the next wait loop would exit at once.
        responseComplete = false;
        responseError = false;

        //Fetch the Cartel Member
        ProfileManager.Instance.RequestCartelMember(
        (error) =>
        {
            responseComplete = true;
            responseError = error;
        });

        while (responseComplete == false) { yield return null; }
        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
        }
    }

    public static IEnumerator RequestCartelData_Async(ServerDataManager.ServerResponseDel del)
    {
        bool responseComplete = false;
        bool responseError = false;

        //Fetch the Cartel Data
        if (ProfileManager.Instance.GetProfile().CartelUID.Valid() == false)
        {
            // False means no error, so having no cartel counts as success. Every exit path calls
            // del exactly once.
            del(false);
            yield break;
        }

        //Fetch the Cartel Data
        ProfileManager.Instance.RequestCartelData(ProfileManager.Instance.GetProfile().CartelUID,
            (error) =>
            {
                responseComplete = true;
                responseError = error;
            });

        while (responseComplete == false) { yield return null; }
        if (responseError)
        {
            // Stops before the member request is made.
            del(true);
            yield break;
        }

        responseComplete = false;
        responseError = false;

        //Fetch the Cartel Member
        ProfileManager.Instance.RequestCartelMember(
        (error) =>
        {
            responseComplete = true;
            responseError = error;
        });

        while (responseComplete == false) { yield return null; }
        if (responseError)
        {
            del(true);
            yield break;
        }

        del(false);
    }

    public static void OnCartelChanged( System.Action callback)
    {
        // Starts the coroutine on the MenuController singleton, so static callers need no
        // MonoBehaviour of their own.
        MonoSingleton<MenuController>.Instance.StartCoroutine(RefreshDataOnCartelChange_Async( callback ));        
    }

    /// <summary>
    /// Refresh Missions and Cartel Data - makes use of a wait dialog, so can't be called from Cartels state machines as the dialog can conflict
    /// </summary>
    static IEnumerator RefreshDataOnCartelChange_Async( System.Action callback )
    {
        UIHelper.ShowServerWaitDialog(-1f);

        // Errors here are handled inside RequestCartelData_Async and do not stop the mission
        // refresh.
        yield return MonoSingleton<MenuController>.Instance.StartCoroutine(RequestCartelData_Async());

        bool responseComplete = false;
        bool responseError = false;

        MissionManager.Instance.EnumerateAvailableMissions((error) =>
        {
            responseComplete = true;
            responseError = error;
        });

        while (responseComplete == false) { yield return null; }

        // The dialog closes before any error is processed, and the callback still runs after an
        // error.
        UIHelper.DismissServerWaitDialog();
        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
        }

        if (callback != null)
            callback();
    }
}
