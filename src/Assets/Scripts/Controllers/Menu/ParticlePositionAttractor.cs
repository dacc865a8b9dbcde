using UnityEngine;

// Draws an effect towards its Target: after delay seconds the object speeds up (acceleration, up to maxSpeed) towards
// the target's position and stops its particles on arrival.
public class ParticlePositionAttractor : MonoBehaviour
{
	public GameObject Target;
	public float delay = 0.5f;
	public float acceleration = 20.0f;
	public float maxSpeed = 30.0f;

	float elapsed;
	float speed;

	void OnEnable()
	{
		elapsed = 0.0f;
		speed = 0.0f;
	}

	void Update()
	{
		if (Target == null)
		{
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed < delay)
		{
			return;
		}
		speed = Mathf.Min(maxSpeed, speed + acceleration * Time.deltaTime);
		Vector3 targetPosition = Target.transform.position;
		transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
		if (transform.position == targetPosition)
		{
			ParticleSystem particles = GetComponent<ParticleSystem>();
			if (particles != null)
			{
				particles.Stop();
			}
		}
	}
}
