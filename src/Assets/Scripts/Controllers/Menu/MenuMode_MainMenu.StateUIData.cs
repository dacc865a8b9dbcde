/*
 * Drives the per-state visuals of the main-menu map. StateUIData.Bind takes one state's 3D object,
 * finds its tree and mountain children and its Icon and Resource anchors, and hangs a
 * NotificationItem and a ResourceItem overlay under those anchors. SetAccessType picks a colour
 * set for the state, either applying it at once or arming a timed fade. Each InstallStateUI call
 * then advances that fade through a managed shared material and refreshes the notification.
 * NotificationItem works out a state from a purchase cost or chest and rebuilds its icon, value
 * board and safe model only when that state changes. ResourceItemRaw places a building model,
 * switches safehouse variants, spawns pooled effects and scales icons with map zoom.
 */
using System.Linq;
using Fabric;
using System;
using UnityEngine;
using Object = UnityEngine.Object;


public sealed partial class MenuMode_MainMenu : MenuMode
{
    public sealed partial class MapUI
    {
        public partial class ResourceItemRaw
        {
            /// <summary>
            /// Builds the plot's building model under go3DMapItem. It keeps the instance material
            /// of the first renderer, active or not, whose shared material has a _Scale property.
            /// Reading renderer.material gives that renderer its own material copy, so later
            /// changes to buildingMaterial affect only this model.
            /// </summary>
            public void AssignMaterialToPlot(AssetRef aref)
            {
                goBuildingModel = Object.Instantiate(aref.Asset) as GameObject;
                UIPlotProperties.AddPlotProperties(goBuildingModel, stateID);

                goBuildingModel.transform.parent = go3DMapItem.transform;
                foreach(var renderer in goBuildingModel.GetComponentsInChildren<Renderer>(true))
                {
                    if(renderer != null && renderer.sharedMaterial.HasProperty("_Scale"))
                    {
                        buildingMaterial = renderer.material;
                        break;
                    }
                }
                // Worked example: with DefinitionScalar 1 the model sits 6 units below its parent,
                // and with buildingModelScaleFactor 0.5 its uniform scale is 1 * 50 * 0.5 = 25.
                var bmsf = UIManager.DefinitionScalar * -6.0f;
                goBuildingModel.transform.localPosition = new Vector3(0, bmsf, 0);
                // The 180 degree yaw is set first and the -45 degree local Rotate below is added
                // to it, so the model ends up with a net yaw of 135 degrees.
                goBuildingModel.transform.localEulerAngles = new Vector3(0, 180f, 0);
                var acms = UIManager.DefinitionScalar * 50 * buildingModelScaleFactor;
                goBuildingModel.transform.localScale = new Vector3(acms, acms, acms);
                goBuildingModel.transform.Rotate(new Vector3(0, -45.0f, 0));
                goBuildingModel.SetLayer(31, true);

                // Only the plot whose id equals pvpMexicoPlotID gets its safehouse variant applied
                // straight after creation, from the current PvP battle log state.
                if (stateID == MetaConstsManager.metaConsts.pvpMexicoPlotID)
                {
                    UpdateSafeHouseModel(GetPVPBattleLogState());
                }
            }

            /// <summary>
            /// Shows the intact mansion, the attacked overlay or the destroyed version of the
            /// safehouse to match a battle log state. It does nothing when no building model exists
            /// yet.
            /// </summary>
            public void UpdateSafeHouseModel(BattleLogState state)
            {
                if (goBuildingModel)
                {
                    // Children are matched by name substring. Every component is visited, so a
                    // GameObject is seen once per component it carries, and when several objects
                    // match a name the last one visited wins.
                    var componentsInChildren = goBuildingModel.GetComponentsInChildren<Component>(true);
                    GameObject go = null;
                    GameObject goDestroyed = null;
                    GameObject goAttacked = null;
                    foreach (var component in componentsInChildren)
                    {
                        // The Destroyed object's name also contains the plain mansion name, so it
                        // is excluded here; otherwise it could be taken for the intact model.
                        if (component.name.Contains("MexicanCartelMansion") && !component.name.Contains("MexicanCartelMansionDestroyed"))
                        {
                            go = component.gameObject;
                        }
                        if (component.name.Contains("MexicanCartelMansionDestroyed"))
                        {
                            goDestroyed = component.gameObject;
                        }
                        if (component.name.Contains("PF_MET_SafehouseMansionSuccess"))
                        {
                            goAttacked = component.gameObject;
                        }
                    }
                    // All three variants must be present, or the call changes nothing.
                    if (!go || !goDestroyed || !goAttacked)
                    {
                        return;
                    }


                    var renderer = go.GetComponent<Renderer>();
                    // Success and Attacked keep the intact mansion's renderer on, Attacked adds
                    // the attacked object, and AttackedAndDestroyed shows only the destroyed
                    // object. Any other state hides all three.
                    renderer.enabled = state == BattleLogState.Success || state == BattleLogState.Attacked;
                    goAttacked.SetActive(state == BattleLogState.Attacked);
                    goDestroyed.SetActive(state == BattleLogState.AttackedAndDestroyed);
                }
            }

