using UnityEngine;

//
// On a per-control basis - this script rotates UIElement(s) in 'sine form' around the X and Y axis.
//
public sealed class UIRotate3D : MonoBehaviour
{
	private UIElement element;

	public float ampX = 20.0f;
	public float ampY = 20.0f;

	public float speedX = 0.0f;
	public float speedY = 0.0f;

	private float time = 0.0f;

	private void Start()
	{
		element = gameObject.transform.GetComponent<UIElement>();
	}

	/// <summary>
	/// Assumes Start found a UIElement. The z rotation is kept, and a speed of 0 holds that axis at
	/// 0.
	/// </summary>
	private void Update()
	{
		Vector3 rotation = element.Rotation;

		time += Time.deltaTime;

		rotation.x = ampX * Mathf.Sin(speedX * time);
		rotation.y = ampY * Mathf.Sin(speedY * time);

		element.Rotation = rotation;
	}
}
