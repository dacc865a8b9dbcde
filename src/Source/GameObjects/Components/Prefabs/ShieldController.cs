/*
 * Takes each hit's damage off a 1000-point pool and reports it to the linked AI shield action;
 * once detached, the shield flickers out and destroys itself after two seconds.
 */
using UnityEngine;

public sealed class ShieldController : MonoBehaviour {
	public AIAction_Shield aiActionShield = null;

	private float fadeOutTime = 0.0f;	// seconds
	public float damage = 1000.0f;

	// Use this for initialization
	void Start () {
		damage = 1000.0f;
	}

	public void Hit(HitInfo hitinfo)
	{
		damage -= hitinfo.GetHitDamage();

		if (aiActionShield != null)
		{
			if (damage <= 0.0f)
			{
				aiActionShield.ShieldDestroyed();
			}
			else
			{
				aiActionShield.ShieldDamaged();
			}
		}
	}

	public void DetachShield()	// called by the aiaction_shield
	{
		fadeOutTime = 2.0f;	// when we get detached
	}
	
	// Update is called once per frame
	public void Update () {
		if (fadeOutTime > 0.0f) {
			fadeOutTime -= Time.deltaTime;
			if (fadeOutTime <= 0.0f) {
				Destroy (gameObject);
			} else if (fadeOutTime < 1.0f) {
				// The shield shows steadily for the first second. In the last second the threshold
				// 1 - 2t rises from -1 to 1, so it shows less and less often.
				SetRender(Mathf.Sin(20.0f/fadeOutTime) > 1.0f-(fadeOutTime*2.0f));
			}
		}
	}

	public void SetRender(bool b)
	{
		Renderer[] r = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer rendr in r)
		{
			rendr.enabled = b;
		}
	}
}
