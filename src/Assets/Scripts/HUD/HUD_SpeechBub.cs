/*
 * Builds a speech-bubble mesh once at start: five vertices and three triangles, all fanned from
 * vertex 0. Changing x, y, b or Flip later has no effect on the mesh.
 */
using UnityEngine;

public sealed class HUD_SpeechBub : MonoBehaviour 
{
	private int NumVerts = 5;
	private int NumQuads = 3;
	
	private Vector3[] Verts;
	private Vector2[] UVs;
	private Color[] VertColors;
	private int[] Tris;
	
	private MeshFilter meshFilter;
	
	private Vector2 TL = new Vector2(0f, 1f);
	private Vector2 TR = new Vector2(1f, 1f);
	private Vector2 BL = new Vector2(0f, 0f);
	private Vector2 BR = new Vector2(1f, 0f);
	
	public  Color VertColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	
	private float[] GridX;
	private float[] GridY;
	
	public float x;
	public float y;
	public float b;
	
	public float Flip = 1.0f;
	
	
	void Start () 
	{
		meshFilter = (MeshFilter)gameObject.AddComponent(typeof(MeshFilter));
		
		Mesh mesh = new Mesh();
	    meshFilter.mesh = mesh;
		
		Tris = new int[6 * NumQuads];
		Verts = new Vector3[NumVerts];
		UVs = new Vector2[NumVerts];
		VertColors = new Color[NumVerts];
		
		// With x=2, y=1, b=0.5 and Flip=1 the vertices are (-2,1), (2,1), (2,-1), (-1.5,-1) and
		// (-2,-1.5). The last one drops below the bottom edge as a tail. Flip=-1 mirrors every x.
		GridX = new float[]{-x*Flip, x*Flip, x*Flip, (-x+b)*Flip, -x*Flip};
		GridY = new float[]{y, y, -y, -y, (-y-b)};
		
		for(int n=0; n < NumVerts; n++)
		{
			Verts[n] = new Vector3(GridX[n],GridY[n],0);
			VertColors[n] = VertColor;
		}
		
		// Each vertex gets one corner of the UV square, and the tail reuses the bottom-left
		// corner.
		UVs = new Vector2[]{TL, TR, TR, TL, BL};
		

		
		// The fan of triangles (0,1,2), (0,2,3), (0,3,4) covers the box and the tail without
		// needing a centre vertex.
		Tris = new int[]{0,1,2, 0,2,3, 0,3,4};

		meshFilter.mesh.vertices = Verts;
		meshFilter.mesh.colors = VertColors;
		meshFilter.mesh.uv = UVs;
		meshFilter.mesh.triangles = Tris;
	}
}
