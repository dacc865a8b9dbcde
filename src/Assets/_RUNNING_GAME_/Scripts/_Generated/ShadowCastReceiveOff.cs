/*
 * Recursively turns off shadow casting for every renderer from this object down. A renderer
 * receives shadows only when its object is on the ShadowReceive layer.
 */
using UnityEngine;

public sealed class ShadowCastReceiveOff : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		GameObject go = this.gameObject;
		ShadowCastReceiveOffI(go);
	}

	void ShadowCastReceiveOffI(GameObject go)
	{
		// Get renderer from child
		Renderer myRenderer = go.GetComponent<Renderer>();
		if(myRenderer != null)
		{
			myRenderer.castShadows = false;
			if(go.layer == LayerMask.NameToLayer("ShadowReceive"))
			{
				myRenderer.receiveShadows = true;
			}
			else
			{
				myRenderer.receiveShadows = false;
			}
		}

		foreach(Transform childTrans in go.transform)
		{
			ShadowCastReceiveOffI(childTrans.gameObject);
		}
	}
}
