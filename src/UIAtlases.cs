using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// These lumps all of the atlases into one file
/// </summary>
[Serializable]
public sealed class UIAtlases
{
	public UIAtlas atlasUIElementsHeist;  
		
	public UIAtlas atlasCartelIcons;

	public UIAtlas atlasSocial;

	public UIAtlas atlasLeagueIcons;

  
	/// <summary>
	/// Loads all shaders and creates materials for each atlas used
	/// </summary>
	public void LoadAtlasMaterials()
	{
		// single atlases
		UIAtlas[] singleAtlases = base.GetType().GetFields().Where(f => f.FieldType == typeof(UIAtlas)).Select(f => f.GetValue(this) as UIAtlas).ToArray();
		
		// Reflection picks up every public UIAtlas field, so a new atlas field needs no change
		// here. Null fields are skipped.
		foreach (var atlas in singleAtlases)
		{
			if (atlas != null)
			{
				atlas.LoadMaterial();
			}
		}

		// multi atlases
		UIAtlas[][] multiAtlases = base.GetType().GetFields().Where(f => f.FieldType == typeof(UIAtlas[])).Select(f => f.GetValue(this) as UIAtlas[]).ToArray();

		// Each UIAtlas[] field must be non-null, since only its elements are null-checked.
		foreach (var atlasArray in multiAtlases)
		{
			foreach (var atlas in atlasArray)
			{
				if (atlas != null)
				{
					atlas.LoadMaterial();
				}
			}
		}
	}
    
    /// <summary>
    /// Destroys materials when loading screens pops up to press memory
    /// Materials will always be destroyed when the app pauses.
    /// </summary>
    public void DestroyAtlasMaterials()
    {
        // single atlases
        UIAtlas[] singleAtlases = base.GetType().GetFields().Where(f => f.FieldType == typeof(UIAtlas)).Select(f => f.GetValue(this) as UIAtlas).ToArray();

        // Walks the same reflected fields as LoadAtlasMaterials, so every atlas loaded there is
        // destroyed here.
        foreach (var atlas in singleAtlases)
        {
            if (atlas != null)
            {
                atlas.DestroyMaterial();
            }
        }

        // multi atlases
        UIAtlas[][] multiAtlases = base.GetType().GetFields().Where(f => f.FieldType == typeof(UIAtlas[])).Select(f => f.GetValue(this) as UIAtlas[]).ToArray();

        foreach (var atlasArray in multiAtlases)
        {
            foreach (var atlas in atlasArray)
            {
                if (atlas != null)
                {
                    atlas.DestroyMaterial();
                }
            }
        }
    }
}
