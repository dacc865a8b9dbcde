// Stand-in for Unity's UnityEngine.ExecuteInEditMode attribute: lets a script run in the Editor.
using System;

namespace UnityEngine
{
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
