/*
 * Drives the main-menu map widgets for one state plot. NotificationItem places pooled particle
 * effects and a floating gold number at a plot's on-screen position. ResourceItem.InstallUI sorts
 * a MetaPlot into a ResourceState and compares that state, the collectable count, cash-full,
 * shield and extortion flags with the lastGood snapshot. It rebuilds icons, materials and progress
 * widgets only when one of these differs. Every call with a set-up map then refreshes progress
 * values and moves the floating income text. The first time a plot is seen as complete without its
 * reward taken, one collect request is sent, and its callback plays effects and advances
 * tutorials.
 */
using System;
using UnityEngine;
using Fabric;
using ZALVATIA;

public sealed partial class MenuMode_MainMenu : MenuMode
{
    public sealed partial class MapUI
    {
        public sealed partial class StateUIData
        {
            public sealed partial class NotificationItem
            {
                /// <summary>
                /// Each state has an explicit integer from 0 to 5, so the number a value casts to
                /// does not depend on member order.
                /// </summary>
                private enum NotificationState
                {
                    Nothing = 0x0,
                    ForPurchase = 0x1,
                    Tribute = 0x2,
                    Chest = 0x3,
                    Unknown = 0x4,
                    Clicked = 0x5
                }

                /// <summary>
                /// Points the tutorial arrow at the value button. The button's origin is turned
                /// into world space, and its depth is passed as floor(1 - z). For example, z = 0.3
                /// gives floor(0.7) = 0, and z = -2 gives 3, so buttons nearer the camera in
                /// negative z get a larger arrow depth.
                /// </summary>
                public void TrackValueWithTutorialArrow()
                {
                    Vector3 vector = this.uiValueButton.transform.TransformPoint(Vector3.zero);
                    UITutorialArrow.Track3D(this.uiValueButton, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Absolute, Mathf.FloorToInt(1f - vector.z), 0.02f, new Vector2(0.5f, 1f), 14, new Vector3(25f, 0f, 0f));
                }

                /// <summary>
                /// Spawns a pooled effect at a world position and pins it to the effect attach root
                /// in pixel coordinates measured from the screen centre. Any
                /// ParticlePositionAttractor on the effect is aimed at goAttractorTarget. Nothing
                /// is spawned while a modal UI is up.
                /// </summary>
                private void PlayEffect(GameObject goPrefab, GameObject goAttractorTarget, Vector3 effectRootPosition)
                {
                    if (UIRoot.IsModalActive())
                    {
                        return;
                    }
                    // The pool can return null, so placement and attractor setup happen only when
                    // an instance comes back.
                    GameObject gameObject = SceneManager.ObjectPools.Instantiate(goPrefab, false);
                    if (gameObject != null)
                    {
                        // The screen point counts from the bottom-left corner, so half the screen
                        // is subtracted to centre it. On a 1920x1080 screen, point (960, 540)
                        // becomes (0, 0) and (1200, 300) becomes (240, -240). The depth in z is
                        // kept as it is.
                        Vector3 vector = this.mapCamera.WorldToScreenPoint(effectRootPosition);
                        vector.x -= 0.5f * (float)Screen.width;
                        vector.y -= 0.5f * (float)Screen.height;
                        // The instance is parented first, so the local position, rotation and
                        // scale set next are relative to goEffectAttachRoot. Rotation and scale
                        // are reset because a pooled object may keep values from its last use.
                        Helper.SetParentLocal(gameObject, this.goEffectAttachRoot.transform);
                        gameObject.transform.localPosition = vector;
                        gameObject.transform.localEulerAngles = Vector3.zero;
                        gameObject.transform.localScale = Vector3.one;
                        Helper.SetLayer(gameObject, 13, true);
                        ParticlePositionAttractor particlePositionAttractor = gameObject.GetComponent<ParticlePositionAttractor>();
                        if (particlePositionAttractor != null)
                        {
                            particlePositionAttractor.Target = goAttractorTarget;
                        }
                        // GetComponentsInChildren also returns the root object's own component, so
                        // this loop covers the root as well as every child emitter.
                        ParticlePositionAttractor[] componentsInChildren = gameObject.GetComponentsInChildren<ParticlePositionAttractor>();
                        foreach (ParticlePositionAttractor particlePositionAttractor2 in componentsInChildren)
                        {
                            particlePositionAttractor2.Target = goAttractorTarget;
                        }
                    }
                }

                /// <summary>
                /// Converts a world position into the offset space used by the text block. X is
                /// measured from the screen centre, Y is flipped so it grows downward from the
                /// centre, and the result is divided by the UI definition scalar. Example on
                /// 1920x1080 with scalar 2: screen (1200, 800) gives (240, -260), which becomes
                /// (120, -130).
                /// </summary>
                private Vector3 GetScreenSpacePos(Vector3 pos)
                {
                    Vector3 vector = this.mapCamera.WorldToScreenPoint(pos);
                    vector.x -= 0.5f * (float)Screen.width;
                    vector.y = -vector.y + 0.5f * (float)Screen.height;
                    vector /= UIManager.DefinitionScalar;
                    return vector;
                }

