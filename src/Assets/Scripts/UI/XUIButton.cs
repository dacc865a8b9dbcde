/*
 * Wraps a UI button so that its borders, images and text change look as it is pressed, released,
 * left, highlighted or disabled, and passes clicks and holds on to caller delegates with an
 * optional audio cue. Bind finds the widgets and records their starting colours and sprites twice:
 * once into working fields and once into original snapshots. The three private skin methods
 * repaint from the working fields, and the state type chooses how. InstallEventHandlers must be
 * called after Bind to send the button's events into OnHold, OnClick and OnLeave, which skin the
 * button and call the delegates. Some setters reapply a skin, and RestoreToOriginal writes the
 * snapshots back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fabric;

/// <summary>
/// Bind can be called again on the same instance; it clears and rebuilds both border lists before
/// it captures the new button's state.
/// </summary>
public sealed class XUIButton : UnityEngine.Object
{
    /// <summary>
    /// Stays null until Bind runs, and SetActive, the visibility methods and the event installers
    /// dereference it, so Bind must come first.
    /// </summary>
    private UIButton uiButton = null;
    /// <summary>
    /// Chooses which branch each skin method takes; Unknown matches no case, so only the shared
    /// steps after each switch run.
    /// </summary>
    private StateType stateType = StateType.Unknown;

    /// <summary>
    /// These fields start null and are only set by the group binding in Bind; every use below
    /// null-checks them, so a button that lacks any of these children still works.
    /// </summary>
    [UIField("Button", "Border: Line"        )] private UIBorder      uiBorderLine           = null;
    [UIField("Button", "Border: Disabled Overlay" )] private UIBorder uiBorderDisabledOverlay= null;
    [UIField("Button", "Border:Glow"         )] private UIBorder      uiBorderGlow           = null;
    [UIField("Button", "TextBlock"           )] private UITextBlock   uiTextBlock            = null;
    [UIField("Button", "SystemText")]  private UISystemText uiSystemText = null;
    [UIField("Button", "Image"               )] private UIImage       uiImage                = null;
    [UIField("Button", "Image2"              )] private UIImage       uiImage2               = null;

    /// <summary>
    /// Appended to the default sprite name to look for a pressed variant in the same atlas, e.g.
    /// sprite "Tab" looks for "Tab down".
    /// </summary>
    private static readonly string pressedBorderSpriteSuffix = " down";
    private static readonly string pressedImageSpriteSuffix  = " down";
    /// <summary>
    /// Used for disabled nine-slice borders only when the border's own atlas contains a sprite with
    /// this name.
    /// </summary>
    private static readonly string disabledBorderSprite      = "Basic button";

    private Action<UIControl> onClickDelegate = null;
    private Action<UIControl> onHoldDelegate  = null;
    private bool              isHighlighted   = false;
    /// <summary>
    /// True from OnHold until the next OnClick or OnLeave.
    /// </summary>
    private bool              isHeld          = false;

    /// <summary>
    /// A null atlas means "do not swap": the skin methods and InstallImage skip any pair whose
    /// atlas is null.
    /// </summary>
    private sealed class AtlasPair
    {
        public UIAtlas atlas  = null;
        public string  sprite = string.Empty;
    }
    /// <summary>
    /// For one main border, holds the working colour read by the skin methods, the default, pressed
    /// and disabled sprites, and the snapshot that RestoreToOriginal uses.
    /// </summary>
    private sealed class BorderItem
    {
        public UIBorder uiBorder                    = null;
        public Color    color                       = Color.black;
        public AtlasPair atlasDefault               = new AtlasPair();
        public AtlasPair atlasPressed               = new AtlasPair();
        public AtlasPair atlasDisabled              = new AtlasPair();

        public Color     color_Original             = Color.black;
        public AtlasPair atlas_Original             = new AtlasPair();
    }
    /// <summary>
    /// Dark borders get only colour changes, never sprite swaps.
    /// </summary>
    private sealed class BorderDarkItem
    {
        public UIBorder uiBorder                    = null;
        public Color    color                       = Color.black;

        public Color    color_Original              = Color.black;
    }

    private Boolean isEnabled = true;               // Default to true as there are plenty of instances of XUIButton rather than UIButton.
    /// <summary>
    /// Holds every border found when multiple borders are requested, otherwise only the first;
    /// GetUIBorder returns null when the list is empty.
    /// </summary>
    private List<BorderItem> borderList = new List<BorderItem>();
    private List<BorderDarkItem> borderDarkList = new List<BorderDarkItem>();

    /// <summary>
    /// Working values that the skin methods read; they are captured in Bind and changed by the
    /// setters.
    /// </summary>
    private Color colorBorderGlow = Color.black;
    private AtlasPair imageDefault = new AtlasPair();
    private AtlasPair imagePressed = new AtlasPair();
    private Color colorTextBlock  = Color.black;
    private Color colorImage      = Color.black;
    private Color colorImage2     = Color.black;

    /// <summary>
    /// Fixed disabled colours that only the AnimateBorderColours branch of SkinAsDisabled applies;
    /// SetDisabledBorderColour can replace the first.
    /// </summary>
    private Color32 colorBorderDisabled         = new Color32( 20,  20,  20, 255);
    private Color32 colorBorderDarkDisabled     = new Color32( 20,  20,  20, 255);
    private Color32 colorTextDisabled           = new Color32( 69,  71,  75, 255);
    /// <summary>
    /// While isHighlighted is set, these replace the text and image tints in the default and
    /// pressed skins; they stay black until SetHighlightColours is called.
    /// </summary>
    private Color   colorHighlightImage         = Color.black;
    private Color   colorHighlightText          = Color.black;
    
    /// <summary>
    /// Snapshots taken in Bind, read only by RestoreToOriginal.
    /// </summary>
    private Color colorBorderGlow_Original = Color.black;
    private AtlasPair image_Original = new AtlasPair();
    private Color colorTextBlock_Original  = Color.black;
    private Color colorImage_Original      = Color.black;
    private Color colorImage2_Original     = Color.black;

    private SFX clickSFX = SFX.Select;

    /// <summary>
    /// AnimateGraphics swaps border sprites, AnimateBorderColours scales border colours, and
    /// AnimateImageBrightness scales only the main image's tint.
    /// </summary>
    public enum StateType
    {
        Unknown,
        AnimateGraphics,
        AnimateBorderColours,
        AnimateImageBrightness
    }

    public enum SFX
    {
        None,
        Select,
        Spend,
        InsufficientFunds
    }

    /// <summary>
    /// Leaves the wrapper unbound; Bind must be called before any method that touches the button.
    /// </summary>
    public XUIButton()
    {
    }

    /// <summary>
    /// Goes through the two-argument Bind, so the button animates graphics and keeps a single
    /// border.
    /// </summary>
    public XUIButton(UIButton uiButton, Action<UIControl> onClick)
    {
        Bind(uiButton, onClick);
    }

    public XUIButton(UIButton uiButton, Action<UIControl> onClick, StateType stateType)
    {
        Bind(uiButton, onClick, stateType, false);
    }

    public XUIButton(UIButton uiButton, Action<UIControl> onClick, StateType stateType, bool hasMultipleBorders)
    {
        Bind(uiButton, onClick, stateType, hasMultipleBorders);
    }

    public void Bind(UIButton uiButton, Action<UIControl> onClick)
    {
        Bind(uiButton, onClick, StateType.AnimateGraphics);
    }

    public void Bind(UIButton uiButton, Action<UIControl> onClick, StateType stateType)
    {
        Bind(uiButton, onClick, stateType, false);
    }

    public void Bind(UIButton uiButton, Action<UIControl> onClick, StateType stateType, bool hasMultipleBorders)
    {
        this.uiButton   = uiButton;
        this.stateType  = stateType;
        // Fills the UIField-tagged fields above from the button's game object; any that it does
        // not find stay null.
        UIFieldAttribute.BindGroupElements("Button", this.uiButton.gameObject, this);

        // Clearing the list first stops borders from an earlier Bind call from being skinned as
        // well.
        borderList.Clear();
        UIBorder[] borders = Helper.FindAllInChildren<UIBorder>(uiButton.gameObject, "Border");
        foreach (UIBorder uiBorder in borders)
        {
            BorderItem borderItem = new BorderItem();
            borderItem.uiBorder                 = uiBorder;
            borderItem.color                    = uiBorder.Colour;
            borderItem.color_Original           = uiBorder.Colour;

            // Only nine-slice borders get sprite pairs; other borders keep null atlases, so the
            // graphics branches skip them.
            if (uiBorder.Type == UIBorder.BorderType.NineSlice)
            {
                // All three states start on the border's current sprite, so a missing pressed or
                // disabled variant falls back to the default look.
                borderItem.atlasDefault.atlas   = borderItem.atlasPressed.atlas  = borderItem.atlasDisabled.atlas = uiBorder.Atlas;
                borderItem.atlasDefault.sprite  = borderItem.atlasPressed.sprite = borderItem.atlasDisabled.sprite= uiBorder.AtlasSprite;

                borderItem.atlas_Original.atlas  = uiBorder.Atlas;
                borderItem.atlas_Original.sprite = uiBorder.AtlasSprite;

                // For a sprite "Panel", the pressed slot becomes "Panel down" only when
                // GetSpriteIndex finds that name; an index below zero keeps "Panel".
                if (borderItem.atlasPressed.atlas != null && borderItem.atlasPressed.atlas.GetSpriteIndex(borderItem.atlasPressed.sprite + pressedBorderSpriteSuffix) >= 0)
                {
                    borderItem.atlasPressed.sprite = borderItem.atlasPressed.sprite + pressedBorderSpriteSuffix;
                }

                if (borderItem.atlasDisabled.atlas != null && borderItem.atlasDisabled.atlas.GetSpriteIndex(disabledBorderSprite) >= 0)
                {
                    borderItem.atlasDisabled.sprite = disabledBorderSprite;
                }
            }

            this.borderList.Add(borderItem);
            // With multiple borders off, the loop stops after the first match, so only that border
            // is skinned.
            if (hasMultipleBorders == false)
            {
                break;
            }
        }

        // Dark borders are searched for under their own name and follow the same
        // single-or-multiple rule.
        borderDarkList.Clear();
        UIBorder[] bordersDark = Helper.FindAllInChildren<UIBorder>(uiButton.gameObject, "Border:Dark");
        foreach (UIBorder uiBorder in bordersDark)
        {
            BorderDarkItem borderItem    = new BorderDarkItem();
            borderItem.uiBorder          = uiBorder;
            borderItem.color             = uiBorder.Colour;
            borderItem.color_Original    = uiBorder.Colour;

            this.borderDarkList.Add(borderItem);
            if (hasMultipleBorders == false)
            {
                break;
            }
        }

        if (uiBorderGlow != null)
        {
            colorBorderGlow = uiBorderGlow.Colour;
            colorBorderGlow_Original = uiBorderGlow.Colour;
        }
        // Sprite pairs are only captured for atlas images; for other image types imageDefault
        // keeps a null atlas, so InstallImage never swaps them.
        if (uiImage != null && uiImage.Type == UIImage.ImageType.Atlas)
        {
            imageDefault.atlas  = imagePressed.atlas   = uiImage.Atlas;
            imageDefault.sprite = imagePressed.sprite  = uiImage.AtlasSprite;

            image_Original.atlas  = uiImage.Atlas;
            image_Original.sprite = uiImage.AtlasSprite;

            if (imagePressed.atlas != null && imagePressed.atlas.GetSpriteIndex(imagePressed.sprite + pressedImageSpriteSuffix) >= 0)
            {
                imagePressed.sprite = imagePressed.sprite + pressedImageSpriteSuffix;
            }
        }
        if (uiTextBlock != null)
        {
            colorTextBlock = uiTextBlock.FontColour;
            colorTextBlock_Original = uiTextBlock.FontColour;
        }
        // When both text widgets exist, the system text's colour overwrites the text block's, and
        // both share this one working colour from then on.
        if (uiSystemText != null)
        {
            colorTextBlock = uiSystemText.FontColour;
            colorTextBlock_Original = uiSystemText.FontColour;
        }
        if (uiImage != null)
        {
            colorImage = uiImage.TintColour;
            colorImage_Original = uiImage.TintColour;
        }
        if (uiImage2 != null)
        {
            colorImage2 = uiImage2.TintColour;
            colorImage2_Original = uiImage2.TintColour;
        }

        // Bind only stores the delegate; it neither installs button events nor applies a skin.
        SetEventHandler(onClick);
    }

    /// <summary>
    /// Resets the live widgets only; the working colours and sprites stay as they are, so the next
    /// skin call reapplies any colour set since Bind. The disabled overlay and the pressed material
    /// flags are left untouched.
    /// </summary>
    public void RestoreToOriginal()
    {
        foreach (BorderItem borderItem in borderList)
        {
            borderItem.uiBorder.Colour = borderItem.color_Original;
            if (borderItem.uiBorder.Type == UIBorder.BorderType.NineSlice)
            {
                borderItem.uiBorder.Atlas       = borderItem.atlas_Original.atlas;
                borderItem.uiBorder.AtlasSprite = borderItem.atlas_Original.sprite;
            }
        }

        foreach (BorderDarkItem borderItem in borderDarkList)
        {
            borderItem.uiBorder.Colour = borderItem.color_Original;
        }

        if (uiBorderGlow != null)
        {
            uiBorderGlow.Colour = colorBorderGlow_Original;
        }
        if (uiImage != null && uiImage.Type == UIImage.ImageType.Atlas)
        {
            uiImage.Atlas       = image_Original.atlas;
            uiImage.AtlasSprite = image_Original.sprite;
        }
        if (uiTextBlock != null)
        {
            uiTextBlock.FontColour = colorTextBlock_Original;
        }
        if (uiSystemText != null)
        {
            uiSystemText.FontColour = colorTextBlock_Original;
        }
        if (uiImage != null)
        {
            uiImage.TintColour = colorImage_Original;
        }
        if (uiImage2 != null)
        {
            uiImage2.TintColour = colorImage2_Original;
        }
    }

    /// <summary>
    /// Replaces any earlier delegate; null is accepted, since OnClick checks for it.
    /// </summary>
    public void SetEventHandler(Action<UIControl> onClick)
    {
        onClickDelegate = onClick;
    }

    public void SetHoldEventHandler(Action<UIControl> onHold)
    {
        onHoldDelegate = onHold;
    }

    /// <summary>
    /// ResetAllEvents runs before subscribing, so repeated installs do not stack handlers. The
    /// button's click event goes to OnHold and its release event goes to OnClick.
    /// </summary>
    public void InstallEventHandlers()
    {
        uiButton.ResetAllEvents();
        uiButton.onReleaseEvent += OnClick;
        uiButton.onClickEvent   += OnHold;
        uiButton.onLeaveEvent   += OnLeave;
    }

    public void RemoveEventHandlers()
    {
        uiButton.ResetAllEvents();
    }


    /// <summary>
    /// Both text widgets receive the same string.
    /// </summary>
    public void SetText(string text)
    {
        // When directly setting text don't use the TextManager.
        if (uiTextBlock != null)
        {
            uiTextBlock.TextManagerMessage = string.Empty;
            uiTextBlock.Text               = text;
        }

        if (uiSystemText != null)
        {
            uiSystemText.TextManagerMessage = string.Empty;
            uiSystemText.Text = text;
        }
    }

    /// <summary>
    /// Only the key is stored on each widget; this method does not set the text itself.
    /// </summary>
    public void SetManagedText(string managedText)
    {
        // Retrieve the text from the TextManager using the managedText key.
        if (uiTextBlock != null)
        {
            uiTextBlock.TextManagerMessage = managedText;
        }

        if (uiSystemText != null)
        {
            uiSystemText.TextManagerMessage = managedText;
        }
    }

    public void SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType type)
    {
        if (uiTextBlock != null)
        {
            uiTextBlock.HorizontalAlignment = type;
        }

        if (uiSystemText != null)
        {
            uiSystemText.HorizontalAlignment = type;
        }
    }

    public void SetTextVerticalAlignment(UIElement.VerticalAlignmentType type)
    {
        if (uiTextBlock != null)
        {
            uiTextBlock.VerticalAlignment = type;
        }

        if (uiSystemText != null)
        {
            uiSystemText.VerticalAlignment = type;
        }
    }

    /// <summary>
    /// Changes only the live tint; colorImage keeps its alpha, so the next skin call restores it.
    /// </summary>
    public void SetImageAlpha(float alpha)
    {
        if (uiImage != null)
        {
            uiImage.TintColour = new Color(uiImage.TintColour.r, uiImage.TintColour.g, uiImage.TintColour.b, alpha);
        }
    }

    /// <summary>
    /// Live tint only; a later skin call puts colorImage back.
    /// </summary>
    public void SetImageColour(Color c)
    {
        if (uiImage != null)
        {
            uiImage.TintColour = c;
        }
    }

    /// <summary>
    /// Sets main borders to c1 and dark borders to c2, then applies the default skin whether or not
    /// the button is disabled.
    /// </summary>
    public void SetColours(Color c1, Color c2)
    {
        if (borderList != null)
        {
            foreach (BorderItem borderItem in borderList)
            {
                borderItem.color = c1;
            }
        }

        if (borderDarkList != null)
        {
            foreach (BorderDarkItem borderItem in borderDarkList)
            {
                borderItem.color = c2;
            }
        }

        SkinAsDefault();
    }

    public void SetDisabledBorderColour(Color c)
    {
        // Not applied here; it takes effect on the next SkinAsDisabled.
        colorBorderDisabled = c;
    }

    public void SetImageAtlasSprite(string sprite)
    {
        if (uiImage != null)
        {
            // Default and pressed get the same sprite, so any pressed variant found in Bind is
            // dropped; the original snapshot keeps the old sprite.
            imageDefault.sprite = sprite;
            imagePressed.sprite = sprite;
            uiImage.AtlasSprite = sprite;
        }
    }

    public void SetImageScale(float scaleX, float scaleY)
    {
        if (uiImage != null)
        {
            uiImage.Scale = new Vector2(scaleX, scaleY);
        }
    }

    public void SetClickSFX(SFX sfx)
    {
        clickSFX = sfx;
    }

    /// <summary>
    /// Toggles the game object only; isEnabled and the skin are unchanged.
    /// </summary>
    public void SetActive(Boolean isActive)
    {
        uiButton.gameObject.SetActive(isActive);
    }

    public UIElement.VisibilityType GetVisibility()
    {
        return uiButton.Visibility;
    }

    public void SetVisibility(UIElement.VisibilityType visibility)
    {
        uiButton.Visibility = visibility;
    }

    public void EnableButton(Boolean enableButton)
    {
        if (enableButton)
        {
            EnableButton();
        }
        else
        {
            DisableButton();
        }
    }

    public Boolean IsEnabled()
    {
        return isEnabled;
    }

    /// <summary>
    /// The guard means repeated calls do not reskin; since isEnabled starts true, calling this
    /// right after Bind applies no skin.
    /// </summary>
    public void EnableButton()
    {
        if (isEnabled == false)
        {
            isEnabled = true;
            SkinAsDefault();
        }
    }

    public void DisableButton()
    {
        if (isEnabled == true)
        {
            isEnabled = false;
            SkinAsDisabled();
        }
    }

    /// <summary>
    /// Copies the live colours into the working colours, so colours that other code set directly
    /// survive the next skin call.
    /// </summary>
    public void RefreshBorderColour()
    {
        foreach (BorderItem borderItem in borderList)
        {
            borderItem.color = borderItem.uiBorder.Colour;
        }
        foreach (BorderDarkItem borderItem in borderDarkList)
        {
            borderItem.color = borderItem.uiBorder.Colour;
        }
    }

    /// <summary>
    /// Changes main borders only, then reapplies whichever skin matches isEnabled.
    /// </summary>
    public void SetBorderColour(Color border)
    {
        foreach (BorderItem borderItem in borderList)
        {
            borderItem.color = border;
        }
        if (isEnabled == true)
        {
            SkinAsDefault();
        }
        else
        {
            SkinAsDisabled();
        }
    }

    public void SetHighlightColours(Color highlightImage, Color highlightText)
    {
        colorHighlightImage = highlightImage;
        colorHighlightText = highlightText;
    }

    /// <summary>
    /// When disabled, the flag is only stored; it shows on the next SkinAsDefault or SkinAsPressed
    /// after re-enabling.
    /// </summary>
    public void HighlightButton(Boolean highlightButton)
    {
        if (isHighlighted != highlightButton)
        {
            isHighlighted = highlightButton;
            if (isEnabled == true)
            {
                SkinAsDefault();
            }
        }
    }

    public UIButton GetUIButton()
    {
        return uiButton;
    }
    //Assumes the first Border is the correct one
    public UIBorder GetUIBorder()
    {
        return borderList.Count > 0 ? borderList[0].uiBorder : null;
    }

    public UIBorder GetUIBorderLine()
    {
        return uiBorderLine;
    }

    public UITextBlock GetUITextBlock()
    {
        return uiTextBlock;
    }

    public UISystemText GetUISystemText()
    {
        return uiSystemText;
    }

    /// <summary>
    /// Runs on release; a disabled button ignores it entirely, with no sound and no delegate call.
    /// </summary>
    public void OnClick(UIControl uiControl)
    {
        if (isEnabled == false)
        {
            return;
        }

        isHeld = false;
        // SFX.None matches no case, so no audio event is posted.
        switch (clickSFX)
        {
            case SFX.Select:
                Fabric.EventManager.Instance.PostEvent("Hud/Select");
                break;
            case SFX.Spend:
                Fabric.EventManager.Instance.PostEvent("Hud/Spend");
                break;
            case SFX.InsufficientFunds:
                Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds");
                break;
        }

        // The default skin is applied before the delegate, so a delegate that disables or reskins
        // the button has the final say on its look.
        SkinAsDefault();

        if (onClickDelegate != null)
        {
            onClickDelegate(uiControl);
        }
    }

    public bool IsHeld()
    {
        return isHeld;
    }

    /// <summary>
    /// Runs on the button's click event; the delegate fires before the pressed skin is applied.
    /// </summary>
    public void OnHold(UIControl uiControl)
    {
        if (isEnabled == false)
        {
            return;
        }

        isHeld = true;
        if (onHoldDelegate != null)
        {
            onHoldDelegate(uiControl);
        }

        SkinAsPressed();
    }

    /// <summary>
    /// Leaving cancels the hold and restores the default look without calling the click delegate.
    /// </summary>
    public void OnLeave(UIControl uiControl)
    {
        if (isEnabled == false)
        {
            return;
        }

        isHeld = false;
        SkinAsDefault();
    }

    /// <summary>
    /// Skips images that have no atlas pair, e.g. non-atlas images, so their sprite is never
    /// changed.
    /// </summary>
    private void InstallImage(AtlasPair atlasPair)
    {
        if (uiImage != null && atlasPair.atlas != null)
        {
            uiImage.Atlas       = atlasPair.atlas;
            uiImage.AtlasSprite = atlasPair.sprite;
        }
    }

    private void SkinAsDefault()
    {
        // AnimateImageBrightness has no case here; the shared tint step below restores the image
        // from colorImage.
        switch (stateType)
        {
            case StateType.AnimateBorderColours:
                foreach (BorderItem borderItem in borderList)
                {
                    borderItem.uiBorder.Colour = borderItem.color;
                }
                foreach (BorderDarkItem borderItem in borderDarkList)
                {
                    borderItem.uiBorder.Colour = borderItem.color;
                }
                if (uiBorderGlow != null)
                {
                    uiBorderGlow.Colour = colorBorderGlow;
                }
                break;
            case StateType.AnimateGraphics:
                foreach (BorderItem borderItem in borderList)
                {
                    if (borderItem.atlasDefault.atlas != null)
                    {
                        borderItem.uiBorder.Atlas = borderItem.atlasDefault.atlas;
                        borderItem.uiBorder.AtlasSprite = borderItem.atlasDefault.sprite;
                    }
                }
                break;
        }

        // The shared steps run for every state type, and they are also what undoes the overlay and
        // the material flags set by the other skins.
        if (uiBorderDisabledOverlay != null)
        {
            uiBorderDisabledOverlay.gameObject.SetActive(false);
        }

        foreach (BorderItem borderItem in borderList)
        {
            borderItem.uiBorder.SetMaterialPressed(false);
        }
        foreach (BorderDarkItem borderItem in borderDarkList)
        {
            borderItem.uiBorder.SetMaterialPressed(false);
        }

        InstallImage(imageDefault);

        // Highlight colours take priority over the working colours for both text widgets and both
        // images.
        if (uiTextBlock != null)
        {
            uiTextBlock.FontColour = isHighlighted ? colorHighlightText : colorTextBlock;
        }
        if (uiSystemText != null)
        {
            uiSystemText.FontColour = isHighlighted ? colorHighlightText : colorTextBlock;
        }
        if (uiImage != null)
        {
            uiImage.TintColour = isHighlighted ? colorHighlightImage : colorImage;
        }
        if (uiImage2 != null)
        {
            uiImage2.TintColour = isHighlighted ? colorHighlightImage : colorImage2;
        }
    }

    private void SkinAsPressed()
    {
        switch (stateType)
        {
            case StateType.AnimateBorderColours:
                foreach (BorderItem borderItem in borderList)
                {
                    // Unity's Color times a float scales all four channels, alpha included: (0.3,
                    // 0.2, 0.1, 1) becomes (0.6, 0.4, 0.2, 2).
                    borderItem.uiBorder.Colour = borderItem.color * 2.0f;
                }
                foreach (BorderDarkItem borderItem in borderDarkList)
                {
                    borderItem.uiBorder.Colour = borderItem.color * 2.0f;
                }
                if (uiBorderGlow != null)
                {
                    uiBorderGlow.Colour = colorBorderGlow * 2.0f;
                }
                break;
            case StateType.AnimateGraphics:
                foreach (BorderItem borderItem in borderList)
                {
                    if (borderItem.atlasPressed.atlas != null)
                    {
                        borderItem.uiBorder.Atlas = borderItem.atlasPressed.atlas;
                        borderItem.uiBorder.AtlasSprite = borderItem.atlasPressed.sprite;
                    }
                }
                break;
            case StateType.AnimateImageBrightness:
                if (uiImage != null)
                {
                    // Here alpha is kept: a tint of (0.4, 0.3, 0.2, 1) becomes (0.8, 0.6, 0.4, 1).
                    uiImage.TintColour = new Color(colorImage.r * 2.0f, colorImage.g * 2.0f, colorImage.b * 2.0f, colorImage.a);
                }
                break;
        }

        if (uiBorderDisabledOverlay != null)
        {
            uiBorderDisabledOverlay.gameObject.SetActive(false);
        }

        foreach (BorderItem borderItem in borderList)
        {
            borderItem.uiBorder.SetMaterialPressed(true);
        }
        foreach (BorderDarkItem borderItem in borderDarkList)
        {
            borderItem.uiBorder.SetMaterialPressed(true);
        }

        InstallImage(imagePressed);

        if (uiTextBlock != null)
        {
            uiTextBlock.FontColour = isHighlighted ? colorHighlightText : colorTextBlock;
        }
        if (uiSystemText != null)
        {
            uiSystemText.FontColour = isHighlighted ? colorHighlightText : colorTextBlock;
        }
        // Skipped in brightness mode so that the doubled tint set above is not overwritten.
        if (uiImage != null && stateType != StateType.AnimateImageBrightness)
        {
            uiImage.TintColour = isHighlighted ? colorHighlightImage : colorImage;
        }
        if (uiImage2 != null)
        {
            uiImage2.TintColour = isHighlighted ? colorHighlightImage : colorImage2;
        }
    }

    private void SkinAsDisabled()
    {
        switch (stateType)
        {
            // Only this branch uses the fixed disabled colours and greys the text block; glow
            // colour is halved on all four channels.
            case StateType.AnimateBorderColours:
                foreach (BorderItem borderItem in borderList)
                {
                    borderItem.uiBorder.Colour = colorBorderDisabled;
                }
                foreach (BorderDarkItem borderItem in borderDarkList)
                {
                    borderItem.uiBorder.Colour = colorBorderDarkDisabled;
                }
                if (uiBorderGlow != null)
                {
                    uiBorderGlow.Colour = colorBorderGlow * 0.5f;
                }
                if (uiTextBlock != null)
                {
                    uiTextBlock.FontColour = colorTextDisabled;
                }
                if (uiImage != null)
                {
                    // Halves the colour channels but keeps alpha, e.g. (0.6, 0.4, 0.2, 1) becomes
                    // (0.3, 0.2, 0.1, 1).
                    uiImage.TintColour = new Color(colorImage.r * 0.5f, colorImage.g * 0.5f, colorImage.b * 0.5f, colorImage.a);
                }
                break;
            // Borders without a disabled sprite in their atlas fall back to their default sprite,
            // as captured in Bind.
            case StateType.AnimateGraphics:
                foreach (BorderItem borderItem in borderList)
                {
                    if (borderItem.atlasDisabled.atlas != null)
                    {
                        borderItem.uiBorder.Atlas = borderItem.atlasDisabled.atlas;
                        borderItem.uiBorder.AtlasSprite = borderItem.atlasDisabled.sprite;
                    }
                }
                break;
            case StateType.AnimateImageBrightness:
                if (uiImage != null)
                {
                    uiImage.TintColour = new Color(colorImage.r * 0.5f, colorImage.g * 0.5f, colorImage.b * 0.5f, colorImage.a);
                }
                break;
        }

        if (uiBorderDisabledOverlay != null)
        {
            uiBorderDisabledOverlay.gameObject.SetActive(true);
        }

        // Disabled borders use the pressed material as well, and it is cleared again by
        // SkinAsDefault.
        foreach (BorderItem borderItem in borderList)
        {
            borderItem.uiBorder.SetMaterialPressed(true);
        }
        foreach (BorderDarkItem borderItem in borderDarkList)
        {
            borderItem.uiBorder.SetMaterialPressed(true);
        }

        InstallImage(imageDefault);

        // The system text and the second image go back to their working colours, without highlight
        // colours, in every mode.
        if (uiSystemText != null)
        {
            uiSystemText.FontColour = colorTextBlock;
        }
        if (uiImage2 != null)
        {
            uiImage2.TintColour      = colorImage2;
        }
    }
}
