using UnityEngine;


/// <summary>
/// Single pause button; releasing it pauses the level.
/// </summary>
public sealed class HUD_3DPauseButton : HUD_ElementBase
{

	//INITIALISATION

	void Awake()
	{
	}

	//INITs

	protected override void Start()
	{
		InitButtons();
	}

	//UPDATE

	void Update()
	{
	}

	//PUBLIC

	public override void Show(bool show)
	{
		base.Show(show);
	}


	//PRIVATE

	void InitButtons()
	{
		//find buttons
		HUD_3DPressHandling buttonPause = gameObject.GetComponentInChildren<HUD_3DPressHandling>();
	
		//start only should add listeners
		buttonPause.ResetAllEvents();
		// Events are cleared first so this listener is the only one.
		buttonPause.onReleaseEvent += OnReleasePause;
	}

	void OnReleasePause(HUD_3DPressHandling hudPress)
	{
		LevelController.PauseGame();
	}
}