                /// <summary>
                /// Shows collected gold: a particle burst flies from the safe model to the
                /// top-strip gold counter, the amount floats above the plot, and the sound event is
                /// posted. Zero or negative amounts do nothing at all.
                /// </summary>
                public void PlayEffectGold(int gainedGold)
                {
                    if (gainedGold > 0)
                    {
                        // HD definitions use the X2 prefab variant; all others use the standard
                        // gold prefab.
                        GameObject prefabMapIconGold = ((UIManager.Definition == UIDefinition.HD) ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectGoldX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectGold);
                        // The burst starts 0.3 world units right and up from the safe model's
                        // origin, while the text uses the unshifted position.
                        Vector3 effectOffset = new Vector3(0.3f, 0.3f, 0f);
                        PlayEffect(prefabMapIconGold, ModalTopStripDialog.GetGoldRootObject(), this.goSafeModel.transform.position + effectOffset);
                        // Resetting the distance restarts the rise-and-fade animation that
                        // InstallUI advances on each call while the text block is active.
                        this.incomeValueDistance = 0f;
                        Vector3 screenSpacePos = GetScreenSpacePos(this.goSafeModel.transform.position);
                        this.uiTextBlockIncomeValue.Text = gainedGold.ToString();
                        this.uiTextBlockIncomeValue.FontColour = MenuMode_MainMenu.MapUI.StateUIData.NotificationItem.incomeValueColourGold;
                        this.uiTextBlockIncomeValue.Offset = new Vector2(screenSpacePos.x, screenSpacePos.y);
                        this.uiTextBlockIncomeValue.gameObject.SetActive(value: true);
                        // The safe model may have no TimelineController. The implicit bool check
                        // skips the End range when the component is missing or destroyed.
                        TimelineController component = this.goSafeModel.GetComponent<TimelineController>();
                        if ((bool)component)
                        {
                            component.PlayRange("End");
                        }
                        Fabric.EventManager.Instance.PostEvent("Hud/CollectGold");
                    }
                }

                /// <summary>
                /// Removes everything parented under goEffectAttachRoot, which covers every
                /// instance PlayEffect placed there, including effects still playing.
                /// </summary>
                public void KillPlayingEffects()
                {
                    Helper.DestroyAllChildren(this.goEffectAttachRoot);
                }
            }

            public sealed partial class ResourceItem : MenuMode_MainMenu.MapUI.ResourceItemRaw
            {
                /// <summary>
                /// GetResourceState never returns Unknown, so the first full install always differs
                /// from this value and always rebuilds the widgets.
                /// </summary>
                private ResourceState lastGoodResourceState = ResourceState.Unknown;
                public int stateIndex;
                /// <summary>
                /// Starting at -1 makes the first comparison with a real non-negative count fail,
                /// which forces a rebuild.
                /// </summary>
                private int lastGoodItemsToCollect = -1;
                private bool lastGoodCashFull = false;
                private bool lastGoodShieldState = false;
                private ExtortionState lastGoodExtortionState;
                private DateTime lastCollectionTime = DateTime.Now;
                /// <summary>
                /// Set while a plot-collect request is in flight. It stops repeated InstallUI calls
                /// from sending the same request again before the callback runs.
                /// </summary>
                private bool inPlotCollectReward = false;
                /// <summary>
                /// Speed of the floating income text in offset units per second. Together with the
                /// 40 maximum below, the text takes 1 second to finish: 0.5 s fully opaque, then
                /// 0.5 s fading out.
                /// </summary>
                private static float incomeValueTimeScaler = 40f;
                private static float incomeValueMaxDistance = 40f;
                /// <summary>
                /// True when the last rebuild found a Gacha or Extortion building with readable
                /// progress. The per-call refresh updates the progress bar only while this is set.
                /// </summary>
                private bool showCollectionProgress;
                private float incomeValueDistance = 0f;
                private static Color incomeValueColourBankrupt = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                private static Color incomeValueColourCash = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                private static Color incomeValueColourGold = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                private static Color incomeValueColourXP = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                /// <summary>
                /// Red is used for build and gacha progress, and for extortion progress at or below
                /// the safe threshold. Green is used for extortion progress above it.
                /// </summary>
                private static Color progressSpinnerColourRed = new Color32(230, 76, 60, 255);
                private static Color progressSpinnerColourGreen = new Color32(37, 173, 96, 255);
                /// <summary>
                /// Bit flags combined with | and removed with &amp;~. Every change is part of the
                /// snapshot compared in InstallUI, so flipping a flag from outside forces the next
                /// full install to rebuild.
                /// </summary>
                public ExtortionState extortionState;

                /// <summary>
                /// InternalUpgrading is never produced by GetResourceState. Setting it makes the
                /// next full install see a state change, and if the plot is then Complete, the
                /// first-completion reward check runs again.
                /// </summary>
                public void FlagAsUpgrading()
                {
                    lastGoodResourceState = ResourceState.InternalUpgrading;
                }

