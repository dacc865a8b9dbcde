/*
 * Per-camera hooks. Before rendering, it publishes the field of view, and that value divided by
 * 7500, as the global cameraParams. After rendering, it has ShaderManager draw trails if
 * drawTrails is set.
 */
using UnityEngine;

public sealed class FogScript : MonoBehaviour
{
	public Color color;
	public float density;
	public bool enableZALVATIAOverrides = false;
	public bool drawTrails = true;
	Vector4 ZALVATIA_cameraParams = new Vector4();
	
	void OnPreRender()
	{
		Camera cam = GetComponent<Camera>();
		ZALVATIA_cameraParams.x = cam.fieldOfView;
		ZALVATIA_cameraParams.y = cam.fieldOfView/7500.0f;
		Shader.SetGlobalVector("cameraParams", ZALVATIA_cameraParams);
	}
	
	void OnPostRender ()
	{
		if(drawTrails)
		{
			MonoSingletonAuto<ShaderManager>.Instance.OnPostRender();
		}
	}
}
