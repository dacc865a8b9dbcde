/*
 * Colours each object in ListOfObjects from this transform's scale, using scale.x times MainColor
 * for RGB and scale.z times MainColor's alpha for alpha. Start and Update apply the same colour.
 */
using UnityEngine;

public class HUD_AlphaMultiController : MonoBehaviour
{
    public GameObject[] ListOfObjects;

    public Color MainColor = Color.white;

    public string warning = "DO NOT USE YET - ROBINS";

	// Use this for initialization
	void Start()
    {
        foreach (GameObject GO in ListOfObjects)
        {
            // Example: scale.x 0.5 and scale.z 0.8 with MainColor white at alpha 1 give RGB 0.5
            // and alpha 0.8.
            Color fade = transform.localScale.x * MainColor;
            fade.a = transform.localScale.z * MainColor.a;

            // Only the first component found is coloured, checked in the order UIImage, UIBorder,
            // UITextBlock; objects with none of these are skipped.
            if (GO.GetComponent<UIImage>() != null)
            {
                GO.GetComponent<UIImage>().TintColour = fade;
            }
            else if (GO.GetComponent<UIBorder>() != null)
            {
                GO.GetComponent<UIBorder>().Colour = fade;
            }
            else if (GO.GetComponent<UITextBlock>() != null)
            {
                GO.GetComponent<UITextBlock>().FontColour = fade;
            }
        }
    }
	
	// Update is called once per frame
	void Update()
    {
        foreach (GameObject GO in ListOfObjects)
        {
            Color fade = transform.localScale.x * MainColor;
            fade.a = transform.localScale.z * MainColor.a;

            if (GO.GetComponent<UIImage>() != null)
            {
                GO.GetComponent<UIImage>().TintColour = fade;
            }
            else if (GO.GetComponent<UIBorder>() != null)
            {
                GO.GetComponent<UIBorder>().Colour = fade;
            }
            else if (GO.GetComponent<UITextBlock>() != null)
            {
                GO.GetComponent<UITextBlock>().FontColour = fade;
            }
        }
    }
}
