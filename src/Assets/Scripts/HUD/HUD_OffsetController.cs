/*
 * Each frame, sets the X and/or Y offset of the assigned UI element from this object's local
 * position, scaled by the root's limited render size.
 */
using UnityEngine;


public sealed class HUD_OffsetController : MonoBehaviour
{
	public UIElement UIElementComp;
	public bool useX;
	public bool useY;
	
	// Use this for initialization
	void Start () {
		
	}
	
	public void SetNewElement(UIElement uiElement)
	{
		UIElementComp = uiElement;
	}
	
	// Update is called once per frame
	void Update () {
		Size screenSize 	= UIElementComp.Root.RenderSize;
		Size limitedSize = UIElementComp.Root.LimitSize(screenSize.width, screenSize.height );
		
		// Axes left unflagged keep their current offset.
		Vector2 elemMove = UIElementComp.Offset;
		
		if(useX)
		{
			// For example, a width of 800, a divisor of 2 and a local x of 0.5 give 200.
			elemMove.x = limitedSize.width / UIUtility.AdjustForDefinition(1.0f) * this.transform.localPosition.x;
		}
		if(useY)
		{
			elemMove.y = limitedSize.height / UIUtility.AdjustForDefinition(1.0f) * this.transform.localPosition.y;
		}
		
		UIElementComp.Offset = elemMove;
		
		
		
	}
}
