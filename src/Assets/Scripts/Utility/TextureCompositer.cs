/*
 * Builds a texture by blending a stack of layers. Composite copies the first layer that has a
 * texture into a new Texture2D. It then calls CombineTextureLayers for every layer with a texture,
 * passing that result as both source and target, so each layer lands on the running image.
 * TextureComposite holds one such stack, the material and texture names it is meant for, and
 * editor foldout state. CombineTextureLayers clips the layer to the source bounds, blends it row
 * by row and flags read failures on the layer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/*
    Composites textures together, must apply and export before use.
*/

[System.Serializable]
public sealed class TextureComposite
{
	public float updateAllPreviewsTime;
	public List<TextureLayer> textureLayers = new List<TextureLayer>();
	public string targetMaterial = string.Empty;
	public string targetTexture = string.Empty;
	public bool layerFoldoutState = true;
	public bool targetFoldoutState = true;
}

public sealed class TextureCompositer : MonoBehaviour
{
	public List<TextureComposite> textureComposites = new List<TextureComposite>();

	/*
		Combine a texture layer stack into a texture.
	*/
	public Texture2D Composite(TextureComposite composite)
	{
        Texture2D result = null;

        if (composite != null)
        {
            if (composite.textureLayers.Count > 0)
            {
                for (int i = 0; i < composite.textureLayers.Count; i++)
                {
                    // The seeding layer is also combined below, so it is blended onto a copy of
                    // itself. Exceptions while copying are swallowed, and if no texture has been
                    // created the next layer with a texture is tried.
                    if (result == null)
                    {
						Texture2D t = composite.textureLayers[i].texture;

						if (t)
						{
                        	try
                        	{
                            	result = new Texture2D(t.width, t.height);

		                        if (result)
								{
									result.SetPixels(t.GetPixels());
		                            result.Apply();
								}
							}
							catch
							{
							}
                        }
                    }

                    if (result != null && composite.textureLayers[i].texture)
                    {
                        CombineTextureLayers(composite.textureLayers[i], result, result);
                    }
                }
			}
		}

        return result;
    }

