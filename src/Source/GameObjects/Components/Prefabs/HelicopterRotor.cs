using UnityEngine;

public sealed class HelicopterRotor : MonoBehaviour {

	public float rotationSpeed = 3.0f;
	public int axis = 1;	// y axis - default for main rotor. set to 2=z for propellor on tail
	private Vector3 rotation = Vector3.zero;

	// Use this for initialization
	private void Start () {
		rotation = transform.localEulerAngles;
		// Random start angle keeps copies of the rotor from turning in step.
		rotation[axis] = Random.Range(0.0f, 360.0f);	// randomise start rotation
	}
	
	// Update is called once per frame
	private void Update () {
		// rotationSpeed is degrees per second; axis indexes the Euler vector, 0=x, 1=y, 2=z.
		rotation[axis] += rotationSpeed * Time.deltaTime;
		transform.localEulerAngles = rotation;
	}
}
