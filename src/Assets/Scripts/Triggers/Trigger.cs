/*
 * Base component for triggers: caches the required sibling TriggerLinks in Awake so subclasses can
 * fire events, and draws an editor icon chosen by concrete type name.
 */
using UnityEngine;

[RequireComponent(typeof(TriggerLinks))]
public class Trigger : MonoBehaviour
{
	protected TriggerLinks triggerLinksComponent;
	
	protected virtual void Awake()
	{
		triggerLinksComponent = GetComponent<TriggerLinks>();
	}

	protected virtual void Start()
	{
	}
	
	protected virtual void OnDrawGizmos()
	{
		Gizmos.DrawIcon( (transform.position + (Vector3.up * 0.25f)), "CoreGizmos/Trigger/" + GetType().ToString() + ".png" );
	}
}
