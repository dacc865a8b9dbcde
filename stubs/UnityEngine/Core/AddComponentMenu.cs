// Stand-in for Unity's UnityEngine.AddComponentMenu attribute: where a script appears in the Editor's Component menu.
using System;

namespace UnityEngine
{
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
			componentMenu = menuName;
		}

		public string componentMenu { get; private set; }
	}
}
