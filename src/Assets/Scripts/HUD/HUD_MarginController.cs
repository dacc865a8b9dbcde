/*
 * Each frame turns this transform's local position into pixel margins on MainGO. It scales by
 * screen size over UIUtility.AdjustForDefinition(1.0f) and adds xoffset horizontally. The use
 * flags pick which edges follow the position; the other edges keep MainGO's current values.
 */
using UnityEngine;


public sealed class HUD_MarginController : MonoBehaviour
{
	public UIElement MainGO;
	public float xoffset = 0;
	public bool useleft;
	public bool useright;
	public bool usetop;
	public bool usebottom;
	
	
	
	// Use this for initialization
	void Start () {
		
	}
	
	public void SetNewGO(UIElement newGO)
	{
		MainGO = newGO;
	}
	
	// Update is called once per frame
	void Update () {
		
		// MainGO must be assigned, in the inspector or through SetNewGO, before the first Update
		// runs.
		RectOffset newMargin = new RectOffset();
		newMargin = MainGO.Margin;
		
		int mxt = (int)(((float)Screen.width)/UIUtility.AdjustForDefinition(1.0f) * this.transform.localPosition.x + xoffset);
		int myt = (int)(((float)Screen.height)/UIUtility.AdjustForDefinition(1.0f) * this.transform.localPosition.y);
		
		RectOffset finalMargin = new RectOffset();
		
		if(useleft)
		{
			finalMargin.left = mxt;
		}
		else
		{
			finalMargin.left 	= newMargin.left;
		}
		if(useright)
		{
			// Right and bottom take the negated offsets, so with left and right both enabled they
			// get opposite values.
			finalMargin.right 	= -mxt;
		}
		else
		{
			finalMargin.right 	= newMargin.right;
		}
		if(usetop)
		{
			finalMargin.top		= myt;
		}
		else
		{
			finalMargin.top		= newMargin.top;
		}
		if(usebottom)
		{
			finalMargin.bottom	= -myt;
		}
		else
		{
			finalMargin.bottom	= newMargin.bottom;
		}
		MainGO.Margin = finalMargin;

		
	}
}
