/*
 * Holds a sprite atlas as an asset: one list of sprite descriptions plus two UV lists, one per
 * level of detail, that share its indices. The active level is chosen from UIManager.Definition on
 * every call, so the SD or HD material and UVs follow the current definition. Name lookups go
 * through a lazily rebuilt name-to-index map. Pixel sizes come from scaling UV extents by the
 * active material's main texture.
 */
using UnityEngine;
using System.Collections.Generic;



// This is a single instance resource, that will contain all the psds that end up being atlased
// together.  The idea here is so that we could apparently basically have multiple alternatives
// (for different texture memory representation frequencies, for example).
public sealed class UIAtlas : ScriptableObject
{
    
	public bool autoRebuildOnChange = true;
	public bool ensureAtlasIsSquare = true;

	// a texture or UV choice is intended to go into here
	[System.Serializable]
	public sealed class SpriteInfo
	{
		public string name = string.Empty;
		public string textureGUID = string.Empty;
		public float borderLeft 	= 0.0f;
		public float borderRight 	= 0.0f;
		public float borderTop 		= 0.0f;
		public float borderBottom 	= 0.0f;
	}
	
	[System.Serializable]
	public sealed class SpriteUVs
	{
		public float left 	= 0.0f;
		public float top 	= 0.0f;
		public float right 	= 1.0f;
		public float bottom = 1.0f;
		public int sourceWidth = 0;
		public int sourceHeight = 0;
		
		/// <summary>
		/// Setting width moves right and keeps left, so left must be set first.
		/// </summary>
		public float width
		{ 
			get{ return right - left; }
			set{ right = left + value; }
		}
		
		public float height
		{
			get{ return bottom - top; }
			set{ bottom = top + value; }
		}
	}
	
	[System.Serializable]
	public sealed class UILOD
	{
		[System.NonSerialized]
		private Material lodMaterial = null;
		[System.NonSerialized]
		private bool lodMaterialLocked = false;
		
		public string materialResourcePath = string.Empty;
		public int maxTextureSize = 2048;
		public int texturePadding = 2;
		public List<SpriteUVs> spriteUVs = new List<SpriteUVs>();
		
		public void LoadMaterial()
		{	
			if(lodMaterial == null)
			{
				// If nothing loads as a Material at that path, the cache stays null and each later
				// call tries again.
				lodMaterial = Resources.Load(materialResourcePath) as Material;
			}
		}
		
		public void DestroyMaterial()
		{
			lodMaterial = null;
		}
		
		public void ForceUnloadMaterial()
		{
			if(lodMaterial != null)
			{
				lodMaterialLocked = true;
				
				Resources.UnloadAsset(lodMaterial);
	            lodMaterial = null;
				lodMaterialLocked = true;
			}
		}
		
		public void ForceLoadMaterial()
		{
			lodMaterialLocked = false;
			LoadMaterial();	
		}

		/// <summary>
		/// While locked by ForceUnloadMaterial, this returns null without loading until
		/// ForceLoadMaterial clears the lock. With loadMaterial false it returns only what is
		/// already cached.
		/// </summary>
		public Material GetMaterial(bool loadMaterial = true)
		{
			if(lodMaterial == null && lodMaterialLocked)
			{
				 return null;
			}
			if(lodMaterial == null && loadMaterial)
			{
				LoadMaterial();
			}
			
			return lodMaterial;
		}
	
		public SpriteUVs GetSpriteUVs(int index)
		{
			
			if(index >= 0 && index < spriteUVs.Count)
			{
				SpriteUVs uv = spriteUVs[index];
				
				return uv;
			}
			return null;
		}
	}
	
	[SerializeField] protected List<SpriteInfo> sprites = new List<SpriteInfo>();
	[SerializeField] protected UILOD lodInfoSD = new UILOD();
	[SerializeField] protected UILOD lodInfoHD = new UILOD();
	
	Dictionary<string, int> lookupNameToIndex = new Dictionary<string, int>();
	
	public void LoadMaterial()
	{
		GetActiveLOD().LoadMaterial();
	}
	
	public void DestroyMaterial()
	{
		GetActiveLOD().DestroyMaterial();
	}
	
	public void ForceUnloadMaterial()
	{
		GetActiveLOD().ForceUnloadMaterial();
	}
	
	public void ForceLoadMaterial()
	{
		GetActiveLOD().ForceLoadMaterial();
	}

	public Material GetActiveMaterial(bool panicLoad = true)
	{
		return GetActiveLOD().GetMaterial(panicLoad);
	}

	public UILOD GetActiveLOD()
	{
		// Any definition other than SD selects the HD data.
		return UIManager.Definition == UIDefinition.SD ? GetLODInfoSD() : GetLODInfoHD();
	}

	public UILOD GetLODInfoSD()
	{
		return lodInfoSD;
	}
	
	public UILOD GetLODInfoHD()
	{
		return lodInfoHD;
	}
	
