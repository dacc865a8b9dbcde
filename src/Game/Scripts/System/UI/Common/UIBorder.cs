/*
 * Draws a frame or background behind a single child as a Unity mesh on this GameObject, in one of
 * these styles: a solid colour, a copy of a given material, or a nine-slice sprite from an atlas.
 * Each property setter raises a change notification, and the static constructor maps those
 * notifications to layout, visual or measure invalidation and to rebuilding the material. Measure
 * and arrange reserve border plus padding, adjusted for definition, around the child. BuildMesh
 * creates the mesh and its components on first use, makes sure a material exists, and then copies
 * the vertex lists that UIBorderDrawer fills into the mesh. The material is either shared through
 * UIMaterialManager, when ShouldBatch is true for the batching group, or a private copy that this
 * class destroys itself.
 */
using System.Collections.Generic;

using UnityEngine;

using ZALVATIA;
using System;

/// <summary>
/// Sealed decorator whose only drawn output is the mesh on its own GameObject; the child is placed
/// inside border plus padding.
/// </summary>
public sealed class UIBorder : UIDecorator, IAtlas
{
	/// <summary>
	/// In BuildMesh, None removes the mesh components. Solid picks a shader by alpha, Material
	/// copies imageMaterial, and NineSlice uses the atlas's active material and the named sprite.
	/// </summary>
	public enum BorderType
	{
		None = 0,
		Solid = 1,
		Material = 2,
		NineSlice = 3
	}

	[SerializeField]
	protected BorderType type = BorderType.Solid;

	[SerializeField]
	protected bool fill = false;

	[SerializeField]
	protected Color colour = Color.white;

	[SerializeField]
	protected UIAtlas atlas = null;

	[SerializeField]
	protected string atlasSprite = string.Empty;

	[SerializeField]
	protected Material atlasOverrideMaterial = null;

	[SerializeField]
	protected Material imageMaterial = null;

	/// <summary>
	/// When true, Awake and the setter copy the sprite's pixel border, scaled for definition, into
	/// the decorator's border.
	/// </summary>
	[SerializeField]
	protected bool setBorderFromSprite = false;

	/// <summary>
	/// Created on the first BuildMesh call and dropped in OnDestroy and ReleaseAtlasReferences.
	/// </summary>
	private UIBorderDrawer borderDrawer;

	private Mesh mesh;

	private Material material;

	/// <summary>
	/// True means the material came from UIMaterialManager and must be released through it. False
	/// means it is a private instance that is destroyed directly.
	/// </summary>
	private bool materialShared;

	private MeshFilter meshFilter;

	private MeshRenderer meshRenderer;

	[SerializeField]
	protected bool generateUV2 = false;

	[SerializeField]
	protected bool castShadows = false;

	[SerializeField]
	protected bool receiveShadows = false;

	/// <summary>
	/// Passed to UIMaterialManager.ShouldBatch to choose between a shared material and a private
	/// copy.
	/// </summary>
	[SerializeField]
	protected int batchingGroup = 0;

	/// <summary>
	/// Queue of float values set while no material exists. SetMaterialValues applies and clears it
	/// at the end of CreateMaterial.
	/// </summary>
	private Dictionary<string, float> materialFloatValues = new Dictionary<string, float>();

