/*
 * Looks up map state records, loaded from a JSON data file, by their ID and returns each record or
 * its name. LoadData replaces the list, and Get builds an ID-to-index dictionary on its first call
 * after each load. LoadData's callback must have run before Get is used.
 */
using LitJson;
using System.Collections.Generic;

[System.Serializable]
public static class MapPlotData 
{
    // used to map from a server mapID to the list of Info
    private static Dictionary<int, int> mapIDtoIndex;

    private static List<MapPlotData.Info> stateInfo = null;

    public static MapPlotData.Info Get(int id)
    {
        int i;
        // Duplicate IDs in the data make Add throw here.
        if (mapIDtoIndex == null)
        {
            mapIDtoIndex = new Dictionary<int, int>();

            for(i = 0; i < stateInfo.Count; i++)
            {
                mapIDtoIndex.Add ( stateInfo[i].ID, i);
            }
        }

        // should always return true;
        if (mapIDtoIndex.TryGetValue(id, out i))
        {
            return stateInfo[i];
        }

        return null;
    }

    public static string GetLocalisedName(int id)
    {
        Info state = Get(id);
        if (state != null)
        {
            // For example, the name "Ohio" gives the text key "STATE_US_Ohio".
            return TextManager.Msg("STATE_US_" + state.name);
        }

        return string.Empty;
    }

    public static string GetNonLocalisedName(int id)
    {
        Info state = Get(id);
        if (state != null)
        {
            return state.name;
        }

        return string.Empty;
    }

	// returning false will cause a retry to get another version of the file;
    public static void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("HeistPlotData.JSON", (string data) =>
		{
			try
			{
				stateInfo = JsonMapper.ToObject<List<Info>>(data);
				// Clearing the index makes Get rebuild it, so its indices match the new list.
				mapIDtoIndex = null;
			}
			catch(System.Exception)
			{
				// A parse failure leaves the previous list and index unchanged.
				return false;
			}
			return true;
		});
	}

	[System.Serializable]
	public sealed class Info
	{
		public int ID;
		public string name;
		public int[] adjacents;
		public int unlockCost;
	}
}
