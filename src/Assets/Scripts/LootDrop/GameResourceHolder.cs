using UnityEngine;

// The scene object holding the prefabs and textures the game spawns or shows by name
// (e.g. "Money_Drop", "Loot_Drop", "CardReflection").
public sealed class GameResourceHolder : MonoSingleton<GameResourceHolder>
{
	public GameObject[] referencedPrefabs = new GameObject[0];
	public Texture[] referencedTextures = new Texture[0];

	public GameObject GetReferencedPrefab(string prefabName)
	{
		foreach (GameObject prefab in referencedPrefabs)
		{
			if (prefab != null && prefab.name == prefabName)
			{
				return prefab;
			}
		}
		return null;
	}

	public Texture GetReferencedTexture(string textureName)
	{
		foreach (Texture texture in referencedTextures)
		{
			if (texture != null && texture.name == textureName)
			{
				return texture;
			}
		}
		return null;
	}
}
