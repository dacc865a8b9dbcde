/*
 * Holds a shared static GUIStyle and a static Draw entry point that takes a position, text,
 * distance and colour.
 */
using System;
using UnityEngine;

[Serializable]
public class ObjectDrawText  {
	public static GUIStyle style;
	public static void Draw(Vector3 pos, string text, float distance, Color c ) {
	}
}
