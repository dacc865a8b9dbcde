using UnityEngine;

public class HUD_HeadsTails : MonoBehaviour {

    public bool Tails;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Tails)
        {
            // Only sets Y to 180 while Tails is on; clearing Tails does not turn it back.
            this.transform.localEulerAngles = new Vector3(this.transform.localEulerAngles.x, 180.0f, this.transform.localEulerAngles.z);
        }
	}
}
