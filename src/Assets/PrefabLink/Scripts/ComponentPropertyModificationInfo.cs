using System;

namespace ZALVATIA.PrefabLinkInternals
{
	// Serialized list entry of the property modifications a prefab link records; PrefabLink keeps but does not read them.
	[Serializable]
	public sealed class ComponentPropertyModificationInfo
	{
	}
}
