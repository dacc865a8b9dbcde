/*
 * Extends SceneRoot with transition settings that are NonSerialized, so each instance starts from
 * these defaults rather than from saved values.
 */
using System;
using UnityEngine;
using ZALVATIA;

public class MenuSceneRoot : SceneRoot
{
	[NonSerialized] public bool						processTransitions						= false;
	[NonSerialized] public bool						processDefaultTransition				= false;

	[NonSerialized] public bool						defaultTransitionFadeTopStrip			= false;
	[NonSerialized] public int						defaultTransitionZIndex					= 200;
}
