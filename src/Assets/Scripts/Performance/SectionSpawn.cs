/*
 * Turns on a spawner's other MonoBehaviours when it enters the expanded camera's view while no
 * active enemy is close by. It turns them off again once the object reaches the main camera's
 * view. Start and both pool hooks disable the components and clear the flags, so each reuse begins
 * dormant.
 */
using UnityEngine;

public class SectionSpawn : MonoBehaviour , IPoolRecycleable {
	
	bool visible;
    bool enteredScope;
    
    void Start ()
    {
        PoolObject_Start();
    }
    
    public void PoolObject_Start()
    {
        visible = false;
        enteredScope = false;
        EnableComponents(false);
    }

    public void PoolObject_OnDestroy()
    {
        visible = false;
        enteredScope = false;
        EnableComponents(false);
    }

    public void PoolObject_Warmup()
    {
    
    }
    
    void EnableComponents (bool state)
    {
        MonoBehaviour[] comps = GetComponents<MonoBehaviour>();
        foreach (MonoBehaviour mono in comps)
        {
            if (mono != this)
                mono.enabled = state;
        }
    }
    
    void LateUpdate ()
    {
        visible = MonoSingleton<SectionController>.Instance.TestVisibilityScreenExpanded(gameObject);
       
        if (visible == true)
        {
            // If an enemy is close, enteredScope stays false and the check repeats next frame.
            if (enteredScope == false && TestEnemyProximity() == false)
            {
                enteredScope = true;
                EnableComponents(true);
            }
            
            //Only enable components once in the expanded view frustum & not in the main view frustum
            if (MonoSingleton<SectionController>.Instance.TestVisibilityScreen(gameObject) == true)
            {
                // This runs every frame the object is on the main screen, so the components stay
                // off from then on.
                if (enteredScope == true)
                    EnableComponents(false);
            }
        }
    }
    
    bool TestEnemyProximity ()
    {
        GameObject partition = SceneManager.GetPartition(PartitionID.Enemy);
        float x, z;
        
        x = transform.position.x;
        z = transform.position.z;
        
        foreach (Transform trans in partition.transform)
        {
            EnemyBaseController enemy = trans.GetComponent<EnemyBaseController>();
            
            if (enemy && enemy.IsActive() == true)
            {
                // An enemy counts as close when its z is within 0.1 and its x is within 12. For
                // example, an enemy at the same z and 10 units away on x blocks activation, while
                // one 15 units away does not.
                if (Mathf.Abs(z - enemy.transform.position.z) < 0.1f)
                {
                    if (Mathf.Abs(x - enemy.transform.position.x) < 12f)
                    {
                        return true;
                    }
                }
            }   
        }
    
        return false;
    }
}
