/*
 * Builds a player row from a prefab and fills it with name, info text, level progress, trophies
 * and VIP badge. CreateAndBind must run before Populate, since Populate writes into the child
 * widgets it caches. The avatar comes from one of two asynchronous paths: a Facebook profile
 * picture wrapped in a new material, or a head-part material loaded through CardMaterialManager.
 * Either callback switches the avatar image to material mode. materialAsset tracks the requested
 * head material, so DestroyAvatar (called through CleanUp) can release it, and a load callback
 * that arrives after cleanup is ignored.
 */
using UnityEngine;

public class PlayerInfoPanel
{
	protected GameObject goPanel;
    protected UIBorder uiBorderBkgnd;
    protected UIBorder uiBorderBkgndDark;
    protected UIBorder uiBorderAvatarEdge;
    protected UIImage uiImageAvatar;
    protected UIImage uiImageAvatarOverlay;
    protected UIImage uiImageNameIcon;
    protected UIImage uiImageInfoIcon;
    protected UIImage uiImageLevelBar;
    protected UITextBlock uiTextBlockLeaderboard;
    protected UISystemText uiSystemTextName;
    protected UISystemText uiSystemTextInfo;
    protected UITextBlock uiTextBlockLevel;
    protected UITextBlock uiTextBlockTrophies;
    protected UIGrid uiGridLevel;
    protected UIGrid uiGridVIP;
    protected UIImage uiImageVIP;
    /// <summary>
    /// Bound to the child Button: Menu, not the panel root, so only that button raises OnClickMenu.
    /// </summary>
    protected XUIButton buttonMenu = new XUIButton();

    /// <summary>
    /// Created in OnProfilePictureArrived and owned by this panel; DestroyAvatar destroys it
    /// together with avatarTexture.
    /// </summary>
    protected Material avatarMaterial;
    protected Texture2D avatarTexture;
    /// <summary>
    /// Asset path of the requested head material. When it is empty, MaterialLoaded ignores its
    /// result, which is how DestroyAvatar cancels a pending load.
    /// </summary>
    protected string materialAsset = "";
    protected bool materialLoaded = false;

    // Member colors.
    private static Color colorDefaultBkgnd     = new Color32(33,34,36,255);
    private static Color colorDefaultBkgndDark = new Color32(24,24,24,255);
    private static Color colorOwnBkgnd         = new Color32(30,63,74,255);
    private static Color colorOwnBkgndDark     = new Color32(22,45,53,255);

    public void CreateAndBind(UIStackPanel uiParent)
	{
		// Uses the cartel player item prefab; each call gives this panel its own copy.
		goPanel = (GameObject)GameObject.Instantiate( MonoSingleton<MenuController>.Instance.uiPrefabs.prefabCartelPlayerItem );
        UIElement uiElement = goPanel.GetComponent<UIElement>();
        uiParent.AddChild( uiElement );

        uiBorderBkgnd = Helper.FindInChildren<UIBorder>( goPanel, "Border: Bkgnd" );
        uiBorderBkgndDark = Helper.FindInChildren<UIBorder>( goPanel, "Border: Bkgnd Dark" );
        uiBorderAvatarEdge = Helper.FindInChildren<UIBorder>( goPanel, "Border: Avatar Edge" );
        uiImageAvatar = Helper.FindInChildren<UIImage>( goPanel, "Image: Avatar" );
        uiImageAvatarOverlay = Helper.FindInChildren<UIImage>( goPanel, "Image: Avatar Overlay" );
        uiImageNameIcon = Helper.FindInChildren<UIImage>( goPanel, "Image: Name Icon" );
        uiImageInfoIcon = Helper.FindInChildren<UIImage>( goPanel, "Image: Info Icon" );
        uiImageLevelBar = Helper.FindInChildren<UIImage>( goPanel, "Image: LevelBar" );
        uiTextBlockLeaderboard = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Leaderboard" );
        uiSystemTextName = Helper.FindInChildren<UISystemText>( goPanel, "SystemText: Name" );
        uiSystemTextInfo = Helper.FindInChildren<UISystemText>( goPanel, "SystemText: Info" );
        uiTextBlockLevel = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Level" );
        uiTextBlockTrophies = Helper.FindInChildren<UITextBlock>( goPanel, "TextBlock: Trophies" );
        uiGridLevel = Helper.FindInChildren<UIGrid>( goPanel, "Grid: Level" );
        uiImageVIP = Helper.FindInChildren<UIImage>( goPanel, "Image: VIP" );
        uiGridVIP = Helper.FindInChildren<UIGrid>( goPanel, "Grid: VIP" );

        buttonMenu.Bind( Helper.FindInChildren<UIButton>(goPanel, "Button: Menu"), OnClickMenu, XUIButton.StateType.AnimateBorderColours );
        buttonMenu.InstallEventHandlers();
	}
	
