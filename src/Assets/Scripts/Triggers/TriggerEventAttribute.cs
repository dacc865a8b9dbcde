/*
 * Declares, on a trigger class, one event name it can fire and the argument type sent with it,
 * where null marks an event without an argument; a class may carry several.
 */
using UnityEngine;

[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
public class TriggerEventAttribute : System.Attribute
{
	private string eventName;
	private System.Type parameterType;
	
	public TriggerEventAttribute(string eventName, System.Type parameterType)
	{
		this.eventName = eventName;
		this.parameterType = parameterType;
	}
	
	public virtual string EventName
	{
		get
		{
			return eventName;
		}
	}
	
	public virtual System.Type ParameterType
	{
		get
		{
			return parameterType;
		}
	}
}
