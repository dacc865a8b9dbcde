/*
 * Replaces the spawn component's position points with the children of one path set, sorted by
 * name. The set is chosen by the current clock second modulo the number of sets unless a forced
 * index is given, so with 4 sets at second 37, set 1 is used.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpawnPointRandomPath : MonoBehaviour {

	public int debugForcePathSet = -1;
	public List<Transform> pathSets = new List<Transform>();

	// Use this for initialization
	void Start () {

		if (pathSets != null && pathSets.Count > 0)
		{
			CharBaseSpawn spawnComponent = gameObject.GetComponent<CharBaseSpawn>();

			if (spawnComponent != null)
			{
				spawnComponent.positionPoints.Clear();

				int pathSet = (debugForcePathSet >= 0) ? debugForcePathSet : (DateTime.Now.Second % pathSets.Count);

				List<GameObject> points = Helper.FetchChildList(pathSets[pathSet]);

				points.Sort(delegate(GameObject x, GameObject y) { return x.name.CompareTo(y.name); });

				
				foreach (GameObject point in points)
				{
					spawnComponent.positionPoints.Add(point.transform);
				}
			}
		}
	}
}