    public void Populate(
        MetaUTF8String playerName, 
        UIAtlas playerNameIconAtlas,
        string playerNameIconAtlasSprite,
        MetaUTF8String playerInfoText,
        UIAtlas playerInfoIconAtlas,
        string playerInfoIconAtlasSprite,
        int playerXP,
        int playerTrophies,
        MetaID playerProfileID,
        string playerFaceBookID,
        int playerVIPTokens,
		int playerHeadExternalID,
        string position,
        bool showMenu )
    {
        // The position string is shown as given in the leaderboard text.
        uiTextBlockLeaderboard.Text = position;
        uiSystemTextName.Text = playerName;
        // The name icon shows only with an atlas and a non-empty sprite name; otherwise it is
        // collapsed so no icon from an earlier populate lingers.
        if( playerNameIconAtlas != null && playerNameIconAtlasSprite != null && playerNameIconAtlasSprite.Length > 0 )
        {
            uiImageNameIcon.Atlas = playerNameIconAtlas;
            uiImageNameIcon.AtlasSprite = playerNameIconAtlasSprite;
            uiImageNameIcon.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiImageNameIcon.Visibility = UIElement.VisibilityType.Collapsed;
        }

        uiSystemTextInfo.Text = playerInfoText;
        // Same rule for the info icon.
        if( playerInfoIconAtlas != null && playerInfoIconAtlasSprite != null && playerInfoIconAtlasSprite.Length > 0 )
        {
            uiImageInfoIcon.Atlas = playerInfoIconAtlas;
            uiImageInfoIcon.AtlasSprite = playerInfoIconAtlasSprite;
            uiImageInfoIcon.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiImageInfoIcon.Visibility = UIElement.VisibilityType.Collapsed;
        }

        // Work out the player's level.
        int playerLevel = 0;
        float playerPerc = 0.0f;
        // For the local player (the ID matches GetAnalID), level and progress come from
        // PlayerPromotionData's own state and playerXP is ignored; other players derive both from
        // the XP passed in. The same test picks the own or default background colours.
        if ( playerProfileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID() )
        {
            playerLevel = PlayerPromotionData.GetLevel();
            playerPerc = PlayerPromotionData.GetNormalisedLevelProgress();

            uiBorderBkgnd.Colour = colorOwnBkgnd;
            uiBorderBkgndDark.Colour = colorOwnBkgndDark;
        }
        else
        {
            playerLevel = PlayerPromotionData.GetLevel( playerXP );
            playerPerc = PlayerPromotionData.GetNormalisedLevelProgress( playerXP );

            uiBorderBkgnd.Colour = colorDefaultBkgnd;
            uiBorderBkgndDark.Colour = colorDefaultBkgndDark;
        }

        // Rank is derived from level and is used only to tint the level bar.
        int playerRank = MenuMode_Helpers.GetRank(playerLevel);

        // Clamp01 keeps the fill in the range 0 to 1: a progress of 1.3 fills the bar fully, and
        // -0.2 leaves it empty.
        uiImageLevelBar.FillAmount = Mathf.Clamp01( playerPerc );
        uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(playerRank);
        uiTextBlockLevel.Text = string.Format( "{0}", playerLevel );
        uiTextBlockTrophies.Text = string.Format( "{0}", playerTrophies );
        buttonMenu.SetActive( showMenu );
        uiImageVIP.AtlasSprite = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel( playerVIPTokens ).badgeSprite;
        // Default to show the level grid and not show the VIP logo.
        uiGridVIP.Visibility = UIElement.VisibilityType.Hidden;
        uiGridLevel.Visibility = UIElement.VisibilityType.Visible;

        // Hide the avatar edge border by default
        uiImageAvatar.ImageMaterial = null;
        // Switching back to atlas mode with no material clears any avatar from an earlier Populate
        // before a new one loads.
        uiImageAvatar.Type = UIImage.ImageType.Atlas;
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Hidden;
        uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Hidden;

        // The Facebook picture is requested only when logged in and the ID is non-empty; the 128
        // by 128 result arrives later in OnProfilePictureArrived. In that case the head path is
        // skipped entirely.
        if( FB.IsLoggedIn && playerFaceBookID != null && playerFaceBookID != string.Empty )
        {
            ZALVATIAFacebookManager.GetProfilePicture( playerFaceBookID, 128, 128, OnProfilePictureArrived );
        }
        else
        {
            // Not logged into FB so try to use the head.
            string partSpriteName = string.Empty;
            // A head ID of 0 skips the lookup. The definition must be a
            // CharacterPartCardDefinition whose bodyPart is Head, otherwise no sprite name is
            // taken and the avatar keeps its atlas sprite.
            if( playerHeadExternalID != 0 )
            {
                CharacterPartCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID( playerHeadExternalID ) as CharacterPartCardDefinition;
                if( def != null && def.bodyPart == "Head" )
                {
                    partSpriteName = def.friendlyID;
                }
            }

            if( partSpriteName != string.Empty )
            {
                // The material path is built from the head's friendlyID. materialAsset is set
                // before LoadAsset so that MaterialLoaded sees the load as still pending.
                string partMat = "Assets/Interface/MetaGame_Heist/ProfilePortraits/Materials/" + 1 + "/MET_" + partSpriteName + ".mat";
                materialAsset = partMat;
                materialLoaded = false;
                MonoSingletonAuto<CardMaterialManager>.Instance.LoadAsset( partMat, MaterialLoaded, CardDefinitionManager.CardGFXType.CharHead );
            }
        }
    }
    public void PopulateAvatarEdge( Color edgeColour )
    {
        uiBorderAvatarEdge.Colour = edgeColour;
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Visible;
    }
    public void PopulateAvatarOverlay( UIAtlas atlas, string sprite )
    {
        uiImageAvatarOverlay.Atlas = atlas;
        uiImageAvatarOverlay.AtlasSprite = sprite;
        uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Visible;
    }
    public void AddSpacerAbove( int spacer )
    {
        UIElement uiElement = goPanel.GetComponent<UIElement>();
        // Adds to the current top margin, so calls accumulate: a top of 4 plus 10 gives 14.
        uiElement.Margin = new RectOffset( uiElement.Margin.left, 
                                           uiElement.Margin.right, 
                                           uiElement.Margin.top + spacer,
                                           uiElement.Margin.bottom );
    }
    public virtual void ToggleRespectVIP( bool vip )
    {
        // An empty badge sprite means there is no VIP badge to show, so the level grid stays
        // visible even when vip is requested.
        if ( uiImageVIP.AtlasSprite == "" ) vip = false;

        // The two grids swap places: showing the VIP grid hides the level grid, and the reverse.
        uiGridVIP.Visibility = vip ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
        uiGridLevel.Visibility = vip ? UIElement.VisibilityType.Hidden : UIElement.VisibilityType.Visible;
    }
    public virtual void CleanUp()
    {
        // The dynamic avatar objects and the head material reference are released here.
        DestroyAvatar();
    }

