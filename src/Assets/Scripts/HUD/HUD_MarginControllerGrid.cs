/*
 * Works like the screen-based margin driver, but scales by a UIGrid's RenderSize and handles both
 * margin modes. In MarginInt mode it writes a truncated RectOffset. Otherwise it builds float
 * margins and writes them to MarginFloat through Rect.MinMaxRect.
 */
using UnityEngine;


public class HUD_MarginControllerGrid : MonoBehaviour
{
	public UIElement MainGO;
	public UIGrid UIElementTargetScale;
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
		
		if(MainGO.MarginMode == UIElementMarginMode.MarginInt)
		{
			RectOffset newMargin = new RectOffset();
			newMargin = MainGO.Margin;
		
			// Example: RenderSize.width 800, localPosition.x 0.25 and xoffset 10 give 210, so left
			// becomes 210 and right -210.
			int mxt = (int)(UIElementTargetScale.RenderSize.width * this.transform.localPosition.x + xoffset);
			int myt = (int)(UIElementTargetScale.RenderSize.height * this.transform.localPosition.y);
		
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
		else 
		{
			Rect newMargin = new Rect();
	        newMargin = new Rect();
			
			// Not truncated here, so fractional offsets reach MarginFloat.
			float mxt = (UIElementTargetScale.RenderSize.width * this.transform.localPosition.x + xoffset);
			float myt = (UIElementTargetScale.RenderSize.height * this.transform.localPosition.y);
		
			float finalLeft=0,finalRight,finalTop,finalBottom;
		
			if(useleft)
			{
				finalLeft = mxt;
			}
			else
			{
				finalLeft 	= MainGO.MarginFloat.left;
			}
			if(useright)
			{
				finalRight 	= -mxt;
			}
			else
			{
				finalRight 	= MainGO.MarginFloat.right;
			}
			if(usetop)
			{
				finalTop	= myt;
			}
			else
			{
				finalTop	= MainGO.MarginFloat.top;
			}
			if(usebottom)
			{
				finalBottom	= -myt;
			}
			else
			{
				finalBottom	= MainGO.MarginFloat.bottom;
			}
			// MinMaxRect takes left, top, right, bottom, so xMin, yMin, xMax and yMax of the
			// stored rect carry the four margins.
			newMargin = Rect.MinMaxRect(finalLeft,finalTop,finalRight,finalBottom);
			MainGO.MarginFloat = newMargin;
		}
	}
}
