/*
 * Drives a UIImage's tint alpha from this transform's localScale.z, keeping the tint's RGB from
 * MainColor. The tint is written only when the alpha changes.
 */
using UnityEngine;

public class HUD_AlphaController : MonoBehaviour
{
    public UIElement UIElementComp;

    public Color MainColor;
    /// <summary>
    /// Holds the tint last applied; its alpha is compared with scale.z every frame.
    /// </summary>
    private Color MainFade;
	// Use this for initialization
	void Start ()
    {
        MainFade = MainColor;

        UIImage uiimage = this.UIElementComp as UIImage;
        // UIElementComp is only used when it is a UIImage; other element types are left alone.
        if (uiimage != null)
        {
            uiimage.TintColour = MainFade;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        float current_alpha = transform.localScale.z;
        float compare_alpha = MainFade.a;

        if (current_alpha != compare_alpha)
        {
            MainFade.a = transform.localScale.z;

            UIImage uiimage = this.UIElementComp as UIImage;
            if (uiimage != null)
            {
                uiimage.TintColour = MainFade;
            }
        }
    }
}
