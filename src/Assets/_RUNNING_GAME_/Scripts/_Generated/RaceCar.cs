using UnityEngine;
public class RaceCar : MonoBehaviour
{
}