                /// <summary>
                /// Checks run in a fixed order, and the first match wins. A null plot gives
                /// Nothing, an ExternalID of 0 gives EmptyPlot, an upgrade time already passed
                /// gives Complete, and anything else gives InProgress. So a plot with ExternalID 0
                /// counts as empty even if its upgrade time has passed.
                /// </summary>
                private ResourceState GetResourceState(MetaPlot plotData)
                {
                    if (plotData == null)
                        return ResourceState.Nothing;

                    if (plotData.ExternalID == 0)
                        return ResourceState.EmptyPlot;

                    if (plotData.TimeTillUpgrade.IsInThePast())
                        return ResourceState.Complete;

                    return ResourceState.InProgress;
                }

                /// <summary>
                /// Refreshes the extortion progress circle from the plot's resource progress. The
                /// value is updated only for a non-null plot whose progress can be read.
                /// </summary>
                public void UpdateExtortionUI(MetaPlot plotData, bool currentCashFull)
                {
                    float valuePercent;
                    string timeText;
                    if ((plotData != null) && PlayerMapManager.GetResourceProgress(plotData, out valuePercent, out timeText))
                    {
                        progressCircle.SetValue(valuePercent);
                        progressCircle.Update();
                    }

                    // If the ClickedBeforeExtortion or BeingExtorted bit is set, the circle is
                    // forced visible and white. This overrides callers that hid it or tinted it
                    // red just before.
                    if ((extortionState & (ExtortionState.ClickedBeforeExtortion | ExtortionState.BeingExtorted)) != ExtortionState.Default)
                    {
                        progressCircle.SetActive(true);
                        progressCircle.SetValueBarColour(Color.white);
                    }
                }

                /// <summary>
                /// The base class receives the index and both attach roots. The map camera is kept
                /// here for every world-to-screen conversion in the effect and text placement.
                /// </summary>
                public ResourceItem(int stateIndex, Camera mapCamera, GameObject goEffectAttachRoot, GameObject goUIEffectAttachRoot)
                    : base(stateIndex, goEffectAttachRoot, goUIEffectAttachRoot)
                {
                    this.stateIndex = stateIndex;
                    this.mapCamera = mapCamera;
                }

