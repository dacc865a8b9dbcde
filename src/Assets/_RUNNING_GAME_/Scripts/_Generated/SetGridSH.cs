/*
 * Lights every renderer under this object from a grid of spherical-harmonics samples. In play
 * mode, it switches their materials to the SHGRID_ON keyword and looks up the section and section
 * info at this object's position. It then interpolates 27 coefficients and packs them into seven
 * custom SH vectors that each material receives. Static objects compute this once at Start, and
 * others do it every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
// Attach this script as a parent of a scene to control the SH lighting across an object hierarchy
public sealed class SetGridSH : MonoBehaviour
{
	// SH stuff
	private const int coefficientsPerProbe = 27;
	/// <summary>
	/// Nine groups of three, one value per colour channel: index 3*k + c holds group k, channel c.
	/// </summary>
	private float[] coefficients;
	private Vector4[] coefficientsLE;
	public Renderer[] renderers = null;
	public ScrollSection section = null;
	public SectionInfo info = null;
	public bool isStatic = true;

	void Start()
	{
		renderers = GetComponentsInChildren<Renderer>(true);
		coefficients = new float[coefficientsPerProbe];
		coefficientsLE = new Vector4[3];

		if(Application.isPlaying)
		{
			// Toggle shader to use dynamic branch
			var kw = new[] { "SHGRID_ON" };
			for(int i=0; i<renderers.Length; ++i)
			{
				if(renderers[i]!=null)
				{
					for(int j=0; j<renderers[i].materials.Length; ++j)
					{
						// Replaces each material's whole keyword list with SHGRID_ON alone.
						renderers[i].materials[j].shaderKeywords = kw;
					}
				}
			}
		}

		UpdateCoefficients();
	}

	void SetMaterialVector(string property, Vector4 value)
	{
		if(renderers!=null)
		{
			for(int i=0; i<renderers.Length; ++i)
			{
				if(renderers[i]!=null)
				{
					for(int j=0; j<renderers[i].materials.Length; ++j)
					{
						renderers[i].materials[j].SetVector(property, value);
					}
				}
			}
		}
	}

	void UpdateCoefficients()
	{
		// Outside play mode no coefficients are computed, so materials keep their current values.
		if(!Application.isPlaying) { return; }

		section = MonoSingleton<SectionController>.Instance.GetSection(transform.position);
		// If no section or section info is found, materials keep the vectors last set.
		if( section != null )
		{
			info = section.GetSectionInfo( transform.position );
			if( info != null )
			{
				Vector3 positionInSection = info.PositionInSectionInfoSpace(transform.position );
				info.GetInterpolatedLightCell(positionInSection, ref coefficients);

				const float A0 = 0.2820948f;
				const float A1 = 0.325735f;
				const float A2 = 0.07884789f;
				const float B1 = 0.27313712f;
				const float B2 = 0.23654369f;
				const float C2 = 0.13656856f;

				// Fill *LE buffers with order for the shader so the shader can sample linearly from these values
				for(int i=0; i<3; ++i)
				{
					// Order is important here! Must match shader.
					coefficientsLE[i].x = ( -A1 * coefficients[9+i] );
					coefficientsLE[i].y = ( -A1 * coefficients[3+i] );
					coefficientsLE[i].z = (  A1 * coefficients[6+i] );
					coefficientsLE[i].w = A0*coefficients[0+i] - A2 * coefficients[18+i];
				}
				// Each of SHAr, SHAg and SHAb gets one channel's vector. For green, i = 1, that is
				// (-A1*coefficients[10], -A1*coefficients[4], A1*coefficients[7],
				// A0*coefficients[1] - A2*coefficients[19]).
				SetMaterialVector("unity_SHAr_custom", coefficientsLE[0]);
				SetMaterialVector("unity_SHAg_custom", coefficientsLE[1]);
				SetMaterialVector("unity_SHAb_custom", coefficientsLE[2]);

				for(int i=0; i<3; ++i)
				{
					// Order is important here! Must match shader.
					coefficientsLE[i].x = (  B1*coefficients[12+i] );
					coefficientsLE[i].y = ( -B1*coefficients[15+i] );
					coefficientsLE[i].z = (  B2*coefficients[18+i] );
					coefficientsLE[i].w = ( -B1*coefficients[21+i] );
				}
				SetMaterialVector("unity_SHBr_custom", coefficientsLE[0]);
				SetMaterialVector("unity_SHBg_custom", coefficientsLE[1]);
				SetMaterialVector("unity_SHBb_custom", coefficientsLE[2]);

				// Last four
				coefficientsLE[0].x = ( C2*coefficients[24] );
				coefficientsLE[0].y = ( C2*coefficients[25] );
				coefficientsLE[0].z = ( C2*coefficients[26] );
				coefficientsLE[0].w = 1.0f;
				SetMaterialVector("unity_SHC_custom", coefficientsLE[0]);
			}
		}
	}
	
	void Update()
	{
		if(!isStatic)
		{
			UpdateCoefficients();
		}
	}
}
