using UnityEngine;
public class DamageHandlerCarrier : MonoBehaviour
{
}
