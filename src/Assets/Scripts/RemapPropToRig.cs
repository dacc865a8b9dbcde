/*
 * Rebinds a prop's SkinnedMeshRenderer to a target rig at Start by matching bone GameObject names,
 * so the prop follows the rig's bones.
 */
using UnityEngine;
using System.Collections.Generic;

public class RemapPropToRig : MonoBehaviour
{

	public GameObject targetRigMesh;

	// Use this for initialization
	void Start()
	{
		DoRemap();
	}

	public void DoRemap()
	{
		if (targetRigMesh)
		{
			SkinnedMeshRenderer rigSMR = targetRigMesh.GetComponent<SkinnedMeshRenderer>();
			if (!rigSMR)
			{				
				return;
			}

			Dictionary<string, Transform> rigBoneMap = new Dictionary<string, Transform>();
			foreach (Transform rigBone in rigSMR.bones)
			{
				rigBoneMap[rigBone.gameObject.name] = rigBone;
			}

			SkinnedMeshRenderer propSMR = gameObject.GetComponent<SkinnedMeshRenderer>();
			if (!propSMR)
			{			
				return;
			}

			Transform[] newBones = new Transform[propSMR.bones.Length];
			for (int i = 0; i < propSMR.bones.Length; i++)
			{
				// Bones with no rig bone of the same name keep their original transform; among rig
				// bones sharing a name, the last one wins.
				if (!rigBoneMap.TryGetValue(propSMR.bones[i].gameObject.name , out newBones[i]))
				{					
					newBones[i] = propSMR.bones[i];
				}
			}
			propSMR.bones = newBones;
		}
  }
}
