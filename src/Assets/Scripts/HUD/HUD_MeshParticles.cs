/*
 * Simulates a small burst of quad particles on the CPU and draws them all as one mesh. Start
 * allocates per-particle arrays and two meshes that share UVs and triangles. OnEnable resets every
 * particle to invisible and computes how long the effect lives. Each Update emits new particles
 * through SetupParticle according to emission progress, then moves and fades live ones. It writes
 * their quads into one of two vertex and colour buffers and alternates which mesh the filter
 * shows. A particle is alive while its colour alpha is above zero.
 */
using UnityEngine;
using ZALVATIA;


public sealed class HUD_MeshParticles : MonoBehaviour {
	
	/// <summary>
	/// The arrays are sized from this in Start, so a later change isn't picked up.
	/// </summary>
	public int NumberParticles = 2;
	public float SpeedMin = 0.01f;
	public float SpeedMax = 0.02f;
	public float DecaySpeedMin = 1.0f;
	public float DecaySpeedMax = 2.0f;
	public float GravityMult = 1.0f;
	public float ScaleMin = 0.1f;
	public float ScaleMax = 1.0f;
	public float Spread = 180;
	public Vector3 MoveAll = new Vector3(0.0f,0.0f,0.0f);
	
	public bool Emmit = true;
	
	private Vector3[] newVertices1;
	private Vector3[] newVertices2;
	private Vector2[] newUV;
	private Color[] ParticleColors;
	private Color[] meshColors1;
	private Color[] meshColors2;
	private float[] DecaySpeeds;

	
	private int[] newTriangles;
	private MeshFilter meshFilter;
	private Mesh[] MyMesh;
	
	public Color ColorRangeStart1;
	public Color ColorRangeStart2;
	
	
	float lifetime = 0;
	
	/// <summary>
	/// Four corners per particle quad, drawn as two triangles from six indices.
	/// </summary>
	private int verticesNeeded = 4;
	
	private int CurrentActiveParticles = 0;
	/// <summary>
	/// Flips between 0 and 1 each frame to pick the buffer and the mesh written that frame.
	/// </summary>
	private int MeshSwitch = 0;
	
	Vector3[] Pos;
	Vector3[] Roto;
	Vector3[] Scl;
	Vector3[] Speed;
	float[] RandomPartRot;
	
	Vector3[] vertlist;
	
	public GameObject AlphaPapa;
	public float EmmitLifetime = 0;
	float CurrentEmmitLifetime = 0;
	/// <summary>
	/// Ring index of the next slot to fill; it wraps at NumberParticles, so new particles overwrite
	/// the oldest slots.
	/// </summary>
	int indx = 0;
	
	public bool RepeatForever = false;
	public bool AlignToDir = false;
	public float InitialRnd = 0;
	public float RndRotSpeed = 0;
	
	private Renderer myRenderer;
	
	
	void Start () 
	{
		myRenderer = GetComponent<Renderer>();
		
		// The two meshes alternate each frame, each with its own vertex and colour arrays.
		MyMesh = new Mesh[2];
		indx = 0;
		
		ParticleColors 	= new Color[NumberParticles];
		
		meshColors1 	= new Color[verticesNeeded*NumberParticles];
		meshColors2 	= new Color[verticesNeeded*NumberParticles];
		DecaySpeeds 	= new float[NumberParticles];
		
		Speed			= new Vector3[NumberParticles];
		
		meshFilter = (MeshFilter) gameObject.AddComponent(typeof(MeshFilter));
		MyMesh[0] = new Mesh();
		MyMesh[1] = new Mesh();
		
        meshFilter.sharedMesh = MyMesh[0];
		

		Pos					= new Vector3[NumberParticles];
		Roto				= new Vector3[NumberParticles];
		Scl					= new Vector3[NumberParticles];
		RandomPartRot		= new float[NumberParticles];
		
		newVertices1			= new Vector3[verticesNeeded*NumberParticles];
		newVertices2			= new Vector3[verticesNeeded*NumberParticles];
		
		newUV				= new Vector2[verticesNeeded*NumberParticles];
		newTriangles		= new int[6*NumberParticles];
		
		// Corners of a square spanning -1..1, so a scale of s draws a quad 2s wide.
		vertlist 		= new Vector3[4];
		vertlist[0] 	= new Vector3(-1,+1, 0);
		vertlist[1] 	= new Vector3(+1,+1, 0);
		vertlist[2] 	= new Vector3(+1,-1, 0);
		vertlist[3] 	= new Vector3(-1,-1, 0);
		
		
		for (int i=0;i<NumberParticles;i++)
		{
			newUV[i*verticesNeeded]	 	= new Vector2(0,1);
			newUV[i*verticesNeeded+1]	= new Vector2(1,1);
			newUV[i*verticesNeeded+2]	= new Vector2(1,0);
			newUV[i*verticesNeeded+3]	= new Vector2(0,0);

			// Each quad is split into triangles (0,1,2) and (2,3,0) over its own four vertices.
			newTriangles[i*6  ]	 	= i*verticesNeeded;
			newTriangles[i*6+1]	 	= i*verticesNeeded+1;
			newTriangles[i*6+2]	 	= i*verticesNeeded+2;
			newTriangles[i*6+3]	 	= i*verticesNeeded+2;
			newTriangles[i*6+4]	 	= i*verticesNeeded+3;
			newTriangles[i*6+5]	 	= i*verticesNeeded;
		}
		// Unity calls OnEnable before Start, while meshFilter is still null and the call returns
		// early, so Start calls it again once the buffers exist.
		OnEnable();
	}
	
