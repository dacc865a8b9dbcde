using System.Collections;
using UnityEngine;

// Loads and unloads single scenes by name, keeping SceneManager's register of loaded scenes.
public static class SceneHelper
{
	public static IEnumerator LoadSceneAdditive(string sceneName)
	{
		if (!SceneManager.Instance.SceneRegistered(sceneName))
		{
			yield return Application.LoadLevelAdditiveAsync(sceneName);
			SceneManager.Instance.RegisterScene(sceneName);
		}
		yield return Core.WaitForEndOfFrame;
	}

	public static void UnloadScene(string sceneName)
	{
		GameObject root = GameObject.Find(sceneName);
		if (root != null)
		{
			Object.Destroy(root);
		}
		if (SceneManager.ValidInstance())
		{
			SceneManager.Instance.DeRegisterScene(sceneName);
		}
	}
}