            /// <summary>
            /// Destroys the building model and releases the material asset this item registered
            /// with CardMaterialManager.
            /// </summary>
            public void CleanUp()
            {
                if (goBuildingModel != null)
                {
                    Object.Destroy(goBuildingModel);
                    goBuildingModel = null;
                }

                if (materialAsset != string.Empty)
                {
                    CardMaterialManager.Instance.RemoveAsset(materialAsset);
                }
                // Resetting to empty means a second CleanUp call skips RemoveAsset for the same
                // asset.
                materialAsset = string.Empty;
            }

            /// <summary>
            /// Points the tutorial arrow at this item's button in 3D space. The z argument is
            /// floor(1 - z) of the button origin's world position, so for example z = 3.4 gives
            /// floor(-2.4) = -3.
            /// </summary>
            public void TrackWithTutorialArrow()
            {
                Vector3 pos = uiButton.transform.TransformPoint(Vector3.zero);
                UITutorialArrow.Track3D(uiButton, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Absolute, Mathf.FloorToInt(1.0f - pos.z), 0.02f, new Vector2(0.5f, 0.99f), 14, new Vector3(25.0f, 0, 0));
            }

            /// <summary>
            /// Spawns a pooled effect under goEffectAttachRoot and aims its particle attractors at
            /// goAttractorTarget.
            /// </summary>
            public void PlayEffect(GameObject goPrefab, GameObject goAttractorTarget)
            {
                // The method returns without spawning when any active modal root lacks a
                // TutorialDialog. Effects therefore play only when no modal is open, or when every
                // open modal holds a tutorial dialog.
                var uiRoots = UIRoot.GetActiveModalRoots();
                if (uiRoots.Count > 0)
                {
                    foreach (var uiRoot in uiRoots)
                    {
                        if (!uiRoot.gameObject.GetComponentInChildren<TutorialDialog>())
                            return;
                    }
                }

                if (goPrefab != null)
                {
                    GameObject go = SceneManager.ObjectPools.Instantiate(goPrefab);
                    if (go != null)
                    {
                        go.SetParentLocal(goEffectAttachRoot.transform);
                        go.SetLayer(13, true);

                        ParticlePositionAttractor particleAttactorJuice = go.GetComponent<ParticlePositionAttractor>();
                        if (particleAttactorJuice != null)
                            particleAttactorJuice.Target = goAttractorTarget;

                        // GetComponentsInChildren also returns components on the root object
                        // itself, so the root attractor receives the same target a second time.
                        var juiceAttractors = go.GetComponentsInChildren<ParticlePositionAttractor>();
                        foreach (var ja in juiceAttractors)
                            ja.Target = goAttractorTarget;

                        // The WorldToUISpace component needs the map camera and the effect root to
                        // map the effect from world space into UI space.
                        WorldToUISpace worldToUiJuice = go.GetComponent<WorldToUISpace>();
                        if (worldToUiJuice != null)
                        {
                            worldToUiJuice.MapCamera = mapCamera;
                            worldToUiJuice.GoEffectRoot = goEffectRoot;
                        }
                    }
                }
            }

