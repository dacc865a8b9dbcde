using UnityEngine;


// Removes the creature once it has left the screen, or if it never comes on screen.
public class AIAction_DeleteOffscreen : AIAction 
	
{
    bool hasBeenOnScreen = false;
    float offscreenTimer = 0;
    public float offscreenValue = 0.30f;
    public float onscreenValue = 0.20f;

	public override void InitialiseAction()
	{
		base.InitialiseAction();

        // Reset so a reused action waits for the creature to appear again.
        hasBeenOnScreen = false;
        offscreenTimer = 0;
	}

	public override void LateInit()
	{
	}

	protected override int EvaluateWeight()
	{
		return 999;
	}

    public override void BrainAwakeUpdate()
    {
        // ensure the AI objects only go away pre wave afresh
        if(CameraManager.GetCameraMode() != CameraManager.CameraMode.AtCoverPoint)
        {
            // Any camera mode other than AtCoverPoint restarts the check, so only time spent at a
            // cover point counts towards removal.
            offscreenTimer = 0;
            hasBeenOnScreen = false;
            return;
        }

        // if it has been on screen check for being offscreen 
        if (hasBeenOnScreen)
        {
            if (ownerBrain.isOffScreen(offscreenValue, offscreenValue))
            {
                offscreenTimer += Time.deltaTime;

                // Offscreen time accumulates across separate offscreen spells and is never cleared
                // when the creature comes back into view.
                if (offscreenTimer >= 0.25f)
                {
                    ownerBrain.HandleRemoval();
                }
            }
        }
        // Else waiting to be spawned and check to see if we need to go away
        else
        {
            if (ownerBrain.isOnScreen(onscreenValue, onscreenValue))
            {
                hasBeenOnScreen = true;
            }
            else
            {
                offscreenTimer += Time.deltaTime;
                // if waiting and then no longer active also go away
                if (offscreenTimer > 5)
                {
                    ownerBrain.HandleRemoval();
                }
            }
        }
    }

	public override string ActionName()
	{
		return "AIAction_DeleteOffscreen";
	}

	public override string ActionTokenName()
	{
		return "deleteoffscreen";
	}

	public override string ActionStatus()
	{
        return base.ActionStatus() + string.Format(" Norm [{0:0.00} {1:0.00}] been On {2}", ownerBrain.vNormalisedScreen.x, ownerBrain.vNormalisedScreen.y, hasBeenOnScreen.ToString());

	}
}