	/// <summary>
	/// Registers handlers once for the type, keyed by property name. Properties that can change the
	/// sprite border (atlas, sprite, materials, SetBorderFromSprite) also invalidate Measure.
	/// Colour and Fill only need layout and visual.
	/// </summary>
	static UIBorder()
	{
		new PropertyChangedSubscriber<UIBorder>("Type").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual);
		});
		new PropertyChangedSubscriber<UIBorder>("Fill").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual);
		});
		new PropertyChangedSubscriber<UIBorder>("Colour").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual);
		});
		new PropertyChangedSubscriber<UIBorder>("GenerateUV2").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual);
		});
		new PropertyChangedSubscriber<UIBorder>("Atlas").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual | InvalidateFlags.Measure);
		});
		new PropertyChangedSubscriber<UIBorder>("AtlasSprite").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual | InvalidateFlags.Measure);
		});
		new PropertyChangedSubscriber<UIBorder>("AtlasOverrideMaterial").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual | InvalidateFlags.Measure);
		});
		new PropertyChangedSubscriber<UIBorder>("ImageMaterial").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual | InvalidateFlags.Measure);
		});
		new PropertyChangedSubscriber<UIBorder>("SetBorderFromSprite").Do(delegate(UIBorder x)
		{
			x.Invalidate(InvalidateFlags.Layout | InvalidateFlags.Visual | InvalidateFlags.Measure);
		});
		// Second handlers for the same names rebuild the material. Fill and GenerateUV2 are left
		// out because they change only geometry, and BatchingGroup gets only this handler.
		new PropertyChangedSubscriber<UIBorder>("Type").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		new PropertyChangedSubscriber<UIBorder>("Colour").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		new PropertyChangedSubscriber<UIBorder>("Atlas").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		new PropertyChangedSubscriber<UIBorder>("AtlasSprite").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		new PropertyChangedSubscriber<UIBorder>("AtlasOverrideMaterial").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		new PropertyChangedSubscriber<UIBorder>("ImageMaterial").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		new PropertyChangedSubscriber<UIBorder>("BatchingGroup").Do(delegate(UIBorder x)
		{
			x.CreateMaterial();
		});
		// Shadow flags go to the shadow-changed handlers, because the renderer reads them only
		// when it is first created in BuildMesh.
		new PropertyChangedSubscriber<UIBorder>("CastShadows").Do(delegate(UIBorder x)
		{
			x.OnCastShadowsChanged(x.CastShadows);
		});
		new PropertyChangedSubscriber<UIBorder>("ReceiveShadows").Do(delegate(UIBorder x)
		{
			x.OnReceiveShadowsChanged(x.ReceiveShadows);
		});
	}

	public BorderType Type
	{
		get
		{
			return type;
		}
		set
		{
			// Every setter compares first, so notifications and their invalidation or material
			// rebuild run only on a real change.
			if (type != value)
			{
				type = value;
				NotifyPropertyChanged("Type");
			}
		}
	}

	public bool Fill
	{
		get
		{
			return fill;
		}
		set
		{
			if (fill != value)
			{
				fill = value;
				NotifyPropertyChanged("Fill");
			}
		}
	}

	public Color Colour
	{
		get
		{
			return colour;
		}
		set
		{
			if (colour != value)
			{
				colour = value;
				NotifyPropertyChanged("Colour");
			}
		}
	}

	public UIAtlas Atlas
	{
		get
		{
			return atlas;
		}
		set
		{
			if (atlas != value)
			{
				atlas = value;
				NotifyPropertyChanged("Atlas");
			}
		}
	}

	public string AtlasSprite
	{
		get
		{
			return atlasSprite;
		}
		set
		{
			if (atlasSprite != value)
			{
				atlasSprite = value;
				NotifyPropertyChanged("AtlasSprite");
			}
		}
	}

	public Material AtlasOverrideMaterial
	{
		get
		{
			return atlasOverrideMaterial;
		}
		set
		{
			if (atlasOverrideMaterial != value)
			{
				atlasOverrideMaterial = value;
				NotifyPropertyChanged("AtlasOverrideMaterial");
			}
		}
	}

	public Material ImageMaterial
	{
		get
		{
			return imageMaterial;
		}
		set
		{
			if (imageMaterial != value)
			{
				imageMaterial = value;
				NotifyPropertyChanged("ImageMaterial");
			}
		}
	}

	public bool SetBorderFromSprite
	{
		get
		{
			return setBorderFromSprite;
		}
		set
		{
			if (setBorderFromSprite != value)
			{
				setBorderFromSprite = value;
				// Runs before the notification, so the Measure invalidation queued by the handler
				// sees the new border.
				SetBorderFromAtlasSprite();
				NotifyPropertyChanged("SetBorderFromSprite");
			}
		}
	}

	public bool GenerateUV2
	{
		get
		{
			return generateUV2;
		}
		set
		{
			if (generateUV2 != value)
			{
				generateUV2 = value;
				NotifyPropertyChanged("GenerateUV2");
			}
		}
	}

	public bool CastShadows
	{
		get
		{
			return castShadows;
		}
		set
		{
			if (castShadows != value)
			{
				castShadows = value;
				NotifyPropertyChanged("CastShadows");
			}
		}
	}

	public bool ReceiveShadows
	{
		get
		{
			return receiveShadows;
		}
		set
		{
			if (receiveShadows != value)
			{
				receiveShadows = value;
				NotifyPropertyChanged("ReceiveShadows");
			}
		}
	}

	public int BatchingGroup
	{
		get
		{
			return batchingGroup;
		}
		set
		{
			if (batchingGroup != value)
			{
				batchingGroup = value;
				NotifyPropertyChanged("BatchingGroup");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Applies the sprite border once at startup, since the setter is not called for serialized
		// values.
		if (setBorderFromSprite)
		{
			SetBorderFromAtlasSprite();
		}
	}

	protected override void OnDestroy()
	{
		// Shared materials go back to UIMaterialManager only while it still has a valid instance.
		// Private ones are destroyed here.
		if ((bool)mesh)
		{
			UnityEngine.Object.Destroy(mesh);
			mesh = null;
		}
		if ((bool)material)
		{
			if (materialShared)
			{
				if (MonoSingletonAuto<UIMaterialManager>.ValidInstance())
				{
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
				}
			}
			else
			{
				UnityEngine.Object.Destroy(material);
			}
			material = null;
		}
		if (borderDrawer != null)
		{
			borderDrawer.OnDestroy();
			borderDrawer = null;
		}
		imageMaterial = null;
		atlas = null;
		atlasOverrideMaterial = null;
		meshFilter = null;
		meshRenderer = null;
		materialFloatValues = null;
		base.OnDestroy();
	}

	/// <summary>
	/// Tints at half the colour, for example white (1,1,1,1) becomes (0.5,0.5,0.5,0.5) in
	/// "_TintColor".
	/// </summary>
	protected void SetMaterialColour()
	{
		if ((bool)material)
		{
			material.SetColor("_TintColor", colour * 0.5f);
		}
	}

	/// <summary>
	/// Flushes values queued before the material existed, then clears them so later rebuilds don't
	/// apply stale values again.
	/// </summary>
	protected void SetMaterialValues()
	{
		if ((bool)material)
		{
			foreach (KeyValuePair<string, float> materialFloatValue in materialFloatValues)
			{
				material.SetFloat(materialFloatValue.Key, materialFloatValue.Value);
			}
			materialFloatValues.Clear();
		}
	}

	/// <summary>
	/// Returns true when applied now. It returns false when the value was queued, to be applied
	/// once CreateMaterial runs.
	/// </summary>
	public bool SetMaterialPressed(bool pressed)
	{
		if ((bool)material)
		{
			material.SetFloat("_Pressed", pressed ? 1 : 0);
			return true;
		}
		materialFloatValues["_Pressed"] = ((!pressed) ? 0f : 1f);
		return false;
	}

	/// <summary>
	/// Unlike the float setters, nothing is queued here. A false result means the scale was not
	/// applied at all.
	/// </summary>
	public bool SetMaterialScale(Vector2 scale)
	{
		if ((bool)material)
		{
			material.mainTextureScale = scale;
			return true;
		}
		return false;
	}

	public bool SetMaterialValue(string name, float value)
	{
		if ((bool)material)
		{
			material.SetFloat(name, value);
			return true;
		}
		materialFloatValues[name] = value;
		return false;
	}

	/// <summary>
	/// The colour is not queued either, and the next CreateMaterial overwrites only "_TintColor".
	/// </summary>
	public bool SetMaterialColour(string name, Color colour)
	{
		if ((bool)material)
		{
			material.SetColor(name, colour);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only NineSlice reacts. Each pixel edge is divided by UIManager.DefinitionScalar and
	/// truncated, for example 25 px with a scalar of 1.5 gives 16. Measure is invalidated even when
	/// the atlas is null or the sprite has no UVs.
	/// </summary>
	public void SetBorderFromAtlasSprite()
	{
		if (type == BorderType.NineSlice)
		{
			if (atlas != null)
			{
				UIAtlas.SpriteInfo spriteInfo = atlas.GetNamedSpriteInfo(atlasSprite);
				UIAtlas.SpriteUVs spriteUVs = atlas.GetNamedSpriteUVs(atlasSprite);
				if (spriteUVs != null)
				{
					RectOffset borderSizeInPixels = atlas.GetBorderSizeInPixels(spriteInfo, spriteUVs);
					borderSizeInPixels.left = (int)((float)borderSizeInPixels.left / UIManager.DefinitionScalar);
					borderSizeInPixels.right = (int)((float)borderSizeInPixels.right / UIManager.DefinitionScalar);
					borderSizeInPixels.top = (int)((float)borderSizeInPixels.top / UIManager.DefinitionScalar);
					borderSizeInPixels.bottom = (int)((float)borderSizeInPixels.bottom / UIManager.DefinitionScalar);
					base.border.left = borderSizeInPixels.left;
					base.border.right = borderSizeInPixels.right;
					base.border.top = borderSizeInPixels.top;
					base.border.bottom = borderSizeInPixels.bottom;
				}
			}
			Invalidate(InvalidateFlags.Measure);
		}
	}

	/// <summary>
	/// Border and padding sizes are added into one total. The child is measured in the constraint
	/// minus that total, clamped at zero, and the total is added back. For example, a 200x100
	/// constraint with a 20x10 total gives the child 180x90, and a 50x30 child yields 70x40. With
	/// no child, only the total is desired.
	/// </summary>
	protected override Size MeasureOverride(Size constraintSize)
	{
		Size size = UIUtility.AdjustForDefinition(RectOffsetToSize(base.border));
		Size size2 = UIUtility.AdjustForDefinition(RectOffsetToSize(base.padding));
		Size desiredSize = default(Size);
		Size size3 = new Size(size.width + size2.width, size.height + size2.height);
		if ((bool)child)
		{
			Size constraintSize2 = new Size(Mathf.Max(0f, constraintSize.width - size3.width), Mathf.Max(0f, constraintSize.height - size3.height));
			child.Measure(constraintSize2);
			desiredSize.width = child.DesiredSize.width + size3.width;
			desiredSize.height = child.DesiredSize.height + size3.height;
		}
		else
		{
			desiredSize = size3;
		}
		return desiredSize;
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		// The frame starts at the local origin; the border and then the padding are cut away
		// before the child is placed. The full finalSize is returned.
		Rect frame = new Rect(0f, 0f, finalSize.width, finalSize.height);
		Rect rect = DeflateRect(frame, UIUtility.AdjustForDefinition(base.border));
		if ((bool)child)
		{
			Rect rectangle = DeflateRect(rect, UIUtility.AdjustForDefinition(base.padding));
			child.Arrange(rectangle);
		}
		return finalSize;
	}

	/// <summary>
	/// Moves the origin by left and top and shrinks the size by both edges. For example, width 100
	/// with left 10 and right 15 gives x+10 and width 75. When the edges exceed the size, the size
	/// clamps to 0 but the origin still moves.
	/// </summary>
	private static Rect DeflateRect(Rect rt, RectOffset thick)
	{
		return new Rect(rt.xMin + (float)thick.left, rt.yMin + (float)thick.top, Mathf.Max(0f, rt.width - (float)thick.left - (float)thick.right), Mathf.Max(0f, rt.height - (float)thick.top - (float)thick.bottom));
	}

	private void CreateMaterial()
	{
		// The flag stays true unless an existing private, unbatched material already matches the
		// current settings and can be kept.
		bool flag = true;
		if ((bool)material)
		{
			switch (type)
			{
			case BorderType.Solid:
				if (!materialShared && !UIMaterialManager.ShouldBatch(batchingGroup))
				{
					// Only alpha exactly 1 matches DiffuseSolid, so a change from 1 to 0.9 forces
					// a new TransparentSolid material.
					bool flag2 = colour.a == 1f;
					if (flag2)
					{
						if (material.shader.name == "ZALVATIA/GUI/DiffuseSolid")
						{
							flag = false;
						}
					}
					else if (material.shader.name == "ZALVATIA/GUI/TransparentSolid")
					{
						flag = false;
					}
				}
				break;
			case BorderType.NineSlice:
				if (!materialShared && !UIMaterialManager.ShouldBatch(batchingGroup))
				{
					if ((bool)atlas)
					{
						Material activeMaterial = atlas.GetActiveMaterial(true);
						// Kept only when the names match the atlas's active material; a different
						// atlas texture forces a rebuild.
						if ((bool)activeMaterial && material.name == activeMaterial.name)
						{
							flag = false;
						}
					}
				}
				break;
			case BorderType.Material:
				if (!materialShared && !UIMaterialManager.ShouldBatch(batchingGroup) && (bool)imageMaterial && material.name == imageMaterial.name)
				{
					flag = false;
				}
				break;
			}
			// The old material is released the same way it was obtained. DestroyImmediate is used
			// outside play mode, where deferred Destroy is not allowed.
			if (flag)
			{
				if (materialShared)
				{
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
				}
				else if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(material);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(material);
				}
				material = null;
			}
		}
		if (flag)
		{
			// Decided before creation, but the atlas-override branch below sets it back to false
			// because its result is always a private copy.
			materialShared = UIMaterialManager.ShouldBatch(batchingGroup);
			switch (type)
			{
			case BorderType.Solid:
			{
				Shader shader = ((colour.a != 1f) ? Shader.Find("ZALVATIA/GUI/TransparentSolid") : Shader.Find("ZALVATIA/GUI/DiffuseSolid"));
				if ((bool)shader)
				{
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						material = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(shader, batchingGroup, colour);
					}
					else
					{
						material = new Material(shader);
					}
				}
				break;
			}
			case BorderType.NineSlice:
				if ((bool)atlas)
				{
					Material activeMaterial2 = atlas.GetActiveMaterial(true);
					if ((bool)activeMaterial2)
					{
						if (UIMaterialManager.ShouldBatch(batchingGroup))
						{
							material = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(activeMaterial2, batchingGroup, colour);
						}
						else
						{
							material = new Material(activeMaterial2);
						}
						// The atlas material is used only for its main texture. It is released,
						// and a private copy of the override material gets that texture.
						if ((bool)material && atlasOverrideMaterial != null)
						{
							if (UIMaterialManager.ShouldBatch(batchingGroup))
							{
								MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
							}
							else
							{
								UnityEngine.Object.Destroy(material);
							}
							Texture mainTexture = material.mainTexture;
							material = new Material(atlasOverrideMaterial);
							material.mainTexture = mainTexture;
							materialShared = false;
						}
					}
				}
				break;
			case BorderType.Material:
				if ((bool)imageMaterial)
				{
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						material = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(imageMaterial, batchingGroup, colour);
					}
					else
					{
						material = new Material(imageMaterial);
					}
				}
				break;
			}
			// Points the renderer at the new material immediately, so it does not wait for the
			// next mesh build.
			if ((bool)meshRenderer)
			{
				meshRenderer.sharedMaterial = material;
			}
		}
		// Colour and queued values are applied on every call, including when the existing material
		// was kept.
		SetMaterialColour();
		SetMaterialValues();
	}

	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		if (borderDrawer == null)
		{
			borderDrawer = new UIBorderDrawer();
		}
		// Hidden or None borders remove the filter, renderer and mesh so nothing is drawn. A later
		// build recreates them because the mesh field is null.
		if (type == BorderType.None || !GetIsVisibleInHierarchy())
		{
			if ((bool)meshFilter)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(meshFilter);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(meshFilter);
				}
				meshFilter = null;
			}
			if ((bool)meshRenderer)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(meshRenderer);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(meshRenderer);
				}
				meshRenderer = null;
			}
			if ((bool)mesh)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(mesh);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(mesh);
				}
				mesh = null;
			}
			return;
		}
		// The mesh and components are created only once per lifetime of the mesh, reusing any
		// MeshFilter or MeshRenderer already on the object. The shadow flags are copied at that
		// point.
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.MarkDynamic();
			meshFilter = base.gameObject.GetComponent<MeshFilter>();
			if (!meshFilter)
			{
				meshFilter = base.gameObject.AddComponent<MeshFilter>();
			}
			meshRenderer = base.gameObject.GetComponent<MeshRenderer>();
			if (!meshRenderer)
			{
				meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
			}
			if ((bool)meshRenderer)
			{
				meshRenderer.castShadows = castShadows;
				meshRenderer.receiveShadows = receiveShadows;
			}
		}
		// The outer rect is shifted by the pivot. For example, pivot (0.5,0.5) and a 200x100 size
		// give a rect starting at (-100,-50).
		float x = (0f - base.RenderTransform.pivot.x) * base.RenderSize.width;
		float y = (0f - base.RenderTransform.pivot.y) * base.RenderSize.height;
		float width = base.RenderSize.width;
		float height = base.RenderSize.height;
		UIBorderDrawer.DataIN input = new UIBorderDrawer.DataIN();
		UIBorderDrawer.DataOUT output = new UIBorderDrawer.DataOUT();
		input.atlas = atlas;
		input.atlasSprite = atlasSprite;
		input.border = UIUtility.AdjustForDefinition(base.border);
		input.colour = colour;
		input.fill = fill;
		input.generateUV2 = generateUV2;
		// Makes sure a material exists before handing it to the drawer, which may need it, for
		// example on the first build after a release.
		if (material == null)
		{
			CreateMaterial();
		}
		input.material = material;
		input.outer = new Rect(x, y, width, height);
		input.type = type;
		borderDrawer.BuildMesh(this, clipStatus, input, ref output);
		// When the drawer returns no vertices, the mesh stays cleared and the renderer keeps its
		// previous material.
		mesh.Clear();
		if (output.meshVertices.Count > 0)
		{
			mesh.vertices = output.meshVertices.ToArray();
			mesh.colors = output.meshColours.ToArray();
			mesh.uv = output.meshUVs.ToArray();
			mesh.triangles = output.meshTriangles.ToArray();
			if (input.generateUV2)
			{
				mesh.uv2 = output.meshUV2s.ToArray();
			}
			meshRenderer.sharedMaterial = material;
		}
		meshFilter.mesh = mesh;
	}

	public void ReleaseAtlasReferences()
	{
		// Only nine-slice borders hold atlas-derived data. The mesh, material, components and
		// drawer are dropped, and the next BuildMesh rebuilds them.
		if (Type == BorderType.NineSlice)
		{
			if ((bool)mesh)
			{
				UnityEngine.Object.Destroy(mesh);
				mesh = null;
			}
			if ((bool)material)
			{
				if (materialShared)
				{
					if (MonoSingletonAuto<UIMaterialManager>.ValidInstance())
					{
						MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
					}
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(material);
				}
				material = null;
			}
			if ((bool)meshFilter)
			{
				UnityEngine.Object.Destroy(meshFilter);
				meshFilter = null;
			}
			if ((bool)meshRenderer)
			{
				UnityEngine.Object.Destroy(meshRenderer);
				meshRenderer = null;
			}
			if (borderDrawer != null)
			{
				borderDrawer = null;
			}
			// Looks the components up again on the GameObject and destroys whatever GetComponent
			// still returns.
			if ((bool)GetComponent<MeshFilter>())
			{
				UnityEngine.Object.Destroy(GetComponent<MeshFilter>());
			}
			if ((bool)GetComponent<MeshRenderer>())
			{
				UnityEngine.Object.Destroy(GetComponent<MeshRenderer>());
			}
		}
	}
}
