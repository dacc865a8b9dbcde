/*
 * Drifts a floating hit-point display by adding a direction to its world positioner's target every
 * frame. The positioner is looked up on the first Update, so nothing moves until the second frame.
 */
using UnityEngine;

public sealed class HUD_3DDamageHitPoints : HUD_3DTextBase
{	
	private Vector3 moveDirection;
	private HUD_3DHUDWorldPositioner worldPositioner;
	
	protected override void Start ()
	{		
		moveDirection = Vector3.zero;
		
		base.Start();
	}
	
	override public void Update ()
	{
		if( worldPositioner == null )
		{
			worldPositioner = GetComponent<HUD_3DHUDWorldPositioner>() as HUD_3DHUDWorldPositioner;
		}
		else
		{
			worldPositioner.worldTargetPosition += moveDirection * Time.deltaTime;
		}
		
		base.Update();
	}
	
	public void SetMoveDirection( Vector3 vDirection )
	{
		// Normalising fixes the speed at one world unit per second, whatever length is passed in;
		// a zero vector stays zero and stops the drift.
		moveDirection = vDirection.normalized;
	}

}