            /// <summary>
            /// Zoom-dependent billboard transform: mapScale 0 gives scale 1.4 and x rotation -80,
            /// mapScale 1 gives 0.8 and -40, and mapScale 0.5 gives 1.1 and -60, all multiplied by
            /// scaleMultiplier.
            /// </summary>
            public void ScaleAndRotateIcons(float mapScale, float scaleMultiplier)
            {
                float scale = scaleMultiplier * (1.4f - (0.6f * mapScale));
                float xRot = -80.0f + (40.0f * mapScale);
                if (this != null)
                {
                    // Only elements that are active in the hierarchy are updated. One that becomes
                    // active later keeps its old transform until the next call.
                    if (uiElementHasIncome.gameObject.activeInHierarchy)
                    {
                        uiElementHasIncome.Rotation = new Vector3(xRot, 0.0f, 0.0f);
                        // The income icon is drawn at 0.8 of the shared scale.
                        uiElementHasIncome.Scale = new Vector2(0.8f * scale, 0.8f * scale);
                    }
                    if (uiElementBankrupt.gameObject.activeInHierarchy)
                    {
                        uiElementBankrupt.Rotation = new Vector3(xRot, 0.0f, 0.0f);
                        uiElementBankrupt.Scale = new Vector2(scale, scale);
                    }
                    if (uiElementProgressRoot.gameObject.activeInHierarchy)
                    {
                        uiElementProgressRoot.Rotation = new Vector3(xRot, 0.0f, 0.0f);
                        uiElementProgressRoot.Scale = new Vector2(scale, scale);
                    }
                }
            }

            /// <summary>
            /// Removes every child of goEffectAttachRoot, which is where PlayEffect parents the
            /// effects it spawns.
            /// </summary>
            public void KillPlayingEffects()
            {
                goEffectAttachRoot.DestroyAllChildren();
            }
        }

        public sealed partial class StateUIData
        {
            /// <summary>
            /// One map state's visuals: its 3D object, its colour transition and its two overlay
            /// items.
            /// </summary>
            public GameObject goState;
            /// <summary>
            /// Wall-clock end time of the current colour fade, measured with DateTime.Now rather
            /// than game time.
            /// </summary>
            private DateTime colourTransTimeout = DateTime.Now;
            /// <summary>
            /// Filled by Bind from name-matched children and shown by InstallResourceUI only when
            /// the state has no plot data.
            /// </summary>
            public GameObject goTrees, goMountains;
            private GameObject goExtortionFist;
            private GameObject goEffectAttachRoot;
            private GameObject goUIEffectAttachRoot;

            private Camera mapCamera;
            public UIImage uiImage;
            public Vector2 corner;
            public Vector2 size;
            /// <summary>
            /// Material obtained from UIMaterialManager. It is replaced by whatever instance
            /// ModifySharedMaterial returns on each colour change.
            /// </summary>
            private Material material3D;
            /// <summary>
            /// Last access type that was applied. It starts at the enum's default value, so a first
            /// SetAccessType call with that same value changes no colour.
            /// </summary>
            private AccessType lastGoodAccessType;

