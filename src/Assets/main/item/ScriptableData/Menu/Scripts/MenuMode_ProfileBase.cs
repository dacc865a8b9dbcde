/*
 * Drives a profile screen. It binds named UI elements of a menu scene and fills them with a
 * player's name, rank, league, card counts, weapon cards, avatar and optional cartel, and it shows
 * a character preview that can be rotated. Bind must run first so that Begin, Update and the
 * Populate and Cartel helpers have their elements. Begin blanks the cartel and the character
 * viewport and installs button handlers; End releases crowns, the avatar and the weapon cards and
 * removes the handlers. The avatar, cartel details and character arrive later, and each one sets a
 * fade flag that Update advances every frame until the element is fully shown.
 */
using Facebook;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every click handler here is an empty virtual, so any response to the cartel button or the link
/// panels comes from an override in a derived class.
/// </summary>
public class MenuMode_ProfileBase : MenuMode
{
    protected UIImage uiImageAvatar;
    protected UIImage uiImageAvatarOverlay;
    protected UISystemText uiSystemTextName;
    protected UITextBlock uiTextBlockRank;
    protected UIImage uiImageLeagueIcon;
    /// <summary>
    /// Full-screen shutter over the character preview: at alpha 1 it hides the character, and
    /// Update lowers its alpha to 0 to reveal it.
    /// </summary>
    protected UIBorder uiBorderViewportShutter;
    protected UIElement uiElementCartelRoot;
    protected UIImage uiImageCartelIcon;
    protected UIImage uiImageCartelIconOverlay;
    protected UIImage uiImageCartelLeagueIcon;
    protected UISystemText uiSystemTextCartelName;
    protected UITextBlock uiTextBlockCartelRank;
    /// <summary>
    /// Created up front and bound in Bind. Its event handlers are installed in Begin, removed in
    /// End, and Shutdown calls RestoreToOriginal on it.
    /// </summary>
    protected XUIButton buttonCartelAction = new XUIButton();
    /// <summary>
    /// Bind fills this list with five slots, indexed by the pos argument of CreateWeaponCard.
    /// </summary>
    protected List<WeaponSlot> weaponSlots = new List<WeaponSlot>();
    protected UIScrollViewer uiScrollViewerMain;
    protected UIGrid uiVIPOverlay;
    protected UIImage uiVIPLevel;
    protected LinkPanel linkPanelAttributes = new LinkPanel();
    protected LinkPanel linkPanelCardCollection = new LinkPanel();
    protected LinkPanel linkPanelTrophies = new LinkPanel();
    protected MeshRenderer meshGoldShopFlare;
    protected MeshRenderer meshCharacterQuad;
    protected Material avatarMaterial;
    protected Texture2D avatarTexture;
    /// <summary>
    /// Path of the head material requested from CardMaterialManager. Empty means none is held:
    /// MaterialLoaded then ignores late callbacks and DestroyAvatar skips RemoveAsset.
    /// </summary>
    private string materialAsset = string.Empty;
    private bool materialLoaded;
    /// <summary>
    /// Each flag marks a fade in progress; Update advances it every frame and clears it when the
    /// fade is complete.
    /// </summary>
    private bool fadeInAvatar;
    private bool fadeInCartel;
    private bool fadeInCharacter;
    /// <summary>
    /// Character staging root set by ShowCharacter_Async; while it is non-null, Update rotates it
    /// and maintains its crowns.
    /// </summary>
    private GameObject playerRoot;
    /// <summary>
    /// Halo times read every Update to decide whether the personal and cartel crowns are shown.
    /// Both start constructed with null.
    /// </summary>
    protected ServerTime haloPersonalTime = new ServerTime( null );
    protected ServerTime haloCartelTime = new ServerTime( null );

    public void Bind( string modeScene )
    {
        // Elements are looked up by their object names under the scene root, so these strings must
        // match the scene.
        GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);
        this.uiImageAvatar = Helper.FindInChildren<UIImage>(sceneRootNode, "Image: Avatar");
        this.uiImageAvatarOverlay = Helper.FindInChildren<UIImage>(sceneRootNode, "Image: Avatar Overlay");
        this.uiBorderViewportShutter = Helper.FindInChildren<UIBorder>(sceneRootNode, "Border: Viewport shutter");
        this.uiSystemTextName = Helper.FindInChildren<UISystemText>(sceneRootNode, "SystemText: Name");
        this.uiTextBlockRank = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: Rank");
        this.uiImageLeagueIcon = Helper.FindInChildren<UIImage>(sceneRootNode, "Image: LeagueIcon");
        this.uiElementCartelRoot = Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Cartel");
        // The cartel widgets are searched under the cartel grid rather than the whole scene, so
        // only that subtree needs these names.
        this.uiImageCartelIcon = Helper.FindInChildren<UIImage>((MonoBehaviour) this.uiElementCartelRoot, "Image: CartelIcon");
        this.uiImageCartelIconOverlay = Helper.FindInChildren<UIImage>((MonoBehaviour)this.uiElementCartelRoot, "Image: CartelIconOverlay");
        this.uiImageCartelLeagueIcon = Helper.FindInChildren<UIImage>((MonoBehaviour)this.uiElementCartelRoot, "Image: CartelLeagueIcon");
        this.uiSystemTextCartelName = Helper.FindInChildren<UISystemText>((MonoBehaviour)this.uiElementCartelRoot, "SystemText: CartelName");
        this.uiTextBlockCartelRank = Helper.FindInChildren<UITextBlock>((MonoBehaviour)this.uiElementCartelRoot, "TextBlock: CartelRank");
        // Binding only connects the click to OnCartelAction; the handlers become active when
        // AddButtonHandlers runs in Begin.
        this.buttonCartelAction.Bind(Helper.FindInChildren<UIButton>((MonoBehaviour) this.uiElementCartelRoot, "Button: CartelAction"), new System.Action<UIControl>(this.OnCartelAction), XUIButton.StateType.AnimateBorderColours);

