using System;

namespace ZALVATIA.PrefabLinkInternals
{
	// Locates an object of a linked prefab instance: the link (prefabLinkHash), the prefab (prefabGuid) and the object in it (fileID).
	[Serializable]
	public class PrefabReferenceInfo
	{
		public int prefabLinkHash;
		public int prefabGuid;
		public int fileID;
	}
}
