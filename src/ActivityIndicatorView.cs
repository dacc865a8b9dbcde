using UnityEngine;

// The platform's spinning activity indicator over loading and server waits, at a position
// given as a fraction of the screen (0..1 from the bottom left).
public static class ActivityIndicatorView
{
	public static bool IsActive { get; private set; }

	public static Vector2 Position { get; private set; }

	public static void StartActivityIndicator(float x, float y)
	{
		Position = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
		IsActive = true;
	}

	public static void StopActivityIndicator()
	{
		IsActive = false;
	}
}
