/*
 * Lays out a UITextBlock against the full screen size, renders it, and keeps its scale at 0.5
 * divided by UIManager.DefinitionScalar.
 */
using UnityEngine;

//Inherit from UITextBlock and use Refresh() after setting parameters whenever Text changes.
public sealed class UITextBlockCustom : UITextBlock 
{ 
    public void Start()
    {
        Size desiredSize = MeasureOverride(new Size(Screen.width, Screen.height));
        ArrangeOverride(desiredSize);
        Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render);
        // Start renders with false and Refresh with true; otherwise both run the same measure,
        // arrange, invalidate and render sequence.
        Render(false);     
        // Reapplied in Start, Refresh and OnEnable; with a scalar of 2, every axis becomes 0.25.
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f) / UIManager.DefinitionScalar;
    }

    public Size Refresh()
    {
        Size desiredSize = MeasureOverride(new Size(Screen.width, Screen.height));
        ArrangeOverride(desiredSize);
        Invalidate(InvalidateFlags.Measure | InvalidateFlags.Render);
        Render(true);
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f) / UIManager.DefinitionScalar;

        return desiredSize;
    }

    public void OnEnable()
    {
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f) / UIManager.DefinitionScalar;
    }

    public string RefreshText 
    {
        get
        {
            return Text;
        }
        // Setting this lays out and redraws at once, where assigning Text alone waits for Refresh.
        set 
        {
            Text = value;
            Refresh();
        }
    }
}
