/*
 * Sets this UIElement's Offset from its root's size clamped by LimitSize, divided by
 * UIUtility.AdjustForDefinition(1.0f) and multiplied by Movement. Only the axes chosen by useX and
 * useY are written; the others keep their current offset.
 */
using UnityEngine;

public sealed class HUD_OffsetController2 : MonoBehaviour
{
	public bool useX;
	public bool useY;

	private UIElement UIElementComp;

	[SerializeField]
	private Vector2 Movement = new Vector2(1.0f, 1.0f);

	// Use this for initialization
	void OnEnable () 
	{
		UIElementComp = GetComponent<UIElement>();
		// Applies the offset at once instead of waiting for the next frame.
		Update();
	}
	
	// Update is called once per frame
	void Update () {

		// Nothing happens until the element has a root.
		if(UIElementComp!=null && UIElementComp.Root!=null)
		{

			Size screenSize 	= UIElementComp.Root.RenderSize;
			Size limitedSize = UIElementComp.Root.LimitSize(screenSize.width, screenSize.height );
			
			Vector2 elemMove = UIElementComp.Offset;

			if(useX)
			{
				elemMove.x = limitedSize.width / UIUtility.AdjustForDefinition(1.0f) * Movement.x;
			}
			
			if(useY)
			{
				elemMove.y = limitedSize.height / UIUtility.AdjustForDefinition(1.0f)  * Movement.y;
			}
			UIElementComp.Offset = elemMove;

			Debug.Log("calced!!");

		}		
	}

}
