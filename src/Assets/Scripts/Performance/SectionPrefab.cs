/*
 * Serializable pairing of a section prefab with an enabled flag.
 */
using UnityEngine;

[System.Serializable]
public class SectionPrefab
{
	public GameObject prefab;
	public bool enabled = true;
}
