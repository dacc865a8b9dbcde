using UnityEngine;


public class UIGameRoot : MonoSingleton<UIGameRoot> {
	// we're caching a couple of objects for quicker access later
	private UIRoot uiRoot;
	private Camera uiCamera;

	public UIRoot UIRoot () {
		return uiRoot;
	}

	public Camera UICamera () {
		return uiCamera;
	}

	/// <summary>
	/// Caches the root and child camera, then deactivates this object. The getters return null
	/// until this has run.
	/// </summary>
	private void Start () {
		uiRoot = GetComponent<UIRoot> ();
		uiCamera = GetComponentInChildren<Camera> ();

		UIGameRoot instance = UIGameRoot.Instance;
		gameObject.SetActive (false);
	}
}
