using UnityEngine;
public class BasicActor : MonoBehaviour
{
public enum CharacterType { Player }
}
