/*
 * Builds the vertex, colour, UV and triangle lists for a rectangular border mesh: an outer rect
 * inset by a RectOffset, giving a 3x3 grid of cells. BuildMesh appends to a caller-owned DataOUT
 * from a DataIN. It chooses between a flat white Solid outline and a textured nine-slice whose UVs
 * come from a material's main texture or from an atlas sprite. When the element is partly clipped,
 * each grid cell is sent on its own through UIClipper against the UIManager clip polygon.
 * Otherwise fixed vertex layouts are emitted and indexed by the two static triangle tables.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class UIBorderDrawer
{
	/// <summary>
	/// Inputs for one BuildMesh call. outer is the full rect and border is subtracted inward from
	/// each of its sides. atlas and atlasSprite are read only for NineSlice and material only for
	/// Material. colour is applied only to the textured types, since Solid is always white.
	/// </summary>
	public sealed class DataIN {
		public UIBorder.BorderType type;
		public Rect outer;
		public RectOffset border;
		public bool fill;
		public Color colour;
		public UIAtlas atlas;
		public string atlasSprite;
		public Material material;
		public bool generateUV2;
	}
	
	/// <summary>
	/// Output lists that BuildMesh appends to; any that are null are created on entry. Vertices,
	/// colours and UVs grow in step so one index addresses all three, and triangle entries are
	/// indices into meshVertices.
	/// </summary>
	public sealed class DataOUT {
		public List<Vector3> meshVertices;
		public List<Color> meshColours;
		public List<Vector2> meshUVs;
		public List<Vector2> meshUV2s;
		public List<int> meshTriangles;
	}
	
	/// <summary>
	/// Eight triangles over the 12-vertex Solid layout, two each for the full-width top strip
	/// (0,1,2,3), the full-width bottom strip (4 to 7), the left middle strip (2,8,4,9) and the
	/// right middle strip (10,3,11,5). The centre cell is left out; fill appends it.
	/// </summary>
	private static int[] meshBorderTriangles = new int[] 
	{
		0, 1, 2,
		3, 2, 1,
		
		4, 5, 6,
		7, 6, 5,
		
		2, 8, 4,
		9, 4, 8,
		
		10, 3, 11,
		5, 11, 3
	};
	
	/// <summary>
	/// Sixteen triangles over the 16-vertex textured layout, two per cell for the eight outer cells
	/// of the 3x3 grid, in the order top-left, top-middle, top-right, middle-left, middle-right,
	/// bottom-left, bottom-middle, bottom-right. The centre cell (8,10,9,11) is left for fill.
	/// </summary>
	private static int[] meshFilledTriangles = new int[] 
	{
		0, 12, 2,
		8, 2, 12, 
		12, 13, 8,
		10, 8, 13,
		13, 1, 10,
		3, 10, 1,
	
		2, 8, 4,
		9, 4, 8,
		
		10, 3, 11,
		5, 11, 3,
		
		4, 9, 6,
		14, 6, 9,
		9, 11, 14, 
		15, 14, 11,
		11, 5, 15,
		7, 15, 5
	};

	public UIBorderDrawer ()
	{
	
	}

	public void OnDestroy () 
	{
	
	}
	
	/// <summary>
	/// Appends border geometry for element to dataOUT without clearing it. Total clipping adds
	/// nothing. Partial clipping builds each cell as its own clipped polygon, so the vertex count
	/// varies. Any other status emits a fixed 12- or 16-vertex layout. Textured types add nothing
	/// when their material, texture, atlas or sprite UVs are missing.
	/// </summary>
	public void BuildMesh (UIElement element, UIClipper.ClipStatus clipStatus, DataIN dataIN, ref DataOUT dataOUT) 
	{
		// Lists are created before the early exits, so callers get non-null lists even when
		// nothing is drawn; meshUV2s is created only when generateUV2 is set.
		if (dataOUT.meshVertices == null)
			dataOUT.meshVertices = new List<Vector3>(24);
		if (dataOUT.meshColours == null)
			dataOUT.meshColours = new List<Color>(24);
		if (dataOUT.meshUVs == null)
			dataOUT.meshUVs = new List<Vector2>(24);
		if (dataOUT.meshUV2s == null && dataIN.generateUV2)
			dataOUT.meshUV2s = new List<Vector2>(24);
		if (dataOUT.meshTriangles == null)
			dataOUT.meshTriangles = new List<int>(72);

		if (clipStatus == UIClipper.ClipStatus.Total)
			return;
		
		float meshLeft;
		float meshRight;
		float meshTop;
		float meshBottom;
		
		float meshLeftInner;
		float meshRightInner;
		float meshTopInner;
		float meshBottomInner;
		
		// Inner edges are the outer edges inset by the border. For example, x 10, width 100,
		// border left 8 and right 12 gives 10, 18, 98 and 110 from left to right.
		meshLeft = dataIN.outer.x;
		meshRight = dataIN.outer.x + dataIN.outer.width;
		meshTop = dataIN.outer.y;
		meshBottom = dataIN.outer.y + dataIN.outer.height;
			
		meshLeftInner = meshLeft + dataIN.border.left;
		meshRightInner = meshRight - dataIN.border.right;
		meshTopInner = meshTop + dataIN.border.top;
		meshBottomInner = meshBottom - dataIN.border.bottom;
					
		// Only unclipped geometry has its y values negated; the partial path keeps them as given
		// and clips them against a polygon converted into the element's clip space.
		if (clipStatus != UIClipper.ClipStatus.Partial)
		{
			meshTop = -meshTop;
			meshBottom = -meshBottom;
			meshTopInner = -meshTopInner;
			meshBottomInner = -meshBottomInner;
		}
		
		switch (dataIN.type)
		{
			case UIBorder.BorderType.Solid:
			{
				if(clipStatus == UIClipper.ClipStatus.Partial)
				{
					// The clip polygon is fetched and converted once, then reused for every cell
					// below.
					Vector2[] clipPolygon = UIClipper.ConvertClipPolygonToClipSpace(element, MonoSingletonAuto<UIManager>.Instance.GetClipPolygon());
					Vector2[] vertices = new[] 
					{ 
						new Vector2(meshLeft, meshTop),
						new Vector2(meshRight, meshTop), 
						new Vector2(meshRight, meshTopInner),
						new Vector2(meshLeft, meshTopInner)
					};
					
					Vector3[] clippedVertices;
					Vector2[] clippedUVs;
					int[] clippedTriangles;
					
					// Each cell is a separate quad, passed here with no UVs; a null result means
					// nothing of it survived clipping, and the cell is skipped.
					UIClipper.ClipVertices(vertices, null, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						// Returned triangle indices start at zero for this cell, so they are
						// shifted by the vertex count before the cell's vertices are appended;
						// swapping these two steps would point them at the wrong vertices.
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
					}
					
					// Vector2 is a struct, so Set on the array elements rewrites the shared quad
					// in place for the next cell: the full-width bottom strip, then the left and
					// right middle strips.
					vertices[0].Set(meshLeft, meshBottomInner);
					vertices[1].Set(meshRight, meshBottomInner);
					vertices[2].Set(meshRight, meshBottom);
					vertices[3].Set(meshLeft, meshBottom);
					
					UIClipper.ClipVertices(vertices, null, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
					}
					
					vertices[0].Set(meshLeft, meshTopInner);
					vertices[1].Set(meshLeftInner, meshTopInner);
					vertices[2].Set(meshLeftInner, meshBottomInner);
					vertices[3].Set(meshLeft, meshBottomInner);
				
					UIClipper.ClipVertices(vertices, null, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
					}
					
					vertices[0].Set(meshRightInner, meshTopInner);
					vertices[1].Set(meshRight, meshTopInner);
					vertices[2].Set(meshRight, meshBottomInner);
					vertices[3].Set(meshRightInner, meshBottomInner);
				
					UIClipper.ClipVertices(vertices, null, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
					}
					
					if(dataIN.fill)
					{
						vertices[0].Set(meshLeftInner, meshTopInner);
						vertices[1].Set(meshRightInner, meshTopInner);
						vertices[2].Set(meshRightInner, meshBottomInner);
						vertices[3].Set(meshLeftInner, meshBottomInner);
				
						UIClipper.ClipVertices(vertices, null, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
						
						if(clippedVertices != null)
						{
							for(int i = 0; i < clippedTriangles.Length; ++i)
								dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
							
							dataOUT.meshVertices.AddRange(clippedVertices);
						}
					}
				
					// Pads white colours and zero UVs for every vertex the clipped cells added,
					// counting from the current colour count. This keeps the lists aligned only if
					// colours matched vertices on entry.
					for(int i = dataOUT.meshColours.Count; i < dataOUT.meshVertices.Count; ++i)
					{
						dataOUT.meshColours.Add(Color.white);
						dataOUT.meshUVs.Add(Vector2.zero);
					}
				}
				else
				{
					// Vertices 0 to 7 are the left and right outer corners of the rows top,
					// top-inner, bottom-inner and bottom; 8 to 11 are the inner corners. The
					// triangle tables depend on this exact order.
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshTop, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshTop, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshBottom, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshBottom, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeftInner, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeftInner, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRightInner, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRightInner, meshBottomInner, 0f));
				
					// Solid geometry is always white with zero UVs; dataIN.colour is not read
					// here.
					for(int i = 0; i < 12; ++i)
					{
						dataOUT.meshColours.Add(Color.white);
						dataOUT.meshUVs.Add(Vector2.zero);
					}
					
					if(dataIN.fill)
					{
						// The static table is copied so that appending the centre cell (8,10,9 and
						// 10,11,9) leaves it unchanged. Its indices start at zero, so they match
						// only when meshVertices was empty before this call.
						List<int> triangles = new List<int>(meshBorderTriangles); 
						triangles.Add(8);
						triangles.Add(10);
						triangles.Add(9);
						triangles.Add(10);
						triangles.Add(11);
						triangles.Add(9);
						dataOUT.meshTriangles.AddRange(triangles);
					}
					else
						dataOUT.meshTriangles.AddRange(meshBorderTriangles);
				}
			}
			break;
			
			case UIBorder.BorderType.Material:
			case UIBorder.BorderType.NineSlice:
			{				
				float uvU0;
				float uvU1;
				float uvU2;
				float uvU3;
				
				float uvV0;
				float uvV1;
				float uvV2;
				float uvV3;
				
				float uvUInner0;
				float uvUInner1;
				float uvUInner2;
				float uvUInner3;
				float uvVInner0;
				float uvVInner1;
				float uvVInner2;
				float uvVInner3;

				if (dataIN.type == UIBorder.BorderType.Material)
				{
					// A missing material or main texture breaks out of the switch, leaving only
					// the lists created above.
					if(dataIN.material == null)
						break;
					
					Texture texture = dataIN.material.mainTexture;
					if (texture == null)
						break;
					// Pixel borders become UVs through the texel size: a 64-pixel-wide texture
					// with left and right borders of 8 gives uvU1 0.125 and uvU2 0.875. The inner
					// UV2 set is fixed at 0 and 1 for this type.
					float pixelU = 1f / (float)texture.width;
					float pixelV = 1f / (float)texture.height;
					
					uvU0 = 0f;
					uvU1 = 0f + dataIN.border.left * pixelU;
					uvU2 = 1f - dataIN.border.right * pixelU;
					uvU3 = 1f;
					
					uvV0 = 0f;
					uvV1 = 0f + dataIN.border.top * pixelV;
					uvV2 = 1f - dataIN.border.bottom * pixelV;
					uvV3 = 1f;
					
					uvUInner0 = 0f;
					uvUInner1 = 0f;
					uvUInner2 = 1f;
					uvUInner3 = 1f;
					
					uvVInner0 = 0f;
					uvVInner1 = 0f;
					uvVInner2 = 1f;
					uvVInner3 = 1f;
				}
				else
				{
					if (dataIN.atlas == null)
						break;
					
					// The sprite's border values are multiplied by its UV width and height: left
					// 0.5, width 0.25 and borderLeft 0.25 give uvU1 0.5625. A null spriteUVs ends
					// the case with nothing added.
					UIAtlas.SpriteInfo spriteInfo = dataIN.atlas.GetNamedSpriteInfo(dataIN.atlasSprite);
					
					UIAtlas.SpriteUVs spriteUVs = dataIN.atlas.GetNamedSpriteUVs(dataIN.atlasSprite);
					if(spriteUVs == null)
						break;
				
					float width = spriteUVs.width;
					float height = spriteUVs.height;

					uvU0 = spriteUVs.left;
					uvU1 = spriteUVs.left + spriteInfo.borderLeft * width;
					uvU2 = spriteUVs.right - spriteInfo.borderRight * width;
					uvU3 = spriteUVs.right;
					
					uvV0 = spriteUVs.top;
					uvV1 = spriteUVs.top + spriteInfo.borderTop * height;
					uvV2 = spriteUVs.bottom - spriteInfo.borderBottom * height;
					uvV3 = spriteUVs.bottom;
					
					uvUInner0 = 0f;
					// Inner UV2 coordinates are the share of the outer mesh taken by each border:
					// outer width 100 with borders of 10 and 20 gives 0.1 and 0.8. The earlier y
					// negation flips numerator and denominator together, so the ratios are
					// unchanged. A zero outer width or height makes them non-finite.
					uvUInner1 = 0f + (meshLeftInner - meshLeft) / (meshRight - meshLeft);
					uvUInner2 = 1f - (meshRight - meshRightInner) / (meshRight - meshLeft);
					uvUInner3 = 1f;
					
					uvVInner0 = 0f;
					uvVInner1 = 0f + (meshTopInner - meshTop) / (meshBottom - meshTop);
					uvVInner2 = 1f - (meshBottom - meshBottomInner) / (meshBottom - meshTop);
					uvVInner3 = 1f;
				}
					
				// Clips nine cells in turn, each with matching corner UVs: top-left, top-middle,
				// top-right, middle-right, middle-left, bottom-left, bottom-middle, bottom-right,
				// then the centre if fill is set. V values are not flipped and no UV2 values are
				// written on this path.
				if(clipStatus == UIClipper.ClipStatus.Partial)
				{
					Vector2[] clipPolygon = UIClipper.ConvertClipPolygonToClipSpace(element, MonoSingletonAuto<UIManager>.Instance.GetClipPolygon());
					
					Vector2[] vertices = new[] 
					{ 
						new Vector2(meshLeft, meshTop),
						new Vector2(meshLeftInner, meshTop), 
						new Vector2(meshLeftInner, meshTopInner),
						new Vector2(meshLeft, meshTopInner)
					};
					
					Vector2[] uvs = new[] 
					{ 
						new Vector2(uvU0, uvV0),
						new Vector2(uvU1, uvV0), 
						new Vector2(uvU1, uvV1),
						new Vector2(uvU0, uvV1)
					};
					
					Vector3[] clippedVertices;
					Vector2[] clippedUVs;
					int[] clippedTriangles;
					
					// ClipVertices returns clipped UVs alongside the clipped positions; appending
					// both together keeps them aligned.
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					vertices[0].Set(meshLeftInner, meshTop);
					vertices[1].Set(meshRightInner, meshTop);
					vertices[2].Set(meshRightInner, meshTopInner);
					vertices[3].Set(meshLeftInner, meshTopInner);
					
					uvs[0].Set(uvU1, uvV0);
					uvs[1].Set(uvU2, uvV0);
					uvs[2].Set(uvU2, uvV1);
					uvs[3].Set(uvU1, uvV1);
					
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
				
					vertices[0].Set(meshRightInner, meshTop);
					vertices[1].Set(meshRight, meshTop);
					vertices[2].Set(meshRight, meshTopInner);
					vertices[3].Set(meshRightInner, meshTopInner);
					
					uvs[0].Set(uvU2, uvV0);
					uvs[1].Set(uvU3, uvV0);
					uvs[2].Set(uvU3, uvV1);
					uvs[3].Set(uvU2, uvV1);
					
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					vertices[0].Set(meshRightInner, meshTopInner);
					vertices[1].Set(meshRight, meshTopInner);
					vertices[2].Set(meshRight, meshBottomInner);
					vertices[3].Set(meshRightInner, meshBottomInner);
					
					uvs[0].Set(uvU2, uvV1);
					uvs[1].Set(uvU3, uvV1);
					uvs[2].Set(uvU3, uvV2);
					uvs[3].Set(uvU2, uvV2);
					
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					vertices[0].Set(meshLeft, meshTopInner);
					vertices[1].Set(meshLeftInner, meshTopInner);
					vertices[2].Set(meshLeftInner, meshBottomInner);
					vertices[3].Set(meshLeft, meshBottomInner);
					
					uvs[0].Set(uvU0, uvV1);
					uvs[1].Set(uvU1, uvV1);
					uvs[2].Set(uvU1, uvV2);
					uvs[3].Set(uvU0, uvV2);
				
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					vertices[0].Set(meshLeft, meshBottomInner);
					vertices[1].Set(meshLeftInner, meshBottomInner);
					vertices[2].Set(meshLeftInner, meshBottom);
					vertices[3].Set(meshLeft, meshBottom);
					
					uvs[0].Set(uvU0, uvV2);
					uvs[1].Set(uvU1, uvV2);
					uvs[2].Set(uvU1, uvV3);
					uvs[3].Set(uvU0, uvV3);
					
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					vertices[0].Set(meshLeftInner, meshBottomInner);
					vertices[1].Set(meshRightInner, meshBottomInner);
					vertices[2].Set(meshRightInner, meshBottom);
					vertices[3].Set(meshLeftInner, meshBottom);
					
					uvs[0].Set(uvU1, uvV2);
					uvs[1].Set(uvU2, uvV2);
					uvs[2].Set(uvU2, uvV3);
					uvs[3].Set(uvU1, uvV3);
					
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
				
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					vertices[0].Set(meshRightInner, meshBottomInner);
					vertices[1].Set(meshRight, meshBottomInner);
					vertices[2].Set(meshRight, meshBottom);
					vertices[3].Set(meshRightInner, meshBottom);
					
					uvs[0].Set(uvU2, uvV2);
					uvs[1].Set(uvU3, uvV2);
					uvs[2].Set(uvU3, uvV3);
					uvs[3].Set(uvU2, uvV3);
					
					UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
					
					if(clippedVertices != null)
					{
						for(int i = 0; i < clippedTriangles.Length; ++i)
							dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
						
						dataOUT.meshVertices.AddRange(clippedVertices);
						dataOUT.meshUVs.AddRange(clippedUVs);
					}
					
					if(dataIN.fill)
					{
						vertices[0].Set(meshLeftInner, meshTopInner);
						vertices[1].Set(meshRightInner, meshTopInner);
						vertices[2].Set(meshRightInner, meshBottomInner);
						vertices[3].Set(meshLeftInner, meshBottomInner);
						
						uvs[0].Set(uvU1, uvV1);
						uvs[1].Set(uvU2, uvV1);
						uvs[2].Set(uvU2, uvV2);
						uvs[3].Set(uvU1, uvV2);
				
						UIClipper.ClipVertices(vertices, uvs, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);
						
						if(clippedVertices != null)
						{
							for(int i = 0; i < clippedTriangles.Length; ++i)
								dataOUT.meshTriangles.Add((int)clippedTriangles[i] + dataOUT.meshVertices.Count);
							
							dataOUT.meshVertices.AddRange(clippedVertices);
							dataOUT.meshUVs.AddRange(clippedUVs);
						}
					}
					
					// Only colours need padding here, since UVs came from the clipper; every new
					// vertex gets dataIN.colour.
					for(int i = dataOUT.meshColours.Count; i < dataOUT.meshVertices.Count; ++i)
						dataOUT.meshColours.Add(dataIN.colour);
				}
				else
				{				
					// The first 12 vertices match the Solid layout. Vertices 12 to 15 add the
					// inner columns on the outer top and bottom edges, completing the 4x4 grid the
					// triangle table indexes.
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshTop, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshTop, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeft, meshBottom, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRight, meshBottom, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeftInner, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeftInner, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRightInner, meshTopInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRightInner, meshBottomInner, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeftInner, meshTop, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRightInner, meshTop, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshLeftInner, meshBottom, 0f));
					dataOUT.meshVertices.Add(new Vector3(meshRightInner, meshBottom, 0f));
					
					for(int i = 0; i < 16; ++i)
						dataOUT.meshColours.Add(dataIN.colour);
					
					// V values are flipped only on this unclipped path, after the edges were
					// derived; for example, uvV1 0.125 becomes 0.875.
					uvV0 = 1f - uvV0;
					uvV1 = 1f - uvV1;
					uvV2 = 1f - uvV2;
					uvV3 = 1f - uvV3;
					
					uvVInner0 = 1f - uvVInner0;
					uvVInner1 = 1f - uvVInner1;
					uvVInner2 = 1f - uvVInner2;
					uvVInner3 = 1f - uvVInner3;
				
					// UVs follow the same order as the 16 vertices above, with column 0 or 3 for
					// outer corners and 1 or 2 for inner columns.
					dataOUT.meshUVs.Add(new Vector2(uvU0, uvV0));
					dataOUT.meshUVs.Add(new Vector2(uvU3, uvV0));
					dataOUT.meshUVs.Add(new Vector2(uvU0, uvV1));
					dataOUT.meshUVs.Add(new Vector2(uvU3, uvV1));
					dataOUT.meshUVs.Add(new Vector2(uvU0, uvV2));
					dataOUT.meshUVs.Add(new Vector2(uvU3, uvV2));
					dataOUT.meshUVs.Add(new Vector2(uvU0, uvV3));
					dataOUT.meshUVs.Add(new Vector2(uvU3, uvV3));
					dataOUT.meshUVs.Add(new Vector2(uvU1, uvV1));
					dataOUT.meshUVs.Add(new Vector2(uvU1, uvV2));
					dataOUT.meshUVs.Add(new Vector2(uvU2, uvV1));
					dataOUT.meshUVs.Add(new Vector2(uvU2, uvV2));
					dataOUT.meshUVs.Add(new Vector2(uvU1, uvV0));
					dataOUT.meshUVs.Add(new Vector2(uvU2, uvV0));
					dataOUT.meshUVs.Add(new Vector2(uvU1, uvV3));
					dataOUT.meshUVs.Add(new Vector2(uvU2, uvV3));
				
					// UV2 repeats the same 16-entry order using the inner-fraction coordinates.
					if (dataIN.generateUV2)
					{
						dataOUT.meshUV2s.Add(new Vector2(uvUInner0, uvVInner0));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner3, uvVInner0));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner0, uvVInner1));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner3, uvVInner1));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner0, uvVInner2));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner3, uvVInner2));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner0, uvVInner3));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner3, uvVInner3));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner1, uvVInner1));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner1, uvVInner2));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner2, uvVInner1));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner2, uvVInner2));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner1, uvVInner0));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner2, uvVInner0));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner1, uvVInner3));
						dataOUT.meshUV2s.Add(new Vector2(uvUInner2, uvVInner3));
					}
					
					if(dataIN.fill)
					{
						// The table is copied before the centre cell (8,10,9 and 11,9,10) is
						// appended. As with the Solid table, its indices assume meshVertices was
						// empty on entry.
						List<int> triangles = new List<int>(meshFilledTriangles);
						triangles.Add(8);
						triangles.Add(10);
						triangles.Add(9);
						triangles.Add(11);
						triangles.Add(9);
						triangles.Add(10); 
						dataOUT.meshTriangles.AddRange(triangles);
					}
					else
						dataOUT.meshTriangles.AddRange(meshFilledTriangles);
				}
			}
			break;
		}
	}
}
