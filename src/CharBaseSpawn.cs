using UnityEngine;
public class CharBaseSpawn : MonoBehaviour
{
}
