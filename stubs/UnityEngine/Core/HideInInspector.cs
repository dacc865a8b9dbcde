// Stand-in for Unity's UnityEngine.HideInInspector attribute: hides a serialized field in the Inspector.
using System;

namespace UnityEngine
{
	public sealed class HideInInspector : Attribute
	{
	}
}
