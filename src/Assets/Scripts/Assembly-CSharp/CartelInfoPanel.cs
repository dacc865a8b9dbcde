/*
 * Builds a clickable cartel summary row from a prefab and fills it from cartel data. CreateAndBind
 * must run first: it instantiates the prefab under a parent, hooks up the click handler and caches
 * the child widgets by name. Every Populate and PopulateAvatar call writes into those cached
 * references. The short Populate overload unpacks a MetaCartel into the long overload, which
 * stores the cartel ID, tints the backgrounds and resets the avatar edge and overlay, so a reused
 * panel keeps no leftover decoration. A click opens the cartel view for the stored ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class CartelInfoPanel
{
    /// <summary>
    /// Set by the long Populate and read only by OnClick, which uses it to decide whether to
    /// navigate.
    /// </summary>
    private MetaID cartelInternalID = "";
    
    protected GameObject goPanel;
    private UIBorder uiBorderAvatarEdge;
    private UIImage	uiImageAvatar;
    private UIImage	uiImageAvatarOverlay;
    private UIImage	uiImageNameIcon;
    private UISystemText uiSystemTextName;
    private UITextBlock	uiTextBlockType;
    private UITextBlock	uiTextBlockMembers;
    private UITextBlock	uiTextBlockPosition;
    private UITextBlock uiTextBlockTrophies;
    private UIGrid uiGridInfo;
    private UIGrid uiGridPosition;
    private UIImage uiImageVIP;
    private UIImage uiImagePositionIcon;
    /// <summary>
    /// Replaced in CreateAndBind by every child border with the matching name, so Populate can tint
    /// any number of background pieces in one loop.
    /// </summary>
    private List<UIBorder> borderBkgndList = new List<UIBorder>();
    private List<UIBorder> borderBkgndDarkList = new List<UIBorder>();
    private XUIButton buttonAction = new XUIButton();

    // Member colors.
    private static Color colorDefaultBkgnd     = new Color32(33,34,36,255);
    /// <summary>
    /// The Default pair is used for other cartels and the Own pair for the player's own cartel;
    /// each pair has a darker shade for the Dark borders.
    /// </summary>
    private static Color colorDefaultBkgndDark = new Color32(24,24,24,255);
    private static Color colorOwnBkgnd         = new Color32(30,63,74,255);
    private static Color colorOwnBkgndDark     = new Color32(22,45,53,255);

    public void CreateAndBind( UIElement uiParent )
    {
        // Each call instantiates a fresh copy of the prefab, so each panel owns its own widget
        // tree.
        goPanel = (GameObject)GameObject.Instantiate( MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCartelInfoPanel );
        uiParent.AddChild( goPanel.GetComponent<UIElement>() );
        
        // The UIButton on the panel root is the click target, so the whole row responds with
        // OnClick.
        buttonAction.Bind( goPanel.GetComponent<UIButton>(), OnClick, XUIButton.StateType.AnimateBorderColours );
        buttonAction.InstallEventHandlers();
        
        // FindAllInChildren gathers every border with this name; the copies go into lists that
        // Populate iterates.
        borderBkgndList = new List<UIBorder>( Helper.FindAllInChildren<UIBorder>( goPanel, "Border: Bkgnd" ) );
        borderBkgndDarkList = new List<UIBorder>( Helper.FindAllInChildren<UIBorder>( goPanel, "Border: Bkgnd Dark" ) );
        
        // These names must match the child object names in the prefab for the fields to be bound.
        uiBorderAvatarEdge = Helper.FindInChildren<UIBorder>( goPanel, "Border: Avatar Edge" );
        uiImageAvatar = Helper.FindInChildren<UIImage>( goPanel, "Image: Icon" );
        uiImageAvatarOverlay = Helper.FindInChildren<UIImage>( goPanel, "Image: Avatar Overlay" );
        uiImageNameIcon = Helper.FindInChildren<UIImage>( goPanel, "Image: Name Icon" );
        uiGridInfo = Helper.FindInChildren<UIGrid>( goPanel, "Grid:Info" );
        uiGridPosition = Helper.FindInChildren<UIGrid>( goPanel, "Grid:Position" );
        uiSystemTextName = Helper.FindInChildren<UISystemText>( goPanel, "SystemText: Name" );
        uiTextBlockType = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Type" );
        uiTextBlockMembers = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Members" );
        uiTextBlockPosition = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Position" );
        uiTextBlockTrophies = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Trophies" );
        uiImageVIP = Helper.FindInChildren<UIImage>( goPanel, "Image:VIP" );
        uiImagePositionIcon = Helper.FindInChildren<UIImage>( goPanel, "Image: Position Icon" );
    }
    public void Populate( MetaCartel cartelInfo )
    {
        // Gives a cartel list entry a fixed layout: the league icon as the name icon, the access
        // setting as managed type text, no position text or icon, the info grid shown and the
        // position grid hidden.
        Populate( 
            cartelInfo.InternalID,
            cartelInfo.Name,
            MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons, 
            MenuMode_Helpers.GetCartelLeagueIconFromIndex_Small( cartelInfo.IconLeagueCartel ),
            MenuMode_Helpers.GetCartelAccessibilityAsManagedText( cartelInfo.Access ), 
            cartelInfo.Icon, 
            cartelInfo.NumMembers, 
            cartelInfo.Trophies,
            cartelInfo.MaxVIPToken,
            "",
            null,
            "",
            true, 
            false );

        // The Top_Cartel overlay is applied after the long overload because that overload hides
        // the overlay, so the other order would hide it again. It shows only while HaloCartel is
        // still in the future.
        bool isHalo = cartelInfo.HaloCartel.IsInTheFuture();
        if(isHalo) PopulateAvatarOverlay(MonoSingleton<MenuController>.Instance.uiAtlases.atlasUIElementsHeist, "Top_Cartel");
    }
    public void Populate( MetaID cartelID, 
                          MetaUTF8String cartelName, 
                          UIAtlas cartelNameIconAtlas, 
                          string cartelNameIconAtlasSprite, 
                          string cartelInfoText, 
                          int cartelIcon, 
                          int cartelMemberCount, 
                          int cartelTrophies, 
                          int cartelMaxVIPToken,
                          string cartelPosition, 
                          UIAtlas cartelPositionIconAtlas, 
                          string cartelPositionIconAtlasSprite, 
                          bool showInfo, 
                          bool showPosition )
    {
        cartelInternalID = cartelID;
        
        // Colours.
        bool ownCartel = ( cartelID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID );
        // ownCartel compares this ID with the profile's CartelUID. For the player's own cartel the
        // plain backgrounds get (30,63,74) and the dark ones (22,45,53); other cartels get
        // (33,34,36) and (24,24,24).
        Color bkgndColor = ownCartel ? colorOwnBkgnd : colorDefaultBkgnd;
        Color bkgndColorDark = ownCartel ? colorOwnBkgndDark : colorDefaultBkgndDark;
        foreach ( UIBorder border in borderBkgndList )
        {
            border.Colour = bkgndColor;
        }
        foreach( UIBorder border in borderBkgndDarkList )
        {
            border.Colour = bkgndColorDark;
        }

        uiSystemTextName.Text = cartelName;
        // The name icon shows only when an atlas and a non-empty sprite name are both given; a
        // null atlas, or a null or empty sprite, collapses it so no stale icon remains from an
        // earlier populate.
        if( cartelNameIconAtlas != null && cartelNameIconAtlasSprite != null && cartelNameIconAtlasSprite.Length > 0 )
        {
            uiImageNameIcon.Atlas = cartelNameIconAtlas;
            uiImageNameIcon.AtlasSprite = cartelNameIconAtlasSprite;
            uiImageNameIcon.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiImageNameIcon.Visibility = UIElement.VisibilityType.Collapsed;
        }

        // cartelIcon is an index mapped to a sprite name; the atlas already set on the prefab
        // image is kept.
        uiImageAvatar.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex( cartelIcon );
        // cartelInfoText is assigned through TextManagerMessage, not Text; the short overload
        // passes the access setting as managed text here.
        uiTextBlockType.TextManagerMessage = cartelInfoText;
        // Fills the membership template by replacing <VALUE> and <MAX>; for example, 12 members
        // with a cartelMaxMembers of 30 substitutes 12 and 30 into the message.
        uiTextBlockMembers.Text = TextManager.Msg( "CARTEL_Info_Membership" ).Replace( "<VALUE>", cartelMemberCount.ToString() ).Replace( "<MAX>", MetaConstsManager.metaConsts.cartelMaxMembers.ToString() );
        uiTextBlockPosition.Text = cartelPosition;
        uiTextBlockTrophies.Text = string.Format( "{0}", cartelTrophies );
        // The badge sprite comes from the VIP level that the token count maps to.
        uiImageVIP.AtlasSprite = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel( cartelMaxVIPToken ).badgeSprite;

        // Position Icon
        if( cartelPositionIconAtlas != null && cartelPositionIconAtlasSprite != null && cartelPositionIconAtlasSprite.Length > 0 )
        {
            // Same rule as the name icon: an atlas and a non-empty sprite make it visible,
            // otherwise it is collapsed.
            uiImagePositionIcon.Atlas = cartelPositionIconAtlas;
            uiImagePositionIcon.AtlasSprite = cartelPositionIconAtlasSprite;
            uiImagePositionIcon.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiImagePositionIcon.Visibility = UIElement.VisibilityType.Collapsed;
        }

        uiGridInfo.Visibility = showInfo ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
        uiGridPosition.Visibility = showPosition ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
        // The avatar edge and overlay are reset on every Populate, so PopulateAvatarEdge and
        // PopulateAvatarOverlay have to be called after it to show them.
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Collapsed;
        uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Hidden;
    }

    public void PopulateAvatarEdge( Color edgeColour )
    {
        uiBorderAvatarEdge.Colour = edgeColour;
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Visible;
    }
    public void PopulateAvatarOverlay(UIAtlas atlas, string sprite)
    {
        uiImageAvatarOverlay.Atlas = atlas;
        uiImageAvatarOverlay.AtlasSprite = sprite;
        uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Visible;
    }
    public void AddSpacerAbove( int spacer )
    {
        UIElement uiElement = goPanel.GetComponent<UIElement>();
        // Adds to the existing top margin instead of setting it, so repeated calls add up: a top
        // of 4 with a spacer of 10 gives 14, and a second call with 10 gives 24.
        uiElement.Margin = new RectOffset( uiElement.Margin.left, 
                                           uiElement.Margin.right, 
                                           uiElement.Margin.top + spacer,
                                           uiElement.Margin.bottom );
    }
    public void TrackWithTutorialArrow()
    {
        // Anchors the tutorial arrow to the parent of the type text, on its left side.
        UITutorialArrow.Track( uiTextBlockType.Parent, UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 10 );
    }

    // Event handling
    protected virtual void OnClick( UIControl uiControl )
    {
        // Navigation happens only when Valid() accepts the stored ID; subclasses can override this
        // handler to change the click behaviour.
        if( cartelInternalID.Valid() )
        {
            MenuMode_CartelView.ShowWithCartel( cartelInternalID );
        }
    }
}
