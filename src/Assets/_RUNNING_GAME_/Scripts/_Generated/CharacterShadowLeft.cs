/*
 * Feeds this object's position to a shadow-plane material as the left shadow centre: Init caches
 * the plane's material and sets its radius, then Update writes the centre every frame.
 */
using UnityEngine;

[AddComponentMenu("Character/Effects/CharacterShadowLeft")]
public sealed class CharacterShadowLeft : MonoBehaviour
{
	public GameObject ShadowPlane;
	private Material sarMaterial;
	public float objectRadius = 1.0f;

	void Start ()
	{
		Init();
	}

	public void Init()
	{
		if(ShadowPlane != null)
		{
			sarMaterial = ShadowPlane.GetComponent<Renderer>().material;
			sarMaterial.SetFloat("_RadiusLeft", objectRadius);
		}
	}

	void Update()
	{
		if(sarMaterial != null)
		{
			Vector3 pos = transform.position;
			// Lifts the centre 0.1 units above the transform; x and z pass through unchanged.
			Vector3 posFlat = new Vector3(pos.x, pos.y+0.1f, pos.z);
			sarMaterial.SetVector("_CenterLeft", posFlat);
		}
	}
}