	void OnEnable () 
	{
		if(meshFilter==null)
			return;
		
		// Zero alpha marks every slot as dead.
		Color ddColr = new Color(0,0,0,0);
		
		for (int i=0;i<NumberParticles;i++)
		{
			ParticleColors[i] 			= ddColr;
			meshColors1[i*verticesNeeded+0]	 	= ddColr;
			meshColors1[i*verticesNeeded+1]	 	= ddColr;
			meshColors1[i*verticesNeeded+2]	 	= ddColr;
			meshColors1[i*verticesNeeded+3]	 	= ddColr;
			meshColors2[i*verticesNeeded+0]	 	= ddColr;
			meshColors2[i*verticesNeeded+1]	 	= ddColr;
			meshColors2[i*verticesNeeded+2]	 	= ddColr;
			meshColors2[i*verticesNeeded+3]	 	= ddColr;
		}
		
		MyMesh[0].vertices 	= newVertices1;
		MyMesh[0].colors 	= meshColors1;
		MyMesh[0].uv		= newUV;
		MyMesh[0].triangles	= newTriangles;
		MyMesh[1].vertices 	= newVertices2;
		MyMesh[1].colors 	= meshColors2;
		MyMesh[1].uv		= newUV;
		MyMesh[1].triangles	= newTriangles;
		
		// -1 never reaches zero, so a repeating effect never stops drawing.
		if(RepeatForever==true)
		{
			lifetime = -1;
		}
		else
		{
			// Time for the brightest starting alpha to fade at the slowest decay, plus the
			// emission window: alphas 1 and 0.5, decay 1 to 2 and EmmitLifetime 0 give 1.01
			// seconds.
			lifetime = ZALVATIA.Math.Max( ColorRangeStart1.a , ColorRangeStart2.a) * ( 1.0f / 
				ZALVATIA.Math.Min(DecaySpeedMin,DecaySpeedMax) ) + 0.01f + EmmitLifetime;
		}
		CurrentEmmitLifetime = 0;
		CurrentActiveParticles = 0;
		
		
		
	}
	
