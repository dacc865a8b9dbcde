/*
 * Flashes a text prompt across the full screen width using immediate-mode GUI, while the element
 * is enabled, active and showing. Update counts flashTimer down, and the text is drawn only while
 * the timer is above zero. PerformOnGUI must be called from an outside OnGUI pass, and Show
 * restarts the flash cycle.
 */
using UnityEngine;

public sealed class HUD_PromptText : HUD_ElementBase
{
    public string guiPromptText;
	public float flashTimer;

	public GUIStyle guiPromptTextStyle;
	public bool useFlash = true;
	public float flashOn = 0.3f;
	public float flashOff = 0.3f;
    public float promptHeightNormalised = 0.2f;

	protected override void Start() {
		base.Start();
		flashTimer = flashOn;
	}

	//-------------------------------------------------------------------------
	public void OnDestroy() {
	}	

	/// <summary>
	/// Starting at flashOn keeps the prompt visible when flashing is turned off, because Update
	/// then stops changing the timer.
	/// </summary>
	public void ResetFlash(bool Useflash) {
		flashTimer = flashOn;
		useFlash = Useflash;
	}

	void Update() {
		if (useFlash)
		{
			flashTimer -= Time.deltaTime;
		// The timer counts from flashOn down to -flashOff before it resets. With the defaults of
		// 0.3 and 0.3, the prompt shows for 0.3 s and hides for 0.3 s.
		if(flashTimer < -flashOff) {
			flashTimer = flashOn;
		}

	}
	}
	
	//-------------------------------------------------------------------------
	public void PerformOnGUI()
	{
		GUI.depth = 0;
		
		// I foresee this type of check becoming re-usable...?
		if(!enabled || 
		   !gameObject.activeInHierarchy ||
		   !IsShowing) {
			return;
		}
		
		if (guiPromptText != string.Empty && flashTimer > 0)
		{
            int promptWidth = Screen.width;
            int promptHeight = (int)((float)Screen.height * promptHeightNormalised);

            // The rect spans the whole width with x at 0. Its top sits at half its own height: at
            // 1080 px tall the height is 216 and the top is at 108.
            Rect promptRect = new Rect(Screen.width/2 - (promptWidth/2), promptHeight - (promptHeight/2), promptWidth, promptHeight);
            GUI.Label(promptRect, guiPromptText, guiPromptTextStyle);
		}
	}

	//-------------------------------------------------------------------------
	public override void Show(bool bShow = true)
	{
		base.Show( bShow );
		ResetFlash(true);
	}
}
