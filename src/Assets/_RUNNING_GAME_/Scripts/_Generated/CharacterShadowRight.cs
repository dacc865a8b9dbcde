/*
 * Mirror of the left-side component for the right shadow. It writes the radius to _RadiusRight
 * once and, every frame, this object's raised position to _CenterRight.
 */
using UnityEngine;

[AddComponentMenu("Character/Effects/CharacterShadowRight")]
public sealed class CharacterShadowRight : MonoBehaviour {
    public GameObject ShadowPlane;

    Material sarMaterial;

    public float objectRadius = 1.0f;

    // Use this for initialization
    void Start ()
    {
		Init();
    }

    /// <summary>
    /// Can be called again to fetch the material and reset the radius. With ShadowPlane null,
    /// sarMaterial stays null and Update writes nothing.
    /// </summary>
    public void Init()
    {
        if(ShadowPlane != null)
        {
            sarMaterial = ShadowPlane.GetComponent<Renderer>().material;
            sarMaterial.SetFloat("_RadiusRight", objectRadius);
        }
    }

	
	// Update is called once per frame
	void Update ()
    {
        if(sarMaterial != null)
        {
            Vector3 pos = transform.position;
            Vector3 posFlat = new Vector3(pos.x, pos.y+0.1f, pos.z);
            sarMaterial.SetVector("_CenterRight", posFlat);
        }
	}
}
