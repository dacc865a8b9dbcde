// Stand-in for Unity's UnityEngine.AndroidJavaClass: a Java class handle for static calls; see AndroidJavaObject (no Java VM).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
