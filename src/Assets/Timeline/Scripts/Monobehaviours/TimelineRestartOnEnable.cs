/*
 * Rewinds the TimelineController on the same object to time zero each time this component is
 * enabled. Awake caches the controller before the first OnEnable runs.
 */
using UnityEngine;
using ZALVATIA;

public class TimelineRestartOnEnable : MonoBehaviour
{
    TimelineController controller;

	void Awake()
	{
		controller = GetComponent<TimelineController> ();
	}
	
	void OnEnable ()
	{
		if ( controller != null )
		{
			controller.Time = 0f;
		}
	}

    void OnDestroy()
    {
        controller = null;
    }
}
