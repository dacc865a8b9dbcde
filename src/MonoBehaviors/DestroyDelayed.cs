/*
 * Counts a delay down each frame and, when it reaches zero, deactivates the object, hands it back
 * to the object pool, or destroys it. Pool callbacks restart the timer on reuse, and Start sets it
 * only when the pool has not already done so.
 */
using UnityEngine;

public sealed class DestroyDelayed : MonoBehaviour, IPoolRecycleable
{
	public float delay;
	public bool pooledObject = false;

	public bool destroyOnTimeout = true;

	float delayTimer;
	bool initialised = false;

	public DestroyDelayed() {}

	void IPoolRecycleable.PoolObject_Warmup() {}
	void IPoolRecycleable.PoolObject_Start()
	{
		this.delayTimer = delay;
		this.initialised = true;
	}
	void IPoolRecycleable.PoolObject_OnDestroy()
	{
		this.initialised = false;
	}

	public void Start()
	{
		if(!this.initialised)
		{
			this.delayTimer = delay;
			this.initialised = true;
		}
	}

	void Update()
	{
		// Clamping at zero lets the exact equality test fire, so a delay of 0 times out on the
		// first Update.
		this.delayTimer = Mathf.Max(0f, this.delayTimer - Time.deltaTime);
		if(this.delayTimer == 0f)
		{
			this.OnTimeout();
		}
	}

	/* User can Force the timer to finish*/
	public void ForceTimeout()
	{
		this.delayTimer = 0f;
		this.OnTimeout();
	}

	public void ForceTime(float time)
	{
		this.delayTimer = time;
	}

	void OnTimeout()
	{
		if(!this.destroyOnTimeout)
		{
			gameObject.SetActive(false);
		}
		else
		{
			if(this.pooledObject)
			{
				SceneManager.ObjectPools.Destroy(gameObject);
			}
			else
			{
				GameObject.Destroy(gameObject);
			}
		}
	}
}
