using UnityEngine;

// One car of a drag race: from startPoint (a car object is moved along its forward axis) it revs up through the gears,
// changing up at autoChangeUp rpm, and has completed once it has covered raceLength metres.
public class RaceCar : MonoBehaviour
{
	public float raceLength = 400.0f;
	public float autoChangeUp = 6500.0f;
	public float idleRPM = 1000.0f;
	public float revRate = 3000.0f;
	public float[] gearTopSpeeds = { 15.0f, 25.0f, 35.0f, 45.0f, 55.0f };
	public string revSound = string.Empty;
	public string gearChangeSound = string.Empty;
	public Vector3 startPoint;
	public float distance;

	RaceController raceController;
	float startDistance;
	float rpm;
	float speed;
	int gear;
	bool running;

	public void InitCar(RaceController controller)
	{
		raceController = controller;
		ResetCar();
	}

	public void ResetCar()
	{
		startDistance = distance;
		rpm = idleRPM;
		speed = 0.0f;
		gear = 0;
		running = false;
		PlaceCar();
	}

	public void StartCar()
	{
		running = true;
		rpm = idleRPM;
		PostSound(revSound);
	}

	// One frame of the race: the engine revs up and drives the car; at the change-up rpm the car goes up a gear.
	public void UpdateCar()
	{
		if (!running || HasCompleted())
		{
			return;
		}
		float gearFraction = (float)(gear + 1) / gearTopSpeeds.Length;
		rpm = Mathf.Min(autoChangeUp, rpm + revRate * Time.deltaTime / gearFraction);
		float topSpeed = gearTopSpeeds[gear];
		speed = topSpeed * Mathf.InverseLerp(idleRPM * 0.5f, autoChangeUp, rpm);
		distance += speed * Time.deltaTime;
		if (rpm >= autoChangeUp && gear < gearTopSpeeds.Length - 1)
		{
			gear++;
			rpm = Mathf.Lerp(idleRPM, autoChangeUp, (float)gear / gearTopSpeeds.Length);
			PostSound(gearChangeSound);
		}
		PlaceCar();
	}

	public bool HasCompleted()
	{
		return distance - startDistance >= raceLength;
	}

	void PlaceCar()
	{
		if (this != null && gameObject != null)
		{
			transform.position = startPoint + transform.forward * (distance - startDistance);
		}
	}

	void PostSound(string sound)
	{
		if (string.IsNullOrEmpty(sound))
		{
			return;
		}
		if (this != null && gameObject != null)
		{
			Fabric.EventManager.Instance.PostEvent(sound, gameObject);
		}
		else
		{
			Fabric.EventManager.Instance.PostEvent(sound);
		}
	}
}
