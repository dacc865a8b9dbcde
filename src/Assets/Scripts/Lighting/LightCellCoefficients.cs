/*
 * Serializable holder for an array of float coefficients, which stays null until assigned.
 */
using UnityEngine;

[System.Serializable]
public class LightCellCoefficients 
{
	public	float[]			coefficients = null;
}
