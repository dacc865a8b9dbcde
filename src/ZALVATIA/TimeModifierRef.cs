using UnityEngine;

namespace ZALVATIA
{
	// Caches the TimeModifier a behaviour runs on.
	public sealed class TimeModifierRef
	{
		readonly bool addIfMissing;
		TimeModifier timeModifier;

		// addIfMissing: give the owner its own TimeModifier; otherwise use the nearest one above it, or the TimeManager's root one.
		public TimeModifierRef(bool addIfMissing)
		{
			this.addIfMissing = addIfMissing;
		}

		public TimeModifier GetTimeModifierComponent(MonoBehaviour owner)
		{
			if (timeModifier == null)
			{
				if (addIfMissing)
				{
					timeModifier = Helper.GetOrAddComponent<TimeModifier>(owner.gameObject);
				}
				else
				{
					timeModifier = owner.GetComponentInParent<TimeModifier>();
					if (timeModifier == null)
					{
						timeModifier = TimeManager.RootTimeModifier();
					}
				}
			}
			return timeModifier;
		}

		public void Reset()
		{
			timeModifier = null;
		}
	}
}
