using UnityEngine;

// The older actor base naming: its character type bits are CharController's CType bits.
public class BasicActor : MonoBehaviour
{
	public enum CharacterType
	{
		Player = CharController.CType.MainPlayer,
	}
}
