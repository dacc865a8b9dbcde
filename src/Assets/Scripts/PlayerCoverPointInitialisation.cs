using UnityEngine;
namespace Attributes
{
public class PlayerCoverPointInitialisation : MonoBehaviour
{
}
}
