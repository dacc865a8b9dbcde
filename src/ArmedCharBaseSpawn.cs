using UnityEngine;
public class ArmedCharBaseSpawn : CharBaseSpawn
{
public enum AnimSet { Unarmed }
}
