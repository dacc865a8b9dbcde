/*
 * A menu mode with only an empty constructor, adding nothing to MenuMode.
 */
using UnityEngine;
using System.Xml.Serialization;
using P31RestKit;

public class MenuMode_DebugMenu : MenuMode
{
	public MenuMode_DebugMenu()
	{
	}
}
