using UnityEngine;

/// <summary>
/// Points every renderer under this object at anchor for light probes and turns its shadows off, a
/// single time on the first Update.
/// </summary>
public sealed class CarLightProbeAnchor : MonoBehaviour
{
	private bool init = false;

	public Transform anchor;

	void SetAnchorI(Transform trans)
	{
		// Get renderer from child
		Renderer myRenderer = trans.GetComponent<Renderer>();
		if(myRenderer != null)
		{
			myRenderer.lightProbeAnchor = anchor;
			myRenderer.castShadows = false;
			myRenderer.receiveShadows = false;
		}

		// Walk further into the hierarchy.
		for(int i = 0; i < trans.childCount; i++)
		{
			SetAnchorI(trans.GetChild(i));
		}
	}

	// Use this for initialization
	void Start ()
	{
		init = false;
	}

	// Update is called once per frame
	void Update ()
	{
		if(!init)
		{
			init = true;
			// With no anchor nothing changes, and init stays set, so it is never retried.
			if(anchor != null)
			{
				SetAnchorI(transform);
			}
		}
	}
}
