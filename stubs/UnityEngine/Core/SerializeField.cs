// Stand-in for Unity's UnityEngine.SerializeField attribute: marks a private field for serialization (Instantiate copies it).
using System;

namespace UnityEngine
{
	public sealed class SerializeField : Attribute
	{
	}
}
