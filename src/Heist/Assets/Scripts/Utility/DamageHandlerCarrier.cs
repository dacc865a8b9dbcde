using UnityEngine;

// Puts a receiving DamageHandler on a collider's object (a body part, a destructible part): hits on it use this handler.
public class DamageHandlerCarrier : MonoBehaviour
{
	public DamageHandler damageHandler = new DamageHandler();
}
