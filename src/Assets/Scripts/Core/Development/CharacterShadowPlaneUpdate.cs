/*
 * Keeps a shadow plane under its parent character's root bone: Start finds the bone once through
 * the parent's CharController, and Update then follows it every frame, doing nothing if no bone
 * was found.
 */
#region Using Statements
using UnityEngine;
#endregion

public sealed class CharacterShadowPlaneUpdate : MonoBehaviour
{
	private Transform parentCharacter, parentCharacterRootBone;
	
	#region MONOBEHAVIOUR METHODS
	private void Start()
	{
		if( transform.parent )
		{	CharController temp_CC = transform.parent.GetComponent<CharController>();
			if( temp_CC )
			{	parentCharacterRootBone = (temp_CC.SearchHierarchyForBone(transform.parent, "Root"));
				parentCharacter = transform.parent;
			}
		}
	}
	
	private void Update()
	{
		if( parentCharacterRootBone )
		{	Vector3 temp_V3 = parentCharacterRootBone.position;
			// The height comes from the parent, not the bone, and sits 0.05 units above it.
			temp_V3.y = 0.05f + parentCharacter.position.y;
			transform.position = temp_V3;
		}
	}		
	#endregion
}
