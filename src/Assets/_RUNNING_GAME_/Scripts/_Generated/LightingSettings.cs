/*
 * Applies one lighting preset by name. It finds every LightingEnabler under the third ancestor and
 * turns the preset's list position into a one-bit mask. It then either destroys enablers that
 * cannot match or toggles them and applies the preset's render settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// <seealso cref="LightingPreset"/>
/// <seealso cref="LightManager"/>
/// <seealso cref="LightingEnabler"/>
/// </summary>
public sealed class LightingSettings : MonoBehaviour
{
	public List<LightingPreset> presets = new List<LightingPreset>();

	private Transform ParentTransform()
	{
		// Needs at least three ancestors above this transform.
		Transform trans = transform.parent.parent.parent;
		return trans;
	}

	/// <summary>
	/// Destroy LightingEnablers that cannot be activated using the provided preset.
	/// </summary>
	public void ReleaseUnused(string presetName)
	{
		Transform parentTrans = ParentTransform();
		LightingEnabler[] enablers = parentTrans.GetComponentsInChildren<LightingEnabler>(true);
		
		List<LightingPreset> presetList = presets;
		string[] names = presets.Select(x => x.name).ToArray();
		// Example: the third preset in the list gives 1 << 2 = 4. An absent name makes FindIndex
		// return -1, and the masked shift count then gives 1 << 31.
		int index = 1 << Array.FindIndex(names, x => x == presetName);
		
		foreach(LightingEnabler enabler in enablers)
		{
			if(!enabler.CanEnable(presetName, index))
			{
				Destroy(enabler.gameObject);
			}
		}
	}

	public void TryApply(string presetName)
	{
		Transform parentTrans = ParentTransform();
		LightingEnabler[] enablers = parentTrans.GetComponentsInChildren<LightingEnabler>(true);
		
		List<LightingPreset> presetList = presets;
		string[] names = presets.Select(x => x.name).ToArray();
		int index = 1 << Array.FindIndex(names, x => x == presetName);
		
		MonoSingletonAuto<ShaderManager>.Instance.SetGlobalMaximumLOD(300);
		
		foreach(LightingEnabler enabler in enablers)
		{
			enabler.TryEnable(presetName, index);
		}
		
		foreach(LightingPreset preset in presetList)
		{
			preset.TryApply(presetName);
		}
	}
}
