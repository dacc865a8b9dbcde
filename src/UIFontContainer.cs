using UnityEngine;

/// <summary>
/// Loading UI Font stuff.
/// </summary>
[System.Serializable]
public sealed class UIFontContainer
{
}
