/*
 * Runs the chat menu mode: three pages (inbox, cartel chat, global chat) sit side by side in one
 * horizontal scroll viewer, and a tab bar follows the scroll position. Begin binds state and
 * populates every page. Each frame DoUpdate works out which page is centred, tells the page that
 * lost focus, and updates only the focused page. Chat pages turn server messages into pooled panel
 * objects kept in time order, while the inbox builds its panels when its manager's update counter
 * moves. Static helpers post cartel requests, decide which messages may be shown, and expand
 * <Token:N> markers in server strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fabric;

/// <summary>
/// Mode object driven by MenuController. Awake binds scene objects once, Begin and End bracket each
/// visit, and Shutdown releases page content. The static members work without an instance; Show()
/// is the entry point into the mode.
/// </summary>
public sealed class MenuMode_Chat : MenuMode
{
	/// <summary>
	/// Name of the only scene this mode enumerates; Awake, Begin and InitMenuScene look up its root
	/// node and camera by this name.
	/// </summary>
	public static readonly string modeScene = "MenuScene_Chat";

	/// <summary>
	/// Pending-message badges on the inbox and cartel tabs. They are set from the managers' pending
	/// flags in Begin and cleared when the matching tab is clicked or is the one opened first.
	/// </summary>
	private NotificationIcon inboxNotificationIcon;
	private NotificationIcon cartelNotificationIcon;
	/// <summary>
	/// Tab buttons are registered with ids equal to the ActiveTab values, so a tab id is also the
	/// page index across the scroll viewer.
	/// </summary>
	private XUITabBar uiTabBar = new XUITabBar();
	/// <summary>
	/// Horizontal viewer holding the three pages side by side; page N starts at N times the
	/// viewer's render width.
	/// </summary>
	private UIScrollViewer uiScrollViewer;

	private PageCartel pageCartel = new PageCartel();
	private PageGlobal pageGlobal = new PageGlobal();
	private PageInbox pageInbox = new PageInbox();
	/// <summary>
	/// Page that currently receives Update calls. It is null until DoUpdate first resolves the
	/// scroll position after Populate.
	/// </summary>
	private PageBase activePage;
	/// <summary>
	/// Tab to open on entry. SetDefaultTab may change it before Begin, and Populate falls back to
	/// Global when Cartel is asked for by a player without a cartel.
	/// </summary>
	private ActiveTab activeTab = ActiveTab.Cartel;
	/// <summary>
	/// Maps each ActiveTab to its page. Its Count serves as the number of tabs when scroll-derived
	/// indices are clamped.
	/// </summary>
	private Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();
	/// <summary>
	/// doInitialScroll asks DoUpdate to jump to activeTab once the viewer has a width;
	/// doneInitialScroll then turns on tab tracking. Populate resets both.
	/// </summary>
	private bool doInitialScroll;
	private bool doneInitialScroll;
	
	#region Statics

	/// <summary>
	/// Decides whether a chat message may be shown to this player. Global and NewGlobal messages
	/// always pass, and cartel chat, card request and NewCartel messages need a valid cartel UID.
	/// Join requests also need a cartel member record of rank Elder or Banished. Automatic cartel
	/// messages pass when their recipient list is null, empty, or contains this player's id. A null
	/// message or any other type returns false.
	/// </summary>
	public static bool GetIsValidMessage(MetaChatMessage message)
	{
		if (message != null)
		{
			switch (message.MsgType)
			{
			case MetaChatType.GlobalChat:
				return true;

			case MetaChatType.CartelChat:
			case MetaChatType.CartelRequestCards:
				if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
				{
					return true;
				}
				break;

			case MetaChatType.CartelJoinRequest:
				if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid() && MonoSingletonAuto<ProfileManager>.Instance.CartelMember != null)
				{
					if (MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank == MetaCartelRank.Elder || MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank == MetaCartelRank.Banished)
					{
						return true;
					}
				}
				break;

			case MetaChatType.CartelAutomatic:
				if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
				{
					// An automatic message without recipients goes to the whole cartel. Otherwise
					// the player's own id must appear in the list: recipients [A, B] pass only for
					// player A or player B.
					MetaID[] recipients = message.Recipients();
					if (recipients == null)
					{
						return true;
					}
					else if (recipients.Length == 0)
					{
						return true;
					}
					else
					{
						int foundAt = Array.FindIndex<MetaID>(recipients, 0, (MetaID x) => { return x == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID(); });
						if (foundAt >= 0)
						{
							return true;
						}
					}
				}
				break;

			case MetaChatType.NewGlobal:
				return true;

			case MetaChatType.NewCartel:
				if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
				{
					return true;
				}
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Sends a cartel card request that keeps only the friendly ids whose card type resolves to
	/// AccessCard. The wait dialog shown here is dismissed on success; on failure the server error
	/// handler runs. tributeUID defaults to empty.
	/// </summary>
	public static void PostCartelRequestMessage(string[] friendlyIDs, string missionUID, string tributeUID = "")
	{
		UIHelper.ShowServerWaitDialog(-1.0f);

		// Example: for ids [x, y, z] where only x and z are AccessCard types, the filtered list is
		// [x, z], so the analytics call below receives x, z and an empty third slot.
		List<string> filteredFriendlyIDs = new List<string>();
		foreach (string metaID in friendlyIDs)
		{
			int externalID = MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID(metaID);
			System.Type type = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromExternalID(externalID);
			if (type == typeof(AccessCard))
			{
				filteredFriendlyIDs.Add(metaID);
			}
		}

		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelCards(filteredFriendlyIDs.ToArray(),
			(bool errorOccurred) =>
			{
				if (!errorOccurred)
				{
					// Analytics takes exactly three request slots. Missing slots are sent as empty
					// strings, and ids past the third are not reported.
					string ridn0 = string.Empty, ridn1 = string.Empty, ridn2 = string.Empty;
					ridn0 = filteredFriendlyIDs.Count > 0 ? filteredFriendlyIDs[0] : string.Empty;
					ridn1 = filteredFriendlyIDs.Count > 1 ? filteredFriendlyIDs[1] : string.Empty;
					ridn2 = filteredFriendlyIDs.Count > 2 ? filteredFriendlyIDs[2] : string.Empty;	// this start from zero as the ridnX params start from zero.
					MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerRequestsCards(MonoSingletonAuto<ProfileManager>.Instance.RequestCardsMsgID.ToString(), missionUID, tributeUID, ridn0, ridn1, ridn2);

					UIHelper.DismissServerWaitDialog();
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			}
		);
	}

	/// <summary>
	/// Posts a cartel chat message asking for help with one mission stage. It sends four strings: a
	/// text key, the mission id with stage, the difficulty text key and the raw mission name. The
	/// id with stage uses the "uid:stage" form that ExpandTokens_Mission splits on the colon.
	/// </summary>
	public static void PostCartelMissionHelpMessage(MissionData missionData, int stageIndex)
	{
		UIHelper.ShowServerWaitDialog(-1.0f);

		string chatMessageKey_missionName = missionData.NameRaw();
		string chatMessageKey_missionDiffc = string.Empty;
		// Only stages 0 to 3 have a descriptor. For example, stageIndex 2 passes "Hard" to
		// StageDifficulty and prefixes its result with MISSION_Page_, while 4 or -1 leave the
		// difficulty key empty.
		if (stageIndex >= 0 && stageIndex < 4)
		{
			string[] strStageDescriptors = new string[] { "Easy", "Medium", "Hard", "Extreme" };
			chatMessageKey_missionDiffc = "MISSION_Page_" + missionData.StageDifficulty(stageIndex, strStageDescriptors[stageIndex]);
		}
		else
		{
			chatMessageKey_missionDiffc = string.Empty;
		}
		// Example: a mission whose UID is m7, at stage 1, gives "m7:1".
		string chatMessageKey_missionUID = string.Format("{0}:{1}", missionData.UID(), stageIndex);

		string[] cartelMessage = new string[]
			{
				"CARTELMESSAGE_RequestHelp_Mission_Body",
				chatMessageKey_missionUID,
				chatMessageKey_missionDiffc,
				chatMessageKey_missionName
			};

		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelChatPutNew(cartelMessage,
			(bool errorOccurred) =>
			{
				if (!errorOccurred)
				{
					UIHelper.DismissServerWaitDialog();
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			}
		);
	}

	/// <summary>
	/// Entry point into the chat mode. For a player in a cartel, the cartel member record and then
	/// the cartel data are fetched, chained through the two callbacks below. This gives the cartel
	/// page and GetIsValidMessage current rank and cartel data. A player outside a cartel moves to
	/// the mode at once.
	/// </summary>
	public static void Show()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
		{
			// The wait dialog stays up across both requests and is dismissed in whichever callback
			// ends the chain.
			UIHelper.ShowServerWaitDialog(-1.0f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(OnServerResponseRequestCartelMember);
		}
		else
		{
			MenuController.TransitionToMode(MenuController.MenuModes.chat);
		}
	}

	/// <summary>
	/// First link of the chain started by Show. On success it requests the cartel data for the
	/// profile's cartel UID.
	/// </summary>
	private static void OnServerResponseRequestCartelMember(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID, OnServerResponseRequestCartelData);
		}
		else
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// Last link of the chain. The menu moves to the chat mode only when this request succeeds.
	/// </summary>
	private static void OnServerResponseRequestCartelData(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			MenuController.TransitionToMode(MenuController.MenuModes.chat);
		}
		else
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// Returns where token starts in text, searching from startIndex, or from the start when
	/// startIndex is negative. endIndex is set to the first '&gt;' after the token, or -1 when
	/// there is none. Example: in "a&lt;Tag:2&gt;b", searching for "&lt;Tag:" returns 1 with
	/// endIndex 7.
	/// </summary>
	protected static int FindNextToken(string text, int startIndex, string token, out int endIndex)
	{
		int foundAt = startIndex >= 0 ? text.IndexOf(token, startIndex) : text.IndexOf(token);
		if (foundAt >= 0)
		{
			// The closing '>' is searched from one past the token start, so the first '>' anywhere
			// after it ends the token. A token without a '>' gives endIndex -1, and the callers'
			// loops stop.
			endIndex = text.IndexOf(">", foundAt + 1);
		}
		else
		{
			endIndex = -1;
		}
		return foundAt;
	}

	/// <summary>
	/// Overload that discards every output except the expanded text; the colour starts as white and
	/// is thrown away.
	/// </summary>
	protected static string ExpandTokens(string text, int tokenIndexBase, MetaUTF8String[] strings)
	{
		Color ignored = Color.white;
		string ignored2, ignored3, ignored4;
		int ignored5;
		return ExpandTokens(text, tokenIndexBase, strings, ref ignored, out ignored2, out ignored3, out ignored5, out ignored4);
	}

	/// <summary>
	/// Overload for callers that only need the text colour, such as the inbox body text.
	/// </summary>
	protected static string ExpandTokens(string text, int tokenIndexBase, MetaUTF8String[] strings, ref Color textColour)
	{
		string ignored2, ignored3, ignored4;
		int ignored5;
		return ExpandTokens(text, tokenIndexBase, strings, ref textColour, out ignored2, out ignored3, out ignored5, out ignored4);
	}

	/// <summary>
	/// Runs the expanders in a fixed chain, each taking the previous one's output. Button, card,
	/// colour and mission markers are removed and reported through the out and ref parameters,
	/// while RawText and Tag markers are replaced with text. tokenIndexBase shifts every numeric
	/// argument: with base 1, the marker &lt;RawText:0&gt; reads strings[1].
	/// </summary>
	protected static string ExpandTokens(string text, int tokenIndexBase, MetaUTF8String[] strings, ref Color textColour, out string cardFID, out string missionUID, out int missionStage, out string buttonText)
	{
		string textAfter = text;

		// NOTE: *** <Button:X> MUST BE LAST! ***
		textAfter = ExpandTokens_Button(textAfter, tokenIndexBase, strings, out buttonText);
		// Tag expansion runs last, and its recursion uses the overload that discards outputs.
		// Markers inside a looked-up Tag text are expanded or stripped there, but their card,
		// colour, mission and button values never reach this caller.
		textAfter = ExpandTokens_CardFID(textAfter, tokenIndexBase, strings, out cardFID);
		textAfter = ExpandTokens_TextColour(textAfter, tokenIndexBase, strings, ref textColour);
		textAfter = ExpandTokens_Mission(textAfter, tokenIndexBase, strings, out missionUID, out missionStage);
		textAfter = ExpandTokens_RawText(textAfter, tokenIndexBase, strings);
		textAfter = ExpandTokens_Tag(textAfter, tokenIndexBase, strings);

		return textAfter;
	}

	/// <summary>
	/// Removes every &lt;Button:X&gt; marker and reports the text of the last one removed, or empty
	/// when there is none. Example: "Go&lt;Button:PlayMission&gt;" returns "Go" with buttonText
	/// "PlayMission". The argument is taken as text, not as an index into strings.
	/// </summary>
	protected static string ExpandTokens_Button(string text, int tokenIndexBase, MetaUTF8String[] strings, out string buttonText)
	{
		string token = "<Button:";
		string textAfter = text;

		buttonText = string.Empty;

		int endIndex;
		int nextToken = FindNextToken(textAfter, -1, token, out endIndex);
		while (nextToken >= 0 && endIndex >= 0)
		{
			// The length is endIndex minus nextToken minus the prefix length. For a marker at 2
			// with '>' at 21 and the 8-character prefix, 11 characters are taken.
			buttonText = textAfter.Substring(nextToken + token.Length, endIndex - token.Length - nextToken);

			// Removing through the '>' (endIndex + 1) shifts the rest of the text left, so the
			// next search restarts at the same position.
			textAfter = textAfter.Remove(nextToken, endIndex + 1 - nextToken);
			
			nextToken = FindNextToken(textAfter, nextToken, token, out endIndex);
		}
		return textAfter;
	}

	/// <summary>
	/// Removes &lt;CardFID:N&gt; markers and reports strings[tokenIndexBase + N] for the last valid
	/// one. A non-numeric or out-of-range argument stops the loop, leaving that marker and any
	/// later ones in the text.
	/// </summary>
	protected static string ExpandTokens_CardFID(string text, int tokenIndexBase, MetaUTF8String[] strings, out string cardFID)
	{
		string token = "<CardFID:";
		string textAfter = text;

		cardFID = string.Empty;

		int endIndex;
		int nextToken = FindNextToken(textAfter, -1, token, out endIndex);
		while (nextToken >= 0 && endIndex >= 0)
		{
			string tokenArg = textAfter.Substring(nextToken + token.Length, endIndex - token.Length - nextToken);
			int tokenArgIndex = -1;
			try
			{
				// Convert.ToInt32 throws on text such as "x", and the catch turns that into -1 so
				// the range check rejects it.
				tokenArgIndex = tokenIndexBase + Convert.ToInt32(tokenArg);
			}
			catch
			{
				 tokenArgIndex = -1;
			}

			if (tokenArgIndex >= 0 && tokenArgIndex < strings.Length)
			{
				cardFID = strings[tokenArgIndex];

				textAfter = textAfter.Remove(nextToken, endIndex + 1- nextToken);

				nextToken = FindNextToken(textAfter, nextToken, token, out endIndex);
			}
			else
			{
				break;
			}
		}
		return textAfter;
	}

	/// <summary>
	/// Removes &lt;Mission:N&gt; markers. The referenced string holds "uid:stage": "m7:2" gives
	/// missionUID m7 and missionStage 2. The outputs start as empty and 0, and when several markers
	/// are present the last valid one wins.
	/// </summary>
	protected static string ExpandTokens_Mission(string text, int tokenIndexBase, MetaUTF8String[] strings, out string missionUID, out int missionStage)
	{
		string token = "<Mission:";
		string textAfter = text;

		missionUID = string.Empty;
		missionStage = (int) 0;
		
		int endIndex;
		int nextToken = FindNextToken(textAfter, -1, token, out endIndex);
		while (nextToken >= 0 && endIndex >= 0)
		{
			string tokenArgStr = textAfter.Substring(nextToken + token.Length, endIndex - token.Length - nextToken);
			int tokenArgInt = -1;
			try
			{
				tokenArgInt = tokenIndexBase + Convert.ToInt32(tokenArgStr);
			}
			catch
			{
				 tokenArgInt = -1;
			}

			if (tokenArgInt >= 0 && tokenArgInt < strings.Length)
			{
				string[] subargs = strings[tokenArgInt].text.Split(new char[] { ':' });
				missionUID = subargs[0];
				// TryParse leaves missionStage at 0 when the stage part is not a number.
				Int32.TryParse(subargs[1], out missionStage);

				textAfter = textAfter.Remove(nextToken, endIndex + 1- nextToken);

				nextToken = FindNextToken(textAfter, nextToken, token, out endIndex);
			}
			else
			{
				break;
			}
		}
		return textAfter;
	}

	/// <summary>
	/// Replaces each &lt;RawText:N&gt; marker with strings[tokenIndexBase + N] as it is, with no
	/// text lookup. Example with base 1: "Hi &lt;RawText:0&gt;" with strings [key, Sam] gives "Hi
	/// Sam".
	/// </summary>
	protected static string ExpandTokens_RawText(string text, int tokenIndexBase, MetaUTF8String[] strings)
	{
		string token = "<RawText:";
		string textAfter = text;

		int endIndex;
		int nextToken = FindNextToken(textAfter, -1, token, out endIndex);
		while (nextToken >= 0 && endIndex >= 0)
		{
			string tokenArg = textAfter.Substring(nextToken + token.Length, endIndex - token.Length - nextToken);
			int tokenArgIndex = -1;
			try
			{
				tokenArgIndex = tokenIndexBase + Convert.ToInt32(tokenArg);
			}
			catch
			{
				 tokenArgIndex = -1;
			}

			if (tokenArgIndex >= 0 && tokenArgIndex < strings.Length)
			{
				textAfter = textAfter.Remove(nextToken, endIndex + 1- nextToken);
				textAfter = textAfter.Insert(nextToken, strings[tokenArgIndex]);

				// The search resumes at the insertion point, so inserted text is scanned too, and
				// a marker inside it is expanded in turn.
				nextToken = FindNextToken(textAfter, nextToken, token, out endIndex);
			}
			else
			{
				break;
			}
		}
		return textAfter;
	}

	/// <summary>
	/// Replaces each &lt;Tag:N&gt; marker with the localised text for strings[tokenIndexBase + N],
	/// after expanding markers inside that text with the same strings and base. Invalid arguments
	/// stop the loop, as in the other indexed expanders.
	/// </summary>
	protected static string ExpandTokens_Tag(string text, int tokenIndexBase, MetaUTF8String[] strings)
	{
		string token = "<Tag:";
		string textAfter = text;

		int endIndex;
		int nextToken = FindNextToken(textAfter, -1, token, out endIndex);
		while (nextToken >= 0 && endIndex >= 0)
		{
			string tokenArg = textAfter.Substring(nextToken + token.Length, endIndex - token.Length - nextToken);
			int tokenArgIndex = -1;
			try
			{
				tokenArgIndex = tokenIndexBase + Convert.ToInt32(tokenArg);
			}
			catch
			{
				 tokenArgIndex = -1;
			}

			if (tokenArgIndex >= 0 && tokenArgIndex < strings.Length)
			{
				textAfter = textAfter.Remove(nextToken, endIndex + 1- nextToken);
				// strings[N] is used as a TextManager key, so the referenced string is a message
				// key rather than display text.
				string message = TextManager.Msg(strings[tokenArgIndex]);
				// recursion
				message = ExpandTokens(message, tokenIndexBase, strings);
				textAfter = textAfter.Insert(nextToken, message);

				nextToken = FindNextToken(textAfter, nextToken, token, out endIndex);
			}
			else
			{
				break;
			}
		}
		return textAfter;
	}

	/// <summary>
	/// Removes every &lt;TCol:RRGGBB&gt; marker and sets textColour from the last one with a valid
	/// six-digit hex argument, with alpha fixed at 255. Example: &lt;TCol:FF8000&gt; gives (255,
	/// 128, 0). A wrong length or a bad hex digit leaves textColour unchanged, but the marker is
	/// still removed.
	/// </summary>
	protected static string ExpandTokens_TextColour(string text, int tokenIndexBase, MetaUTF8String[] strings, ref Color textColour)
	{
		string token = "<TCol:";
		string textAfter = text;

		int endIndex;
		int nextToken = FindNextToken(textAfter, -1, token, out endIndex);
		while (nextToken >= 0 && endIndex >= 0)
		{
			string tokenArg = textAfter.Substring(nextToken + token.Length, endIndex - token.Length - nextToken);

			if (tokenArg.Length == 6)
			{
				try
				{
					byte red = Convert.ToByte(tokenArg.Substring(0, 2), 16);
					byte green = Convert.ToByte(tokenArg.Substring(2, 2), 16);
					byte blue = Convert.ToByte(tokenArg.Substring(4, 2), 16);
					textColour = (new Color32(red, green, blue, 255));
				}
				catch
				{
				}
			}

			textAfter = textAfter.Remove(nextToken, endIndex + 1- nextToken);

			nextToken = FindNextToken(textAfter, nextToken, token, out endIndex);
		}
		return textAfter;
	}
	#endregion

	#region MenuMode implementation

	/// <summary>
	/// One-time binding of scene objects: the shared scroll viewer, the tab buttons, the badges and
	/// the three pages. The tab ids are the ActiveTab integers and pageTable uses the same keys, so
	/// DoUpdate can turn a scroll offset into both a tab and a page.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);

		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(sceneRootNode, "ScrollViewer: Tab Content");

		uiTabBar.SetEventHandler(OnClickTab);
		uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Inbox"), (int) ActiveTab.Inbox);
		uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Cartel"), (int) ActiveTab.Cartel);
		uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Global"), (int) ActiveTab.Global);

		inboxNotificationIcon = new NotificationIcon(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Inbox NIcon"));
		cartelNotificationIcon = new NotificationIcon(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Cartel NIcon"));

		// Pages are bound to their grids before Populate runs in Begin; each page finds its own
		// controls under the grid it is given.
		pageGlobal.Bind(this, Helper.FindInChildren(sceneRootNode, "Grid: Global"));
		pageCartel.Bind(this, Helper.FindInChildren(sceneRootNode, "Grid: Cartel"));
		pageInbox.Bind(this, Helper.FindInChildren(sceneRootNode, "Grid: Inbox"));

		pageTable.Add(ActiveTab.Inbox, pageInbox);
		pageTable.Add(ActiveTab.Cartel, pageCartel);
		pageTable.Add(ActiveTab.Global, pageGlobal);
	}

	/// <summary>
	/// Prepares each visit. It closes health and level dialogs left open, shows pending badges, and
	/// switches the chat managers into their in-mode states. It then populates the pages and forces
	/// a layout pass before the first DoUpdate.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		ModalHealthDialog healthDialog = ModalHealthDialog.FindDialogObject("UI");
		if (healthDialog != null && healthDialog.gameObject.activeInHierarchy)
		{
			ModalHealthDialog.DismissDialog("UI");
		}
		ModalLevelDialog levelDialog = ModalLevelDialog.FindDialogObject("UI");
		if (levelDialog != null && levelDialog.gameObject.activeInHierarchy)
		{
			ModalLevelDialog.DismissDialog("UI");
		}

		cartelNotificationIcon.Update(MonoSingletonAuto<ChatCartelManager>.Instance.GetHasPending());
		inboxNotificationIcon.Update(MonoSingletonAuto<ChatInboxManager>.Instance.GetHasPending());

		// While the mode is open, the cartel manager is set to Viewing and the inbox manager to
		// Disabled; End sets both back to Monitoring.
		MonoSingletonAuto<ChatCartelManager>.Instance.SetMode(ChatCartelManager.Mode.Viewing);
		MonoSingletonAuto<ChatInboxManager>.Instance.SetMode(ChatInboxManager.Mode.Disabled);

		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton();
		ModalBottomStripDialog.EnterUsingBackButton();

		MenuController.EnableSkyboxCamera(true);
		// A UI update is forced before and after DoUpdate so the scroll viewer gets a render
		// width. DoUpdate skips the initial scroll while that width is zero and tries again on
		// later frames.
		MenuController.ForceUIRootUpdate(modeScene);
		DoUpdate();
		uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.UpdateMeasure | UIElement.InvalidateFlags.UpdateLayout, false);
		MenuController.ForceUIRootUpdate(modeScene);
	}

	/// <summary>
	/// Per-frame hook from the menu controller. All the work is in DoUpdate, which Begin also calls
	/// directly.
	/// </summary>
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		DoUpdate();
	}

	/// <summary>
	/// Drives the tab pager. After Populate, the first frame with a non-zero viewer width jumps
	/// straight to activeTab. From then on, the highlighted tab follows the scroll target and the
	/// focused page follows the actual scroll position. So the highlight moves as soon as a swipe
	/// or tab click sets a target, and the page switches only when the scroll lands.
	/// </summary>
	private void DoUpdate()
	{
		if (uiScrollViewer != null)
		{
			if (doInitialScroll)
			{
				if (uiScrollViewer.RenderSize.width > 0.0f)
				{
					// Example: with a render width of 640 and activeTab Global (2), the viewer is
					// placed at x = 1280. Focus, target and scroll position are all set, so no
					// animation plays.
					float posX = ((int)activeTab) * uiScrollViewer.RenderSize.width;

					uiScrollViewer.SetFocusPosition(new Vector3(posX, 0.0f, 0.0f));
					uiScrollViewer.SetTargetPosition(new Vector3(posX, 0.0f, 0.0f));
					uiScrollViewer.ScrollPosition = new Vector2(posX, 0.0f);
					uiTabBar.HighlightTab((int)activeTab);

					doInitialScroll = false;
					doneInitialScroll = true;
				}
			}

			if (doneInitialScroll)
			{
				// update tab bar
				int newTab1 = Mathf.RoundToInt(uiScrollViewer.GetTargetPosition().x / uiScrollViewer.RenderSize.width);
				// Rounding picks the nearest page: with width 640, a target x of 700 gives 1.09,
				// which rounds to 1 (Cartel). Clamping keeps overscroll past either end on the
				// first or last tab.
				newTab1 = Mathf.Clamp(newTab1, 0, (pageTable.Count - 1));
				uiTabBar.HighlightTab(newTab1);

				// update active tab
				int newTab2 = Mathf.RoundToInt(uiScrollViewer.ScrollPosition.x / uiScrollViewer.RenderSize.width);
				newTab2 = Mathf.Clamp(newTab2, 0, (pageTable.Count - 1));
				PageBase newActivePage = null;
				// After clamping to 0..2 the lookup finds a page, because pageTable holds all
				// three tabs.
				if (pageTable.TryGetValue((ActiveTab)newTab2, out newActivePage))
				{
					// On a page change, the old page is told first that it lost focus. The swipe
					// sound plays only when the tab index changes. The first assignment after
					// Populate is silent, since activePage is null but activeTab already matches.
					// Analytics records each arrival on the cartel page.
					if (newActivePage != activePage)
					{
						if (activePage != null)
						{
							activePage.OnLoseFocus();
						}
						if (activeTab != (ActiveTab)newTab2)
						{
							Fabric.EventManager.Instance.PostEvent("Hud/Swipe");
						}
						activePage = newActivePage;
						activeTab = (ActiveTab)newTab2;
						if (activeTab == ActiveTab.Cartel)
						{
							MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerVisitsCartelChat();
						}
					}
					// do update
					activePage.Update();
				}
			}
		}
	}

	/// <summary>
	/// Tears down each visit, reversing Begin. It closes any on-screen keyboard without posting,
	/// cleans the pages and restores the strip buttons. It then puts the chat managers back into
	/// Monitoring and syncs the inbox manager.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		MonoSingletonAuto<OSKHelper>.Instance.Finish(false);

		pageCartel.CleanUp();
		pageGlobal.CleanUp();
		pageInbox.CleanUp();

		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();

		MonoSingletonAuto<ChatCartelManager>.Instance.SetMode(ChatCartelManager.Mode.Monitoring);
		MonoSingletonAuto<ChatInboxManager>.Instance.Sync();
		MonoSingletonAuto<ChatInboxManager>.Instance.SetMode(ChatInboxManager.Mode.Monitoring);

		RemoveButtonHandlers();
		RemoveEventListeners();
	}

	/// <summary>
	/// Final release: the chat pages remove and destroy all their message panels in their Shutdown
	/// before the base mode shuts down.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		pageCartel.Shutdown();
		pageGlobal.Shutdown();
		pageInbox.Shutdown();
		base.Shutdown(menuController);
	}
	#endregion

	/// <summary>
	/// Only stores the tab; it takes effect on the next Populate, which runs from Begin. The cartel
	/// join flows call it just before moving into this mode.
	/// </summary>
	public void SetDefaultTab(ActiveTab tab)
	{
		activeTab = tab;
	}

	private void AddButtonHandlers()
	{
	}

	private void RemoveButtonHandlers()
	{
	}

	/// <summary>
	/// Tab click handler. It only sets the scroll target, so the viewer animates and DoUpdate moves
	/// the highlight and focus as it goes. The clicked tab's badge is cleared at once; Global has
	/// no badge.
	/// </summary>
	private void OnClickTab(int tabID)
	{
		// Example: tab 1 in a 640-wide viewer targets x = 640.
		Vector2 targetPosition = new Vector3(tabID * uiScrollViewer.RenderSize.width, 0.0f);
		uiScrollViewer.SetTargetPosition(targetPosition);

		switch ((ActiveTab)tabID)
		{
		case ActiveTab.Cartel:
			cartelNotificationIcon.Update(false);
			break;

		case ActiveTab.Inbox:
			inboxNotificationIcon.Update(false);
			break;
		}
	}

	#region Rendering and event handling

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	/// <summary>
	/// Makes this scene's camera the only active one and the UI root camera, then fills the pages.
	/// </summary>
	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();
		Camera camera = MenuController.GetSceneCamera(modeScene);
		camera.GetComponent<Camera>().enabled = true;
		MenuController.SetUIRootCamera(modeScene);
		Populate();
		Update();
	}

	/// <summary>
	/// Resets the pager state and fills every page. Global is only populated here, while the cartel
	/// and inbox pages are also updated once. doInitialScroll is set last, so DoUpdate jumps to the
	/// resolved activeTab on its next call.
	/// </summary>
	private void Populate()
	{
		activePage = null;
		doInitialScroll = false;
		doneInitialScroll = false;
		// Example: SetDefaultTab(Cartel) for a player without a cartel opens on Global instead.
		if (activeTab == ActiveTab.Cartel && !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
		{
			activeTab = ActiveTab.Global;
		}
		pageGlobal.SetActive(true);
		pageGlobal.Populate();
		pageCartel.SetActive(true);
		pageCartel.Populate();
		pageCartel.Update();
		pageInbox.SetActive(true);
		pageInbox.Populate();
		pageInbox.Update();
		// The tab shown first counts as viewed, so its badge is cleared.
		switch (activeTab)
		{
		case ActiveTab.Cartel:
			cartelNotificationIcon.Update(false);
			break;

		case ActiveTab.Inbox:
			inboxNotificationIcon.Update(false);
			break;
		}
		doInitialScroll = true;
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}
	#endregion

	#region Scene enumeration
	/// <summary>
	/// Lists the scenes this mode uses: only the chat scene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[]
			{
				modeScene
			};
	}
	#endregion

	/// <summary>
	/// The order matters: each value is both the tab id and the page index in the horizontal
	/// viewer, so Inbox is leftmost and Global rightmost.
	/// </summary>
	public enum ActiveTab
	{
		Inbox,
		Cartel,
		Global
	}

	#region UI prefabs panels

	/// <summary>
	/// Common base of the chat panels held in PageChatBase.messagePanels. metaID identifies the
	/// message for removal and modification, postTime orders the panels in AppendWithMessages, and
	/// isSystemMessage chooses the background colour.
	/// </summary>
	private class PanelBase
	{
		public MetaID metaID = (MetaID)string.Empty;
		public GameObject goPanel;
		public UIBorder uiBorderBackground;
		public bool isSystemMessage;
		public DateTime postTime = DateTime.Now;

		/// <summary>
		/// Default text colour for system and token-expanded messages when no other colour is given
		/// or found.
		/// </summary>
		public static Color messageColourFallback = new Color32(254, 127, 33, 255);

		public virtual void CleanUp()
		{
		}

		public virtual void Update()
		{
		}

		public virtual void Modify(MetaChatMessage chatMessage)
		{
		}

		/// <summary>
		/// Finds the Border element on first use and caches it. With no panel object, or no Border
		/// under it, the call does nothing.
		/// </summary>
		public void SetBackgroundColour(Color newColour)
		{
			if (uiBorderBackground == null && goPanel != null)
			{
				uiBorderBackground = Helper.FindInChildren<UIBorder>(goPanel, "Border");
			}
			if (uiBorderBackground != null)
			{
				uiBorderBackground.Colour = newColour;
			}
		}
	}

	/// <summary>
	/// Panel for text without a sender: cartel automatic messages and the global conduct notice.
	/// Create takes an object from the pool, inserts it at the given index, binds and populates it.
	/// It returns null when the pool yields no object.
	/// </summary>
	private class SystemMessagePanel : PanelBase
	{
		protected PageBase parentObject;

		protected UISystemText uiSystemTextName;
		protected UISystemText uiSystemTextMessage;
		protected UITextBlock uiTextBlockTime;

		protected string titleText = string.Empty;
		protected string messageText = string.Empty;
		protected Color messageColour = messageColourFallback;

		public static Color messageColourAdmin = new Color32(36, 115, 193, 255);
		public static Color messageColourPositive = new Color32(37, 173, 96, 255);
		public static Color messageColourNegative = new Color32(230, 76, 60, 255);

		public static SystemMessagePanel Create(PageBase parentObject, UIStackPanel uiParent, int insertIndex, string titleText, string messageText, Color messageColour, DateTime postTime)
		{
			SystemMessagePanel instance = new SystemMessagePanel();
			if (instance != null && instance.CreateI(parentObject, uiParent, insertIndex, titleText, messageText, messageColour, postTime))
			{
				instance.Bind();
				instance.Populate();
			}
			else
			{
				instance = null;
			}
			return instance;
		}

		/// <summary>
		/// Stores the display values and inserts the pooled panel into the stack panel at
		/// insertIndex. The caller uses the same index for messagePanels, so both lists stay in the
		/// same order.
		/// </summary>
		public virtual bool CreateI(PageBase parentObject, UIStackPanel uiParent, int insertIndex, string titleText, string messageText, Color messageColour, DateTime postTime)
		{
			this.parentObject = parentObject;
			this.titleText = titleText;
			this.messageText = messageText;
			this.messageColour = messageColour;
			this.postTime = postTime;
			this.isSystemMessage = true;

			goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatSystemMessageItem, false);
			if (goPanel == null)
			{
				return false;
			}
			UIElement uiPanel = goPanel.GetComponent<UIElement>();
			uiParent.InsertChild(insertIndex, uiPanel);

			return true;
		}

		public void Bind()
		{
			uiSystemTextName = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Name");
			uiSystemTextMessage = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Message");
			uiTextBlockTime = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Time");
		}

		public void Populate()
		{
			uiSystemTextName.Text = titleText;
			uiSystemTextMessage.FontColour = messageColour;
			uiSystemTextMessage.Text = messageText;
		}

		public override void CleanUp()
		{
			base.CleanUp();
		}

		/// <summary>
		/// Shows the age in its largest whole unit: 26 hours gives the days text with 1, and 90
		/// seconds gives the minutes text with 1. Ages over 10000 days show nothing, which hides
		/// the time on the global conduct notice, whose timestamp is fixed far in the past.
		/// </summary>
		public override void Update()
		{
			base.Update();
			TimeSpan deltaTime = DateTime.Now - postTime;
			if (deltaTime.TotalDays > 10000.0)
			{
				uiTextBlockTime.Text = string.Empty;
			}
			else if (deltaTime.TotalDays >= 1.0)
			{
				int totalDays = Mathf.FloorToInt((float)deltaTime.TotalDays);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Days").Replace("<VALUE>", totalDays.ToString());
			}
			else if (deltaTime.TotalHours >= 1.0)
			{
				int totalHours = Mathf.FloorToInt((float)deltaTime.TotalHours);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Hours").Replace("<VALUE>", totalHours.ToString());
			}
			else if (deltaTime.TotalMinutes >= 1.0)
			{
				int totalMinutes = Mathf.FloorToInt((float)deltaTime.TotalMinutes);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Minutes").Replace("<VALUE>", totalMinutes.ToString());
			}
			else
			{
				int totalSeconds = Mathf.FloorToInt((float)deltaTime.TotalSeconds);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Seconds").Replace("<VALUE>", totalSeconds.ToString());
			}
		}
	}

	/// <summary>
	/// Base of panels for messages that have a sender. Create picks the subclass from the message
	/// type, and the subclass's CreateI instantiates its prefab or refuses the message. When it
	/// refuses, Create returns null and nothing is added. Bind and Populate then fill the common
	/// name, level, rank and time fields and the popup menu button.
	/// </summary>
	private class MessagePanelBase : PanelBase
	{
		protected MetaChatMessage chatMessage;
		protected PageChatBase parentObject;

		protected UISystemText uiSystemTextName;
		protected UITextBlock uiTextBlockType;

		protected UIImage uiImageLevelBar;
		protected UITextBlock uiTextBlockLevel;

		protected UIImage uiImageClan;
		protected UISystemText uiSystemTextClanName;

		protected UISystemText uiSystemTextMessage;
		protected UITextBlock uiTextBlockTime;

		protected XUIButton buttonMenu = new XUIButton();

		public static MessagePanelBase Create(PageChatBase parentObject, UIStackPanel uiParent, int insertIndex, MetaChatMessage chatMessage)
		{
			MessagePanelBase instance = null;
			// CartelAutomatic falls to the default text panel here, but AppendWithMessages sends
			// that type to SystemMessagePanel before Create is reached.
			switch (chatMessage.MsgType)
			{
			case MetaChatType.GlobalChat:
				instance = new MessagePanelText();
				break;

			case MetaChatType.CartelChat:
				instance = new MessagePanelText();
				break;

			case MetaChatType.CartelJoinRequest:
				instance = new MessagePanelJoinRequest();
				break;

			case MetaChatType.CartelRequestCards:
				instance = new MessagePanelRequestCards();
				break;

			case MetaChatType.NewGlobal:
				instance = new MessagePanelNewText();
				break;

			case MetaChatType.NewCartel:
				instance = new MessagePanelNewText();
				break;

			default:
				instance = new MessagePanelText();
				break;
			}
			if (instance != null && instance.CreateI(parentObject, uiParent, insertIndex, chatMessage))
			{
				instance.Bind();
				instance.Populate();
			}
			else
			{
				instance = null;
			}
			return instance;
		}

		/// <summary>
		/// Common part of creation: records the message and whether it counts as a system message
		/// for background colour. It creates no UI object and returns true; each subclass calls it
		/// first and then instantiates its own prefab.
		/// </summary>
		public virtual bool CreateI(PageChatBase parentObject, UIStackPanel uiParent, int insertIndex, MetaChatMessage chatMessage)
		{
			this.metaID = chatMessage.InternalID;
			this.parentObject = parentObject;
			this.chatMessage = chatMessage;

			switch (chatMessage.MsgType)
			{
			case MetaChatType.Old1:
			case MetaChatType.CartelAutomatic:
			case MetaChatType.Old3:
			case MetaChatType.CartelJoinRequest:
			case MetaChatType.CartelRequestCards:
			case MetaChatType.NewGlobal:
			case MetaChatType.NewCartel:
				this.isSystemMessage = true;
				break;

			default:
				this.isSystemMessage = false;
				break;
			}

			return true;
		}

		public virtual void Bind()
		{
			uiSystemTextName = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Name");
			uiTextBlockType = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Type");
			uiImageLevelBar = Helper.FindInChildren<UIImage>(goPanel, "Image: LevelBar");
			uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Level");
			uiImageClan = Helper.FindInChildren<UIImage>(goPanel, "Image: Clan Image");
			uiSystemTextClanName = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Clan Name");
			uiSystemTextMessage = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Message");
			uiTextBlockTime = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Time");

			buttonMenu.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Menu"), OnClickMenu, XUIButton.StateType.AnimateBorderColours);
			buttonMenu.InstallEventHandlers();
		}

		/// <summary>
		/// The New* message types carry sender fields directly, while other types hold them
		/// encoded. So each Fetch method reads either the field or the Decode result; the same rule
		/// holds for XP, rank and profile id below.
		/// </summary>
		public string FetchName()
		{
			if (chatMessage.MsgType == MetaChatType.NewCartel || chatMessage.MsgType == MetaChatType.NewGlobal)
			{
				return chatMessage.Name;
			}
			else
			{
				return chatMessage.DecodeName();
			}
		}

		public int FetchXP()
		{
			if (chatMessage.MsgType == MetaChatType.NewCartel || chatMessage.MsgType == MetaChatType.NewGlobal)
			{
				return chatMessage.XP;
			}
			else
			{
				return chatMessage.DecodeXP();
			}
		}

		public MetaCartelRank FetchCartelRank()
		{
			if (chatMessage.MsgType == MetaChatType.NewCartel || chatMessage.MsgType == MetaChatType.NewGlobal)
			{
				return chatMessage.Rank;
			}
			else
			{
				return chatMessage.DecodeRank();
			}
		}

		public MetaID FetchProfileID()
		{
			if (chatMessage.MsgType == MetaChatType.NewCartel || chatMessage.MsgType == MetaChatType.NewGlobal)
			{
				return chatMessage.ProfileID;
			}
			else
			{
				return chatMessage.DecodeProfileID();
			}
		}

		/// <summary>
		/// Refreshes postTime from the message timestamp in local time, then fills in the sender
		/// details. Level and level progress both come from the XP value. The progress fill is
		/// clamped to 0..1, and the bar is tinted by the rank derived from the level. Clan fields
		/// are collapsed for every type listed; other types keep them as the prefab has them.
		/// </summary>
		public virtual void Populate()
		{
			postTime = chatMessage.TimeStamp.LocalTime();
			uiSystemTextName.Text = FetchName();

			int level = PlayerPromotionData.GetLevel(FetchXP());
			float progress = PlayerPromotionData.GetNormalisedLevelProgress(FetchXP());

			uiImageLevelBar.FillAmount = Mathf.Clamp01(progress);
			uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(MenuMode_Helpers.GetRank(level));
			uiTextBlockLevel.Text = "" + level;

			switch (chatMessage.MsgType)
			{
			case MetaChatType.CartelChat:
			case MetaChatType.CartelRequestCards:
			case MetaChatType.NewCartel:
				uiTextBlockType.Text = MenuMode_Helpers.GetCartelRankAsText(FetchCartelRank());
				uiImageClan.Visibility = UIElement.VisibilityType.Collapsed;
				uiSystemTextClanName.Visibility = UIElement.VisibilityType.Collapsed;
				break;

			case MetaChatType.GlobalChat:
			case MetaChatType.CartelJoinRequest:
			case MetaChatType.NewGlobal:
				uiTextBlockType.Text = string.Empty;
				uiImageClan.Visibility = UIElement.VisibilityType.Collapsed;
				uiSystemTextClanName.Visibility = UIElement.VisibilityType.Collapsed;
				break;
			}

			// The menu button is hidden when GetMenuOptions returns None, which is the case for
			// the player's own messages.
			bool hasMenu = (this.GetMenuOptions() != MenuOptions.None);

			buttonMenu.SetActive(hasMenu);
		}

		public override void CleanUp()
		{
			base.CleanUp();
		}

		/// <summary>
		/// Same age text as SystemMessagePanel.Update but with no cut-off for very old times. For
		/// example, 59 minutes 59 seconds still reads as 59 minutes.
		/// </summary>
		public override void Update()
		{
			base.Update();
			TimeSpan deltaTime = DateTime.Now - postTime;
			if (deltaTime.TotalDays >= 1.0)
			{
				int totalDays = Mathf.FloorToInt((float)deltaTime.TotalDays);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Days").Replace("<VALUE>", totalDays.ToString());
			}
			else if (deltaTime.TotalHours >= 1.0)
			{
				int totalHours = Mathf.FloorToInt((float)deltaTime.TotalHours);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Hours").Replace("<VALUE>", totalHours.ToString());
			}
			else if (deltaTime.TotalMinutes >= 1.0)
			{
				int totalMinutes = Mathf.FloorToInt((float)deltaTime.TotalMinutes);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Minutes").Replace("<VALUE>", totalMinutes.ToString());
			}
			else
			{
				int totalSeconds = Mathf.FloorToInt((float)deltaTime.TotalSeconds);
				uiTextBlockTime.Text = TextManager.Msg("CHAT_PostTime_Seconds").Replace("<VALUE>", totalSeconds.ToString());
			}
		}

		/// <summary>
		/// Replaces the message and repopulates only when the incoming message has this panel's id;
		/// ModifyMessages already matches by id before calling.
		/// </summary>
		public override void Modify(MetaChatMessage chatMessage)
		{
			base.Modify(chatMessage);
			if (this.metaID == chatMessage.InternalID)
			{
				this.chatMessage = chatMessage;
				Populate();
			}
		}

		/// <summary>
		/// Flags for the popup menu entries: GetMenuOptions combines them, and OnClickMenu turns
		/// each set bit into one entry.
		/// </summary>
		[FlagsAttribute]
		protected enum MenuOptions : int
		{
			None = 0,
			ViewProfile = 1 << 0,
			InviteToJoinCartel = 1 << 1,
			TestPVPSafehouse = 1 << 2,
		}

		protected void OnMenuProfile(UIControl uiControl)
		{
			MenuMode_ProfileExternal.ShowProfileForPlayer(FetchProfileID());
		}

		/// <summary>
		/// Invites the message's sender into the player's cartel. On success a plain information
		/// dialog is shown with no action or close handlers; on failure the server error handler
		/// runs.
		/// </summary>
		protected void OnMenuInviteToJoinCartel(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog(-1.0f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelInviteMember(FetchProfileID(), String.Empty,
				(bool errorOccurred) =>
				{
					if (!errorOccurred)
					{
						UIHelper.DismissServerWaitDialog();
						ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
						if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
						{
							dialog.SetActionHandler(null);
							dialog.SetCloseHandler(null);
							dialog.InvokeDialogForText(TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_Title"), TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_Prompt"), TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_ButtonText"));
						}
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
					}
				}
			);
		}

		protected void OnMenuTestPVPSafehouse(UIControl uiControl)
		{
			MenuMode_Helpers.TestPVPDefences(FetchProfileID(), 2);
		}

		/// <summary>
		/// Own messages get no options. For other senders, view profile is always offered. Invite
		/// is offered only on global chat and only when the player belongs to a cartel, and the PvP
		/// test only on cartel chat, card request and new cartel messages. Example: another
		/// player's global chat line, seen by a player without a cartel, gives ViewProfile only.
		/// </summary>
		protected MenuOptions GetMenuOptions()
		{
			MenuOptions menuOptions = MenuOptions.None;

			if (FetchProfileID() != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
			{
				menuOptions |= MenuOptions.ViewProfile;

				if (chatMessage.MsgType == MetaChatType.GlobalChat && MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
				{
					menuOptions |= MenuOptions.InviteToJoinCartel;
				}
				if (chatMessage.MsgType == MetaChatType.CartelChat || chatMessage.MsgType == MetaChatType.CartelRequestCards || chatMessage.MsgType == MetaChatType.NewCartel)
				{
					menuOptions |= MenuOptions.TestPVPSafehouse;
				}
			}

			return menuOptions;
		}

		/// <summary>
		/// Builds the popup from the current options in a fixed order: profile, invite, PvP test.
		/// It is anchored at the centre of the menu button and titled with the sender name shown on
		/// the panel. Nothing opens when the popup dialog cannot be found or given a camera.
		/// </summary>
		protected void OnClickMenu(UIControl uiControl)
		{
			ModalPopupMenuDialog dialog = ModalPopupMenuDialog.FindDialogObject("UIRoot:PopupMenu");
			if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
			{
				var menuList = new List<KeyValuePair<string, Action<UIControl>>>();

				MenuOptions menuOptions = GetMenuOptions();
				if ((menuOptions & MenuOptions.ViewProfile) != 0)
				{
					menuList.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CHAT_PopUpMenu_Profile"), OnMenuProfile));
				}
				if ((menuOptions & MenuOptions.InviteToJoinCartel) != 0)
				{
					menuList.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel"), OnMenuInviteToJoinCartel));
				}
				if ((menuOptions & MenuOptions.TestPVPSafehouse) != 0)
				{
					menuList.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CHAT_PopUpMenu_TestPVPSafehouse"), OnMenuTestPVPSafehouse));
				}

				Rect anchorRect = UIUtility.CalculateRenderRect(buttonMenu.GetUIButton());
				dialog.InvokeDialog(anchorRect.center, uiSystemTextName.Text, menuList, string.Empty);
			}
		}
	}

	/// <summary>
	/// Panel for a request to join the player's cartel, with accept and reject buttons. Either
	/// answer removes the panel from the page once the server replies, whether or not the reply is
	/// an error.
	/// </summary>
	private sealed class MessagePanelJoinRequest : MessagePanelBase
	{
		private XUIButton buttonAccept = new XUIButton();
		private XUIButton buttonReject = new XUIButton();

		public override bool CreateI(PageChatBase parentObject, UIStackPanel uiParent, int insertIndex, MetaChatMessage chatMessage)
		{
			if (!base.CreateI(parentObject, uiParent, insertIndex, chatMessage))
			{
				return false;
			}

			goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatJoinRequestItem, false);
			if (goPanel == null)
			{
				return false;
			}
			UIElement uiPanel = goPanel.GetComponent<UIElement>();
			uiParent.InsertChild(insertIndex, uiPanel);

			return true;
		}

		public override void Bind()
		{
			base.Bind();
			buttonAccept.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Accept"), OnClickAccept, XUIButton.StateType.AnimateBorderColours);
			buttonReject.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Reject"), OnClickReject, XUIButton.StateType.AnimateBorderColours);
			buttonAccept.InstallEventHandlers();
			buttonReject.InstallEventHandlers();
		}

		/// <summary>
		/// Update is called here so the post time is filled in at once instead of on the next
		/// frame.
		/// </summary>
		public override void Populate()
		{
			base.Populate();
			Update();
		}

		private void OnClickAccept(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog(-1.0f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestActionJoinCartelRequest(chatMessage.InternalID, true,
				(bool errorOccurred) =>
				{
					if (!errorOccurred)
					{
						UIHelper.DismissServerWaitDialog();
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
					}
					parentObject.RemoveMessage(chatMessage.InternalID);
				}
			);
		}

		/// <summary>
		/// Rejection analytics are recorded only when the server accepted the answer.
		/// </summary>
		private void OnClickReject(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog(-1.0f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestActionJoinCartelRequest(chatMessage.InternalID, false,
				(bool errorOccurred) =>
				{
					if (!errorOccurred)
					{
						MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerRejectsJoinCartelRequest(chatMessage.DecodeProfileID().ToString());
						UIHelper.DismissServerWaitDialog();
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
					}
					parentObject.RemoveMessage(chatMessage.InternalID);
				}
			);
		}
	}
	
	/// <summary>
	/// Panel for a cartel member's request for up to three cards. Other members click a requested
	/// card either to gift a copy they own or to buy one and then gift it; the requester sees the
	/// cards as previews only. When the request outlives chatLifetimeOfVisibleCardRequests hours,
	/// or every slot is filled, the panel counts down chatDelayBeforeDeletion seconds and removes
	/// itself from the page.
	/// </summary>
	private sealed class MessagePanelRequestCards : MessagePanelBase
	{
		/// <summary>
		/// True when the sender is this player; it turns off gifting and selects the own-request
		/// text.
		/// </summary>
		private bool isOwnRequest;
		private List<XUICard> uiCardList = new List<XUICard>();
		/// <summary>
		/// Copy of the requests taken at creation. Slots emptied later by fills are still drawn
		/// from here, greyed out.
		/// </summary>
		private List<string> originalRequestList = new List<string>();
		private PurchaseItem purchaseItem;
		/// <summary>
		/// Seconds left before the panel removes itself; a negative value means no countdown is
		/// running.
		/// </summary>
		private float delayBeforeDelete = -1.0f;
		/// <summary>
		/// purchaseIndex is the request slot chosen by the last card click; the buy and fill
		/// callbacks read it again when they run.
		/// </summary>
		private int purchaseIndex = -1;
		private string purchaseFriendlyID = string.Empty;
		/// <summary>
		/// Analytics values captured before the fill request, so PlayerGiftsCard can report them
		/// once it succeeds.
		/// </summary>
		private MetaID analyticsCardRequestID;
		private MetaID analyticsGiftedPlayerID;
		private string analyticsGiftedCardID;

		/// <summary>
		/// Refuses the message, so Create returns null, when the request is already older than the
		/// visible lifetime or every requested slot is empty. Only after both checks pass is a
		/// pooled panel taken and inserted.
		/// </summary>
		public override bool CreateI(PageChatBase parentObject, UIStackPanel uiParent, int insertIndex, MetaChatMessage chatMessage)
		{
			if (!base.CreateI(parentObject, uiParent, insertIndex, chatMessage))
			{
				return false;
			}

			// Age is measured against server time: a request made 30 hours ago is dropped when the
			// lifetime is 24 hours.
			var dtServer = this.chatMessage.TimeStamp.SpanFromServer();
			var tsServer = dtServer.TotalHours;
			if (tsServer > MetaConstsManager.metaConsts.chatLifetimeOfVisibleCardRequests)
			{
				return false;
			}

			string[] cardRequests = this.chatMessage.CardRequests();
			bool hasRequestedCards = false;
			foreach (string fid in cardRequests)
			{
				if (fid.Length > 0)
				{
					hasRequestedCards = true;
					break;
				}
			}

			if (! hasRequestedCards)
			{
				return false;
			}

			goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatRequestCardsItem, false);
			if (goPanel == null)
			{
				return false;
			}
			UIElement uiPanel = goPanel.GetComponent<UIElement>();
			uiParent.InsertChild(insertIndex, uiPanel);

			isOwnRequest = this.chatMessage.DecodeProfileID() == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
			originalRequestList = new List<string>(this.chatMessage.CardRequests());

			return true;
		}

		/// <summary>
		/// Binds one of the three card widgets. Bind calls it in slot order, so uiCardList index 0
		/// is Card 1.
		/// </summary>
		private void SetupCard(GameObject goCard)
		{
			XUICard uiCard = new XUICard();
			uiCard.Bind(Helper.FindInChildren(goCard, "UI Small Reward Card"), true);
			uiCardList.Add(uiCard);
		}

		public override void Bind()
		{
			base.Bind();
			SetupCard(Helper.FindInChildren(goPanel, "Grid: Card 1"));
			SetupCard(Helper.FindInChildren(goPanel, "Grid: Card 2"));
			SetupCard(Helper.FindInChildren(goPanel, "Grid: Card 3"));
		}

		public override void Populate()
		{
			base.Populate();
			uiSystemTextMessage.TextManagerMessage = isOwnRequest ? "CHAT_CartelRequestCards_OwnMessage" : "CHAT_CartelRequestCards_Message";
			PopulateCards(false);
		}

		/// <summary>
		/// The deletion countdown starts on the first frame the request is past its lifetime and
		/// then counts down with frame time. When it expires, the parent page removes and destroys
		/// this panel; that is why PageChatBase.Update iterates over a copy of its panel list.
		/// </summary>
		public override void Update()
		{
			base.Update();
			if (delayBeforeDelete < 0.0f)
			{
				if (chatMessage.TimeStamp.SpanFromServer().TotalHours > MetaConstsManager.metaConsts.chatLifetimeOfVisibleCardRequests)
				{
					delayBeforeDelete = MetaConstsManager.metaConsts.chatDelayBeforeDeletion;
				}
			}
			if (delayBeforeDelete >= 0.0f)
			{
				delayBeforeDelete -= Time.deltaTime;
				if (delayBeforeDelete < 0.0f)
				{
					parentObject.RemoveMessage(chatMessage.InternalID);
				}
			}
		}

		/// <summary>
		/// Lays the request slots onto the card widgets from left to right, skipping slots that
		/// were never filled. Open requests show white and clickable, or preview-only for the
		/// requester, with the request index in the button's UserData. Slots emptied by a fill show
		/// the original card in grey and cannot be clicked. Example: current [a, empty, c] with
		/// original [a, b, c] shows a white, b grey, c white with UserData 2.
		/// </summary>
		private void PopulateCards(bool showAllCardsAsComplete)
		{
			foreach (XUICard uiCard in uiCardList)
			{
				uiCard.SetVisibility(UIElement.VisibilityType.Collapsed);
			}

			string[] cardRequests = chatMessage.CardRequests();
			int cardIndex = 0;
			for (int requestIndex = 0; requestIndex < cardRequests.Length; requestIndex++)
			{
				if (cardIndex < uiCardList.Count)
				{
					string friendlyID = cardRequests[requestIndex];
					if (friendlyID.Length > 0 && !showAllCardsAsComplete)
					{
						XUICard uiCard = uiCardList[cardIndex];
						uiCard.Populate(friendlyID);
						uiCard.SetMiniCardColour(Color.white);
						uiCard.SetVisibility(UIElement.VisibilityType.Visible);
						if (isOwnRequest)
						{
							uiCard.EnabledPreviewOnClick();
						}
						else
						{
							uiCard.EnableClick(OnClickCard);
						}
						UIButton uiButton = uiCard.GetObject().GetComponent<UIButton>();
						// OnClickCard reads this index back, so it must be the request slot, not
						// the widget position.
						uiButton.UserData = requestIndex;
						
						cardIndex++;
					}
					else if (requestIndex < originalRequestList.Count)
					{
						if (originalRequestList[requestIndex].Length > 0)
						{
							XUICard uiCard = uiCardList[cardIndex];
							uiCard.Populate(originalRequestList[requestIndex]);
							uiCard.SetMiniCardColour(Color.grey);
							uiCard.SetVisibility(UIElement.VisibilityType.Visible);
							uiCard.DisableClick();
						
							cardIndex++;
						}
					}
				}
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
			foreach (XUICard uiCard in uiCardList)
			{
				uiCard.CleanUp();
			}
		}

		/// <summary>
		/// Ignored for the requester and while the deletion countdown runs. The friendly id is cut
		/// at the first ':' before lookups, so "cardX:2" becomes cardX. If the player holds the
		/// card, a confirm dialog sends RequestFillCardRequest. Otherwise the first purchase item
		/// for the card is offered, soft currency before gold, or a not-owned dialog shows when
		/// none can be bought.
		/// </summary>
		private void OnClickCard(UIControl uiControl)
		{
			if (isOwnRequest)
			{
				return;
			}
			if (delayBeforeDelete >= 0.0f)
			{
				return;
			}

			purchaseIndex = ((UIButton)uiControl).UserData;
			purchaseFriendlyID = chatMessage.CardRequests()[purchaseIndex];
			string[] sp = purchaseFriendlyID.Split(new char[] { ':' });
			purchaseFriendlyID = sp[0];
			int owned = MonoSingletonAuto<ProfileManager>.Instance.GetQuantityHeld(purchaseFriendlyID);
			if (owned > 0)
			{
				ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					analyticsCardRequestID = chatMessage.InternalID;
					analyticsGiftedPlayerID = chatMessage.DecodeProfileID();
					// The analytics card id keeps the full request string, including anything
					// after the colon.
					analyticsGiftedCardID = chatMessage.CardRequests()[purchaseIndex];

					string bodyText = TextManager.Msg("CHAT_CartelRequestCards_ConfirmGift_PromptV2");
					bodyText = bodyText.Replace("<PLAYERNAME>", chatMessage.DecodeName());
					bodyText = bodyText.Replace("<OWNED>", owned.ToString());

					dialog.SetActionHandler(delegate(UIControl x)
						{
							UIHelper.ShowServerWaitDialog(-1.0f);
							MonoSingletonAuto<ProfileManager>.Instance.RequestFillCardRequest(chatMessage.InternalID, purchaseIndex, OnServerResponseFillCardRequest);
						}
					);
					dialog.SetCloseHandler(null);
					dialog.InvokeDialogForText(TextManager.Msg("CHAT_CartelRequestCards_ConfirmGift_Title"), bodyText, TextManager.Msg("CHAT_CartelRequestCards_ConfirmGift_ButtonText"), purchaseFriendlyID);
				}
			}
			else
			{
				ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
				if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
				{
					dialog.SetActionHandler(null);
					dialog.SetCloseHandler(null);
					purchaseItem = null;
					List<PurchaseItem> purchaseItems = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(purchaseFriendlyID);
					if (purchaseItems != null && purchaseItems.Count > 0)
					{
						purchaseItem = purchaseItems[0];
						if (purchaseItem.CanBuyWithCash)
						{
							dialog.SetActionHandler(OnClickBuyCardWithCash);
							dialog.InvokeDialogForSoftCurrency(TextManager.Msg("CHAT_CartelRequestCards_BuyNotOwned_Title"), TextManager.Msg("CHAT_CartelRequestCards_BuyNotOwned_Prompt"), purchaseItem.CashCost, purchaseFriendlyID);
						}
						else if (purchaseItem.CanBuyWithGold)
						{
							dialog.SetActionHandler(OnClickBuyCardWithGold);
							dialog.InvokeDialogForHardCurrency(TextManager.Msg("CHAT_CartelRequestCards_BuyNotOwned_Title"), TextManager.Msg("CHAT_CartelRequestCards_BuyNotOwned_Prompt"), purchaseItem.GoldCost, purchaseFriendlyID);
						}
						else
						{
							dialog.InvokeDialogForText(TextManager.Msg("CHAT_CartelRequestCards_NotOwned_Title"), TextManager.Msg("CHAT_CartelRequestCards_NotOwned_Prompt"), TextManager.Msg("CHAT_CartelRequestCards_NotOwned_ButtonText"));
						}
					}
					else
					{
						dialog.InvokeDialogForText(TextManager.Msg("CHAT_CartelRequestCards_NotOwned_Title"), TextManager.Msg("CHAT_CartelRequestCards_NotOwned_Prompt"), TextManager.Msg("CHAT_CartelRequestCards_NotOwned_ButtonText"));
					}
				}
			}
		}

		/// <summary>
		/// Shared result of filling a request, reached both from the gift confirmation and from a
		/// completed purchase. On success the slot is blanked in the local message, and the panel
		/// is repopulated while slots remain. When none remain, or the message has no valid server
		/// id, every card is greyed and the deletion countdown starts.
		/// </summary>
		private void OnServerResponseFillCardRequest(bool errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			ModalTopStripDialog.ResumeUpdate();
			if (!errorOccurred)
			{
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerGiftsCard(analyticsCardRequestID.ToString(), analyticsGiftedPlayerID.ToString(), analyticsGiftedCardID);

				// Strs[purchaseIndex + 5] is the string blanked for the filled slot; slot 1, for
				// example, blanks Strs[6]. The length check skips the write when the array is
				// shorter.
				if (chatMessage.Strs.Length > purchaseIndex + 5)
				{
					chatMessage.Strs[purchaseIndex + 5] = string.Empty;
				}
				if (chatMessage.InternalID.Valid())
				{
					// messages from server and the locally echoed
					bool anyRequestedCards = false;
					foreach (string fid in chatMessage.CardRequests())
					{
						if (fid.Length > 0)
						{
							anyRequestedCards = true;
							break;
						}
					}
					if (anyRequestedCards)
					{
						Populate();
					}
					else
					{
						PopulateCards(true);
						delayBeforeDelete = MetaConstsManager.metaConsts.chatDelayBeforeDeletion;
					}
				}
				else
				{
					// new i.e. user locally generated from the "cartel" tab, have it fade
					PopulateCards(true);
					delayBeforeDelete = MetaConstsManager.metaConsts.chatDelayBeforeDeletion;
				}
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		}

		/// <summary>
		/// Reports the purchase attempt with the cached cash and gold costs. The server error text
		/// is added only for rejections.
		/// </summary>
		private void AttemptBuyCardAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes errorCode, PurchaseItem pItem)
		{
			string errorText = (errorCode == AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected) ? MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() : string.Empty;
			string pID = (pItem != null && pItem.id != null) ? pItem.id : string.Empty;
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerPurchasesItem(errorCode, errorText, "Card_For_Cartel_Player", pID, 1, MenuMode_Helpers.cachedPurchaseCost_CashSpent, MenuMode_Helpers.cachedPurchaseCost_GoldSpent, 0, false);
		}

		/// <summary>
		/// Callback from the cash or gold purchase helper. Unless cancelled, the item is bought
		/// first. On success the analytics fields are captured and the same fill request as a gift
		/// is sent, and OnServerResponseFillCardRequest then resumes the top strip.
		/// </summary>
		private void AttemptBuyCardDelegate(bool purchaseCancelled)
		{
			if (! purchaseCancelled)
			{
				UIHelper.ShowServerWaitDialog(-1.0f);
				MonoSingletonAuto<AnalyticsDataManager>.Instance.PrepareForEvents();

				MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(purchaseItem.id,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							analyticsCardRequestID = chatMessage.InternalID;
							analyticsGiftedPlayerID = chatMessage.DecodeProfileID();
							analyticsGiftedCardID = chatMessage.CardRequests()[purchaseIndex];

							AttemptBuyCardAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Ok, purchaseItem);

							MonoSingletonAuto<ProfileManager>.Instance.RequestFillCardRequest(chatMessage.InternalID, purchaseIndex, OnServerResponseFillCardRequest);
						}
						else
						{
							AttemptBuyCardAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Rejected, purchaseItem);
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}
			else
			{
				AttemptBuyCardAnalytics(AnalyticsDataManager.ItemPurchaseErrorCodes.Cancelled, purchaseItem);
				ModalTopStripDialog.ResumeUpdate();
			}
		}

		/// <summary>
		/// Top strip updates are suspended for the cash purchase and resumed on cancel or when the
		/// fill request returns.
		/// </summary>
		private void OnClickBuyCardWithCash(UIControl uiControl)
		{
			ModalTopStripDialog.SuspendUpdate();
			MenuMode_Helpers.AttemptPurchaseWithCash(purchaseItem.CashCost, AttemptBuyCardDelegate);
		}

		private void OnClickBuyCardWithGold(UIControl uiControl)
		{
			MenuMode_Helpers.AttemptPurchaseWithGold(purchaseItem.GoldCost, AttemptBuyCardDelegate);
		}
	}

	/// <summary>
	/// Plain chat line whose message text is shown unchanged.
	/// </summary>
	private sealed class MessagePanelText : MessagePanelBase
	{
		public override bool CreateI(PageChatBase parentObject, UIStackPanel uiParent, int insertIndex, MetaChatMessage chatMessage)
		{
			if (!base.CreateI(parentObject, uiParent, insertIndex, chatMessage))
			{
				return false;
			}

			goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatMessageItem, false);
			if (goPanel == null)
			{
				return false;
			}
			UIElement uiPanel = goPanel.GetComponent<UIElement>();
			uiParent.InsertChild(insertIndex, uiPanel);

			return true;
		}

		public override void Bind()
		{
			base.Bind();
		}

		public override void Populate()
		{
			base.Populate();
			uiSystemTextMessage.Text = chatMessage.Text();
			// Update fills in the post time straight away.
			this.Update();
		}
	}

	/// <summary>
	/// Chat panel for NewGlobal and NewCartel messages whose first string is a text key. Tokens in
	/// the localised text are expanded with base 1, so markers refer to Strs[1] onward. The
	/// expansion decides the prefab: the action button prefab for a known &lt;Button:X&gt; value,
	/// the card prefab for &lt;CardFID:N&gt;, and otherwise the plain message prefab.
	/// </summary>
	private sealed class MessagePanelNewText : MessagePanelBase
	{
		private string messageText = string.Empty;
		private Color messageColour = messageColourFallback;
		private string cardFID = string.Empty;
		private string missionUID = string.Empty;
		private int missionStage = 0;
		private enum ButtonType
		{
			Unknown,
			PlayMission,
		}
		private ButtonType buttonType = ButtonType.Unknown;

		private List<XUICard> uiCardList = new List<XUICard>();
		
		private XUIButton buttonAction = new XUIButton();

		public override bool CreateI(PageChatBase parentObject, UIStackPanel uiParent, int insertIndex, MetaChatMessage chatMessage)
		{
			if (!base.CreateI(parentObject, uiParent, insertIndex, chatMessage))
			{
				return false;
			}

			messageText = TextManager.Msg(this.chatMessage.Strs[0]);
			string extra;
			messageText = MenuMode_Chat.ExpandTokens(messageText, 1, this.chatMessage.Strs, ref messageColour, out cardFID, out missionUID, out missionStage, out extra);

			buttonType = ButtonType.Unknown;
			// Only the exact value PlayMission is recognised. Any other button text leaves the
			// type Unknown, and the button prefab is not used.
			if (extra == "PlayMission") { buttonType = ButtonType.PlayMission; }

			if (buttonType != ButtonType.Unknown)
			{
				goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatMessageButtonItem, false);
			}
			else if (cardFID.Length > 0)
			{
				goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatRequestCardsItem, false);
			}
			else
			{
				goPanel = (GameObject)SceneManager.ObjectPools.Instantiate(MenuController.Instance.uiPrefabs.prefabChatMessageItem, false);
			}
			if (goPanel == null)
			{
				return false;
			}
			UIElement uiPanel = goPanel.GetComponent<UIElement>();
			uiParent.InsertChild(insertIndex, uiPanel);

			return true;
		}

		/// <summary>
		/// Controls are looked up by name and bound only when present, since the prefab chosen in
		/// CreateI may lack the button or the card grids.
		/// </summary>
		public override void Bind()
		{
			base.Bind();

			// button
			{
				UIButton uiButton = Helper.FindInChildren<UIButton>(goPanel, "Button: Action");
				if (uiButton != null)
				{
					buttonAction.Bind(uiButton, OnClickAction, XUIButton.StateType.AnimateBorderColours);
					buttonAction.InstallEventHandlers();

					switch (buttonType)
					{
					case ButtonType.PlayMission:
						{
							// The button state is set once at bind time from mission availability,
							// and OnPlayMission checks again on click.
							MissionData missionData = MonoSingletonAuto<MissionManager>.Instance.Mission(missionUID);
							bool available = missionData != null && missionData.IsAvailable();
							if (available)
							{
								buttonAction.SetText(TextManager.Msg("CHAT_CartelMissionHelpRequest_PlayNow"));
								buttonAction.EnableButton();
							}
							else
							{
								buttonAction.SetText(TextManager.Msg("CHAT_CartelMissionHelpRequest_Finished"));
								buttonAction.DisableButton();
							}
						}
						break;
					}
				}
			}

			// small cards
			{
				for (int i = 0; i < 3; ++i)
				{
					GameObject goCard = Helper.FindInChildren(goPanel, string.Format("Grid: Card {0}", (i + 1)));
					if (goCard != null)
					{
						GameObject goUICard = Helper.FindInChildren(goCard, "UI Small Reward Card");
						if (goUICard != null)
						{
							XUICard uiCard = new XUICard();
							uiCard.Bind(goUICard, true);
							uiCardList.Add(uiCard);
						}
					}
				}
			}
		}

		public override void Populate()
		{
			base.Populate();
			uiSystemTextMessage.Text = messageText;
			uiSystemTextMessage.FontColour = messageColour;

			// Only the first card widget is used; the others are collapsed.
			if (cardFID.Length > 0)
			{
				foreach (XUICard uiCard in uiCardList)
				{
					uiCard.SetVisibility(UIElement.VisibilityType.Collapsed);
				}
				XUICard uiCard0 = uiCardList[0];
				uiCard0.Populate(cardFID);
				uiCard0.SetMiniCardColour(Color.white);
				uiCard0.SetVisibility(UIElement.VisibilityType.Visible);
				uiCard0.EnabledPreviewOnClick();
			}

			this.Update();
		}

		public override void CleanUp()
		{
			base.CleanUp();
			foreach (XUICard uiCard in uiCardList)
			{
				uiCard.CleanUp();
			}
		}

		private void OnClickAction(UIControl uiControl)
		{
			switch (buttonType)
			{
			case ButtonType.PlayMission:
				OnPlayMission();
				break;
			}
		}

		/// <summary>
		/// Loads the mission's stages behind a wait dialog, then opens the jobs mode on that
		/// mission. The tab matches missionStage: 0 to 3 map to Easy through Extreme, and any other
		/// value to Easy. If the mission is no longer available, the button becomes a disabled
		/// finished label instead.
		/// </summary>
		private void OnPlayMission()
		{
			MissionData missionData = MonoSingletonAuto<MissionManager>.Instance.Mission(missionUID);
			bool availabe = missionData  != null && missionData.IsAvailable();
			if (availabe)
			{
			    UIHelper.ShowServerWaitDialog(0.0f);
			    missionData.EnumerateStages(
			        (bool error) => 
					{ 
						UIHelper.DismissServerWaitDialog();
						if (!error)
						{
							MenuMode_Jobs missionsMode = MenuController.Instance.RawLogicMode(MenuController.MenuModes.jobs) as MenuMode_Jobs;
						    missionsMode.SetMissionData(missionData);
						    MenuMode_Jobs.ActiveTab tab = MenuMode_Jobs.ActiveTab.MissionEasy;
						    switch (missionStage)
						    {
						    case 0: tab = MenuMode_Jobs.ActiveTab.MissionEasy; break;
						    case 1: tab = MenuMode_Jobs.ActiveTab.MissionMedium; break;
						    case 2: tab = MenuMode_Jobs.ActiveTab.MissionHard; break;
						    case 3: tab = MenuMode_Jobs.ActiveTab.MissionExtreme; break;
						    default: tab = MenuMode_Jobs.ActiveTab.MissionEasy; break;
						    }
						    missionsMode.SetActiveTab(missionUID, tab);
							MissionManager.ActiveUIMissionData = missionData;
						    MenuController.TransitionToMode(MenuController.MenuModes.jobs);
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					} 
				);
			}
			else
			{
				buttonAction.SetText(TextManager.Msg("CHAT_CartelMissionHelpRequest_Finished"));
				buttonAction.DisableButton();
			}
		}
	}


	#endregion UI prefabs panels

	#region UI pages

	/// <summary>
	/// Base for the three tab pages. Bind stores the owning mode and the page root, which SetActive
	/// toggles; the other hooks do nothing here.
	/// </summary>
	private class PageBase
	{
		protected MenuMode_Chat parentObject;
		protected GameObject goParent;

		public virtual void Bind(MenuMode_Chat parentObject, GameObject goParent)
		{
			this.parentObject = parentObject;
			this.goParent = goParent;
		}

		public virtual void Populate()
		{
		}

		public virtual void SetActive(bool active)
		{
			this.goParent.SetActive(active);
		}

		public virtual void OnLoseFocus()
		{
		}

		public virtual void Update()
		{
		}
		
		public virtual void CleanUp()
		{
		}

		public virtual void Shutdown()
		{
		}
	}

	/// <summary>
	/// Scrolling message list with an input line, shared by the global and cartel pages.
	/// messagePanels and the stack panel's children are kept in the same order, sorted by post time
	/// with the oldest first, so an index into one is valid in the other. displayedMessageIDs keeps
	/// a server message from being shown twice.
	/// </summary>
	private class PageChatBase : PageBase
	{
		protected UIScrollViewer uiScrollViewer;
		protected UIStackPanel uiStackPanel;
		/// <summary>
		/// forceScrollToBottomOnNewContent is set after the player posts, so the next append
		/// scrolls to the end. ignoreScrollToBottomOnHeightChange suppresses the jump once when the
		/// player has scrolled up to read. doScrollToBottom requests a jump on the next Update.
		/// </summary>
		protected bool forceScrollToBottomOnNewContent;
		protected bool ignoreScrollToBottomOnHeightChange;
		protected bool doScrollToBottom;
		/// <summary>
		/// Stack panel height seen in the previous Update; a change means content was added,
		/// removed or laid out again.
		/// </summary>
		protected float lastGoodStackPanelHeight;
		protected UISystemText uiSystemTextMessage;

		protected List<PanelBase> messagePanels = new List<PanelBase>();
		protected HashSet<MetaID> displayedMessageIDs = new HashSet<MetaID>();
		protected XUIButton buttonEnterMessage = new XUIButton();
		protected XUIButton buttonPost = new XUIButton();

		protected Color textColourDefault = new Color32(96, 96, 96, 255);
		protected Color textColourInMessage = new Color32(255, 255, 255, 255);


		public override void Bind(MenuMode_Chat parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);
			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(this.goParent, "ScrollViewer");
			uiStackPanel = Helper.FindInChildren<UIStackPanel>(this.goParent, "StackPanel: Messages");
			buttonEnterMessage.Bind(Helper.FindInChildren<UIButton>(this.goParent, "Button: Enter Message"), OnClickEnterMessage, XUIButton.StateType.AnimateBorderColours);
			buttonEnterMessage.InstallEventHandlers();
			uiSystemTextMessage = Helper.FindInChildren<UISystemText>(this.goParent, "SystemText: Message Text");
			buttonPost.Bind(Helper.FindInChildren<UIButton>(this.goParent, "Button: Post"), OnClickPost, XUIButton.StateType.AnimateBorderColours);
			buttonPost.InstallEventHandlers();
		}

		/// <summary>
		/// Resets the input line to its grey prompt and asks for a scroll to the bottom on the next
		/// Update.
		/// </summary>
		public override void Populate()
		{
			base.Populate();
			uiSystemTextMessage.Text = TextManager.Msg("CHAT_EnterTextPrompt");
			uiSystemTextMessage.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
			uiSystemTextMessage.FontColour = textColourDefault;
			doScrollToBottom = true;
		}

		/// <summary>
		/// Per-frame page work. It hides the stack panel while it has no height and updates each
		/// panel's time text. It scrolls to the bottom when asked, or when the content height
		/// changed, unless the last append found the player scrolled away from the end.
		/// </summary>
		public override void Update()
		{
			base.Update();
			uiStackPanel.Visibility = (uiStackPanel.FinalRect.height > 0.0f ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);

			// A copy is iterated because a panel's Update can remove itself through RemoveMessage,
			// which would change the list mid-loop.
			foreach (PanelBase message in new List<PanelBase>(messagePanels))
			{
				message.Update();
			}

			bool attemptScrollToBottom = doScrollToBottom;
			doScrollToBottom = false;

			float stackPanelHeight = uiStackPanel.RenderSize.height;
			if (lastGoodStackPanelHeight != stackPanelHeight)
			{
				if (!ignoreScrollToBottomOnHeightChange)
				{
					attemptScrollToBottom = true;
				}
				ignoreScrollToBottomOnHeightChange = false;
				lastGoodStackPanelHeight = stackPanelHeight;
			}

			if (attemptScrollToBottom)
			{
				// Scrolling to the bottom sets y to minus the height difference: a stack 1000 high
				// in a 600 high viewer gives y = -400. Content shorter than the viewer gives a
				// positive y.
				float delta = stackPanelHeight - uiScrollViewer.RenderSize.height;
				uiScrollViewer.ScrollPosition = new Vector2(0.0f, -delta);
				uiScrollViewer.SetFocusPosition(new Vector3(0.0f, -delta, 0.0f));
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
		}

		public override void Shutdown()
		{
			base.Shutdown();
			RemoveAllMessages();
		}

		/// <summary>
		/// Removes one panel by message id from the panel list, the id set and the stack panel,
		/// then returns its object to the pool.
		/// </summary>
		public virtual void RemoveMessage(MetaID internalID)
		{
			displayedMessageIDs.Remove(internalID);
			PanelBase panel = messagePanels.Find(x => { return x.metaID == internalID; });
			panel.CleanUp();
			messagePanels.Remove(panel);
			UIElement uiElement = panel.goPanel.GetComponent<UIElement>();
			uiStackPanel.RemoveChild(uiElement);
			// NOTE: *** from here on don't touch "panel" or "uiElement" ***
			SceneManager.ObjectPools.Destroy(panel.goPanel);
		}

		/// <summary>
		/// Empties the page. Panels are cleaned, then every child object under the stack panel is
		/// removed and destroyed, including any not tracked in messagePanels.
		/// </summary>
		protected void RemoveAllMessages()
		{
			displayedMessageIDs.Clear();
			foreach (PanelBase panel in messagePanels)
			{
				panel.CleanUp();
			}
			messagePanels.Clear();
			if (uiStackPanel != null)
			{
				List<GameObject> childList = Helper.FetchChildList(uiStackPanel.transform);
				foreach (GameObject goChild in childList)
				{
					UIElement uiChild = goChild.GetComponent<UIElement>();
					uiStackPanel.RemoveChild(uiChild);
					SceneManager.ObjectPools.Destroy(goChild);
				}
			}
		}

		/// <summary>
		/// Full refresh: clears everything, then appends as if the list were new.
		/// </summary>
		public bool PopulateWithMessages(List<MetaChatMessage> messages, bool isCartelChat, int maxMessageCount)
		{
			RemoveAllMessages();
			return AppendWithMessages(messages, isCartelChat, maxMessageCount);
		}

		/// <summary>
		/// Deletes panels for the given messages by id, relying on messagePanels and the stack
		/// panel's children sharing indices. Returns true when at least one panel was removed.
		/// </summary>
		public virtual bool RemoveMessages(List<MetaChatMessage> messages)
		{
			bool appended = false;
			if (messages != null && messages.Count > 0)
			{
				foreach (MetaChatMessage message in messages)
				{
					MetaChatMessage chatMessage = message;
					displayedMessageIDs.Remove(chatMessage.InternalID);
					int foundAtListIndex = messagePanels.FindIndex(x => { return x.metaID == chatMessage.InternalID; });
					if (foundAtListIndex >= 0)
					{
						messagePanels[foundAtListIndex].CleanUp();
						messagePanels.RemoveAt(foundAtListIndex);
						UIElement uiChild = uiStackPanel.Children[foundAtListIndex];
						uiStackPanel.RemoveChild(uiChild);
						SceneManager.ObjectPools.Destroy(uiChild.gameObject);

						appended = true;
					}
				}
			}

			return appended;
		}

		/// <summary>
		/// Hands each changed message to the panel with the same id and returns true when any panel
		/// matched. Messages with no panel are ignored.
		/// </summary>
		public virtual bool ModifyMessages(List<MetaChatMessage> messages)
		{
			bool appended = false;

			if (messages != null && messages.Count > 0)
			{
				foreach (MetaChatMessage message in messages)
				{
					MetaChatMessage chatMessage = message;
					int foundAtListIndex = messagePanels.FindIndex(x => { return x.metaID == chatMessage.InternalID; });
					if (foundAtListIndex >= 0)
					{
						messagePanels[foundAtListIndex].Modify(chatMessage);
						appended = true;
					}
				}
			}

			return appended;
		}

		/// <summary>
		/// Adds panels for messages that pass GetIsValidMessage and are not already shown; messages
		/// without a valid id skip the duplicate check. Each message goes after every panel with an
		/// equal or earlier post time, so arrival order breaks ties. Cartel automatic messages
		/// become SystemMessagePanels with expanded parameters, and other types go through
		/// MessagePanelBase.Create. For cartel chat, each added message also advances the cartel
		/// manager's sync time.
		/// </summary>
		public virtual bool AppendWithMessages(List<MetaChatMessage> messages, bool isCartelChat, int maxMessageCount)
		{
			bool appended = false;

			if (messages != null && messages.Count > 0)
			{
				foreach (MetaChatMessage message in messages)
				{
					if (!MenuMode_Chat.GetIsValidMessage(message))
					{
						continue;
					}
					if (message.InternalID.Valid() && displayedMessageIDs.Contains(message.InternalID))
					{
						continue;
					}

					// Before each insertion, once the page holds more than maxMessageCount panels,
					// the oldest (index 0) is dropped, so the page settles at maxMessageCount + 1
					// panels. Its id is removed from the set as well, so that message can be shown
					// again if it is delivered again.
					if (messagePanels.Count > maxMessageCount)
					{
						displayedMessageIDs.Remove(messagePanels[0].metaID);
						messagePanels[0].CleanUp();
						messagePanels.RemoveAt(0);
						UIElement uiChild = uiStackPanel.Children[0];
						uiStackPanel.RemoveChild(uiChild);
						SceneManager.ObjectPools.Destroy(uiChild.gameObject);
					}
					// Linear search for the first panel posted strictly later: times [10, 20, 20,
					// 30] and a new 20 give index 3.
					int sortedInsertIndex = 0;
					for (sortedInsertIndex = 0; sortedInsertIndex < messagePanels.Count; sortedInsertIndex++)
					{
						PanelBase messagePanel = messagePanels[sortedInsertIndex];
						if (messagePanel.postTime > message.TimeStamp.LocalTime())
						{
							break;
						}
					}
					displayedMessageIDs.Add(message.InternalID);
					// For automatic cartel text, Text() is a TextManager key whose <param1>,
					// <param2> and later markers take Parameters() in order. When the text also
					// contains <rank>, the last parameter is read as XP and replaced with the rank
					// name for that XP's level. A last parameter that is not a number counts as 0.
					if (message.MsgType == MetaChatType.CartelAutomatic)
					{
						string originalText = message.Text();
						string chatMessageText = TextManager.Msg(originalText);
						string[] parameters = message.Parameters();
						for (int i = 0; i < parameters.Length; i++)
						{
							// Parameters are numbered from 1, so parameters[0] replaces <param1>.
							string parameterReplacePattern = String.Format("<param{0}>", i + 1);
							chatMessageText = chatMessageText.Replace(parameterReplacePattern, parameters[i]);
						}
						if (parameters.Length > 0 && chatMessageText.Contains("<rank>"))
						{
							string lastParam = parameters[parameters.Length - 1];
							int xp;
							try
							{
								xp = System.Convert.ToInt32(lastParam);
							}
							catch
							{
								xp = 0;
							}
							int level = PlayerPromotionData.GetLevel(xp);
							int rank = MenuMode_Helpers.GetRank(level);
							chatMessageText = chatMessageText.Replace("<rank>", MenuMode_Helpers.GetRankName(rank));
						}

						// Colour and title come from looking up the untranslated key in
						// server-supplied lists. The colour is checked against the positive list,
						// then the negative list, else the fallback is used. A key in the no-title
						// list gets an empty title, and one in the use-param1 list takes the first
						// parameter as its title.
						Color titleColour;
						if (MetaConstsManager.metaConsts.chatAutoPositive != null && Array.Exists<string>(MetaConstsManager.metaConsts.chatAutoPositive, x => { return x == originalText; }))
						{
							titleColour = SystemMessagePanel.messageColourPositive;
						}
						else if (MetaConstsManager.metaConsts.chatAutoNegative != null && Array.Exists<string>(MetaConstsManager.metaConsts.chatAutoNegative, x => { return x == originalText; }))
						{
							titleColour = SystemMessagePanel.messageColourNegative;
						}
						else
						{
							titleColour = PanelBase.messageColourFallback;
						}

						string titleText = string.Empty;
						if (MetaConstsManager.metaConsts.chatAutoHasNoTitle != null && Array.Exists<string>(MetaConstsManager.metaConsts.chatAutoHasNoTitle, x => { return x == originalText; }))
						{
							// noop
						}
						else if (MetaConstsManager.metaConsts.chatAutoUseParam1AsTitle != null && Array.Exists<string>(MetaConstsManager.metaConsts.chatAutoUseParam1AsTitle, x => { return x == originalText; }))
						{
							titleText = parameters[0];
						}

						// The same index is used for the stack panel and for messagePanels, so the
						// two stay aligned.
						SystemMessagePanel uiPanel = SystemMessagePanel.Create(this, uiStackPanel, sortedInsertIndex, titleText, chatMessageText, titleColour, message.TimeStamp.LocalTime());
						if (uiPanel != null)
						{
							uiPanel.SetBackgroundColour(GetMessageBackgroundColour(uiPanel.isSystemMessage));
							messagePanels.Insert(sortedInsertIndex, uiPanel);
						}
					}
					else
					{
						MessagePanelBase uiPanel = MessagePanelBase.Create(this, uiStackPanel, sortedInsertIndex, message);
						if (uiPanel != null)
						{
							uiPanel.SetBackgroundColour(GetMessageBackgroundColour(uiPanel.isSystemMessage));
							messagePanels.Insert(sortedInsertIndex, uiPanel);
						}
					}

					if (isCartelChat)
					{
						MonoSingletonAuto<ChatCartelManager>.Instance.Sync(message.TimeStamp);
					}
					appended = true;
				} // for each

				// Decides whether the next height change may scroll. delta is how far the view can
				// scroll, minus a 96-unit slack. Example: a stack of 1000 in a viewer of 600 gives
				// delta 304. A scroll y of -200 (200 < 304) means the player has scrolled up, so
				// the jump is suppressed, while -350 lets it happen.
				if (appended)
				{
					float delta = uiStackPanel.FinalRect.height - uiScrollViewer.FinalRect.height;
					delta -= 96.0f; // this should be the minimum of the stack panel
					ignoreScrollToBottomOnHeightChange = (-uiScrollViewer.ScrollPosition.y < delta);

					// A post by this player overrides that and scrolls to the end.
					if (forceScrollToBottomOnNewContent)
					{
						forceScrollToBottomOnNewContent = false;
						doScrollToBottom = true;
					}
				}
			} // if any messages 

			return appended;
		}

		/// <summary>
		/// Opens the on-screen keyboard for a new message unless one is already open. Live text is
		/// mirrored into the input line, and finalising posts the text. Reject and paste both post
		/// an empty string, which only restores the prompt. Length limits come from server
		/// constants.
		/// </summary>
		protected void OnClickEnterMessage(UIControl uiControl)
		{
			if (MonoSingletonAuto<OSKHelper>.Instance.GetIsActive())
			{
				return;
			}
			uiSystemTextMessage.Text = string.Empty;
			uiSystemTextMessage.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
			uiSystemTextMessage.FontColour = textColourInMessage;
			OSKHelper.OSKDelegate OnDisplayText = delegate(string displayText)
				{
					OnOSKDisplayText(displayText);
				};
			OSKHelper.OSKDelegate OnFinalise = delegate(string finalText)
				{
					OnOSKFinalise(finalText);
				};
			OSKHelper.OSKDelegate OnReject = delegate(string finalText)
				{
					OnOSKReject(finalText);
				};
			OSKHelper.OSKDelegate OnPaste = delegate(string finalText)
				{
					OnOSKReject(finalText);
				};
			MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(string.Empty, false, false, MetaConstsManager.metaConsts.chatMaxMessageLength, MetaConstsManager.metaConsts.languageTextEntryMaxWordLength, OnDisplayText, OnFinalise, OnReject, OnPaste);
		}

		/// <summary>
		/// Right-aligns the input text once it is wider than its container; shorter text stays
		/// left-aligned.
		/// </summary>
		protected void OnOSKDisplayText(string displayText)
		{
			uiSystemTextMessage.Text = displayText;
			if (uiSystemTextMessage.RenderSize.width > uiSystemTextMessage.Parent.FinalRect.width)
			{
				uiSystemTextMessage.HorizontalAlignment = UIElement.HorizontalAlignmentType.Right;
			}
			else
			{
				uiSystemTextMessage.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
			}
		}

		protected void OnOSKFinalise(string finalText)
		{
			PostMessage(finalText);
		}

		protected void OnOSKReject(string finalText)
		{
			PostMessage(string.Empty);
		}

		/// <summary>
		/// Post button: finishes an open keyboard and posts its text, or opens the keyboard when
		/// none is active.
		/// </summary>
		protected void OnClickPost(UIControl uiControl)
		{
			if (MonoSingletonAuto<OSKHelper>.Instance.GetIsActive())
			{
				MonoSingletonAuto<OSKHelper>.Instance.Finish(true);
			}
			else
			{
				OnClickEnterMessage(null);
			}
		}

		/// <summary>
		/// Empty text sends nothing, and in both cases the input line goes back to the prompt.
		/// Sending a message resets the inactivity timeout.
		/// </summary>
		protected void PostMessage(string messageText)
		{
			if (messageText.Length > 0)
			{
				GameFlowController.ResetInactivityTimeOut();
				AddMessage(messageText);
			}
			uiSystemTextMessage.Text = TextManager.Msg("CHAT_EnterTextPrompt");
			uiSystemTextMessage.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
			uiSystemTextMessage.FontColour = textColourDefault;
		}

		/// <summary>
		/// Sends a typed message; the global and cartel pages override it with their own server
		/// call.
		/// </summary>
		public virtual void AddMessage(string messageText)
		{
		}

		/// <summary>
		/// Background colour from server constants, whose first three entries are read as red,
		/// green and blue bytes: [40, 40, 60] gives (40, 40, 60, 255). A list with fewer than three
		/// entries falls back to (24, 24, 24).
		/// </summary>
		public virtual Color GetMessageBackgroundColour(bool isSystemMessage)
		{
			if (isSystemMessage)
			{
				if (MetaConstsManager.metaConsts.chatMessageColourSystem.Length >= 3)
				{
					return new Color32((byte)MetaConstsManager.metaConsts.chatMessageColourSystem[0], (byte)MetaConstsManager.metaConsts.chatMessageColourSystem[1], (byte)MetaConstsManager.metaConsts.chatMessageColourSystem[2], 255);
				}
			}
			else
			{
				if (MetaConstsManager.metaConsts.chatMessageColourUser.Length >= 3)
				{
					return new Color32((byte)MetaConstsManager.metaConsts.chatMessageColourUser[0], (byte)MetaConstsManager.metaConsts.chatMessageColourUser[1], (byte)MetaConstsManager.metaConsts.chatMessageColourUser[2], 255);
				}
			}
			return new Color32(24, 24, 24, 255);
		}
	}

	/// <summary>
	/// Global chat page. The first Update finds a chat room, and later Updates fetch its messages.
	/// The first fetch, and the first after the room is lost, is a full refresh. Later fetches are
	/// incremental, and their interval backs off while nothing new arrives. A post triggers an
	/// incremental fetch at once.
	/// </summary>
	private sealed class PageGlobal : PageChatBase
	{
		/// <summary>
		/// UTC time of the last fetch request; the interval check measures seconds from it.
		/// </summary>
		private DateTime lastFetchTimeUTC = DateTime.UtcNow;
		private bool doFullMessageFetch;
		/// <summary>
		/// Seconds between incremental fetches, raised to at least the minimum before each check.
		/// </summary>
		private int fetchInterval;
		/// <summary>
		/// Set on each full refresh so the conduct notice is put at the top of the rebuilt list.
		/// </summary>
		private bool addConductMessage;

		/// <summary>
		/// These flags are static, so a found chat room carries over across visits and page
		/// instances. inInitialisation keeps only one find request outstanding.
		/// </summary>
		private static bool initialised = false;
		private static bool inInitialisation = false;
		private static DateTime conductMessageTime = new DateTime(1970, 1, 1);

		public override void Bind(MenuMode_Chat parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);
			doFullMessageFetch = true;
		}

		public override void Populate()
		{
			base.Populate();
		}

		/// <summary>
		/// Returns to the not-found state, so the next Update searches for a room again and then
		/// does a full fetch; current panels are removed.
		/// </summary>
		private void HandleChatRoomDeleted()
		{
			initialised = false;
			inInitialisation = false;
			doFullMessageFetch = true;
			RemoveAllMessages();
		}

		/// <summary>
		/// Full refresh result: the message pool is updated and the page is rebuilt from the pool's
		/// messages, headed by the conduct notice. A deleted chat room restarts room discovery
		/// instead of reporting an error.
		/// </summary>
		private void OnServerResponseRequestChatGetAll_Refresh(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				MonoSingletonAuto<ChatGlobalMessagePool>.Instance.UpdateFromServer();
				this.addConductMessage = true;
				bool appended = PopulateWithMessages(MonoSingletonAuto<ChatGlobalMessagePool>.Instance.Messages, false, MetaConstsManager.metaConsts.chatGlobalMaxMessageCount_v2);
				UpdateFetchInterval(appended);
			}
			else
			{
				if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ChatRoomDeleted)
				{
					HandleChatRoomDeleted();
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			}
		}

		/// <summary>
		/// Incremental result: only the newest messages from the profile's global chat are
		/// appended, and AppendWithMessages filters duplicates by id.
		/// </summary>
		private void OnServerResponseRequestChatGetAll_Incremental(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				MonoSingletonAuto<ChatGlobalMessagePool>.Instance.UpdateFromServer();
				bool appended = AppendWithMessages(MonoSingletonAuto<ProfileManager>.Instance.globalChat.newMessages, false, MetaConstsManager.metaConsts.chatGlobalMaxMessageCount_v2);
				UpdateFetchInterval(appended);
			}
			else
			{
				if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ChatRoomDeleted)
				{
					HandleChatRoomDeleted();
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			}
		}

		/// <summary>
		/// Puts the conduct notice before the real messages when asked. Its fixed timestamp is
		/// older than any message, so sorted inserts place every message after it.
		/// </summary>
		public override bool AppendWithMessages(List<MetaChatMessage> messages, bool isCartelChat, int maxMessageCount)
		{
			if (addConductMessage)
			{
				addConductMessage = false;
				SystemMessagePanel uiPanel = SystemMessagePanel.Create(
										this,
										uiStackPanel,
										messagePanels.Count,
										TextManager.Msg("CHAT_SystemMessage_Name"),
										TextManager.Msg("CHAT_SystemMessage_GlobalFirstTime"),
										SystemMessagePanel.messageColourAdmin,
										conductMessageTime
										);
				if (uiPanel != null)
				{
					messagePanels.Add(uiPanel);
				}
			}
			return base.AppendWithMessages(messages, isCartelChat, maxMessageCount);
		}

		/// <summary>
		/// While no room is known, one find request is sent and the method returns, and a missing
		/// or invalid room id triggers a reset. Otherwise a full fetch is sent once after a reset.
		/// After that, a fetch is sent whenever more than fetchInterval seconds have passed since
		/// the last one.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (!initialised)
			{
				if (!inInitialisation)
				{
					inInitialisation = true;
					UIHelper.ShowServerWaitDialog(-1.0f);

					MonoSingletonAuto<ProfileManager>.Instance.RequestFindChatRoom((bool errorOccurred) =>
						{
							if (!errorOccurred)
							{
								UIHelper.DismissServerWaitDialog();						
								initialised = true;
								inInitialisation = false;
							}
							else
							{
								// On failure inInitialisation stays true, so no further find
								// request is sent until HandleChatRoomDeleted clears it.
								ServerErrorHandler.ProcessServerError();
							}
						}
					);
				}

				return;
			}

			MetaID chatroomID = MonoSingletonAuto<ProfileManager>.Instance.ChatRoomID;
			if (chatroomID == null || !chatroomID.Valid())
			{
				HandleChatRoomDeleted();
				return;
			}


			if (fetchInterval < MetaConstsManager.metaConsts.chatGlobalMessagesRefresh_IntervalMin)
			{
				fetchInterval = MetaConstsManager.metaConsts.chatGlobalMessagesRefresh_IntervalMin;
			}

			if (doFullMessageFetch)
			{
				doFullMessageFetch = false;
				MonoSingletonAuto<ProfileManager>.Instance.RequestChatGetAll(chatroomID, MetaConstsManager.metaConsts.chatGlobalMaxMessageCount_v2, OnServerResponseRequestChatGetAll_Refresh);
				lastFetchTimeUTC = DateTime.UtcNow;
			}
			else
			{
				if ((DateTime.UtcNow - lastFetchTimeUTC).TotalSeconds > fetchInterval)
				{
					MonoSingletonAuto<ProfileManager>.Instance.RequestChatGetAll(chatroomID, MetaConstsManager.metaConsts.chatGlobalMaxMessageCount_v2, OnServerResponseRequestChatGetAll_Incremental);
					lastFetchTimeUTC = DateTime.UtcNow;
				}
			}
		}

		/// <summary>
		/// After a successful post, the next append scrolls to the end, and an incremental fetch is
		/// sent at once, which restarts the interval timer.
		/// </summary>
		private void OnServerResponseRequestChatPut(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				MetaID chatroomID = MonoSingletonAuto<ProfileManager>.Instance.ChatRoomID;
				if (chatroomID != null && chatroomID.Valid())
				{
					forceScrollToBottomOnNewContent = true;
					MonoSingletonAuto<ProfileManager>.Instance.RequestChatGetAll(chatroomID, MetaConstsManager.metaConsts.chatGlobalMaxMessageCount_v2, OnServerResponseRequestChatGetAll_Incremental);
					lastFetchTimeUTC = DateTime.UtcNow;
				}
			}
			else
			{
				if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ChatRoomDeleted)
				{
					HandleChatRoomDeleted();
				}
				else
				{
					ServerErrorHandler.ProcessServerError();
				}
			}
		}

		/// <summary>
		/// Back-off: any new message resets the interval to the minimum; otherwise it grows by the
		/// delta up to the maximum. Example with minimum 5, delta 5 and maximum 20: empty fetches
		/// give 10, 15, 20, 20.
		/// </summary>
		private void UpdateFetchInterval(bool messagesReceived)
		{
			if (messagesReceived)
			{
				fetchInterval = MetaConstsManager.metaConsts.chatGlobalMessagesRefresh_IntervalMin;
			}
			else
			{
				fetchInterval += MetaConstsManager.metaConsts.chatGlobalMessagesRefresh_IntervalDelta;
				if (fetchInterval > MetaConstsManager.metaConsts.chatGlobalMessagesRefresh_IntervalMax)
				{
					fetchInterval = MetaConstsManager.metaConsts.chatGlobalMessagesRefresh_IntervalMax;
				}
			}
		}

		/// <summary>
		/// Posts only when a valid chat room id is known; otherwise the text is dropped.
		/// </summary>
		public override void AddMessage(string messageText)
		{
			MetaID chatroomID = MonoSingletonAuto<ProfileManager>.Instance.ChatRoomID;
			if (chatroomID != null && chatroomID.Valid())
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestChatPut(chatroomID, messageText, OnServerResponseRequestChatPut);
			}
		}
	}

	/// <summary>
	/// Cartel chat page, with a disabled view for players outside a cartel. Messages come from the
	/// cartel chat manager, whose UpdateCounter changes when it has new data. The first change
	/// after a reset rebuilds the page from all server and local messages. Later changes apply the
	/// manager's delete, modify and new lists, and the manager's deltas are then cleared.
	/// </summary>
	private sealed class PageCartel : PageChatBase
	{
		private GameObject goRootDisabled;
		private GameObject goRootEnabled;
		private UIImage uiImageClanIcon;
		private UISystemText uiSystemTextClanName;
		private XUIButton buttonClanInfo = new XUIButton();

		/// <summary>
		/// Cartel and rank seen at the last Populate. A change clears both the page and the
		/// manager's stored messages. The empty starting id makes the first Populate with a cartel
		/// reset.
		/// </summary>
		private MetaID lastGoodCartelUID = (MetaID)string.Empty;
		private MetaCartelRank lastGoodCartelRank = MetaCartelRank.Banished;
		private bool cartelUIIsActive;
		private bool showAllMessages;
		private int lastGoodUpdateCounter;

		public override void Bind(MenuMode_Chat parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);
			goRootDisabled = Helper.FindInChildren(goParent, "Grid: Disabled");
			goRootEnabled = Helper.FindInChildren(goParent, "Grid: Enabled");

			GameObject goClanArea = Helper.FindInChildren(goParent, "Grid: Clan Area");
			uiImageClanIcon = Helper.FindInChildren<UIImage>(goClanArea, "Image: Clan Icon");
			uiSystemTextClanName = Helper.FindInChildren<UISystemText>(goClanArea, "SystemText: Clan Name");
			buttonClanInfo.Bind(Helper.FindInChildren<UIButton>(goClanArea, "Button: Info"), OnClickClanInfo, XUIButton.StateType.AnimateBorderColours);
			buttonClanInfo.InstallEventHandlers();

			lastGoodUpdateCounter = MonoSingletonAuto<ChatCartelManager>.Instance.UpdateCounter;
			showAllMessages = true;
		}

		/// <summary>
		/// With a cartel, fills the clan name and icon, resets on a cartel or rank change, and asks
		/// the manager for an update; without a cartel, shows the disabled view. A missing cartel
		/// member record counts as Banished.
		/// </summary>
		public override void Populate()
		{
			base.Populate();

			if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
			{
				MetaCartel cartel = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
				uiSystemTextClanName.Text = cartel.Name;
				uiImageClanIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(cartel.Icon);
				goRootDisabled.SetActive(false);
				goRootEnabled.SetActive(true);
				cartelUIIsActive = true;

				MetaCartelRank rank = MonoSingletonAuto<ProfileManager>.Instance.CartelMember != null ? MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank : MetaCartelRank.Banished;
				{
					if (lastGoodCartelUID != MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID || lastGoodCartelRank != rank)
					{
						lastGoodCartelUID = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID;
						lastGoodCartelRank = rank;
						RemoveAllMessages();
						MonoSingletonAuto<ChatCartelManager>.Instance.ClearAllMessages();
						lastGoodUpdateCounter = MonoSingletonAuto<ChatCartelManager>.Instance.UpdateCounter;
						showAllMessages = true;
					}
				}

				MonoSingletonAuto<ChatCartelManager>.Instance.RequestUpdate();
			}
			else
			{
				goRootDisabled.SetActive(true);
				goRootEnabled.SetActive(false);
				cartelUIIsActive = false;
			}
		}

		/// <summary>
		/// Switches to the enabled view if the player joined a cartel after Populate. It then
		/// processes the manager's data whenever the manager's UpdateCounter differs from the
		/// stored one.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid())
			{
				if (!cartelUIIsActive)
				{
					MetaCartel cartel = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
					uiSystemTextClanName.Text = cartel.Name;
					uiImageClanIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(cartel.Icon);
					goRootDisabled.SetActive(false);
					goRootEnabled.SetActive(true);
					cartelUIIsActive = true;
				}

				if (lastGoodUpdateCounter != MonoSingletonAuto<ChatCartelManager>.Instance.UpdateCounter)
				{
					if (showAllMessages)
					{
						showAllMessages = false;
						// Server messages come first, then locally held ones, so the rebuild
						// includes both.
						PopulateWithMessages(MonoSingletonAuto<ChatCartelManager>.Instance.AllMessages, true, MetaConstsManager.metaConsts.chatCartelMaxMessageCount_v2);
						AppendWithMessages(MonoSingletonAuto<ChatCartelManager>.Instance.AllLocalMessages, true, MetaConstsManager.metaConsts.chatCartelMaxMessageCount_v2);
					}
					else
					{
						RemoveMessages(MonoSingletonAuto<ChatCartelManager>.Instance.DelMessages);
						ModifyMessages(MonoSingletonAuto<ChatCartelManager>.Instance.ModMessages);
						AppendWithMessages(MonoSingletonAuto<ChatCartelManager>.Instance.NewMessages, true, MetaConstsManager.metaConsts.chatCartelMaxMessageCount_v2);
						AppendWithMessages(MonoSingletonAuto<ChatCartelManager>.Instance.NewLocalMessages, true, MetaConstsManager.metaConsts.chatCartelMaxMessageCount_v2);
					}
					MonoSingletonAuto<ChatCartelManager>.Instance.ClearMessageDeltas();
				}
			}
		}

		/// <summary>
		/// After posting, the next append scrolls to the end and the manager is asked for fresh
		/// messages.
		/// </summary>
		private void OnServerResponseRequestCartelChatPut(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				forceScrollToBottomOnNewContent = true;
				MonoSingletonAuto<ChatCartelManager>.Instance.RequestUpdate();
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		}

		/// <summary>
		/// Analytics are recorded before the request is sent, so the event counts each attempt
		/// whether or not the post succeeds.
		/// </summary>
		public override void AddMessage(string messageText)
		{
			MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerCreatesCartelChatMsg();
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelChatPut(messageText, OnServerResponseRequestCartelChatPut);
		}

		private void OnClickClanInfo(UIControl uiControl)
		{
			MenuMode_CartelView.ShowWithCartel(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID);
		}
	}

	/// <summary>
	/// Inbox page. When the inbox manager's UpdateCounter changes, panels are built from the
	/// profile's messages, newest first, with each message type mapped to its own panel class. The
	/// empty label shows when there are no panels. Panels remove themselves once their action
	/// succeeds.
	/// </summary>
	private class PageInbox : PageBase
	{
		private UITextBlock uiTextBlockEmpty;
		private UIScrollViewer uiScrollViewer;
		private UIStackPanel uiStackPanel;
		private List<MessagePanelBase> messagePanels = new List<MessagePanelBase>();
		private int lastGoodUpdateCounter;

		public override void Bind(MenuMode_Chat parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);
			uiTextBlockEmpty = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Empty");
			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
			uiStackPanel = Helper.FindInChildren<UIStackPanel>(uiScrollViewer, "StackPanel");
		}

		public override void Populate()
		{
			base.Populate();
			// The counter is read before RequestUpdate, so the update this request produces shows
			// up as a change.
			lastGoodUpdateCounter = MonoSingletonAuto<ChatInboxManager>.Instance.UpdateCounter;
			MonoSingletonAuto<ChatInboxManager>.Instance.RequestUpdate();
		}

		public override void Update()
		{
			base.Update();

			if (lastGoodUpdateCounter != MonoSingletonAuto<ChatInboxManager>.Instance.UpdateCounter)
			{
				lastGoodUpdateCounter = MonoSingletonAuto<ChatInboxManager>.Instance.UpdateCounter;
				UIHelper.ShowServerWaitDialog(-1.0f);
				// A copy is sorted, which leaves the profile's own list in its order.
				List<MetaMessage> messages = new List<MetaMessage>(MonoSingletonAuto<ProfileManager>.Instance.GetMessages());
                // Sorts by timestamp, newest first: y is compared with x, so times [5, 9, 7]
                // become [9, 7, 5].
                messages.Sort((x, y) => y.TimeStamp.Time().CompareTo(x.TimeStamp.Time()));
                foreach (MetaMessage message in messages)
				{
					switch (message.MsgType)
					{
					case MetaMessageType.MsgTypeCard:
						MessagePanelCard uiPanel1 = new MessagePanelCard();
						uiPanel1.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel1);
						break;

					case MetaMessageType.MsgTypeNewCard:
						MessagePanelNewCard uiPanel0 = new MessagePanelNewCard();
						uiPanel0.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel0);
						break;

					case MetaMessageType.MsgTypeCartelInvite:
						MessagePanelCartelInvite uiPanel2 = new MessagePanelCartelInvite();
						uiPanel2.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel2);
						break;

					case MetaMessageType.MsgTypeCartelJoinAccept:
						MessagePanelCartelJoinAccept uiPanel3 = new MessagePanelCartelJoinAccept();
						uiPanel3.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel3);
						break;

					case MetaMessageType.MsgTypeCartelJoinDeny:
						MessagePanelCartelJoinDeny uiPanel4 = new MessagePanelCartelJoinDeny();
						uiPanel4.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel4);
						break;

					case MetaMessageType.MsgTypeInviteCard:
						MessagePanelInviteCard uiPanel5 = new MessagePanelInviteCard();
						uiPanel5.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel5);
						break;

					case MetaMessageType.MsgTypeNewText:
						MessagePanelNewText uiPanel6 = new MessagePanelNewText();
						uiPanel6.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel6);
						break;

					case MetaMessageType.MsgTypeText:
						MessagePanelText uiPanel7 = new MessagePanelText();
						uiPanel7.CreateAndPopulate(this, uiStackPanel, message);
						messagePanels.Add(uiPanel7);
						break;

					case MetaMessageType.MsgTypeRequestedCard:
					case MetaMessageType.MsgTypeAdvertCard:
						// unused
						break;

					default:
						break;
					}
				}
				uiTextBlockEmpty.gameObject.SetActive(messagePanels.Count == 0);

				UIHelper.DismissServerWaitDialog();
			}
		}

		/// <summary>
		/// Cleans and destroys all inbox panels and scrolls back to the top.
		/// </summary>
		public override void CleanUp()
		{
			base.CleanUp();
			foreach (MessagePanelBase panel in messagePanels)
			{
				panel.CleanUp();
			}
			messagePanels.Clear();
			uiStackPanel.DestroyChildElements();
			uiScrollViewer.ScrollPosition = Vector2.zero;
			uiScrollViewer.SetFocusPosition(Vector3.zero);
		}

		/// <summary>
		/// Finds the panel by message id, destroys it and lays the list out again; an unknown id
		/// does nothing.
		/// </summary>
		private void RemoveMessage(MetaID internalID)
		{
			MessagePanelBase panel = messagePanels.Find(x => { return x.message != null && x.message.InternalID == internalID; });
			if (panel != null)
			{
				panel.CleanUp();
				messagePanels.Remove(panel);
				uiStackPanel.DestroyChild(panel.goPanel.GetComponent<UIElement>());
				uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.UpdateLayout | UIElement.InvalidateFlags.UpdateVisibility, false);
				uiTextBlockEmpty.gameObject.SetActive(messagePanels.Count == 0);
			}
		}

		#region UI pages panels

		/// <summary>
		/// Base of inbox panels. Unlike the chat panels, these are instantiated directly rather
		/// than taken from the pool, and they are appended at the end of the stack panel.
		/// </summary>
		private class MessagePanelBase
		{
			public MetaMessage message;
			public GameObject goPanel;
			public PageInbox parentObject;

			public static Color messageColourFallback = new Color32(254, 127, 33, 255);

			public virtual void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				this.parentObject = parentObject;
				this.message = message;
			}

			public virtual void CleanUp()
			{
			}

			/// <summary>
			/// Opened messages get a grey tint and unopened ones a white tint; the read callbacks
			/// call this again to refresh the icon.
			/// </summary>
			public virtual void InstallIcon(UIImage uiImageIcon)
			{
				bool opened = message.OpenedDate.IsInTheFuture(message.TimeStamp);
				if (opened)
				{
					uiImageIcon.AtlasSprite = "MailIcons_MailOpen";
					uiImageIcon.TintColour = new Color32(128, 128, 128, 255);
				}
				else
				{
					uiImageIcon.AtlasSprite = "MailIcons_MailClosed";
					uiImageIcon.TintColour = new Color32(255, 255, 255, 255);
				}
			}

			protected string FormatTitleText(string rawText)
			{
				string textAfter = TextManager.Msg(rawText);
				return textAfter;
			}

			/// <summary>
			/// Localises the key, turns &lt;cr&gt; into newlines and expands tokens with base 4, so
			/// &lt;RawText:0&gt; reads Strs[4]. textColour receives the colour of any valid
			/// &lt;TCol&gt; marker.
			/// </summary>
			protected string FormatBodyText(string rawText, ref Color textColour)
			{
				string textAfter = TextManager.Msg(rawText);
				textAfter = textAfter.Replace("<cr>", "\n");
				textAfter = MenuMode_Chat.ExpandTokens(textAfter, 4, message.Strs, ref textColour);
				return textAfter;
			}

			protected string FormatButtonText(string rawText)
			{
				string textAfter = TextManager.Msg(rawText);
				return textAfter;
			}
		}

		/// <summary>
		/// Inbox gift of a card or reward: Strs[0] is the title, Strs[1] the info, and Strs[2] the
		/// reward id shown on the card. Collecting posts the message and shows the rewards
		/// received. Cash rewards that would pass the cash cap ask first.
		/// </summary>
		private sealed class MessagePanelCard : MessagePanelBase
		{
			private XUICard card = new XUICard();
			private UITextBlock uiTextBlockTitle;
			private UITextBlock uiTextBlockInfo;
			private XUIButton buttonAction = new XUIButton();

			private string rewardType = string.Empty;

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxCardPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Title");
				uiTextBlockInfo = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Info");
				card.Bind(Helper.FindInChildren(goPanel, "UI Small Reward Card"), true);
				card.EnabledPreviewOnClick();
				buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
				buttonAction.InstallEventHandlers();

				uiTextBlockTitle.Text = message.Strs[0];
				uiTextBlockInfo.Text = message.Strs[1];
				rewardType = message.Strs[2];
				card.Populate(message.Strs[2]);
				buttonAction.SetManagedText("INBOX_ButtonMsg_Collect");
			}

			public override void CleanUp()
			{
				base.CleanUp();
				card.CleanUp();
			}

			private void OnClickAction(UIControl uiControl)
			{
				// collecting a cash reward could take the balance past the cash cap, so check on the client first
				if (rewardType != string.Empty && rewardType.Contains("commodityCash"))
				{
					// Example: reward "commodityCash:500" with 9800 held and a cap of 10000 gives
					// 10300, above the cap, so the tutorial dialog asks before collecting. A
					// reward without a number after the colon counts as 0.
					int amountOfCash = 0;
					string[] sp = rewardType.Split(new char[] { ':' });
					if (sp.Length >= 2)
					{
						Int32.TryParse(sp[1], out amountOfCash);

						int cashCap = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
						// if the reward takes the cash balance past the cap then ask the player first
						if (amountOfCash + MonoSingletonAuto<ProfileManager>.Instance.Cash() > cashCap)
						{
							TutorialDialog.OpenTutorialSelectionDialog("TUTORIALDIALOG_RewardCashCap", DoRewardCashCapYes, DoRewardCashCapNo, DoRewardCashCapNo);
							return;
						}
					}
				}
				
				CollectReward();
			}

			public void DoRewardCashCapYes()
			{
				TutorialDialog.CloseTutorialDialog(null);
				CollectReward();
			}

			public void DoRewardCashCapNo()
			{
				TutorialDialog.CloseTutorialDialog(null);
				// NOTE: *** do nothing ****
			}

			/// <summary>
			/// Cards are snapshotted and the reward helper is created before the request. After
			/// success, the helper gathers the rewards and analytics are recorded. The reward
			/// dialog then removes this panel when dismissed.
			/// </summary>
			private void CollectReward()
			{
				UIHelper.ShowServerWaitDialog(-1.0f);
				MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
				RewardCardHelper rewardCardHelper = new RewardCardHelper();

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();

							MenuMode_Helpers.RecordAnalyticsForCardReward(rewardCards, "inbox_systemgift", string.Empty);
							
							UIHelper.DismissServerWaitDialog();
							ModalCardRewardDialog dialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
							if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
							{
								dialog.InvokeDialog_Generic(rewardCards, OnDismissRewardCards);
							}
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}

			private void OnDismissRewardCards()
			{
				parentObject.RemoveMessage(message.InternalID);
			}
		}

		/// <summary>
		/// Same collect flow as MessagePanelCard, without the cash cap check. The title and info
		/// are text keys, the info also goes through token expansion and may set its colour, and
		/// missing strings show as empty.
		/// </summary>
		private sealed class MessagePanelNewCard : MessagePanelBase
		{
			private XUICard card = new XUICard();
			private UITextBlock uiTextBlockTitle;
			private UITextBlock uiTextBlockInfo;
			private XUIButton buttonAction = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxCardPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Title");
				uiTextBlockInfo = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Info");
				card.Bind(Helper.FindInChildren(goPanel, "UI Small Reward Card"), true);
				card.EnabledPreviewOnClick();
				buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
				buttonAction.InstallEventHandlers();

				uiTextBlockTitle.Text = message.Strs.Length > 0 ? FormatTitleText(message.Strs[0].text) : string.Empty;
				Color messageColour = MessagePanelBase.messageColourFallback;
				uiTextBlockInfo.Text = message.Strs.Length > 1 ? FormatBodyText(message.Strs[1].text, ref messageColour) : string.Empty;
				uiTextBlockInfo.FontColour = messageColour;
				card.Populate(message.Strs.Length > 2 ? message.Strs[2].text : string.Empty);
				buttonAction.SetManagedText("INBOX_ButtonMsg_Collect");
			}

			public override void CleanUp()
			{
				base.CleanUp();
				card.CleanUp();
			}

			private void OnClickAction(UIControl uiControl)
			{
				UIHelper.ShowServerWaitDialog(-1.0f);
				MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
				RewardCardHelper rewardCardHelper = new RewardCardHelper();

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();

							MenuMode_Helpers.RecordAnalyticsForCardReward(rewardCards, "inbox_systemgift", string.Empty);

							UIHelper.DismissServerWaitDialog();
							ModalCardRewardDialog dialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
							if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
							{
								dialog.InvokeDialog_Generic(rewardCards, OnDismissRewardCards);
							}
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}

			private void OnDismissRewardCards()
			{
				parentObject.RemoveMessage(message.InternalID);
			}
		}

		/// <summary>
		/// Invitation to join a cartel. Accept is refused with a dialog when the player is already
		/// in a cartel, lacks the cartel mansion blueprint card, or has none placed on the map. It
		/// is also refused when the job cards mode is in the mode stack. The checks run in that
		/// order. Accept posts the message and dismiss discards it; either success removes the
		/// panel.
		/// </summary>
		private sealed class MessagePanelCartelInvite : MessagePanelBase
		{
			private UISystemText uiSystemTextTitle;
			private UISystemText uiSystemTextInfo;
			private XUIButton buttonAccept = new XUIButton();
			private XUIButton buttonDismiss = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxTwoButtonTextPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiSystemTextTitle = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Title");
				uiSystemTextInfo = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Info");
				buttonAccept.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action1"), OnClickAccept, XUIButton.StateType.AnimateBorderColours);
				buttonAccept.InstallEventHandlers();
				buttonDismiss.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action2"), OnClickDismiss, XUIButton.StateType.AnimateBorderColours);
				buttonDismiss.InstallEventHandlers();

				uiSystemTextTitle.Text = TextManager.Msg("INBOX_CartelInvite_Title").Replace("<CARTELNAME>", message.CartelName());
				uiSystemTextInfo.Text = TextManager.Msg("INBOX_CartelInvite_Desc").Replace("<CARTELNAME>", message.CartelName());
				buttonAccept.SetManagedText("INBOX_CartelInvite_ButtonText_Accept");
				buttonDismiss.SetManagedText("INBOX_CartelInvite_ButtonText_Dismiss");
			}

			private void OnClickAccept(UIControl uiControl)
			{
				if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()) // this check should be server side
				{
					ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialogForText(TextManager.Msg("INBOX_CartelInvite_MustLeaveCartel_Title"), TextManager.Msg("INBOX_CartelInvite_MustLeaveCartel_Prompt"), TextManager.Msg("INBOX_CartelInvite_MustLeaveCartel_ButtonText"));
					}
					return;
				}
				if (MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<CardDefinitionManager>.Instance.FriendlyIDToExternalID("blueprintCartelMansion")) == null)
				{
					ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialogForText(TextManager.Msg("INBOX_CartelInvite_NoCartelMansionBlueprint_Title"), TextManager.Msg("INBOX_CartelInvite_NoCartelMansionBlueprint_Prompt"), TextManager.Msg("INBOX_CartelInvite_NoCartelMansionBlueprint_ButtonText"));
					}
					return;
				}
				if (PlayerMapManager.GetNumberOwned("blueprintCartelMansion") == 0)
				{
					ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialogForText(TextManager.Msg("INBOX_CartelInvite_NoCartelMansion_Title"), TextManager.Msg("INBOX_CartelInvite_NoCartelMansion_Prompt"), TextManager.Msg("INBOX_CartelInvite_NoCartelMansion_ButtonText"));
					}
					return;
				}
				if (MenuController.GetHasPreviousMode(MenuController.MenuModes.jobCards))
				{
					ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialogForText(TextManager.Msg("CARTEL_JoinBlockedAsInMission_Title"), TextManager.Msg("CARTEL_JoinBlockedAsInMission_Message"), TextManager.Msg("CARTEL_JoinBlockedAsInMission_ButtonText"));
					}
					return;
				}
				UIHelper.ShowServerWaitDialog(-1.0f);
				Fabric.EventManager.Instance.PostEvent("Hud/JoinCartel");

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							UIHelper.DismissServerWaitDialog();
							MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerJoinsCartel(string.Empty, MonoSingletonAuto<ProfileManager>.Instance.GetAnalID().ToString(), MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.ToString(), false);
							parentObject.RemoveMessage(message.InternalID);
							MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementJoinACartel");

							// Once the cartel change has been handled, the mode stack is reset and
							// chat reopens on the cartel tab.
							CartelHelpers.OnCartelChanged(() =>
							{
								MenuController.ResetModeStack();
								(MenuController.Instance.RawLogicMode(MenuController.MenuModes.chat) as MenuMode_Chat).SetDefaultTab(MenuMode_Chat.ActiveTab.Cartel);
								MenuController.TransitionToMode(MenuController.MenuModes.chat);
							});
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}

			private void OnClickDismiss(UIControl uiControl)
			{
				UIHelper.ShowServerWaitDialog(-1.0f);

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestDismissPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							UIHelper.DismissServerWaitDialog();
							parentObject.RemoveMessage(message.InternalID);
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}
		}

		/// <summary>
		/// PlayerPrefs key removed whenever a join outcome is acted on through these panels.
		/// </summary>
		private static readonly string playerPrefLastJoinRequestID = "UI_Cartel_LastJoinRequestID";

		/// <summary>
		/// Acceptance of the player's own join request. Accepting needs no mansion checks, only
		/// that the player is outside a cartel and not in a mission flow. It then follows the same
		/// success path as an invitation.
		/// </summary>
		private sealed class MessagePanelCartelJoinAccept : MessagePanelBase
		{
			private UIImage uiImageIcon;
			private UISystemText uiSystemTextTitle;
			private UISystemText uiSystemTextInfo;
			private XUIButton buttonAccept = new XUIButton();
			private XUIButton buttonDismiss = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxTwoButtonTextPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiImageIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Icon");
				uiSystemTextTitle = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Title");
				uiSystemTextInfo = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Info");
				buttonAccept.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action1"), OnClickAccept, XUIButton.StateType.AnimateBorderColours);
				buttonAccept.InstallEventHandlers();
				buttonDismiss.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action2"), OnClickDismiss, XUIButton.StateType.AnimateBorderColours);
				buttonDismiss.InstallEventHandlers();

				uiSystemTextTitle.Text = TextManager.Msg("INBOX_CartelJoinAccepted_Title").Replace("<CARTELNAME>", message.CartelName());
				uiSystemTextInfo.Text = TextManager.Msg("INBOX_CartelJoinAccepted_Desc").Replace("<CARTELNAME>", message.CartelName());
				buttonAccept.SetManagedText("INBOX_CartelJoinAccepted_ButtonText_Accept");
				buttonDismiss.SetManagedText("INBOX_CartelJoinAccepted_ButtonText_Dismiss");
				InstallIcon(uiImageIcon);
			}

			private void OnClickAccept(UIControl uiControl)
			{
				if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid()) // this check should be server side
				{
					ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialogForText(TextManager.Msg("INBOX_CartelInvite_MustLeaveCartel_Title"), TextManager.Msg("INBOX_CartelInvite_MustLeaveCartel_Prompt"), TextManager.Msg("INBOX_CartelInvite_MustLeaveCartel_ButtonText"));
					}
					return;
				}

				if (MenuController.GetHasPreviousMode(MenuController.MenuModes.jobCards))
				{
					ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialogForText(TextManager.Msg("CARTEL_JoinBlockedAsInMission_Title"), TextManager.Msg("CARTEL_JoinBlockedAsInMission_Message"), TextManager.Msg("CARTEL_JoinBlockedAsInMission_ButtonText"));
					}
					return;
				}

				UIHelper.ShowServerWaitDialog(-1.0f);
				PlayerPrefs.DeleteKey(playerPrefLastJoinRequestID); // don't have any cartel cards rewarded
				Fabric.EventManager.Instance.PostEvent("Hud/JoinCartel");

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							UIHelper.DismissServerWaitDialog();
							// Analytics here report the profile id carried by the message, whereas
							// the invitation path reports the player's own id.
							MonoSingletonAuto<AnalyticsDataManager>.Instance.PlayerJoinsCartel(string.Empty, message.ProfileID().ToString(), MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.ToString(), false);
							parentObject.RemoveMessage(message.InternalID);
							MonoSingletonAuto<GooglePlaySingleton>.Instance.UnlockAchievement("achievementJoinACartel");

							CartelHelpers.OnCartelChanged(() =>
							{
								MenuController.ResetModeStack();
								(MenuController.Instance.RawLogicMode(MenuController.MenuModes.chat) as MenuMode_Chat).SetDefaultTab(MenuMode_Chat.ActiveTab.Cartel);
								MenuController.TransitionToMode(MenuController.MenuModes.chat);
							});
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}

			private void OnClickDismiss(UIControl uiControl)
			{
				UIHelper.ShowServerWaitDialog(-1.0f);
				PlayerPrefs.DeleteKey(playerPrefLastJoinRequestID); // don't have any cartel cards rewarded

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestDismissPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							UIHelper.DismissServerWaitDialog();
							parentObject.RemoveMessage(message.InternalID);
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}
		}

		/// <summary>
		/// Notice that a join request was denied; its one button posts the message and removes the
		/// panel.
		/// </summary>
		private sealed class MessagePanelCartelJoinDeny : MessagePanelBase
		{
			private UIImage uiImageIcon;
			private UISystemText uiSystemTextTitle;
			private UISystemText uiSystemTextInfo;
			private XUIButton buttonAction = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxTextPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiImageIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Icon");
				uiSystemTextTitle = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Title");
				uiSystemTextInfo = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Info");
				buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
				buttonAction.InstallEventHandlers();

				uiSystemTextTitle.Text = TextManager.Msg("INBOX_CartelJoinDenied_Title").Replace("<CARTELNAME>", message.CartelName());
				uiSystemTextInfo.Text = TextManager.Msg("INBOX_CartelJoinDenied_Desc").Replace("<CARTELNAME>", message.CartelName());
				buttonAction.SetManagedText("INBOX_CartelJoinDenied_ButtonText");
				InstallIcon(uiImageIcon);
			}

			private void OnClickAction(UIControl uiControl)
			{
				UIHelper.ShowServerWaitDialog(-1.0f);
				PlayerPrefs.DeleteKey(playerPrefLastJoinRequestID); // don't have any cartel cards rewarded

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							UIHelper.DismissServerWaitDialog();
							parentObject.RemoveMessage(message.InternalID);
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}
		}

		/// <summary>
		/// Card received through an invite, collected with the same flow as other card gifts but
		/// under its own analytics source.
		/// </summary>
		private sealed class MessagePanelInviteCard : MessagePanelBase
		{
			private XUICard card = new XUICard();
			private UITextBlock uiTextBlockTitle;
			private UITextBlock uiTextBlockInfo;
			private XUIButton buttonAction = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxCardPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Title");
				uiTextBlockInfo = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Info");
				card.Bind(Helper.FindInChildren(goPanel, "UI Small Reward Card"), true);
				card.EnabledPreviewOnClick();
				buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
				buttonAction.InstallEventHandlers();

				uiTextBlockTitle.Text = TextManager.Msg("INBOX_InviteCard_Title");
				uiTextBlockInfo.Text = TextManager.Msg("INBOX_InviteCard_Desc");
				card.Populate(this.message.Card());
				buttonAction.SetManagedText("INBOX_ButtonMsg_Collect");
			}

			public override void CleanUp()
			{
				base.CleanUp();
				card.CleanUp();
			}

			private void OnClickAction(UIControl uiControl)
			{
				UIHelper.ShowServerWaitDialog(-1.0f);
				MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
				RewardCardHelper rewardCardHelper = new RewardCardHelper();

				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs,
					(bool errorOccurred) =>
					{
						if (!errorOccurred)
						{
							List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();

							MenuMode_Helpers.RecordAnalyticsForCardReward(rewardCards, "inbox_invitecard", string.Empty);

							UIHelper.DismissServerWaitDialog();
							ModalCardRewardDialog dialog = ModalCardRewardDialog.FindDialogObject("UIRoot:CardRewardDialog");
							if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
							{
								dialog.InvokeDialog_Generic(rewardCards, OnDismissRewardCards);
							}
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					}
				);
			}

			private void OnDismissRewardCards()
			{
				parentObject.RemoveMessage(message.InternalID);
			}
		}

		/// <summary>
		/// Plain inbox text. Strs[0] is the title, Strs[1] the body with &lt;cr&gt; as a newline,
		/// and Strs[2] the button label. An optional Strs[3] is opened in a web view on click.
		/// Missing strings show as empty.
		/// </summary>
		private sealed class MessagePanelText : MessagePanelBase
		{
			private UIImage uiImageIcon;
			private UISystemText uiSystemTextTitle;
			private UISystemText uiSystemTextInfo;
			private XUIButton buttonAction = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxTextPanel);

				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiImageIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Icon");
				uiSystemTextTitle = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Title");
				uiSystemTextInfo = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Info");
				buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
				buttonAction.InstallEventHandlers();

				if (this.message.Strs.Length > 0)
				{
					uiSystemTextTitle.Text = this.message.Strs[0];
				}
				else
				{
					uiSystemTextTitle.Text = string.Empty;
				}

				if (this.message.Strs.Length > 1)
				{
					uiSystemTextInfo.Text = this.message.Strs[1].text.Replace("<cr>", "\n");
				}
				else
				{
					uiSystemTextInfo.Text = string.Empty;
				}

				if (this.message.Strs.Length > 2)
				{
					buttonAction.SetText(this.message.Strs[2]);
				}
				else
				{
					buttonAction.SetText(string.Empty);
				}

				InstallIcon(uiImageIcon);
			}

			/// <summary>
			/// Marks the message read and refreshes the icon whether or not the server reports an
			/// error. The analytics event and the web view do not wait for the reply.
			/// </summary>
			private void OnClickAction(UIControl uiControl)
			{
				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestReadPost(messageIDs,
					(bool errorOccurred) =>
					{
						// Note: Ignore Error
						InstallIcon(uiImageIcon);
					}
				);
				MonoSingletonAuto<AnalyticsDataManager>.Instance.ReadInboxMessage();
				if (message.Strs.Length > 3 && message.Strs[3].ToString().Length > 0)
				{
					ZALVATIAWebManager.WebView(message.Strs[3]);
				}
			}
		}

		/// <summary>
		/// Like the plain inbox text panel, but the title, body and button label are text keys, and
		/// the body goes through token expansion and may set its colour.
		/// </summary>
		private sealed class MessagePanelNewText : MessagePanelBase
		{
			private UIImage uiImageIcon;
			private UISystemText uiSystemTextTitle;
			private UISystemText uiSystemTextInfo;
			private XUIButton buttonAction = new XUIButton();

			public override void CreateAndPopulate(PageInbox parentObject, UIElement uiParent, MetaMessage message)
			{
				base.CreateAndPopulate(parentObject, uiParent, message);

				goPanel = (GameObject)GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabInboxTextPanel);
				uiParent.AddChild(goPanel.GetComponent<UIElement>());
				uiImageIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Icon");
				uiSystemTextTitle = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Title");
				uiSystemTextInfo = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Info");
				buttonAction.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
				buttonAction.InstallEventHandlers();

				uiSystemTextTitle.Text = message.Strs.Length > 0 ? FormatTitleText(message.Strs[0].text) : string.Empty;
				Color messageColour = MessagePanelBase.messageColourFallback;
				uiSystemTextInfo.Text = message.Strs.Length > 1 ? FormatBodyText(message.Strs[1].text, ref messageColour) : string.Empty;
				uiSystemTextInfo.FontColour = messageColour;
				buttonAction.SetText(message.Strs.Length > 2 ? FormatButtonText(message.Strs[2].text) : string.Empty);

				InstallIcon(uiImageIcon);
			}

			private void OnClickAction(UIControl uiControl)
			{
				MetaID[] messageIDs = new MetaID[] { message.InternalID };
				MonoSingletonAuto<ProfileManager>.Instance.RequestReadPost(messageIDs,
					(bool errorOccurred) =>
					{
						// Note: Ignore Error
						InstallIcon(uiImageIcon);
					}
				);
				MonoSingletonAuto<AnalyticsDataManager>.Instance.ReadInboxMessage();
				if (message.Strs.Length > 3 && message.Strs[3].ToString().Length > 0)
				{
					ZALVATIAWebManager.WebView(message.Strs[3]);
				}
			}
		}

		#endregion UI pages panels
	}

	#endregion UI pages
}
