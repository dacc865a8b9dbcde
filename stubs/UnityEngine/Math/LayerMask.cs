// Stand-in for Unity's UnityEngine.LayerMask: the layer name table (Unity's built-in names; the game fills in its own in LayerNames).
namespace UnityEngine
{
	public struct LayerMask
	{
		// The project's layer table (Unity keeps it in TagManager.asset): index = layer, "" = unnamed.
		public static string[] LayerNames = CreateDefaultNames();

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= LayerNames.Length || LayerNames[layer] == null)
			{
				return "";
			}
			return LayerNames[layer];
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return System.Array.IndexOf(LayerNames, layerName);
		}

		private static string[] CreateDefaultNames()
		{
			string[] names = new string[32];
			for (int i = 0; i < names.Length; i++)
			{
				names[i] = "";
			}
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			return names;
		}
	}
}
