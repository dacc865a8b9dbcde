using UnityEngine;

// The health bar (with shield) that hangs over an enemy in the HUD: it follows the enemy,
// eases its shown health towards targetHealth, shows or flashes the shield when the enemy's
// shield is hit, and goes away once the enemy lets go of it.
public class EnemyHealthBar : MonoBehaviour
{
	public float heightAboveEnemy = 2.2f;
	public float healthEaseRate = 2.0f;
	public float flashDuration = 0.25f;

	[HideInInspector]
	public float targetHealth = 1.0f;

	private Health health = null;
	private CharController charController = null;
	private float shownHealth = 1.0f;
	private float flashTimer = 0.0f;
	private bool shieldShown = false;

	public float ShownHealth
	{
		get { return shownHealth; }
	}

	public bool ShieldShown
	{
		get { return shieldShown; }
	}

	public bool ShieldFlashing
	{
		get { return flashTimer > 0.0f; }
	}

	public void Init(Health health, CharController charController)
	{
		this.health = health;
		this.charController = charController;
		targetHealth = 1.0f;
		shownHealth = 1.0f;
		flashTimer = 0.0f;
		shieldShown = false;
		Follow();
	}

	public void ShowShield()
	{
		shieldShown = true;
	}

	public void FlashShield()
	{
		shieldShown = true;
		flashTimer = flashDuration;
	}

	public void DetachFromEnemy()
	{
		health = null;
		charController = null;
		Destroy(gameObject);
	}

	private void LateUpdate()
	{
		shownHealth = Mathf.MoveTowards(shownHealth, Mathf.Clamp01(targetHealth), healthEaseRate * Time.deltaTime);
		flashTimer = Mathf.Max(0.0f, flashTimer - Time.deltaTime);
		Follow();
	}

	private void Follow()
	{
		Transform target = charController != null ? charController.transform : (health != null ? health.transform : null);
		if (target != null)
		{
			transform.position = target.position + Vector3.up * heightAboveEnemy;
		}
	}
}
