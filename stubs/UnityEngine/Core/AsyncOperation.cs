// Stand-in for Unity's UnityEngine.AsyncOperation: a background job a coroutine can wait on until isDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		internal void SetDone()
		{
			m_IsDone = true;
		}
	}
}
