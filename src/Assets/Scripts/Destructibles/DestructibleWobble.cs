/*
 * Base class for hit reactions. DestructibleScene calls OnHit on each one, and the default ignores
 * the hit.
 */
using UnityEngine;

public abstract class DestructibleWobble : MonoBehaviour
{
	public virtual void OnHit(HitInfo hi)
	{
	}
}
