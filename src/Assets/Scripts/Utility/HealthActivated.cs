/*
 * Shows or hides the GameObjects in a list as this object's health rises and falls, and can post
 * an audio event when one appears. Initialise runs from Start and from the pool's restart. It
 * finds the first Health component in the children, caches current and maximum health, then
 * processes the list. Update processes the list again only when health differs from the last value
 * seen. Each entry has a threshold, given as a fraction of maximum health, and an optional index
 * that must match activationIndex.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class HealthActivatedObject
{
    public GameObject gameObj;
    public bool activated = false;
    /// <summary>
    /// A fraction of maximum health. For example, 0.5 with a maximum of 200 activates the object
    /// once health drops below 100.
    /// </summary>
    public float belowActivate = -1.0f;
    /// <summary>
    /// An entry whose index is neither -1 nor activationIndex is always deactivated, whatever the
    /// health.
    /// </summary>
    public int index = -1;   //-1 denotes unused.
    public string activateAudio = string.Empty;
}

//Activates and deactives an object based on what percentage of health they have left. i.e show body part 2 when our arm is lost.
public class HealthActivateObject : MonoBehaviour, IPoolRecycleable {

     Health aiHealthComponent;
     public float activationIndex;
     public List<HealthActivatedObject> objectList = new List<HealthActivatedObject>();

     /// <summary>
     /// -1 until a Health component is found. maximumHealth is read only in Initialise, so later
     /// changes to MaxHealth are not picked up.
     /// </summary>
     private float previousHealth = -1, maximumHealth = -1;

    void IPoolRecycleable.PoolObject_Warmup()
    {
    }

    void IPoolRecycleable.PoolObject_OnDestroy()
    {
    }
	
    void Start()
    {
        Initialise();
    }


	
    void Initialise()
    {
        if (HealthOK())
        {
            previousHealth = aiHealthComponent.health;
            maximumHealth = aiHealthComponent.MaxHealth;
        }

        ProcessHealthActivatedObjects();
    }

    public void PoolObject_Start()
    {
        Initialise();
    }



    //Only update when our health changes.
    void Update()
    {
        if (aiHealthComponent != null)
        {
            // previousHealth is refreshed inside ProcessHealthActivatedObjects, so the list is
            // processed once per change, not every frame.
            if (previousHealth != aiHealthComponent.health)
            {
                ProcessHealthActivatedObjects();
            }
        }
    }

    bool HealthOK()
    {
        if (aiHealthComponent == null)
        {
            aiHealthComponent = GetComponentInChildren<Health>();
        }
        return aiHealthComponent != null;
    }

    /// <summary>
    /// 'Activate and deactivate objects based on our current healt.
    /// </summary>
    void ProcessHealthActivatedObjects()
    {
        if (HealthOK())
        {
            previousHealth = aiHealthComponent.health;
            foreach (HealthActivatedObject currentHealthActive in objectList)
            {
				bool activateValue = true;
				bool doActivation = false;

				if (activationIndex != currentHealthActive.index && currentHealthActive.index != -1)
                {
					activateValue = false;
					doActivation = true;
				}
				else if (currentHealthActive.activated == false)
				{
					// With belowActivate 0.5, a maximum of 200 and health 90, the threshold is
					// 100, which is greater than 90, so the object is shown.
					if (currentHealthActive.belowActivate*maximumHealth > previousHealth && currentHealthActive.gameObj != null)
					{
						activateValue = true;
						doActivation = true;
					}	
				}
				else if (currentHealthActive.belowActivate*maximumHealth < previousHealth && currentHealthActive.gameObj != null)
				{
					activateValue = false;
					doActivation = true;
				}
				
				if (doActivation)
				{
					currentHealthActive.activated = activateValue;
					currentHealthActive.gameObj.SetActive(activateValue);

                    // The audio event is posted only when the object is being shown, never when it
                    // is hidden.
                    if (activateValue && currentHealthActive.activateAudio != string.Empty)
                    {
                        Fabric.EventManager.Instance.PostEvent( currentHealthActive.activateAudio, gameObject );
                    }
				}
				
            }
        }
    }

   
}
