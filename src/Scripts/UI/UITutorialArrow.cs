/*
 * Draws a tutorial arrow that points at a UI element. Callers set shared static state through
 * Track, Track3D or Remove. Each frame, Update reads that state and places and rotates the arrow
 * around the target's render rect. It also sets the arrow's z index, pivot and layer, and hides
 * the image whenever there is no target or the target is inactive or not visible. Because this
 * state is static, every arrow instance shares one target, and each Track call replaces the
 * previous one.
 */
using System;

using ZALVATIA;



using UnityEngine;



public class UITutorialArrow : MonoBehaviour {
	public enum ZTrack {
		Absolute,
		Relative
	}

	public enum Position {
		None,
		Above,
		AboveLeft,
		AboveRight,
		Left,
		LeftEdge,
		Right
	}

	static UIElement uiElementToTrack                                       = null;
	static Position  position                                               = Position.None;
	static ZTrack    zTrack                                                 = ZTrack.Absolute;
	static Int32     zOffset                                                = 0;
	public static      UIElement.VisibilityType visibility                   = UIElement.VisibilityType.Visible;
	public static      Color                    color                        = Color.white;
	static Int32                                layer                       = 0;
    static Vector2   pivot                                                  = new Vector2 (0.5f, 0.5f);
    static Vector3   rotation3D                                             = new Vector3 (0f, 0f, 0f);
    static Boolean   is3DArrow                                              = false;
    static Vector2   scaleUnit                                              = new Vector2 (1, 1);
    static Vector2   scaleInverseX                                          = new Vector2 (-1, 1);
    static Vector3   rotationZ90                                            = new Vector3 (0, 0, 90);
    static Vector3   rotationZ135                                           = new Vector3 (0, 0, 135);
    static Vector3   rotationZ180                                           = new Vector3 (0, 0, 180);
    static Vector3   rotationZ225                                           = new Vector3 (0, 0, 225);
    static Vector3   rotationZ270                                           = new Vector3 (0, 0, 270);
    static TimelineThread   bounceThread                                   = null;



    /// <summary>
    /// Resets pivot, colour, scale, layer, rotation and the 3D flag to defaults, so settings left
    /// by an earlier Track3D do not carry over. With the default Relative tracking, the z index
    /// becomes the target's negated rounded z plus 10.
    /// </summary>
    public static void Track (UIElement element, Position position, ZTrack zTrack = ZTrack.Relative, Int32 zOffset = 10) {
        UITutorialArrow.uiElementToTrack = element;
        UITutorialArrow.position         = position;
        UITutorialArrow.zTrack           = zTrack;
        UITutorialArrow.zOffset          = zOffset;
        UITutorialArrow.scaleUnit        = Vector2.one;
        UITutorialArrow.pivot            = new Vector2 (0.5f, 0.5f);
        UITutorialArrow.color            = Color.white;
        UITutorialArrow.layer            = LayerMask.NameToLayer ("EPSUI");
        UITutorialArrow.rotation3D       = Vector3.zero;
        UITutorialArrow.is3DArrow        = false;
    }

    /// <summary>
    /// Like Track, but for the 3D arrow: the scale passes through SetScale3D, and is3DArrow is set
    /// last.
    /// </summary>
    public static void Track3D (UIElement element, Position position, ZTrack zTrack, Int32 zOffset, Single scale, Vector2 pivot, Int32 layer, Vector3 rotation3D) {
        UITutorialArrow.uiElementToTrack = element;
        UITutorialArrow.position         = position;
        UITutorialArrow.zTrack           = zTrack;
        UITutorialArrow.zOffset          = zOffset;
        UITutorialArrow.pivot            = pivot;
        UITutorialArrow.color            = Color.white;
        UITutorialArrow.layer            = layer;
        UITutorialArrow.rotation3D       = rotation3D;

        UITutorialArrow.SetScale3D (new Vector2 (scale, scale));

        UITutorialArrow.is3DArrow = true;
    }

    /// <summary>
    /// Clears only the target and position; pivot, layer, scale and the other settings stay until
    /// the next Track call.
    /// </summary>
    public static void Remove () {
        UITutorialArrow.uiElementToTrack = null;
        UITutorialArrow.position         = Position.None;
    }

    public static void SetRotation3D (Vector3 rotation3D) {
        UITutorialArrow.rotation3D = rotation3D;
    }

    /// <summary>
    /// Divides by UIManager.DefinitionScalar; for example, scale 2 with a scalar of 2 stores a unit
    /// scale of 1.
    /// </summary>
    public static void SetScale3D (Vector2 scale) {
        UITutorialArrow.scaleUnit = scale / UIManager.DefinitionScalar;
    }

    public static Boolean Is3DArrow () {
        return UITutorialArrow.is3DArrow;
    }



    UIElement  uiThis;
    UIImage    uiImage = null;



    /// <summary>
    /// Reads the bounce timeline's local y, and returns 1.0 when y is 0. It requires an arrow's
    /// Start to have assigned bounceThread.
    /// </summary>
    public static Single GetAnimationHeight () {
        return 1.0f - (UITutorialArrow.bounceThread.transform.localPosition.y * 33.333336f);
    }