    // Called when FB arrives
    private void OnProfilePictureArrived( FBResult result )
    {
        // Each arrival builds a new Material on the named GUI diffuse shader, uses the picture as
        // its main texture and names it from result.Text.
        avatarTexture = result.Texture;
        
        avatarMaterial = new Material( Shader.Find("ZALVATIA/GUI/Diffuse") );
        avatarMaterial.name = result.Text;
        avatarMaterial.mainTexture = avatarTexture;

        uiImageAvatar.ImageMaterial = avatarMaterial;
        uiImageAvatar.Type = UIImage.ImageType.Material;
    }
    
    // Called to destroy dynamic objects
    private void DestroyAvatar()
    {
        // Only the Facebook path creates these objects; the head material belongs to
        // CardMaterialManager and is released with RemoveAsset instead of Destroy.
        if( avatarMaterial != null )
        {
            Object.Destroy( avatarMaterial );
            avatarMaterial = null;
        }
        
        if( avatarTexture != null )
        {
            Object.Destroy( avatarTexture );
            avatarTexture = null;
        }

        if( materialAsset != string.Empty )
        {
            MonoSingletonAuto<CardMaterialManager>.Instance.RemoveAsset( materialAsset );
        }
        // Clearing materialAsset also cancels a pending head load, because MaterialLoaded returns
        // early when it is empty.
        materialAsset = string.Empty;
        
        uiImageAvatar.Type = UIImage.ImageType.Atlas;
    }

    // Called when the card material arrives (via named delegate for future unhooking)
    private void MaterialLoaded( AssetRef aref )
    {
        // Was the mat load cancelled
        if( materialAsset == string.Empty )
        {
            return;
        }

        // Failed to load?
        if( aref.Asset == null )
        {
            // Clear the loading flag in the system
            // Remove the system ref count as we never added one
            MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset( aref.AssetPath );
            MonoSingletonAuto<CardMaterialManager>.Instance.ClearLoadingFlag( aref.AssetPath );
        }
        else
        {
            // The act of trying to add prevents premature unloading in cases where the assigned asset is already
            // registered. e.g. Juggled cards or shared assets
            if( MonoSingletonAuto<CardMaterialManager>.Instance.AddAsset( aref.AssetPath ) )
            {
                // Only a successful AddAsset records the path and assigns the material; when
                // AddAsset fails, the load's reference is dropped below and the avatar stays as it
                // was.
                materialAsset = aref.AssetPath;
                materialLoaded = true;
                AssignMaterial( aref );
            }
            else
            {
                // If we found the ref was already known (someone else userd the asset as we were loading) then clear our ref
                MonoSingletonAuto<CardMaterialManager>.Instance.UnLoadAsset( aref.AssetPath );
            }
        }
    }
    
    // Assign the loaded material to the avatar image
    private void AssignMaterial( AssetRef aref )
    {
        // The as-cast gives null if the asset is not a Material.
        uiImageAvatar.ImageMaterial = (aref.Asset as Material);
        uiImageAvatar.Type = UIImage.ImageType.Material;
    }

    // Event handlers
    protected virtual void OnClickMenu( UIControl uiControl )
    {
        // NOP, so the bound delegate is never null.
    }
}
