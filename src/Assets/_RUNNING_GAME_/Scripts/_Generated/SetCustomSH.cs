/*
 * Marked to run in edit mode too, but its Start is empty.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class SetCustomSH : MonoBehaviour
{
	void Start()
	{
	}
}
