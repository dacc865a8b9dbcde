using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UITests : EngineTest
{
	// A UI root the size of the 1280x720 screen, laid out by its own Update as the game's roots are.
	static UIRoot MakeRoot(Camera camera = null)
	{
		UIRoot root = new GameObject("Root").AddComponent<UIRoot>();
		root.Width = 1280.0f;
		root.Height = 720.0f;
		root.CameraUI = camera;
		return root;
	}

	static T Add<T>(UIElement parent, string name, float width = float.NaN, float height = float.NaN) where T : UIElement
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		T element = go.AddComponent<T>();
		element.Width = width;
		element.Height = height;
		return element;
	}

	static T AddTopLeft<T>(UIElement parent, string name, float width, float height) where T : UIElement
	{
		T element = Add<T>(parent, name, width, height);
		element.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
		element.VerticalAlignment = UIElement.VerticalAlignmentType.Top;
		return element;
	}

	[Fact]
	public void StackPanelStacksChildrenTopToBottomAcrossItsWidth()
	{
		UIRoot root = MakeRoot();
		UIStackPanel stack = AddTopLeft<UIStackPanel>(root, "Stack", 400.0f, 300.0f);
		UIElement first = Add<UIElement>(stack, "First", float.NaN, 50.0f);
		UIElement second = Add<UIElement>(stack, "Second", 120.0f, 30.0f);
		RunFrames(1);

		Assert.Equal(new Rect(0, 0, 400, 50), first.FinalRect);
		Assert.Equal(new Rect(0, 50, 400, 30), second.FinalRect);
		Assert.Equal(400.0f, first.RenderSize.width);
		Assert.Equal(120.0f, second.RenderSize.width);
	}

	[Fact]
	public void GridPlacesChildrenInFixedAutoAndStarCells()
	{
		UIRoot root = MakeRoot();
		UIGrid grid = AddTopLeft<UIGrid>(root, "Grid", 400.0f, 300.0f);
		grid.ColumnDefinitions = new List<UIGridColumn>
		{
			new UIGridColumn { Width = new UIGridLength(100.0f, UIGridUnitType.Pixel) },
			new UIGridColumn { Width = new UIGridLength(0.0f, UIGridUnitType.Auto) },
			new UIGridColumn { Width = new UIGridLength(1.0f, UIGridUnitType.Star) },
			new UIGridColumn { Width = new UIGridLength(2.0f, UIGridUnitType.Star) },
		};
		grid.RowDefinitions = new List<UIGridRow>
		{
			new UIGridRow { Height = new UIGridLength(0.0f, UIGridUnitType.Auto) },
			new UIGridRow { Height = new UIGridLength(1.0f, UIGridUnitType.Star) },
		};
		UIElement label = Add<UIElement>(grid, "Label", float.NaN, 20.0f);
		UIElement icon = Add<UIElement>(grid, "Icon", 60.0f, 40.0f);
		icon.Column = 1;
		UIElement body = Add<UIElement>(grid, "Body");
		body.Row = 1;
		body.Column = 2;
		body.ColumnSpan = 2;
		UIElement side = Add<UIElement>(grid, "Side");
		side.Row = 1;
		side.Column = 3;
		RunFrames(1);

		// Auto column and row take their largest child (60 wide, 40 high); stars share 400-100-60 as 1:2.
		Assert.Equal(new Rect(0, 0, 100, 40), label.FinalRect);
		Assert.Equal(new Rect(100, 0, 60, 40), icon.FinalRect);
		Assert.Equal(new Rect(160, 40, 240, 260), body.FinalRect);
		Assert.Equal(new Rect(240, 40, 160, 260), side.FinalRect);
	}

	[Fact]
	public void GridInUnboundedRoomKeepsStarProportionsAndFitsContent()
	{
		// A horizontal stack gives its children unbounded width: a star unit becomes the largest content per weight.
		UIRoot root = MakeRoot();
		UIStackPanel row = AddTopLeft<UIStackPanel>(root, "Row", 500.0f, 100.0f);
		row.Orientation = UIStackPanel.OrientationType.Horizontal;
		UIGrid grid = Add<UIGrid>(row, "Grid");
		grid.ColumnDefinitions = new List<UIGridColumn>
		{
			new UIGridColumn { Width = new UIGridLength(1.0f, UIGridUnitType.Star) },
			new UIGridColumn { Width = new UIGridLength(2.0f, UIGridUnitType.Star) },
		};
		Add<UIElement>(grid, "Left", 50.0f, 10.0f);
		UIElement right = Add<UIElement>(grid, "Right", 40.0f, 10.0f);
		right.Column = 1;
		UIElement after = Add<UIElement>(row, "After", 30.0f, 10.0f);
		RunFrames(1);

		Assert.Equal(new Rect(0, 0, 150, 100), grid.FinalRect);
		Assert.Equal(new Rect(50, 0, 100, 100), right.FinalRect);
		Assert.Equal(new Rect(150, 0, 30, 100), after.FinalRect);
	}

	[Fact]
	public void BindGroupElementsBindsAScriptsFieldsToNamedChildren()
	{
		UIRoot root = MakeRoot();
		UIButton button = Add<UIButton>(root, "BuyButton", 200.0f, 80.0f);
		UITextBlock label = Add<UITextBlock>(button, "TextBlock");

		// XUIButton binds its [UIField("Button", "TextBlock")] field to the button's child of that name.
		XUIButton xuiButton = new XUIButton(button, control => { });
		xuiButton.SetText("BUY");
		Assert.Equal("BUY", label.Text);
	}

	[Fact]
	public void HUDManagerShowsAndHidesARegisteredElement()
	{
		new GameObject("HUD").AddComponent<HUDManager_Crime>();
		GameObject element = new GameObject("HUD_Pause");
		element.AddComponent<HUD_ElementBase>();
		element.SetActive(false);
		RunFrames(1);
		Assert.Null(HUDManager.GetHUDElementObject("HUD_Pause"));

		element.SetActive(true);
		RunFrames(1);
		Assert.Same(element, HUDManager.GetHUDElementObject("HUD_Pause"));
		Assert.False(HUDManager.isShowing("HUD_Pause"));

		HUDManager.Show("HUD_Pause");
		Assert.True(HUDManager.isShowing("HUD_Pause"));

		HUDManager.Hide("HUD_Pause");
		Assert.False(HUDManager.isShowing("HUD_Pause"));
		Assert.True(element.activeSelf);

		HUDManager.Show("HUD_Pause", true);
		HUDManager.DisableAllHUDs();
		Assert.False(element.activeSelf);
		Assert.False(HUDManager.isShowing("HUD_Pause"));
	}

	[Fact]
	public void ButtonPressedThroughUIManagersControlEventsRaisesItsHandlers()
	{
		Camera camera = new GameObject("UICamera").AddComponent<Camera>();
		UIRoot root = MakeRoot(camera);
		UIButton button = AddTopLeft<UIButton>(root, "OkButton", 200.0f, 100.0f);
		List<string> events = new List<string>();
		button.onClickEvent += control => events.Add("click " + control.State);
		button.onReleaseEvent += control => events.Add("release " + control.State);
		MonoSingletonAuto<UIManager>.Create();
		RunFrames(1);

		// While control events are off, a press on the button reaches nobody.
		UIManager.ProcessControlEvents = false;
		Input.SetMouse(new Vector3(100, 670, 0), true);
		RunFrames(1);
		Input.SetMouse(new Vector3(100, 670, 0), false);
		RunFrames(1);
		Assert.Empty(events);

		UIManager.ProcessControlEvents = true;
		Input.SetMouse(new Vector3(100, 670, 0), true);
		RunFrames(1);
		Assert.Equal(new[] { "click Pressed" }, events);
		Input.SetMouse(new Vector3(100, 670, 0), false);
		RunFrames(1);
		Assert.Equal(new[] { "click Pressed", "release Normal" }, events);

		// a press beside the button is not the button's
		Input.SetMouse(new Vector3(300, 670, 0), true);
		RunFrames(1);
		Input.SetMouse(new Vector3(300, 670, 0), false);
		RunFrames(1);
		Assert.Equal(2, events.Count);
	}

	// A border's material is kept, made again and let go by how it was made: shared in its batching group or its own.
	[Fact]
	public void BorderMaterialFollowsItsImageAndGroupAndIsLetGoAsItWasMade()
	{
		UIStackPanel stack = AddTopLeft<UIStackPanel>(MakeRoot(), "Stack", 100.0f, 200.0f);
		Material image = new Material((Shader)null) { name = "Image", mainTexture = new Texture2D(8, 8) };
		UIBorder first = Add<UIBorder>(stack, "First", 100.0f, 100.0f);
		UIBorder second = Add<UIBorder>(stack, "Second", 100.0f, 100.0f);
		foreach (UIBorder border in new[] { first, second })
		{
			border.Type = UIBorder.BorderType.Material;
			border.ImageMaterial = image;
		}
		RunFrames(1);
		Material shared = first.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.Same(shared, second.GetComponent<MeshRenderer>().sharedMaterial);

		// out of the group: a material of its own, the group's left to the other
		first.BatchingGroup = -1;
		Material own = first.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.NotSame(shared, own);
		first.ImageMaterial = new Material((Shader)null) { name = "Other" };
		RunFrames(1);
		Assert.Equal("Other", first.GetComponent<MeshRenderer>().sharedMaterial.name);
		Assert.True(own == null);
		own = first.GetComponent<MeshRenderer>().sharedMaterial;
		first.BatchingGroup = 0;
		RunFrames(1);
		Assert.True(own == null);
		Assert.True(shared != null);

		// a nine-slice over an override material in a group: the atlas copy and the override copy are both let go
		Material atlasMaterial = new Material((Shader)null) { name = "Atlas" };
		UIAtlas atlas = new UIAtlas();
		typeof(UIAtlas.UILOD).GetField("lodMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(atlas.GetActiveLOD(), atlasMaterial);
		second.AtlasOverrideMaterial = new Material((Shader)null) { name = "Override" };
		second.Atlas = atlas;
		second.Type = UIBorder.BorderType.NineSlice;
		Material overridden = second.GetComponent<MeshRenderer>().sharedMaterial;
		Assert.Equal("Override", overridden.name);
		UnityEngine.Object.Destroy(second.gameObject);
		RunFrames(1);
		Assert.True(overridden == null);
		Assert.Single(Array.FindAll(Resources.FindObjectsOfTypeAll<Material>(), m => m.name == "Atlas"));
	}
}
