// Stand-in for Unity's UnityEngine.Rigidbody: keeps its settings, velocities and forces (applied to velocity per ForceMode); position and rotation are its transform's. There is no simulation step.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1f;

		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public Vector3 centerOfMass { get; set; }

		public bool useGravity { get; set; } = true;

		public bool isKinematic { get; set; }

		public bool detectCollisions { get; set; } = true;

		public int solverIterationCount { get; set; } = 6;

		public RigidbodyConstraints constraints { get; set; }

		public RigidbodyInterpolation interpolation { get; set; }

		public CollisionDetectionMode collisionDetectionMode { get; set; }

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 worldCenterOfMass
		{
			get { return transform.TransformPoint(centerOfMass); }
		}

		public void MovePosition(Vector3 position)
		{
			transform.position = position;
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			velocity += VelocityChange(force, mode);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			angularVelocity += VelocityChange(transform.rotation * torque, mode);
		}

		Vector3 VelocityChange(Vector3 amount, ForceMode mode)
		{
			if (isKinematic)
			{
				return Vector3.zero;
			}
			switch (mode)
			{
				case ForceMode.Impulse:
					return amount / mass;
				case ForceMode.VelocityChange:
					return amount;
				case ForceMode.Acceleration:
					return amount * Time.fixedDeltaTime;
				default:
					return amount / mass * Time.fixedDeltaTime;
			}
		}
	}
}
