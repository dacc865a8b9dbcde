using System.Collections.Generic;
using UnityEngine;

/*
	A group of action elements (spawns, safeboxes, bosses) and child scenes at a cover point. Elements and child scenes
	report their completion to the scene above them; a scene is complete when its elements and child scenes are,
	or when its boss element is.
*/
public class ActionScene : MonoBehaviour
{
	public string pvpDeckName; // The PVP enemy deck whose size sets this scene's required completions

	public List<ActionScene> childScenes = new List<ActionScene>(); // Scenes directly below this one, found on Awake when left empty

	protected bool complete = false;
	public bool Complete { get { return complete; } }

	bool sceneEnabled = false;
	public bool SceneEnabled { get { return sceneEnabled; } }

	ActionScene parentScene;

	protected virtual void Awake()
	{
		parentScene = FindParentScene(transform);

		if (childScenes.Count == 0)
		{
			foreach (ActionScene scene in GetComponentsInChildren<ActionScene>(true))
			{
				if (scene != this && FindParentScene(scene.transform) == this)
				{
					childScenes.Add(scene);
				}
			}
		}
	}

	static ActionScene FindParentScene(Transform child)
	{
		Transform parent = child.parent;
		while (parent != null)
		{
			ActionScene scene = parent.GetComponent<ActionScene>();
			if (scene != null)
			{
				return scene;
			}

			parent = parent.parent;
		}

		return null;
	}

	public virtual void EnableScene()
	{
		gameObject.SetActive(true);
		sceneEnabled = true;

		ActivateNextChildScene();
	}

	// Enables the first child scene that is neither complete nor enabled yet; false when there is none.
	protected bool ActivateNextChildScene()
	{
		for (int i = 0; i < childScenes.Count; i++)
		{
			ActionScene scene = childScenes[i];
			if (scene != null && !scene.complete && !scene.sceneEnabled)
			{
				EnableChildScene(i);
				return true;
			}
		}

		return false;
	}

	protected void EnableChildScene(int index)
	{
		if (index >= 0 && index < childScenes.Count && childScenes[index] != null)
		{
			childScenes[index].EnableScene();
		}
	}

	// An element or a child scene of this scene has completed.
	public virtual void OnChildElementComplete()
	{
		if (ChildrenComplete())
		{
			OnComplete();
		}
		else
		{
			ActivateNextChildScene();
		}
	}

	// A boss element of this scene has completed: the scene is done whatever else is left.
	public virtual void OnBossElementComplete()
	{
		OnComplete();
	}

	bool ChildrenComplete()
	{
		foreach (ActionScene scene in childScenes)
		{
			if (scene != null && !scene.complete)
			{
				return false;
			}
		}

		foreach (ActionElement element in GetComponentsInChildren<ActionElement>(true))
		{
			if (!element.Complete && element.FindParentScene() == this)
			{
				return false;
			}
		}

		return true;
	}

	protected void OnComplete()
	{
		if (complete)
		{
			return;
		}

		complete = true;

		if (parentScene != null)
		{
			parentScene.OnChildElementComplete();
		}
	}

	// Makes this scene and the scenes below it playable again (cover point reset).
	public void ResetActionSceneCompleteStatus()
	{
		complete = false;
		sceneEnabled = false;

		foreach (ActionScene scene in childScenes)
		{
			if (scene != null)
			{
				scene.ResetActionSceneCompleteStatus();
			}
		}
	}
}
