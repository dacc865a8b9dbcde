/*
 * Forwards Hit messages from its collider to redirectObject, when one is set.
 */
using UnityEngine;

public class DestructibleColliderProxy : MonoBehaviour 
{
	public		GameObject		redirectObject = null;
	
	private		void			Hit(HitInfo hitInfo)
	{
		if ((bool)redirectObject)
		{
			redirectObject.SendMessage("Hit", hitInfo);
		}
	}
}
