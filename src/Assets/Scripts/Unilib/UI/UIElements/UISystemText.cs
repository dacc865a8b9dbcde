using UnityEngine;

// Text drawn with the device's system font through a TextMesh, for text the game's bitmap fonts
// may not cover (player and cartel names, store prices). The text is set directly or looked up
// by TextManager message key. It is measured with the average advance of a system font: half
// the font size per character and 1.2 font sizes per line.
public sealed class UISystemText : UIElement
{
	private const float AverageAdvance = 0.5f;
	private const float LineSpacing = 1.2f;

	[SerializeField]
	private string text = string.Empty;

	[SerializeField]
	private string textManagerMessage = string.Empty;

	[SerializeField]
	private Color fontColour = Color.white;

	[SerializeField]
	private int fontSize = 24;

	private TextMesh textMesh = null;

	public string Text
	{
		get { return text; }
		set
		{
			value = value ?? string.Empty;
			if (text != value)
			{
				text = value;
				Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh);
			}
		}
	}

	public string TextManagerMessage
	{
		get { return textManagerMessage; }
		set
		{
			value = value ?? string.Empty;
			if (textManagerMessage != value)
			{
				textManagerMessage = value;
				UpdateTextFromManager();
			}
		}
	}

	public Color FontColour
	{
		get { return fontColour; }
		set
		{
			if (fontColour != value)
			{
				fontColour = value;
				Invalidate(InvalidateFlags.Render | InvalidateFlags.Mesh);
			}
		}
	}

	public int FontSize
	{
		get { return fontSize; }
		set
		{
			if (fontSize != value)
			{
				fontSize = value;
				Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render | InvalidateFlags.Mesh);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		UpdateTextFromManager();
	}

	private void UpdateTextFromManager()
	{
		if (textManagerMessage != string.Empty)
		{
			string message = TextManager.Msg(textManagerMessage);
			if (!string.IsNullOrEmpty(message))
			{
				Text = message;
			}
		}
	}

	protected override Size MeasureOverride(Size constraint)
	{
		if (text.Length == 0)
		{
			return new Size();
		}
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Mathf.Max(longest, line.Length);
		}
		float size = UIUtility.AdjustForDefinition((float)fontSize);
		return new Size(longest * size * AverageAdvance, lines.Length * size * LineSpacing);
	}

	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		if (textMesh == null)
		{
			textMesh = GetComponent<TextMesh>();
			if (textMesh == null)
			{
				textMesh = gameObject.AddComponent<TextMesh>();
			}
		}
		textMesh.text = clipStatus == UIClipper.ClipStatus.Total ? string.Empty : text;
		textMesh.color = fontColour;
		textMesh.fontSize = Mathf.RoundToInt(UIUtility.AdjustForDefinition((float)fontSize));
	}
}
