/*
 * Runs every registered drawing delegate, in registration order, from a single OnGUI call. It
 * restores GUI matrix, colour and depth after each one, so one delegate's changes don't carry into
 * the next.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class OnGUIManager : MonoSingletonAuto<OnGUIManager>
{
	public delegate void PerformOnGUIDelegate();
	private List<PerformOnGUIDelegate> delegateList = new List< PerformOnGUIDelegate >();
	private List<PerformOnGUIDelegate> delegateListTempClone = new List< PerformOnGUIDelegate >();
	public bool debugEnable = true;
	
	
	/// <summary>
	/// Duplicates are ignored, so each delegate runs at most once per OnGUI call.
	/// </summary>
	public static void Add(PerformOnGUIDelegate del)
	{
		if(!Instance.delegateList.Contains(del))
		{
			Instance.delegateList.Add( del );
		}
	}
	
	public static void Remove(PerformOnGUIDelegate del)
	{
		if( !ValidInstance() ) 
		{ 
			return; 
		}
		if(Instance.delegateList.Contains(del))
		{
			Instance.delegateList.Remove(del);
		}
		
	}
	
	public void Awake()
	{
		// Skips Unity's layout pass for this OnGUI, so delegates must not use GUILayout.
		useGUILayout = false;
	}
	
	public void OnGUI ()
	{
		if( debugEnable == false )
		{
			return;
		}
		
		// Iterates a copy, so delegates may call Add or Remove without changing the list being
		// enumerated.
		delegateListTempClone.Clear();
		delegateListTempClone.AddRange(delegateList);
		Matrix4x4 originalMatrix = GUI.matrix;
		Color originalColour = GUI.color;
		int originalDepth = GUI.depth;
		
		foreach( PerformOnGUIDelegate del in delegateListTempClone )
		{
			del();
			// reset matrix to identity incase rotations/scales applied in one of the OnGUIs
			GUI.matrix = originalMatrix;
			GUI.color = originalColour;
			GUI.depth = originalDepth;
		}
	}
}
