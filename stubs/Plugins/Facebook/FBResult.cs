// Stand-in for the Facebook SDK's FBResult: the text (or error) and picture an FB call answers with.
using UnityEngine;

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }

	// Set by picture requests; the stand-in never has a picture to give.
	public Texture2D Texture { get; private set; }
}