            /// <summary>
            /// In the sets below, only the second colour differs between sets (220, 160, 120 and
            /// 128 grey, the last with alpha 0, and 255 for white). This file reads only each set's
            /// state colour.
            /// </summary>
            private readonly ColourSet colourSetHome = new ColourSet(
                                    new Color32(255, 255, 255, 255),
                                    new Color32(220, 220, 220, 255),
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255)
                                );
            private readonly ColourSet colourSetFriendly = new ColourSet(
                                    new Color32(255, 255, 255, 255),
                                    new Color32(160, 160, 160, 255),
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255)
                                );
            private readonly ColourSet colourSetAvailable = new ColourSet(
                                    new Color32(255, 255, 255, 255),
                                    new Color32(120, 120, 120, 255),
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255)
                                );
            private readonly ColourSet colourSetInaccessible = new ColourSet(
                                    new Color32(255, 255, 255, 255),
                                    new Color32(128, 128, 128, 0),
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255)
                                );
            private readonly ColourSet colourSetWhite = new ColourSet(
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255),
                                    new Color32(255, 255, 255, 255)
                                );

            // transition data
            private ColourTransState colourTransState;
            /// <summary>
            /// Fade length in seconds; InstallStateUI divides the time remaining by it to get the
            /// tween.
            /// </summary>
            private float colourTransDuration;
            private ColourSet colourTransBaseColourSet;
            private ColourSet colourTransFinalColourSet;

            public NotificationItem notificationItem;
            public ResourceItem resourceItem;
            public float distanceToHomeState;

            /// <summary>
            /// Must run before any other StateUIData call. It stores the shared roots and camera,
            /// registers the state's material with UIMaterialManager using its current _MapColor,
            /// and creates the overlay items.
            /// </summary>
            public void Bind(GameObject go, GameObject goExtortionFist, GameObject goTreesMountains, int stateIndex, Camera mapCamera, GameObject goEffectAttachRoot, GameObject goUIEffectAttachRoot)
            {
                // copy state data
                this.goState = go;
                this.mapCamera = mapCamera;
                this.goEffectAttachRoot = goEffectAttachRoot;
                this.goUIEffectAttachRoot = goUIEffectAttachRoot;
                this.goExtortionFist = goExtortionFist;

                Material sharedMaterial = goState.GetComponent<Renderer>().sharedMaterial;
                Color originalColor = sharedMaterial.GetColor("_MapColor");
                material3D = MonoSingletonAuto<UIMaterialManager>.Instance.RetainSharedMaterial(sharedMaterial, 0, originalColor);
                // identify the trees and mountains objects
                foreach (var child in goTreesMountains.transform.FetchChildList())
                {
                    // Tree and mountain children must be named with a two-digit state index
                    // followed by a type word starting at the fourth character, or int.Parse or
                    // Substring throws. For example, 07_Trees maps to index 7, type Trees, and
                    // 07_Mountains maps to index 7, type Mount.
                    int index = int.Parse(child.name.Substring(0, 2));
                    if (index == stateIndex)
                    {
                        string type = child.name.Substring(3, 5);
                        if (type == "Trees")
                            goTrees = child;
                        else if (type == "Mount")
                            goMountains = child;
                    }
                }
                // Icon scale is inverse to DefinitionScalar, so that scalar 2 gives 0.006 and
                // scalar 0.5 gives 0.024.
                float iconScale = 0.012f / UIManager.DefinitionScalar;

                GameObject goIcon = null;
                GameObject goResource = null;
                // make the state uis
                foreach (var child in go.transform.FetchChildList())
                {
                    // If several children share a name, the last one in the list is used.
                    if (child.name == "Icon")
                        goIcon = child;
                    if (child.name == "Resource")
                        goResource = child;
                }

                // Each item is created only when its anchor child exists. Otherwise the field
                // stays null, and every later method checks it before use.
                if (goIcon != null)
                {
                    notificationItem = new NotificationItem(stateIndex,
                                                            this.mapCamera,
                                                            this.goEffectAttachRoot,
                                                            this.goUIEffectAttachRoot
                                                           );
                    notificationItem.go3DMapItem.transform.parent = goIcon.transform;
                    notificationItem.go3DMapItem.transform.localPosition = new Vector3(0.0f, 0.5f, 0.0f);
                    // eulerAngles is set in world space, so the icon faces 180 degrees in world
                    // yaw whatever its anchor's rotation is.
                    notificationItem.go3DMapItem.transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                    notificationItem.go3DMapItem.transform.localScale = new Vector3(iconScale, iconScale, iconScale);
                }

                if (goResource != null)
                {
                    resourceItem = new ResourceItem(stateIndex,
                                                    this.mapCamera,
                                                    this.goEffectAttachRoot,
                                                    this.goUIEffectAttachRoot
                                                   );
                    resourceItem.go3DMapItem.transform.parent = goResource.transform;
                    resourceItem.go3DMapItem.transform.localPosition = new Vector3(0.0f, 0.1f, 0.0f);
                    resourceItem.go3DMapItem.transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
                    resourceItem.go3DMapItem.transform.localScale = new Vector3(iconScale, iconScale, iconScale);
                }
            }

            /// <summary>
            /// Uses the same zoom curve as ResourceItemRaw.ScaleAndRotateIcons with a multiplier of
            /// 1, so both overlays of a state match.
            /// </summary>
            public void ScaleAndRotateIcons(float mapScale)
            {
                float scale = 1.4f - (0.6f * mapScale);
                float xRot = -80.0f + (40.0f * mapScale);
                if (notificationItem != null)
                {
                    notificationItem.RotateAndScale(new Vector3(xRot, 0.0f, 0.0f), new Vector2(scale, scale));
                }
                if (resourceItem != null)
                {
                    resourceItem.ScaleAndRotateIcons(mapScale, 1.0f);
                }
            }

            /// <summary>
            /// Acts only when the access type changes. Two changes fade in: Inaccessible to
            /// Available over 1 second, and Available to Friendly through white over 0.1 second. In
            /// the second case InstallStateUI follows up with a 0.4 second fade from white to the
            /// friendly colour. All other changes set the colour at once.
            /// </summary>
            public void SetAccessType(AccessType accessType)
            {
                if (accessType != lastGoodAccessType)
                {
                    switch (accessType)
                    {
                        case AccessType.Available:
                            if (lastGoodAccessType == AccessType.Inaccessible)
                            {
                                colourTransDuration = 1.0f;
                                colourTransTimeout = DateTime.Now + TimeSpan.FromSeconds(colourTransDuration);
                                colourTransBaseColourSet = colourSetInaccessible;
                                colourTransFinalColourSet = colourSetAvailable;
                                colourTransState = ColourTransState.InaccessibleToAvailable;
                            }
                            else
                            {
                                SetStateColour(colourSetAvailable);
                            }
                            break;
                        case AccessType.Friendly:
                            if (lastGoodAccessType == AccessType.Available)
                            {
                                colourTransDuration = 0.1f;
                                colourTransTimeout = DateTime.Now + TimeSpan.FromSeconds(colourTransDuration);
                                colourTransBaseColourSet = colourSetAvailable;
                                colourTransFinalColourSet = colourSetWhite;
                                colourTransState = ColourTransState.AvailableToWhite;
                            }
                            else
                            {
                                SetStateColour(colourSetFriendly);
                            }
                            break;
                        case AccessType.Home:
                            SetStateColour(colourSetHome);
                            break;
                        case AccessType.Inaccessible:
                        default:
                            SetStateColour(colourSetInaccessible);
                            break;
                    }

                    // Recorded only after the colour has been applied or the fade armed, so the
                    // next call compares against the new type.
                    lastGoodAccessType = accessType;
                }
            }

            /// <summary>
            /// Hands the colour to UIMaterialManager and uses the material it returns. The returned
            /// instance is assigned back to the field and the renderer before _MapColor is written
            /// to it.
            /// </summary>
            private void SetBatchedStateColour(Color col)
            {
                this.material3D = MonoSingletonAuto<UIMaterialManager>.Instance.ModifySharedMaterial(material3D, 0, col);

                goState.GetComponent<Renderer>().sharedMaterial = material3D;
                material3D.SetColor("_MapColor", col);
            }
            private void SetStateColour(ColourSet colourSet)
            {
                SetBatchedStateColour(colourSet.state);
            }

            /// <summary>
            /// The tween runs from 0, the base colour, to 1, the final colour.
            /// </summary>
            private void SetStateColour(ColourSet csBase, ColourSet csFinal, float tween)
            {
                SetBatchedStateColour(Color.Lerp(csBase.state, csFinal.state, tween));
            }

            /// <summary>
            /// Meant to be called repeatedly. Each call moves an active fade forward from the wall
            /// clock and then refreshes the notification overlay.
            /// </summary>
            public void InstallStateUI()
            {
                if (colourTransState != ColourTransState.None)
                {
                    TimeSpan timeLeft = colourTransTimeout - DateTime.Now;
                    if (timeLeft.TotalSeconds >= 0)
                    {
                        // Worked example: duration 1 second with 0.25 seconds left gives tween 1 -
                        // 0.25 / 1 = 0.75.
                        float tween = 1.0f - (float)(timeLeft.TotalSeconds / colourTransDuration);
                        SetStateColour(colourTransBaseColourSet, colourTransFinalColourSet, tween);
                    }
                    else
                    {
                        // timed out transition
                        SetStateColour(colourTransFinalColourSet);
                        // After a fade ends, AvailableToWhite chains into a WhiteToFriendly fade,
                        // while every other fade returns to None.
                        switch (colourTransState)
                        {
                            case ColourTransState.AvailableToWhite:
                                colourTransDuration = 0.4f;
                                colourTransTimeout = DateTime.Now + TimeSpan.FromSeconds(colourTransDuration);
                                colourTransBaseColourSet = colourSetWhite;
                                colourTransFinalColourSet = colourSetFriendly;
                                colourTransState = ColourTransState.WhiteToFriendly;
                                break;

                            default:
                                colourTransState = ColourTransState.None;
                                break;
                        }
                    }
                }
                if (notificationItem != null)
                {
                    notificationItem.InstallUI();
                }
            }

            /// <summary>
            /// Refreshes the resource overlay and the terrain decoration for the given plot data.
            /// </summary>
            public void InstallResourceUI(MetaPlot plotData, bool currentCashFull, Color tint, bool fullInstall)
            {
                if (resourceItem != null)
                {
                    resourceItem.InstallUI(plotData, currentCashFull, fullInstall);
                }
                // The tint is applied only while the player map is not yet set up.
                if (!PlayerMapManager.GetMapIsSetup())
                    SetBatchedStateColour(tint);

                if (goTrees != null)
                {
                    // Trees and mountains show only when the state has no plot, and they hide once
                    // plotData is set.
                    goTrees.SetActive(plotData == null);
                }
                if (goMountains != null)
                {
                    goMountains.SetActive(plotData == null);
                }
            }

            /// <summary>
            /// Stops the effects on both overlays and resets the resource item's extortion display.
            /// </summary>
            public void KillPlayingEffectsAndExtortion()
            {
                if (notificationItem != null)
                {
                    notificationItem.KillPlayingEffects();
                }
                if (resourceItem != null)
                {
                    resourceItem.KillPlayingEffects();
                    // The bitwise AND keeps only the ReadyForExtortion flag and clears every other
                    // extortion flag before the UI is refreshed.
                    resourceItem.extortionState &= ResourceItem.ExtortionState.ReadyForExtortion;
                    resourceItem.UpdateExtortionUI(null, true);
                }
            }

            public sealed partial class NotificationItem
            {
                /// <summary>
                /// Notification overlay for one state: a purchase board, a tribute icon or a chest
                /// safe model, plus a floating income value.
                /// </summary>
                private Camera mapCamera;
                public GameObject goEffectRoot;
                public GameObject goEffectAttachRoot,
                                  goUIEffectAttachRoot;
                public GameObject go3DMapItem;
                public int stateIndex;

                private UIElement uiRoot;
                private UIButton uiIconButton;
                private UIImage uiIconImage,
                                uiIconBadgeImage;
                private UITextBlock uiIconBadgeText;
                private UIButton uiValueButton;
                private UITextBlock uiValuePrompt;
                private UITextBlock uiValueText;
                private UITextBlock uiTextBlockIncomeValue;
                /// <summary>
                /// Unknown never matches a computed state, so the next InstallUI always rebuilds
                /// the overlay.
                /// </summary>
                private NotificationState lastGoodNotificationState = NotificationState.Unknown;
                private GameObject goSafeModel;
                private int costToPurchase;
                private MetaChest metaChest;
                private float incomeValueDistance;
                /// <summary>
                /// Together with incomeValueMaxDistance, this makes the floating income text rise
                /// 40 units per second, so its animation lasts 1 second.
                /// </summary>
                static float incomeValueTimeScaler = 40.0f;
                static float incomeValueMaxDistance = 40.0f;
                static Color incomeValueColourGold = new Color32(255, 255, 255, 255);

                /// <summary>
                /// Builds the overlay from an inactive copy of the 3D icon prefab and caches its
                /// named UI parts. It calls Awake on every PrefabLink, inactive ones included,
                /// before the lookups, because Unity does not run Awake on objects that are
                /// inactive.
                /// </summary>
                public NotificationItem(int _stateIndex, Camera mapCamera, GameObject goEffectAttachRoot, GameObject goUIEffectAttachRoot)
                {
                    this.mapCamera = mapCamera;

                    // load the UI model
                    go3DMapItem = Helper.InstantiateDisabled(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabUIMap3DIconItem);


                    var prefabLinks = go3DMapItem.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
                    foreach(var pl in prefabLinks)
                    {
                        pl.Awake();
                    }

                    uiRoot = go3DMapItem.FindInChildren<UIRoot>("Root");
                    this.stateIndex = _stateIndex;
                    uiIconButton = uiRoot.FindInChildren<UIButton>("IconButton");
                    // Both buttons carry the state index as user data.
                    uiIconButton.UserData = this.stateIndex;
                    // ZIndex scales with DefinitionScalar and is truncated, so that scalar 1.5
                    // gives 135.
                    uiIconButton.ZIndex = (int)(UIManager.DefinitionScalar * 90.0f);
                    uiIconImage = uiRoot.FindInChildren<UIImage>("Image:Icon");
                    uiIconBadgeImage = uiRoot.FindInChildren<UIImage>("Image:Badge");
                    uiIconBadgeText = uiRoot.FindInChildren<UITextBlock>("TextBlock:Badge");
                    uiValueButton = uiRoot.FindInChildren<UIButton>("ValueButton");
                    uiValueButton.UserData = this.stateIndex;
                    uiValuePrompt = uiRoot.FindInChildren<UITextBlock>("TextBlock:Prompt");
                    uiValueText = uiRoot.FindInChildren<UITextBlock>("TextBlock:Value");
                    goEffectRoot = uiRoot.gameObject.FindInChildren("Particle Root");
                    this.goEffectAttachRoot = goEffectAttachRoot;
                    this.goUIEffectAttachRoot = goUIEffectAttachRoot;

                    goSafeModel = go3DMapItem.FindInChildren("PF_" + modelNameSafe);
                    uiTextBlockIncomeValue = uiRoot.FindInChildren<UITextBlock>("TextBlock:IncomeValue");
                    // The income text is moved under the shared UI effect root when one is given,
                    // and it is hidden until an income animation shows it.
                    if (this.goUIEffectAttachRoot != null)
                    {
                        uiTextBlockIncomeValue.transform.SetParentLocal(this.goUIEffectAttachRoot.transform);
                    }
                    uiTextBlockIncomeValue.gameObject.SetLayer(13, false);
                    uiTextBlockIncomeValue.gameObject.SetActive(false);
                    costToPurchase = 0;
                    metaChest = null;
                }

                public void ShowUIValueItem(bool show)
                {
                    uiValueButton.gameObject.SetActive(show);
                }

                public void Scale(Vector2 value)
                {
                    uiRoot.Scale = value;
                }

                public void RotateAndScale(Vector3 rotation, Vector2 scale)
                {
                    if (uiValueButton.gameObject.activeInHierarchy)
                    {
                        uiValueButton.Scale = scale;
                        uiValueButton.Rotation = rotation;
                    }
                    if (uiIconButton.gameObject.activeInHierarchy)
                    {
                        uiIconButton.Scale = scale;
                        uiIconButton.Rotation = rotation;
                    }
                }

                public void Resync()
                {
                    lastGoodNotificationState = NotificationState.Unknown;
                    InstallUI();
                }

                /// <summary>
                /// A purchase cost above zero takes priority over any chest. A chest counts only
                /// once its active time has passed, and it is reported as Chest or Tribute
                /// depending on IsChest.
                /// </summary>
                private NotificationState GetNotificationState()
                {
                    if (costToPurchase > 0)
                    {
                        return NotificationState.ForPurchase;
                    }
                    else
                    {
                        if (metaChest != null && metaChest.ActiveTime.IsInThePast())
                        {
                            return metaChest.IsChest() ? NotificationState.Chest : NotificationState.Tribute;
                        }
                        else
                        {
                            return NotificationState.Nothing;
                        }
                    }
                }

                /// <summary>
                /// Rebuilds the overlay only when the computed state differs from the last one.
                /// Every call also advances the floating income text if it is showing.
                /// </summary>
                public void InstallUI()
                {
                    NotificationState notificationState = GetNotificationState();

                    // check for state transitions and configure UI appropriately
                    if (notificationState != lastGoodNotificationState)
                    {
                        go3DMapItem.gameObject.SetActive(true);
                        // The root is hidden before the switch, and each visible case turns it
                        // back on only once its parts are configured.
                        uiRoot.gameObject.SetActive(false);

                        // Coming from Clicked leaves the safe model as it is, so a clicked safe is
                        // neither hidden nor restarted.
                        if (lastGoodNotificationState != NotificationState.Clicked)
                        {
                            goSafeModel.SetActive(false);
                        }

                        // The plot properties for this state are added to the safe model on every
                        // rebuild, whichever state is being set.
                        UIPlotProperties.AddPlotProperties(goSafeModel, stateIndex);

                        switch (notificationState)
                        {
                            case NotificationState.Chest:
                                float df = UIManager.DefinitionScalar;
                                float mod = 100.0f * df;
                                goSafeModel.transform.localScale = new Vector3(mod, mod, mod);
                                // Worked example: with DefinitionScalar 1 the safe sits at (-50,
                                // -40, 60) with uniform scale 100.
                                goSafeModel.transform.localPosition = new Vector3(-50.0f * df, (-40.0f * df), (60.0f * df));
                                uiIconImage.Visibility = UIElement.VisibilityType.Hidden;
                                uiIconBadgeImage.Visibility = UIElement.VisibilityType.Hidden;
                                uiIconBadgeText.Visibility = UIElement.VisibilityType.Hidden;
                                uiIconButton.gameObject.SetActive(false);
                                uiValueButton.gameObject.SetActive(false);
                                uiRoot.gameObject.SetActive(true);

                                if (lastGoodNotificationState != NotificationState.Clicked)
                                {
                                    goSafeModel.SetActive(true);
                                    var tc = goSafeModel.GetComponent<ZALVATIA.TimelineController>();
                                    // Plays the safe's Start range only when the safe was just
                                    // revealed, not after a click.
                                    tc.PlayRange("Start");
                                }
                                // The appear sound is posted on every rebuild into Chest,
                                // including a rebuild that follows a click.
                                Fabric.EventManager.Instance.PostEvent("Hud/SafeAppear", EventAction.PlaySound);
                                break;
                            
                            case NotificationState.ForPurchase:
                                uiIconButton.gameObject.SetActive(false);
                                uiValueButton.gameObject.SetActive(true);
                                uiValuePrompt.TextManagerMessage = "MAP_PurchaseBoard_Buy";
                                // The value board shows the plain integer cost under the localized
                                // buy prompt.
                                uiValueText.Text = string.Format("{0}", costToPurchase);
                                uiRoot.gameObject.SetActive(true);
                                uiRoot.ForceUpdate();
                                break;
                            
                            case NotificationState.Tribute:
                                uiIconImage.AtlasSprite = "MapIcon_Boss";
                                uiIconImage.Visibility = UIElement.VisibilityType.Visible;
                                // The exclamation badge stays until the player has seen this
                                // tribute's InternalID.
                                if (!PlayerMapManager.GetHasSeenTribute(metaChest.InternalID))
                                {
                                    uiIconBadgeImage.Visibility = UIElement.VisibilityType.Visible;
                                    uiIconBadgeText.Text = "!";
                                    uiIconBadgeText.Visibility = UIElement.VisibilityType.Visible;
                                }
                                else
                                {
                                    uiIconBadgeImage.Visibility = UIElement.VisibilityType.Hidden;
                                    uiIconBadgeText.Visibility = UIElement.VisibilityType.Hidden;
                                }

                                uiIconButton.gameObject.SetActive(true);
                                uiValueButton.gameObject.SetActive(false);
                                uiRoot.gameObject.SetActive(true);
                                break;
                            
                            // Nothing and any unhandled state, Unknown or Clicked included, hide
                            // the whole overlay.
                            case NotificationState.Nothing: // fall-through
                            default:
                                uiIconButton.gameObject.SetActive(false);
                                uiValueButton.gameObject.SetActive(false);
                                uiRoot.gameObject.SetActive(false);
                                break;
                        }
                        lastGoodNotificationState = notificationState;
                    }

                    if (uiTextBlockIncomeValue.gameObject.activeInHierarchy)
                    {
                        // The text rises from the safe model's screen position by
                        // incomeValueDistance. Alpha stays at 1 until tween 0.5 and then falls
                        // linearly to 0 at tween 1, so tween 0.75 gives alpha 0.5.
                        incomeValueDistance += Time.deltaTime * incomeValueTimeScaler;
                        float tween = incomeValueDistance / incomeValueMaxDistance;
                        Vector3 screenPos = GetScreenSpacePos(goSafeModel.transform.position);
                        uiTextBlockIncomeValue.Offset = new Vector2(screenPos.x, screenPos.y - (incomeValueDistance));
                        float alpha = tween > 0.5f ? 1.0f - (tween - 0.5f) * 2.0f : 1.0f;
                        uiTextBlockIncomeValue.FontColour = new Color(uiTextBlockIncomeValue.FontColour.r, uiTextBlockIncomeValue.FontColour.g, uiTextBlockIncomeValue.FontColour.b, alpha);

                        // At tween 1 the text is hidden and its offset is cleared.
                        if (tween >= 1.0f)
                        {
                            uiTextBlockIncomeValue.gameObject.SetActive(false);
                            uiTextBlockIncomeValue.Offset = Vector2.zero;
                        }
                    }
                }

                /// <summary>
                /// Sets up a purchase board and drops any chest. Resetting the last state to
                /// Unknown forces the next InstallUI to rebuild.
                /// </summary>
                public void InstallPurchaseBoard(int cost)
                {
                    costToPurchase = cost;
                    metaChest = null;
                    lastGoodNotificationState = NotificationState.Unknown;
                }

                /// <summary>
                /// Sets up a chest or tribute and drops any purchase cost. The next InstallUI
                /// rebuilds because the last state is reset to Unknown.
                /// </summary>
                public void InstallChest(MetaChest metaChest)
                {
                    costToPurchase = 0;
                    this.metaChest = metaChest;
                    lastGoodNotificationState = NotificationState.Unknown;
                }

                /// <summary>
                /// Records the click as Clicked, so the next InstallUI rebuilds but keeps the safe
                /// model visible and skips the Start animation.
                /// </summary>
                public void HandleChestClick(MetaChest metaChest)
                {
                    costToPurchase = 0;
                    this.metaChest = metaChest;
                    lastGoodNotificationState = NotificationState.Clicked;
                }
            }
        }
    }
}
