using UnityEngine;
public class CoverPoint : MonoBehaviour
{
}
