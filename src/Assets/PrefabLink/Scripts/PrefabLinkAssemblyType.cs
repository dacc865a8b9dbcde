using System;

namespace ZALVATIA.PrefabLinkInternals
{
	// An assembly-qualified type name from the string pool and the Type it resolves to.
	public sealed class PrefabLinkAssemblyType
	{
		public string assemblyString;
		public Type assemblyType;
	}
}
