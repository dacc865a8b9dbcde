using UnityEngine;

// Base of the UI style assets (UIFontStyle): a named asset that UI elements refer to and that
// the UI serializer writes and finds again by name.
public class UIStyle : ScriptableObject
{
}
