/*
 * Each frame, copies the chosen axes of this transform's local scale onto UIElementComp's Scale.
 */
using UnityEngine;

public class HUD_ScaleController: MonoBehaviour
{
	public UIElement UIElementComp;
	public bool useX;
	public bool useY;

	void Start ()
	{
	}

	public void SetNewElement(UIElement uiElement)
	{
		UIElementComp = uiElement;   
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Starting from the element's own scale leaves the axes that are not selected unchanged.
		Vector2 newVal = UIElementComp.Scale;
		if(useX)
		{
			newVal.x = transform.localScale.x;	
		}
		
		if(useY)
		{
			newVal.y = transform.localScale.y;	
		}
		
		UIElementComp.Scale = newVal;
	}
}
