/*
 * Drives the map panel for a rival player's base in player-versus-player play. Bind finds the
 * panel's controls by name and hides it. Show reads the enemy base's state, rewards, penalties and
 * attack cost into the panel and stores the cash figures in fields. While the panel is open,
 * Update keeps the highlight and the new-enemy button current. Attack is a chain of checks
 * (shield, health, cash cap) in which each step either opens a confirmation dialog whose action
 * calls the next step, or calls the next step directly. The last step spends the attack cost and
 * starts the mission coroutine.
 */
using UnityEngine;
using System;

/// <summary>
/// Extension of <see cref="MenuMode_MainMenu"/> to show UI for PVP enemy property overview.
/// </summary>
public sealed partial class MenuMode_MainMenu : MenuMode {

	public sealed partial class MapUI
	{
		private sealed partial class PVPEnemyPropertyOptionsUI : PropertyOptionsUIBase
		{
			/// <summary>
			/// Set from the server's attack-cost string in Show. ProceedWithAttack_AttemptPurchase
			/// charges this amount. It stays 0 when the cost string has no cash entry.
			/// </summary>
			private int costToAttackInCash;
			/// <summary>
			/// Cash reward parsed from the base's Rewards in Show. ProceedWithAttack_CheckCashCap
			/// adds it to the player's cash to test the cap.
			/// </summary>
			private int cashAwardedForWin;

			private XUIButton buttonAttack = new XUIButton();
			private XUIButton buttonNewEnemy = new XUIButton();
			private XUIButton buttonProfile = new XUIButton();

			private UIImage uiImageLevelBar;
			private UITextBlock uiTextBlockLevel;
			private UISystemText uiSystemTextName;
			private UITextBlock uiTextBlockTrophyCount;
			private UITextBlock uiTextBlockCash;
			private UITextBlock uiTextBlockAttackCost;
			private UITextBlock uiTextBlockTrophyWon;
			private UITextBlock uiTextBlockTrophyLost;

			private UIBorder uiBorderNewEnemySearch;
			
			private UIGrid uiGridSafehouseOccupied;
			private UIGrid uiGridSafehouseEmpty;

			/// <summary>
			/// Base shown by the last successful Show. Update and the attack callback read it, so
			/// it must be set before the panel becomes active.
			/// </summary>
			private MetaPvPBase pvpEnemyBase;

			/// <summary>
			/// Map icon whose material is pulsed while the panel is open and reset on close.
			/// </summary>
			private ResourceItemRaw resourceItem;

			public void Bind(GameObject goRoot)
			{
				base.Bind(goRoot);

				// The profile button uses the graphic animation style, while the two action
				// buttons animate their border colours.
				buttonAttack.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: Attack"), OnClickAttack, XUIButton.StateType.AnimateBorderColours);
				buttonNewEnemy.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: NewEnemy"), OnClickNewEnemy, XUIButton.StateType.AnimateBorderColours);
				buttonProfile.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: Menu"), OnClickViewProfile, XUIButton.StateType.AnimateGraphics);

				buttonAttack.InstallEventHandlers();
				buttonNewEnemy.InstallEventHandlers();
				buttonProfile.InstallEventHandlers();

				uiImageLevelBar = Helper.FindInChildren<UIImage>(this.goRoot, "Image: LevelBar");
				
				uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Level");
				uiSystemTextName = Helper.FindInChildren<UISystemText>(this.goRoot, "SystemText: Name");
				uiTextBlockTrophyCount = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Trophy Count");
				uiTextBlockCash = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Loot Value");
				uiTextBlockAttackCost = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Attack Cost");
				uiTextBlockTrophyWon = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Win Value");
				uiTextBlockTrophyLost = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Defeat Value");
				
				uiBorderNewEnemySearch = Helper.FindInChildren<UIBorder>(this.goRoot, "Border: New Enemy Search");
				
				uiGridSafehouseOccupied = Helper.FindInChildren<UIGrid>(this.goRoot, "Grid: SafehouseOccupied");
				uiGridSafehouseEmpty = Helper.FindInChildren<UIGrid>(this.goRoot, "Grid: SafehouseEmpty");

				// The panel starts hidden; Show makes it visible through ShowUI.
				this.goRoot.SetActive(false);
			}

