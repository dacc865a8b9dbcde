/*
 * Fades a text renderer's "_TintColor" alpha towards 0 at AlphaDecay per second while its RGB
 * tracks LetterColor every frame. HUD_3DTextBase calls SetTextColor when the text colour changes,
 * so the colour updates without restarting the fade.
 */
using UnityEngine;

public sealed class HUD_AlphaTextFade : MonoBehaviour
{
	public HUD_AlphaTextFade()
	{
	}
	public Color LetterColor;
    public float AlphaDecay;

    /// <summary>
    /// Holds the current faded colour. Its alpha only falls between calls to OnEnable or
    /// SetTextAlpha.
    /// </summary>
    public Color LetterFade;

    // Use this for initialization
    void Start ()
    {
    }

    void OnEnable()
    {
        Color fadedLetterColor = LetterColor;
        // The fade starts at 1.5 times the colour's alpha. For example, an alpha of 0.6 starts at
        // 0.9, and with AlphaDecay 1 it reaches 0 after 0.9 seconds.
        fadedLetterColor.a *= 1.5f;

        LetterFade = fadedLetterColor;
        GetComponent<Renderer>().material.SetColor("_TintColor", LetterFade);
    }

    // Update is called once per frame
    void Update ()
    {
        LetterFade.r = LetterColor.r;
        LetterFade.g = LetterColor.g;
        LetterFade.b = LetterColor.b;

        // The alpha stops at 0 and is never raised here.
        LetterFade.a = ZALVATIA.Math.Max(0f, LetterFade.a - (AlphaDecay * Time.deltaTime));

        GetComponent<Renderer>().material.SetColor("_TintColor", LetterFade);
    }

    /// <summary>
    /// Only the RGB is taken; the current fade alpha is left unchanged.
    /// </summary>
    public void SetTextColor(Color textCol)
    {
        LetterColor.r = textCol.r;
        LetterColor.g = textCol.g;
        LetterColor.b = textCol.b;
    }

    public void SetTextAlpha(float a)
    {
        this.LetterFade.a = a;
    }
}
