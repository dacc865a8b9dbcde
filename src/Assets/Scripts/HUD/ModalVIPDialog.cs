/*
 * Displays the VIP perk table, a token progress bar and five medals, and animates the bar from a
 * previously seen token value up to the current one. Static helpers find the one dialog object
 * named "UIVIP" and open it through InvokeDialog. InvokeDialog binds the UI on first use, seeds
 * shownLevel, draws the first state with Populate and hides the 3D map camera. Afterwards Update
 * raises shownLevel a little each frame, calling Populate and UpdateSparks until it passes the
 * current token count. DismissDialog hides the dialog, calls SetVIPToken on the VIP manager and
 * restores the map camera to its recorded state.
 */
using UnityEngine;
using Fabric;

public sealed class ModalVIPDialog : ModalDialogBase
{
    /// <summary>
    /// Holds the three controls that DoBindings looks up for one cell of the perk table.
    /// </summary>
    public class GridElement
    {
        public UITextBlock textBlock;
        public UIBorder border;
        public UIImage image;
    }

    /// <summary>
    /// Indexed as [perk row, level column]. Rows 0 to 5 follow the grid names in DoBindings, and
    /// columns 0 to 4 are VIP levels 1 to 5. The array stays null until DoBindings runs, and
    /// InvokeDialog uses that null as its "not yet bound" test.
    /// </summary>
    GridElement [,] gridElements;

    private UIGrid uiGridProgressBar;

    private UIImage[] uiImageMedals;
    private UIGrid[] uiGridMedalsOn;
    private UITextBlock[] uiTextMedals;
    private XUIButton buttonGold = new XUIButton();

    private ModalShopDialog shopDialog;

    /// <summary>
    /// The VIP token value the UI currently shows, which is fractional while animating. -1 means
    /// not yet seeded, and both SetInitialVIPLevel and Update test for it.
    /// </summary>
    private float shownLevel = -1f;

    private ZALVATIA.TimelineController timelineSparks;
    /// <summary>
    /// Tracks whether the spark loop is running, so UpdateSparks starts or ends it, and posts its
    /// sounds, only when the state changes.
    /// </summary>
    private bool sparksOn = true;

    /// <summary>
    /// Whether the map camera was active when the dialog opened; DismissDialog passes it back to
    /// EnableMapCamera. If no map camera is found, the value from the previous opening is kept.
    /// </summary>
    private bool mapCameraWasEnabled;

    static int numPerks = 6;

    void Start()
    {
        base.Start();

        if( uiDialogRoot == null )
        {
            return;
        }
    }

