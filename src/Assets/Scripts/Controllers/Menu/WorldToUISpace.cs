using UnityEngine;

// Keeps a map effect where its map object appears on screen: each frame the effect root's
// position is projected through the map camera and the effect follows it on the UI plane.
public class WorldToUISpace : MonoBehaviour
{
	public Camera MapCamera { get; set; }

	public GameObject GoEffectRoot { get; set; }

	private void LateUpdate()
	{
		if (MapCamera == null || GoEffectRoot == null)
		{
			return;
		}
		Vector3 screen = MapCamera.WorldToScreenPoint(GoEffectRoot.transform.position);
		transform.position = new Vector3(screen.x, screen.y, transform.position.z);
	}
}
