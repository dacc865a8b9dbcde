/*
 * Marks a mission element complete and reports it to the nearest ancestor ActionScene, found once
 * in Awake. Static helpers let callers complete an element from its GameObject, and pool recycling
 * clears the flag for reuse.
 */
using UnityEngine;

public class ActionElement : MonoBehaviour, IPoolRecycleable
{
	private ActionScene actionScene;	
	
	protected bool complete = false;
	public bool Complete { get { return complete; } }
	
	protected virtual void Awake()
	{
		actionScene = FindParentScene();
	}
	
	protected virtual void OnComplete()
	{	
		complete = true;
		
		if(actionScene)
		{
			actionScene.OnChildElementComplete();
		}
	}

	protected virtual void OnBossComplete()
	{	
		complete = true;
		
		if(actionScene)
		{
			actionScene.OnBossElementComplete();
		}
	}
	
	public ActionScene FindParentScene()
	{
		// The search starts at the parent, so an ActionScene on this same GameObject is skipped. A
		// null result means completion only sets the flag.
		Transform parent = transform.parent;
		while(parent!=null)
		{
			ActionScene scene = parent.gameObject.GetComponent<ActionScene>();
			
			if(scene!=null)
			{
				return scene;
			}
			
			parent = parent.transform.parent;
		}
		
		return null;
	}
	
	public static void OnBossElementComplete (GameObject obj)
	{
		ActionElement element = obj.GetComponent<ActionElement>();
		
		if(element!=null)
		{
			element.OnBossComplete();
		}
	}

	public static void OnElementComplete(GameObject obj)
	{
		ActionElement element = obj.GetComponent<ActionElement>();
		
		if(element!=null)
		{
			element.OnComplete();
		}
	}
	
	public void PoolObject_Warmup ()
    {
	
    }

    public void PoolObject_Start ()
    {
	
    }

    public void PoolObject_OnDestroy ()
    {
        // Reset so that a recycled instance starts incomplete again.
        complete = false;
    }
}
