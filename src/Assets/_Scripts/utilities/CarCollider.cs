/*
 * Forwards each hit to this object and its children as WobbleCar, and can disable the collider
 * once the hit changes destructible state.
 */
using UnityEngine;

public sealed class CarCollider : MonoBehaviour
{
	public bool TurnoffCollision ;
	
	public void Hit(HitInfo hitinfo )
	{
		BroadcastMessage( "WobbleCar", hitinfo, SendMessageOptions.DontRequireReceiver ) ;
		
		if ( TurnoffCollision && hitinfo.hitDestructibleStateChange )
		{			
			GetComponent<Collider>().enabled = false;
		}
	}
}
