/*
 * Drives a progress bar through a float property on one of the object's materials, found as the
 * first material under its renderers that has the configured property name. Each frame the target
 * is clamped to 0–1 and the displayed value steps toward it by progressInterpRate per frame, then
 * is optionally inverted, clamped to clampMin–clampMax and written to the material. A current
 * value of -1 forces the next write to snap straight to the target.
 */
using UnityEngine;

public class HUD_3DProgressBarBase : HUD_ElementBase
{
	public float progressNormalisedTarget = 0.0f;
	/// <summary>
	/// -1 marks "never written", which makes the next update snap to the target instead of
	/// animating.
	/// </summary>
	private float progressNormalisedCurrent = -1.0f;
	public Material progressBarMaterial = null;
	/// <summary>
	/// Step per frame in normalised units, not scaled by frame time.
	/// </summary>
	public float progressInterpRate = 1.0f;
	/// <summary>
	/// Floor applied to any value above zero, so a small non-zero progress never renders as empty.
	/// </summary>
	public float minimumNormalisedValueForNonZero = 0.0f;
	public string materialValuePropertyName = "_Health";
	public bool invertValue = false;
	public float clampMin = 0.0f;
	public float clampMax = 1.0f;
	 
	public Transform progressTimeline = null;
		
	public string MaterialValuePropertyName()
	{
		return materialValuePropertyName;
	}
	 
	protected override void Start ()
	{
		progressNormalisedCurrent = -1.0f;
	}
	 
	void Awake()
	{
		progressBarMaterial = null;
		GetProgressBarTexture ();
		progressNormalisedCurrent = -1.0f;
	}
		
	/// <summary>
	/// Does nothing once a material is cached; otherwise takes the first renderer material, in
	/// child order, that has the property, leaving progressBarMaterial null if none does.
	/// </summary>
	public virtual void GetProgressBarTexture()
	{
		if (progressBarMaterial == null)
		{
			Transform root = gameObject.transform;
			if (root != null)
			{
				Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
						
				foreach (Renderer r in renderers)
				{
					// recurse down tree, to find material with this parameter name
					foreach (Material mat in r.materials)
					{
						string attrName = MaterialValuePropertyName();
						if (mat.HasProperty(attrName))
						{
							progressBarMaterial = mat;
							return;
						}
					}
				}
			}
		}
		
		return;
	}
	
	public void OnDestroy()
	{
	}

	public virtual void Update()
	{
		progressNormalisedTarget = Mathf.Clamp(progressNormalisedTarget, 0.0f, 1.0f);

		if (!progressBarMaterial)
		{
			GetProgressBarTexture();
		}

		UpdateProgressBarMaterial();
	}
	
	void UpdateProgressBarMaterial(bool bForceUpdate = false)
	{
		if (progressBarMaterial != null)
		{
			if (progressNormalisedCurrent < 0.0f)
			{
				bForceUpdate = true;
			}
			
			if (progressNormalisedCurrent != progressNormalisedTarget || bForceUpdate)
			{
				string attrName = MaterialValuePropertyName();
				
				// interp to new health
				float rate = (bForceUpdate) ? 1.0f : progressInterpRate; 
				// Example: current 0.2, target 0.8, rate 0.25 gives 0.45, then 0.7, then the 0.1
				// gap is within the rate and it lands on 0.8.
				float normalisedDamageDiff = (progressNormalisedTarget - progressNormalisedCurrent);
				
				if (Mathf.Abs (normalisedDamageDiff) <= rate || bForceUpdate)
				{
					progressNormalisedCurrent = progressNormalisedTarget;
				}
				else 
				{
					progressNormalisedCurrent += rate * Mathf.Sign(normalisedDamageDiff);
				}
		
				// don't allow a non-zero health value to appear as zero (shows 'broken_over' skin when health is actually greater than zero)
				if ( progressNormalisedCurrent > 0.0f)
				{
					// Example: with a floor of 0.05 a current value of 0.01 is shown as 0.05,
					// while exactly 0 stays 0.
					progressNormalisedCurrent = Mathf.Max(progressNormalisedCurrent, minimumNormalisedValueForNonZero);
				}
				
				// With invertValue a current of 0.3 writes 0.7, then clampMin and clampMax bound
				// what reaches the material.
				float value = Mathf.Clamp(invertValue ? (1.0f - progressNormalisedCurrent) : progressNormalisedCurrent, clampMin, clampMax); 
				progressBarMaterial.SetFloat(attrName, value);
			}
		}
    }

	public void SetBarColor(Color col)
	{
		if (progressBarMaterial)
		{
			progressBarMaterial.SetColor("_BarColor",col);
		}
	}


	public float NormalisedValue
	{
		set
		{
			progressNormalisedTarget = value; 
		}
		get
		{
			return progressNormalisedTarget;
		}
	}

	/// <summary>
	/// Sets target and current together and forces a write, so the bar jumps with no interpolation.
	/// </summary>
	public void ForceNormalisedValue(float fNorm)
	{
		progressNormalisedTarget = progressNormalisedCurrent = fNorm;
		GetProgressBarTexture();
		UpdateProgressBarMaterial(true);
	}
}
