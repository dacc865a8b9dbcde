/*
 * Drives the _TintColor alpha of this renderer's material from z scales: this object's own and,
 * optionally, AlphaPapa's.
 */
using UnityEngine;

public sealed class HUD_UseZAlpha : MonoBehaviour
{

    public float ForcedZ;

    public Color MainColor;

    Color MainFade;

    public GameObject AlphaPapa;

    public bool OnlyParent = false;


	// Use this for initialization
	void Start () 
    {
	
	}

    void OnEnable()
    {
        float alp=1.0f;
        if (AlphaPapa != null)
        {
            alp = AlphaPapa.transform.localScale.z;
            // A parent z above 1 is mirrored back down, so 1.25 gives 0.75 and 1 is the peak.
            if (alp > 1.0f)
                alp = 2.0f - alp;
        }
        MainFade = MainColor;
        MainFade.a *= alp;
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            Material tempMaterial = renderer.material;
            if (tempMaterial != null)
            {
                tempMaterial.SetColor("_TintColor", MainFade);
            }
        }

    }
	// Update is called once per frame
	void Update () 
    {

        float alp = 1.0f;
        if (AlphaPapa != null)
        {
            alp = AlphaPapa.transform.localScale.z;
            if (alp > 1.0f)
                alp = 2.0f - alp;
        }

        Vector3 aScale = transform.localScale;
        if (OnlyParent)
        {
            aScale.z = 1.0f;
        }
        // OnEnable scales MainColor's alpha, but Update replaces it with this object's z times the
        // parent factor. With OnlyParent set, only the parent factor counts. Example: own z 0.5
        // and parent z 1.25 give 0.5 × 0.75 = 0.375.
        float alp2 = aScale.z*alp;

        float tempAlpha = MainFade.a;

        if (alp2 != tempAlpha)
        {
            MainFade.a = aScale.z * alp;
            GetComponent<Renderer>().material.SetColor("_TintColor", MainFade);
        }

	}
}
