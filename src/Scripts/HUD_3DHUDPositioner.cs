/*
 * One serialisable layout entry; InitialiseLayout copies it onto a HUD_3DHUDPositioner, and its
 * list index is the layout ID.
 */
using System;
using UnityEngine;


[System.Serializable]
public class HUDPositionSettings 
{
	public float normalisedPositionX = 0.0f;
	public float normalisedPositionY = 0.0f;
	public float normalisedScale = 0.0f;
	public HUD_3DHUDPositioner.LCR PositioningLCR = HUD_3DHUDPositioner.LCR.Centre;
	public HUD_3DHUDPositioner.TMB PositioningTMB = HUD_3DHUDPositioner.TMB.Middle;
}
