/*
 * Copies an array of strings into child text components by position, using UITextBlockCustom
 * blocks when useTextBlockText is set and TextMesh components otherwise, and colours them with the
 * normal or low colour. Start, and SetText with forceUpdate, apply the strings at once; TextUpdate
 * applies them while the element is showing. HandleStringChange keeps a copy of the strings last
 * applied, then calls the StringChanged hook.
 */
using UnityEngine;
using System;

public class HUD_3DMultipleTextBase : HUD_3DTextBase
{
    public string[] textStrings;
    /// <summary>
    /// Copy of the strings last applied; it is not serialized, so it is always rebuilt at runtime.
    /// </summary>
    [NonSerialized]
 
    public string[] previousTextStrings;

    /// <summary>
    /// Sizes the copy to match textStrings and applies the strings straight away.
    /// </summary>
    protected override void Start()
    {
        previousTextStrings = new string[textStrings.Length];

        HandleStringChange();
    }

    protected override void TextUpdate()
    {
        if (IsShowing)
        {
            bool changed = true;

            if (useStringChangeCheck == true)
            {
                for (int i = 0; i < textStrings.Length; ++i)
                {
                    changed |= (string.Compare(previousTextStrings[i], textStrings[i]) != 0);
                }
            }

            if (changed)
            {
                HandleStringChange();
            }
        }
    }

    /// <summary>
    /// i must be a valid index into textStrings. Without forceUpdate, the new string is applied by
    /// a later TextUpdate while the element is showing.
    /// </summary>
    public void SetText(int i, string newTextString, bool forceUpdate = false)
    {
        textStrings[i] = newTextString;

        if (forceUpdate == true)
        {
            HandleStringChange();
        }
    }

    /// <summary>
    /// String i goes to the i-th UITextBlockCustom found under this object, inactive ones included;
    /// strings past the number of blocks are skipped. With useShadowCheck, blocks whose name
    /// contains SHADOW in any letter case keep their colour. A colour change is also passed to a
    /// HUD_AlphaTextFade on the same block, so fading keeps the new colour.
    /// </summary>
    void HandleStringChange_TextBlock()
    {
        UITextBlockCustom[] textBlocks = gameObject.GetComponentsInChildren<UITextBlockCustom>(true);

        for(int i=0; i<textStrings.Length; ++i)
        {
            if (textBlocks.Length > i)
            {
                textBlocks[i].Text = textStrings[i];

                {
                    string lowerTextMeshName = textBlocks[i].name.ToUpper();

                    if (useColors == true)
                    {
                        bool shadowCheck = false;

                        if (useShadowCheck == true)
                        {
                            shadowCheck = lowerTextMeshName.Contains("SHADOW");
                        }

                        if (shadowCheck == false)
                        {
                            Color colourToUse = colorNormal;

                            if (lowValue)
                            {
                                colourToUse = colorLow;
                            }

                            if (textBlocks[i].FontColour != colourToUse)
                            {
                                textBlocks[i].FontColour = colourToUse;

                                HUD_AlphaTextFade fader = textBlocks[i].GetComponent<HUD_AlphaTextFade>();
                                if (fader) fader.SetTextColor(colourToUse);

                            }
                        }

                        textBlocks[i].Refresh();
                    }
                }
            }
        }
    }

    void HandleStringChange_TextMesh()
    {
        TextMesh[] textMeshes = gameObject.GetComponentsInChildren<TextMesh>(true);

        for (int i = 0; i < textStrings.Length; ++i)
        {
            if (textMeshes.Length > i)
            {
                textMeshes[i].text = textStrings[i];

                {
                    string lowerTextMeshName = textMeshes[i].name.ToUpper();

                    if (useColors == true)
                    {
                        bool shadowCheck = false;

                        if (useShadowCheck == true)
                        {
                            shadowCheck = lowerTextMeshName.Contains("SHADOW");
                        }

                        if (shadowCheck == false)
                        {
                            // Renderer.material gives this renderer its own material instance, so
                            // recolouring one mesh leaves others that share the material alone.
                            Material material = textMeshes[i].GetComponent<Renderer>().material;

                            if (lowValue)
                            {
                                material.color = colorLow;
                            }
                            else
                            {
                                material.color = colorNormal;
                            }
                        }
                    }
                }
            }
        }
    }

    void HandleStringChange()
    {
        // Rebuilds the copy if the array length has changed since strings were last applied.
        if(previousTextStrings == null || previousTextStrings.Length != textStrings.Length)
            previousTextStrings = new string[textStrings.Length];

        for (int i = 0; i < textStrings.Length; ++i)
            previousTextStrings[i] = textStrings[i];

        if (useTextBlockText == true)
            HandleStringChange_TextBlock();
        else
            HandleStringChange_TextMesh();

        StringChanged();
    }

    public override void Show(bool bShow = true)
    {
        base.Show(bShow);
    }
}
