// Stand-in for Unity's UnityEngine.HideFlags: editor visibility and saving flags of an object.
using System;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		HideInInspector = 2
	}
}
