using System;

namespace ZALVATIA.PrefabLinkInternals
{
	// A field override: component (index into prefabComponentInfo), field path and value (both string/data pool references).
	[Serializable]
	public sealed class ComponentFieldInfo
	{
		public int componentIndex;
		public int propertyPathReference;
		public int valueData;
	}
}
