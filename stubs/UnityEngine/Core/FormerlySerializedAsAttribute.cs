// Stand-in for Unity's UnityEngine.Serialization.FormerlySerializedAsAttribute: names a field's earlier serialized name.
using System;

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
	}
}
