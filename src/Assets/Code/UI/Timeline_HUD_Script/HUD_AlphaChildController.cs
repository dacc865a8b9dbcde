/*
 * Drives the colour of all UI images, borders and text blocks under ParentObject from this
 * object's transform scale: x scales the RGB and z scales the alpha. The children are collected
 * once in Start, so children added later are not affected.
 */
using UnityEngine;

public class HUD_AlphaChildController : MonoBehaviour
{
    public GameObject ParentObject;
    private UIImage[] ChImage;
    private UIBorder[] ChBorder;
    private UITextBlock[] ChText;

    public Color MainColor = Color.white;

    public string warning = "DO NOT USE YET - ROBINS";

	// Use this for initialization
	void Start()
    {
        // GetComponentsInChildren without true returns only the children that are active at Start.
        ChImage = ParentObject.GetComponentsInChildren<UIImage>();
        ChBorder = ParentObject.GetComponentsInChildren<UIBorder>();
        ChText = ParentObject.GetComponentsInChildren<UITextBlock>();

        foreach(UIImage item in ChImage)
        {
            // In Start each child's own colour is multiplied by MainColor, with the alpha taken
            // from scale.z.
            Color fade = item.TintColour;
            fade = fade * MainColor;

            fade.a = transform.localScale.z * MainColor.a;
            item.GetComponent<UIImage>().TintColour = fade;
        }

        foreach (UIBorder item in ChBorder)
        {
            Color fade = item.Colour;
            fade = fade * MainColor;

            fade.a = transform.localScale.z * MainColor.a;
            item.GetComponent<UIBorder>().Colour = fade;
        }

        foreach (UITextBlock item in ChText)
        {
            Color fade = item.FontColour;
            fade = fade * MainColor;

            fade.a = transform.localScale.z * MainColor.a;
            item.GetComponent<UITextBlock>().FontColour = fade;
        }
    }
	
	// Update is called once per frame
	void Update()
    {
        foreach (UIImage item in ChImage)
        {
            // Update does not use the children's own colours, so from the first frame every child
            // shows the same colour. For example, scale.x 0.5 and scale.z 0.25 with white
            // MainColor give RGB 0.5 and alpha 0.25.
            Color fade = transform.localScale.x * MainColor;
            fade.a = transform.localScale.z * MainColor.a;
            item.GetComponent<UIImage>().TintColour = fade;
        }

        foreach (UIBorder item in ChBorder)
        {
            Color fade = transform.localScale.x * MainColor;
            fade.a = transform.localScale.z * MainColor.a;
            item.GetComponent<UIBorder>().Colour = fade;
        }

        foreach (UITextBlock item in ChText)
        {
            Color fade = transform.localScale.x * MainColor;
            fade.a = transform.localScale.z * MainColor.a;
            item.GetComponent<UITextBlock>().FontColour = fade;
        }
    }
}
