using UnityEngine;
public class EnemyBaseSpawn : ArmedCharBaseSpawn
{
}
