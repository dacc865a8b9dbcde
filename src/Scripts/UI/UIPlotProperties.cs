/*
 * Tags a GameObject with a state index by way of a UIPlotProperties component.
 */
using UnityEngine;



public class UIPlotProperties : MonoBehaviour {
	public int stateID;

	public static void AddPlotProperties (GameObject go, int stateIndex) {
		UIPlotProperties plotProperties = go.GetOrAddComponent<UIPlotProperties> ();
		plotProperties.stateID = stateIndex;
	}
}
