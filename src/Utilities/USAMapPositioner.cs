/*
 * Reads a comma-separated text asset into per-state offsets keyed by the first field. It then
 * applies them to each child whose name gives the state after an underscore: the child's own
 * UIGrid gets the base position, and UIGrids on its Icon and Resource children get their own
 * offsets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class USAMapPositioner : MonoBehaviour {

	public TextAsset file;

	public struct VecValues
	{
		public Vector2 pos;
		public Vector2 icopos;
		public Vector2 respos;
	}

	string[] lines;
	Dictionary<string, VecValues> countries = new Dictionary<string, VecValues>();
	public void RepositionStates()
	{
		// Clearing first lets RepositionStates run more than once without duplicate-key errors.
		countries.Clear ();


		string rData = file.text;
		// Lines split only on '\n', so a trailing '\r' from CRLF text stays on the last field of
		// each line.
		lines = rData.Split ("\n"[0]);
		VecValues vv = new VecValues();
		Vector2 locpos = Vector2.zero;
		Vector2 iconpos = Vector2.zero;
		Vector2 respos = Vector2.zero;
		foreach (string line in lines) {
			if (line != string.Empty) {
				// Field layout: 0 is the state name, 1-2 the position, 4-5 the icon offset, 7-8
				// the resource offset; fields 3 and 6 are not read. "Ohio,10,20,a,1,2,b,3,4" gives
				// pos (10,20), icon (1,2) and resource (3,4).
				string[] Lines = line.Split (","[0]);
				string stateName = Lines [0];
				
				// A field that fails to parse sets its component to 0.
				float.TryParse (Lines [1], NumberStyles.Float, CultureInfo.InvariantCulture, out locpos.x);
				float.TryParse (Lines [2], NumberStyles.Float, CultureInfo.InvariantCulture, out locpos.y);
				
				float.TryParse (Lines [4], NumberStyles.Float, CultureInfo.InvariantCulture, out iconpos.x);
				float.TryParse (Lines [5], NumberStyles.Float, CultureInfo.InvariantCulture, out iconpos.y);
				
				float.TryParse (Lines [7], NumberStyles.Float, CultureInfo.InvariantCulture, out respos.x);
				float.TryParse (Lines [8], NumberStyles.Float, CultureInfo.InvariantCulture, out respos.y);
				Debug.Log (line + " - " + stateName + " : " + locpos);
				Debug.Log ("respos " + respos);
				Debug.Log ("icopos " + iconpos);
				
				vv.pos = locpos;
				vv.icopos = iconpos;
				vv.respos = respos;
				
				// The struct is copied into the dictionary, so reusing vv is fine. A repeated
				// state name makes Add throw.
				countries.Add (stateName, vv);
			}
		}
		
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild (i);
			// A child named "State_Ohio" looks up "Ohio". A name without an underscore throws at
			// nnm[1].
			string[] nnm = child.name.Split ("_"[0]);
			string stateNN = nnm [1];
			
			VecValues nvv = new VecValues();
			if (countries.TryGetValue (stateNN, out nvv)) {
				//enable for location management
				UIGrid gridch = child.GetComponent<UIGrid> ();
				gridch.OffsetX = nvv.pos.x;
				gridch.OffsetY = nvv.pos.y;
				
				Transform iconT = child.FindChild ("Icon");
				if (iconT != null) {
					UIGrid icon = iconT.gameObject.GetComponent<UIGrid> ();
					icon.Offset = nvv.icopos;
				}
				
				Transform resT = child.FindChild ("Resource");
				if (resT != null) {
					UIGrid res = resT.gameObject.GetComponent<UIGrid> ();
					res.Offset = nvv.respos;
				}
			} else {
				Debug.Log ("No position found for " + stateNN);
			}
		}
	}
}
