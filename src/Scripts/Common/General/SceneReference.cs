/*
 * Lets a scene group be pulled into the edited scene as a reference. Its roots are moved under
 * this object, and their descendants are renamed with a tag taken from SceneReferenceAttribute on
 * their components. The attribute also marks components that may not run inside such a reference,
 * which VerifySceneCanRun checks. RemoveReference destroys the referenced roots.
 */
using System;

using UnityEngine;
using ZALVATIA;
using System.Linq;

[AttributeUsage(AttributeTargets.Class)]
public sealed class SceneReferenceAttribute : Attribute
{
	string referenceSuffix;
	bool canRunInReferenceScene;

	public SceneReferenceAttribute(string refSuffix, bool canRun)
	{
		referenceSuffix = refSuffix;
		canRunInReferenceScene = canRun;
	}

	public string ReferenceSuffix
	{
		get
		{
			// Example: suffix " [X]" with canRun false reads " [X] [CANNOT RUN]".
			if(!CanRunInReferenceScene && referenceSuffix != string.Empty)
				return referenceSuffix + " [CANNOT RUN]";
			else
				return referenceSuffix;
		}
	}

	public bool	CanRunInReferenceScene
	{
		get
		{
			return canRunInReferenceScene;
		}
	}
}

public sealed class SceneReference : SceneGroup
{
	public SceneReference()
		: base()
	{
	}

	public void Start()
	{
	}

	public void MakeReference()
	{
		Hierarchy.HierarchyDelegate refDel = delegate(GameObject obj)
		{
			Component[] comps = obj.GetComponents<Component>();
			// This is the default tag; the last component whose type carries the attribute
			// replaces it.
			string refTag = " [REFERENCE]";
			foreach(Component comp in comps)
			{
				if(comp)
				{
					object[] attribs = comp.GetType().GetCustomAttributes(typeof(SceneReferenceAttribute), true);
					var sceneRefAttrib = attribs.FirstOrDefault() as SceneReferenceAttribute;
					if(sceneRefAttrib != null)
					{
						refTag = sceneRefAttrib.ReferenceSuffix;
					}
				}
				else
				{
					Debug.LogError("OMG component is null : " + obj.name);
				}
			}

			obj.name += refTag;
			return true;
		};

		// GameObject.Find sees only active objects, so inactive roots are left alone. The roots
		// keep their own names, so name matching in RootObjects still finds them.
		foreach(string sName in sceneList)
		{
			GameObject obj = GameObject.Find(sName);
			
			if(obj != null)
			{
				foreach(Transform t in obj.transform)
				{
					Hierarchy.TraverseApplyFunctor(t.gameObject, refDel);
				}
				
				obj.transform.parent = transform;
				var dc = obj.GetComponent<DisabledOnLoad>();
				if(dc)
				{
					DestroyImmediate(obj.GetComponent<DisabledOnLoad>());
					obj.SetActive(true);
				}
			}
		}
	}

	public void RemoveReference()
	{
		UnloadImmediate();
	}

	public void OnWillSaveScene()
	{
		RemoveReference();
	}

	protected override bool IsValidRootObject(GameObject obj)
	{
		// Also accepts roots that MakeReference has already moved under this reference.
		if(obj.transform.parent == null || obj.transform.parent == transform)
			return true;

		return false;
	}

	public bool VerifySceneCanRun()
	{
		bool canRun = true;
		foreach(string sName in sceneList)
		{
			GameObject obj = GameObject.Find(sName);
			
			// Only roots with a parent, meaning ones already made into a reference, are checked,
			// and inactive components count too.
			if(obj != null && obj.transform.parent != null)
			{
				Component[] comps = obj.GetComponentsInChildren<Component>(true);
				foreach(Component comp in comps)
				{
					object[] attribs = comp.GetType().GetCustomAttributes(typeof(SceneReferenceAttribute), true);
					var sceneRefAttrib = attribs.FirstOrDefault() as SceneReferenceAttribute;
					if(sceneRefAttrib != null && sceneRefAttrib.CanRunInReferenceScene == false)
					{
						canRun = false;
						// Leaves only this root's component loop; the remaining roots are still
						// scanned.
						break;
					}
				}
			}
		}

		return canRun;
	}
}
