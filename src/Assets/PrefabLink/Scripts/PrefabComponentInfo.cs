using System;
using UnityEngine;

namespace ZALVATIA.PrefabLinkInternals
{
	// A component of a linked prefab instance that is modified (or added, when create is set); typeReference names its type in the string pool.
	[Serializable]
	public sealed class PrefabComponentInfo : PrefabReferenceInfo
	{
		public bool create;
		public int typeReference;
		[NonSerialized] public Component component;
	}
}
