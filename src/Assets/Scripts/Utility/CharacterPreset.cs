/*
 * Serializable description of a character: a base asset plus per-body-part settings for an
 * optional replacement part, morph channel percentages and per-material texture stacks built from
 * blended layers. The two Enumerate methods walk this tree to collect the asset names and texture
 * property names it refers to.
 */
using System.Collections.Generic;

[System.Serializable]
public sealed class CharacterPreset
{
	[System.Serializable]
	public sealed class MorphPreset
	{
		public float percent;
		public string channel;
	}

	[System.Serializable]
	public sealed class BodyPartPreset
	{
		public bool enabled = true;
		public string name = string.Empty;
		public string replacementPart = string.Empty;

		public List<MorphPreset> morphPresets = new List<MorphPreset>();
		public List<MaterialPreset> materialPresets = new List<MaterialPreset>();
	}

	[System.Serializable]
	public sealed class MaterialPreset
	{
		public string name = string.Empty;
		public List<TexturePreset> texturePresets = new List<TexturePreset>();
	}

	[System.Serializable]
	public sealed class TexturePreset
	{
		public string name = string.Empty;
		public string property = string.Empty;
		public string asset = string.Empty;
		public List<TextureLayerPreset> layers = new List<TextureLayerPreset>();
	}

	[System.Serializable]
	public sealed class TextureLayerPreset
	{
		public TextureLayer.BlendMode blendMode = TextureLayer.BlendMode.Normal;
		public string asset = string.Empty;
		public float hue = 0.0f;
		public float saturation = 0.0f;
		public float value = 0.0f;
		public UnityEngine.Vector2 offset = UnityEngine.Vector2.zero;
		public float opacity = 1.0f;
		public float red = 1.0f;
		public float green = 1.0f;
		public float blue = 1.0f;
	}
	
	public string name = string.Empty;
	public string asset = string.Empty;
	public List<BodyPartPreset> bodyPartPresets = new List<BodyPartPreset>();

	/// <summary>
	/// Returns the base asset first, then in body-part order each non-empty replacement part, each
	/// non-empty texture asset and every layer asset. No duplicates are removed, so an asset used
	/// twice appears twice.
	/// </summary>
	public string[] EnumerateAssets()
	{
		List<string> assets = new List<string>();

		assets.Add(asset);

		foreach (BodyPartPreset p in bodyPartPresets)
		{
			if (p.replacementPart != string.Empty)
			{
				assets.Add(p.replacementPart);
			}

			foreach (MaterialPreset mp in p.materialPresets)
			{
				foreach (TexturePreset tp in mp.texturePresets)
				{
					if (tp.asset != string.Empty)
					{
						assets.Add(tp.asset);
					}

					foreach (TextureLayerPreset tlp in tp.layers)
					{
						assets.Add(tlp.asset);
					}
				}
			}
		}

		return assets.ToArray();
	}

	/// <summary>
	/// Always starts with _MainTex and adds each texture property only once, and only when that
	/// texture names an asset. Because the Contains check also sees _MainTex, a texture targeting
	/// it adds nothing new.
	/// </summary>
	public string[] EnumerateTextureProperties()
	{
		List<string> properties = new List<string>();

		properties.Add("_MainTex");

		foreach (BodyPartPreset p in bodyPartPresets)
		{
			foreach (MaterialPreset mp in p.materialPresets)
			{
				foreach (TexturePreset tp in mp.texturePresets)
				{
					if (tp.asset != string.Empty && !properties.Contains(tp.property))
					{
						properties.Add(tp.property);
					}
				}
			}
		}

		return properties.ToArray();
	}
}