        this.uiScrollViewerMain = Helper.FindInChildren<UIScrollViewer>(sceneRootNode, "ScrollViewer: Main");
        
        this.uiVIPOverlay = Helper.FindInChildren<UIGrid>(sceneRootNode, "Grid:VipOverlay");
        this.uiVIPLevel = Helper.FindInChildren<UIImage>(sceneRootNode, "Image:VipLevel");

        this.meshGoldShopFlare = Helper.FindInChildren<MeshRenderer>(sceneRootNode, "HUD_GoldShopFlare01");
        this.meshCharacterQuad = Helper.FindInChildren<MeshRenderer>(sceneRootNode, "Quad");

        // Slots are created in order, so index 0 is slot 1, which Populate fills first.
        this.weaponSlots.Add(new WeaponSlot(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Weapon slot 1")));
        this.weaponSlots.Add(new WeaponSlot(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Weapon slot 2")));
        this.weaponSlots.Add(new WeaponSlot(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Weapon slot 3")));
        this.weaponSlots.Add(new WeaponSlot(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Weapon slot 4")));
        this.weaponSlots.Add(new WeaponSlot(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Weapon slot 5")));

        // Each link panel installs its own button handlers inside Bind, so unlike the cartel
        // button they are live from binding onward.
        this.linkPanelAttributes.Bind(Helper.FindInChildren(sceneRootNode, "Border: Attributes"), new System.Action<UIControl>(this.OnClickLinkAttributes));
        this.linkPanelCardCollection.Bind(Helper.FindInChildren(sceneRootNode, "Border: CardCollection"), new System.Action<UIControl>(this.OnClickLinkCardCollection));
        this.linkPanelTrophies.Bind(Helper.FindInChildren(sceneRootNode, "Border: Trophies"), new System.Action<UIControl>(this.OnClickLinkTrophies));
    }

    public override void Begin(MenuController menuController, int prevMode)
    {
        // Begin assumes Bind has already run, because InitMenuScene writes to the cartel and
        // shutter elements found there.
        base.Begin(menuController, prevMode);
        this.RegisterEventListeners();
        // InitMenuScene blanks the cartel and makes the shutter opaque before any data arrives, so
        // later fades start from hidden.
        this.InitMenuScene(menuController);
        this.AddButtonHandlers();
        ModalTopStripDialog.ShowBackButton( null );
        MenuController.EnableSkyboxCamera(true);
    }

    /// <summary>
    /// Horizontal spin speed of the character preview. Only its x component is used, and it keeps
    /// decaying after a drag ends, so the model coasts to a stop.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    // these fields are used to support rotating the current character preview within the UI camera view
    private bool mouseDragActive;
    private Vector3 previousMouseDragPos;
    private Vector3 currentMouseDragPos;
    private Vector3 initialMouseDragPos;

    /// <summary>
    /// Runs every frame: spins the character preview from mouse drags, keeps its crowns in step
    /// with the halo times, toggles vertical scrolling, and steps any active fades.
    /// </summary>
    public override void Update( MenuController menuController )
    {
        base.Update( menuController );

        if( this.playerRoot != null )
        {
            {
                // modify velocity
                velocity *= 0.9f;

                // Stays 0 unless a drag is in progress this frame.
                float maxMouseDrag = 0.0f;

                if( mouseDragActive == false )
                {
                    if( Input.GetMouseButtonDown(0) )
                    {
                        Camera sceneCamera = MenuController.GetSceneCamera(MenuController.CurrentPrimaryMenuScene());
                        Ray ray = sceneCamera.ScreenPointToRay(Input.mousePosition);
                        RaycastHit hit;
                        // A drag starts only when the press hits no collider within 1000 units
                        // along the scene camera ray, so clicks on scene objects do not spin the
                        // character.
                        bool hitSceneObject = Physics.Raycast(ray.origin, ray.direction, out hit, 1000.0f);

                        if( ! hitSceneObject )
                        {
                            this.mouseDragActive = true;
                            // All three positions start at the press point: previous tracks motion
                            // from frame to frame, and initial measures the total drag.
                            this.previousMouseDragPos = Input.mousePosition;
                            this.currentMouseDragPos = Input.mousePosition;
                            this.initialMouseDragPos = Input.mousePosition;
                        }
                    }
                }
                else if( Input.GetMouseButtonUp(0) )
                {
                    // Releasing the button ends the drag but keeps velocity, so the spin decays
                    // over the following frames.
                    this.mouseDragActive = false;
                }
                else
                {
                    this.currentMouseDragPos = Input.mousePosition;

                    Vector3 snapshotDrag = this.currentMouseDragPos - this.previousMouseDragPos;
                    // Scaling by 1000/Screen.width makes the spin independent of resolution. On a
                    // 2000-pixel-wide screen a 20-pixel move adds 10 to velocity, the same as a
                    // 10-pixel move on a 1000-pixel screen.
                    snapshotDrag *= 1000.0f / Screen.width;
                    this.velocity += snapshotDrag;

                    this.previousMouseDragPos = this.currentMouseDragPos;

                    // Total drag since the press, measured from the current position back to the
                    // start, so dragging left gives a positive x.
                    Vector3 rawMouseDrag = this.initialMouseDragPos - this.currentMouseDragPos;
                    float rawMouseDragX = rawMouseDrag.x;

                    // get horizontal only mouse drag divided
                    float snapshotMouseXDraggedDivided = rawMouseDragX / Screen.width;
                    // Example: a 300-pixel leftward drag on a 1000-pixel screen gives 0.3, which
                    // becomes 42 below. The clamp limits the result to plus or minus 70.
                    float snapshotMouseXClamped = Mathf.Clamp( snapshotMouseXDraggedDivided, -0.5f, 0.5f );

                    maxMouseDrag = snapshotMouseXClamped * 140.0f;

                    MonoSingletonAuto<CharacterManager>.Instance.debugNrm = rawMouseDragX / Screen.width;
                }

                Vector3 playerRootEulerAngles = playerRoot.transform.eulerAngles;
                float globalCurrentRot = ZALVATIA.Math.DegToRad(playerRootEulerAngles.y);
                float globalTargetRot = ZALVATIA.Math.DegToRad(maxMouseDrag);
                float rotationDiff = ZALVATIA.Math.AngleDiff(globalCurrentRot,globalTargetRot);

                MonoSingletonAuto<CharacterManager>.Instance.debugAng = maxMouseDrag;

                globalCurrentRot += rotationDiff * 0.1f * Time.deltaTime * 60.0f;

                // Applied every frame, dragging or not. The root turns by -velocity.x degrees per
                // second about the up axis; for example, a velocity.x of 30 at 60 fps turns it by
                // -0.5 degrees this frame.
                playerRoot.transform.Rotate( Vector3.up, -velocity.x * Time.deltaTime );
            }

            // maintain player crowns -- done here because the crowns are rendered to the "Player" layer of the UI view
            {
                CharController cc = playerRoot.GetComponent<CharController>();
                if (cc != null)
                {
                    // Each crown shows only while its halo time is still in the future, and it is
                    // drawn on the Player layer. ReleaseCrown calls the same method with false and
                    // layer -1.
                    cc.DoMaintainCrowns( haloPersonalTime.IsInTheFuture(), haloCartelTime.IsInTheFuture(), LayerMask.NameToLayer("Player"), true );
                }
            }
        }

        // Either the viewer or its content may be absent, and then scroll handling is skipped.
        if (this.uiScrollViewerMain != null && this.uiScrollViewerMain.Child != null)
        {
            // disable up/down scroll control if everything is visible, and re-enable it if the content inside got too big
            if (this.uiScrollViewerMain.Child.RenderSize.height <= this.uiScrollViewerMain.RenderSize.height)
            {
                // The visibility check makes the reset run once, when the content first fits,
                // rather than every frame.
                if (this.uiScrollViewerMain.VerticalScrollBarVisibility != UIScrollViewer.ScrollBarVisibilityType.Disabled)
                {
                    // Focus, target and position are reset to zero before scrolling is disabled,
                    // so the content cannot stay scrolled out of view with no way back.
                    this.uiScrollViewerMain.SetFocusPosition(Vector3.zero);
                    this.uiScrollViewerMain.SetTargetPosition(Vector3.zero, false);
                    this.uiScrollViewerMain.ScrollPosition = Vector2.zero;
                    this.uiScrollViewerMain.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Disabled;
                }
            }
            else
            {
                if (this.uiScrollViewerMain.VerticalScrollBarVisibility != UIScrollViewer.ScrollBarVisibilityType.Hidden)
                {
                    this.uiScrollViewerMain.VerticalScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType.Hidden;
                }
            }
        }

        if (this.fadeInAvatar)
        {
            // The avatar fades from the black tint set in Populate, and its red channel serves as
            // the progress value. With a 0.5 s fade duration at 60 fps, each frame adds about
            // 0.033, so it reaches 1 after about 30 frames.
            float amount = this.uiImageAvatar.TintColour.r + Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration;
            if (amount >= 1.0f)
            {
                amount = 1.0f;
                this.fadeInAvatar = false;
            }
            // Avatar and overlay get the same tint so they brighten together.
            this.uiImageAvatar.TintColour = new Color(amount, amount, amount, 255.0f);
            this.uiImageAvatarOverlay.TintColour = new Color(amount, amount, amount, 255.0f);
        }

        if (this.fadeInCartel)
        {
            // Progress is read from the cartel name's alpha, and all five cartel elements get the
            // same value so they appear together.
            float amount = this.uiSystemTextCartelName.FontColour.a + Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration;
            if (amount >= 1.0f)
            {
                amount = 1.0f;
                this.fadeInCartel = false;
            }
            this.uiSystemTextCartelName.FontColour = this.SetAlpha(this.uiSystemTextCartelName.FontColour, amount);
            this.uiTextBlockCartelRank.FontColour = this.SetAlpha(this.uiTextBlockCartelRank.FontColour, amount);
            this.uiImageCartelIcon.TintColour = this.SetAlpha(this.uiImageCartelIcon.TintColour, amount);
            this.uiImageCartelIconOverlay.TintColour = this.SetAlpha(this.uiImageCartelIconOverlay.TintColour, amount);
            this.uiImageCartelLeagueIcon.TintColour = this.SetAlpha(this.uiImageCartelLeagueIcon.TintColour, amount);
        }

        if (this.fadeInCharacter)
        {
            // The shutter fades the other way: from the opaque alpha set by BlankCharacterViewport
            // down to 0, uncovering the character preview.
            float amount = this.uiBorderViewportShutter.Colour.a - Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration;
            if (amount <= 0.0f)
            {
                amount = 0.0f;
                this.fadeInCharacter = false;
            }
            this.uiBorderViewportShutter.Colour = this.SetAlpha(this.uiBorderViewportShutter.Colour, amount);
        }
    }

    /// <summary>
    /// Undoes Begin. Crowns go first while playerRoot is still set; then the avatar resources,
    /// every weapon card and the handlers are torn down.
    /// </summary>
    public override void End(MenuController menuController, int nextMode)
    {
        // release crowns that were added in Update just above
        ReleaseCrown();

        this.DestroyAvatar();
        ModalTopStripDialog.HideBackButton();
        foreach (WeaponSlot weaponSlot in this.weaponSlots) {
          // Cleans up all five slot cards, including those Populate left blank.
          weaponSlot.card.CleanUp();
        }
        this.RemoveButtonHandlers();
        this.RemoveEventListeners();
    }

    /// <summary>
    /// Turns off both crowns on the current preview character. Does nothing when no character has
    /// been shown.
    /// </summary>
    public void ReleaseCrown()
    {
        if( this.playerRoot != null )
        {
            CharController cc = playerRoot.GetComponent<CharController>();
            if (cc != null)
            {
                cc.DoMaintainCrowns( false, false, -1, false );
            }
        }
    }

    public override void Shutdown(MenuController menuController)
    {
        this.buttonCartelAction.RestoreToOriginal();
        base.Shutdown(menuController);
    }

    // XUIButton event management

    protected virtual void AddButtonHandlers()
    {
        this.buttonCartelAction.InstallEventHandlers();
    }

    protected virtual void RemoveButtonHandlers()
    {
        this.buttonCartelAction.RemoveEventHandlers();
    }

    protected virtual void OnCartelAction(UIControl uiControl)
    {
    }

    protected virtual void OnClickLinkAttributes(UIControl uiControl)
    {
    }

    protected virtual void OnClickLinkCardCollection(UIControl uiControl)
    {
    }

    protected virtual void OnClickLinkTrophies(UIControl uiControl)
    {
    }

    protected virtual void OnClickLinkIncome(UIControl uiControl)
    {
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    /// <summary>
    /// Overrides should keep the base call, because the blank cartel and opaque shutter it sets are
    /// the starting points of the fades in Update.
    /// </summary>
    protected virtual void InitMenuScene(MenuController menuController)
    {
        this.BlankCartel();
        this.BlankCharacterViewport();
    }

    /// <summary>
    /// Fills the profile from plain values: header, link panel counts, weapon slots, avatar source,
    /// halo overlay and VIP styling. The cartel is collapsed and the character viewport is left
    /// untouched, so both need separate calls.
    /// </summary>
    protected void Populate(string name, int rankIndex, int leagueIcon, int abilityCardsCount, int accessCardsCount, int propertyCardsCount, string attributesText, string facebookID, string headFriendlyID, int automaticJigsawPieces, int pistolJigsawPieces, int rifleJigsawPieces, int shotgunJigsawPieces, MetaCard automaticBaseCard, MetaCard pistolBaseCard, MetaCard rifleBaseCard, MetaCard shotgunBaseCard, List<MetaCard> cardList, int vipTokens, int trophyCount, ServerTime haloPersonal)
    {
        this.uiSystemTextName.Text = name;
        MenuMode_Helpers.SetRankName(this.uiTextBlockRank, rankIndex);
        this.uiImageLeagueIcon.AtlasSprite = MenuMode_Helpers.GetPlayerLeagueIconFromIndex_Large(leagueIcon);
        // A negative league index collapses the icon instead of showing it.
        this.uiImageLeagueIcon.Visibility = leagueIcon >= 0 ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;

        // The card collection panel shows the sum of access, property and ability cards; for
        // example, 3 + 5 + 2 shows 10.
        this.linkPanelCardCollection.SetValueText((accessCardsCount + propertyCardsCount + abilityCardsCount).ToString());
        this.linkPanelAttributes.SetValueText(attributesText);
        this.linkPanelTrophies.SetValueText(trophyCount.ToString());

        // The cartel stays collapsed until PopulateCartel, PopulateCartelForInvite or ShowCartel
        // makes it visible.
        this.uiElementCartelRoot.Visibility = UIElement.VisibilityType.Collapsed;

        // Every slot is blanked first, so slots not filled below, including the fifth, stay empty
        // instead of showing a previous profile's card.
        foreach (WeaponSlot weaponSlot in this.weaponSlots)
        {
            weaponSlot.ShowBlank();
        }

        // num is the next free slot. Weapon types are packed in the fixed order Automatic, Rifle,
        // Shotgun, Pistol, skipping unavailable ones; for example, if only Rifle and Pistol are
        // available, Rifle goes to slot 0 and Pistol to slot 1.
        int num = 0;

        if( MetaConstsManager.metaConsts.availableWeaponTypes.Contains("Automatic") )
        {
            this.CreateWeaponCard(4003, num, automaticJigsawPieces, automaticBaseCard, cardList);
            ++num;
        }

        if( MetaConstsManager.metaConsts.availableWeaponTypes.Contains("Rifle") )
        {
            this.CreateWeaponCard(4002, num, rifleJigsawPieces, rifleBaseCard, cardList);
            num++;
        }

        if( MetaConstsManager.metaConsts.availableWeaponTypes.Contains("Shotgun") )
        {
            this.CreateWeaponCard(4001, num, shotgunJigsawPieces, shotgunBaseCard, cardList);
            ++num;
        }

        if( MetaConstsManager.metaConsts.availableWeaponTypes.Contains("Pistol") )
        {
            this.CreateWeaponCard(4000, num, pistolJigsawPieces, pistolBaseCard, cardList);
            ++num;
        }

        // The avatar starts as a black atlas image with no fade, and it brightens only once a
        // picture or material arrives.
        this.uiImageAvatar.ImageMaterial = null;
        this.uiImageAvatar.Type = UIImage.ImageType.Atlas;
        this.uiImageAvatar.TintColour = Color.black;
        this.fadeInAvatar = false;

        // A Facebook picture takes priority when logged in with a non-empty id; otherwise a head
        // material is loaded from headFriendlyID.
        if (FB.IsLoggedIn && facebookID != null && facebookID != string.Empty)
        {
            // load profile picture image via facebook in this case
            ZALVATIAFacebookManager.GetProfilePicture(facebookID, 128, 128, new FacebookDelegate(this.OnProfilePictureArrived));
        }
        else if (headFriendlyID != string.Empty)
        {
            string newMaterialAsset = "Assets/Interface/MetaGame_Heist/ProfilePortraits/Materials/1/MET_"+ headFriendlyID + ".mat";

            // materialAsset is set before the load starts, so MaterialLoaded can tell that the
            // request is still wanted.
            materialAsset = newMaterialAsset;
            materialLoaded = false;

            MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset( newMaterialAsset, new AssetManager.AssetLoadedDelegate(MaterialLoaded), CardDefinitionManager.CardGFXType.CharHead);
        }

        // The overlay shows only while the personal halo time is in the future. It starts black so
        // it fades in with the avatar.
        this.uiImageAvatarOverlay.Visibility = haloPersonal.IsInTheFuture() ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
        this.uiImageAvatarOverlay.TintColour = Color.black;

        // VIP styling applies only when the token count maps to a level with playerAccess.
        // Otherwise the badge is hidden, and the flare and character quad get the other pair of
        // tints.
        MetaVIPManager.Info vipInfo = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel( vipTokens );
        if( vipInfo != null && vipInfo.playerAccess )
        {
            // This branch activates the overlay object as well as making it visible; the else
            // branch only hides it.
            this.uiVIPOverlay.gameObject.SetActive( true );
            this.uiVIPOverlay.Visibility = UIElement.VisibilityType.Visible;
            this.uiVIPLevel.AtlasSprite = vipInfo.badgeSprite;

            this.meshGoldShopFlare.material.SetColor("_TintColor", new Color(0.6235294f, 0.4392157f, 0.2941176f, 0.2941176f));
            this.meshCharacterQuad.material.SetColor("_TintColor", new Color(0.5882353f, 0.4156863f, 0.03921569f, 0.5019608f));
        }
        else
        {
            this.uiVIPOverlay.Visibility = UIElement.VisibilityType.Hidden;

            this.meshGoldShopFlare.material.SetColor("_TintColor", new Color(0.07450981f, 0.2039216f, 0.3137255f, 0.2941176f));
            this.meshCharacterQuad.material.SetColor("_TintColor", new Color(0.454902f, 0.6627451f, 1f, 0.5019608f));
        }
    }

    /// <summary>
    /// Returns a copy of the colour with only alpha replaced; every fade uses it.
    /// </summary>
    protected Color SetAlpha(Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// Makes every cartel widget transparent and stops any cartel fade, so a later PopulateCartel
    /// fades them in from zero.
    /// </summary>
    protected void BlankCartel()
    {
        this.uiSystemTextCartelName.FontColour = this.SetAlpha(this.uiSystemTextCartelName.FontColour, 0.0f);
        this.uiTextBlockCartelRank.FontColour = this.SetAlpha(this.uiTextBlockCartelRank.FontColour, 0.0f);
        this.uiImageCartelIcon.TintColour = this.SetAlpha(this.uiImageCartelIcon.TintColour, 0.0f);
        this.uiImageCartelIconOverlay.TintColour = this.SetAlpha(this.uiImageCartelIconOverlay.TintColour, 0.0f);
        this.uiImageCartelLeagueIcon.TintColour = this.SetAlpha(this.uiImageCartelLeagueIcon.TintColour, 0.0f);
        this.fadeInCartel = false;
    }

    /// <summary>
    /// Fills the cartel panel for a member, labels the button with the view text and starts the
    /// fade. The fade starts from the current name alpha, so without an earlier BlankCartel it can
    /// finish at once.
    /// </summary>
    protected void PopulateCartel(MetaUTF8String name, MetaCartelRank rank, int icon, int leagueIcon, ServerTime cartelHalo)
    {
        this.uiSystemTextCartelName.Text = (string)name;
        this.uiTextBlockCartelRank.Text = MenuMode_Helpers.GetCartelRankAsText(rank);
        this.uiImageCartelIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(icon);
        // The halo overlay sprite shows only while the cartel halo time is in the future.
        this.uiImageCartelIconOverlay.AtlasSprite = cartelHalo.IsInTheFuture() ? "Top_Cartel" : string.Empty;
        this.uiImageCartelLeagueIcon.AtlasSprite = MenuMode_Helpers.GetCartelLeagueIconFromIndex_Large(leagueIcon);
        this.buttonCartelAction.SetManagedText("PROFILE_CartelAction_View_ButtonText");
        this.uiElementCartelRoot.Visibility = UIElement.VisibilityType.Visible;
        this.fadeInCartel = true;
    }

    protected void ShowCartel()
    {
        this.uiElementCartelRoot.Visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>
    /// Shows the cartel panel with every field cleared and the button set to the invite text,
    /// enabled or disabled by inviteEnabled.
    /// </summary>
    protected void PopulateCartelForInvite(bool inviteEnabled)
    {
        this.uiSystemTextCartelName.Text = string.Empty;
        this.uiTextBlockCartelRank.Text = string.Empty;
        this.uiImageCartelIcon.AtlasSprite = string.Empty;
        this.uiImageCartelIconOverlay.AtlasSprite = string.Empty;
        this.uiImageCartelLeagueIcon.AtlasSprite = string.Empty;
        this.buttonCartelAction.SetManagedText("PROFILE_CartelAction_Invite_ButtonText");
        this.buttonCartelAction.EnableButton(inviteEnabled);
        this.uiElementCartelRoot.Visibility = UIElement.VisibilityType.Visible;
        this.fadeInCartel = true;
    }

    /// <summary>
    /// Facebook picture callback: wraps the received texture in a new material owned by this class,
    /// which DestroyAvatar later destroys together with the texture.
    /// </summary>
    protected void OnProfilePictureArrived(FBResult result)
    {
        this.avatarTexture = result.Texture;
        this.avatarMaterial = new Material(Shader.Find("ZALVATIA/GUI/Diffuse"));
        this.avatarMaterial.name = result.Text;
        this.avatarMaterial.mainTexture = this.avatarTexture;
        this.uiImageAvatar.ImageMaterial = this.avatarMaterial;
        this.uiImageAvatar.Type = UIImage.ImageType.Material;
        this.fadeInAvatar = true;
    }

    /// <summary>
    /// Resets the avatar to a black atlas image and frees what the last Populate acquired: the
    /// Facebook material and texture, and the tracked head material asset.
    /// </summary>
    public void DestroyAvatar()
    {
        this.uiImageAvatar.ImageMaterial = null;
        this.uiImageAvatar.Type = UIImage.ImageType.Atlas;
        this.uiImageAvatar.TintColour = Color.black;
        this.uiImageAvatarOverlay.TintColour = Color.black;
        this.fadeInAvatar = false;

        if (this.avatarMaterial != null)
        {
            UnityEngine.Object.Destroy(this.avatarMaterial);
            this.avatarMaterial = null;
        }
        if (this.avatarTexture != null)
        {
            UnityEngine.Object.Destroy(this.avatarTexture);
            this.avatarTexture = null;
        }
        if (this.materialAsset != string.Empty)
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset(this.materialAsset);
        }
        // Clearing the path also makes any MaterialLoaded callback still pending return without
        // assigning anything.
        this.materialAsset = string.Empty;
    }

    /// <summary>
    /// Head material callback with three outcomes: the avatar was cleared in the meantime and
    /// nothing happens; the asset failed and its load is undone; or the manager accepts it and it
    /// is assigned with a fade-in.
    /// </summary>
    public void MaterialLoaded(AssetRef aref)
    {
        if (this.materialAsset == string.Empty)
        {
            return;
        }
        if (aref.Asset == null)
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
            MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag(aref.AssetPath);
        }
        else if (MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset(aref.AssetPath))
        {
            this.materialAsset = aref.AssetPath;
            this.materialLoaded = true;
            this.AssignMaterial(aref);
        }
        else
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset(aref.AssetPath);
        }
    }

    /// <summary>
    /// Switches the avatar to material mode and starts its fade from black.
    /// </summary>
    private void AssignMaterial(AssetRef aref)
    {
        this.uiImageAvatar.ImageMaterial = (aref.Asset as Material);
        this.uiImageAvatar.Type = UIImage.ImageType.Material;
        this.fadeInAvatar = true;
    }

    /// <summary>
    /// Fills weapon slot pos with the card for externalID and its jigsaw count; a pos beyond the
    /// slot count is ignored. With a base card a click opens the weapon screen; without one it only
    /// previews the card.
    /// </summary>
    protected void CreateWeaponCard(int externalID, int pos, int jigsawPieces, MetaCard baseCard=null, List<MetaCard> profileCardList=null)
    {
        if (pos >= this.weaponSlots.Count)
        {
            return;
        }
        WeaponSlot weaponSlot = this.weaponSlots[pos];
        CardDefinition card = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(externalID);

        weaponSlot.card.OverrideJigsawPieces(jigsawPieces);
        // Stored on the slot so ShowWeapon can read them when the card is clicked.
        weaponSlot.weaponBaseCard = baseCard;
        weaponSlot.profileCardList = profileCardList;
        weaponSlot.card.Populate(card.friendlyID);

        if (baseCard == null)
        {
            weaponSlot.card.EnabledPreviewOnClick();
        }
        else
        {
            weaponSlot.EnableWeaponOnClick();
        }

        weaponSlot.ShowCard();
    }

    private void RegisterEventListeners()
    {
    }
    
    private void RemoveEventListeners()
    {
    }

    /// <summary>
    /// Makes the shutter fully opaque and cancels any character fade, hiding the preview until
    /// ShowCharacter_Async finishes.
    /// </summary>
    protected void BlankCharacterViewport()
    {
        this.uiBorderViewportShutter.Colour = this.SetAlpha(this.uiBorderViewportShutter.Colour, 1.0f);
        this.fadeInCharacter = false;
    }

    /// <summary>
    /// Derives the part ids and the body type from a single character card, then builds the preview
    /// asynchronously.
    /// </summary>
    protected void ShowCharacter(MetaCard characterCard, CraftCharacterContext ctx)
    {
        int[] partIDs = MonoSingletonAuto<CharacterManager>.Instance.CraftCharacterPartIDsFromCharacterCards(new MetaCard[] { characterCard });
        CharacterCardDefinition cardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(characterCard.externalID) as CharacterCardDefinition;
        string bodyType = cardDefinition.bodyType;
        // The coroutine is started on the MenuController instance so the build can wait across
        // frames.
        MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowCharacter_Async(bodyType, partIDs, ctx));
    }

    protected void ShowCharacter(string bodyKey, int[] externalIDs, CraftCharacterContext ctx)
    {
        MonoSingleton<MenuController>.Instance.StartCoroutine(this.ShowCharacter_Async(bodyKey, externalIDs, ctx));
    }

    /// <summary>
    /// Releases the craft character of every available body type in the given context, not just the
    /// one shown.
    /// </summary>
    protected void ReleaseCharacters( CraftCharacterContext ctx )
    {
        foreach( string bodyKey in MonoSingletonAuto<CharacterManager>.Instance.AvailableCharacterTypes )
        {
            MonoSingletonAuto<PlayerManager>.Instance.ReleaseCraftCharacter( ctx, bodyKey );
        }
    }

    // builds the character preview from the given parts, then fades it in once its props have been created

    private IEnumerator ShowCharacter_Async( string bodyKey, int[] partIDs, CraftCharacterContext ctx )
    {
        // Set by the props callback below, and the loop waits on it. playerRoot is assigned before
        // the props load, so Update can already rotate the model while the shutter still hides it.
        bool completed = false;

        CraftCharacterContext context = ctx;

        // step 1: request the craft character for this body type
        CharacterManager.CraftCharacter character = MonoSingletonAuto<PlayerManager>.Instance.CraftingCharacter( context, bodyKey );

        // step 2: use the player's root as the character staging area within the scene
        this.playerRoot = MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot( context, bodyKey );

        // step 3: build the character body from the given parts
        character.UpdateFromParts( partIDs );

        // step 4: load and create the character's props (e.g. crowns)
        MonoSingletonAuto<PlayerManager>.Instance.LoadAndCreateCraftCharacterProps( context, MonoSingletonAuto<PlayerManager>.Instance.UIPlayerRoot( context, bodyKey ), bodyKey, true, () =>
        {
            // The flag is captured by the closure and read by the loop below; the callback returns
            // true to the loader.
            completed = true;
            return true;
        });

        // wait for everything to be instantiated into the scene staging area
        while( completed != true )
        {
            // Yields one frame at a time; if the callback never runs, the shutter never opens.
            yield return null;
        }

        // Only now does the shutter start fading out.
        this.fadeInCharacter = true;
    }

    /// <summary>
    /// Wraps one clickable summary panel: a value text, an optional notification icon and an
    /// optional action button, each looked up under the panel root.
    /// </summary>
    protected sealed class LinkPanel
    {
        protected GameObject goRoot;
        protected UITextBlock uiTextBlockValue;
        protected NotificationIcon notificationIcon;
        protected XUIButton buttonAction;

        public void Bind(GameObject goParent, System.Action<UIControl> onClick)
        {
            this.goRoot = goParent;
            this.uiTextBlockValue = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Value");
            UIElement uiElement = Helper.FindInChildren<UIElement>(this.goRoot, "Grid: NIcon");
            // A panel without these children has no icon or button, and UpdateNotification then
            // does nothing.
            if (uiElement != null)
            {
                this.notificationIcon = new NotificationIcon(uiElement, null, null);
            }
            UIButton uiButton = Helper.FindInChildren<UIButton>(this.goRoot, "Button: Action");
            if (uiButton != null)
            {
                this.buttonAction = new XUIButton();
                this.buttonAction.Bind( uiButton, onClick, XUIButton.StateType.AnimateBorderColours );
                this.buttonAction.InstallEventHandlers();
            }
        }

        public void SetValueText(string text)
        {
            this.uiTextBlockValue.Text = text;
        }

        public void UpdateNotification( bool hasPending )
        {
            if( this.notificationIcon != null ) this.notificationIcon.Update(hasPending);
        }
    }

    /// <summary>
    /// One weapon slot holding a card and a blank placeholder; ShowBlank and ShowCard each show one
    /// and hide the other.
    /// </summary>
    protected sealed class WeaponSlot
    {
        public UIElement uiRoot;
        public UIElement uiBlank;
        public XUICard card = new XUICard();

        public MetaCard weaponBaseCard;
        public List<MetaCard> profileCardList;

        public WeaponSlot(UIElement uiRoot)
        {
            this.uiRoot = uiRoot;
            this.uiBlank = Helper.FindInChildren<UIElement>((MonoBehaviour) this.uiRoot, "Border: Blank");

            // The card is bound to the child named Card under the slot root.
            card.Bind( Helper.FindInChildren((GameObject) this.uiRoot.gameObject, "Card"), true );
        }

        public void ShowBlank()
        {
            this.card.SetVisibility(UIElement.VisibilityType.Hidden);
            this.uiBlank.Visibility = UIElement.VisibilityType.Visible;
        }

        public void ShowCard()
        {
            this.card.SetVisibility(UIElement.VisibilityType.Visible);
            this.uiBlank.Visibility = UIElement.VisibilityType.Hidden;
        }

        public void EnableWeaponOnClick()
        {
            this.card.EnableClick(new Action<UIControl>(this.ShowWeapon), true);
        }

        /// <summary>
        /// Opens the weapon screen for this slot's base card. Does nothing without a base card, or
        /// when the weapon mode is not a MenuMode_WeaponExternal.
        /// </summary>
        public void ShowWeapon(UIControl control)
        {
            if (weaponBaseCard != null)
            {
                MenuMode_WeaponExternal weaponMode = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.weaponExternal) as MenuMode_WeaponExternal;

                if (weaponMode != null)
                {
                    // The base weapon and card list are handed over before the transition, so the
                    // weapon mode has them when it is entered.
                    weaponMode.SetBaseWeapon(weaponBaseCard, profileCardList);
                    MenuController.TransitionToMode(MenuController.MenuModes.weaponExternal);
                }
            }
        }
    }
}
