using UnityEngine;

namespace ZALVATIA
{
	// A character's two collider templates: the detailed one and the cheaper one (EnemyManager picks by level kind).
	public class CharacterColliderSets : MonoBehaviour
	{
		public CharacterColliderSetup collidersHigh;
		public CharacterColliderSetup collidersLow;
	}
}
