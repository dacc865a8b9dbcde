/*
 * Culls, and optionally wakes, a pooled scenery item by its screen position each LateUpdate. It
 * uses SectionController's main-camera test for visibility and the expanded camera's viewport for
 * leaving. With enableOnEnterScope set, the object's other MonoBehaviours stay disabled until it
 * first appears on screen. Start and both pool hooks reset this state.
 */
using UnityEngine;

public class SectionItem : MonoBehaviour, IPoolRecycleable
{
    public bool enableOnEnterScope;
    public bool cullOnLeaveScope = true;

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
        if (enableOnEnterScope == true)
            EnableComponents(false);
    }

    public void PoolObject_OnDestroy()
    {
        visible = false;
        enteredScope = false;
        if (enableOnEnterScope == true)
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
        visible = MonoSingleton<SectionController>.Instance.TestVisibilityScreen(gameObject);
        
        // enteredScope makes the enable happen only once, on the first visible frame.
        if (visible == true && enteredScope == false)
        {
            enteredScope = true;
            if (enableOnEnterScope == true)
                EnableComponents(true);
        }
        
        if (visible == false)
        {
            int outBits = MonoSingleton<SectionController>.Instance.OutsideScreen(gameObject);
            
            if (cullOnLeaveScope == true)
            {
                // Bit 2 from OutsideScreen means x < 0 in the expanded camera's viewport. The item
                // is destroyed through the first IItem found only after it passes that wider left
                // edge, not as soon as it leaves the main screen.
                if ((outBits & (1 << 1) ) == (1 << 1))
                {
                    Component[] comps = GetComponents(typeof(MonoBehaviour));
                    IItem iface = null;
                
                    foreach (Component comp in comps)
                    {
                        if (comp is IItem)
                        {
                            iface = comp as IItem;
                            break;
                        }
                    }
                
                    if (iface != null)
                    {
                        iface.DestroyItem();
                    }
                }
            }
        }
    }
}
