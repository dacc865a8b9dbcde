using UnityEngine;


/**
 * Base class for all all HUD element controlling classes. Handles the
 * hooking into the HUD Manager etc.
 **/
public class HUD_ElementBase : MonoBehaviour
{
    private bool    isShowing = false;              // Bool to track if this element has been shown or not
    public float    delayCount = 0;                 //delay count down
    public bool     afterDelayShow = true;          //if we turn on after delay
    public bool     allowAutoToggleHandling = true;  // Used to help or hinder auto toggling of some elements by the HUD Manager

    public bool IsShowing 
    { 
        get 
        { 
            return isShowing; 
        } 
        set
        {            
            isShowing = value;            
        }
    }


    /// <summary>
    /// Registration happens in Start, so an element that starts inactive registers only once first
    /// active. Overrides must call base.Start.
    /// </summary>
    protected virtual void Start()
    {
        // Register this element with the HUD Manager.
        HUDManager.AddHUDElement(gameObject);
    }


    public virtual void Show(bool bShow = true)
    {
        IsShowing = bShow;
    }

    /// <summary>
    /// Leaves IsShowing unchanged; subclasses that show after a delay must override it.
    /// </summary>
    public virtual void Show(bool bShow, float fDelay)      //just a blank show version
    {
    }

    public virtual void Hide()
    {
        Show( false);
    }

    /// <summary>
    /// Always returns true. Switching the GameObject off also stops its Update and OnGUI.
    /// </summary>
    public virtual bool Activate(bool bActivate)
    {
        gameObject.SetActive(bActivate);
        return true;
    }
}