	/*
		Combine a texture layer into the target texture.
	*/
	public void CombineTextureLayers(TextureLayer textureLayer, Texture2D sourceTexture, Texture2D targetTexture)
	{
		// Start is where reading begins inside the layer texture, and length is how many pixels
		// overlap the source. Example: a 64-wide layer at offset.x -10 reads from column 10 for 54
		// pixels and writes at column 0. At offset.x 40 on an 80-wide source, 40 + 64 exceeds 80
		// by 24, so 40 pixels remain.
		int textureLayerStartX = 0;
		int textureLayerStartY = 0;

		int textureLayerLengthX = textureLayer.texture.width;
		int textureLayerLengthY = textureLayer.texture.height;

		if ((int)textureLayer.offset.x < 0)
		{
			textureLayerStartX = -((int)textureLayer.offset.x);
			textureLayerLengthX += (int)textureLayer.offset.x;
		}
		else if ((int)textureLayer.offset.x + textureLayerLengthX > sourceTexture.width)
		{
			textureLayerLengthX = Mathf.Max(0, textureLayerLengthX - ((int)textureLayer.offset.x + textureLayerLengthX - sourceTexture.width));
		}

		if ((int)textureLayer.offset.y < 0)
		{
			textureLayerStartY = -((int)textureLayer.offset.y);
			textureLayerLengthY += (int)textureLayer.offset.y;
		}
		else if ((int)textureLayer.offset.y + textureLayerLengthY > sourceTexture.height)
		{
			textureLayerLengthY = Mathf.Max(0, textureLayerLengthY - ((int)textureLayer.offset.y + textureLayerLengthY - sourceTexture.height));
		}

		// Skips all pixel work when the clipped rectangle lies outside the source. The Min calls
		// then keep the read width and height inside the source.
		if (textureLayerStartX + textureLayerLengthX > 0 && textureLayerStartY + textureLayerLengthY > 0 &&
			textureLayerStartX < sourceTexture.width && textureLayerStartY < sourceTexture.height)
		{
			textureLayerLengthX = Mathf.Min(textureLayerLengthX, sourceTexture.width - textureLayerStartX);
			textureLayerLengthY = Mathf.Min(textureLayerLengthY, sourceTexture.height - textureLayerStartY);

			Color[] carray = new Color[textureLayerLengthX];
			Color write = Color.white;
			ColourHSV csv = new ColourHSV();
			TextureLayer.BlendMode blendMode = textureLayer.blendMode;
			Color lerpColor = new Color(textureLayer.red, textureLayer.green, textureLayer.blue, 1.0f);

			// Source and target are addressed at the offset clamped to zero and the layer at its
			// start, so a negative offset shifts the read position into the layer rather than off
			// the image.
			for (int y = 0; y < textureLayerLengthY; y++)
			{
				Color[] colors = sourceTexture.GetPixels(Mathf.Max(0, (int)textureLayer.offset.x), Mathf.Max(0, (int)textureLayer.offset.y) + y, textureLayerLengthX, 1);

				try
				{
					Color[] addColors = textureLayer.texture.GetPixels(textureLayerStartX, textureLayerStartY + y, textureLayerLengthX, 1);

					for (int x = 0; x < textureLayerLengthX; x++)
					{
						// Layer alpha times layer opacity is the blend weight used at the end. The
						// colour is tinted by red, green and blue, then hue, saturation and value
						// are added in HSV space.
						float opacity = addColors[x].a * textureLayer.opacity;
						csv.FromColour(addColors[x] * lerpColor);
						csv.h += textureLayer.hue;
						csv.s += textureLayer.saturation;
						csv.v += textureLayer.value;
						csv.ToColour(out write);

						// Each mode replaces write with a blend of the underlying colour and the
						// adjusted layer colour, clamped to 0..1, while Normal keeps the layer
						// colour. Example for Multiply: base 0.5 and layer 0.6 give 0.3.
						switch (blendMode)
						{
							case TextureLayer.BlendMode.Normal:
							default:
								/*	Write is already the normal blended color.  */
								break;
							case TextureLayer.BlendMode.Additive:
								write.r = Mathf.Clamp(colors[x].r + write.r, 0.0f, 1.0f);
								write.g = Mathf.Clamp(colors[x].g + write.g, 0.0f, 1.0f);
								write.b = Mathf.Clamp(colors[x].b + write.b, 0.0f, 1.0f);
								break;
							case TextureLayer.BlendMode.Subtractive:
								write.r = Mathf.Clamp(colors[x].r - write.r, 0.0f, 1.0f);
								write.g = Mathf.Clamp(colors[x].g - write.g, 0.0f, 1.0f);
								write.b = Mathf.Clamp(colors[x].b - write.b, 0.0f, 1.0f);
								break;
							case TextureLayer.BlendMode.Multiply:
								write.r = Mathf.Clamp(colors[x].r * write.r, 0.0f, 1.0f);
								write.g = Mathf.Clamp(colors[x].g * write.g, 0.0f, 1.0f);
								write.b = Mathf.Clamp(colors[x].b * write.b, 0.0f, 1.0f);
								break;
							case TextureLayer.BlendMode.Screen:
								write.r = Mathf.Clamp(1.0f - (1.0f - colors[x].r) * (1.0f - write.r), 0.0f, 1.0f);
								write.g = Mathf.Clamp(1.0f - (1.0f - colors[x].g) * (1.0f - write.g), 0.0f, 1.0f);
								write.b = Mathf.Clamp(1.0f - (1.0f - colors[x].b) * (1.0f - write.b), 0.0f, 1.0f);
								break;
							case TextureLayer.BlendMode.Overlay:
								if (colors[x].r < 0.5f)
								{
									write.r = Mathf.Clamp(2.0f * colors[x].r * write.r, 0.0f, 1.0f);
								}
								else
								{
									write.r = Mathf.Clamp(1.0f - 2.0f * (1.0f - colors[x].r) * (1.0f - write.r), 0.0f, 1.0f);
								}
								if (colors[x].g < 0.5f)
								{
									write.g = Mathf.Clamp(2.0f * colors[x].g * write.g, 0.0f, 1.0f);
								}
								else
								{
									write.g = Mathf.Clamp(1.0f - 2.0f * (1.0f - colors[x].g) * (1.0f - write.g), 0.0f, 1.0f);
								}
								if (colors[x].b < 0.5f)
								{
									write.b = Mathf.Clamp(2.0f * colors[x].b * write.b, 0.0f, 1.0f);
								}
								else
								{
									write.b = Mathf.Clamp(1.0f - 2.0f * (1.0f - colors[x].b) * (1.0f - write.b), 0.0f, 1.0f);
								}
								break;
							case TextureLayer.BlendMode.SoftLight:
								if (colors[x].r < 0.5f)
								{
									write.r = Mathf.Clamp(2.0f * colors[x].r * write.r + colors[x].r * colors[x].r * (1.0f - 2.0f * write.r), 0.0f, 1.0f);
								}
								else
								{
									write.r = Mathf.Clamp(2.0f * colors[x].r * (1.0f - write.r) + Mathf.Sqrt(colors[x].r) * (2.0f * write.r - 1.0f), 0.0f, 1.0f);
								}
								if (colors[x].g < 0.5f)
								{
									write.g = Mathf.Clamp(2.0f * colors[x].g * write.g + colors[x].g * colors[x].g * (1.0f - 2.0f * write.g), 0.0f, 1.0f);
								}
								else
								{
									write.g = Mathf.Clamp(2.0f * colors[x].g * (1.0f - write.g) + Mathf.Sqrt(colors[x].g) * (2.0f * write.g - 1.0f), 0.0f, 1.0f);
								}
								if (colors[x].b < 0.5f)
								{
									write.b = Mathf.Clamp(2.0f * colors[x].b * write.b + colors[x].b * colors[x].b * (1.0f - 2.0f * write.b), 0.0f, 1.0f);
								}
								else
								{
									write.b = Mathf.Clamp(2.0f * colors[x].b * (1.0f - write.b) + Mathf.Sqrt(colors[x].b) * (2.0f * write.b - 1.0f), 0.0f, 1.0f);
								}
								break;
						}

						// Opacity 0 keeps the underlying pixel and 1 takes the blended one; 0.5
						// with base 0.2 and blend 0.6 gives 0.4.
						carray[x] = Color.Lerp(colors[x], write, opacity);
					}

					targetTexture.SetPixels(Mathf.Max(0, (int)textureLayer.offset.x), Mathf.Max(0, (int)textureLayer.offset.y) + y, textureLayerLengthX, 1, carray);
					textureLayer.errorReadWrite = false;
				}
				catch (System.Exception)
				{
					// Any exception in a row copies the whole source over the target, marks the
					// layer and returns without Apply. When source and target are the same
					// texture, as Composite passes them, rows already written stay.
					targetTexture.SetPixels(sourceTexture.GetPixels());
					textureLayer.errorReadWrite = true;
					return;
				}
			}
		}

		// Apply also runs when the layer was skipped for lying outside the source.
		targetTexture.Apply();
	}
}
