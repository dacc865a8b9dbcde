/*
 * Copies the local z scale of LerpObj into the alpha of the material's _LerpColor, so an animated
 * scale drives that colour's opacity. OnEnable starts the alpha at initialalpha. Update writes to
 * the material only when the scale differs from the last value written, and it needs LerpObj to be
 * assigned.
 */
using UnityEngine;

public class HUD_UseLerpObj : MonoBehaviour
{
    public GameObject LerpObj;
    Color LerpCol = new Color(1.0f, 1.0f, 1.0f);

    public float initialalpha;

	// Use this for initialization
	void Start () 
    {
	
	}
    void OnEnable()
    {
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            Material tempMaterial = renderer.material;
            if (tempMaterial != null)
            {
                LerpCol = tempMaterial.GetColor("_LerpColor");
                LerpCol.a = initialalpha;
                GetComponent<Renderer>().material.SetColor("_LerpColor", LerpCol);
            }
        }

    }
	// Update is called once per frame
	void Update () 
    {
        if (LerpCol.a != LerpObj.transform.localScale.z)
        {
            LerpCol.a = LerpObj.transform.localScale.z;
            GetComponent<Renderer>().material.SetColor("_LerpColor", LerpCol);
        }
	}
}
