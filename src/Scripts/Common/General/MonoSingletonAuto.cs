using UnityEngine;

public abstract class MonoSingletonAuto<T> : MonoBehaviour where T : MonoSingletonAuto<T>
{
	static T instance;
	static bool creating;

	protected MonoSingletonAuto()
	{
		// Register while Create() adds the component, so that Awake and OnCreate already see Instance.
		if (creating && instance == null)
		{
			instance = (T)this;
		}
	}

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				Create();
			}
			return instance;
		}
	}

	public static bool ValidInstance()
	{
		return instance != null;
	}

	public static void Create()
	{
		if (instance != null)
		{
			return;
		}

		instance = Object.FindObjectOfType(typeof(T)) as T;
		if (instance != null)
		{
			return;
		}

		GameObject go = new GameObject(typeof(T).Name);
		GameObject root = ZALVATIA.SingletonGlobals.Root;
		if (root != null)
		{
			go.transform.parent = root.transform;
		}
		else
		{
			Object.DontDestroyOnLoad(go);
		}

		creating = true;
		try
		{
			T component = go.AddComponent<T>();
			if (instance == null)
			{
				instance = component;
			}
		}
		finally
		{
			creating = false;
		}

		instance.OnCreate();
	}

	public virtual void OnCreate()
	{
	}

	public virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
