/*
 * Passes the UIBorder render size, multiplied by the world scale, to the material as _PanelWidth
 * and _PanelHeight, at start and every LateUpdate. Both a UIBorder and a Renderer must be present.
 */
using UnityEngine;

public class HUD_TiledScaledPanelControl : MonoBehaviour
{
	void Start ()
	{
		Vector2 controlSize = new Vector2(GetComponent<UIBorder>().RenderSize.width, GetComponent<UIBorder>().RenderSize.height);
	
		Material material = GetComponent<Renderer>().material;
			
		// lossyScale folds in the parent scales: a border 100 wide under a world x scale of 0.5
		// sends 50.
		material.SetFloat("_PanelWidth", controlSize.x * transform.lossyScale.x);
		material.SetFloat("_PanelHeight", controlSize.y * transform.lossyScale.y);
	}
	
	void LateUpdate()
	{
		Vector2 controlSize = new Vector2(GetComponent<UIBorder>().RenderSize.width, GetComponent<UIBorder>().RenderSize.height);
			
		Material material = GetComponent<Renderer>().material;
			
		material.SetFloat("_PanelWidth", controlSize.x * transform.lossyScale.x);
		material.SetFloat("_PanelHeight", controlSize.y * transform.lossyScale.y);
	}
}
