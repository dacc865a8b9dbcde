using System;
using System.Collections;
using UnityEngine;
using Xunit;

public class FrontEndTests : EngineTest
{
	// The front end as GameFlowController brings it up: its scene group object carrying the menu's
	// controllers. The blank scenes stop MenuMode_Boot's loading; the screens are reached directly.
	static MenuController FrontEnd()
	{
		EngineLoop.Reset();
		Core.Init();
		new GameObject("FrontEnd", typeof(SceneGroup), typeof(MenuControllerScenes), typeof(MenuControllerAssets), typeof(MenuController));
		RunFrames(2);
		Assert.Equal(MenuController.MenuModes.boot, MenuController.GetMode());
		return MonoSingleton<MenuController>.Instance;
	}

	// As a screen's button handler: an exception from the blank scene is logged, the frame goes on.
	static void Press(MenuController menu, Action handler)
	{
		menu.StartCoroutine(Handler(handler));
		RunFrames(1);
	}

	static IEnumerator Handler(Action handler)
	{
		handler();
		yield break;
	}

	[Fact]
	public void MenuControllerReachesEveryScreenItRegisters()
	{
		int registered = 0;
		foreach (MenuController.MenuModes mode in Enum.GetValues(typeof(MenuController.MenuModes)))
		{
			MenuController menu = FrontEnd();
			if (menu.RawLogicMode(mode) == null)
				continue;
			registered++;
			Press(menu, () => MenuController.SetMode(MenuController.MenuModes.noMode));
			Press(menu, () => MenuController.TransitionToMode(mode));
			Assert.Equal(mode, MenuController.GetMode());
		}
		Assert.Equal(41, registered);
	}

	[Fact]
	public void TransitionToPreviousModeWalksBackThroughTheModeStack()
	{
		MenuController menu = FrontEnd();
		Press(menu, () => MenuController.SetMode(MenuController.MenuModes.noMode));
		Press(menu, () => MenuController.TransitionToMode(MenuController.MenuModes.language));
		Press(menu, () => MenuController.TransitionToMode(MenuController.MenuModes.legal));
		Assert.Equal(MenuController.MenuModes.language, MenuController.GetPreviousMode());

		Press(menu, MenuController.TransitionToPreviousMode);
		Assert.Equal(MenuController.MenuModes.language, MenuController.GetMode());
		Assert.False(MenuController.GetHasPreviousMode(MenuController.MenuModes.legal));

		// the bottom of the stack goes back to the main menu, which clears it
		Press(menu, MenuController.TransitionToPreviousMode);
		Assert.Equal(MenuController.MenuModes.mainMenu, MenuController.GetMode());
		Assert.False(MenuController.GetHasPreviousMode(MenuController.MenuModes.language));
	}
}
