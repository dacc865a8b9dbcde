/*
 * An empty MenuMode that adds nothing, keeping all base behaviour unchanged.
 */
using UnityEngine;

public sealed class MenuMode_NoMode : MenuMode
{
}
