/*
 * Singleton that owns the transition controllers placed under its object and runs one at a time.
 * Init must run first: it maps each Type to the TransitionController on a named child and
 * deactivates every child. The static start methods activate the chosen child and start it only
 * when no transition is current. Update then clears a completed transition unless it was started
 * with hold, which stays until ForceStopTransition.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public sealed class TransitionManager : MonoSingleton< TransitionManager >
{
	public enum Type
	{
		fade
	};
	
	private TransitionController     currentTransition    = null;
	/// <summary>
	/// One slot per Type value, indexed by the enum's integer value; with the single fade member it
	/// has length 1.
	/// </summary>
	private TransitionController[] 	 transitionControllers = new TransitionController[ Enum.GetNames( typeof( Type ) ).Length ];

	public static void Init()
	{
		if ( MonoSingleton<TransitionManager>.Instance )
		{
			MonoSingleton< TransitionManager >.Instance.InitI();
		}
	}

	private void InitI()
	{
		RegisterTransitions();

		// Set all children inactive
		foreach ( Transform child in transform )
		{
			child.gameObject.SetActive( false );
		}
	}

	private void Update()
	{
		// Held transitions report complete but are kept until ForceStopTransition, so a finished
		// fade-out keeps the screen covered.
		if ( currentTransition && currentTransition.TransitionComplete() && !currentTransition.TransitionHolding() )
		{
			ForceStopTransitionI();
		}
	}

	public static void StartTransitionIn( Type id )
	{
		if ( MonoSingleton<TransitionManager>.Instance )
		{
			MonoSingleton< TransitionManager >.Instance.StartTransitionIn( id, false );
		}
	}

	public static void StartTransitionOut( Type id )
	{
		if ( MonoSingleton<TransitionManager>.Instance )
		{
			MonoSingleton< TransitionManager >.Instance.StartTransitionOut( id, false );
		}
	}

	public static void StartTransitionInAndHold( Type id )
	{
		if ( MonoSingleton<TransitionManager>.Instance )
		{
			MonoSingleton< TransitionManager >.Instance.StartTransitionIn( id, true );
		}
	}

	public static void StartTransitionOutAndHold( Type id )
	{
		if ( MonoSingleton<TransitionManager>.Instance )
		{
			MonoSingleton< TransitionManager >.Instance.StartTransitionOut( id, true );
		}
	}

	public static void ForceStopTransition()
	{
		if ( MonoSingleton<TransitionManager>.Instance )
		{
			MonoSingleton< TransitionManager >.Instance.ForceStopTransitionI();
		}
	}

	public static bool TransitionComplete()
	{
		if (MonoSingleton<TransitionManager>.Instance &&MonoSingleton<TransitionManager>.Instance.currentTransition)
		{
			return MonoSingleton<TransitionManager>.Instance.currentTransition.TransitionComplete();
		}

		// With no instance or nothing current there is nothing to wait for, so callers polling
		// this get true.
		return true;
	}

	private void StartTransitionIn( Type id, bool hold )
	{
		// A request made while another transition is current is dropped, not queued. The slot is
		// null if RegisterTransitions found no matching child, or if Init has not run.
		if ( currentTransition == null )
		{
			currentTransition = transitionControllers [ ( int ) id ];
			currentTransition.gameObject.SetActive( true );
			currentTransition.StartTransitionIn( hold );
		}
	}

	private void StartTransitionOut( Type id, bool hold )
	{
		if ( currentTransition == null )
		{
			currentTransition = transitionControllers [ ( int ) id ];
			currentTransition.gameObject.SetActive( true );
			currentTransition.StartTransitionOut( hold );
		}
	}

	private void ForceStopTransitionI()
	{
		if ( currentTransition != null )
		{
			currentTransition.StopTransition();
			currentTransition.gameObject.SetActive( false );
			currentTransition = null;
		}
	}

	private void RegisterTransitions()
	{
		Dictionary< Type, string> transitionTypes = new Dictionary< Type, string >()
		{
			{ Type.fade, "Transition Fade" }
		};

		foreach ( Type transitionType in transitionTypes.Keys )
		{
			// Transform.Find with a plain name searches direct children only; a missing child or
			// component leaves the slot null.
			Transform transitionTransform                = gameObject.transform.Find( transitionTypes [ transitionType ] );
			TransitionController transitionController    = null;
			if ( transitionTransform != null )
			{
				transitionController = transitionTransform.gameObject.GetComponent< TransitionController >();
			}

			transitionControllers [ ( int ) transitionType ] = transitionController;
		}
	}
}
