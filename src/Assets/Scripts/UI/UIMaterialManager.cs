using System.Collections.Generic;
using UnityEngine;

// Shares tinted copies of UI materials between elements of the same batching group, so that
// elements with the same source material, group and colour draw with one material. Copies are
// counted and destroyed when their last user releases them.
public class UIMaterialManager : MonoSingletonAuto<UIMaterialManager>
{
	private sealed class Entry
	{
		public Material source;
		public int group;
		public Color colour;
		public Material material;
		public int references;
	}

	private readonly List<Entry> entries = new List<Entry>();
	private readonly Dictionary<Shader, Material> shaderMaterials = new Dictionary<Shader, Material>();

	// Group -1 opts an element out of sharing.
	public static bool ShouldBatch(int batchingGroup)
	{
		return batchingGroup >= 0;
	}

	public Material RetainSharedMaterial(Material sharedMaterial, int batchingGroup, Color colour)
	{
		if (sharedMaterial == null)
		{
			return null;
		}
		Entry managed = Find(sharedMaterial);
		Material source = managed != null ? managed.source : sharedMaterial;
		foreach (Entry entry in entries)
		{
			if (entry.source == source && entry.group == batchingGroup && entry.colour == colour && entry.material != null)
			{
				++entry.references;
				return entry.material;
			}
		}
		Material material = new Material(source);
		material.name = source.name;
		entries.Add(new Entry { source = source, group = batchingGroup, colour = colour, material = material, references = 1 });
		return material;
	}

	// Elements drawn with a shader alone share one source material per shader.
	public Material RetainSharedMaterial(Shader shader, int batchingGroup, Color colour)
	{
		Material source;
		if (!shaderMaterials.TryGetValue(shader, out source) || source == null)
		{
			source = new Material(shader);
			shaderMaterials[shader] = source;
		}
		return RetainSharedMaterial(source, batchingGroup, colour);
	}

	public void ReleaseSharedMaterial(Material material, bool destroyUnused)
	{
		Entry entry = Find(material);
		if (entry == null)
		{
			return;
		}
		if (--entry.references <= 0)
		{
			entries.Remove(entry);
			if (destroyUnused && entry.material != null)
			{
				Destroy(entry.material);
			}
		}
	}

	// The shared material for the same source in another colour; the one given is released.
	public Material ModifySharedMaterial(Material material, int batchingGroup, Color colour)
	{
		Entry entry = Find(material);
		if (entry != null && entry.group == batchingGroup && entry.colour == colour)
		{
			return material;
		}
		Material result = RetainSharedMaterial(material, batchingGroup, colour);
		ReleaseSharedMaterial(material, true);
		return result;
	}

	private Entry Find(Material material)
	{
		if (material == null)
		{
			return null;
		}
		foreach (Entry entry in entries)
		{
			if (entry.material == material)
			{
				return entry;
			}
		}
		return null;
	}
}
