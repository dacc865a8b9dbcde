using UnityEngine;
namespace ZALVATIA
{
public class AnimatorReferences : MonoBehaviour
{
}
}
