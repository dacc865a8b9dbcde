// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled or disabled (OnEnable/OnDisable follow).
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				MonoBehaviour script = this as MonoBehaviour;
				if (script != null && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy)
				{
					if (value)
					{
						Lifecycle.Enable(script);
					}
					else
					{
						Lifecycle.Disable(script);
					}
				}
			}
		}
	}
}