                /// <summary>
                /// Has three paths. With the map not yet set up, only the pick-home-state view is
                /// drawn, and the method returns. With fullInstall, the widgets are rebuilt if the
                /// state snapshot changed, and then progress values are refreshed. After either the
                /// fullInstall path or neither, the floating income text is animated.
                /// </summary>
                public void InstallUI(MetaPlot plotData, bool currentCashFull, bool fullInstall)
                {
                    // Before setup, every plot shows its 3D item with a hidden icon, and the
                    // income, bankrupt and progress widgets are turned off.
                    if (!PlayerMapManager.GetMapIsSetup())
                    {
                        uiIconImage.Scale = new Vector2(0.8f, 0.8f);
                        uiIconImage.Visibility = UIElement.VisibilityType.Hidden;

                        uiElementBankrupt.gameObject.SetActive(false);
                        uiElementHasIncome.gameObject.SetActive(false);
                        uiElementProgressRoot.gameObject.SetActive(false);
                        go3DMapItem.gameObject.SetActive(true);
                        uiRoot.gameObject.SetActive(true);
                        // If this is the selected item, flash it.
                        if (stateIndex == MenuMode_MainMenu.MapUI.selectedPickHomeStateIndex)
                        {
                            // The sine goes from 0 to 1 and the tint and scale factor from 0.5 to
                            // 1.5. With speed 5, one cycle takes 2π/5, about 1.26 s. At time 0 the
                            // factor is exactly 1.0.
                            float period = 5.0f;
                            float time = (Mathf.Sin(Time.time * period) * 0.5f) + 0.5f;
                            float increment = 0.5f + time * 1.0f;
                            if (buildingMaterial != null)
                            {
                                buildingMaterial.SetColor("_TintColor", new Color(increment, increment, increment, 1.0f));
                                buildingMaterial.SetVector("_Scale", new Vector4(increment, increment, increment, 1.0f));
                            }
                        }
                        else if (stateIndex == MetaConstsManager.metaConsts.pvpMexicoPlotID)
                        {
                            // The PvP plot is compared by state index here, and its whole UI root
                            // is hidden while a home state is being picked.
                            this.uiRoot.gameObject.SetActive(false);
                        }
                        else
                        {
                            uiIconImage.TintColour = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                            if (buildingMaterial != null)
                            {
                                // Plots that are not selected get a mid-grey tint and unit scale.
                                // This clears any flashing left on a plot that was selected
                                // before.
                                buildingMaterial.SetColor("_TintColor", new Color32(0x80, 0x80, 0x80, 0xFF));
                                buildingMaterial.SetVector("_Scale", Vector4.one);
                            }
                        }
                        return;
                    }
                    else if (fullInstall)
                    {
                        // The shield counts only while more than one hour of it remains. A shield
                        // ending 3 hours from server time gives a 2 hour gap and counts. One
                        // ending in 30 minutes gives -30 minutes and does not count. Plots other
                        // than PvP never have a shield.
                        bool bHasShield = false;
                        if (plotData != null && plotData.ID == MetaConstsManager.metaConsts.pvpMexicoPlotID)
                        {
                            if (MonoSingletonAuto<ProfileManager>.Instance.PvpData != null)
                            {
                                DateTime shieldTime = MonoSingletonAuto<ProfileManager>.Instance.PvpData.ShieldTime.Time() - TimeSpan.FromHours(1.0);
                                TimeSpan diff = shieldTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
                                if (diff.TotalSeconds >= 0.0)
                                {
                                    bHasShield = true;
                                }
                            }
                        }

                        // Any change in state, collectable count, cash-full, shield or extortion
                        // flags triggers the rebuild below. When all five match the snapshot, the
                        // code goes straight to the per-call refresh.
                        ResourceState newResourceState = GetResourceState(plotData);
                        int newItemsToCollect = PlayerMapManager.GetPlotResourcesForCollection(plotData);
                        if ((newResourceState != this.lastGoodResourceState) || (newItemsToCollect != this.lastGoodItemsToCollect) || (currentCashFull != this.lastGoodCashFull) || (bHasShield != this.lastGoodShieldState) || (extortionState != this.lastGoodExtortionState))
                        {
                            // The UI root is hidden first. Each case turns it back on only when it
                            // has something to show, so the default case and missing building info
                            // leave it hidden.
                            this.go3DMapItem.gameObject.SetActive(true);
                            this.uiRoot.gameObject.SetActive(false);

                            switch (newResourceState)
                            {
                                // There's one of this building complete
                                case ResourceState.Complete:
                                    {
                                        // The reward check runs only when the plot has just become
                                        // Complete from another state. This includes the Unknown
                                        // of a first install and the InternalUpgrading set by
                                        // FlagAsUpgrading. Rebuilds caused only by a count, cash
                                        // or shield change while Complete never send the request
                                        // again.
                                        if ((this.lastGoodResourceState == ResourceState.Unknown)
                                            || (this.lastGoodResourceState == ResourceState.EmptyPlot)
                                            || (this.lastGoodResourceState == ResourceState.InProgress)
                                            || (this.lastGoodResourceState == ResourceState.InternalUpgrading)
                                            || (this.lastGoodResourceState == ResourceState.Nothing))
                                        {
                                            // Check if this plot has been fully built for the first time
                                            if (!plotData.RewardTaken)
                                            {
                                                // On first completion, the building's level is
                                                // reported as progress toward the 10, 20 and 30
                                                // level achievements. This happens for Mansion-type
                                                // buildings and for buildings needing the safe-house
                                                // blueprint, and both can apply to the same
                                                // building.
                                                MapPlotBuildings.Info info = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
                                                if (info != null)
                                                {
                                                    if (info.bType == "Mansion")
                                                    {
                                                        MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress(
                                                            "achievementLevelUpYourMansionToLevel10", info.level, 10);
                                                        MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress(
                                                            "achievementLevelUpYourMansionToLevel20", info.level, 20);
                                                        MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress(
                                                            "achievementLevelUpYourMansionToLevel30", info.level, 30);
                                                    }
                                                    if (info.neededCard == "blueprintSafeHouse")
                                                    {
                                                        MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress(
                                                            "achievementLevelUpYourSafeHouseToLevel10", info.level, 10);
                                                        MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress(
                                                            "achievementLevelUpYourSafeHouseToLevel20", info.level, 20);
                                                        MonoSingletonAuto<GooglePlaySingleton>.Instance.ReportAchievementProgress(
                                                            "achievementLevelUpYourSafeHouseToLevel30", info.level, 30);
                                                    }
                                                }

                                                // The top strip stops updating until the callback
                                                // either resumes it or delays it past the effect, so
                                                // the new totals do not appear before the collect
                                                // effect plays.
                                                ModalTopStripDialog.SuspendUpdate();
                                                if (inPlotCollectReward == false)
                                                {
                                                    inPlotCollectReward = true;
                                                    // XP is read before the request so the callback can
                                                    // pass on only the gain. For example, 1200 before
                                                    // and 1350 after gives 150 for the finish effect.
                                                    var lastXP = MonoSingletonAuto<ProfileManager>.Instance.XP();
                                                    MonoSingletonAuto<ProfileManager>.Instance.RequestPlotCollectReward(plotData.ID, delegate(bool errorOccurred)
                                                    {
                                                        // The guard is cleared as soon as the callback runs,
                                                        // before error handling, so a failed request can be
                                                        // retried on a later rebuild.
                                                        inPlotCollectReward = false;
                                                        if (!errorOccurred)
                                                        {
                                                            if (plotData.ID == MetaConstsManager.metaConsts.pvpMexicoPlotID)
                                                            {
                                                                MonoSingletonAuto<PVPManager>.Instance.ForcePVPHeartBeat();
                                                            }
                                                            // Effects and tutorial steps run only if the main
                                                            // menu is still active. Otherwise the strip is
                                                            // simply resumed, since no effect will play.
                                                            if (MenuController.GetMode() == MenuController.MenuModes.mainMenu)
                                                            {
                                                                var newXP = MonoSingletonAuto<ProfileManager>.Instance.XP() - lastXP;
                                                                this.PlayEffectFinish(newXP);
                                                                ModalTopStripDialog.DelayUpdateFor(MenuMode_MainMenu.timeSpanVFXDelay);
                                                                // In the home-state tutorial, a level-1 Mansion gets
                                                                // the intro version of the job-selection step. Any
                                                                // other plot gets the plain version.
                                                                if (MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("selectHomeState"))
                                                                {
                                                                    if (PlayerMapManager.GetIsMansionLevel1(plotData))
                                                                    {
                                                                        TutorialDialog.DoSelectHomeState_SelectJobIntro();
                                                                    }
                                                                    else
                                                                    {
                                                                        TutorialDialog.DoSelectHomeState_SelectJob();
                                                                    }
                                                                }
                                                                if (PlayerMapManager.GetIsCartelMansion(plotData) && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("buildCartelMansion"))
                                                                {
                                                                    TutorialDialog.DoCartelMansionBuilt();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                ModalTopStripDialog.ResumeUpdate();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            ModalTopStripDialog.ResumeUpdate();
                                                            // On failure the strip is resumed straight away and
                                                            // the error goes to the shared server error handler.
                                                            // No effect plays.
                                                            ServerErrorHandler.ProcessServerError();
                                                        }
                                                    });
                                                }
                                            }
                                        }
                                        // Building info is looked up again whether or not a reward
                                        // was requested. The material is reloaded only when the
                                        // state itself changed, not for a change in count, cash or
                                        // shield alone.
                                        MapPlotBuildings.Info info2 = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
                                        if (info2 != null)
                                        {
                                            if (newResourceState != this.lastGoodResourceState)
                                            {
                                                LoadMaterial(info2.neededCard, info2.modelV2);
                                            }
                                            MapPlotBuildings.Info.BenefitType myBenefitType = info2.GetBenefitType();
                                            this.uiIconImage.Visibility = UIElement.VisibilityType.Hidden;
                                            // On the PvP plot, the income element becomes a status
                                            // marker: an armour icon while shielded, a home icon
                                            // otherwise, both darkened to 0.25 grey. It appears
                                            // only when PvP can be played.
                                            if (plotData.ID == MetaConstsManager.metaConsts.pvpMexicoPlotID)
                                            {
                                                if (MonoSingletonAuto<PVPManager>.Instance.PVPIsPlayable())
                                                {
                                                    if (this.uiImageHasIncome != null)
                                                    {
                                                        if (bHasShield)
                                                        {
                                                            uiImageHasIncome.AtlasSprite = "AttributeIcons_Armour";
                                                        }
                                                        else
                                                        {
                                                            uiImageHasIncome.AtlasSprite = "StoneIcons_Home";
                                                        }
                                                        uiImageHasIncome.TintColour = new Color(0.25f, 0.25f, 0.25f, 1f);

                                                        this.uiImageHasIncomeBackground.AtlasSprite = "MapIcons_Container";
                                                        this.uiImageHasIncomeBackground.TintColour = Color.white;
                                                        uiImageHasIncome.Margin = new RectOffset(0, 0, 0, 2);
                                                        uiImageHasIncomeBackground.Margin = new RectOffset(0, 0, 0, -6);
                                                        uiImageHasIncomeBackground.Width = 50f;

                                                        this.uiElementHasIncome.gameObject.SetActive(true);
                                                    }
                                                }
                                                else
                                                {
                                                    this.uiElementHasIncome.gameObject.SetActive(false);
                                                }
                                                this.uiElementBankrupt.gameObject.SetActive(false);
                                                this.uiElementProgressRoot.gameObject.SetActive(false);
                                            }
                                            else
                                            {
                                                // Every income and progress widget is hidden first,
                                                // and the branches below turn back on only what
                                                // applies. This keeps widgets from a previous
                                                // benefit type from lingering.
                                                this.uiElementBankrupt.gameObject.SetActive(false);
                                                this.uiElementProgressRoot.gameObject.SetActive(false);

                                                uiImageHasIncome.gameObject.SetActive(false);
                                                uiImageHasIncomeBackground.gameObject.SetActive(false);
                                                progressCircle.SetActive(false);
                                                uiHasIncomeButton.gameObject.SetActive(false);

                                                // The collectable-income icon appears only if
                                                // GetCanCollect() is true and the plot has resources
                                                // waiting. The outer element is turned on even if
                                                // the icon image reference is null.
                                                if (GetCanCollect())
                                                {
                                                    this.uiElementHasIncome.gameObject.SetActive(false);
                                                    if (PlayerMapManager.GetDoesPlotHaveResourcesForCollection(plotData))
                                                    {
                                                        if (this.uiImageHasIncome != null)
                                                        {
                                                            this.uiImageHasIncome.gameObject.SetActive(true);
                                                            this.uiImageHasIncomeBackground.gameObject.SetActive(true);
                                                            if (myBenefitType == MapPlotBuildings.Info.BenefitType.Cash)
                                                            {
                                                                uiHasIncomeButton.gameObject.SetActive(true);

                                                                uiImageHasIncome.AtlasSprite = "ButtonIcons_CashMoney";
                                                                uiImageHasIncome.TintColour = Color.white;
                                                                uiImageHasIncome.Margin = new RectOffset(0, 0, 0, 2);

                                                                uiImageHasIncomeBackground.AtlasSprite = "MapIcons_Container";

                                                                // When the player's cash is full, the cash icon
                                                                // background is tinted pink (255, 150, 150) instead
                                                                // of white.
                                                                uiImageHasIncomeBackground.TintColour = currentCashFull ? new Color32(0xFF, 0x96, 0x96, 0xFF) : new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                                                                uiImageHasIncomeBackground.Margin = new RectOffset(0, 0, 0, -6);
                                                                uiImageHasIncomeBackground.Width = 50f;
                                                            }
                                                            else if (myBenefitType == MapPlotBuildings.Info.BenefitType.Gacha)
                                                            {
                                                                uiHasIncomeButton.gameObject.SetActive(true);

                                                                uiImageHasIncome.AtlasSprite = "ButtonIcons_MapCard";
                                                                uiImageHasIncome.TintColour = Color.white;
                                                                uiImageHasIncome.Margin = new RectOffset(0, 0, 0, 2);

                                                                uiImageHasIncomeBackground.AtlasSprite = "MapIcons_Container";
                                                                uiImageHasIncomeBackground.TintColour = Color.white;
                                                                uiImageHasIncomeBackground.Margin = new RectOffset(0, 0, 0, -6);
                                                                uiImageHasIncomeBackground.Width = 50f;
                                                            }
                                                        }
                                                        this.uiElementHasIncome.gameObject.SetActive(true);
                                                    }
                                                }
                                                // Gacha and Extortion buildings show a timed
                                                // progress display. Cash buildings do not.
                                                showCollectionProgress = (myBenefitType == MapPlotBuildings.Info.BenefitType.Gacha)
                                                                      || (myBenefitType == MapPlotBuildings.Info.BenefitType.Extortion);
                                                if (showCollectionProgress)
                                                {
                                                    float valuePercent;
                                                    string timeText;
                                                    if (PlayerMapManager.GetResourceProgress(plotData, out valuePercent, out timeText))
                                                    {
                                                        if (myBenefitType == MapPlotBuildings.Info.BenefitType.Extortion)
                                                        {
                                                            uiImageHasIncome.AtlasSprite = "MapIcons_bust_lock";
                                                            uiImageHasIncome.TintColour = Color.white;
                                                            uiImageHasIncome.Margin = new RectOffset(0, 0, 0, 2);

                                                            uiImageHasIncomeBackground.AtlasSprite = "MapIcons_extort_bg";
                                                            uiImageHasIncomeBackground.TintColour = Color.white;
                                                            uiImageHasIncomeBackground.Margin = new RectOffset(0, 0, 0, 0);
                                                            uiImageHasIncomeBackground.Width = 60f;

                                                            // Extortion becomes ready when progress reaches the
                                                            // threshold or when a being-extorted flag is already
                                                            // set. For example, with a threshold of 0.5, a value
                                                            // of 0.6 shows the cash icon and circle, while 0.4
                                                            // hides them unless BeingExtorted is set. The icon
                                                            // set to the bust lock just above is replaced by
                                                            // cash money in the ready case.
                                                            if ((valuePercent >= MetaConstsManager.metaConsts.canExtortThresHold)
                                                                || ((extortionState & ExtortionState.BeingExtorted) != ExtortionState.Default))
                                                            {
                                                                uiImageHasIncome.gameObject.SetActive(true);
                                                                uiImageHasIncomeBackground.gameObject.SetActive(true);
                                                                progressCircle.SetActive(true);
                                                                uiHasIncomeButton.gameObject.SetActive(true);

                                                                // ReadyForExtortion is set or cleared here, during
                                                                // the rebuild. The snapshot saved after the switch
                                                                // includes it, so this change alone does not cause
                                                                // another rebuild.
                                                                extortionState |= ExtortionState.ReadyForExtortion;
                                                                uiImageHasIncome.AtlasSprite = "ButtonIcons_CashMoney";
                                                                progressCircle.SetValueBarColour(Color.white);
                                                                UpdateExtortionUI(plotData, currentCashFull);
                                                            }
                                                            else
                                                            {
                                                                uiImageHasIncome.gameObject.SetActive(false);
                                                                uiImageHasIncomeBackground.gameObject.SetActive(false);
                                                                // ClickedBeforeExtortion can still be set in this
                                                                // branch, so UpdateExtortionUI may show the
                                                                // just-hidden circle again, in white.
                                                                progressCircle.SetActive(false);

                                                                extortionState &= ~ExtortionState.ReadyForExtortion;
                                                                UpdateExtortionUI(plotData, currentCashFull);
                                                            }
                                                        }
                                                        else if (myBenefitType == MapPlotBuildings.Info.BenefitType.Gacha)
                                                        {
                                                            uiImageProgressIcon.AtlasSprite = "ButtonIcons_MapCard";
                                                            progressBar.SetValueBarColour(progressSpinnerColourRed);
                                                            progressBar.SetValue(valuePercent);
                                                            progressBar.Update();
                                                            this.uiElementProgressRoot.gameObject.SetActive(true);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // If progress can't be read, showCollectionProgress
                                                        // is cleared so the per-call refresh below skips the
                                                        // progress bar.
                                                        showCollectionProgress = false;
                                                    }
                                                }
                                                else
                                                {
                                                    this.uiElementProgressRoot.gameObject.SetActive(false);
                                                }
                                            }
                                            this.uiRoot.gameObject.SetActive(true);
                                        }
                                        else
                                        {
                                            showCollectionProgress = false;
                                            this.uiRoot.gameObject.SetActive(false);
                                        }
                                        break;
                                    }

                                // There's one of this building in progress
                                case ResourceState.InProgress:
                                    {
                                        // In-progress buildings reload their material on every
                                        // rebuild and show upgrade progress, or the bankrupt
                                        // display if the plot is bust.
                                        this.uiIconImage.Visibility = UIElement.VisibilityType.Hidden;
                                        MapPlotBuildings.Info info3 = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
                                        if (info3 != null)
                                        {
                                            LoadMaterial(info3.neededCard, info3.modelV2);
                                            uiIconImage.TintColour = Color.white;
                                            uiIconImage.Scale = Vector2.one;
                                            float num = 0f;
                                            string text = string.Empty;
                                            PlayerMapManager.GetBuildingProgress(plotData, out num, out text);
                                            uiTextBlockTimeLeft.Text = text;
                                            if (PlayerMapManager.GetIsBust(plotData))
                                            {
                                                this.uiElementHasIncome.gameObject.SetActive(true);
                                                // The bankrupt timeline is rewound to 0 so its
                                                // animation starts over each time the bankrupt
                                                // display is rebuilt.
                                                this.bankruptTimelineController.Time = 0f;
                                                this.uiElementBankrupt.gameObject.SetActive(true);
                                                this.uiElementProgressRoot.gameObject.SetActive(false);

                                                uiImageHasIncome.AtlasSprite = "MapIcons_bust_lock";
                                                uiImageHasIncome.TintColour = Color.white;
                                                uiImageHasIncome.Margin = new RectOffset(0, 0, 0, 2);

                                                uiImageHasIncomeBackground.AtlasSprite = "MapIcons_extort_bg";
                                                uiImageHasIncomeBackground.TintColour = Color.white;
                                                uiImageHasIncomeBackground.Margin = new RectOffset(0, 0, 0, 0);
                                                uiImageHasIncomeBackground.Width = 60f;

                                                // The circle starts red at 0. UpdateExtortionUI may
                                                // then set it to the plot's resource progress, and
                                                // turn it white if a click or extortion flag is set.
                                                progressCircle.SetActive(true);
                                                progressCircle.SetValueBarColour(Color.red);
                                                progressCircle.SetValue(0f);
                                                UpdateExtortionUI(plotData, currentCashFull);
                                            }
                                            else
                                            {
                                                this.uiElementHasIncome.gameObject.SetActive(false);
                                                uiImageProgressIcon.AtlasSprite = "MapIcons_OnMapUpgrade";
                                                progressBar.SetValue(num);
                                                progressBar.SetValueBarColour(progressSpinnerColourRed);
                                                progressBar.Update();
                                                this.uiElementProgressRoot.gameObject.SetActive(true);
                                                this.uiElementBankrupt.gameObject.SetActive(false);
                                            }
                                            this.uiRoot.gameObject.SetActive(true);
                                        }
                                        else
                                        {
                                            this.uiRoot.gameObject.SetActive(false);
                                        }
                                        break;
                                    }

                                // No building on the plot
                                case ResourceState.EmptyPlot:
                                    {
                                        // Empty plots show the build icon at 0.8 scale. CleanUp
                                        // and the hidden widgets clear whatever the previous
                                        // building left behind.
                                        this.uiIconImage.Visibility = UIElement.VisibilityType.Visible;

                                        // The demolish effect and the extortion-effect reset run
                                        // only when a building was shown before, either in
                                        // progress or complete. A first install (Unknown) or a
                                        // null plot never triggers them.
                                        bool bShouldPlayUpgradeEffect = (this.lastGoodResourceState == ResourceState.InProgress) || (this.lastGoodResourceState == ResourceState.Complete);
                                        if (bShouldPlayUpgradeEffect)
                                        {
                                            PlayEffectDemolish();
                                            var mainMenuMode = MonoSingleton<MenuController>.Instance.RawLogicMode(MenuController.MenuModes.mainMenu) as MenuMode_MainMenu;
                                            mainMenuMode.mapUI.InitializeEffectExtortion(false, null);
                                        }

                                        uiIconImage.TintColour = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
                                        uiIconImage.Scale = new Vector2(0.8f, 0.8f);

                                        this.CleanUp();
                                        this.uiElementBankrupt.gameObject.SetActive(false);
                                        this.uiElementHasIncome.gameObject.SetActive(false);
                                        this.uiElementProgressRoot.gameObject.SetActive(false);
                                        this.uiRoot.gameObject.SetActive(true);
                                        break;
                                    }
                                // Reached for Nothing, meaning a null plot. The plot gets no UI
                                // root.
                                default:
                                    this.uiRoot.gameObject.SetActive(false);
                                    break;
                            }

                            // The snapshot is saved after the switch, so a rebuild happens only
                            // when something differs from what was last drawn. This includes
                            // extortion bits changed inside the switch.
                            this.lastGoodResourceState = newResourceState;
                            this.lastGoodItemsToCollect = newItemsToCollect;
                            this.lastGoodCashFull = currentCashFull;
                            this.lastGoodShieldState = bHasShield;
                            this.lastGoodExtortionState = extortionState;
                        }
                        // Runs on every full install, not just after a rebuild. It keeps the time
                        // text and bars moving for the state currently on screen.
                        switch (this.lastGoodResourceState)
                        {
                            case ResourceState.InProgress:
                                {
                                    float valuePercent = 0f;
                                    string timeText = string.Empty;
                                    PlayerMapManager.GetBuildingProgress(plotData, out valuePercent, out timeText);
                                    uiTextBlockTimeLeft.Text = timeText;
                                    progressBar.SetValue(valuePercent);
                                    progressBar.Update();
                                    break;
                                }
                            case ResourceState.Complete:
                                {
                                    if (this.showCollectionProgress)
                                    {
                                        float valuePercent;
                                        string timeText;
                                        if (PlayerMapManager.GetResourceProgress(plotData, out valuePercent, out timeText))
                                        {
                                            uiTextBlockTimeLeft.Text = timeText;
                                            progressBar.SetValue(valuePercent);
                                            MapPlotBuildings.Info info4 = MapPlotBuildings.GetFromExternalID(plotData.ExternalID);
                                            if (info4 != null && info4.GetBenefitType() == MapPlotBuildings.Info.BenefitType.Extortion)
                                            {
                                                // Extortion progress turns green only when strictly
                                                // above the safe threshold. A value equal to the
                                                // threshold stays red.
                                                this.progressBar.SetValueBarColour(valuePercent > MetaConstsManager.metaConsts.safeExtortionThreshold ? progressSpinnerColourGreen : progressSpinnerColourRed);
                                            }
                                            progressBar.Update();
                                        }
                                        else
                                        {
                                            // If progress can no longer be read, the progress root
                                            // is hidden and showCollectionProgress is cleared. The
                                            // bar stays hidden until a rebuild turns it back on.
                                            this.showCollectionProgress = false;
                                            this.uiElementProgressRoot.gameObject.SetActive(false);
                                        }
                                    }
                                    break;
                                }
                        }
                    }

                    // Advances the floating income text while it is shown. The distance grows by
                    // 40 per second. Because offset Y grows downward, subtracting the distance
                    // moves the text up. Alpha stays at 1 until half the distance, then falls
                    // linearly. For example, at 0.75 s, dists is 0.75 and alpha is 1 - 0.25 × 2 =
                    // 0.5. At 1 s alpha reaches 0.
                    if (this.uiTextBlockIncomeValue.gameObject.activeInHierarchy)
                    {
                        this.incomeValueDistance += Time.deltaTime * MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.incomeValueTimeScaler;
                        float dists = this.incomeValueDistance / MenuMode_MainMenu.MapUI.StateUIData.ResourceItem.incomeValueMaxDistance;
                        Vector3 screenSpacePos = GetScreenSpacePos(this.goEffectRoot.transform.position);
                        this.uiTextBlockIncomeValue.Offset = new Vector2(screenSpacePos.x, screenSpacePos.y - this.incomeValueDistance);
                        float num2 = (dists > 0.5f) ? (1f - (dists - 0.5f) * 2f) : 1f;
                        this.uiTextBlockIncomeValue.FontColour = new Color(this.uiTextBlockIncomeValue.FontColour.r, this.uiTextBlockIncomeValue.FontColour.g, this.uiTextBlockIncomeValue.FontColour.b, num2);

                        // A null plot or unknown building gives a null benefit type. The Cash
                        // comparisons below are then false, and the income icons are left alone.
                        MapPlotBuildings.Info info = (plotData != null) ? MapPlotBuildings.GetFromExternalID(plotData.ExternalID) : null;
                        MapPlotBuildings.Info.BenefitType? benefitType = (info != null) ? info.GetBenefitType() : null;
                        // While a cash plot can't be collected, its cash icon stays visible and
                        // fades together with the floating text, using the same alpha.
                        if (benefitType == MapPlotBuildings.Info.BenefitType.Cash && !GetCanCollect())
                        {
                            this.uiElementHasIncome.gameObject.SetActive(true);
                            this.uiImageHasIncome.gameObject.SetActive(true);
                            this.uiImageHasIncomeBackground.gameObject.SetActive(true);
                            this.uiImageHasIncome.TintColour = new Color(uiImageHasIncome.TintColour.r, uiImageHasIncome.TintColour.g, uiImageHasIncome.TintColour.b, num2);
                            this.uiImageHasIncomeBackground.TintColour = new Color(uiImageHasIncomeBackground.TintColour.r, uiImageHasIncomeBackground.TintColour.g, uiImageHasIncomeBackground.TintColour.b, num2);
                        }

                        // Once the full distance is covered, the text is hidden and its offset
                        // cleared. For cash plots the income icons are hidden as well, until the
                        // next rebuild decides to show them.
                        if (dists >= 1f)
                        {
                            this.uiTextBlockIncomeValue.gameObject.SetActive(false);
                            this.uiTextBlockIncomeValue.Offset = Vector2.zero;

                            if (benefitType == MapPlotBuildings.Info.BenefitType.Cash)
                            {
                                this.uiImageHasIncome.gameObject.SetActive(false);
                                this.uiImageHasIncomeBackground.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }
}
