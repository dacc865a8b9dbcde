/*
 * Empty marker component; SceneGroup counts these by scene name to avoid loading a scene again.
 */
using UnityEngine;

public class SceneRoot : MonoBehaviour
{	
}
