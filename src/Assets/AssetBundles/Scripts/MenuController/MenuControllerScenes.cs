/*
 * Hands out the SceneGroup component on this singleton's GameObject, fetching it lazily and
 * caching it.
 */
using UnityEngine;
using ZALVATIA;
using BundleInfo;

/// <summary>
/// Menu scenes container singleton interface class.
/// </summary>
public class MenuControllerScenes : MonoSingleton<MenuControllerScenes>
{
    private SceneGroup attachedSceneGroup;
    public SceneGroup AttachedSceneGroup()
    {
        // If no SceneGroup is attached, the lookup repeats on each call.
        if (attachedSceneGroup == null)
        {
            attachedSceneGroup = GetComponent<SceneGroup>();
        }
        return (attachedSceneGroup);
    }
}
