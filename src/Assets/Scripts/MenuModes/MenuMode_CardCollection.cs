/*
 * Shows a card collection screen as a row of horizontally scrolled pages: eleven loot groups,
 * associates and blueprints, each a grid of cards five per row, with a tab bar and an overall
 * progress bar. Awake finds the UI nodes and binds one page per ActiveTab value. Begin then calls
 * Populate, which turns the current cardsList into per-page sorted lists and collected counts and
 * hands them to each page. Each Update works out which page is scrolled into view and moves focus
 * to it. Only that page loads card images, one card or one material load per frame. End cleans
 * every page so the next Begin rebuilds from scratch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class MenuMode_CardCollection : MenuMode
{
	/// <summary>
	/// Update turns a scroll panel index straight into an ActiveTab by cast, and OnClickTab turns
	/// one back into a scroll offset. The numeric order here must therefore match the left-to-right
	/// order of the pages in the content scroll viewer. Loot_Guns is 0 and Blueprints is 12.
	/// </summary>
	public enum ActiveTab
	{
		Loot_Guns,
		Loot_Explosives,
		Loot_Gold,
		Loot_Valuables,
		Loot_Vehicles,
		Loot_Zodiac,
		Loot_Xmas,
		Loot_Animals,
		Loot_AntiqueGuns,
		Loot_Blades,
		Loot_LuckyCharms,

		Associates,
		Blueprints
	}

	/// <summary>
	/// One grid slot for an associate or blueprint card. An externalID of -1 marks a card the
	/// player does not own, and it is drawn as a mystery card.
	/// </summary>
	private sealed class CardData
	{
		/// <summary>
		/// The owned definition whose image is shown. When variants of one base ID are merged, this
		/// is the last owned variant met.
		/// </summary>
		public int externalID;
		public CardRarity rarity;
		/// <summary>
		/// Number of owned copies across all merged variants. It is forced to 1 when quantities are
		/// not shown.
		/// </summary>
		public int count;
	}

	// v2 card data is only used for loot cards at the moment.
	// It is a string instead of int to store the ability level.
	private sealed class CardDataV2
	{
		/// <summary>
		/// Empty when the player owns no variant of this base ID, which makes it a mystery card.
		/// Otherwise it is "&lt;base&gt;_&lt;level&gt;" or "&lt;base&gt;_5:&lt;extra&gt;".
		/// </summary>
		public string friendlyID;
		public CardRarity rarity;
		public int count;
	}

	/// <summary>
	/// Common lifecycle for one scroll page: Bind once, Populate on each Begin, InformActivePage
	/// when the visible page changes, Update or UpdateOffScreen every frame, and CleanUp on End.
	/// </summary>
	private class PageBase
	{
		/// <summary>
		/// Position of this page in the scroll viewer. It is compared against the active panel
		/// index.
		/// </summary>
		protected int pageIndex;
		protected MenuMode_CardCollection parentObject;
		protected GameObject goParent;

		public virtual void Bind(int pageIndex, MenuMode_CardCollection parentObject, GameObject goParent)
		{
			this.pageIndex = pageIndex;
			this.parentObject = parentObject;
			this.goParent = goParent;
		}

		public virtual void Populate()
		{
		}

		public virtual void SetActive(bool active)
		{
			goParent.SetActive(active);
		}

		public virtual void InformActivePage(int activePage)
		{
		}

		public virtual void OnGainFocus()
		{
		}

		public virtual void OnLoseFocus()
		{
		}

		public virtual void Update()
		{
		}

		public virtual void UpdateOffScreen()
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
	/// Grid page that fills its progress header at once and then adds its cards lazily from either
	/// a v1 or a v2 sorted list. Only one of the two lists is non-null at a time.
	/// </summary>
	private class PageCollection : PageBase
	{
		private UIImage uiImageProgress;
		private UITextBlock uiTextBlockProgress;
		private UITextBlock uiTextBlockCollection;
		private UITextBlock uiTextBlockComplete;
		private UIScrollViewer uiScrollViewer;
		private UIGrid uiGridCards;

		// v1
		private List<CardData> sortedCardDataList;

		// v2
		private List<CardDataV2> sortedCardDataV2List;

		// common
		private List<XUICard> cardList = new List<XUICard>();
		/// <summary>
		/// -1 means idle. Otherwise it is the index of the next card to create, or to wait on while
		/// its material loads. It is only started, at 0, when this page becomes the active one.
		/// </summary>
		private int loadCardImage = -1;

		private readonly int rowHeight = 120;
		/// <summary>
		/// Cards are 108 square in 120-high rows, which leaves a vertical gap between rows.
		/// </summary>
		private readonly int cardSize = 108;

		private readonly Color colourComplete_Heading = new Color32(37, 173, 96, 0xFF);
		private readonly Color colourComplete_Body = new Color32(37, 173, 96, 0xFF);
		private readonly Color colourIncomplete_Heading = new Color32(230, 76, 60, 0xFF);
		private readonly Color colourIncomplete_Body = new Color32(230, 76, 60, 0xFF);

		public override void Bind(int pageIndex, MenuMode_CardCollection parentObject, GameObject goParent)
		{
			base.Bind(pageIndex, parentObject, goParent);

			uiImageProgress = Helper.FindInChildren<UIImage>(goParent, "Image: Progress");
			uiTextBlockProgress = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Progress");
			uiTextBlockCollection = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Collection");
			uiTextBlockComplete = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Complete");
			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
			uiGridCards = Helper.FindInChildren<UIGrid>(goParent, "Grid: Cards");
		}

		/// <summary>
		/// Sets the progress header and row layout only. No cards are created here;
		/// UpdateCardImages adds them later.
		/// </summary>
		public void PopulateGeneric(string promptMsg, int availableCount, int collectedCount)
		{
			loadCardImage = -1;

			// The localised prompt carries <VALUE> and <MAX> placeholders. For example, 3
			// collected of 8 gives "3" and "8" substituted.
			uiTextBlockProgress.Text = (promptMsg
				.Replace("<VALUE>", collectedCount.ToString())
				.Replace("<MAX>", availableCount.ToString())
			);

			// An empty collection never counts as complete, so 0 of 0 shows the cross and the
			// incomplete wording.
			if (availableCount > 0 && collectedCount == availableCount)
			{
				uiImageProgress.AtlasSprite = "Tick";
				uiTextBlockComplete.TextManagerMessage = "COLLECTION_Progress_Complete";
				uiTextBlockCollection.FontColour = colourComplete_Heading;
				uiTextBlockComplete.FontColour = colourComplete_Body;
			}
			else
			{
				uiImageProgress.AtlasSprite = "Cross";
				uiTextBlockComplete.TextManagerMessage = "COLLECTION_Progress_Incomplete";
				uiTextBlockCollection.FontColour = colourIncomplete_Heading;
				uiTextBlockComplete.FontColour = colourIncomplete_Body;
			}

			cardList.Clear();

			// Rounds up to whole rows of five. For example, 12 cards give 12/5 = 2 plus 1 for the
			// remainder of 2, so 3 fixed-height rows.
			int numRows = availableCount / 5 + (availableCount % 5 > 0 ? 1 : 0);
			var rowLengths = new List<UIGridRow>();
			for (int i = 0; i < numRows; ++i)
			{
				var row = new UIGridRow();
				row.Height = new UIGridLength(rowHeight);

				rowLengths.Add(row);
			}

			// Add empty row for any overspill and stops grid view from centering the last real row.
			var emptyRow = new UIGridRow();
			emptyRow.Height = new UIGridLength(1, UIGridUnitType.Star);
			rowLengths.Add(emptyRow);

			// Now have enough rows to accommodate all the cards.
			uiGridCards.RowDefinitions = rowLengths;
		}

		/// <summary>
		/// Binds a v1 list. The v2 list is cleared so UpdateCardImages takes the v1 branch.
		/// </summary>
		public void Populate(string promptMsg, List<CardData> sortedCardList, int collectedCount)
		{
			base.Populate();

			sortedCardDataList = sortedCardList;
			sortedCardDataV2List = null; // this card page is not v2 eligible.
			PopulateGeneric(promptMsg, sortedCardList.Count, collectedCount);
		}

		public void Populate(string promptMsg, List<CardDataV2> sortedCardList, int collectedCount)
		{
			base.Populate();

			sortedCardDataList = null; // this card page is not v1 eligible.
			sortedCardDataV2List = sortedCardList;
			PopulateGeneric(promptMsg, sortedCardList.Count, collectedCount);
		}

		/// <summary>
		/// Any page other than the active one stops loading, and its cards are hidden and cleaned.
		/// The active page starts loading from index 0 only if it is idle, so a loader already
		/// running is not restarted.
		/// </summary>
		public override void InformActivePage(int activePage)
		{
			if (Mathf.Abs(pageIndex - activePage) > 0)
			{
				loadCardImage = -1;

				// Null entries are mystery slots, which have no XUICard.
				foreach (XUICard card in cardList)
				{
					if (!object.ReferenceEquals(card, null))
					{
						card.SetVisibility(UIElement.VisibilityType.Hidden);
						card.CleanUp();
					}
				}
			}
			else if (loadCardImage == -1)
			{
				// Restarting at 0 walks every existing card again, so cards whose material is no
				// longer loaded get LoadMaterial called once more.
				loadCardImage = 0;
			}

			base.InformActivePage(activePage);
		}

		public override void Update()
		{
			base.Update();
			UpdateCardImages();
		}

		/// <summary>
		/// Off-screen pages run the same loader. Their loadCardImage is -1 after InformActivePage,
		/// so in practice only the active page does any work.
		/// </summary>
		public override void UpdateOffScreen()
		{
			base.UpdateOffScreen();
			UpdateCardImages();
		}

		/// <summary>
		/// Spreads card setup over frames. Each call either creates the single next missing card,
		/// or starts or waits for one card's material, and then returns. Cards that are already
		/// loaded, and mystery slots, are skipped within the same call. Once the index passes the
		/// end, the next call resets it to -1.
		/// </summary>
		private void UpdateCardImages()
		{
			if (sortedCardDataList != null)
			{
				// An index at or past the end, or -1, falls to the else branch and parks the
				// loader at -1. This also covers an empty list.
				if (loadCardImage >= 0 && loadCardImage < sortedCardDataList.Count)
				{
					while (loadCardImage < sortedCardDataList.Count)
					{
						// No card exists yet at this index, so create it.
						if (loadCardImage >= cardList.Count)
						{
							CardData cardData = sortedCardDataList[loadCardImage];

							// Five columns per row, placed in grid columns 1 to 5. For example,
							// index 7 goes to row 1, column 3.
							int gridRow = loadCardImage / 5;
							int gridColumn = 1 + loadCardImage % 5;

							// A negative externalID is the unowned marker set by
							// BuildSortedCardList.
							if (cardData.externalID >= 0)
							{
								CardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.
									CardDefinitionFromExternalID(cardData.externalID);

								XUICard card = new XUICard();
								GameObject goCard = card.CreateAndBind(true);
								card.Populate(cardDef.friendlyID);

								// Counts above 1 show as "xN" capped at 99, so 150 copies show
								// "x99".
								if (cardData.count > 1)
								{
									int cappedCount = Mathf.Min(99, cardData.count);
									card.ShowCountText(string.Format("x{0}", cappedCount));
								}

								card.EnabledPreviewOnClick();

								var uiElem = goCard.GetComponent<UIElement>();
								uiElem.Row = gridRow;
								uiElem.Column = gridColumn;
								uiElem.Width = cardSize;
								uiElem.Height = cardSize;

								// The scroll viewer is re-arranged after each insert so its
								// content size follows the growing grid.
								uiGridCards.AddChild(uiElem);
								uiScrollViewer.InvalidateArrange();
								cardList.Add(card);
							}
							else
							{
								AddMysteryCard(gridRow, gridColumn);
							}

							// Stops after creating one card so that each frame does at most one
							// creation.
							break;
						}
						else
						{
							XUICard card = cardList[loadCardImage];
							if (!object.ReferenceEquals(card, null))
							{
								// A load still in progress blocks later cards, which keeps image
								// loads strictly one at a time.
								if (card.GetIsMaterialLoading())
								{
									break;
								}
								else if (!card.GetIsMaterialLoaded())
								{
									card.LoadMaterial();
									break;
								}
							}
						}

						// Reached only when the card exists and is loaded, or the slot is a
						// mystery, so the walk moves on.
						loadCardImage++;
					}
				}
				else
				{
					loadCardImage = -1;
				}
			}
			else if (sortedCardDataV2List != null)
			{
				if (loadCardImage >= 0 && loadCardImage < sortedCardDataV2List.Count)
				{
					while (loadCardImage < sortedCardDataV2List.Count)
					{
						// Same procedure as the v1 branch, keyed on friendlyID instead of
						// externalID.
						if (loadCardImage >= cardList.Count)
						{
							CardDataV2 cardDataV2 = sortedCardDataV2List[loadCardImage];

							int gridRow = loadCardImage / 5;
							int gridColumn = 1 + loadCardImage % 5;

							// An empty friendlyID is the unowned marker set by
							// BuildSortedCardList_Ability.
							if (cardDataV2.friendlyID.Length > 0)
							{
								XUICard card = new XUICard();
								GameObject goCard = card.CreateAndBind(true);
								card.Populate(cardDataV2.friendlyID);

								if (cardDataV2.count > 1)
								{
									int cappedCount = Mathf.Min(99, cardDataV2.count);
									card.ShowCountText(string.Format("x{0}", cappedCount));
								}

								card.EnabledPreviewOnClick();

								var uiElem = goCard.GetComponent<UIElement>();
								uiElem.Row = gridRow;
								uiElem.Column = gridColumn;
								uiElem.Width = cardSize;
								uiElem.Height = cardSize;

								uiGridCards.AddChild(uiElem);
								uiScrollViewer.InvalidateArrange();
								cardList.Add(card);
							}
							else
							{
								AddMysteryCard(gridRow, gridColumn);
							}

							break;
						}
						else
						{
							XUICard card = cardList[loadCardImage];
							if (!object.ReferenceEquals(card, null))
							{
								if (card.GetIsMaterialLoading())
								{
									break;
								}
								else if (!card.GetIsMaterialLoaded())
								{
									card.LoadMaterial();
									break;
								}
							}
						}

						loadCardImage++;
					}
				}
				else
				{
					loadCardImage = -1;
				}
			}
		}

		/// <summary>
		/// Places the mystery prefab in the slot and pushes null so cardList stays index-aligned
		/// with the sorted list.
		/// </summary>
		private void AddMysteryCard(int gridRow, int gridColumn)
		{
			var prefab = MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMysteryCard;
			var goCard = GameObject.Instantiate(prefab) as GameObject;
			var uiElem = goCard.GetComponent<UIElement>();
			uiElem.Row = gridRow;
			uiElem.Column = gridColumn;
			uiElem.Width = cardSize;
			uiElem.Height = cardSize;
			uiGridCards.AddChild(uiElem);

			cardList.Add(null);
		}

		/// <summary>
		/// Releases every created card, destroys the grid's child elements and drops both lists.
		/// After this, the page shows nothing until Populate is called again.
		/// </summary>
		public override void CleanUp()
		{
			base.CleanUp();

			loadCardImage = -1;

			foreach (XUICard card in cardList)
			{
				if (!object.ReferenceEquals(card, null))
				{
					card.CleanUp();
				}
			}

			cardList.Clear();
			sortedCardDataList = null;
			sortedCardDataV2List = null;
			uiGridCards.DestroyChildElements();

			// Reset to top left.
			uiScrollViewer.ScrollPosition = Vector2.zero;
			uiScrollViewer.SetFocusPosition(Vector3.zero);
		}
	}

	/// <summary>
	/// Loot pages take a text key and localise it before passing it to the v2 Populate.
	/// </summary>
	private sealed class PageCollectionLoot : PageCollection
	{
		public void Populate(string collectionPrompt, List<CardDataV2> sortedCardList, int collectedCount)
		{
			base.Populate(TextManager.Msg(collectionPrompt), sortedCardList, collectedCount);
		}
	}

	/// <summary>
	/// The associates page always uses the v1 list with a fixed prompt key.
	/// </summary>
	private sealed class PageCollectionAssociates : PageCollection
	{
		public void Populate(List<CardData> sortedCardList, int collectedCount)
		{
			Populate(TextManager.Msg("COLLECTION_Progress_Associates"), sortedCardList, collectedCount);
		}
	}

	/// <summary>
	/// Uses the v1 list like associates. Its counts are built with quantities off, so no "xN" is
	/// shown.
	/// </summary>
	private sealed class PageCollectionBlueprints : PageCollection
	{
		public void Populate(List<CardData> sortedCardList, int collectedCount)
		{
			Populate(TextManager.Msg("COLLECTION_Progress_Blueprints"), sortedCardList, collectedCount);
		}
	}

	private XUITabBar uiTabBar = new XUITabBar();
	private UIGrid uiGridMainRoot;
	private UIScrollViewer uiScrollViewerButtons;
	private UIStackPanel uiStackPanelButtons;
	private UIScrollViewer uiScrollViewer;
	private UITextBlock uiTextBlockOverall;
	private XUIProgressBar progressBarOverall = new XUIProgressBar();

	public static readonly string modeScene = "MenuScene_CardCollection";

	private PageCollectionLoot pageLootAnimals = new PageCollectionLoot();
	private PageCollectionLoot pageLootAntiqueGuns = new PageCollectionLoot();
	private PageCollectionLoot pageLootBlades = new PageCollectionLoot();
	private PageCollectionLoot pageLootExplosives = new PageCollectionLoot();
	private PageCollectionLoot pageLootGold = new PageCollectionLoot();
	private PageCollectionLoot pageLootGuns = new PageCollectionLoot();
	private PageCollectionLoot pageLootLuckyCharms = new PageCollectionLoot();
	private PageCollectionLoot pageLootValuables = new PageCollectionLoot();
	private PageCollectionLoot pageLootVehicles = new PageCollectionLoot();
	private PageCollectionLoot pageLootXmas = new PageCollectionLoot();
	private PageCollectionLoot pageLootZodiac = new PageCollectionLoot();
	private PageCollectionAssociates pageAssociates = new PageCollectionAssociates();
	private PageCollectionBlueprints pageBlueprints = new PageCollectionBlueprints();

	/// <summary>
	/// Maps each tab to its page. Update clamps panel indices to 0 through Count - 1, so the table
	/// must hold one entry per ActiveTab value.
	/// </summary>
	private Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();

	/// <summary>
	/// The cards being shown. It is replaced by SetCards or SetCardsFromProfile and read by
	/// Populate during Begin.
	/// </summary>
	private List<MetaCard> cardsList = new List<MetaCard>();

	private List<CardDataV2> sortedCardList_LootAnimals = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootAntiqueGuns = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootBlades = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootExplosives = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootGold = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootGuns = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootLuckyCharms = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootValuables = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootVehicles = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootXmas = new List<CardDataV2>();
	private List<CardDataV2> sortedCardList_LootZodiac = new List<CardDataV2>();
	private List<CardData> sortedCardList_Associates = new List<CardData>();
	private List<CardData> sortedCardList_Blueprints = new List<CardData>();

	private ActiveTab activeTab;
	/// <summary>
	/// The page that currently has focus. Populate sets it to null so the first Update always runs
	/// the focus change.
	/// </summary>
	private PageBase activePage;

	/// <summary>
	/// True when showing the profile's own cards. Begin and End use it to choose the bottom margin
	/// and whether to toggle the bottom strip.
	/// </summary>
	private bool viewingPlayerCards;

	private int collectedCount_LootAnimals;
	private int collectedCount_LootAntiqueGuns;
	private int collectedCount_LootBlades;
	private int collectedCount_LootExplosives;
	private int collectedCount_LootGold;
	private int collectedCount_LootGuns;
	private int collectedCount_LootLuckyCharms;
	private int collectedCount_LootValuables;
	private int collectedCount_LootVehicles;
	private int collectedCount_LootXmas;
	private int collectedCount_LootZodiac;
	private int collectedCount_Associates;
	private int collectedCount_Blueprints;

	private readonly Color colourProgressComplete = new Color32(37, 173, 96, 0xFF);
	private readonly Color colourProgressIncomplete = new Color32(230, 76, 60, 0xFF);

	/// <summary>
	/// Set by Populate together with the wait dialog. Update clears it and dismisses the dialog
	/// once card assets stop loading.
	/// </summary>
	private bool waitingForCardImages = false;

	/// <summary>
	/// Shows a supplied card list as someone else's. This must be called before Begin, since
	/// Populate reads cardsList there.
	/// </summary>
	public void SetCards(List<MetaCard> cardsList)
	{
		this.cardsList = cardsList;
		viewingPlayerCards = false;
	}

	public void SetCardsFromProfile()
	{
		// Takes the list from the profile and marks the view as the player's own.
		cardsList = MonoSingletonAuto<ProfileManager>.Instance.GetCards();
		viewingPlayerCards = true;
	}

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		var goSceneRoot = MenuController.GetSceneRootNode(modeScene);

		uiGridMainRoot = Helper.FindInChildren<UIGrid>(goSceneRoot, "Grid: Main Root");
		uiScrollViewerButtons = Helper.FindInChildren<UIScrollViewer>(goSceneRoot, "ScrollViewer: Tab Buttons");
		uiStackPanelButtons = Helper.FindInChildren<UIStackPanel>(uiScrollViewerButtons, "StackPanel");
		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goSceneRoot, "ScrollViewer: Tab Content");
		uiTextBlockOverall = Helper.FindInChildren<UITextBlock>(goSceneRoot, "TextBlock: Overall");

		// The bar runs from 0 to 1. Populate later sets it to the collected fraction.
		progressBarOverall.Bind(Helper.FindInChildren<UIElement>(goSceneRoot, "Progress: Overall"));
		progressBarOverall.SetRange(0, 1);
		progressBarOverall.SetValues(0, 1);

		// Each tab button is tagged with its ActiveTab value. OnClickTab receives that value back
		// as the page index.
		uiTabBar.SetEventHandler(OnClickTab);
		var btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Guns");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Guns);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Explosives");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Explosives);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Gold");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Gold);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Valuables");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Valuables);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Vehicles");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Vehicles);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Zodiac");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Zodiac);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Xmas");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Xmas);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Animals");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Animals);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_AntiqueGuns");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_AntiqueGuns);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_Blades");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_Blades);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Loot_LuckyCharms");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Loot_LuckyCharms);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Associates");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Associates);
		btn = Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Blueprints");
		uiTabBar.AddTabButton(btn, (int)ActiveTab.Blueprints);

		// Each page gets its ActiveTab value as pageIndex. InformActivePage compares it with the
		// scrolled panel index.
		pageLootGuns.Bind((int)ActiveTab.Loot_Guns, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Guns"));
		pageLootExplosives.Bind((int)ActiveTab.Loot_Explosives, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Explosives"));
		pageLootGold.Bind((int)ActiveTab.Loot_Gold, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Gold"));
		pageLootValuables.Bind((int)ActiveTab.Loot_Valuables, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Valuables"));
		pageLootVehicles.Bind((int)ActiveTab.Loot_Vehicles, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Vehicles"));
		pageLootZodiac.Bind((int)ActiveTab.Loot_Zodiac, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Zodiac"));
		pageLootXmas.Bind((int)ActiveTab.Loot_Xmas, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Xmas"));
		pageLootAnimals.Bind((int)ActiveTab.Loot_Animals, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Animals"));
		pageLootAntiqueGuns.Bind((int)ActiveTab.Loot_AntiqueGuns, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_AntiqueGuns"));
		pageLootBlades.Bind((int)ActiveTab.Loot_Blades, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_Blades"));
		pageLootLuckyCharms.Bind((int)ActiveTab.Loot_LuckyCharms, this, Helper.FindInChildren(goSceneRoot, "Grid: Loot_LuckyCharms"));
		pageAssociates.Bind((int)ActiveTab.Associates, this, Helper.FindInChildren(goSceneRoot, "Grid: Associates"));
		pageBlueprints.Bind((int)ActiveTab.Blueprints, this, Helper.FindInChildren(goSceneRoot, "Grid: Blueprints"));

		pageTable.Add(ActiveTab.Loot_Explosives, pageLootExplosives);
		pageTable.Add(ActiveTab.Loot_Gold, pageLootGold);
		pageTable.Add(ActiveTab.Loot_Guns, pageLootGuns);
		pageTable.Add(ActiveTab.Loot_Valuables, pageLootValuables);
		pageTable.Add(ActiveTab.Loot_Vehicles, pageLootVehicles);
		pageTable.Add(ActiveTab.Loot_Xmas, pageLootXmas);
		pageTable.Add(ActiveTab.Loot_Zodiac, pageLootZodiac);
		pageTable.Add(ActiveTab.Loot_Animals, pageLootAnimals);
		pageTable.Add(ActiveTab.Loot_AntiqueGuns, pageLootAntiqueGuns);
		pageTable.Add(ActiveTab.Loot_Blades, pageLootBlades);
		pageTable.Add(ActiveTab.Loot_LuckyCharms, pageLootLuckyCharms);
		pageTable.Add(ActiveTab.Associates, pageAssociates);
		pageTable.Add(ActiveTab.Blueprints, pageBlueprints);
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton();

		// The player's own view keeps the bottom strip and leaves 154 units of margin for it.
		// Other views hide the strip, and End re-enables it under the same condition.
		if (viewingPlayerCards)
		{
			uiGridMainRoot.Margin.bottom = 154;
		}
		else
		{
			uiGridMainRoot.Margin.bottom = 0;
			ModalBottomStripDialog.Disable();
		}

		// Make sure the skybox camera is activated.
		MenuController.EnableSkyboxCamera(true);
		// Layout is forced once, then the content scroll viewer's arrange is invalidated and
		// layout forced again so the rearranged content applies straight away.
		MenuController.ForceUIRootUpdate(modeScene);

		uiScrollViewer.InvalidateRecursive(UIElement.InvalidateFlags.Arrange_Self);
		MenuController.ForceUIRootUpdate(modeScene);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		progressBarOverall.Update();

		if (waitingForCardImages && !MonoSingletonAuto<CardMaterialManager>.Instance.AreAssetsLoading())
		{
			waitingForCardImages = false;
			UIHelper.DismissServerWaitDialog();
		}

		if (uiScrollViewer != null)
		{
			// Panel index is the scroll x divided by the page width, rounded. For example, a
			// target x of 2400 with width 1000 gives 2, which is Loot_Gold. The target position is
			// used to highlight the tab the scroll is heading to.
			int desiredPanelIndex = Mathf.RoundToInt(uiScrollViewer.GetTargetPosition().x / uiScrollViewer.RenderSize.width);
			desiredPanelIndex = Mathf.Clamp(desiredPanelIndex, 0, pageTable.Count - 1);

			uiTabBar.HighlightTab(desiredPanelIndex);

			// Tick only active page.
			int activePanelIndex = Mathf.RoundToInt(uiScrollViewer.ScrollPosition.x / uiScrollViewer.RenderSize.width);
			activePanelIndex = Mathf.Clamp(activePanelIndex, 0, pageTable.Count - 1);

			PageBase page = null;
			if (pageTable.TryGetValue((ActiveTab)activePanelIndex, out page))
			{
				// Runs only when the visible page changes: focus moves, every page is told the new
				// index so only it loads images, and the tab strip scrolls if needed.
				if (!object.ReferenceEquals(page, activePage))
				{
					if (activePage != null)
					{
						activePage.OnLoseFocus();
					}

					if (page != null)
					{
						page.OnGainFocus();
					}

					foreach (var kvp in pageTable)
					{
						kvp.Value.InformActivePage(activePanelIndex);
					}

					// The swipe sound plays only when the index differs from the stored tab.
					// Because Populate stores Loot_Guns, the first focus on page 0 is silent.
					if ((int)activeTab != activePanelIndex)
					{
						Fabric.EventManager.Instance.PostEvent("Hud/Swipe");
					}

					activePage = page;
					activeTab = (ActiveTab)activePanelIndex;

					UIButton buttonUI = uiTabBar.GetTabButtonUI(desiredPanelIndex);
					if (buttonUI != null)
					{
						Rect buttonRect = buttonUI.FinalRect;
						float maxX = uiStackPanelButtons.FinalRect.width;
						float viewWidth = uiScrollViewerButtons.FinalRect.width;

						// The tab strip scrolls only when its buttons are wider than the viewer.
						if (viewWidth < maxX)
						{
							float scrollPos = uiScrollViewerButtons.ScrollPosition.x;
							float minVisible = scrollPos;
							float maxVisible = scrollPos + viewWidth;

							if (buttonRect.xMin < minVisible)
							{
								// Brings a button cut off on the left into view with half a button
								// width of margin. For example, xMin 300 and width 100 give 250,
								// and a negative result is clamped to 0.
								float idealMin = buttonRect.xMin - (buttonRect.width * 0.5f);
								float clampedMin = Mathf.Max(0, idealMin);
								uiScrollViewerButtons.SetTargetPosition(new Vector3(clampedMin, 0, 0));
							}
							else if (buttonRect.xMax > maxVisible)
							{
								// Mirrors the left case. For example, xMax 1300, width 100 and
								// view 1000 give 350, capped at the largest scroll offset, maxX -
								// viewWidth.
								float idealMin = buttonRect.xMax + (buttonRect.width * 0.5f) - viewWidth;
								float clampedMin = Mathf.Min(maxX - viewWidth, idealMin);
								uiScrollViewerButtons.SetTargetPosition(new Vector3(clampedMin, 0, 0));
							}
						}
					}
				}

				activePage.Update();
			}

			// Inform all inactive pages.
			foreach (var kvp in pageTable)
			{
				if (!object.ReferenceEquals(kvp.Value, activePage))
				{
					kvp.Value.UpdateOffScreen();
				}
			}
		}
	}

	/// <summary>
	/// Cleans every page, which destroys their card elements, then undoes Begin's top and bottom
	/// strip changes.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		foreach (var kvp in pageTable)
		{
			kvp.Value.CleanUp();
		}

		ModalTopStripDialog.HideBackButton();
		if (!viewingPlayerCards)
		{
			ModalBottomStripDialog.Enable();
		}
		RemoveButtonHandlers();

		RemoveEventListeners();
	}

	public override void Shutdown(MenuController menuController)
	{
		foreach (var kvp in pageTable)
		{
			kvp.Value.Shutdown();
		}
		base.Shutdown(menuController);
	}

	/// <summary>
	/// Only stores the tab. Populate resets activeTab to Loot_Guns during Begin.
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

	private void OnClickTab(int tabID)
	{
		// Scrolls the content to the page at tabID page widths. For example, Associates (11) with
		// width 1000 targets x = 11000.
		Vector3 absolutePosition = new Vector3((int)tabID * uiScrollViewer.RenderSize.width, 0);
		uiScrollViewer.SetTargetPosition(absolutePosition);
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	private void InitMenuScene(MenuController menuController)
	{
		MenuController.DisableAllCameras();

		Camera mainBGCamera = MenuController.GetSceneCamera(modeScene);
		mainBGCamera.GetComponent<Camera>().enabled = true;

		MenuController.SetUIRootCamera(modeScene);

		// Set up buttons and content.
		Populate();
		Update();
	}

	/// <summary>
	/// Rebuilds every list from cardsList and fills each page, then resets scrolling to the first
	/// page and shows a wait dialog until card images finish loading. The ability levels must be
	/// built before the loot lists that read them.
	/// </summary>
	private void Populate()
	{
		activeTab = ActiveTab.Loot_Guns;
		// Clearing activePage makes the next Update treat page 0 as a newly focused page, which
		// starts its image loading.
		activePage = null;

		Dictionary<string, int> ownedFIDwLtoLevel;
		BuildOwnedAbilityCardLevels(out ownedFIDwLtoLevel);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Animals", ref sortedCardList_LootAnimals, ref collectedCount_LootAnimals);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Antique Guns", ref sortedCardList_LootAntiqueGuns, ref collectedCount_LootAntiqueGuns);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Blades", ref sortedCardList_LootBlades, ref collectedCount_LootBlades);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Explosives", ref sortedCardList_LootExplosives, ref collectedCount_LootExplosives);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Gold", ref sortedCardList_LootGold, ref collectedCount_LootGold);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Guns", ref sortedCardList_LootGuns, ref collectedCount_LootGuns);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Lucky Charms", ref sortedCardList_LootLuckyCharms, ref collectedCount_LootLuckyCharms);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Valuables", ref sortedCardList_LootValuables, ref collectedCount_LootValuables);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Vehicles", ref sortedCardList_LootVehicles, ref collectedCount_LootVehicles);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Xmas", ref sortedCardList_LootXmas, ref collectedCount_LootXmas);
		BuildSortedCardList_Ability(ownedFIDwLtoLevel, "Zodiac", ref sortedCardList_LootZodiac, ref collectedCount_LootZodiac);
		BuildSortedCardList_Access(ref sortedCardList_Associates, ref collectedCount_Associates);
		BuildSortedCardList_Property(ref sortedCardList_Blueprints, ref collectedCount_Blueprints);

		int overallCollectedCount = 
			collectedCount_LootAnimals +
			collectedCount_LootAntiqueGuns +
			collectedCount_LootBlades +
			collectedCount_LootExplosives + 
			collectedCount_LootGold + 
			collectedCount_LootGuns + 
			collectedCount_LootLuckyCharms +
			collectedCount_LootValuables + 
			collectedCount_LootVehicles + 
			collectedCount_LootXmas + 
			collectedCount_LootZodiac +
			collectedCount_Associates +
			collectedCount_Blueprints;
		int overallAvailableCount =
			sortedCardList_LootAnimals.Count +
			sortedCardList_LootAntiqueGuns.Count +
			sortedCardList_LootBlades.Count +
			sortedCardList_LootExplosives.Count +
			sortedCardList_LootGold.Count +
			sortedCardList_LootGuns.Count +
			sortedCardList_LootLuckyCharms.Count +
			sortedCardList_LootValuables.Count +
			sortedCardList_LootVehicles.Count +
			sortedCardList_LootXmas.Count +
			sortedCardList_LootZodiac.Count +
			sortedCardList_Associates.Count +
			sortedCardList_Blueprints.Count;

		// Fraction collected across all pages. For example, 47 of 60 gives 0.783, shown as 78
		// after flooring.
		float percentOverallProgress = (float)overallCollectedCount / overallAvailableCount;
		// Flooring keeps an incomplete set below 100 (59 of 60 shows 98). An exact match is forced
		// to 100 so completion never depends on float rounding.
		int percentOverallProgressI = overallCollectedCount == overallAvailableCount ? 100 : Mathf.FloorToInt(percentOverallProgress * 100);
		uiTextBlockOverall.Text = TextManager.Msg("COLLECTION_OverallProgress").Replace("<VALUE>", percentOverallProgressI.ToString());
		progressBarOverall.SetValue(percentOverallProgress);
		progressBarOverall.SetValueBarColour(overallCollectedCount == overallAvailableCount ? colourProgressComplete : colourProgressIncomplete);

		pageLootAnimals.Populate("COLLECTION_Progress_Animals", sortedCardList_LootAnimals, collectedCount_LootAnimals);
		pageLootAntiqueGuns.Populate("COLLECTION_Progress_AntiqueGuns", sortedCardList_LootAntiqueGuns, collectedCount_LootAntiqueGuns);
		pageLootBlades.Populate("COLLECTION_Progress_Blades", sortedCardList_LootBlades, collectedCount_LootBlades);
		pageLootExplosives.Populate("COLLECTION_Progress_Explosives", sortedCardList_LootExplosives, collectedCount_LootExplosives);
		pageLootGold.Populate("COLLECTION_Progress_Gold", sortedCardList_LootGold, collectedCount_LootGold);
		pageLootGuns.Populate("COLLECTION_Progress_Guns", sortedCardList_LootGuns, collectedCount_LootGuns);
		pageLootLuckyCharms.Populate("COLLECTION_Progress_LuckyCharms", sortedCardList_LootLuckyCharms, collectedCount_LootLuckyCharms);
		pageLootValuables.Populate("COLLECTION_Progress_Valuables", sortedCardList_LootValuables, collectedCount_LootValuables);
		pageLootVehicles.Populate("COLLECTION_Progress_Vehicles", sortedCardList_LootVehicles, collectedCount_LootVehicles);
		pageLootXmas.Populate("COLLECTION_Progress_Xmas", sortedCardList_LootXmas, collectedCount_LootXmas);
		pageLootZodiac.Populate("COLLECTION_Progress_Zodiac", sortedCardList_LootZodiac, collectedCount_LootZodiac);
		pageAssociates.Populate(sortedCardList_Associates, collectedCount_Associates);
		pageBlueprints.Populate(sortedCardList_Blueprints, collectedCount_Blueprints);

		// Reset to top left.
		uiScrollViewer.SetFocusPosition(Vector3.zero);
		uiScrollViewer.SetTargetPosition(Vector3.zero);
		uiScrollViewer.ScrollPosition = Vector2.zero;
		uiTabBar.HighlightTab((int)activeTab);

		waitingForCardImages = true;
		UIHelper.ShowServerWaitDialog();
	}

	/// <summary>
	/// Maps each owned ability card's base ID, the part of friendlyID before the first '_', to its
	/// highest final level. The level is the number after the '_' plus the card's GetValue. For
	/// example, "X_3" with a value of 2 gives 5, and a later "X_2" with 1 gives 3, so 5 is kept.
	/// </summary>
	private void BuildOwnedAbilityCardLevels(out Dictionary<string, int> ownedFIDwLtoFinalLevel)
	{
		ownedFIDwLtoFinalLevel = new Dictionary<string, int>();
		Type abilityCardType = typeof(AbilityCard);
		foreach (var cardMeta in cardsList)
		{
			if (cardMeta.CardType() == abilityCardType)
			{
				CardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitionFromExternalID(cardMeta.externalID);
				if (cardDef != null)
				{
					string[] friendlyIDsplit = cardDef.friendlyID.Split('_');
					// Definitions whose friendlyID has no '_' are skipped. A non-numeric second
					// token makes Int32.Parse throw a FormatException.
					if (friendlyIDsplit.Length > 1)
					{
						string friendlyID = friendlyIDsplit[0];
						int level = System.Int32.Parse(friendlyIDsplit[1]);

						int finalLevel = level + cardMeta.GetValue();

						int existingFinalLevel;
						if (ownedFIDwLtoFinalLevel.TryGetValue(friendlyID, out existingFinalLevel))
						{
							if (finalLevel > existingFinalLevel)
							{
								ownedFIDwLtoFinalLevel[friendlyID] = finalLevel;
							}
						}
						else
						{
							ownedFIDwLtoFinalLevel[friendlyID] = finalLevel;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds one loot page's list: one entry per base ID among the ability definitions in uiGroup
	/// that are not filtered out. Owned base IDs carry their best level and unowned ones are blank.
	/// The entries are then sorted rarest first.
	/// </summary>
	private void BuildSortedCardList_Ability(Dictionary<string, int> ownedFIDwLtoFinalLevel, string uiGroup, ref List<CardDataV2> sortedCardList, ref int countCollected)
	{
		System.Type cardDefTypeFilter = typeof(AbilityCardDefinition);
		System.Type cardTypeFilter = typeof(AbilityCard);

		// Empty the list.
		sortedCardList.Clear();
		countCollected = 0;

		// Get all card definitions.
		IEnumerable<CardDefinition> cardDefs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions(cardDefTypeFilter);

		var sortedCardMap = new Dictionary<string, CardDataV2>(cardDefs.Count());

		// Build card map.
		foreach (var cardDef in cardDefs)
		{
			AbilityCardDefinition abilityCardDef = cardDef as AbilityCardDefinition;
			if (!(abilityCardDef != null))
			{
				continue; // not found.
			}

			if (MetaConstsManager.metaConsts.cardCollectionFilterOut.Contains(abilityCardDef.friendlyID))
			{
				continue; // is filtered.
			}

			if (abilityCardDef.uiGroup != uiGroup)
			{
				continue; // not found.	
			}

			// Target ID
			string[] tokens = abilityCardDef.friendlyID.Split('_');
			string targetfriendlyID = tokens[0];

			int levelUpgraded;
			// Every variant of an owned base ID writes the same level-based entry. The rarity
			// therefore comes from the last variant definition met.
			if (ownedFIDwLtoFinalLevel.TryGetValue(targetfriendlyID, out levelUpgraded))
			{
				CardDataV2 data = new CardDataV2();
				data.rarity = (CardRarity)EnumHelper.EnumIntValue(typeof(CardRarity), abilityCardDef.rarity);
				// Levels above 5 are split into 5 plus the excess. For example, level 7 gives
				// "<base>_5:2", while level 4 gives "<base>_4".
				if (levelUpgraded > 5)
				{
					data.friendlyID = string.Format("{0}_5:{1}", targetfriendlyID, levelUpgraded - 5);
				}
				else
				{
					data.friendlyID = string.Format("{0}_{1}", targetfriendlyID, levelUpgraded);
				}
				sortedCardMap[targetfriendlyID] = data;
			}
			else if (!sortedCardMap.ContainsKey(targetfriendlyID))
			{
				// Create "blank entry" since this is the first card variation we've seen of this type that the player has a right to see already.
				CardDataV2 data = new CardDataV2();
				data.rarity = (CardRarity)EnumHelper.EnumIntValue(typeof(CardRarity), abilityCardDef.rarity);
				data.friendlyID = string.Empty;
				sortedCardMap[targetfriendlyID] = data;
			}
		}

		sortedCardList = new List<CardDataV2>(sortedCardMap.Count);

		// Fill list.
		foreach (var kvp in sortedCardMap)
		{
			sortedCardList.Add(kvp.Value);
			if (kvp.Value.friendlyID.Length > 0)
			{
				++countCollected;
			}
		}

		// Do a quick sort to make the most impressive (rarest) card the most prominent.
		sortedCardList.Sort((CardDataV2 x, CardDataV2 y) => y.rarity.CompareTo(x.rarity));
	}

	private void BuildSortedCardList_Access(ref List<CardData> sortedCardList, ref int countCollected)
	{
		// Associates keep quantities, so owned copies show as "xN".
		BuildSortedCardList(typeof(AccessCardDefinition), cardsList, true, ref sortedCardList, ref countCollected);
	}

	private void BuildSortedCardList_Property(ref List<CardData> sortedCardList, ref int countCollected)
	{
		BuildSortedCardList(typeof(PropertyCardDefinition), cardsList, false, ref sortedCardList, ref countCollected);
	}

	/// <summary>
	/// Builds a v1 list for one definition type: owned copies are counted per externalID, then
	/// merged per base ID across variants, with unowned base IDs added as blanks. The list is
	/// sorted rarest first and the owned entries are counted.
	/// </summary>
	private void BuildSortedCardList(System.Type cardDefTypeFilter, List<MetaCard> cardsList, bool includeQuantity, ref List<CardData> sortedCardList, ref int countCollected)
	{
		System.Type cardTypeFilter = MonoSingletonAuto<CardDefinitionManager>.Instance.CardTypeFromDefinitionType(cardDefTypeFilter);

		// Empty the list.
		sortedCardList.Clear();
		countCollected = 0;

		// Count cards by externalID.
		var countMap = new Dictionary<int, int>();
		foreach (var card in cardsList)
		{
			if (card.CardType() == cardTypeFilter)
			{
				// Access cards count by their value and any other card counts as 1. For example,
				// access cards with values 2 and 3 under one ID give 5.
				int quantity = (card.CardType() == typeof(AccessCard)) ? card.GetValue() : 1;

				int currentCount;
				if (countMap.TryGetValue(card.externalID, out currentCount))
				{
					currentCount += quantity;
				}
				else
				{
					currentCount = quantity;
				}

				countMap[card.externalID] = currentCount;
			}
		}

		// Order cards by friendlyID.
		IEnumerable<CardDefinition> cardDefs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions(cardDefTypeFilter);
		var sortedCardMap = new Dictionary<string, CardData>(cardDefs.Count());
		foreach (var cardDef in cardDefs)
		{
			if (MetaConstsManager.metaConsts.cardCollectionFilterOut.Contains(cardDef.friendlyID))
			{
				continue;
			}

			// Base ID
			string[] tokens = cardDef.friendlyID.Split('_');
			string baseFriendlyID = tokens[0];

			int count;
			if (countMap.TryGetValue(cardDef.externalID, out count))
			{
				CardData data;
				// Adds to an existing entry, which may be a blank. Its count grows from 0 and it
				// takes this variant's externalID, so a blank seen first still becomes owned.
				if (sortedCardMap.TryGetValue(baseFriendlyID, out data))
				{
					data.count += count;
					data.externalID = cardDef.externalID;
				}
				else
				{
					data = new CardData() { count = count, externalID = cardDef.externalID, rarity = (CardRarity)EnumHelper.EnumIntValue(typeof(CardRarity), cardDef.rarity) };
				}

				// With quantities off, an owned entry always shows a count of 1, so no "xN" text
				// appears.
				if (!includeQuantity)
				{
					data.count = 1;
				}

				sortedCardMap[baseFriendlyID] = data;
			}
			else if (!sortedCardMap.ContainsKey(baseFriendlyID))
			{
				// Create "blank entry" since this is the first card variation we've seen of this type that the player has a right to see already.
				sortedCardMap[baseFriendlyID] = new CardData() { count = 0, externalID = -1, rarity = (CardRarity)EnumHelper.EnumIntValue(typeof(CardRarity), cardDef.rarity)};
			}
		}
		sortedCardList = new List<CardData>(sortedCardMap.Count);
		foreach (var kvp in sortedCardMap)
		{
			sortedCardList.Add(kvp.Value);
			// Blanks carry -1, so only merged owned entries with a positive externalID are counted
			// as collected.
			if (kvp.Value.externalID > 0)
			{
				++countCollected;
			}
		}

		// Do a quick sort to make the most impressive (rarest) card the most prominent.
		sortedCardList.Sort((CardData x, CardData y) => y.rarity.CompareTo(x.rarity));
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	protected override string[] DoEnumerateScenes()
	{
		// The single scene this mode loads, also used for camera and UI root lookups.
		return new string[] { modeScene };
	}
}
