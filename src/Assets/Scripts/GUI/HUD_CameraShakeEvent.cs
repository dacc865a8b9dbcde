using UnityEngine;

/// <summary>
/// Only carries RangeName as a serialized value; Start and Update do nothing.
/// </summary>
public class HUD_CameraShakeEvent : MonoBehaviour {

    public string RangeName;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	

	}


}
