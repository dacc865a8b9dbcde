// Stand-in for Unity's UnityEngine.MatchTargetWeightMask: how much of a matched target's position (per axis) and rotation to take.
namespace UnityEngine
{
	public struct MatchTargetWeightMask
	{
		public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
		{
			this.positionXYZWeight = positionXYZWeight;
			this.rotationWeight = rotationWeight;
		}

		public Vector3 positionXYZWeight { get; set; }

		public float rotationWeight { get; set; }
	}
}