			public void Show(PVPEnemyBaseUI pvpBaseUI, bool forceUpdate)
			{

				// An open panel is redrawn only when forced, so repeated selection of the same
				// base does not rebuild it.
				if (isActive && !forceUpdate) {
					return;
				}

				pvpEnemyBase = pvpBaseUI.PVPBase();
				// With no base behind the map icon, the panel is not shown and earlier field
				// values are kept.
				if (pvpEnemyBase == null) {
					return;
				}

				resourceItem = pvpBaseUI.resourceItem;

				// The figures are reset so that values from a previously shown base cannot carry
				// over when this base lists no cash reward or cost.
				costToAttackInCash = 0;
				cashAwardedForWin = 0;

				// Empty and destroyed bases show only the empty-safehouse grid. Their name, level
				// and reward fields are not refreshed.
				if (pvpEnemyBase.State == MetaPvPBaseState.Empty || pvpEnemyBase.State == MetaPvPBaseState.Destroyed) {
					uiGridSafehouseOccupied.Visibility = UIElement.VisibilityType.Hidden;
					uiGridSafehouseEmpty.Visibility = UIElement.VisibilityType.Visible;
				} else {
					uiGridSafehouseOccupied.Visibility = UIElement.VisibilityType.Visible;
					uiGridSafehouseEmpty.Visibility = UIElement.VisibilityType.Hidden;

					if (pvpEnemyBase.State == MetaPvPBaseState.Destroyed) {
						// just the EMPTY label is enough ---------------------------------------------------
						return;
					}						

					uiSystemTextName.Text = pvpEnemyBase.Name.text;
					uiTextBlockTrophyCount.Text = pvpEnemyBase.Trophies.ToString();

					// The level comes from the enemy's XP. Rank is derived from the level and sets
					// the bar's colour, and the bar's fill is the progress within that rank.
					int level = PlayerPromotionData.GetLevel(pvpEnemyBase.XP);
					int rank = MenuMode_Helpers.GetRank(level);
					uiImageLevelBar.FillAmount = MenuMode_Helpers.GetNormalisedRankProgress(level);
					uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank);
					uiTextBlockLevel.Text = level.ToString();

					// Defaults shown when no matching reward or penalty entry exists.
					uiTextBlockCash.Text = "0";
					uiTextBlockTrophyWon.Text = "0";
					uiTextBlockTrophyLost.Text = "0";

					// Loot and Trophy won display
					if (pvpEnemyBase.Rewards != null) {
						// Entries are "kind:amount" strings. For example, "commodityCash:500"
						// shows 500 and sets cashAwardedForWin to 500. If several entries match,
						// the last one wins, and splits[1] must parse as an integer for
						// Convert.ToInt32.
						foreach (string rewards_entry in pvpEnemyBase.Rewards) {
							// See what is in the reward list - only set up for cash and trophies for now
							if (rewards_entry.Contains("commodityCash")) {
								string[] splits = rewards_entry.Split(':');
								uiTextBlockCash.Text = splits[1];
								cashAwardedForWin = Convert.ToInt32(splits[1]);
							} else if (rewards_entry.Contains("commodityTrophy")) {
								string[] splits = rewards_entry.Split(':');
								uiTextBlockTrophyWon.Text = splits[1];
							}
						}
					}
					// Trophy lost display
					if (pvpEnemyBase.Penalties != null) {
						foreach (string penalties_entry in pvpEnemyBase.Penalties) {
							if (penalties_entry.Contains("commodityTrophy")) {
								string[] splits = penalties_entry.Split(':');
								// A penalty entry such as "commodityTrophy:12" is displayed as
								// "-12".
								uiTextBlockTrophyLost.Text = "-" + splits[1];
							}
						}
					}

					// Read the cash cost off the server for attacking
					string attackCost = PlayerMapManager.GetPVPEnemyAttackCost();
					// Without a cash entry, the cost text keeps whatever it last showed and
					// costToAttackInCash stays 0, so the attack is charged nothing.
					if (attackCost.Contains("commodityCash")) {
						string[] splits = attackCost.Split(':');
						uiTextBlockAttackCost.Text = splits[1];
						costToAttackInCash = Convert.ToInt32(splits[1]);
					}

					// A new enemy can be searched for only once the base is Active and its
					// timestamp has passed. Update repeats this check each frame, so the button
					// enables itself while the panel is open.
					bool bSearchTimePassed = ((pvpEnemyBase.State == MetaPvPBaseState.Active && pvpEnemyBase.TimeStamp.IsInThePast()));
					buttonNewEnemy.EnableButton(bSearchTimePassed);
					if(pvpBaseUI.PVPBase().State == MetaPvPBaseState.Destroyed) {
						buttonAttack.EnableButton(false);
					} else {
						buttonAttack.EnableButton(true);
					}
				}

