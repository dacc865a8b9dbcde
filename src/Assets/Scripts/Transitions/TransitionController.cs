/*
 * Base for screen transitions: the public start, stop and query methods set the shared running,
 * complete and hold flags and then hand off to abstract Do hooks that subclasses implement. The
 * start methods clear complete before the hook runs, so the subclass must set it again when it
 * finishes.
 */
using UnityEngine;

public abstract class TransitionController : MonoBehaviour
{
	protected bool holdTransition = false;
	protected bool running       = false;
	protected bool complete      = false;

	protected abstract void DoStartTransitionIn();
	protected abstract void DoStartTransitionOut();
	protected abstract void DoUpdateTransition();
	protected abstract void DoStopTransition();
	protected abstract bool DoTransitionComplete();

	public void StartTransitionIn(bool hold)
	{
		running = true;
		complete = false;
		holdTransition = hold;
		DoStartTransitionIn(); 
	}

	public void StartTransitionOut(bool hold)
	{
		running = true;
		complete = false;
		holdTransition = hold;
		DoStartTransitionOut(); 
	}

	public void UpdateTransition()
	{
		DoUpdateTransition();
	}

	public void StopTransition()
	{
		running = false;
		DoStopTransition();
	}

	public bool TransitionComplete()
	{
		return DoTransitionComplete();
	}

	public bool TransitionHolding()
	{
		return holdTransition;
	}
}
