using Attributes;
using UnityEngine;

// A place in an action stage that the player fights from: the action scene of enemies it starts, the camera the view
// moves to, and the player's cover setup (its CoverPointPositioner child) handed to the player when it is initiated.
public class CoverPoint : MonoBehaviour
{
	public GameObject actionScene;
	public ActionTrigger actionTrigger;
	public MoveToCoverPointInfo moveToCoverPointInfo = new MoveToCoverPointInfo();
	public RuntimeAnimatorController playerAnimController;
	public bool disablePlayerShadows;
	public bool movingCover;
	public bool showPlayerHUDs = true;
	public bool delayEndOfCoverpoint;
	public bool endOfLevelCoverPoint;
	public bool fixedActionSceneCompletions;
	public int enemyCount;
	public bool AutomaticMoveToNextCoverPoint;
	public bool isEnding;

	void Awake()
	{
		if (actionTrigger == null)
		{
			actionTrigger = GetComponentInParent<ActionTrigger>();
		}
	}

	public ActionScene ActionScene()
	{
		return actionScene != null ? actionScene.GetComponent<ActionScene>() : null;
	}

	public bool IsEndOfLevelCoverPoint()
	{
		return endOfLevelCoverPoint;
	}

	public CoverPointPositioner GetMainPlayerCover()
	{
		return GetComponentInChildren<CoverPointPositioner>(true);
	}

	// The main player's cover setup at this point, from its CoverPointPositioner (or the point itself when it has none).
	public PlayerCoverPointInitialisation PlayerCoverInitialisation()
	{
		PlayerCoverPointInitialisation init = new PlayerCoverPointInitialisation();
		CoverPointPositioner positioner = GetMainPlayerCover();
		Transform place = positioner != null ? positioner.transform : transform;
		init.position = place.position;
		init.rotation = place.rotation;
		init.vSceneCentre = actionScene != null ? actionScene.transform.position : transform.position;
		init.animController = playerAnimController;
		init.disablePlayerShadows = disablePlayerShadows;
		init.movingCover = movingCover;
		if (positioner != null)
		{
			init.rightHandCover = positioner.rightHandCover;
			init.standingCover = positioner.standingCover;
			init.noCover = positioner.noCover;
			init.view1stPerson = positioner.view1stPerson;
			init.inactivePlayer = positioner.inactivePlayer;
			init.coverAnimType = positioner.coverAnimType;
			init.coverAnimTypeFemale = positioner.coverAnimTypeFemale;
			init.bForceFirstFrameRender = positioner.forceFirstFrameRender;
			init.forceToDefaultWeapon = positioner.forceToDefaultWeapon;
		}
		return init;
	}

	// Starts this point: its action scene comes on and the main player takes cover here.
	public void InitiateCoverPoint(bool firstCoverPoint)
	{
		isEnding = false;
		if (actionScene != null)
		{
			actionScene.SetActive(true);
		}
		Player player = EnemyManager.GetMainPlayer();
		if (player != null)
		{
			player.SetNewCover(this);
			player.StartCoverPointSequence(PlayerCoverInitialisation(), true);
		}
	}

	// Moves the view to this point's camera (at once when the action stage changed).
	public void ActivateCoverPointCamera(bool stageChange)
	{
		if (moveToCoverPointInfo != null && moveToCoverPointInfo.endCamera != null)
		{
			CameraManager.StartMoveToCoverPoint(moveToCoverPointInfo, stageChange);
		}
	}

	// Keeps the view the main camera ended with as this point's camera.
	public void UpdateCoverPointCameraToMainCamera()
	{
		Camera main = Camera.main;
		Camera coverCamera = moveToCoverPointInfo != null ? moveToCoverPointInfo.endCamera : null;
		if (main == null || coverCamera == null || coverCamera == main)
		{
			return;
		}
		coverCamera.transform.position = main.transform.position;
		coverCamera.transform.rotation = main.transform.rotation;
		coverCamera.fieldOfView = main.fieldOfView;
	}
}
