using UnityEngine;

// A colour as hue, saturation, value (each 0..1) and alpha, for blending colours by hue.
public sealed class ColourHSV
{
	public float h;
	public float s;
	public float v;
	public float a;

	public ColourHSV()
	{
		a = 1.0f;
	}

	public ColourHSV(float h, float s, float v, float a)
	{
		this.h = h;
		this.s = s;
		this.v = v;
		this.a = a;
	}

	public ColourHSV(Color colour)
	{
		FromColour(colour);
	}

	public void FromColour(Color colour)
	{
		float max = Mathf.Max(colour.r, Mathf.Max(colour.g, colour.b));
		float min = Mathf.Min(colour.r, Mathf.Min(colour.g, colour.b));
		float delta = max - min;
		v = max;
		s = max > 0.0f ? delta / max : 0.0f;
		a = colour.a;
		if (delta <= 0.0f)
		{
			h = 0.0f;
			return;
		}
		float hue;
		if (max == colour.r)
		{
			hue = (colour.g - colour.b) / delta;
		}
		else if (max == colour.g)
		{
			hue = 2.0f + (colour.b - colour.r) / delta;
		}
		else
		{
			hue = 4.0f + (colour.r - colour.g) / delta;
		}
		hue /= 6.0f;
		h = hue < 0.0f ? hue + 1.0f : hue;
	}

	public void ToColour(out Color colour)
	{
		float hue = (h - Mathf.Floor(h)) * 6.0f;
		int sector = (int)Mathf.Floor(hue) % 6;
		float f = hue - Mathf.Floor(hue);
		float p = v * (1.0f - s);
		float q = v * (1.0f - s * f);
		float t = v * (1.0f - s * (1.0f - f));
		switch (sector)
		{
			case 0: colour = new Color(v, t, p, a); break;
			case 1: colour = new Color(q, v, p, a); break;
			case 2: colour = new Color(p, v, t, a); break;
			case 3: colour = new Color(p, q, v, a); break;
			case 4: colour = new Color(t, p, v, a); break;
			default: colour = new Color(v, p, q, a); break;
		}
	}
}
