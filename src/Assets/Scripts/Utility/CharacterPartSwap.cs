using UnityEngine;
using System;
using System.Reflection;

/*
    Allows for instant swapping of skinned mesh elements.
*/

[ExecuteInEditMode]
public sealed class CharacterPartSwap : MonoBehaviour
{
	public GameObject replacementPart;
	private GameObject previousReplacementPart;
	
	public void Update()
	{
		// Comparing with the last value makes the swap run once per change of replacementPart, in
		// edit mode too.
		if (previousReplacementPart != replacementPart)
		{
			ReplacePart();
			previousReplacementPart = replacementPart;
		}
	}

	public void ReplacePart()
	{
		if (replacementPart)
		{
			// The instance is only a temporary source of mesh, materials, bone names and
			// components; it is destroyed below either way.
			GameObject instance = Instantiate(replacementPart) as GameObject;

			if (instance)
			{
				SkinnedMeshRenderer instanceSmr = instance.GetComponentInChildren<SkinnedMeshRenderer>();
				SkinnedMeshRenderer thisSmr = GetComponentInChildren<SkinnedMeshRenderer>();

				if (thisSmr && instanceSmr)
				{
					//  Find the nearest GameRoot to this character to try to use those bones instead.  This is what
					//	prevents the replacement body parts from being left behind during the death animation for instance.
					Transform t = thisSmr.transform;
					Transform gameRoot = null;
					string name = thisSmr.name;
					
					// Each ancestor's direct children are checked for "GameRoot"; if none is found
					// up to the scene root, nothing is swapped.
					while (t)
					{
						gameRoot = t.FindChild("GameRoot");
						
						if (gameRoot)
						{
							break;
						}
						t = t.parent;
					}
					
					if (gameRoot)
					{
						//  Remap the bones to the nearest gameRoot found.
						Transform[] bones = instanceSmr.bones;
						
						for (int i = 0; i < bones.Length; i++)
						{
							Transform bone = Helper.FindInChildren(gameRoot, bones[i].name);

							if (bone)
							{
								bones[i] = bone;
							}
						}
						
						thisSmr.bones = bones;
						thisSmr.rootBone = Helper.FindInChildren(gameRoot, instanceSmr.rootBone.name);

						//  Copy the mesh and material over to the scene instance.
						thisSmr.sharedMesh = instanceSmr.sharedMesh;
                        thisSmr.sharedMaterials = instanceSmr.sharedMaterials;

						//  Copy over and needed components that are part of the prefab's model.
						Component[] c = thisSmr.GetComponents<Component>();
						Component[] ic = instanceSmr.GetComponents<Component>();

						// Destroying from last to first removes later components before earlier
						// ones they may depend on.
						Array.Reverse(c);

						foreach (Component component in c)
						{
							// The transform and renderer are reused in place, and this script must
							// survive until the swap finishes.
							if (!(component is Transform) &&
								!(component is SkinnedMeshRenderer) &&
								!(component is CharacterPartSwap))
							{
								if (Application.isPlaying)
								{
									DestroyImmediate(component);
								}
								else
								{
									DestroyImmediate(component);
								}
							}
						}

						foreach (Component component in ic)
						{
							if (!(component is Transform) &&
							    !(component is SkinnedMeshRenderer))
							{
								CopyComponent(component, thisSmr.gameObject);
							}
						}

						//	Restore the previous name (Body, etc).
						thisSmr.name = name;
					}
				}

				if (Application.isPlaying)
				{
					Destroy(instance);
				}
				else
				{
					DestroyImmediate(instance);
				}
			}

			// In play mode the script removes itself, so at runtime a part is swapped only once;
			// in edit mode it stays for further changes.
			if (Application.isPlaying)
			{
				Destroy(this);
			}
		}
	}

	/*
		Copy the component over to the existing character.
	*/
	private void CopyComponent(Component from, GameObject to)
	{
		// Public instance fields and writable properties are assigned as-is, so reference-typed
		// members end up shared; an existing component of the same type is reused.
		Type t = from.GetType();
		FieldInfo[] fis = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
		PropertyInfo[] pis = t.GetProperties(BindingFlags.Instance | BindingFlags.Public);
		Component componentCopy = to.GetComponent(t) != null ? to.GetComponent(t) : to.AddComponent(t);

		for (int i = 0; i < fis.Length; i++)
		{
			fis[i].SetValue(componentCopy, fis[i].GetValue(from));
		}

		for (int i = 0; i < pis.Length; i++)
		{
			if (pis[i].CanWrite)
			{
				pis[i].SetValue(componentCopy, pis[i].GetValue(from, null), null);
			}
		}
	}
}
