/*
 * Component with no members, so it only marks the GameObjects it is added to.
 */
using UnityEngine;

public class LightCellMesh : MonoBehaviour 
{	
}
