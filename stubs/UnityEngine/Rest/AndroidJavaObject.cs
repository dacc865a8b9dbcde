// Stand-in for Unity's UnityEngine.AndroidJavaObject: there is no Java VM: calls and field reads are logged and answer default(T), except that a call returning a Java object hands back another stand-in so call chains go on.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		internal string className { get; private set; }

		public void Call(string methodName, params object[] args)
		{
			Answer<object>("Call", methodName);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>("Call", methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Answer<object>("CallStatic", methodName);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Answer<T>("CallStatic", methodName);
		}

		public T Get<T>(string fieldName)
		{
			return Answer<T>("Get", fieldName);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>("GetStatic", fieldName);
		}

		public void Dispose()
		{
			className = null;
		}

		T Answer<T>(string access, string member)
		{
			Debug.Log("AndroidJavaObject: no Java VM; " + className + "." + access + "(" + member + ") answers default " + typeof(T).Name);
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
			{
				return (T)(object)new AndroidJavaObject(className + "." + member);
			}
			return default(T);
		}
	}
}
