using System;

namespace ZALVATIA.PrefabLinkInternals
{
	// A property override: component (index into prefabComponentInfo), property path and value (both string/data pool references).
	[Serializable]
	public sealed class ComponentPropertyInfo
	{
		public int componentIndex;
		public int propertyPathReference;
		public int valueData;
	}
}
