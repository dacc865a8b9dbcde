/*
 * Once at start, tints this object's MeshRenderer material property _Color to mainColor.
 */
using UnityEngine;

public sealed class FontColorChanger : MonoBehaviour
{
	public Color mainColor = Color.black;
	void Start ()
	{
        ((MeshRenderer)transform.GetComponent<MeshRenderer>()).material.SetColor("_Color", mainColor);
    }
}
