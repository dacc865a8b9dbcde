/*
 * Timer that moves currentValue from initialValue toward targetValue by elapsed time while
 * Running, counting up or down as needed, sends each new value to links and fires OnTimeUp on
 * arrival, then loops or stops.
 */
using UnityEngine;

[TriggerEvent("OnNotifyTime(float)", typeof(float))]
[TriggerEvent("OnTimeUp", null)]
public sealed class TriggerTimer : Trigger
{
	public enum Mode { Stopped, Running }
	
	public float initialValue = 0;
	public float targetValue = 1;
	public bool loop = false;
	public bool resetOnStart = true;
	
	public Mode state = Mode.Stopped;
	
	private float currentValue = 0;
	
	protected override void Awake()
	{
		base.Awake();
		currentValue = initialValue;
	}
	
	protected void Update()
	{
		if (state == Mode.Running && currentValue != targetValue)
		{
			if (currentValue < targetValue)
			{
				// Clamping lands exactly on the target so the equality check below succeeds; e.g.
				// 0.9 + 0.2 with target 1 gives exactly 1.
				currentValue = Mathf.Min(currentValue + Time.deltaTime, targetValue);
			}
			else
			{
				currentValue = Mathf.Max(currentValue - Time.deltaTime, targetValue);
			}
			
			triggerLinksComponent.TriggerEvent("OnNotifyTime(float)", currentValue);
			
			if (currentValue == targetValue)
			{
				triggerLinksComponent.TriggerEvent("OnTimeUp");
				
				if (loop)
				{
					ResetTimer();
				}
				else
				{
					state = Mode.Stopped;
				}
			}
		}
	}
	
	[TriggerFunction]
	public void StartTimer()
	{
		state = Mode.Running;
		// With resetOnStart false, StartTimer resumes from the current value instead of
		// restarting.
		if (resetOnStart)
		{
			ResetTimer();
		}
	}
	
	[TriggerFunction]
	public void StopTimer()
	{
		state = Mode.Stopped;
	}
	
	[TriggerFunction]
	public void ResetTimer()
	{
		currentValue = initialValue;
	}
}
