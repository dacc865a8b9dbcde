/*
 * Each frame sets the grid's Height to the target grid's rendered height times this object's local
 * y, plus InitialHeight: 200 × 0.5 + 10 = 110.
 */
using UnityEngine;

public class HUD_BorderHeightController : MonoBehaviour {

    public UIGrid UIElementCompToScale;
    public UIGrid UIElementTargetScale;
    public float InitialHeight = 0.0f;
	
	void Start () {
        UIElementCompToScale.Height = InitialHeight;
	}

    void Update()
    {
        UIElementCompToScale.Height = (UIElementTargetScale.RenderSize.height * this.transform.localPosition.y) + InitialHeight;
    }
}
