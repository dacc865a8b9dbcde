/*
 * Holds jump settings for its required TimelineThread: direction, repeat count and a runtime
 * index, plus an optional companion component named by type and resolved by reflection.
 */
using UnityEngine;
using System;

namespace ZALVATIA
{
	[RequireComponent(typeof(TimelineThread))]
	public sealed class TimelineJump : MonoBehaviour 
	{
		public enum JumpType
		{
			Backward,
			Forward,
		}
		
		public JumpType jumpType;
		public int repeatCount;
		
		/// <summary>
		/// Not serialized, so it goes back to -1 whenever the object is loaded.
		/// </summary>
		[NonSerialized]
		public int jumpIndex = -1;
		
		[SerializeField]
		[HideInInspector]
		string jumpDataComponentType;
		
		Component jumpDataComponent;
		public Component JumpDataComponent
		{
			get 
			{
				if( jumpDataComponent == null && !String.IsNullOrEmpty( jumpDataComponentType ))
				{
					Type t = Type.GetType( jumpDataComponentType );
					if( t != null )
					{
						jumpDataComponent = GetComponent( t );
					}
				}
				return jumpDataComponent;
			}
		}

		public string JumpDataComponentType
		{
			get 
			{
				return jumpDataComponentType;
			}
			set
			{
				jumpDataComponentType = value;
				// Resolves at once; a null or unknown name leaves the cache null.
				Type t = value != null ? Type.GetType( value ) : null;
				jumpDataComponent = t != null ? GetComponent( t ) : null;
			}
		}
		void OnDestroy()
		{
			jumpDataComponent = null;
		}
	} //end of TimelineJump
} //end of namespace ZALVATIA
