using UnityEngine;

public sealed class ShadowColour : MonoBehaviour
{
	public Color dynamicShadowColour = new Color(0.32f, 0.4f, 0.48f, 1.0f); // Dusk 04

	// Use this for initialization
	void Start ()
	{
		// Overwrites the global colour that ShaderManager sets in OnCreate.
		Shader.SetGlobalColor("dynamicShadowColour", dynamicShadowColour);
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
