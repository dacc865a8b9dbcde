/*
 * Exposes a list of prefab objects, set in the inspector, on a component.
 */
using System.Collections.Generic;

using UnityEngine;



public class UIDataHolder : MonoBehaviour {
	public List<GameObject> prefabs;
}
