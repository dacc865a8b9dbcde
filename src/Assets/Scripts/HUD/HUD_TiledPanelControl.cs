/*
 * Passes the UIBorder render size to the renderer's material as _PanelWidth and _PanelHeight, at
 * start and again every LateUpdate, so the shader follows size changes. A UIBorder is required,
 * and the material step is skipped when there is no Renderer.
 */
using UnityEngine;

public class HUD_TiledPanelControl : MonoBehaviour
{
	void Start ()
	{
		Vector2 controlSize = new Vector2(GetComponent<UIBorder>().RenderSize.width, GetComponent<UIBorder>().RenderSize.height);
		Renderer renderer = GetComponent<Renderer>();
		if(renderer != null)
		{
			// Reading renderer.material gives this object its own material instance, so other
			// panels sharing the material are not changed.
			Material material = renderer.material;
			material.SetFloat("_PanelWidth", controlSize.x);
			material.SetFloat("_PanelHeight", controlSize.y);
		}
	}
	
	void LateUpdate()
	{
		Vector2 controlSize = new Vector2(GetComponent<UIBorder>().RenderSize.width, GetComponent<UIBorder>().RenderSize.height);
			
		Renderer renderer = GetComponent<Renderer>();
		if(renderer != null)
		{
			Material material = renderer.material;
			material.SetFloat("_PanelWidth", controlSize.x);
			material.SetFloat("_PanelHeight", controlSize.y);
		}
	}
}
