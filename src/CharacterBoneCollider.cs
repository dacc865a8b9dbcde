/*
 * Links one collider on a character's skeleton to its damage handling. The collider finds its
 * owning CharController by walking up the transform hierarchy, and it gets a DamageHandlerCarrier
 * either from its own GameObject in Start or from SetDamageCarrierHandler. Hit passes each hit
 * through the controller's CanBeHit gate, tags the HitInfo with the body part's damage data and
 * then forwards it to the controller.
 */
using UnityEngine;
public sealed class CharacterBoneCollider : MonoBehaviour
{
    private CharController charController;
    private DamageHandlerCarrier damageHandlerCarrier;
    public float damageLocationMultiplier = 1.0f;
    /// <summary>
    /// Takes the carrier from this GameObject and has its handler run ParseReceiver, but only when
    /// both the carrier and its handler exist.
    /// </summary>
    public void Start()
    {
        damageHandlerCarrier = gameObject.GetComponent<DamageHandlerCarrier>();
        if (damageHandlerCarrier != null && damageHandlerCarrier.damageHandler != null)
        {
            damageHandlerCarrier.damageHandler.ParseReceiver(string.Empty);
        }
    }
    /// <summary>
    /// Replaces the carrier picked up in Start and runs the same ParseReceiver step, so a handler
    /// set later is prepared the same way.
    /// </summary>
    public void SetDamageCarrierHandler(DamageHandlerCarrier dch)
    {
        damageHandlerCarrier = dch;
        if (damageHandlerCarrier != null && damageHandlerCarrier.damageHandler != null)
        {
            damageHandlerCarrier.damageHandler.ParseReceiver(string.Empty);
        }
    }
    /// <summary>
    /// Checks this transform first and then each parent in turn, stopping at the first
    /// CharController or at the hierarchy root. If there is none, the field stays null.
    /// </summary>
    private void FindCharController()
    {
        Transform currentTransform = this.transform;
        //get the char controller!
        charController = currentTransform.GetComponent<CharController>();
        while (charController == null && currentTransform != null)
        {
            currentTransform = currentTransform.parent;
            if (currentTransform != null)
            {
                charController = currentTransform.GetComponent<CharController>();
            }
        }
    }
    public void Update()
    {
    }
    /// <summary>
    /// Caches the result of the hierarchy walk. A null result is not cached, so the walk runs again
    /// on every call until a controller is found.
    /// </summary>
    public CharController GetCharController()
    {
        if (charController == null)
        {
            FindCharController();
        }
        return charController;
    }
    public DamageHandlerCarrier GetDamageHandler()
    {
        return damageHandlerCarrier;
    }
    public int GetRaycastSelectWeight()
    {
        if (damageHandlerCarrier)
        {
            return damageHandlerCarrier.damageHandler.raycastSelectWeight;
        }
        return 0;
    }
    /// <summary>
    /// If no owning controller is found, the hit is dropped and ignoreHit is left unchanged. A
    /// controller that refuses the hit gets ignoreHit set instead.
    /// </summary>
    public void Hit(HitInfo hitinfo)
    {
        GetCharController();
        if (charController != null)
        {
            if (charController.CanBeHit(false))
            {
                // Reads the carrier component on this same GameObject, then copies its handler's
                // damage type, part score and the handler itself into the hit before it is
                // forwarded.
                DamageHandlerCarrier dhc = gameObject.GetComponent<DamageHandlerCarrier>();
                float damageLocationScale = 0f;
                if (dhc != null)
                {
                    if (dhc.damageHandler != null)
                    {
                        hitinfo.damageType = dhc.damageHandler.damageType;
                        hitinfo.partScore = dhc.damageHandler.score;
                        hitinfo.receiverDamageHandler = dhc.damageHandler;
                    }
                }
                // damage is now calculated at the end of the pipeline from the player weapon damage
                hitinfo.SetDamage(damageLocationScale);
                charController.Hit(hitinfo);
            }
            else
            {
                hitinfo.ignoreHit = true;
            }
        }
    }
}
