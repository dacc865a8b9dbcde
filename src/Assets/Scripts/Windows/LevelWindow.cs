/*
 * Event arguments that carry a starting level and a target level for level-change listeners.
 */
using UnityEngine;

using ZALVATIA;

public class LevelUpEventArgs : System.EventArgs
{
    public int Level { get; set; }
    public int TargetLevel { get; set; }
}
