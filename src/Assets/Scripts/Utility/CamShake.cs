/*
 * Drives a time-limited camera shake. ActivateShake scales the duration and magnitude limits from
 * their maxima and starts the timer, UpdateShake is called once per frame to refresh shakeOffset
 * while that timer runs, and ResetShake stops it. A new random offset is picked only when the hold
 * timer has run out, so it changes every shakeHold seconds rather than every frame.
 */
using UnityEngine;

public class CamShake
{
	public float shakeTimer = 0.0f;
	public float shakeHoldTimer = 0.0f;
	public Vector3 shakeOffset;
	public float shakeAngle = 0.0f;

	public float shakeTimerLimit = 0.5f;
	public Vector3 shakeMagnitudeLimit = new Vector3(0.5f, 0.5f, 5);

	public float shakeTimerMax = 0.5f;
	public Vector3 shakeMagnitudeMax = new Vector3(0.5f, 0.5f, 5);

	public float shakeHold = 0.025f;

    /*
		Reset the shake parameters so it does not play.
	*/
    public void ResetShake(float duration = 1.0f, float magnitude = 1.0f)
    {
		shakeHoldTimer = -1.0f;
		shakeTimer = 0.0f;
	}
    
    /*
		Cause the shake to start playing.
	*/
    public void ActivateShake(float duration = 1.0f, float magnitude = 1.0f)
    {
		shakeTimerLimit = shakeTimerMax * duration;
		shakeMagnitudeLimit = shakeMagnitudeMax * magnitude;
		shakeHoldTimer = -1.0f;
		shakeTimer = shakeTimerLimit;
	}

    /*
        Call this each Update to drive the shake parameters.
    */
    public bool UpdateShake()
    {    
		if (shakeTimer > 0)
		{
			if (shakeHoldTimer <= 0)
			{
				// Magnitude falls linearly with the time left: a 0.5 s limit and (0.5, 0.5, 5)
				// with 0.25 s left gives (0.25, 0.25, 2.5).
				Vector3 m = shakeMagnitudeLimit / shakeTimerLimit * shakeTimer;

				shakeOffset.Set(ZALVATIA.Rand.RandomFastFloat(m.x) - m.x / 2.0f,
					ZALVATIA.Rand.RandomFastFloat(m.y) - m.y / 2.0f,
					ZALVATIA.Rand.RandomFastFloat(m.z) - m.z / 2.0f);

				shakeOffset -= new Vector3(Mathf.Sin(shakeAngle) * m.x, Mathf.Cos(shakeAngle) * m.y, 0.0f);

				shakeHoldTimer = shakeHold;
			}
			else
			{
				shakeHoldTimer -= Time.deltaTime;
			}

			shakeTimer -= Time.deltaTime;

			return true;
		}

		return false;
	}
}
