using UnityEngine;
namespace ZALVATIA
{
public class CameraProxy : MonoBehaviour
{
}
}
