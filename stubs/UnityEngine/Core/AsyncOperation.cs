// Stand-in for Unity's UnityEngine.AsyncOperation: a background job a coroutine can wait on until isDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_Progress; }
		}

		public bool allowSceneActivation { get; set; } = true;

		internal void SetDone()
		{
			m_Progress = 1f;
			m_IsDone = true;
		}
	}
}
