/*
 * Draws an experience bar whose fill comes from BarStartPosGO's z scale, limited to 0..1. Each
 * frame it moves an effect marker along the bar, shades the bar from red toward pale yellow, and
 * passes the fill and colour to the material as _Health and _BarColor. It also plays a short pulse
 * whenever the bar is full.
 */
using UnityEngine;
using ZALVATIA;

public sealed class HUD_XPBar : MonoBehaviour
{
    public GameObject BarStartPosGO;
    public GameObject BarFXPosGO;
    public GameObject PulseGO;

    private Color ColorRangeStart1;
    private Color ColorRangeStart2;

    private ColourHSV Color1;
    private ColourHSV Color2;

    private bool pulseActive;
    private float pulseTimer;

    private float pulseDuration = 0.2f;

    // Use this for initialization
    void Start()
    {
        ColorRangeStart1 = new Color(1.0f, 0.0f, 0.0f, 1.0f);
        ColorRangeStart2 = new Color(1.0f, 1.0f, 0.5f, 1.0f);

        Color1 = new ColourHSV(ColorRangeStart1);
        Color2 = new ColourHSV(ColorRangeStart2);

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 FxPos = BarStartPosGO.transform.localPosition;
        float GreenColorAmount = ZALVATIA.Math.Limit(BarStartPosGO.transform.localScale.z,0.0f,1.0f);
        // x becomes x × (1 − 2·fill). With a start x of −2, fill 0 keeps −2, fill 0.25 gives −1,
        // and fill 1 gives +2, the mirror position.
        FxPos.x = FxPos.x + (-FxPos.x * GreenColorAmount * 2.0f);

        BarFXPosGO.transform.localPosition = FxPos;

        if (pulseActive == true)
        {
            pulseTimer -= Time.deltaTime;
            if (pulseTimer <= 0.0f)
            {
                pulseActive = false;
                PulseGO.SetActive(false);
            }
        }
        else if (GreenColorAmount >= 1.0f)
        {
            TimelineController pulseTime = PulseGO.GetComponent<ZALVATIA.TimelineController>();
            pulseTime.Time = 0.0f;
            PulseGO.SetActive(true);
            pulseTimer = pulseDuration;
            pulseActive = true;
        }

        Color ColorRange;
        // Interpolating in HSV sweeps the hue from red toward yellow instead of blending RGB
        // channels.
        ColourHSV FinalHSVCol = new ColourHSV(Mathf.Lerp(Color1.h, Color2.h, GreenColorAmount),
                                             Mathf.Lerp(Color1.s, Color2.s, GreenColorAmount),
                                             Mathf.Lerp(Color1.v, Color2.v, GreenColorAmount),
                                             Mathf.Lerp(Color1.a, Color2.a, GreenColorAmount));
        FinalHSVCol.ToColour(out ColorRange);

        Material thisMat = GetComponent<Renderer>().material;
        thisMat.SetFloat("_Health", GreenColorAmount);
        thisMat.SetColor("_BarColor", ColorRange);
    }
}
