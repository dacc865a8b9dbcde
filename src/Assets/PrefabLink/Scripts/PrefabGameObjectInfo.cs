using System;
using UnityEngine;

namespace ZALVATIA.PrefabLinkInternals
{
	// A GameObject added under a linked prefab instance: the serialized source and the live copy.
	[Serializable]
	public sealed class PrefabGameObjectInfo : PrefabReferenceInfo
	{
		public GameObject gameObject;
		[NonSerialized] public GameObject activeGameObject;
	}
}
