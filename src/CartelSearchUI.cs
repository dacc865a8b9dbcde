/*
 * Runs a cartel search screen: the player types a name through the on-screen keyboard helper, a
 * server search is requested, and the returned cartels are shown as info panels in a scrolling
 * stack. Bind must run first, because it wires the two buttons and finds the text block, scroll
 * viewer and stack panel by name. Populate then resets the screen to its instructions prompt.
 * Keyboard callbacks from EditText update the button label and searchText, and finalising the edit
 * or pressing the search button calls DoSearch. The server callback then fills the list through
 * PopulateWithCartels.
 */
using UnityEngine;

public class CartelSearchUI
{
    private enum EditTextObject
    {
        None,
        Name
    }

    private MenuController.MenuModes modelaunchedFrom = MenuController.MenuModes.mainMenu;
    private XUIButton buttonEditText = new XUIButton();
    private XUIButton buttonDoSearch = new XUIButton();
    private UITextBlock uiTextBlockEmpty;
    private UIScrollViewer uiScrollViewer;
    private UIStackPanel uiStackPanel;

    private System.Collections.Generic.List<CartelInfoPanel> cartelPanels = new System.Collections.Generic.List<CartelInfoPanel>();

    private string searchText = string.Empty;

    /// <summary>
    /// Set by EditText and put back to None by the finalise, hide and reject callbacks, so a
    /// callback that arrives after one of those changes nothing.
    /// </summary>
    private CartelSearchUI.EditTextObject currentEditTextObject;

    /// <summary>
    /// IDs that already have a panel since the last DoSearch, so a cartel that appears twice in the
    /// overview list gets only one panel. ClearList does not empty this set; only DoSearch does.
    /// </summary>
    private System.Collections.Generic.HashSet<MetaID> uniqueCartelIDs = new System.Collections.Generic.HashSet<MetaID>();

    public CartelSearchUI()
    {
    }

