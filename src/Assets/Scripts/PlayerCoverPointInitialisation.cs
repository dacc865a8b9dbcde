using UnityEngine;

namespace Attributes
{
	// How the player takes cover at a cover point (built by CoverPoint from its CoverPointPositioner, read by Player.StartCoverPointSequence).
	public class PlayerCoverPointInitialisation
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 vSceneCentre;
		public RuntimeAnimatorController animController;
		public bool rightHandCover;
		public bool standingCover;
		public bool noCover;
		public bool view1stPerson;
		public bool inactivePlayer;
		public bool movingCover;
		public bool disablePlayerShadows;
		public bool bForceFirstFrameRender;
		public bool forceToDefaultWeapon;
		public int coverAnimType;
		public int coverAnimTypeFemale = -1;
	}
}
