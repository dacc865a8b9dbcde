using UnityEngine;

public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Object.FindObjectOfType(typeof(T)) as T;
			}
			return instance;
		}
	}

	// searchScene: also look for an instance whose Awake was hidden by a subclass and that has not been asked for yet.
	public static bool ValidInstance(bool searchScene = true)
	{
		if (instance != null)
		{
			return true;
		}
		return searchScene && Instance != null;
	}

	protected virtual void Awake()
	{
		if (instance == null)
		{
			instance = (T)this;
		}
		else if (instance != this)
		{
			Debug.LogWarning("MonoSingleton<" + typeof(T).Name + "> : second instance on " + name);
		}
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
