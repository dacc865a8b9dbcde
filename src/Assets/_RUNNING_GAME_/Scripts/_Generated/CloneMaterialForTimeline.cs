using UnityEngine;

/// <summary>
/// This is a mega hack to get around the fact that timeline rendering is caching property blocks.
/// </summary>
public sealed class CloneMaterialForTimeline : MonoBehaviour
{
	void Awake()
	{
		// This seems to be enough to work around the caching issues - unsure why.
		Renderer myRend = GetComponent<Renderer>();

		// Reading .material creates a per-renderer copy. Assigning the colour back forces that
		// copy without changing its look.
		myRend.material.color = myRend.material.color;
	}

	void OnDestroy()
	{
		// Frees the instance created in Awake, which is not destroyed along with the renderer.
		DestroyImmediate(GetComponent<Renderer>().material);
	}
}
