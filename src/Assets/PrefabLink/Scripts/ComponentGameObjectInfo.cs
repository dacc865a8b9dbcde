using System;

namespace ZALVATIA.PrefabLinkInternals
{
	// GameObject-level overrides (active state, layer, tag) for an object of a linked prefab instance.
	[Serializable]
	public sealed class ComponentGameObjectInfo : PrefabReferenceInfo
	{
		public ComponentGameObjectFlags componentGameObjectFlags;
		public int layer;
		public int tagStringReference;
	}
}
