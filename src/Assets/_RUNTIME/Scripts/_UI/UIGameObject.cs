/*
 * Sets the GameObject's local scale from the render transform after base rendering, adjusting each
 * axis for definition.
 */
using UnityEngine;

public sealed class UIGameObject : UIDecorator
{
    public UIGameObject()
    {
    }

    protected override void RenderOverride()
    {
        base.RenderOverride();

        Vector3 final = Vector3.one;
        final.x = UIUtility.AdjustForDefinition(renderTransform.scale.x);
        final.y = UIUtility.AdjustForDefinition(renderTransform.scale.y);
        // Depth reuses the adjusted x scale.
        final.z = final.x;

        transform.localScale = final;
    }
}
