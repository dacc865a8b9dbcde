/*
 * Shows one cartel's details as a menu mode. ShowWithCartel stores the cartel ID in static state
 * and switches modes, then Begin prepares the scene and starts PopulateAsync with that ID.
 * PopulateAsync fetches the cartel data, then its member list, then the player's own member
 * record, waiting for each reply before filling the view through CartelViewUI. The static
 * OnServerResponse handlers chain the same requests through callbacks and finish by transitioning
 * into this mode.
 */
using UnityEngine;
using System;

public sealed class MenuMode_CartelView : MenuMode
{
	public static readonly string		modeScene = "MenuScene_CartelView";

	public static void ShowWithCartel(MetaID internalID)
	{
		// The ID has to be stored before the transition, because Begin reads showCartelID rather
		// than the transition argument.
		showCartelID = internalID;
		MenuController.TransitionToMode(MenuController.MenuModes.cartelView, internalID);
	}

	private static MetaID			showCartelID = null;
	private CartelViewUI			viewUI = new CartelViewUI();

	#region private functions

	/// <summary>
	/// Each handler in this chain dismisses the wait dialog and passes failures to
	/// ServerErrorHandler. On success it issues the next request, using the ID from the newly
	/// loaded CartelData.
	/// </summary>
	private static void OnServerResponseRequestCartelData(bool errorOccurred)
	{
		if (errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
		else
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(
				MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, OnServerResponseRequestCartelMembers);
		}
	}

	private static void OnServerResponseRequestCartelMembers(bool errorOccurred)
	{
		if (errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
		else
		{
			// The player's own member record is fetched only when they belong to a cartel;
			// otherwise the chain ends here.
			if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(OnServerResponseRequestCartelMember);
			}
			else
			{
				UIHelper.DismissServerWaitDialog();
				MenuController.TransitionToMode(MenuController.MenuModes.cartelView,
					MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID);
			}
		}
	}

	private static void OnServerResponseRequestCartelMember(bool errorOccurred)
	{
		if (errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
		else
		{
			MenuController.TransitionToMode(MenuController.MenuModes.cartelView,
				MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID);
			UIHelper.DismissServerWaitDialog();
		}
	}

	private System.Collections.IEnumerator PopulateAsync(MetaID internalID)
	{
		// These flags are shared with the request delegates below and reused for all three
		// requests; responseComplete is reset before each one.
		bool		responseComplete = false;
		bool		responseError = false;

		UIHelper.ShowServerWaitDialog( -1 );

		// request the cartel
		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(internalID,
			delegate(bool error)
			{
				responseComplete = true;
				responseError = error;
			}
		);

		// Checks once per frame until the delegate fires; if no reply arrives, the wait dialog
		// stays up.
		while (!responseComplete)
		{
			yield return null;
		}
		
		if (responseError)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
			yield break;
		}

		// pretty up
		viewUI.PrePopulate(true);

		// request the members
		responseComplete = false;
		// The members request uses the ID from the loaded CartelData rather than internalID.
		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, 
			delegate(bool error)
			{
				responseComplete = true;
				responseError = error;
			}
		);

		while (!responseComplete)
		{
			yield return null;
		}

		if (responseError)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
			yield break;
		}

		// am i in a cartel?
		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
		{
			responseComplete = false;
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(
				delegate(bool error)
				{
					responseComplete = true;
					responseError = error;
				}
			);

			while (!responseComplete)
			{
				yield return null;
			}

			if (responseError)
			{
				UIHelper.DismissServerWaitDialog();
				ServerErrorHandler.ProcessServerError();
				yield break;
			}
		}

		// update UI items
		yield return MonoSingleton<MenuController>.Instance.StartCoroutine(viewUI.Populate_Async());

		// remove modal cover
		UIHelper.DismissServerWaitDialog();
	}

	#endregion

	#region MenuMode overrides

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject 		sceneRoot = MenuController.GetSceneRootNode(modeScene);

		// The view is bound here, and Begin and End only populate and clean up that binding.
		viewUI.Bind(sceneRoot, Helper.FindInChildren<UIButton>(sceneRoot, "Button: Action"));
	}

	public override void Begin( MenuController menuController, int prevMode )
	{
		base.Begin( menuController, prevMode );

		RegisterEventListeners();
		InitMenuScene( menuController );
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton( null );
		ModalBottomStripDialog.Disable();
		MenuController.EnableSkyboxCamera(true);

		// A preliminary state is drawn before any data arrives; PopulateAsync calls
		// PrePopulate(true) once the cartel data has loaded.
		viewUI.PrePopulate(false);
		MenuController.ForceUIRootUpdate(modeScene);

		MonoSingleton<MenuController>.Instance.StartCoroutine( PopulateAsync( showCartelID ) );
	}

	public override void Update( MenuController menuController )
	{
		base.Update( menuController );
		viewUI.Update();
	}

	public override void End( MenuController menuController, int nextMode )
	{
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.Enable();

		// Only the view's content is released here; Shutdown tears down the view itself before the
		// base class shuts down.
		viewUI.CleanUp();

		RemoveButtonHandlers();
		RemoveEventListeners();
	}

	public override void Shutdown( MenuController menuController )
	{
		viewUI.Shutdown();
		base.Shutdown( menuController );
	}
	#endregion

	void AddButtonHandlers()
	{
	}

	void RemoveButtonHandlers()
	{
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	void InitMenuScene(MenuController menuController)
	{
		// All cameras are disabled first, so that only this scene's camera renders and the UI root
		// then uses it.
		MenuController.DisableAllCameras();

		// show menu camera
		Camera		sceneCamera = MenuController.GetSceneCamera(modeScene);
		sceneCamera.GetComponent<Camera>().enabled = true;

		// UIRoot's camera to menu camera
		MenuController.SetUIRootCamera(modeScene);
	}

	void RegisterEventListeners()
	{
	}

	void RemoveEventListeners()
	{
	}
	
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
}
