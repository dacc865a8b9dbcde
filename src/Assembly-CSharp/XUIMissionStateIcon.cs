/*
 * Drives a mission badge made of a border, an icon image and a text block found by name under a
 * root element. Bind must run before Setup, SetVisibility or ShowForHurry, since they use the
 * bound root or children. Setup reads the mission's cartel, special and playable flags, picks the
 * icon sprite by type, and colours the badge: playable cartel or special missions near their end
 * get hurry colours and text, others the normal colours with empty text. The flags stored by Setup
 * also control whether a later ShowForHurry call changes anything.
 */
using UnityEngine;
using System;

public sealed class XUIMissionStateIcon
{
    private enum MissionType : int
    {
        Cartel,
        Special,
        Standard
    }

    /// <summary>
    /// Color32 byte values are converted implicitly to Color, whose channels run from 0 to 1.
    /// </summary>
    private static readonly Color colourBadgeNormalBG = new Color32(14, 14, 15, 255);
    private static readonly Color colourBadgeNormalFG = new Color32(97, 108, 108, 255);

    private static readonly Color colourBadgeHurryBG = new Color32(231, 76, 60, 255);
    private static readonly Color colourBadgeHurryFG = new Color32(255, 255, 255, 255);

    private static readonly Color colourBadgeCartelNewBG = new Color32(255, 255, 255, 255);
    private static readonly Color colourBadgeCartelNewFG = new Color32(231, 76, 60, 255);

    private static readonly Color colourBadgeSpecialNewBG = new Color32(255, 255, 255, 255);
    private static readonly Color colourBadgeSpecialNewFG = new Color32(54, 152, 219, 255);

    private bool isCartelMission = false;
    private bool isCartelMissionPlayable = false;
    private bool isSpecialMission = false;
    private bool isSpecialMissionPlayable = false;
    private MissionType missionType = MissionType.Standard;
    
    private UIElement uiRoot = null;
    private UIBorder uiBorder = null;
    private UIImage uiImage = null;
    private UITextBlock uiTextBlock = null;

    public void Bind(UIElement uiRoot)
    {
        this.uiRoot = uiRoot;
        // Children are found by these exact names under the root, so renaming them in the UI
        // layout breaks the binding.
        this.uiBorder = Helper.FindInChildren<UIBorder>(this.uiRoot, "Border: Icon");
        this.uiImage = Helper.FindInChildren<UIImage>(this.uiRoot, "Image: Icon");
        this.uiTextBlock = Helper.FindInChildren<UITextBlock>(this.uiRoot, "TextBlock: Icon");
    }

    public void SetVisibility(UIElement.VisibilityType visibility)
    {
        uiRoot.Visibility = visibility;
    }

    public void Setup(MissionData missionData)
    {
        isCartelMission = missionData.IsCartelMission();
        isCartelMissionPlayable = missionData.IsCartelMissionPlayable();

        isSpecialMission = missionData.IsSpecialMission();
        isSpecialMissionPlayable = missionData.IsSpecialMissionPlayable();

        // Cartel is tested first, so a mission flagged both cartel and special uses the cartel
        // icon and type.
        if (isCartelMission)
        {
            missionType = MissionType.Cartel;
            uiImage.AtlasSprite = "StoneIcons_Crew"; // swap alt vs normal icon ...
        }
        else if (isSpecialMission)
        {
            missionType = MissionType.Special;
            uiImage.AtlasSprite = "ButtonIcons_GetCards"; // swap alt vs normal icon ...
        }
        else
        {
            missionType = MissionType.Standard;
            uiImage.AtlasSprite = "StoneIcons_Gun"; // swap alt vs normal icon ...
        }

        // don't know hurryUpTime exactly as TimerComponent can't do hasTimeRemaining to evaluate possible TimeSpan

        if ((isCartelMission && isCartelMissionPlayable) || (isSpecialMission && isSpecialMissionPlayable))
        {
            bool isNew = false;
            bool isNearEnd = missionData.GetIsNearEnd();

            if (isNearEnd)
            {
                ShowForHurry();
            }
            else if (isNew)
            {
                switch (missionType)
                {
                    case MissionType.Cartel:
                        Colour(colourBadgeCartelNewBG, colourBadgeCartelNewFG);
                        break;
                    case MissionType.Special:
                        Colour(colourBadgeSpecialNewBG, colourBadgeSpecialNewFG);
                        break;
                }

                uiTextBlock.Text = TextManager.Msg("JOBLIST_JobState_New");
            }
            else
            {
                Colour(colourBadgeNormalBG, colourBadgeNormalFG);
                uiTextBlock.Text = string.Empty;
            }
        }
        else
        {
            Colour(colourBadgeNormalBG, colourBadgeNormalFG);
            uiTextBlock.Text = string.Empty;
        }
    }

    /// <summary>
    /// Uses the flags from the last Setup; before any Setup they are all false, so the call does
    /// nothing.
    /// </summary>
    public void ShowForHurry()
    {
        if ((isCartelMission && isCartelMissionPlayable) || (isSpecialMission && isSpecialMissionPlayable))
        {
            Colour(colourBadgeHurryBG, colourBadgeHurryFG);
            uiTextBlock.Text = TextManager.Msg("JOBLIST_JobState_Hurry");
        }
    }

    /// <summary>
    /// Background goes to the border; the foreground colour tints both the icon and the text.
    /// </summary>
    private void Colour(Color background, Color foreground)
    {
        uiBorder.Colour = background;
        uiImage.TintColour = foreground;
        uiTextBlock.FontColour = foreground;
    }
}
