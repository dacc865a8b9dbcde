using UnityEngine;
namespace ZALVATIA
{
public class CharacterColliderSets : MonoBehaviour
{
}
}
