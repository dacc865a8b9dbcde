/*
 * Drives a progress bar with two fills, the current value and a maximum, plus an optional text
 * readout. Bind must run first, because it fills the attributed fields from the parent's "Bar"
 * group. The setters only store numbers and raise a repaint flag when something changes. Update
 * does the drawing and is meant to be called repeatedly. A repaint that can't be applied yet keeps
 * the flag raised, so it is retried on a later Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class XUIProgressBar : UnityEngine.Object
{
    private UIElement uiParent = null;

    [UIField("Bar", "Background")] private UIBorder uiBorderBackground = null;
    [UIField("Bar", "Value")]      private UIBorder uiBorderValue       = null;
    [UIField("Bar", "ValueScaler")]private UIGrid   uiGridValueScaler   = null;
    [UIField("Bar", "ValueMax")]   private UIBorder uiBorderValueMax    = null;
    [UIField("Bar", "ValueMaxScaler")] private UIGrid uiGridValueMaxScaler = null;
    [UIField("Bar", "ValueText")]  private UITextBlock uiTextBlockValue = null;

    private float rangeMin = 0.0f;
    private float rangeMax = 0.0f;

    /// <summary>
    /// Cached as rangeMax - rangeMin. Update draws nothing when this is zero or negative, so the
    /// division in UpdateBar never divides by zero.
    /// </summary>
    private float range = 0.0f;
    private float value = 0.0f;
    private float valueMax = 0.0f;

    private String valueTextTemplate = "{0} / {1}";

    /// <summary>
    /// Starts true so the first Update draws. UpdateBar raises it again when a fraction can't be
    /// applied yet, so that Update retries.
    /// </summary>
    private Boolean needsToRepaint = true;

    public XUIProgressBar()
    {
    }

    public void Bind(UIElement uiParent)
    {
        this.uiParent = uiParent;
        UIFieldAttribute.BindGroupElements("Bar", this.uiParent.gameObject, this);
    }

    public void SetActive(Boolean isActive)
    {
        uiParent.gameObject.SetActive(isActive);
    }

    public void SetVisibility(UIElement.VisibilityType visibility)
    {
        uiParent.Visibility = visibility;
    }

    public void ShowText(bool show)
    {
        if ( uiTextBlockValue != null )
        {
            uiTextBlockValue.gameObject.SetActive( show );
        }
    }

    public void SetRange(float min, float max)
    {
        if (rangeMin != min || rangeMax != max)
        {
            rangeMin = min;
            rangeMax = max;
            range    = rangeMax - rangeMin;
            needsToRepaint = true;
        }
    }

    public void SetValue(float value)
    {
        if (this.value != value)
        {
            this.value     = value;
            needsToRepaint = true;
        }
    }

    public void SetValues(float value, float valueMax)
    {
        if (this.value != value || this.valueMax != valueMax)
        {
            this.value     = value;
            this.valueMax  = valueMax;
            needsToRepaint = true;
        }
    }

    public void SetValueMax(float valueMax)
    {
        if (this.valueMax != valueMax)
        {
            this.valueMax  = valueMax;
            needsToRepaint = true;
        }
    }

    public void SetValueBarColour(Color color )
    {
        if ( uiBorderValue != null )
        {
            uiBorderValue.Colour = color;
        }
    }

    public void SetMaterialOveride(Material overide)
    {
        if (uiBorderValue != null)
        {
            uiBorderValue.AtlasOverrideMaterial = overide;
        }
    }

    private void UpdateBar(float progressValue, UIGrid uiGridProgressScaler, UIBorder uiBorderProgressValue)
    {
        // Update clamps the input first, so the fraction lies in 0..1. For example, a range of
        // 0..200 with a value of 50 gives 0.25.
        float progressFraction = (progressValue - rangeMin) / range;

        if (uiBorderProgressValue != null)
        {
            // A false return means the material didn't take the value, so the repaint is retried
            // on a later Update.
            if (uiBorderProgressValue.SetMaterialValue("_Value", progressFraction) == false)
            {
                needsToRepaint = true;
            }
        }

        if (uiGridProgressScaler != null)
        {
            // Two star columns split the grid in proportion to their widths. A fraction of 0.25
            // gives 0.25* and 0.75*, so the value column fills a quarter of the grid.
            UIGridColumn colValue = new UIGridColumn();
            colValue.Width        = new UIGridLength(progressFraction, UIGridUnitType.Star);
            UIGridColumn colDead  = new UIGridColumn();
            colDead.Width         = new UIGridLength(1.0f - progressFraction, UIGridUnitType.Star);
            List<UIGridColumn> cols=new List<UIGridColumn>(2);
            cols.Add(colValue);
            cols.Add(colDead);
            uiGridProgressScaler.ColumnDefinitions = cols;
        }
        else if (uiBorderProgressValue != null)
        {
            // Without a scaler grid, the width is taken from the background's rendered size. NaN
            // or zero means layout hasn't produced a size yet, so drawing is retried.
            float width = uiBorderBackground.RenderSize.width;
            if (float.IsNaN(width) || width == 0.0f)
            {
                needsToRepaint = true;
            }
            else
            {
                float newSize = width * progressFraction;
                newSize -= uiBorderProgressValue.Margin.left + uiBorderProgressValue.Margin.right;
                // Keeps the fill at least as wide as its left and right border, so the border can
                // still be drawn. With width 200, fraction 0.25 and margins 2+2, the new size is
                // 50-4=46. That size is then divided by DefinitionScalar.
                if (newSize < uiBorderProgressValue.Border.left + uiBorderProgressValue.Border.right)
                {
                    newSize = uiBorderProgressValue.Border.left + uiBorderProgressValue.Border.right;
                }
                uiBorderProgressValue.Width = newSize / UIManager.DefinitionScalar;
            }
        }
    }

    public void Update()
    {
        if (needsToRepaint == false)
        {
            return;
        }

        // Cleared before drawing so UpdateBar can raise it again if something isn't ready.
        needsToRepaint = false;

        if (range <= 0.0f)
        {
            return;
        }

        // The max is clamped into the range first, then the value is clamped to [rangeMin,
        // clampedValueMax], so the value fill never passes the max fill. For example, with range
        // 0..100, valueMax 80 and value 95, the value becomes 80.
        float clampedValueMax = Mathf.Clamp(valueMax, rangeMin, rangeMax);
        float clampedValue    = Mathf.Clamp(value,    rangeMin, clampedValueMax);

        UpdateBar(clampedValue,    uiGridValueScaler,   uiBorderValue);
        UpdateBar(clampedValueMax, uiGridValueMaxScaler,uiBorderValueMax);

        if (uiTextBlockValue != null)
        {
            // The value is floored and the max is rounded, so 49.7 and 80.4 display as "49 / 80".
            uiTextBlockValue.Text = String.Format(valueTextTemplate, Mathf.Floor(clampedValue), Mathf.RoundToInt(clampedValueMax));
        }
    }
}
