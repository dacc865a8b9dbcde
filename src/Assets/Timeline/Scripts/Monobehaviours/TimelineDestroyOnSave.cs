/*
 * Destroys its own GameObject on Awake: deferred while playing, immediate in the editor, even for
 * asset objects.
 */
using UnityEngine;

namespace ZALVATIA
{
	[ExecuteInEditMode]
	[HideInInspector]
	public sealed class TimelineDestroyOnSave : MonoBehaviour 
	{
		[SerializeField]
		bool destroyOnAwake;

		public void Awake()
		{
			if( Application.isPlaying )
				GameObject.Destroy( gameObject );
			else
				GameObject.DestroyImmediate( gameObject, true );
		}   
	}
}
