/*
 * Tints a UIBorder each frame from this transform's scale. localScale.x scales MainColor's
 * channels, and localScale.z times MainColor's alpha sets the alpha, so x 0.5 and z 1 on
 * (1,1,1,0.8) give (0.5,0.5,0.5,0.8).
 */
using UnityEngine;

public class HUD_BrightnessController : MonoBehaviour
{
    public UIBorder UIElementComp;
    public Color MainColor;
	// Use this for initialization
	void Start () 
    {
        if(UIElementComp != null)
        {
            Color col = new Color();
            col = this.transform.localScale.x * MainColor;
            col.a = this.transform.localScale.z * MainColor.a;
            UIElementComp.Colour = col;
        }

	}
	
	// Update is called once per frame
	void Update () 
    {
        if (UIElementComp != null)
        {
            Color col = new Color();
            col = this.transform.localScale.x * MainColor;
            col.a = this.transform.localScale.z * MainColor.a;
            UIElementComp.Colour = col;
        }
	}
}
