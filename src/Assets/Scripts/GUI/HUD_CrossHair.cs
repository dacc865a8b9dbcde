using UnityEngine;

public sealed class HUD_CrossHair : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Cancels the parent's local rotation so the crosshair keeps its orientation; needs a
        // parent.
        this.transform.localRotation = Quaternion.Inverse(this.transform.parent.localRotation);
	}
}
