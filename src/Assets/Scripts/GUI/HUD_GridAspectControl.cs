/*
 * Keeps the UIGrid's Width at its rendered height times AspectMultiply, so 100 × 1.5 gives 150.
 * The layout is invalidated recursively at start and whenever the width changes.
 */
using UnityEngine;

public class HUD_GridAspectControl : MonoBehaviour {

    public float AspectMultiply;
    // Use this for initialization
	void Start () {
        UIGrid Grid = this.GetComponent<UIGrid>();
        Grid.Width = Grid.RenderSize.height * AspectMultiply;
        Grid.InvalidateRecursive();
	}
	
	// Update is called once per frame
    void Update()
    {
        UIGrid Grid = this.GetComponent<UIGrid>();
        if (Grid.Width != Grid.RenderSize.height * AspectMultiply)
        {
            Grid.Width = Grid.RenderSize.height * AspectMultiply;
            Grid.InvalidateRecursive();
        }
    }
}