	private void Update () 
	{

		MeshSwitch^=1;

		Vector3[] newVertices = (MeshSwitch==0) ? (newVertices1) : (newVertices2);
		Color[] meshColors = (MeshSwitch==0) ? (meshColors1) : (meshColors2);

		float CurrPer;
		int NewTot = NumberParticles;
		
		if(Emmit==true)
		{
			// Without an emission window, every particle is set up on the first frame.
			if(EmmitLifetime>0)
			{
				CurrentEmmitLifetime += Time.deltaTime;
				CurrPer = CurrentEmmitLifetime / EmmitLifetime;
				if(RepeatForever==false)
				{
					
					CurrPer = ZALVATIA.Math.Min(CurrPer,1);
				}
				// Roughly floors the count: 10 particles at 35% progress give Round(3.0) = 3.
				NewTot=(int)(Mathf.Round(NumberParticles*CurrPer - 0.5f));
			
			}
			// Only the increase since the last frame is emitted, so each slot is set up once per
			// cycle.
			if(NewTot>CurrentActiveParticles)
			{
				for(int i=CurrentActiveParticles;i<NewTot;i++)
				{
					SetupParticle();
				}
				CurrentActiveParticles = NewTot;
			}
		}
		
		
		if(RepeatForever==true)
		{
			// Starts a new cycle: the window wraps and the count resets, so slots are refilled
			// from the ring index onward.
			if(CurrentEmmitLifetime > EmmitLifetime)
			{
				CurrentEmmitLifetime -= EmmitLifetime;
				CurrentActiveParticles = 0;
			}
			myRenderer.enabled = true;
			
		}
		else
		{
			myRenderer.enabled = (lifetime>0) ? (true) : (false);
		}
		
		// Once a one-shot effect has run out, no geometry is touched until OnEnable resets it.
		if(lifetime==0)
		{
			return;
		}
		
		float FullLifeAlpha = 1;
		if(AlphaPapa!=null)
		{
			// The z scale of AlphaPapa fades all particles; values above 1 are mirrored, so 1.2
			// gives 0.8.
			FullLifeAlpha = AlphaPapa.transform.localScale.z;
			if(FullLifeAlpha>1)
			FullLifeAlpha = 2-FullLifeAlpha;
		}
		
		for (int i=0;i<NumberParticles;i++)
		{
			if(ParticleColors[i].a>0)
			{
				
				// Alpha is clamped at zero, which retires the particle from the next frame on.
				ParticleColors[i].a = ZALVATIA.Math.Max(0.0f , ParticleColors[i].a - DecaySpeeds[i] * Time.deltaTime);
				Color tcolr = ParticleColors[i];
				tcolr.a*=FullLifeAlpha;
				
				// Gravity lowers the vertical speed each frame; MoveAll is added every frame
				// regardless of deltaTime.
				Speed[i].y -= GravityMult * Time.deltaTime;
				Vector3 SpeedPertFrame = Speed[i]*Time.deltaTime;
				Pos[i] = Pos[i] + SpeedPertFrame + MoveAll;
				
				Matrix4x4 matrix = new Matrix4x4();
				Vector3 MoveToRot = Roto[i];
				// The spin advances after the current angle was copied, so this frame draws the
				// previous angle.
				Roto[i].z+=RandomPartRot[i]*Time.deltaTime;
				if(AlignToDir==true)
					MoveToRot.z+=ZALVATIA.Math.RadToDeg(ZALVATIA.Math.Atan2f(SpeedPertFrame.y,SpeedPertFrame.x));
				Quaternion ddQ = Quaternion.Euler(MoveToRot);
				matrix.SetTRS(Pos[i],ddQ,Scl[i]);
				for (int j=0;j<verticesNeeded;j++)
				{
					newVertices[i*verticesNeeded+j] = matrix.MultiplyPoint3x4(vertlist[j]);
					meshColors[i*verticesNeeded+j] = tcolr;
				}
			}
			else
			{
				for (int j=0;j<verticesNeeded;j++)
				{
					// Dead particles collapse to one point so they draw nothing.
					newVertices[i*verticesNeeded+j] = Vector3.zero;
				}
				
			}
			
		}
		
		MyMesh[MeshSwitch].vertices 	= newVertices;
		MyMesh[MeshSwitch].colors 		= meshColors;
		
		meshFilter.sharedMesh = MyMesh[MeshSwitch];
		
		
		if(RepeatForever==false)
		{
			lifetime = ZALVATIA.Math.Max(0,lifetime - Time.deltaTime);
		}
		
	}
	
	void SetupParticle ()
	{
		ColourHSV ddC;
		Vector3 SpeedAdd;
		Vector3 RotoAng;
		Color newColorColor;
		float alphat;
		// Start and end colours are blended in HSV at one random t; alpha is then replaced by a
		// straight blend of the two alphas at the same t.
		ColourHSV HSVS = new ColourHSV(ColorRangeStart1);
		ColourHSV HSVE = new ColourHSV(ColorRangeStart2);
		
		float t = Random.Range(0.0f, 1.0f);
		ddC = new ColourHSV(Mathf.Lerp(HSVS.h, HSVE.h, t),
                Mathf.Lerp(HSVS.s, HSVE.s, t),
                Mathf.Lerp(HSVS.v, HSVE.v, t),
                Mathf.Lerp(HSVS.a, HSVE.a, t));
		
		ddC.ToColour(out newColorColor);

		alphat = Mathf.Lerp(ColorRangeStart1.a, ColorRangeStart2.a, t);
		

		newColorColor.a = alphat;
		

	    ParticleColors[indx] = newColorColor;

        SpeedAdd = new Vector3(0, Random.Range(SpeedMin, SpeedMax), 0);
        RotoAng = new Vector3(0, 0, Random.Range(-Spread, Spread));
        // Upward speed rotated by a random angle within ±Spread degrees around Z.
        Speed[indx] = Quaternion.Euler(RotoAng) * SpeedAdd;

        DecaySpeeds[indx] = (Random.Range(DecaySpeedMin, DecaySpeedMax));

        Pos[indx] = new Vector3(0, 0, 0);
        Roto[indx] = new Vector3(0, 0, Random.Range(0.0f, InitialRnd));
        float newSize = Random.Range(ScaleMin, ScaleMax);
        Scl[indx] = new Vector3(newSize, newSize, 1);

        RandomPartRot[indx] = Random.Range(-RndRotSpeed, RndRotSpeed);

        indx++;
        if (indx >= NumberParticles)
		{
			indx = 0;
		}
	}
}