    /// <summary>
    /// Looks up every child control by its object name, once; the outer null check makes later
    /// calls do nothing. Row i of gridElements comes from the grid picked by case i. Cells of a row
    /// whose grid is not found are never created.
    /// </summary>
    private void DoBindings()
    {
        if( gridElements == null )
        {
            gridElements = new GridElement[numPerks,5];

            for( int i=0; i<numPerks; ++i )
            {
                GameObject go = null;
                switch( i )
                {
                    case 0:     go = Helper.FindInChildren( gameObject, "Grid: Platinum Mission" ); break;
                    case 1:     go = Helper.FindInChildren( gameObject, "Grid: PVP Consumables" ); break;
                    case 2:     go = Helper.FindInChildren( gameObject, "Grid: Health Restore" ); break;
                    case 3:     go = Helper.FindInChildren( gameObject, "Grid: Free Reshuffles" ); break;
                    case 4:     go = Helper.FindInChildren( gameObject, "Grid: VIP Mission" ); break;
                    case 5:     go = Helper.FindInChildren( gameObject, "Grid: No Adverts" ); break;
                };

                if( go != null )
                {   
                    for( int j=0; j<5; ++j )
                    {
                        if( gridElements[i,j] == null )
                        {
                            gridElements[i,j] = new GridElement();
                        }
                        // Cell j maps to child names ending in L1 to L5, so column 0 is level 1.
                        gridElements[i,j].textBlock = Helper.FindInChildren<UITextBlock>( go, "TextBlock: L" + (j+1) );
                        gridElements[i,j].image = Helper.FindInChildren<UIImage>( go, "Image: L" + (j+1) );
                        gridElements[i,j].border = Helper.FindInChildren<UIBorder>( go, "Border:Grey: L" + (j+1) );
                    }
                }
            }

            // Only the gold button is bound here; AddButtonHandlers installs its handlers each
            // time the dialog opens.
            buttonGold.Bind( Helper.FindInChildren<UIButton>(gameObject, "Button: BottomBanner"), OnClickGold, XUIButton.StateType.AnimateBorderColours );

            uiGridProgressBar = Helper.FindInChildren<UIGrid>(gameObject, "ValueScaler");

            uiImageMedals = new UIImage[5];
            uiImageMedals[0] = Helper.FindInChildren<UIImage>( gameObject, "Image:Pewter" );
            uiImageMedals[1] = Helper.FindInChildren<UIImage>( gameObject, "Image:Copper" );
            uiImageMedals[2] = Helper.FindInChildren<UIImage>( gameObject, "Image:Silver" );
            uiImageMedals[3] = Helper.FindInChildren<UIImage>( gameObject, "Image:Gold" );
            uiImageMedals[4] = Helper.FindInChildren<UIImage>( gameObject, "Image:Platinum" );

            uiGridMedalsOn = new UIGrid[5];
            uiGridMedalsOn[0] = Helper.FindInChildren<UIGrid>( gameObject, "Grid:PewterON" );
            uiGridMedalsOn[1] = Helper.FindInChildren<UIGrid>( gameObject, "Grid:CopperON" );
            uiGridMedalsOn[2] = Helper.FindInChildren<UIGrid>( gameObject, "Grid:SilverON" );
            uiGridMedalsOn[3] = Helper.FindInChildren<UIGrid>( gameObject, "Grid:GoldON" );
            uiGridMedalsOn[4] = Helper.FindInChildren<UIGrid>( gameObject, "Grid:PlatinumON" );

            uiTextMedals = new UITextBlock[5];
            uiTextMedals[0] = Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Pewter" );
            uiTextMedals[1] = Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Copper" );
            uiTextMedals[2] = Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Silver" );
            uiTextMedals[3] = Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Gold" );
            uiTextMedals[4] = Helper.FindInChildren<UITextBlock>( gameObject, "TextBlock:Platinum" );

            timelineSparks = Helper.FindInChildren<ZALVATIA.TimelineController>( gameObject, "ProgressbarSparks" );

        }
    }

    private void AddButtonHandlers()
    {
        buttonGold.InstallEventHandlers();
    }

    private void RemoveButtonHandlers()
    {
        buttonGold.RemoveEventHandlers();
    }

