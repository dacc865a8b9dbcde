/*
 * Scales a UI object by UIManager.DefinitionScalar: a UIElement's Z index, or else its local X/Y
 * position and, once in Start, its local scale.
 */
using UnityEngine;

public sealed class UI3DScaler : MonoBehaviour {

	public bool constantUpdate = false;

	UIElement element = null;
	
	float scale = 1;
	
	float appliedScale = 1;
	
	void DoScale() 
	{
		// The ratio is taken against the last applied scalar, so each call scales only by the
		// change: 1 then 2 gives 2, and 2 again gives 1.
		float newScale = UIManager.DefinitionScalar / appliedScale;
		appliedScale = UIManager.DefinitionScalar;

		if(element)
		{
			int currentZ = element.ZIndex;
			
			element.ZIndex = (int)((float)currentZ * newScale);
		} else {
			Vector3 pos = transform.localPosition;
			pos.x *= newScale;
			pos.y *= newScale;
			
			transform.localPosition = pos;
		}
	}
	
	// Use this for initialization
	void Start () {
		scale = UIManager.DefinitionScalar;
		
		element = GetComponent<UIElement>();
		
		// apply up front
		DoScale();
		
		if(!element)
		{
			transform.localScale = new Vector3(scale*transform.localScale.x, scale*transform.localScale.y, scale*transform.localScale.z);
		}
	}
	
	void Update()
	{
		if(constantUpdate) {
			DoScale();
		}
	}
	
	void OnDestroy()
	{
		element = null;
	}
}
