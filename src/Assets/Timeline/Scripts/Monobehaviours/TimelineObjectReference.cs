/*
 * Spawns and owns a child copy of a referenced GameObject for its required TimelineThread. The
 * source is assigned directly or found by scene path; OnEnableReference creates the copy,
 * OnDisableReference removes it and RefreshObjectInstance rebuilds it. When the copy has its own
 * TimelineController, it gets linked to the thread's controller. Enabling registers this component
 * on the thread.
 */
using UnityEngine;

namespace ZALVATIA
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(TimelineThread))]
	public sealed class TimelineObjectReference : MonoBehaviour 
	{
		#region MonoBehaviour Callbacks
		void OnDestroy()
		{
			objectReference = null;
			objectInstance = null;
		}

		void OnEnable()
		{
			TimelineThread thread = gameObject.GetComponent<TimelineThread>();
			if( thread )
			{
				// Another reference component enabled on the same object would replace this one.
				thread.timelineObjectReference = this;
			}
		}

		#endregion //MonoBehaviour Callbacks
		
		[SerializeField]
		[HideInInspector]
		string objectReferencePath;
		
		public string ObjectReferencePath
		{
			get {
				return objectReferencePath;
			}
			set {
				objectReferencePath = value;
			}
		}
		
		[SerializeField]
		[HideInInspector]
		GameObject objectReference;
		
		public GameObject ObjectReference
		{
			get {
				return objectReference;
			}
			set {
				objectReference = value;
			}
		}
		
		[HideInInspector]
		[SerializeField]
		GameObject objectInstance;
		
		public GameObject ObjectInstance
		{
			get {
				return objectInstance;
			}
		}
		
		public void OnEnableReference()
		{
			if( objectReference == null )
			{
				// Looked up by path only when nothing is assigned; GameObject.Find skips inactive
				// objects, and a null result skips everything below.
				objectReference = ( GameObject )GameObject.Find( objectReferencePath );
			}
			
			// Prevents a second copy while one already exists.
			if( objectReference != null && objectInstance == null )
			{
				objectInstance = Helper.InstantiateDisabled( objectReference );
				
				if( objectInstance != null )
				{
					objectInstance.name = objectReference.name;
					
					Transform t = objectInstance.transform;

					t.parent = transform;
					
					// Have to enable prior to setting transform information
					objectInstance.SetActive( true );

					// Set after parenting so the copy starts at this object's world position and
					// rotation.
					t.position = transform.position;
					t.rotation = transform.rotation;
					
					TimelineController controller = objectInstance.GetComponent< TimelineController >();
					
					if( controller )
					{
						TimelineThread thread = gameObject.GetComponent< TimelineThread >();
						
						if( thread )
						{
							TimelineController parentController = thread.controllerObject;
							
							if( parentController )
							{
								// Link by reference allowing the delegates to propagate down to contained timelines
								controller.CopyDelegates( parentController );
								
								// Makes this thread the parent of the nested controller's time
								// modifier.
								controller.GetTimeModifierComponent().parentTimeModifier = thread;
							}
						}
					}
				}
			}
		} //end of OnEnableReference
		
		
		public void OnDisableReference()
		{
			if( objectInstance != null )
			{
				if( Application.isPlaying )
				{
					GameObject.Destroy( objectInstance );
				}
				else
				{
					// Edit mode needs immediate destruction; true also permits destroying asset
					// objects.
					GameObject.DestroyImmediate( objectInstance, true );
				}
				
				// Cleared so the next OnEnableReference builds a fresh copy.
				objectInstance = null;
			}
		} //end of OnDisableReference

		public void RefreshObjectInstance()
		{
			if( objectInstance != null )
			{
				if( Application.isPlaying )
				{
					GameObject.Destroy( objectInstance );
				}
				else
				{
					GameObject.DestroyImmediate( objectInstance, true );
				}
				
				objectInstance = null;
			}

			// The stored reference is kept, so a changed path only matters when ObjectReference is
			// null.
			OnEnableReference();
		}
	
	} //end of TimelineObjectReference Class
} //end of namespace ZALVATIA
