using UnityEngine;

// Attach this to a GUIText to make a frames/second indicator.
// 
// It calculates frames/second over each updateInterval,
// so the display does not keep changing wildly.
//
// It is also fairly accurate at very low FPS counts (<10).
// We do this not by simply counting frames per interval, but
// by accumulating FPS for each frame. This way we end up with
// correct overall FPS even if the interval renders something like
// 5.5 frames.

[AddComponentMenu("Utilities/HUDFPS")]
public sealed class HUDFPS : MonoBehaviour
{
	public float updateInterval = 0.5F;
 
	float accum = 0.0f; // FPS accumulated over the interval
	int frames = 0; // Frames drawn over the interval
	float timeleft; // Left time for current interval
 
	public HUDFPS() : base() { }
 
	// Use this for initialization
	void Start()
	{
		// Without a GUIText the component disables itself, so Update never touches the missing
		// text.
		if (!GetComponent<GUIText>())
		{
			enabled = false;
			return;
		}
		timeleft = updateInterval;
	}
 
	// Update is called once per frame
	void Update()
	{
		timeleft -= Time.deltaTime;
		// Adds this frame's rate scaled by timeScale: deltaTime 0.02 adds 50, or 25 at timeScale
		// 0.5. The value shown is the mean of these.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
 
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			string format = System.String.Format("{0:F2} FPS",fps);
			GUIText text = GetComponent<GUIText>();
			text.text = format;

			if(fps < 30f){
				text.material.color = Color.red;
			}else{
				text.material.color = Color.white;
			}
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
	}
}