	public int GetSpriteCount()
	{
		return sprites.Count;
	}

	/// <summary>
	/// Returns a sorted copy that skips null entries, so its positions do not match sprite indices.
	/// </summary>
	public List<string> GetSpriteNames()
	{
		List<string> uivariables = new List<string>(sprites.Count);
		
		foreach( SpriteInfo info in sprites )
		{
			if(info != null)
			{
				uivariables.Add(info.name);
			}
		}
		uivariables.Sort();
		return uivariables;
	}
	
	public int GetSpriteIndex(string name)
	{
		if(name != null && name != string.Empty)
		{
			// The map is rebuilt only when its size differs from the sprite list, and for
			// duplicate names the later index wins. Adding, deleting and ClearNameLookup empty it
			// to force a rebuild.
			if(lookupNameToIndex.Count != sprites.Count)
			{
				lookupNameToIndex.Clear();
				for(int i=0; i<sprites.Count; ++i)
				{
					lookupNameToIndex[sprites[i].name] = i;
				}
			}
			
			int index = -1;
			if(lookupNameToIndex.TryGetValue(name, out index))
			{
				return index;
			}
		}
		return -1;
	}

	public SpriteInfo GetSpriteInfo(int index)
	{
		if(index >= 0 && index < sprites.Count)
		{
			return sprites[index];
		}
		return null;
	}
	
	public SpriteInfo GetNamedSpriteInfo(string name)
	{
		int index = GetSpriteIndex(name);
		return GetSpriteInfo(index);
	}
	
	public SpriteUVs GetSpriteUVs(int index)
	{
		// Only the lower bound is checked here; the active level's list checks the upper one and
		// returns null past its end.
		if(index >= 0)
		{
			UILOD activeLOD = GetActiveLOD();
			if(activeLOD != null)
			{
				return activeLOD.GetSpriteUVs(index);
			}
		}
		return null;
	}
	

	
	public SpriteUVs GetNamedSpriteUVs(string name)
	{
		int index = GetSpriteIndex(name);
		return GetSpriteUVs(index);
	}
	
	public void AddNewSprite(string name)
	{
		SpriteInfo newInfo = new SpriteInfo();
		newInfo.name = name;
		sprites.Add(newInfo);
		
		// try to add placeholders for the UV also
		GetLODInfoSD().spriteUVs.Add(new SpriteUVs());
		GetLODInfoHD().spriteUVs.Add(new SpriteUVs());
		
		lookupNameToIndex.Clear();
	}
	
	
	public void DeleteSprite(string name)
	{
		// Only the first sprite with that name is deleted.
		int index = sprites.FindIndex(x => x.name == name);
		if(index >= 0)
		{
			sprites.RemoveAt(index);
			// Removing the same index from all three lists keeps them aligned.
			GetLODInfoSD().spriteUVs.RemoveAt(index);
			GetLODInfoHD().spriteUVs.RemoveAt(index);
			
			lookupNameToIndex.Clear();
		}
	}
	
	// Used by the editor to force the shrine of our dictionary to forget we ever existed
	public void ClearNameLookup()
	{
		lookupNameToIndex.Clear();
	}

	
	public RectOffset GetBorderSizeInPixels(SpriteInfo info, SpriteUVs uvs)
	{
		RectOffset borders = new RectOffset();
		// Loads the active material if it is not cached, unless it is locked.
		Material mat = GetActiveMaterial();
		
		if(mat != null)
		{
			Texture2D tex = mat.mainTexture as Texture2D;
			if(tex != null)
			{
				float width = tex.width;
				float height = tex.height;
				// Border values are fractions of the sprite's pixel size: a sprite 0.25 wide on a
				// 1024 texture is 256 pixels, so a borderLeft of 0.1 gives 25.6, rounded to 26.
				float invWidth = uvs.width * width;
				float invHeight = uvs.height * height;
				
				borders.left = Mathf.RoundToInt(info.borderLeft * invWidth);
				borders.top = Mathf.RoundToInt(info.borderTop * invHeight);
				borders.right = Mathf.RoundToInt(info.borderRight * invWidth);
				borders.bottom = Mathf.RoundToInt(info.borderBottom * invHeight);
			}
		}
		return borders;
	}
	
	// The only size we really know is actually how big this texture is in some representation
	// as pixels.
	public Size GetSizeInPixels(SpriteUVs uvs)
	{
		Size tempSize;
		tempSize = new Size();
		// Without a material or Texture2D the size is returned as newly constructed. Otherwise a
		// UV height of 0.125 on a 512 texture gives 64 pixels.
		Material mat = GetActiveMaterial();
		if(mat != null)
		{
			Texture2D tex = mat.mainTexture as Texture2D;
			if(tex != null)
			{
				tempSize.width = Mathf.RoundToInt(uvs.width * tex.width);
				tempSize.height = Mathf.RoundToInt(uvs.height * tex.height);				
			}
		}
		return tempSize;
	}
}