    public static TimelineController GetTimelineController () {
        return UITutorialArrow.bounceThread.transform.parent.GetComponent<TimelineController> ();
    }

    /// <summary>
    /// Means a target is set and visibility is Visible; it does not check whether the target itself
    /// is shown.
    /// </summary>
    public static Boolean IsActive () {
        return UITutorialArrow.uiElementToTrack != null && UITutorialArrow.visibility == UIElement.VisibilityType.Visible;
    }

	/// <summary>
	/// bounceThread is static, so the last arrow to start is the one GetAnimationHeight and
	/// GetTimelineController read. The image stays hidden until Update finds a target.
	/// </summary>
	void Start () {
		uiThis = gameObject.GetComponent<UIElement> ();
		bounceThread = gameObject.FindInChildren<TimelineThread> ("Timeline Thread");
		uiImage = gameObject.FindInChildren<UIImage> ("Image");
		uiImage.gameObject.SetActive (false);
	}

	void Update () {
		// Visibility and tint are pushed every frame, even with no target, so writes to the public
		// visibility and color fields take effect at once.
		uiImage.Visibility = visibility;
		uiImage.TintColour = color;

		// A missing target or a None position clears both fields, so a half-set state cannot leave
		// the arrow showing.
		if (uiElementToTrack == null || position == Position.None) { // we never track and, therefore, we don't need this UIArrow, so kill it
			uiElementToTrack = null;
			position = Position.None;

			uiImage.gameObject.SetActive (false);
		} else if (!uiElementToTrack.gameObject.activeInHierarchy || uiElementToTrack.Visibility != UIElement.VisibilityType.Visible) {
			uiImage.gameObject.SetActive (false);
		} else { // can actually pull off tracking
			Rect renderRect = uiElementToTrack.CalculateRenderRect ();
			renderRect.height = Mathf.Abs (renderRect.height);
			Rect arrowRect = uiImage.FinalRect;

			// Each case offsets the arrow from the target by the arrow's own size and picks a
			// rotation. For example, Above with a centre of (100,50) and a 20x30 arrow gives an
			// offset of (90,20). AboveRight and Right mirror X with scaleInverseX.
			switch (position) {
				case Position.Above: {
					uiThis.OffsetX = renderRect.center.x - arrowRect.width * 0.5f;
					uiThis.OffsetY = renderRect.center.y - arrowRect.height;
					uiThis.Rotation = rotationZ180;
					uiThis.Scale = scaleUnit;
				} break;

				case Position.AboveLeft: {
					uiThis.OffsetX = renderRect.center.x - arrowRect.width;
					uiThis.OffsetY = renderRect.center.y - arrowRect.height;
					uiThis.Rotation = rotationZ135;
					uiThis.Scale = scaleUnit;
				} break;

				case Position.AboveRight: {
					uiThis.OffsetX = renderRect.center.x;
					uiThis.OffsetY = renderRect.center.y - arrowRect.height;
					uiThis.Rotation = rotationZ225;
					uiThis.Scale = scaleInverseX;
				} break;

				case Position.Left: {
					uiThis.OffsetX = renderRect.center.x - arrowRect.width;
					uiThis.OffsetY = renderRect.center.y - arrowRect.height * 0.5f;
					uiThis.Rotation = rotationZ90;
					uiThis.Scale = scaleUnit;
				} break;

				// LeftEdge measures from the rect's minimum corner rather than its centre.
				case Position.LeftEdge: {
					uiThis.OffsetX = renderRect.xMin - arrowRect.width;
					uiThis.OffsetY = renderRect.yMin - arrowRect.height * 0.5f;
					uiThis.Rotation = rotationZ90;
					uiThis.Scale = scaleUnit;
				} break;

				case Position.Right: {
					uiThis.OffsetX = renderRect.center.x;
					uiThis.OffsetY = renderRect.center.y - arrowRect.height * 0.5f;
					uiThis.Rotation = rotationZ270;
					uiThis.Scale = scaleInverseX;
				} break;
			}

			switch (zTrack) {
				case ZTrack.Absolute: {
					uiThis.ZIndex = zOffset;
				} break;

				case ZTrack.Relative: {
					// Follows the target's world z; for example, z = -4.6 rounds to -5, giving 5
					// plus zOffset.
					uiThis.ZIndex = -Mathf.RoundToInt (uiElementToTrack.transform.position.z) + zOffset;
				} break;
			}

			uiThis.Pivot = pivot;
			uiThis.gameObject.SetLayer (layer, true);

			// Only the x of rotation3D is applied; y and z keep the rotation chosen by the
			// position case.
			Vector3 finalRotation = uiThis.Rotation;
			finalRotation.x = rotation3D.x;
			uiThis.Rotation = finalRotation;

			// The image is enabled last, after placement, z index and layer are set.
			uiImage.gameObject.SetActive (true);
		}
	}
}
