/*
 * Holds references to three recoil Animation components: one for third person and two for first
 * person.
 */
using UnityEngine;

public sealed class WeaponRecoil : MonoBehaviour
{
	public Animation recoilAnim3rdPerson;

	public Animation recoilAnim1stPersonA;

	public Animation recoilAnim1stPersonB;
}
