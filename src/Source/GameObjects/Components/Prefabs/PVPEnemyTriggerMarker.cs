/*
 * Grid cell that PVP enemies are sent to, holding a row, column, usage kind, entry side, status
 * and pick weight. InitialiseMarker, run once per marker with a camera, decides whether the marker
 * starts out visible and registers it with the manager singleton, which changes its status and
 * weight from then on.
 */
using UnityEngine;

public class PVPEnemyTriggerMarker : MonoBehaviour {

	public enum Usage
	{
		Normal,
		Melee,
		Ranged,
		MidRange
	}

	public enum EntryDirection
	{
		CalculateFromColumn,
		FromLeft,
		FromRight,
		PopUp
	}
	
	public enum MarkerStatus
	{
		Obstacle = -1,
		Available,
		Used,
		Unavailable,	// it is at the end so dont use it
		NotVisible,	// marker is off screen so dont use it
	}

	public int Index = -1;
	public int Row = -1;
	public int Col = -1;

	public Usage usage = Usage.Normal;
	public EntryDirection entryDirection = EntryDirection.CalculateFromColumn;

	public Vector3 vScreenPos = Vector3.zero;

	public MarkerStatus status = MarkerStatus.NotVisible;
	public MarkerStatus previousstatus = MarkerStatus.NotVisible;

	public static int Cols = 7;

	public float weight = 1.0f;
	
	public static float onScreenTolerance = 0.1f;
	public static float nearScreenEdgeTolerance = 0.2f;

	public bool nearScreenEdge = false;
	private bool calculatedOffScreen = false;

	public bool gizmoDraw = false;

	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Registering writes into the manager's grid, so the manager's InitialiseList must run first.
	/// The screen test runs before registering so that an off-screen marker, now NotVisible, stays
	/// out of the available lists.
	/// </summary>
	public void InitialiseMarker(Camera viewCamera)
	{
		if (isOnScreen(viewCamera) == false)
		{
			previousstatus = status = MarkerStatus.NotVisible;
		}

		MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.AddMarker(this);
		Index = Row * Cols + Col;

		// Work out entry Direction in case it was not set
		if (entryDirection == EntryDirection.CalculateFromColumn)
		{
			// Integer halving of 7 gives 3, so columns 0 to 2 enter from the left and columns 3 to
			// 6 from the right.
			entryDirection = (Col < (Cols/2)) ? EntryDirection.FromLeft : EntryDirection.FromRight;
		}
	}

	/// <summary>
	/// Only x is tested, as a fraction of the screen width: a marker is off screen outside 0.1 to
	/// 0.9 and near the edge outside 0.2 to 0.8, so x = 0.15 is near the edge yet still on screen.
	/// </summary>
	private bool isOnScreen(Camera viewCamera)
	{
		vScreenPos = viewCamera.WorldToScreenPoint(transform.position);
		vScreenPos.z = 0.0f;

		vScreenPos.x /= Screen.width;
		vScreenPos.y /= Screen.height;
		
		nearScreenEdge = ((vScreenPos.x < nearScreenEdgeTolerance) 
		              || (vScreenPos.x > 1.0f - nearScreenEdgeTolerance));
		
		if ((vScreenPos.x < onScreenTolerance) || (vScreenPos.x > 1.0f - onScreenTolerance))
		{
			return false;
		}

		return true;
	}

	private void OnDestroy()
	{
		if (MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.ValidInstance())
		{
			MonoSingletonAuto<PVPEnemyTriggerMarkerManager>.Instance.RemoveMarker(this);
		}
	}
	
	// Update is called once per frame
	void Update () {

		if (previousstatus != status)
		{
			previousstatus = status;
		}
	}
}
