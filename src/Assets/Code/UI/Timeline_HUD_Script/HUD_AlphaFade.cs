/*
 * Fades a renderer's "_TintColor" alpha down at AlphaDecay per second and optionally jitters the
 * object every 0.1 seconds. The jitter either moves the transform or offsets a UITextBlock in
 * screen space. Re-enabling the object restarts the fade from LetterColor, and the renderer is
 * switched off once the alpha reaches 0.
 */
using UnityEngine;

public sealed class HUD_AlphaFade : MonoBehaviour
{
	public HUD_AlphaFade()
	{
	}
	public Color LetterColor;
    public float RandomOffset;
    public float AlphaDecay;
    public bool PremultipliedAlpha;

    private Color LetterFade;
    public float Delay;
    public float ZOffSet;
    private Vector3 OrigPos;
    private Vector3 RandomVect;

    private UITextBlock         TextBlock;
    public bool                 UIScreen = false;

    // Use this for initialization
    void Start ()
    {
        // OrigPos is captured once, so jitter always stays around the starting position rather
        // than drifting.
        OrigPos = transform.localPosition;
        // x and y are random in the range -RandomOffset to RandomOffset, and z is always ZOffSet.
        RandomVect = new Vector3(Random.Range(-RandomOffset, RandomOffset), Random.Range(-RandomOffset, RandomOffset), ZOffSet);

    }

    /// <summary>
    /// Resets the colour and the jitter timer each time the object is enabled, so the fade starts
    /// again.
    /// </summary>
    void OnEnable()
    {
        LetterFade = LetterColor;
        GetComponent<Renderer>().material.SetColor("_TintColor", LetterFade);
        Delay = 0.1f;
    }

    // Update is called once per frame
    void Update ()
    {
        float orig_alpha = LetterFade.a;
        // The alpha is limited to 0..1. For example, alpha 1 with AlphaDecay 2 and a 0.1 second
        // frame becomes 0.8.
        LetterFade.a = ZALVATIA.Math.Limit((LetterFade.a - (AlphaDecay*Time.deltaTime)),0f,1f);

        if (orig_alpha != LetterFade.a)
        {
            // In premultiplied mode the RGB follows the alpha, so at alpha 0.8 red becomes
            // LetterColor.r times 0.8.
            if(PremultipliedAlpha)
            { 
                LetterFade.r = LetterColor.r * LetterFade.a;
                LetterFade.g = LetterColor.g * LetterFade.a;
                LetterFade.b = LetterColor.b * LetterFade.a;
            }

            GetComponent<Renderer>().material.SetColor("_TintColor", LetterFade);
        }


        // A RandomOffset of 0 or less turns the jitter off entirely.
        if (RandomOffset > 0)
        {
            Delay = Delay - Time.deltaTime;

            if (Delay <= 0)
            {
                RandomVect = new Vector3(Random.Range(-RandomOffset, RandomOffset), Random.Range(-RandomOffset, RandomOffset), ZOffSet);

                Delay = 0.1f;

                if(UIScreen == true)
                {
                    if (TextBlock == null)
                       TextBlock = transform.GetComponent<UITextBlock>();

                    if (TextBlock)
                    {
                        Vector2 tempvectscreen;
                        // The random offset is converted to screen pixels by multiplying it by the
                        // screen size divided by UIUtility.AdjustForDefinition(1.0f).
                        tempvectscreen.x = RandomVect.x * (Screen.width / UIUtility.AdjustForDefinition(1.0f));
                        tempvectscreen.y = RandomVect.y * (Screen.height / UIUtility.AdjustForDefinition(1.0f));

                        TextBlock.Offset = tempvectscreen;
                    }
                }
                else
                {
                    transform.localPosition = OrigPos + RandomVect;
                }
            }
        }

        // Checked every frame, so setting the alpha above 0 again shows the renderer again.
        GetComponent<Renderer>().enabled = (LetterFade.a > 0f);
    }
}
