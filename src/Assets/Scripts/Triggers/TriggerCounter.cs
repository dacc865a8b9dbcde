/*
 * Bounded integer counter whose linkable Increment and Decrement actions clamp the value to
 * [minimum, maximum] and report changes and bound hits through TriggerLinks events.
 */
using UnityEngine;

[TriggerEvent("OnValueChanged(int)", typeof(int))]
[TriggerEvent("OnMinimum", null)]
[TriggerEvent("OnMaximum", null)]
[TriggerEvent("OnDecrement", null)]
[TriggerEvent("OnIncrement", null)]
public sealed class TriggerCounter : Trigger
{
	public int value = 0;
	public int minimum = 0;
	public int maximum = 10;
	
	[TriggerFunction]
	public void Increment()
	{
		UpdateValue(value + 1);
		// OnIncrement fires even when the value is already at maximum and does not change;
		// Decrement behaves the same at minimum.
		triggerLinksComponent.TriggerEvent("OnIncrement");
	}
	
	[TriggerFunction]
	public void Decrement()
	{
		UpdateValue(value - 1);
		triggerLinksComponent.TriggerEvent("OnDecrement");
	}
	
	public void UpdateValue(int newValue)
	{
		newValue = Mathf.Clamp(newValue, minimum, maximum);
		if (newValue != value)
		{
			if (newValue == maximum)
			{
				triggerLinksComponent.TriggerEvent("OnMaximum");
			}
			if (newValue == minimum)
			{
				triggerLinksComponent.TriggerEvent("OnMinimum");
			}
			// Fires before value is assigned, so receivers calling GetValue still see the old
			// value; e.g. going from 9 to 10 with maximum 10 fires OnMaximum, then OnValueChanged
			// with 10.
			triggerLinksComponent.TriggerEvent("OnValueChanged(int)", newValue);
			value = newValue;
		}
	}
	
	public int GetValue()
	{
		return value;
	}
}
