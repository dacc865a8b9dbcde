/*
 * Each frame scales this object in x and y by the ratio of FitToThisGO's renderer size to
 * BoundsGO's renderer size; z is kept. Text 4x1 over bounds 2x0.5 gives scale 2,2, and a zero
 * width or height in BoundsGO gives scale 0.
 */
using UnityEngine;

public sealed class HUD_FitToText : MonoBehaviour
{
    public GameObject FitToThisGO;
    public GameObject BoundsGO;
    private Vector3 BckScale;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        Bounds bnds = BoundsGO.GetComponent<Renderer>().bounds;
        BckScale = new Vector3(0.0f, 0.0f, 0.0f);
        BckScale.x = bnds.max.x - bnds.min.x;
        BckScale.y = bnds.max.y - bnds.min.y;

        Bounds bndsFitText = FitToThisGO.GetComponent<Renderer>().bounds;

        Vector3 scale = this.transform.localScale;
        scale.x = bndsFitText.max.x - bndsFitText.min.x;
        scale.y = bndsFitText.max.y - bndsFitText.min.y;

        if ((BckScale.x != 0) && (BckScale.y != 0.0f))
        {
            scale.x = scale.x / BckScale.x;
            scale.y = scale.y / BckScale.y;
        }
        else
        {
            scale.x = 0;
            scale.y = 0;
        }
        this.transform.localScale = scale;
	}
}
