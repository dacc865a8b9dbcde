/*
 * At Start, walks this object and all its descendants. On every renderer it turns off shadow
 * casting and lets only objects on the ShadowReceive layer receive shadows. Where a material's
 * _Cube texture is named CUB_MainEnv, it puts the assigned cubemap in its place.
 */
using UnityEngine;

public sealed class SwapCubemaps : MonoBehaviour {
	public Cubemap cubemap;
	
	void SwapCubemapsI (GameObject go) {
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.castShadows = false;
			if ( go.layer == LayerMask.NameToLayer( "ShadowReceive" ))
				renderer.receiveShadows = true;
			else
				renderer.receiveShadows = false;

			
			if (cubemap != null)
			{
				for (int i = 0; i < renderer.sharedMaterials.Length; i++)
				{
					Material material = renderer.sharedMaterials[i];
					if (material && material.HasProperty("_Cube") )
					{
						Texture tex = material.GetTexture("_Cube");
						if (tex  && tex.name == "CUB_MainEnv") { // only replace the default cubemap
							// This edits the shared material asset, so every renderer using that
							// material changes too.
							material.SetTexture("_Cube", cubemap);
						}
					}
				}
			}
		}
		
		// The recursion goes on into children even when this node has no renderer.
		foreach (Transform child in go.transform)
		{
			SwapCubemapsI (child.gameObject);
		}
	}
	void Start () {
		GameObject rootObject = gameObject;
		SwapCubemapsI (rootObject);
	}
}
