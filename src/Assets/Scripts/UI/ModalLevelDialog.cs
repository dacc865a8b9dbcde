/*
 * Shows a modal level dialog with the player's level, a progress ring tinted by rank colour, the
 * XP needed for the next level, the next reward level and the level of the next rank-up. All
 * values are read and drawn once inside InvokeDialog. The class has no Update, so nothing
 * refreshes while the dialog stays open. Widgets are bound lazily on first opening. Static helpers
 * find an instance by GameObject name, including inactive ones, and close it.
 */
using UnityEngine;


using TheCartel.Xcode;

public sealed class ModalLevelDialog : ModalDialogBase
{
    public ModalLevelDialog()
    {
        
    }
    // Use this for initialization
    void Start()
    {
        // Widgets are not bound here; binding happens in InvokeDialog.
        base.Start();
    }
    
    private UIImage             uiImageLevelBar;
    private UIImage             uiImageMarkings1;
    private UIImage             uiImageNextRankUp;
    private UIImage             uiImageNextReward;
    private UITextBlock         uiTextBlockLevel;
    private UITextBlock         uiTextBlockNextLevelUp;
    private UITextBlock         uiTextBlockNextRankUp;
    private UITextBlock         uiTextBlockNextReward;
    private UITextBlock         uiTextBlockRank;
    private UIElement           uiElementMarkings1;
    
//  --------------------------------------- private ---------------------------------------
    
    private void        DoBindings()
    {
        uiImageLevelBar             = Helper.FindInChildren<UIImage>             (gameObject, "Image: Level");
        uiImageMarkings1            = Helper.FindInChildren<UIImage>              (gameObject, "Image:Markings1");
        uiImageNextRankUp           = Helper.FindInChildren<UIImage>             (gameObject, "Image: Next Rank Up");
        uiImageNextReward           = Helper.FindInChildren<UIImage>             (gameObject, "Image: Next Reward");
        uiTextBlockLevel            = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Level");
        uiTextBlockNextLevelUp      = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Next Level Up");
        uiTextBlockNextRankUp       = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Next Rank Up");
        uiTextBlockNextReward       = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Next Reward");
        uiTextBlockRank             = Helper.FindInChildren<UITextBlock>         (gameObject, "TextBlock: Rank");
        
        uiElementMarkings1          = Helper.FindInChildren<UIElement>           (gameObject, "Grid:Markings1");
    }
    
    public void             InvokeDialog()
    {
        gameObject.SetActive(true);
        FindDialogRoot();
        uiDialogRoot.Modal = true;
        
        // A null level bar means this instance has not bound its widgets yet, so binding runs
        // once.
        if (uiImageLevelBar == null)
        {
            DoBindings();
        }
        ModalTopStripDialog.ShowBackButton(OnClickClose);
        
        
        // model data
        //
        int     pptnLevel   = PlayerPromotionData.GetLevel();
        int     pptnMaxXP   = PlayerPromotionData.GetXPRequiredForNextLevel();
        float   pptnLevelPC = PlayerPromotionData.GetNormalisedLevelProgress();
            
        // The current rank, derived from the level, sets the colour of both the bar and the
        // markings.
        int     pptnRank    = MenuMode_Helpers.GetRank(pptnLevel);

        // current
        uiTextBlockLevel.Text = string.Format("{0}", pptnLevel);
        uiImageLevelBar.FillAmount = pptnLevelPC;
        uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(pptnRank);
        
        uiImageMarkings1.TintColour = MenuMode_Helpers.GetRankColor(pptnRank);
        // The markings turn 360 degrees times the level progress; 0.5 turns them 180 degrees.
        uiElementMarkings1.Rotation = new Vector3(0.0f, 0.0f, 360.0f * pptnLevelPC);
        // The rank name replaces <VALUE> in the localised rank message.
        uiTextBlockRank.Text = TextManager.Msg("LEVEL_Rank").Replace("<VALUE>", MenuMode_Helpers.GetRankName(pptnRank));
        
        // next promotion
        uiTextBlockNextLevelUp.Text = string.Format("{0}", Mathf.CeilToInt(pptnMaxXP) );
                
        // next reward
        int pptnNextReward = PlayerPromotionData.GetNextPromotionLevel(pptnLevel);
        uiTextBlockNextReward.Text = string.Format("{0}", pptnNextReward);
        uiImageNextReward.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(pptnNextReward));

        // next rank up
        int nextRankUp = MenuMode_Helpers.GetLevelForNextRank(pptnLevel);
        uiTextBlockNextRankUp.Text = string.Format("{0}", nextRankUp);
        uiImageNextRankUp.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(nextRankUp));

        ShowDialogAndTopStrip(true);
        uiDialogRoot.ForceUpdate();
    }
        
    /// <summary>
    /// Releases modality after hiding, which reverses the order used in InvokeDialog.
    /// </summary>
    private void        DismissDialog()
    {
        ShowDialogAndTopStrip(false);
        ModalTopStripDialog.HideBackButton();
        uiDialogRoot.Modal = false;
    }
    
    static public ModalLevelDialog    FindDialogObject(string dlgName)
    {
        // Returns the first instance, active or not, whose GameObject name matches, or null if
        // none does.
        ModalLevelDialog[] players  = Resources.FindObjectsOfTypeAll(typeof(ModalLevelDialog)) as ModalLevelDialog[];
        foreach (ModalLevelDialog p in players)
        {
            if (p.gameObject.name == dlgName)
            {
                return p;
            }
        }
        return (null);
    }
    
    static public void    DismissDialog(string dlgName)
    {
        // Does nothing when no dialog has that name.
        ModalLevelDialog obj = FindDialogObject(dlgName);
        
        if (obj != null)
        {
            obj.DismissDialog();
        }
    }
    
    private void OnClickClose(UIControl uiControl)
    {
        DismissDialog();
    }
}
