using UnityEngine;
public class ParticlePositionAttractor : MonoBehaviour
{
}
