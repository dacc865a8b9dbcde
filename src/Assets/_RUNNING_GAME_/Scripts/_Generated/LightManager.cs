using UnityEngine;

/// <summary>
/// Controls the LightingPresets for all loaded LightingSettings objects.
/// </summary>
/// <remarks>
/// LightingSettings store a list of presets. Each LightingEnabler also stores an index or flag referring to one of these presets. This class can apply those presets to enable/disable anything tagged with a LightingEnabler, and apply global lighting settings.
/// </remarks>
/// <seealso cref="LightingPreset"/>
/// <seealso cref="LightingEnabler"/>
/// <seealso cref="LightingSettings"/>
public sealed class LightManager : MonoSingletonAuto<LightManager>
{
}
