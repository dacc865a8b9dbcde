/*
 * Serializable settings for one layer of a TextureComposite stack, read by CombineTextureLayers:
 * texture, blend mode, HSV shifts, RGB tint, pixel offset and opacity; errorReadWrite reports a
 * failed read.
 */
using UnityEngine;
using System;

/*
	Specify a texture with layer settings.
*/

[Serializable]
public sealed class TextureLayer
{
	public enum BlendMode
	{
		Normal,
		Additive,
		Subtractive,
		Multiply,
		Screen,
		Overlay,
		SoftLight
	};

	public Texture2D texture;
	public Texture2D compoundTexture;
	public BlendMode blendMode = BlendMode.Normal;
	public float hue = 0.0f;
	public float saturation = 0.0f;
	public float value = 0.0f;
	public bool errorReadWrite = false;
	public Vector2 offset = Vector2.zero;
	public float opacity = 1.0f;
	public float red = 1.0f;
	public float green = 1.0f;
	public float blue = 1.0f;
}
