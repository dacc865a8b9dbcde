/*
 * Fades a full-screen black quad over fadeMaxTime seconds, from opaque to clear on transition in
 * and from clear to opaque on transition out. Starting a transition sets the alpha endpoints and
 * launches a coroutine that redraws the quad with the current alpha on every pass. Update advances
 * the alpha for as long as isRunning is set.
 */
using UnityEngine;
using System.Collections;

public sealed class TransitionFade : TransitionController
{
	private float fadeMaxTime   = 0.5f;
	private float fadeTimer     = 0.0f;
	private float fadeStartAlpha = 0.0f;
	private Color fadeColor;
	private float fadeAlpha      = 0.0f;

    private float fadeEndAlpha   = 1.0f;
    private bool isRunning;
    private Material fadeMaterial;

    void Start()
    {
        // DrawQuad uses this material for every pass, so Shader.Find must locate the shader by
        // this name.
        fadeMaterial = new Material(Shader.Find("ZALVATIA/Unlit/VertexColourAlpha"));
    }

	void Update()
	{
        if (isRunning == true)
        {
            DoUpdateTransition();
        }
	}
	
    protected override void DoStartTransitionIn()
    {
        if (isRunning == true)
        {
            // Stops the previous DisplayFade so that only one coroutine draws the quad.
            this.StopAllCoroutines();
        }
		fadeAlpha	   = 1.0f;
		fadeStartAlpha = 1.0f;
		fadeEndAlpha   = 0.0f;
		fadeColor = Color.black;
		fadeTimer = 0.0f;
		StartCoroutine( DisplayFade() );
        isRunning = true;
	}

	protected override void DoStartTransitionOut()
	{
        if (isRunning == true)
        {
            this.StopAllCoroutines();
        }
		fadeAlpha	   = 0.0f;
		fadeStartAlpha = 0.0f;
		fadeEndAlpha   = 1.0f;
		fadeColor      = Color.black;
		fadeTimer      = 0.0f;
		StartCoroutine( DisplayFade() );
        isRunning = true;
    }

    protected override void DoUpdateTransition()
    {
        // Clamping makes the equality test below exact. With fadeMaxTime 0.5 and 0.25 s elapsed on
        // a transition in, alpha is Lerp(1, 0, 0.5) = 0.5.
        fadeTimer = Mathf.Min(fadeTimer + Time.deltaTime, fadeMaxTime);
        fadeAlpha = Mathf.Lerp(fadeStartAlpha, fadeEndAlpha, fadeTimer / fadeMaxTime);
        if (fadeTimer == fadeMaxTime)
        {
            complete = true;
            // When holding, the coroutine keeps drawing the final alpha (fully black after a fade
            // out) until DoStopTransition stops it.
            if (holdTransition == false)
            {
                StopAllCoroutines();
            }
            isRunning = false;
        }
    }

	protected override void DoStopTransition()
	{
		StopAllCoroutines();
	}

	protected override bool DoTransitionComplete()
	{
		return complete;
	}

	private IEnumerator DisplayFade()
	{
		while ( true )
		{
			yield return Core.WaitForEndOfFrame;
			Color color  = fadeColor;
			color.a      = fadeAlpha;
			DrawQuad( color );
		}
	}

	private void DrawQuad( Color color )
    {
        fadeMaterial.SetPass(0);

        GL.PushMatrix();
        GL.LoadOrtho();
        GL.Begin(GL.QUADS);

        GL.Color(color);

        GL.Vertex3(0.0f, 0.0f, -1.0f);//Left Bottom
        GL.Vertex3(0.0f, 1.0f, -1.0f);//Left Top
        GL.Vertex3(1.0f, 1.0f, -1.0f);//Right Top
        GL.Vertex3(1.0f, 0.0f, -1.0f);//Right Bottom

        GL.End();
        GL.PopMatrix();


    }
}
