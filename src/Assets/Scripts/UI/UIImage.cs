/*
 * Draws one textured quad for the UI: either a named sprite cut from an atlas texture or the whole
 * main texture of a material. Property setters raise change notifications, and the static
 * constructor maps each property name to the invalidation flags the layout system needs (size,
 * arrange, mesh) or to a shadow handler. Measure and arrange both take the texture's natural pixel
 * size and scale it by the stretch rules. BuildMesh creates the MeshFilter and MeshRenderer when
 * first needed, picks UVs and a source material, then builds either a clipped polygon through
 * UIClipper or a plain four-vertex quad, optionally trimmed by the fill settings. The renderer's
 * material is either retained from UIMaterialManager when the batching group batches, or a private
 * copy owned by this element; releaseMaterial defers handing back a retained material until the
 * next BuildMesh.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using ZALVATIA;

/// <summary>
/// ReleaseAtlasReferences, from IAtlas, tears down the mesh, material and renderer components.
/// BuildMesh recreates them through its null checks.
/// </summary>
public sealed class UIImage : UIElement, IAtlas
{
	/// <summary>
	/// Atlas draws the sub-rectangle that the atlas reports for atlasSprite. Material draws
	/// imageMaterial's full main texture with UVs 0 to 1.
	/// </summary>
	public enum ImageType
	{
		Atlas,
		Material
	}

    // Serialized
    [SerializeField] protected ImageType type;      

	/// <summary>
	/// Read only in Atlas mode. The sprite is looked up by name on every measure and every build,
	/// so an unknown name gives a zero size and no material.
	/// </summary>
	[SerializeField] protected UIAtlas atlas = null;
	[SerializeField] protected string atlasSprite = string.Empty;

	/// <summary>
	/// In Material mode this is the drawn material. In Atlas mode, if it is set, a copy of it
	/// receives the atlas texture and acts as the shader for the sprite.
	/// </summary>
	[SerializeField] protected Material imageMaterial = null;
    /// <summary>
    /// Public field: assigning it directly skips FillType's NotifyPropertyChanged, so no mesh
    /// invalidation is raised.
    /// </summary>
    [SerializeField] public FillDirectionType fillType = FillDirectionType.Normal;   
   
    [SerializeField] protected UIContent.Stretch stretch = UIContent.Stretch.Uniform;
    [SerializeField] protected UIContent.StretchDirection stretchDirection = UIContent.StretchDirection.Both;
    [SerializeField] protected Color tintColour = Color.white;
	/// <summary>
	/// Public field like fillType. Values outside 0 to 1 are only clamped when the fill is applied.
	/// </summary>
	[SerializeField] public float fillAmount = 1f; 
	[SerializeField] protected bool castShadows = false;
	[SerializeField] protected bool receiveShadows = false;
	/// <summary>
	/// Passed to UIMaterialManager.ShouldBatch to choose between a manager-retained shared material
	/// and a private copy. BuildMesh overwrites it with -1 in the atlas-plus-imageMaterial case.
	/// </summary>
	[SerializeField] protected int batchingGroup;

	// Dynamics
	private Mesh mesh = null;
	/// <summary>
	/// Cached component references. They are filled from the GameObject or added in BuildMesh, and
	/// nulled by ReleaseAtlasReferences.
	/// </summary>
	private MeshFilter meshFilter = null;
	private MeshRenderer meshRenderer = null;
	/// <summary>
	/// The material actually assigned to the renderer. A retained one must go back through
	/// ReleaseSharedMaterial; a private copy must be destroyed instead.
	/// </summary>
	private Material material = null;
	/// <summary>
	/// Set by setters when the group batches. BuildMesh then releases the retained material and
	/// retains a new one, so new atlas, tint or group values take effect.
	/// </summary>
	private bool releaseMaterial = false;

	// Used when building the mesh
	private Vector3[] meshVertices = new Vector3[4];
	/// <summary>
	/// Two triangles over the vertex order top-left, top-right, bottom-left, bottom-right. The
	/// array is static and shared by all instances; the fill methods clone it before altering it.
	/// </summary>
	private static int[] meshTriangles = new int[] { 0, 1, 2, 3, 2, 1 };

	/// <summary>
	/// Registers one subscriber per property name. No subscriber is registered for "BatchingGroup",
	/// so changing that property raises no invalidation from here.
	/// </summary>
	static UIImage()
	{
		// A type change alters both natural size and mesh.
		new PropertyChangedSubscriber<UIImage>("Type").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Mesh);
		});

		new PropertyChangedSubscriber<UIImage>("Atlas").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Mesh | InvalidateFlags.Arrange);
		});
		new PropertyChangedSubscriber<UIImage>("AtlasSprite").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Mesh | InvalidateFlags.Arrange);
		});

		new PropertyChangedSubscriber<UIImage>("Stretch").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Arrange);
		});
		new PropertyChangedSubscriber<UIImage>("StretchDirection").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Arrange);
		});
		new PropertyChangedSubscriber<UIImage>("ImageMaterial").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Mesh | InvalidateFlags.Arrange);
		});
		new PropertyChangedSubscriber<UIImage>("TintColour").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Size | InvalidateFlags.Mesh);
		});

		// Shadow settings need no relayout or rebuild. The handler receives the property's current
		// value.
		new PropertyChangedSubscriber<UIImage>("CastShadows").Do(x =>
		{
			x.OnCastShadowsChanged(x.CastShadows);
		});
		new PropertyChangedSubscriber<UIImage>("ReceiveShadows").Do(x =>
		{
			x.OnReceiveShadowsChanged(x.ReceiveShadows);
		});
		// Fill changes only touch the mesh, because the measured size ignores fill.
		new PropertyChangedSubscriber<UIImage>("FillType").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Mesh);
		});
		new PropertyChangedSubscriber<UIImage>("FillAmount").Do(x =>
		{
			x.Invalidate(InvalidateFlags.Mesh);
		});
	}

	// Properties
	public ImageType Type { get { return type; } set { if (type != value) { type = value; NotifyPropertyChanged("Type"); } } }
	/// <summary>
	/// When batching, the retained material is marked for release so the next BuildMesh retains one
	/// for the new atlas.
	/// </summary>
	public UIAtlas Atlas { get { return atlas; } set { if (atlas != value) { atlas = value; if (UIMaterialManager.ShouldBatch(batchingGroup)) { releaseMaterial = true; }  NotifyPropertyChanged("Atlas"); } } }
	public string AtlasSprite { get { return atlasSprite; } set { if (atlasSprite != value) { atlasSprite = value; NotifyPropertyChanged("AtlasSprite"); } } }

	/// <summary>
	/// Clearing the material also drops the current material reference, handing it back to the
	/// manager first if it was marked for release. It is detached from the renderer only if it is
	/// the one assigned there. A non-null value just marks for release when batching.
	/// </summary>
	public Material ImageMaterial { get { return imageMaterial; }  set { if (imageMaterial != value) { imageMaterial = value; if (UIMaterialManager.ShouldBatch(batchingGroup)) { releaseMaterial = true; } if (imageMaterial == null) { if (releaseMaterial) { MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true); releaseMaterial = false; } if ((meshRenderer != null) && (meshRenderer.sharedMaterial == material)) { meshRenderer.sharedMaterial = null; }  material = null; } NotifyPropertyChanged("ImageMaterial"); } } }
	public UIContent.Stretch Stretch { get { return stretch; } set { if (stretch != value) { stretch = value; NotifyPropertyChanged("Stretch"); } } }
	public UIContent.StretchDirection StretchDirection { get { return stretchDirection; } set { if (stretchDirection != value) { stretchDirection = value; NotifyPropertyChanged("StretchDirection"); } } }
	/// <summary>
	/// Tint feeds RetainSharedMaterial as tintColour * 0.5, so a batched element marks its shared
	/// material for re-retaining.
	/// </summary>
	public Color TintColour { get { return tintColour; } set { if (tintColour != value) { tintColour = value; if (UIMaterialManager.ShouldBatch(batchingGroup)) { releaseMaterial = true; } NotifyPropertyChanged("TintColour"); } } }
	public FillDirectionType FillType { get { return fillType; } set { if (fillType != value) { fillType = value; NotifyPropertyChanged("FillType"); } }}
	public float FillAmount { get { return fillAmount; } set { if (fillAmount != value) { fillAmount = value; NotifyPropertyChanged("FillAmount"); } }}
	public bool CastShadows { get { return castShadows; } set { if (castShadows != value) { castShadows = value; NotifyPropertyChanged("CastShadows"); } } }
	public bool ReceiveShadows { get { return receiveShadows; } set { if (receiveShadows != value) { receiveShadows = value; NotifyPropertyChanged("ReceiveShadows"); } } }
	/// <summary>
	/// The group is tested after assignment, so only moving into a batched group sets the release
	/// flag.
	/// </summary>
	public int BatchingGroup { get { return batchingGroup; } set { if (batchingGroup != value) { batchingGroup = value; if (UIMaterialManager.ShouldBatch(batchingGroup)) { releaseMaterial = true; }  NotifyPropertyChanged("BatchingGroup"); } } }
	// Methods

	protected override void Awake()
	{
		base.Awake();
   }

	/// <summary>
	/// Destroys the dynamic mesh. The material is returned to the manager only if the current group
	/// batches and a manager instance is still valid; otherwise the private copy is destroyed.
	/// </summary>
	protected override void OnDestroy()
	{
		if (mesh)
		{
			Destroy(mesh);
		}
		if (material)
		{
            if (UIMaterialManager.ShouldBatch(batchingGroup))
            {
                if(MonoSingletonAuto<UIMaterialManager>.ValidInstance())
                {
				    MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
                }
			}
			else
			{
				Destroy(material);
			}
		}
        base.OnDestroy();
	}

	/// <summary>
	/// Measure and arrange share one helper, so the final size is recomputed from the arranged size
	/// with the same stretch rules.
	/// </summary>
	protected override Size MeasureOverride(Size constraintSize)
	{
		return MeasureArrangeHelper(constraintSize);
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		return MeasureArrangeHelper(arrangeSize);
	}

	/// <summary>
	/// Returns a zero Size whenever any lookup fails: no atlas, unknown sprite, no active material
	/// or no texture. Otherwise it takes the natural size and applies UIContent.ComputeScaleFactor.
	/// Example: a sprite 0.25 wide on a 512-pixel texture with ScaleAdjust 1 gives a natural width
	/// of 128 before stretching.
	/// </summary>
	private Size MeasureArrangeHelper(Size inputSize)
	{
		Size requiredSize = new Size();

		// Natural Size
		switch (type)
		{
			case ImageType.Atlas:
				if (atlas != null)
				{
					UIAtlas.SpriteUVs spriteUVs = atlas.GetNamedSpriteUVs(atlasSprite);
					if (spriteUVs != null)
					{
						Material activeMaterial = atlas.GetActiveMaterial(true);
						if (activeMaterial != null)
						{
							Texture2D texture = activeMaterial.mainTexture as Texture2D;
							if (texture != null)
							{
								// Sprite UV width and height are fractions of the texture, hence
								// the multiplication by the texture size in pixels.
								requiredSize.width = spriteUVs.width * texture.width * UIManager.ScaleAdjust;
								requiredSize.height = spriteUVs.height * texture.height * UIManager.ScaleAdjust;

								Size scaleFactor = UIContent.ComputeScaleFactor(inputSize, requiredSize, stretch, stretchDirection);
								return new Size(requiredSize.width * scaleFactor.width, requiredSize.height * scaleFactor.height);
							}
						}
					}
				}
				break;

			case ImageType.Material:
				if (imageMaterial != null)
				{
					// Uses Texture rather than Texture2D, so any texture kind assigned as
					// mainTexture can be measured.
					Texture texture = imageMaterial.mainTexture;
					if (texture != null)
					{
						requiredSize.width = texture.width * UIManager.ScaleAdjust;
						requiredSize.height = texture.height * UIManager.ScaleAdjust;

						Size scaleFactor = UIContent.ComputeScaleFactor(inputSize, requiredSize, stretch, stretchDirection);
						return new Size(requiredSize.width * scaleFactor.width, requiredSize.height * scaleFactor.height);
					}
				}
				break;
		}
		return requiredSize;
	}

	/// <summary>
	/// Sequence: ensure the mesh and components exist, clear the mesh if fully clipped or hidden,
	/// select UVs and a source material, build clipped or unclipped geometry with optional fill,
	/// then resolve the renderer's material.
	/// </summary>
	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		// Build required components if there not there
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.MarkDynamic();
		}
		if (meshFilter == null)
		{
			meshFilter = gameObject.GetComponent<MeshFilter>();
			if (!meshFilter)
			{
				meshFilter = gameObject.AddComponent<MeshFilter>();
			}
		}
		if (meshRenderer == null)
		{
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
			if (!meshRenderer)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
			}
			if (meshRenderer)
			{
				meshRenderer.castShadows = castShadows;
				meshRenderer.receiveShadows = receiveShadows;
			}
		}

		// A fully clipped or hidden element only empties its mesh. The renderer's material is left
		// as it was.
		if ((clipStatus == UIClipper.ClipStatus.Total) || (GetIsVisibleInHierarchy() == false))
		{
			mesh.Clear();
		}
		else
		{
			// Select the material
			Material sharedMaterial = null;
			Material mappedMaterial = null;
			// UV order matches meshTriangles: top-left, top-right, bottom-left, bottom-right. The
			// entries stay zero if no sprite or material is found.
			Vector2[] uvs = new Vector2[4];
			switch(type)
			{
				case ImageType.Atlas:
					if (atlas != null)
					{
						UIAtlas.SpriteUVs spriteUVs = atlas.GetNamedSpriteUVs(atlasSprite);
						if (spriteUVs != null)
						{
							Material activeMaterial = atlas.GetActiveMaterial(true);
							if (activeMaterial != null)
							{
								sharedMaterial = activeMaterial;
								uvs[0] = new Vector2(spriteUVs.left, spriteUVs.top);
								uvs[1] = new Vector2(spriteUVs.right, spriteUVs.top);
								uvs[2] = new Vector2(spriteUVs.left, spriteUVs.bottom);
								uvs[3] = new Vector2(spriteUVs.right, spriteUVs.bottom);
							}
						}
						// A temporary copy of imageMaterial gets the atlas texture and replaces
						// the atlas material as the source. The copy is destroyed at the end of
						// the build unless it became the assigned material.
						if ((imageMaterial != null) && (sharedMaterial != null))
						{
							mappedMaterial = new Material(imageMaterial);
							if (mappedMaterial)
							{
								mappedMaterial.mainTexture = sharedMaterial.mainTexture;
								sharedMaterial = mappedMaterial;
								// This permanently overwrites the serialized group with -1, which
								// changes every later ShouldBatch check here and in OnDestroy.
								batchingGroup = -1;
							}
						}
					}
					break;
				case ImageType.Material:	
					if (imageMaterial != null)
					{
						sharedMaterial = imageMaterial;						
						// Full-texture UVs with index 0 at (0,0). The unclipped path later flips
						// y.
						uvs[0] = new Vector2(0, 0);
						uvs[1] = new Vector2(1, 0);
						uvs[2] = new Vector2(0, 1);
						uvs[3] = new Vector2(1, 1);
					}
					break;
			}

		// Build the geometry
			float left = -renderTransform.pivot.x * _renderSize.width;
			float top = -renderTransform.pivot.y * _renderSize.height;
			float right = left + _renderSize.width;
			float bottom = top + _renderSize.height;

			mesh.Clear();

			// Partial clipping intersects the quad with the manager's clip polygon after
			// converting that polygon into this element's space.
			if (clipStatus == UIClipper.ClipStatus.Partial)
			{
				// Convert the clip polygon to the correct space
				Vector2[] clipPolygon = UIClipper.ConvertClipPolygonToClipSpace(this, MonoSingletonAuto<UIManager>.Instance.GetClipPolygon());

				// Build the 4 "corners" of the mesh (Note the coordinate system is top to bottom - different to UIText)
				Vector2[] vertex = new Vector2[4];
				Vector2[] uv = new Vector2[4];

				// Corners go around in order top-left, top-right, bottom-right, bottom-left, so uv
				// indices 2 and 3 are swapped from the uvs layout.
				vertex[0].Set(left, top);
				vertex[1].Set(right, top);
				vertex[2].Set(right, bottom);
				vertex[3].Set(left, bottom);

				uv[0] = uvs[0];
				uv[1] = uvs[1];
				uv[2] = uvs[3];
				uv[3] = uvs[2];

				// Setup some storage for the clipped result
				Vector3[] finalVertices = null;
				Vector2[] finalUVs = null;
				int[] finalTriangles = null;

				// Simple Case of No Fill - just clip the 4 corners
				if (fillType == FillDirectionType.Normal)
				{
					UIClipper.ClipVertices(vertex, uv, clipPolygon, out finalVertices, out finalUVs, out finalTriangles, false, false);
				}
				else
				{
					
					// We need to apply the complicated fill...
					Rect polygonBounds = new Rect(left, top, right - left, bottom - top);

					// In this corner order uv[0] to uv[2] spans top-left to bottom-right. These
					// bounds, with polygonBounds, let the non-quad clipper interpolate UVs for the
					// radial fan.
					Rect uvBounds = new Rect(uv[0].x, uv[0].y, uv[2].x - uv[0].x, uv[2].y - uv[0].y); 

					// Linear fills move one edge in place. Radial fill replaces both arrays with a
					// fan of vertexCount + 2 points, which is why radial uses ClipVerticesNonQuad.
					ApplyFill(ref vertex, ref uv);

					if (fillType == FillDirectionType.Radial || fillType == FillDirectionType.RadialReverse)
					{
						UIClipper.ClipVerticesNonQuad(vertex, uv, polygonBounds, uvBounds, clipPolygon, out finalVertices, out finalUVs, out finalTriangles);
					}
					else
					{
						UIClipper.ClipVertices(vertex, uv, clipPolygon, out finalVertices, out finalUVs, out finalTriangles, false, false);
					}
				}

				// Set the mesh geometry
				if (finalVertices != null)
				{
					// If the clipper yields no vertices, the mesh stays cleared from the earlier
					// Clear call.
					mesh.vertices = finalVertices;
					mesh.uv = finalUVs;
					mesh.triangles = finalTriangles;
				}
			}
			else
			{
				// No Clipping required
				top = -top;
				bottom = -bottom;

				uvs[0].y = 1-uvs[0].y;
				uvs[1].y = 1-uvs[1].y;
				uvs[2].y = 1-uvs[2].y;
				uvs[3].y = 1-uvs[3].y;

				meshVertices[0] = new Vector3(left, top, 0);
				meshVertices[1] = new Vector3(right, top, 0);
				meshVertices[2] = new Vector3(left, bottom, 0);
				meshVertices[3] = new Vector3(right, bottom, 0);

				if (fillType == FillDirectionType.Normal)
				{
					mesh.vertices = meshVertices;
					mesh.uv = uvs;
					mesh.triangles = meshTriangles;
				}
				else
				{
					Vector3[] newVertices;
					Vector2[] newUVs;
					int[] newTriangles;
					// Returns new arrays; the shared meshVertices, uvs and meshTriangles are not
					// modified.
					ApplyFill(meshVertices, uvs, meshTriangles, out newVertices, out newUVs, out newTriangles);

					mesh.vertices = newVertices;
					mesh.uv = newUVs;
					mesh.triangles = newTriangles;
				}
			}

			meshFilter.mesh = mesh;

			if (sharedMaterial)
			{
				// Hands back the flagged retained material and nulls it, which forces the name
				// check below to obtain a fresh one.
				if (UIMaterialManager.ShouldBatch(batchingGroup) && releaseMaterial)
				{
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
					material = null;
					releaseMaterial = false;
				}
				// Materials are compared by name only, so a different source whose name matches
				// keeps the existing material.
				if (material == null || material.name != sharedMaterial.name)
				{
					if (UIMaterialManager.ShouldBatch(batchingGroup))
					{
						material = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(sharedMaterial, batchingGroup, tintColour * 0.5f);
					}
					else
					{
						material = new Material(sharedMaterial);
					}

					// Swaps the VERTEX_COLOUR_ON keyword for VERTEX_COLOUR_OFF; AddUnique prevents
					// a duplicate. This runs only when the material is (re)created.
					List<string> finalShaderKeywords = new List<string>(material.shaderKeywords);
					finalShaderKeywords.Remove("VERTEX_COLOUR_ON");
					finalShaderKeywords.AddUnique("VERTEX_COLOUR_OFF");
					material.shaderKeywords = finalShaderKeywords.ToArray();
				}
				// Tint is halved on every build. Example: white (1,1,1,1) becomes
				// (0.5,0.5,0.5,0.5), the same value used when retaining.
				material.SetColor("_TintColor", tintColour * 0.5f);
			}
			// If no source material was found this build, the previously resolved material is
			// assigned again.
			meshRenderer.sharedMaterial = material;
			// Destroys the temporary atlas-plus-imageMaterial copy. Both RetainSharedMaterial and
			// new Material return a different object, or the existing material is kept, so
			// normally the copy is freed.
			if (mappedMaterial && (mappedMaterial != material))
			{
				Destroy(mappedMaterial);
			}
		}
	}

	/// <summary>
	/// Fill for the clipped path's corner order (TL, TR, BR, BL). Linear modes slide one edge
	/// toward the opposite edge, and UVs move by the same fraction, so the texture is cropped
	/// rather than squashed. Example: LeftToRight at 0.25 with left -50 and right 50 moves the
	/// right edge to -25.
	/// </summary>
	protected void ApplyFill(ref Vector2[] vertices, ref Vector2[] uvs)
	{
		float fillAmountClamped = Mathf.Clamp01(fillAmount);

		if (fillType == FillDirectionType.LeftToRight)
		{
			vertices[1].x = Mathf.Lerp(vertices[0].x, vertices[1].x, Mathf.Clamp01(fillAmountClamped));
			vertices[2].x = Mathf.Lerp(vertices[3].x, vertices[2].x, Mathf.Clamp01(fillAmountClamped));

			uvs[1].x = Mathf.Lerp(uvs[0].x, uvs[1].x, Mathf.Clamp01(fillAmountClamped));
			uvs[2].x = Mathf.Lerp(uvs[3].x, uvs[2].x, Mathf.Clamp01(fillAmountClamped));

		}
		else if (fillType == FillDirectionType.RightToLeft)
		{
			// RightToLeft moves the left edge right by 1 - fill, keeping the right-hand part.
			vertices[0].x = Mathf.Lerp(vertices[0].x, vertices[1].x, 1 - Mathf.Clamp01(fillAmountClamped));
			vertices[3].x = Mathf.Lerp(vertices[3].x, vertices[2].x, 1 - Mathf.Clamp01(fillAmountClamped));

			uvs[0].x = Mathf.Lerp(uvs[0].x, uvs[1].x, 1 - Mathf.Clamp01(fillAmountClamped));
			uvs[3].x = Mathf.Lerp(uvs[3].x, uvs[2].x, 1 - Mathf.Clamp01(fillAmountClamped));
	
		}
		else if (fillType == FillDirectionType.TopToBottom)
		{
			// In this path y grows downward, so TopToBottom pulls the bottom edge (indices 3 and
			// 2) toward the top. BottomToTop pushes the top edge down instead.
			vertices[3].y = Mathf.Lerp(vertices[0].y, vertices[3].y, Mathf.Clamp01(fillAmountClamped));
			vertices[2].y = Mathf.Lerp(vertices[1].y, vertices[2].y, Mathf.Clamp01(fillAmountClamped));
	
			uvs[3].y = Mathf.Lerp(uvs[0].y, uvs[3].y, Mathf.Clamp01(fillAmountClamped));
			uvs[2].y = Mathf.Lerp(uvs[1].y, uvs[2].y, Mathf.Clamp01(fillAmountClamped));

		}
		else if (fillType == FillDirectionType.BottomToTop)
		{
			vertices[0].y = Mathf.Lerp(vertices[0].y, vertices[3].y, 1 - Mathf.Clamp01(fillAmountClamped));
			vertices[1].y = Mathf.Lerp(vertices[1].y, vertices[2].y, 1 - Mathf.Clamp01(fillAmountClamped));

			uvs[0].y = Mathf.Lerp(uvs[0].y, uvs[3].y, 1 - Mathf.Clamp01(fillAmountClamped));
			uvs[1].y = Mathf.Lerp(uvs[1].y, uvs[2].y, 1 - Mathf.Clamp01(fillAmountClamped));
	
		}
		else if (fillType == FillDirectionType.Radial || fillType == FillDirectionType.RadialReverse)
		{
			// We will do it the 'ole awkward way, and completely rebuild the vertex & UV list for the quad...
			// Split into 8ths, and fill each octet in as we pass by...
			Vector2[] newVertices = null;

			// The square is split into eight octants. vertexCount is the number of octants
			// touched, and vertexFraction is the share of the last one. Example: fill 0.3 gives
			// 2.4, so vertexCount 3 and fraction 0.4. Fill 0 gives vertexCount 0 and only the two
			// start points.
			int vertexCount = Mathf.CeilToInt(fillAmountClamped * 8);
			float vertexFraction = (fillAmountClamped * 8) - (vertexCount - 1);

			float newArcCount = 0;

			// Points are in unit-square space with (0,0) at top-left. Index 0 is the centre and
			// index 1 is top-middle, where the sweep starts.
			newVertices = new Vector2[vertexCount + 2];

			newVertices[0] = new Vector2(0.5f, 0.5f);

			newVertices[1] = new Vector2(0.5f, 0.0f);

			for (int i = 0; i < vertexCount; i++)
			{
				if (i == vertexCount - 1)
				{
					// We have a part of one arc
					if ((i & 0x1) == 0)
					{
						// Tan converts the swept angle into a distance along the square's edge, so
						// the sweep is even in angle. Even octants start at a mid-edge; odd ones
						// end at one, so they are measured back from the corner.
						newArcCount = Mathf.Tan((vertexFraction * (Mathf.PI / 4))); 
					}
					else
					{
						newArcCount = 1f - Mathf.Tan(((1f - vertexFraction) * (Mathf.PI / 4)));
					}
				}
				else
				{
					newArcCount = 1;
				}

				switch (i)
				{

					// Point i+2 is where the sweep ends after octant i: a corner for even i, a
					// mid-edge for odd i, going clockwise on screen. Example at fill 0.3: (1,0),
					// then (1,0.5), then a partial octant with tan(0.1π)≈0.325 gives (1,0.66).
					case 0:
						// Top Middle
						newVertices[i + 2] = new Vector2(0.5f + (0.5f * newArcCount), 0f);
						break;

					case 1:
						// Top Right
						newVertices[i + 2] = new Vector2(1f, 0.5f * newArcCount);
						break;

					case 2:
						// Middle Right
						newVertices[i + 2] = new Vector2(1f, 0.5f + (0.5f * newArcCount));
						break;

					case 3:
						// Bottom Right
						newVertices[i + 2] = new Vector2(0.5f + (0.5f * (1 - newArcCount)), 1f);
						break;

					case 4:
						// Bottom Middle
						newVertices[i + 2] = new Vector2(0.5f * (1 - newArcCount), 1f);
						break;
					case 5:
						// Bottom Left
						newVertices[i + 2] = new Vector2(0f, 0.5f + (0.5f * (1 - newArcCount)));
						break;
					case 6:
						// Middle Left
						newVertices[i + 2] = new Vector2(0f, 0.5f * (1 - newArcCount));
						break;
					case 7:
						// Top Left
						newVertices[i + 2] = new Vector2(0.5f  * newArcCount, 0f);
						break;

				}
			}

            // Mirroring x makes the sweep run the other way around from top-middle.
            if (fillType == FillDirectionType.RadialReverse)
            {
                // reverse X
                for (int i = 0; i < vertexCount + 2; i++)
                {
	  				newVertices[i].x = 1f - newVertices[i].x;  
                }
            }
	
			// map from 0 -> 1 to verticies and UVs
			Vector2 baseVertex = vertices[0];
			Vector2 vertexSpan = vertices[2] - vertices[0];

			Vector2 baseUV = uvs[0];
			Vector2 uvSpan = uvs[2] - uvs[0];

			int outputArraySize = vertexCount + 2;
			Vector2[] finalVertices = new Vector2[outputArraySize];
			Vector2[] finalUVs = new Vector2[outputArraySize];

			for (int i = 0;i < outputArraySize;i++)
			{
				finalVertices[i] = baseVertex + new Vector2(newVertices[i].x * vertexSpan.x, newVertices[i].y * vertexSpan.y);
				finalUVs[i] = baseUV + new Vector2(newVertices[i].x * uvSpan.x, newVertices[i].y * uvSpan.y);
			}

			// Reassign the new arrays
			vertices = finalVertices;
			uvs = finalUVs;
		}
	}

	/// <summary>
	/// Fill for the unclipped quad order (TL, TR, BL, BR) with y already pointing up, so the top
	/// edge is indices 0-1 and the bottom edge is 2-3. Example: TopToBottom at 0.25 with top 20 and
	/// bottom -20 moves the bottom edge to 10.
	/// </summary>
	protected void ApplyFill(Vector3[] vertices, Vector2[] uvs, int[] triangles, out Vector3[] newVertices, out Vector2[] newUVs, out int[] newTriangles)
	{
		float fillAmountClamped = Mathf.Clamp01(fillAmount);

		if (fillType == FillDirectionType.LeftToRight)
		{
			newVertices = (Vector3[])vertices.Clone();
			newUVs = (Vector2[])uvs.Clone();

			newVertices[1].x = Mathf.Lerp(vertices[0].x, vertices[1].x, Mathf.Clamp01(fillAmountClamped));
			newVertices[3].x = Mathf.Lerp(vertices[2].x, vertices[3].x, Mathf.Clamp01(fillAmountClamped));

			newUVs[1].x = Mathf.Lerp(uvs[0].x, uvs[1].x, Mathf.Clamp01(fillAmountClamped));
			newUVs[3].x = Mathf.Lerp(uvs[2].x, uvs[3].x, Mathf.Clamp01(fillAmountClamped));

			newTriangles = (int[]) triangles.Clone();

		}
		else if (fillType == FillDirectionType.RightToLeft)
		{
			newVertices = (Vector3[])vertices.Clone();
			newUVs = (Vector2[])uvs.Clone();

			newVertices[0].x = Mathf.Lerp(vertices[0].x, vertices[1].x, 1 - Mathf.Clamp01(fillAmountClamped));
			newVertices[2].x = Mathf.Lerp(vertices[2].x, vertices[3].x, 1 - Mathf.Clamp01(fillAmountClamped));

			newUVs[0].x = Mathf.Lerp(uvs[0].x, uvs[1].x, 1 - Mathf.Clamp01(fillAmountClamped));
			newUVs[2].x = Mathf.Lerp(uvs[2].x, uvs[3].x, 1 - Mathf.Clamp01(fillAmountClamped));

			newTriangles = (int[])triangles.Clone();

		}
		else if (fillType == FillDirectionType.TopToBottom)
		{
			newVertices = (Vector3[])vertices.Clone();
			newUVs = (Vector2[])uvs.Clone();

			newVertices[2].y = Mathf.Lerp(vertices[0].y, vertices[2].y, Mathf.Clamp01(fillAmountClamped));
			newVertices[3].y = Mathf.Lerp(vertices[1].y, vertices[3].y, Mathf.Clamp01(fillAmountClamped));

			newUVs[2].y = Mathf.Lerp(uvs[0].y, uvs[2].y, Mathf.Clamp01(fillAmountClamped));
			newUVs[3].y = Mathf.Lerp(uvs[1].y, uvs[3].y, Mathf.Clamp01(fillAmountClamped));

			newTriangles = (int[])triangles.Clone();

		}
		else if (fillType == FillDirectionType.BottomToTop)
		{
			newVertices = (Vector3[])vertices.Clone();
			newUVs = (Vector2[])uvs.Clone();

			newVertices[0].y = Mathf.Lerp(vertices[0].y, vertices[2].y, 1 - Mathf.Clamp01(fillAmountClamped));
			newVertices[1].y = Mathf.Lerp(vertices[1].y, vertices[3].y, 1 - Mathf.Clamp01(fillAmountClamped));

			newUVs[0].y = Mathf.Lerp(uvs[0].y, uvs[2].y, 1 - Mathf.Clamp01(fillAmountClamped));
			newUVs[1].y = Mathf.Lerp(uvs[1].y, uvs[3].y, 1 - Mathf.Clamp01(fillAmountClamped));

			newTriangles = (int[])triangles.Clone();

		}
		else if (fillType == FillDirectionType.Radial || fillType == FillDirectionType.RadialReverse)
		{
			// We will do it the 'ole awkward way, and completely rebuild the vertex & UV list for the quad...
			// Split into 8ths, and fill each octet in as we pass by...
			Vector2[] fillVertices = null;

			int vertexCount = Mathf.CeilToInt(fillAmountClamped * 8);
			float vertexFraction = (fillAmountClamped * 8) - (vertexCount - 1);

			float newArcCount = 0;

			fillVertices = new Vector2[vertexCount + 2];

			fillVertices[0] = new Vector2(0.5f, 0.5f);

			fillVertices[1] = new Vector2(0.5f, 0.0f);
 
			for (int i = 0; i < vertexCount; i++)
			{
				if (i == vertexCount - 1)
				{
					// We have a part of one arc
					if ((i & 0x1) == 0)
					{
						newArcCount = Mathf.Tan((vertexFraction * (Mathf.PI / 4))); 
					}
					else
					{
						newArcCount = 1f - Mathf.Tan(((1f - vertexFraction) * (Mathf.PI / 4)));
					}
				}
				else
				{
					newArcCount = 1;
				}

				switch (i)
				{

					case 0:
						// Top Middle
						fillVertices[i + 2] = new Vector2(0.5f + (0.5f * newArcCount), 0f);
						break;

					case 1:
						// Top Right
						fillVertices[i + 2] = new Vector2(1f, 0.5f * newArcCount);
						break;

					case 2:
						// Middle Right
						fillVertices[i + 2] = new Vector2(1f, 0.5f + (0.5f * newArcCount));
						break;

					case 3:
						// Bottom Right
						fillVertices[i + 2] = new Vector2(0.5f + (0.5f * (1 - newArcCount)), 1f);
						break;

					case 4:
						// Bottom Middle
						fillVertices[i + 2] = new Vector2(0.5f * (1 - newArcCount), 1f);
						break;
					case 5:
						// Bottom Left
						fillVertices[i + 2] = new Vector2(0f, 0.5f + (0.5f * (1 - newArcCount)));
						break;
					case 6:
						// Middle Left
						fillVertices[i + 2] = new Vector2(0f, 0.5f * (1 - newArcCount));
						break;
					case 7:
						// Top Left
						fillVertices[i + 2] = new Vector2(0.5f * newArcCount, 0f);
						break;

				}
			}

            if (fillType == FillDirectionType.RadialReverse)
            {
                // reverse X
                for (int i = 0; i < vertexCount + 2; i++)
                {
					fillVertices[i].x = 1f - fillVertices[i].x;  
                }
            }

            // map from 0 -> 1 to verticies and UVs
			Vector3 baseVertex = vertices[0];
			// vertices[3] is the bottom-right corner in this order. With y up, the span's y is
			// negative, so unit y 0 still lands on the top edge.
			Vector3 vertexSpan = vertices[3] - vertices[0];

			Vector2 baseUV = uvs[0];
			Vector2 uvSpan = uvs[3] - uvs[0];

			int outputArraySize = vertexCount + 2;

			newVertices = new Vector3[outputArraySize];
			newUVs = new Vector2[outputArraySize];

			// Triangle fan: triangle i is the centre, point i+1 and point i+2, giving vertexCount
			// triangles. Fill 0 yields an empty index array.
			newTriangles = new int[vertexCount * 3];								

			for (int i = 0; i < outputArraySize; i++)
			{
				newVertices[i] = baseVertex + new Vector3(fillVertices[i].x * vertexSpan.x, fillVertices[i].y * vertexSpan.y, 0);
				newUVs[i] = baseUV + new Vector2(fillVertices[i].x * uvSpan.x, fillVertices[i].y * uvSpan.y);
			}

			// The mirrored x flips the winding, so the last two indices are swapped to keep the
			// triangles facing the same way.
			if (fillType == FillDirectionType.RadialReverse)
			{
				for (int i = 0; i < vertexCount; i++)
				{
					newTriangles[(i * 3) + 0] = 0;
					newTriangles[(i * 3) + 1] = (i + 2);
					newTriangles[(i * 3) + 2] = (i + 1); 
				}
			}
			else
			{
				for (int i = 0; i < vertexCount; i++)
				{
					newTriangles[(i * 3) + 0] = 0;
					newTriangles[(i * 3) + 1] = (i + 1); 
					newTriangles[(i * 3) + 2] = (i + 2);
				}
			}

			// Reassign the new arrays
			vertices = newVertices;
			uvs = newUVs;
			triangles = newTriangles;
		}
		else
		{
			// Normal, or any other unhandled type, yields null arrays. BuildMesh calls this
			// overload only when fillType is not Normal.
			newVertices = null;
			newUVs = null;
			newTriangles = null;
		} 
	}


	// IAtlas Implementation

	public void ReleaseAtlasReferences()
	{
		// Acts only in Atlas mode. Mesh, material and renderer components are dropped so that the
		// next BuildMesh rebuilds them from scratch.
		if (Type == UIImage.ImageType.Atlas)
		{
			if (mesh)
			{
				Destroy(mesh);
				mesh = null;
			}
			if (material)
			{
                // Same release rule as OnDestroy, except a private copy is destroyed immediately
                // instead of at the end of the frame.
                if (UIMaterialManager.ShouldBatch(batchingGroup))
                {
                    if (MonoSingletonAuto<UIMaterialManager>.ValidInstance())
                    {
                        MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(material, true);
                    }
                }
                else
                {
                    DestroyImmediate(material);
                }
				material = null;
			}
			if (meshFilter)
			{
				Destroy(meshFilter);
				meshFilter = null;
			}
			if (meshRenderer)
			{
				Destroy(meshRenderer);
				meshRenderer = null;
			}

			// Also removes MeshFilter and MeshRenderer components on the GameObject that were
			// found through GetComponent rather than through the cached fields.
			if (GetComponent<MeshFilter>())
			{
				Destroy(GetComponent<MeshFilter>());
			}
			if (GetComponent<MeshRenderer>())
			{
				Destroy(GetComponent<MeshRenderer>());
			}
		}
	}

	/// <summary>
	/// Sets the texture on both imageMaterial and the renderer's material, because the renderer
	/// holds a copy or a shared material rather than imageMaterial itself. Both must exist, so
	/// ImageMaterial must be set and BuildMesh must have run.
	/// </summary>
	public void SetMaterialTexture(Texture2D texture, string propertyName)
	{
		ImageMaterial.SetTexture(propertyName, texture);
		meshRenderer.sharedMaterial.SetTexture(propertyName, texture);
	}
}
