/*
 * Holds a TTYLevel enum and two editor hooks: the getter always returns -1 and the setter does
 * nothing.
 */
using System;
using UnityEngine;

public static class ZALVATIAUnityPlugin {
	public enum TTYLevel {
		Default,
		TextOnly,
		Disabled
	}

	public static int Editor_GetDirtyValue(UnityEngine.Object obj)
	{
		return -1;
	}
	
	public static void Editor_SetDirtyValue(UnityEngine.Object obj, int dirtyCount)
	{
	}
}
