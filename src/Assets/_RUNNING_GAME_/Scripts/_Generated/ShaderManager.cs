using UnityEngine;

[System.Serializable]
public sealed class TrailProperties
{
	public float lifeTime = 0.15f;

	public void CopyFrom(TrailProperties rhs)
	{
		lifeTime = rhs.lifeTime;
	}
}

public sealed class ShaderManager : MonoSingletonAuto<ShaderManager>
{
	// Internal
	FogMode warmupFogMode;
	bool warned = false;

	GameObject trailObj;
	Material instanceMaterial = null;
	const int maxTrails = 50;
	int numTrails = 0;
	int numTrailsToRender = 0;
	/// <summary>
	/// Four vertices per trail, stored at trail*4 + corner. 50 trails give 200 entries.
	/// </summary>
	Vector3[] vertices = new Vector3[maxTrails*4];
	Color[] meshColors = new Color[maxTrails*4];
	
	public override void OnCreate()
	{
		// setup global shader variables
		Shader.SetGlobalColor("dynamicShadowColour", new Color( 0.32f, 0.4f, 0.48f, 1.0f) );
		warmupFogMode = RenderSettings.fogMode;
		warned = false;
	}
	
	void DebugLogShaders()
	{
		Shader[] allShaders = (Shader[])Resources.FindObjectsOfTypeAll( typeof(Shader) );
		uint shaderIndex = 0;
		foreach( Shader s in allShaders )
		{
			if( s.name.StartsWith ("ZALVATIA") == false )
			{
				continue;
			}
		}
	}

	public void WarmupAllShaders()
	{
		// Need fogMode on to warm up shaders correctly as they appear to be compiled with the same keywords as fogMode.
		RenderSettings.fogMode = FogMode.ExponentialSquared;
		warmupFogMode = RenderSettings.fogMode;
		warned = false;
		Shader.WarmupAllShaders(); // not sure why we do this now, we do it at intro and probably every level start
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	void LateUpdate()
	{
		UpdateTrailRenderIndex();
	}
	
	public void SetGlobalMaximumLOD(int level)
	{
		Shader.globalMaximumLOD = level;
	}

	public void SetVertexPosition(int index, Vector3 vert)
	{
		// Writes beyond maxTrails are dropped, but NextTrail still counts them.
		if( numTrails < maxTrails )
			vertices[numTrails*4+index] = vert;
	}
	public void SetVertexColour(int index, Color col)
	{
		if( numTrails < maxTrails )
			meshColors[numTrails*4+index] = col;
	}
	
	public void OnPostRender()
	{
		// Nothing is drawn until SetTrailMaterial supplies a material.
		if(instanceMaterial!=null)
		{
			//Bind the shader
			instanceMaterial.SetPass(0);
			GL.Begin( GL.QUADS );
			
			for(int i=0; i<numTrailsToRender; ++i)
			{
				// Corners are emitted in order 0,1,3,2 with texcoords (0,0), (0,1), (1,1), (1,0).
				GL.TexCoord2(0.0f,0.0f); // row A (row order is weird because of other handedness?)
				GL.Color( meshColors[i*4+0] );
				GL.Vertex3( vertices[i*4+0].x, vertices[i*4+0].y, vertices[i*4+0].z );
				GL.TexCoord2(0.0f,1.0f); // row B
				GL.Color( meshColors[i*4+1] );
				GL.Vertex3( vertices[i*4+1].x, vertices[i*4+1].y, vertices[i*4+1].z );
				GL.TexCoord2(1.0f,1.0f); // row C
				GL.Color( meshColors[i*4+3] );
				GL.Vertex3( vertices[i*4+3].x, vertices[i*4+3].y, vertices[i*4+3].z );
				GL.TexCoord2(1.0f,0.0f); // row D
				GL.Color( meshColors[i*4+2] );
				GL.Vertex3( vertices[i*4+2].x, vertices[i*4+2].y, vertices[i*4+2].z );
			}

			GL.End();
		}
	}
	
	void UpdateTrailRenderIndex()
	{
		// Called from LateUpdate: this frame's count becomes the render count, capped at
		// maxTrails, and counting restarts.
		numTrailsToRender = numTrails;
		if( numTrailsToRender > maxTrails )
		{
			numTrailsToRender = maxTrails;
		}
		numTrails = 0;
	}

	/// <summary>
	/// Call after writing a trail's four vertices to move to the next slot.
	/// </summary>
	public void NextTrail()
	{
		++numTrails;
	}
	
	public void SetTrailMaterial(Material mat)
	{
		instanceMaterial = mat;
	}
	
	void OnDestroy()
	{
	}
}
