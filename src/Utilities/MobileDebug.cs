/*
 * The static Log appends each call as one line to a single shared string. OnGUI shows that string
 * in a full-screen scrolling label.
 */
using UnityEngine;

[AddComponentMenu("Utilities/MobileDebug")]
public sealed class MobileDebug : MonoBehaviour
{
    private Vector2 scrollPos;
    private static string debugText = string.Empty;

    public static void Log(string aText)
    {
        debugText += aText;
        debugText += "\n";
    }

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		// scrollPos carries the scroll offset from one GUI pass to the next.
		scrollPos = GUILayout.BeginScrollView(scrollPos);
        GUILayout.Label(debugText);
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }
}