    /// <summary>
    /// Closes this dialog before opening the shop, so the map-camera restore and the SetVIPToken
    /// call run first. The shop opens only if it is found and its camera can be set, and both of
    /// its handlers are cleared.
    /// </summary>
    public void OnClickGold( UIControl uiControl )
    {
        DismissDialog();

        shopDialog = ModalShopDialog.FindDialogObject( "UIRoot:ShopDialog" );
        if( shopDialog != null && shopDialog.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ))
        {
            shopDialog.SetActionHandler( null, true );
            shopDialog.SetCloseHandler( null, true );
            shopDialog.InvokeDialog( false );
        }
    }

    /// <summary>
    /// Order matters here. The dialog root must be found before Modal is set, and bindings must
    /// exist before SetInitialVIPLevel and Populate touch the UI.
    /// </summary>
    public void InvokeDialog(bool showChanges)
    {
        gameObject.SetActive( true );
        FindDialogRoot();
        uiDialogRoot.Modal = true;
        // With sparks marked off and their object deactivated, the first UpdateSparks(true) call
        // restarts the loop and its sounds.
        sparksOn = false;

        if( gridElements == null )
        {
            DoBindings();
        }

        SetInitialVIPLevel();
        ModalTopStripDialog.ShowBackButton( OnClickClose );

        float tokens = MonoSingletonAuto<MetaVIPManager>.Instance.GetCurrVIPToken();
        // With showChanges, the first frame draws shownLevel, which was seeded from the previous
        // token value, so Update can animate up to the current value. Otherwise the current value
        // is drawn at once.
        if(showChanges)
        {
            Populate(shownLevel, true);
        }
        else
        {
            Populate(tokens, true);
        }

        if( timelineSparks != null )
        {
            timelineSparks.gameObject.SetActive( false );
        }

        // hide the 3d map on this screen.
        Camera map3DCamera = MenuController.GetMap3DCamera();
        if( map3DCamera != null )
        {
            // Recorded before the camera is disabled, so the state from before opening is
            // restored, not the hidden one.
            mapCameraWasEnabled = map3DCamera.gameObject.activeInHierarchy;
        }
        MenuController.EnableMapCamera( false );

        AddButtonHandlers();
        ShowDialogAndTopStrip( true );

        // The first-visit tutorial runs only on a plain open, not on one that shows changes.
        if (!showChanges && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstVIPvisit"))
        {
            TutorialDialog.DoFirstVIPVisit();
        }
    }

    /// <summary>
    /// Redraws the whole dialog for a token value that may be fractional. Only the integer part
    /// unlocks columns and medals, while the full value sizes the progress bar. firstUpdate is true
    /// from InvokeDialog and false from Update. It decides whether every unlocked medal replays its
    /// "On" state or only newly unlocked ones are switched on.
    /// </summary>
    void Populate( float currVipToken, bool firstUpdate )
    {
        for(int i=0; i<5; ++i) // not level 0
        {
            MetaVIPManager.Info levelInfo = MonoSingletonAuto<MetaVIPManager>.Instance.GetVIPLevel( i+1 );
            if( levelInfo != null )
            {
                gridElements[0,i].image.AtlasSprite = levelInfo.cartelAccess ? "Tick" : "VIP_Grey_Empty";

                // For count perks, a positive value is shown as text and the image is hidden. Zero
                // or less clears the text and shows the image instead.
                if( levelInfo.freePvPConsume > 0 )
                {
                    gridElements[1,i].textBlock.Text = "" + levelInfo.freePvPConsume;
                    gridElements[1,i].image.Visibility = UIElement.VisibilityType.Hidden;
                }
                else
                {
                    gridElements[1,i].textBlock.Text = string.Empty;
                    gridElements[1,i].image.Visibility = UIElement.VisibilityType.Visible;
                }

                // Values use 100 as the baseline, so only the excess is shown: 125 displays as
                // "25%", and 100 or less shows the image.
                if( levelInfo.healthRestore > 100 )
                {
                    gridElements[2,i].textBlock.Text = "" + (levelInfo.healthRestore-100) + "%";
                    gridElements[2,i].image.Visibility = UIElement.VisibilityType.Hidden;
                }
                else
                {
                    gridElements[2,i].textBlock.Text = string.Empty;
                    gridElements[2,i].image.Visibility = UIElement.VisibilityType.Visible;
                }

                if( levelInfo.freeShuffle > 0 )
                {
                    gridElements[3,i].textBlock.Text = "" + levelInfo.freeShuffle;
                    gridElements[3,i].image.Visibility = UIElement.VisibilityType.Hidden;
                }
                else
                {
                    gridElements[3,i].textBlock.Text = string.Empty;
                    gridElements[3,i].image.Visibility = UIElement.VisibilityType.Visible;
                }

                gridElements[4,i].image.AtlasSprite = levelInfo.playerAccess ? "Tick" : "VIP_Grey_Empty";
                gridElements[5,i].image.AtlasSprite = levelInfo.noGameplayAds ? "Tick" : "VIP_Grey_Empty";
                for (int j = 0; j < numPerks; j++)
                {
                    if (gridElements[j, i].border != null)
                    {
                        // Columns below the integer token count get the lighter border. At 2.7
                        // tokens, levels 1 and 2 (i = 0 and 1) are lit.
                        if (i < (int)currVipToken)
                        {
                            gridElements[j, i].border.Colour = new Color(66 / 255.0f, 66 / 255.0f, 66 / 255.0f, 256 / 255.0f);
                        }
                        else
                        {
                            gridElements[j, i].border.Colour = new Color(44 / 255.0f, 44 / 255.0f, 44 / 255.0f, 256 / 255.0f);
                        }
                    }
                }
            }
        }

        // Zero or negative tokens hide the bar entirely rather than drawing a zero-width column.
        if( currVipToken <= 0f )
        {
            uiGridProgressBar.Visibility = UIElement.VisibilityType.Hidden;
        }
        else
        {        
            // The two star columns split five units. 2.7 tokens gives 2.7 to 2.3, a 54% fill, and
            // any value from 5 up fills the bar. The invalidate calls make the grid redo layout
            // and drawing with the new widths.
            float width = Mathf.Min(currVipToken, 5f);
            uiGridProgressBar.ColumnDefinitions[0].Width = new UIGridLength(width, UIGridUnitType.Star);
            uiGridProgressBar.ColumnDefinitions[1].Width = new UIGridLength(5f-width, UIGridUnitType.Star);            

            uiGridProgressBar.Visibility = UIElement.VisibilityType.Visible;

            uiGridProgressBar.InvalidateArrange();
            uiGridProgressBar.InvalidateMesh();
            uiGridProgressBar.InvalidateMeasure();
            uiGridProgressBar.InvalidateRender();
        }

        for( int i=0; i<uiImageMedals.Length; ++i )
        {
            if( i < (int)currVipToken )
            {
                // On the first draw, every unlocked medal's "On" grid is activated and its
                // timeline, if present, plays its "End" range. On later draws a medal is switched
                // on only if its tint was still grey, meaning it was unlocked since the last draw.
                // Setting the tint to white just after keeps this from repeating.
                if (firstUpdate)
                {
                    uiGridMedalsOn[i].gameObject.SetActive(true);
                    ZALVATIA.TimelineController timer = uiGridMedalsOn[i].gameObject.GetComponent<ZALVATIA.TimelineController>();
                    if (timer)
                    {
                        timer.PlayRange("End");
                    }
                }
                else if( uiImageMedals[i].TintColour.r < 1f )
                {
                    uiGridMedalsOn[i].gameObject.SetActive(true);
                }

                uiImageMedals[i].TintColour = new Color(1f,1f,1f,1f);
                uiTextMedals[i].FontColour = new Color(1f,1f,1f,1f);
            }
            else
            {
                uiImageMedals[i].TintColour = new Color(0.5f,0.5f,0.5f,0.5f);
                uiTextMedals[i].FontColour = new Color(0.5f,0.5f,0.5f,1f);
            }
        }
    }

    /// <summary>
    /// Moves the spark effect to the fill edge of the progress bar. It starts or stops the effect
    /// only when the requested state differs from sparksOn, and posts the Fabric sound events at
    /// those changes.
    /// </summary>
    void UpdateSparks( bool on )
    {
        if( timelineSparks != null )
        {
            Vector3 p = uiGridProgressBar.gameObject.transform.position;
            // The offset is measured from the bar's transform position. It is zero at shownLevel
            // 2.5, and each token moves the sparks a fifth of the bar's width, matching the
            // five-unit split used by Populate.
            p.x += uiGridProgressBar.FinalRect.width * (shownLevel-2.5f) / 5f;

            timelineSparks.transform.position = p;

            if( on )
            {
                if( !sparksOn )
                {
                    sparksOn = true;
                    timelineSparks.gameObject.SetActive(true);
                    timelineSparks.PlayRange("Loop");

                    Fabric.EventManager.Instance.PostEvent("Hud/Level_Up");
                    Fabric.EventManager.Instance.PostEvent("Hud/VIP_Bar");
                }
            }
            else
            {
                if( sparksOn )
                {
                    sparksOn = false;
                    timelineSparks.PlayRange("End");

                    Fabric.EventManager.Instance.PostEvent("Hud/VIP_BarRelease");
                }
            }
        }
    }

    /// <summary>
    /// True only when the dialog object exists and is active in the hierarchy.
    /// </summary>
    public static bool isActive()
    {
        ModalVIPDialog dlgObj = FindDialogObject( "UIVIP" );
        if( dlgObj != null && dlgObj.gameObject.activeInHierarchy )
        {
            return true;
        }
        return false;
    } // IsActive()

    /// <summary>
    /// Returns null without opening anything if the dialog is missing, already active, or its
    /// camera cannot be set for the current menu scene.
    /// </summary>
    public static ModalVIPDialog Invoke(bool showChanges = false)
    {
        ModalVIPDialog dlgObj = FindDialogObject( "UIVIP" );
        if( dlgObj != null && !dlgObj.gameObject.activeInHierarchy && dlgObj.SetDialogCamera( MenuController.CurrentPrimaryMenuScene() ))
        {
            dlgObj.InvokeDialog(showChanges);
            return dlgObj;
        }
        return null;
    } // Invoke()

    /// <summary>
    /// Seeds shownLevel from the previous token value only while it is still -1, so later opens
    /// keep whatever level was last shown.
    /// </summary>
    public static void SetInitialVIPLevel()
    {
        ModalVIPDialog dlgObj = FindDialogObject( "UIVIP" );
        if( dlgObj != null && dlgObj.shownLevel == -1f )
        {
            dlgObj.shownLevel = MonoSingletonAuto<MetaVIPManager>.Instance.GetPrevVIPToken();
        }        
    }


    /// <summary>
    /// Runs SetVIPToken on every dismissal, whichever path closes the dialog. It does not remove
    /// the gold-button handlers; the static overload does that after calling this.
    /// </summary>
    private void DismissDialog()
    {
        ShowDialogAndTopStrip( false );
        MonoSingletonAuto<MetaVIPManager>.Instance.SetVIPToken();
        MenuController.EnableMapCamera( mapCameraWasEnabled );
        ModalTopStripDialog.HideBackButton();
        uiDialogRoot.Modal = false;
    }

    /// <summary>
    /// Resources.FindObjectsOfTypeAll also returns inactive objects, so a hidden dialog can still
    /// be found. The first object whose name matches exactly is returned, or null if none does.
    /// </summary>
    public static ModalVIPDialog FindDialogObject( string dlgName )
    {
        ModalVIPDialog[] foundObjects = Resources.FindObjectsOfTypeAll( typeof(ModalVIPDialog) ) as ModalVIPDialog[];
        foreach( ModalVIPDialog each in foundObjects )
        {
            if( each.gameObject.name == dlgName )
            {
                return each;
            }
        }
        return null;
    }

    /// <summary>
    /// Does nothing if no dialog with that name exists.
    /// </summary>
    public static void DismissDialog( string dlgName )
    {
        ModalVIPDialog dlgObj = FindDialogObject( dlgName );
        if( dlgObj != null )
        {
            dlgObj.DismissDialog();
            dlgObj.RemoveButtonHandlers();
        }
    }

    /// <summary>
    /// Runs every frame while the component is active. A negative shownLevel is set straight to the
    /// current tokens without animation. A lower value climbs toward the current tokens. Otherwise
    /// the sparks are switched off.
    /// </summary>
    public void Update()
    {
        float tokens = MonoSingletonAuto<MetaVIPManager>.Instance.GetCurrVIPToken();
        if( shownLevel < 0f )
        {
            shownLevel = tokens;
            Populate( shownLevel, false );
            UpdateSparks(false);
        }
        else if( shownLevel < tokens )
        {
            // Climbs at half a token per second, so going from 1 to 3 tokens takes about four
            // seconds.
            shownLevel += Time.deltaTime * 0.5f;
            // The cap sits just above the current value, so on the next frame the last branch runs
            // and stops the sparks.
            shownLevel = Mathf.Min( shownLevel, tokens+0.001f );
            Populate( shownLevel, false );
            UpdateSparks(true);
        }
        else
        {
            UpdateSparks(false);
        }
    }

    void OnClickClose( UIControl uiControl )
    {
        DismissDialog();
    }
}
