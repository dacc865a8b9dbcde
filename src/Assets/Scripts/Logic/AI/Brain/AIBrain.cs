using UnityEngine;
public class AIBrain : MonoBehaviour
{
public enum EnemyType { Grunt }
}
