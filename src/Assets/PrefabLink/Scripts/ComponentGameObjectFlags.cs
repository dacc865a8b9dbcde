using System;

namespace ZALVATIA.PrefabLinkInternals
{
	[Flags]
	public enum ComponentGameObjectFlags
	{
		None = 0,
		hasActiveEnabled = 1 << 0,
		hasActiveDisabled = 1 << 1,
		hasLayer = 1 << 2,
		hasTag = 1 << 3,
	}
}
