using UnityEngine;

// An alert in the level (a shot, a death, a path node): AIAlertManager tells every brain within radius that listens
// for its type. It stays registered for timeOut seconds (-1: until the level exits) and then goes back to its pool.
public class AIAlerter : MonoBehaviour
{
	[System.Flags]
	public enum AlertType
	{
		None = 0,
		ALL = 0xFFFF,
	}

	public AlertType alertType = AlertType.ALL;
	public float radius = -1.0f;
	public float timeOut = -1.0f;
	public int alertLevel;
	public string alertDescription = string.Empty;

	void OnEnable()
	{
		MonoSingleton<AIAlertManager>.Instance.AddAlert(this);
	}

	void OnDisable()
	{
		if (MonoSingleton<AIAlertManager>.ValidInstance())
		{
			MonoSingleton<AIAlertManager>.Instance.RemoveAlert(this);
		}
	}

	void Update()
	{
		if (timeOut < 0.0f)
		{
			return;
		}
		timeOut -= Time.deltaTime;
		if (timeOut <= 0.0f)
		{
			MonoSingleton<AIAlertManager>.Instance.RemoveAlert(this);
			SceneManager.ObjectPools.Destroy(gameObject);
		}
	}
}
