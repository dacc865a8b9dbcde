/*
 * Pushes Speed, TintColor and TintColor2 into the renderer's material as _Speed, _TintColor and
 * _TintColor2 every frame, so changes to these fields show while running. Nothing is set when
 * there is no renderer.
 */
using UnityEngine;

public sealed class MateralAnimate_ScreenFire : MonoBehaviour
{
    public float Speed;
    Renderer thisRenderer;
    Material thisRendererMaterial;

    public Color TintColor = Color.black;
	public Color TintColor2 = Color.black;

    // Use this for initialization
    void Start()
    {

    }

    void OnEnable()
    {

    }
    // Update is called once per frame
    void Update()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            Material tempMaterial = renderer.material;
            if (tempMaterial != null)
            {
                tempMaterial.SetFloat("_Speed", Speed);
                tempMaterial.SetColor("_TintColor", TintColor);
                tempMaterial.SetColor("_TintColor2", TintColor2);
            }
        }
    }
    void OnDestroy()
    {
        Destroy(thisRendererMaterial);
    }
}
