/*
 * Gives an AI character a shield prop that blocks hit damage until the shield is destroyed.
 * PostWeaponAdd instantiates the shield prefab, attaches it to the left-hand prop bone and links
 * its ShieldController back to this action. Shield health is set from EvaluateWeight rather than
 * at setup, and it is retried on each evaluation until it succeeds. While shieldNode exists,
 * ActionProcessHit zeroes incoming damage. ShieldDestroyed turns the shield into a loose physics
 * object.
 */
using UnityEngine;

public class AIAction_Shield : AIAction{	
	
	private ShieldController shieldContoller;
	private bool setShieldHealth;
    private Transform shieldNode;
    protected static int animVAR_HoldShield = Animator.StringToHash("Shield");

	public override void InitialiseAction(){
        base.InitialiseAction();
	}

    public override void PostWeaponAdd()
    {
        SetupShield();
    }

    private void SetupShield()
    {
        if (ownerBrain.enemyType == AIBrain.EnemyType.Crew || 
            ownerBrain.enemyType == AIBrain.EnemyType.TankCrew)
        {
            // Crew and TankCrew enemies use their own shield prefab, and all other types share the
            // default one.
            shieldNode = Instantiate(EnemyManager.Instance.shieldPrefabCrew) as Transform;
        }
        else
        {
            shieldNode = Instantiate(EnemyManager.Instance.shieldPrefab) as Transform;
        }

        if (shieldNode)
        {
            // The shield is parented to the hand bone first, then its local transform is reset so
            // it sits at the bone's origin.
            shieldNode.parent = ownerBrain.ownerChar.SearchHierarchyForBone(ownerBrain.ownerChar.transform, "L_Hand_Prop");
            shieldNode.localPosition = Vector3.zero;
            shieldNode.transform.localRotation = Quaternion.Euler(270, 0, 0);
            shieldNode.transform.localScale = Vector3.one;
            shieldNode.gameObject.SetActive(true);

            shieldContoller = shieldNode.GetComponent<ShieldController>();
            if(shieldContoller != null)
            {
                // The back-reference lets the controller report destruction through
                // ShieldDestroyed.
                shieldContoller.aiActionShield = this;    
            }                    
			ownerBrain.ownerChar.AddProp(shieldNode);
        }
    }

    private bool SetShieldHealth()
    {
        if(shieldContoller != null && ownerBrain.ownerChar.healthComponent != null)
        {
            // The shield's health scales with the character's health plus a flat base. For
            // example, a percentage of 0.5, a character health of 200 and a base of 50 give 0.5 *
            // 200 + 50 = 150.
            float shieldHealth = MetaConstsManager.metaConsts.percentageShieldHealth * ownerBrain.ownerChar.GetHealth();
            shieldHealth += MetaConstsManager.metaConsts.baseShieldHealth;
            shieldContoller.damage = shieldHealth;
            return true;
        }

        return false;
    }

    public void ShieldDestroyed()
    {
        DetachShield();
    }

    public void ShieldDamaged()
    {

    }
	
	// Calculate how important this action is (used to auto-control to prioritise movement)
	protected override int EvaluateWeight()
	{
        // SetShieldHealth returns false while the health component is missing. The flag stays
        // false in that case, so the next evaluation tries again, and once set the value is never
        // rewritten.
        if (shieldContoller != null && !setShieldHealth)
        {
            setShieldHealth = SetShieldHealth();
        }

        return 999;
	}
    
    private void DetachShield()
    {
        if (shieldNode)
        {
            SceneManager.AddToPartition(shieldNode, PartitionID.Enemy);

            shieldNode.gameObject.AddComponent<Rigidbody>();
            BoxCollider boxCol = shieldNode.gameObject.GetComponent<BoxCollider>();
            if (boxCol)
            {
                Vector3 boxSize = boxCol.size;
                // Only the collider's height is reduced to 0.1. Its width and depth are kept.
                boxSize.y = 0.1f;
                boxCol.size = boxSize;
            }

            CarCollider carCol = shieldNode.GetComponent<CarCollider>();
            if (carCol)
            {
                Object.Destroy(carCol);
            }

            if (shieldContoller != null)
            {
                shieldContoller.DetachShield();
                // Clearing shieldNode ends damage blocking in ActionProcessHit and makes any later
                // DetachShield call do nothing.
                shieldNode = null;
                ownerBrain.ownerAnim.SetBool(animVAR_HoldShield, false);
                shieldContoller = null;
            }
        }
    }

    public override bool ActionProcessHit(HitInfo hitInfo)
    {                
        if(shieldNode)
        {
            // While the shield is attached, every hit is zeroed and reported as handled.
            hitInfo.SetDamage(0);
            return true;
        }
        return false;
    }
	
	//
	// Token Naming
	//
	public override string ActionName(){
		return "AIAction_Shield";
	}
	
	public override string ActionTokenName(){
		return "shield";
	}
	
	public override string ActionStatus(){
        return base.ActionStatus();
	}
}