				uiBorderNewEnemySearch.gameObject.SetActive(false);

				ShowUI();
			}

			/// <summary>
			/// base.Update runs first, even when the panel is closed. Only the panel's own work is
			/// skipped when it is inactive.
			/// </summary>
			public override void Update()
			{
				base.Update();
				
				if (isActive == false) {
					return;
				}

				if (resourceItem != null) {
					UpdateHighlight(resourceItem.buildingMaterial, resourceItem.uiIconImage);
				}

				// Re-evaluated every frame so the new-enemy button becomes enabled as soon as the
				// base's timestamp passes.
				bool bSearchTimePassed = ((pvpEnemyBase.State == MetaPvPBaseState.Active && pvpEnemyBase.TimeStamp.IsInThePast()));
				buttonNewEnemy.EnableButton(bSearchTimePassed);
			}

			public override void CloseUI()
			{
				if (isActive == false) {
					return;
				}

				base.CloseUI();

				// Restores the icon's material after the base class has closed the panel.
				ResetHighlight(resourceItem.buildingMaterial, resourceItem.uiIconImage);
			}

			public override void Shutdown()
			{
				buttonAttack.RestoreToOriginal();
				buttonNewEnemy.RestoreToOriginal();
				buttonProfile.RestoreToOriginal();

				base.Shutdown();
			}

			/// <summary>
			/// True while any of the panel's three buttons is held down.
			/// </summary>
			public bool IsButtonPressed()
			{
				bool result = buttonAttack.GetUIButton().State == UIControl.StateType.Pressed
				           || buttonNewEnemy.GetUIButton().State == UIControl.StateType.Pressed
				           || buttonProfile.GetUIButton().State == UIControl.StateType.Pressed;
				return result;
			}

			// ----------------------------------------------------------------------------
			// ATTACKING
			// ----------------------------------------------------------------------------
			private void OnClickAttack(UIControl uiControl) {
				// Does the shield have some time left before it drops at the end of the battle?
				bool showWarning = false;
				if (MonoSingletonAuto<ProfileManager>.Instance.PvpData != null) {
					// The warning shows when the server time is still at least one hour before
					// ShieldTime. For example, with ShieldTime 15:00 and server time 13:30, the
					// reference is 14:00 and 30 minutes remain, so the warning shows. At 14:30 the
					// span is negative and the attack proceeds.
					DateTime shieldTakenTime = MonoSingletonAuto<ProfileManager>.Instance.PvpData.ShieldTime.Time() - TimeSpan.FromHours(1);
					TimeSpan timeTilReset = shieldTakenTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
					if (timeTilReset.TotalSeconds >= 0) {
						showWarning = true;
					}
				}
				if (showWarning) {
					ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
					// If the dialog cannot be found or its camera cannot be set, the warning is
					// skipped and the chain continues directly.
					if (popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
						popup.SetActionHandler(delegate(UIControl button){
							ProceedWithAttack_CheckHealth();
						}, true);
						// Only the first button continues the attack. The second button and
						// closing the dialog end the chain.
						popup.SetAction2Handler(null, true);
						popup.SetCloseHandler(null, true);
						popup.InvokeDialogForText2Button(TextManager.Msg("PVP_AttackWillLoseShield_Title"),
						                                 TextManager.Msg("PVP_AttackWillLoseShield_Desc"),
						                                 TextManager.Msg("PVP_AttackWillLoseShield_ButtonText"),
						                                 TextManager.Msg("PVP_AttackWillLoseShield_ButtonText2"));
						return;
					}
				}
				ProceedWithAttack_CheckHealth();
			}

