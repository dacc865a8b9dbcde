/*
 * Builds once, in Start, a 4x4-vertex mesh of nine quads forming a box. The inner rectangle has
 * half-size x by y, with a border of width b around it, and every vertex gets VertColor. Header
 * drops the bottom row of quads and Footer the top row.
 */
using UnityEngine;


public sealed class HUD_NineSlice : MonoBehaviour {

	private Vector3[] Verts;
	private Vector2[] UVs;
	private Color[] VertColors;
	private int[] Tris;
	private MeshFilter meshFilter;
	private float[] GridX;
	private float[] GridY;
	private int NumVerts = 16;
	private int NumQuads = 9;
	private Vector2 TL = new Vector2(0,1);
	private Vector2 TR = new Vector2(1,1);
	private Vector2 BL = new Vector2(0,0);
	private Vector2 BR = new Vector2(1,0);
	public float x;
	public float y;
	public float b;
	public Color VertColor = new Color(1.0f,1.0f,1.0f,1.0f);
	
	public bool Header;
	public bool Footer;
	
	void Start () {
		
		meshFilter = (MeshFilter) gameObject.AddComponent(typeof(MeshFilter));
		Mesh mesh1 = new Mesh();
		meshFilter.mesh = mesh1; 
		
		Tris = new int[6*NumQuads];
		
		Verts = new Vector3[NumVerts];
		UVs = new Vector2[NumVerts];
		VertColors = new Color[NumVerts];
		
		// Columns run left to right; the rows below run top to bottom.
		GridX = new float[4]{ 
      				-x-b,
      				-x,
      				x,
      				x+b
   				};
		
		GridY = new float[4]{ 
      				y+b,
      				y,
      				-y,
      				-y-b
   				};
		
		
		for(int i=0;i<NumVerts;i++)
		{
			
			// Vertex i sits in column i&3 and row i/4, so vertex 5 is column 1, row 1: the inner
			// top-left corner.
			Verts[i] = new Vector3(GridX[i&3],GridY[i/4],0);
			VertColors[i] = VertColor;
		}
		
		// Outer edges map to 0 and inner lines to 1, so each border runs the texture from edge
		// inward, mirrored on opposite sides, while the centre samples the single point (1,0).
		UVs = new Vector2[] { 
      				TL,TR,TR,TL,
      				BL,BR,BR,BL,
      				BL,BR,BR,BL,
      				TL,TR,TR,TL
   				};

		Tris = new int[]  {
      				0,1,5,   5,4,0,
      				1,2,6,   6,5,1,
      				2,3,7,   7,6,2,
      				4,5,9,   9,8,4,
      				5,6,10, 10,9,5,
      				6,7,11, 11,10,6,
      				8,9,13, 13,12,8,
      				9,10,14,14,13,9,
      				10,11,15,15,14,10
   				};
		
		if(Header)
		{
			// Indices 36 to 53 are the bottom row's three quads; pointing them all at vertex 15
			// makes them degenerate.
			for(int i=36;i<6*NumQuads;i++)
			{
				Tris[i]=NumVerts-1;
			}
		}
		if(Footer)
		{
			// The first 18 indices are the top row; collapsing them onto vertex 0 hides it.
			for(int i=0;i<6*NumQuads-36;i++)
			{
				Tris[i]=0;
			}
		}
		
		
		MeshFilter filter = meshFilter;
		// Vertices are set before triangles because Unity rejects indices beyond the current
		// vertex count.
		filter.mesh.vertices = Verts;
		filter.mesh.colors = VertColors;
		filter.mesh.uv = UVs;
		filter.mesh.triangles = Tris;
		

	}
}
