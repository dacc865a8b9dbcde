using System;
using UnityEngine;

/// <summary>
/// Wobbling object (like a wind bell).
/// Namely, smooth Z-axis rotation which SIN is based on updating timer.
/// </summary>
[Serializable]
public sealed class WobbleWave
{
	/// <summary>
	/// Amplitude value.
	/// </summary>
	public float Amplitude;

	/// <summary>
	/// Speed value.
	/// </summary>
	public float Speed;

	/// <summary>
	/// Offset position value.
	/// </summary>
	public float WaveOffset;

	private float Result;
	private float Timer;

	/// <summary>
	/// Update Timer and Result(Z-axis rotation value); To get interval value, you can use Result.
	/// </summary>
	/// <returns>Result: Z-axis rotation value.</returns>
	public float Update(float speedScale=1f)
	{
		// The phase advances Speed radians per second, times speedScale, whatever the frame rate;
		// Speed 2 gives one full swing about every 3.14 s.
		Timer += Speed * Time.deltaTime*speedScale;
		// The result always stays within plus or minus Amplitude; WaveOffset shifts the phase
		// without changing that range.
		Result = Mathf.Sin (Timer + WaveOffset) * Amplitude;

		return Result;
	}

	/// <summary>
	/// Reset Timer value.
	/// </summary>
	public void ResetTimer()
	{
		Timer = 0f;
	}
}
