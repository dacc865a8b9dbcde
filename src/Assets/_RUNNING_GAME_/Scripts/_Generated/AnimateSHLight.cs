using UnityEngine;

/// <summary>
/// Start has no body, so this component changes nothing at runtime.
/// </summary>
public class AnimateSHLight : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
    }
}
