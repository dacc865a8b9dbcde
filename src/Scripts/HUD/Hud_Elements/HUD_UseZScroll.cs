/*
 * Feeds this object's local z scale into the material's _SheenScroll every frame once a renderer
 * has been found.
 */
using UnityEngine;

public sealed class HUD_UseZScroll : MonoBehaviour
{

    public float Scroll; 
    Renderer thisRenderer;
    Material thisRendererMaterial;

    public Color SheenColor= Color.black;

	// Use this for initialization
	void Start () 
    {
	
	}

    void OnEnable()
    {

    }
	// Update is called once per frame
	void Update () 
    {
        float alp = 1.0f;
        alp = transform.localScale.z;
        // The renderer is looked up lazily and retried every frame while it is missing. The frame
        // it is found only sets _SheenColor, once, and scrolling starts on the next frame.
        if (thisRenderer != null)
        {
            Material tempMaterial = thisRenderer.material;
            if (tempMaterial != null)
            {
                tempMaterial.SetFloat("_SheenScroll", alp);
            }
        }
        else
        {
            thisRenderer = GetComponent<Renderer>();
            if (thisRenderer != null)
            {
                Material tempMaterial = thisRenderer.material;
                if (tempMaterial != null)
                {
                    tempMaterial.SetColor("_SheenColor", SheenColor);
                }
            }
        }
	}
    void OnDestroy()
    {
        Destroy(thisRendererMaterial);
    }
}
