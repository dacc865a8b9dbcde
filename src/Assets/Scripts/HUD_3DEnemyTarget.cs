using UnityEngine;

public sealed class HUD_3DEnemyTarget : MonoBehaviour , IPoolRecycleable {
	public GameObject ownerEnemy;
	public bool dying;
	public float dieTimer;
	
 	private HUD_TimelineController timelineController;
	CharController ownerCharacterController;

	void IPoolRecycleable.PoolObject_Warmup()
 	{}

	void IPoolRecycleable.PoolObject_Start()
	{
 		timelineController = GetComponent<HUD_TimelineController>() as HUD_TimelineController;		
		ownerEnemy = null;
		ownerCharacterController = null;
		dying = false;
		dieTimer = 0;
	}
		
	void IPoolRecycleable.PoolObject_OnDestroy() {
	}

	void Start () 
	{
  		timelineController = GetComponent<HUD_TimelineController>() as HUD_TimelineController;		
		
		if( ownerEnemy)
		{
			ownerCharacterController = ownerEnemy.GetComponent<CharController>();
		}
		
		// If this is a reused reticule then reset it
		dying = false;
		dieTimer = 0.0f;
	}
	
	void Update ()
	{
		// Once KillMe has set the timer nothing else runs; the object goes back to the pool after
		// 0.5 seconds of scaled time, so it waits while the game is paused.
		if( dieTimer > 0.0f )
		{
			dieTimer -= Time.deltaTime;
			if( dieTimer <= 0 )
			{
				SceneManager.ObjectPools.Destroy(this.gameObject);
			}
			return;
		}
		
		// A missing or inactive owner, or one flagged for removal, kills the reticule once; the
		// dying flag stops KillMe running again.
		if( ownerEnemy == null || ownerEnemy.activeInHierarchy == false || (ownerCharacterController && ownerCharacterController.IsFlaggedForRemoval() ) )
		{
			if( dying == false)
				KillMe();
			
			return;
		}
		
		if( ownerCharacterController )
		{
			if( ownerCharacterController.CanBeHit(false) == false )
			{
				KillMe();
			}
		}
		else if( ownerEnemy )
		{
			// The owner may get its controller after Start, so keep looking until one is found.
			ownerCharacterController = ownerEnemy.GetComponent<CharController>();
		}
	}
	
	public void KillMe()
	{
		if( timelineController )
		{
			timelineController.StopHUD();
		}
		else
		{
			// Something wrong here, just destroy
			SceneManager.ObjectPools.Destroy(this.gameObject);
		}
		
		dying = true;
		if( dieTimer == 0 )
		{
			// The action we want to do on screen & editor has been done
			// so we just wait for the game to be unpaused
			
			// This timer will began when the game is resumed
			dieTimer = 0.5f;
		}
		
		// Clearing the owner means the next pool reuse must assign a new one.
		ownerEnemy = null;
		timelineController = null;
		ownerCharacterController = null;
	}
}
