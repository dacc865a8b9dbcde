// Stand-in for Unity's UnityEngine.LightProbes: baked probe positions with 27 spherical-harmonics coefficients each; sampling takes the nearest probe.
using System;

namespace UnityEngine
{
	public sealed class LightProbes : Object
	{
		public Vector3[] positions { get; set; } = new Vector3[0];

		public float[] coefficients { get; set; } = new float[0];

		public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients)
		{
			if (coefficients == null || coefficients.Length < 27)
			{
				throw new ArgumentException("Coefficients array must have 27 elements");
			}
			int nearest = -1;
			float nearestDistance = float.MaxValue;
			for (int i = 0; i < positions.Length; i++)
			{
				float d = (positions[i] - position).sqrMagnitude;
				if (d < nearestDistance)
				{
					nearestDistance = d;
					nearest = i;
				}
			}
			for (int i = 0; i < 27; i++)
			{
				int source = nearest * 27 + i;
				coefficients[i] = nearest >= 0 && source < this.coefficients.Length ? this.coefficients[source] : 0f;
			}
		}
	}
}