    public void Bind(GameObject goParent, MenuController.MenuModes modelaunchedFrom)
    {
        this.modelaunchedFrom = modelaunchedFrom;

        buttonEditText.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Edit Text"),
            new System.Action<UIControl>(OnClickEditText), XUIButton.StateType.AnimateBorderColours);
        buttonDoSearch.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Do Search"),
            new System.Action<UIControl>(OnClickDoSearch), XUIButton.StateType.AnimateBorderColours);

        buttonEditText.InstallEventHandlers();
        buttonDoSearch.InstallEventHandlers();

        uiTextBlockEmpty = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Empty");
        uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
        // The stack panel is looked up under the scroll viewer, not under goParent, so it must be
        // a child of "ScrollViewer".
        uiStackPanel = Helper.FindInChildren<UIStackPanel>((MonoBehaviour)uiScrollViewer, "StackPanel");
    }

    public void Populate()
    {
        searchText = string.Empty;
        buttonEditText.SetText(searchText);

        uiTextBlockEmpty.TextManagerMessage = "CARTEL_Search_InstructionsPrompt";
        uiTextBlockEmpty.gameObject.SetActive(true);
        ClearList();
    }

    private void PopulateWithCartels()
    {
        if (MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews() != null)
        {
            var cartels = new System.Collections.Generic.List<MetaCartel>(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews());

            // Works on a new list, so the profile manager's own list keeps its order. Exact
            // case-insensitive name matches come first. For a search of "wolves", a cartel named
            // "Wolves" sorts ahead of "Wolverines", and all other pairs fall back to
            // CartelHelpers.Compare.
            cartels.Sort((x, y) =>
            {
                bool xMatch = x.Name.text.Equals(searchText, System.StringComparison.OrdinalIgnoreCase);
                bool yMatch = y.Name.text.Equals(searchText, System.StringComparison.OrdinalIgnoreCase);
                if (xMatch && yMatch) return 0;
                else if (xMatch) return -1;
                else if (yMatch) return 1;
                else return CartelHelpers.Compare(x, y);
            });

            foreach (var cartel in cartels)
            {
                // Add happens only after the Contains check, so each InternalID creates at most
                // one CartelInfoPanel per search.
                if (!uniqueCartelIDs.Contains(cartel.InternalID))
                {
                    uniqueCartelIDs.Add(cartel.InternalID);
                    var cartelInfoPanel = new CartelInfoPanel();
                    cartelInfoPanel.CreateAndBind(uiStackPanel);
                    cartelInfoPanel.Populate(cartel);
                    cartelPanels.Add(cartelInfoPanel);
                }
            }
        }

        // If GetCartelOverviews returned null, cartelPanels is still empty from DoSearch, so the
        // "nothing found" message is shown.
        if (cartelPanels.Count > 0)
        {
            uiTextBlockEmpty.gameObject.SetActive(false);
        }
        else
        {
            uiTextBlockEmpty.TextManagerMessage = "CARTEL_Search_Empty";
            uiTextBlockEmpty.gameObject.SetActive(true);
        }
    }

    public void OnLoseFocus()
    {
        MonoSingletonAuto<OSKHelper>.Instance.Finish(false);
    }

    public void CleanUp()
    {
        MonoSingletonAuto<OSKHelper>.Instance.Finish(false);
        ClearList();
    }

    private void ClearList()
    {
        // Besides removing the panels, this scrolls back to the origin so the next list is shown
        // from its start.
        cartelPanels.Clear();
        uiStackPanel.DestroyChildElements();
        uiScrollViewer.ScrollPosition = Vector2.zero;
        uiScrollViewer.SetFocusPosition(Vector3.zero);
    }

    private void EditText(EditTextObject textObject)
    {
        // Finishes any earlier keyboard session before BeginEdit opens a new one.
        MonoSingletonAuto<OSKHelper>.Instance.Finish(true);

        // Each delegate forwards to a handler that checks currentEditTextObject to decide which
        // field the text belongs to.
        OSKHelper.OSKDelegate OSKDisplayText = (string displayText) =>
        {
            OnOSKDisplayText(displayText);
        };
        OSKHelper.OSKDelegate OSKFinalise = (string finalText) =>
        {
            OnOSKFinalise(finalText);
        };
        OSKHelper.OSKDelegate OSKReject = (string finalText) =>
        {
            OnOSKReject(finalText);
        };
        OSKHelper.OSKDelegate OSKHide = (string finalText) =>
        {
            OnOSKHide(finalText);
        };

        currentEditTextObject = textObject;

        switch (currentEditTextObject)
        {
            case EditTextObject.Name:
                {
                    // The edit starts from the current searchText and is limited by the
                    // search-length and word-length constants from MetaConstsManager.
                    MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(searchText, false, false,
                        MetaConstsManager.metaConsts.cartelMaxSearchLength, MetaConstsManager.metaConsts.languageTextEntryMaxWordLength,
                        OSKDisplayText, OSKFinalise, OSKReject, OSKHide);
                    break;
                }
        }
    }

    private void OnOSKDisplayText(string displayText)
    {
        switch (currentEditTextObject)
        {
            case EditTextObject.Name:
                {
                    buttonEditText.SetText(displayText);
                    UISystemText uiSystemText = buttonEditText.GetUISystemText();
                    // When the typed text renders wider than its parent, right alignment keeps the
                    // newest characters in view. Otherwise the text stays left-aligned.
                    if (uiSystemText.RenderSize.width > uiSystemText.Parent.FinalRect.width)
                    {
                        buttonEditText.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Right);
                    }
                    else
                    {
                        buttonEditText.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
                    }
                    break;
                }
        }
    }

    private void OnOSKFinalise(string finalText)
    {
        switch (currentEditTextObject)
        {
            case EditTextObject.Name:
                {
                    // Finalising stores the text and searches straight away. Hiding the keyboard
                    // stores the text but does not search.
                    searchText = finalText;
                    buttonEditText.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
                    DoSearch();
                    break;
                }
        }
        currentEditTextObject = EditTextObject.None;
    }

    private void OnOSKHide(string finalText)
    {
        switch (currentEditTextObject)
        {
            case EditTextObject.Name:
                {
                    searchText = finalText;
                    buttonEditText.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
                    break;
                }
        }
        currentEditTextObject = EditTextObject.None;
    }

    private void OnOSKReject(string finalText)
    {
        switch (currentEditTextObject)
        {
            case EditTextObject.Name:
                {
                    // Only the button label is cleared. searchText keeps its earlier value.
                    buttonEditText.SetText(string.Empty);
                    buttonEditText.SetTextHorizontalAlignment(UIElement.HorizontalAlignmentType.Left);
                    break;
                }
        }
        currentEditTextObject = EditTextObject.None;
    }

    private void OnClickEditText(UIControl uiControl)
    {
        EditText(EditTextObject.Name);
    }

    private void OnClickDoSearch(UIControl uiControl)
    {
        // Closes any open keyboard session before the search runs.
        MonoSingletonAuto<OSKHelper>.Instance.Finish(true);
        DoSearch();
    }

    private void OnServerResponseRequestSearchCartel(bool errorOccurred)
    {
        if (!errorOccurred)
        {
            // On success the list is filled before the wait dialog closes. On error the dialog
            // closes first, and then ServerErrorHandler handles the error.
            PopulateWithCartels();
            UIHelper.DismissServerWaitDialog();
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }

    private void DoSearch()
    {
        UIHelper.ShowServerWaitDialog(-1f);

        // Panels and seen IDs are cleared before the request, so results replace earlier ones
        // instead of adding to them. Unlike ClearList, this does not reset the scroll position.
        cartelPanels.Clear();
        uiStackPanel.DestroyChildElements();
        uniqueCartelIDs.Clear();

        // OnServerResponseRequestSearchCartel runs when the server replies and builds the list
        // from the profile manager's cartel overviews.
        MonoSingletonAuto<ProfileManager>.Instance.RequestSearchCartel(searchText, 20, new ServerDataManager.ServerResponseDel(OnServerResponseRequestSearchCartel));
    }
}