			/// <summary>
			/// A health below 0.1 of maximum, for example 0.05, brings up the warning dialog.
			/// Otherwise the chain goes straight on to the cash-cap check.
			/// </summary>
			private void ProceedWithAttack_CheckHealth() {
				// If the player has low health, check if they want to be healed before continuing - they may want to buy multiple items at the load-out screen
				if (MenuMode_Helpers.GetNormalisedHealth() < 0.1f) {
					// Player has low health
					ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if(popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
						// Choosing to heal opens the health dialog and does not resume the attack,
						// so the player must press Attack again.
						popup.SetActionHandler(delegate(UIControl button){
							// Player wants to heal, so show health dialog
							ModalHealthDialog healthDialog = ModalHealthDialog.FindDialogObject("UI");
							if (healthDialog != null && healthDialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
								healthDialog.InvokeDialog();
							}
						}, true);
						popup.SetAction2Handler(delegate(UIControl button){
							// Player wants to play with low health, so proceed with attack
							ProceedWithAttack_CheckCashCap();
						}, true);
	                    popup.SetCloseHandler(null, true);
						popup.InvokeDialogForText2Button(TextManager.Msg("HEALTH_Warning_Title"),
						                                 TextManager.Msg("HEALTH_Warning"),
						                                 TextManager.Msg("HEALTH_Warning_OK"),
						                                 TextManager.Msg("HEALTH_Warning_PlayAnyway"));
						return;
					}					
				}
				// Player has enough health, so proceed with attack
				ProceedWithAttack_CheckCashCap();
			}

			/// <summary>
			/// The attack is allowed only while cash plus the expected win stays below the cap. For
			/// example, 900 cash plus a 200 award against a cap of 1000 gives 1100, which is not
			/// below 1000, so the dialog appears. Its action still continues to the purchase, and
			/// closing the dialog stops the chain.
			/// </summary>
			private void ProceedWithAttack_CheckCashCap() {
				// don't PvP if the player will be at cash cap after attacking
				int cashCap = MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
				bool bAllowPVP = MonoSingletonAuto<ProfileManager>.Instance.Cash() + cashAwardedForWin < cashCap;
				if (!bAllowPVP) {
					ModalDialog popup = ModalDialog.FindDialogObject("UIRoot:Dialog");
					if (popup != null && popup.SetDialogCamera(MenuController.CurrentPrimaryMenuScene())) {
						popup.SetActionHandler(delegate(UIControl button){
							ProceedWithAttack_AttemptPurchase();
						}, true);
						popup.SetCloseHandler(null, true);
						popup.InvokeDialogForText(TextManager.Msg("PVP_AttackCashCap_Title"), TextManager.Msg("PVP_AttackCashCap_Desc"), TextManager.Msg("PVP_AttackCashCap_ButtonText"));
						return;
					}
				}
				ProceedWithAttack_AttemptPurchase();
			}

			private void ProceedWithAttack_AttemptPurchase() {

				// Charges costToAttackInCash, which may be 0. pvpEnemyBase is read when the
				// callback runs, not when Attack was pressed. The coroutine runs on the
				// MenuController instance, and the mission used is the first entry in
				// pvpMissionUIDs.
				MenuMode_Helpers.AttemptPurchaseWithCash(costToAttackInCash, (bool purchaseCancelled) => {
					if (purchaseCancelled == false) {
						UIHelper.ShowServerWaitDialog(0f);
						string mission_UID = MetaConstsManager.metaConsts.pvpMissionUIDs[0];
						MonoSingleton<MenuController>.Instance.StartCoroutine(EnterPVPMission_Async(pvpEnemyBase.InternalID, pvpEnemyBase.ProfileID, pvpEnemyBase.Name, mission_UID));
					}
				}, false);
			}
		}
	}
}
