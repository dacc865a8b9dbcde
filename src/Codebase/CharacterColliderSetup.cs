using UnityEngine;
namespace ZALVATIA
{
public class CharacterColliderSetup : MonoBehaviour
{
}
}
