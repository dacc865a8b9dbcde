using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;
using P31.ImposterSystem;

public sealed partial class MenuMode_MainMenu : MenuMode
{
 public sealed partial class MapUI
 {
    #region Sub Classes and Enums
    public sealed partial class StateUIData
    {
      public sealed partial class ResourceItem: ResourceItemRaw
      {
        #region DATA
        public enum ExtortionState
        {
          NotReadyForExtortion = 0,
          ReadyForExtortion = 1,
          ClickedBeforeExtortion = 2,
          BeingExtorted = 4,
          None = 0, Default = 0 // the empty flag set, as other pieces name it
        };

        private enum ResourceState
        {
          Nothing,
          EmptyPlot,
          InProgress,
          Complete,
          InternalUpgrading,
          Unknown
        };

        #endregion // DATA
        #region EMITTERS

        // Used to present arrows over Collect Cash/XP/Gold buttons after new cash/XP is found in the background
        public void TrackIconWithTutorialArrow()
        {
            Vector3 goPos = uiElementHasIncome.transform.TransformPoint(Vector3.zero);
            UITutorialArrow.Track3D(uiElementHasIncome,
                                    UITutorialArrow.Position.Above,
                                    UITutorialArrow.ZTrack.Absolute,
                                    Mathf.FloorToInt(1.0f-goPos.z),
                                    0.02f, new Vector2(0.5f, 1.0f), 14, new Vector3(25,0,0));
        }

        //  Simple reset functions so we are sure to present updated info when something changes (e.g. balance adjustment)
        public void ResetLastGoodStates()
        {
            lastGoodItemsToCollect = -1;
            lastGoodCashFull = false;
            lastGoodShieldState = false;
        }

        //=====================================================================
        #region Collection Lockon Methods
        public bool GetCanCollect()
        {
            return DateTime.Now > this.lastCollectionTime;
        }

        public void FlagAsCollecting()
        {
            this.lastCollectionTime = DateTime.Now + TimeSpan.FromSeconds(MetaConstsManager.metaConsts.delayBetweenSuccessiveCollects);
        }

        public void FlagAsDoneCollecting()
        {
            this.lastCollectionTime = DateTime.Now;
        }
        #endregion // Collection Lockon Methods

        #region EFFECTS

        // Returns the position in UI coords where the effect is playing
        private Vector3 GetScreenSpacePos(Vector3 pos)
        {
            Vector3 result = mapCamera.WorldToScreenPoint(goEffectRoot.transform.position);
            result.x -= (0.5f * Screen.width);
            result.y = -result.y + (0.5f * Screen.height);
            result /= UIManager.DefinitionScalar;

            return result;
        }

        // Utility functions so we don't over emit effects
        public void PlayEffectCollect(int gainedCash)
        {
            if(gainedCash > 0)
            {
                PlayEffect(UIManager.Definition == UIDefinition.HD ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectCollectX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectCollect, ModalTopStripDialog.GetCashRootObject());

                Fabric.EventManager.Instance.PostEvent("Hud/Map_MoneyExplode");
            }
            else
                PlayEffect(UIManager.Definition == UIDefinition.HD ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectCollectX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectCollect, null);
        }

        public void PlayEffectCollectNumbers(int gainedCash)
        {
            if(gainedCash > 0)
            {
                incomeValueDistance = 0.0f;
                Vector3 goPos = GetScreenSpacePos(goEffectRoot.transform.position);
                uiTextBlockIncomeValue.Text = gainedCash.ToString();
                uiTextBlockIncomeValue.FontColour = incomeValueColourCash;
                uiTextBlockIncomeValue.Offset = new Vector2(goPos.x, goPos.y);
                uiTextBlockIncomeValue.gameObject.SetActive(true);
            }
        }

        public void PlayEffectDemolish()
        {
            PlayEffect(UIManager.Definition == UIDefinition.HD ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectDemolishX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectDemolish, null);

            Fabric.EventManager.Instance.PostEvent("Hud/Map_DemolishBuilding");
        }

        public void PlayEffectFinish(int gainedXP)
        {
            if(gainedXP > 0)
            {
                PlayEffect(UIManager.Definition == UIDefinition.HD ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectFinishX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectFinish, ModalTopStripDialog.GetLevelRootObject());
                incomeValueDistance = 0.0f;
                Vector3 goPos = GetScreenSpacePos(goEffectRoot.transform.position);

                if(!UIRoot.IsModalActive())
                {
                    uiTextBlockIncomeValue.Text = gainedXP.ToString();
                    uiTextBlockIncomeValue.FontColour = incomeValueColourXP;
                    uiTextBlockIncomeValue.Offset = new Vector2(goPos.x, goPos.y);
                    uiTextBlockIncomeValue.gameObject.SetActive(true);

                    Fabric.EventManager.Instance.PostEvent("Hud/Build_Complete");
                }
            }
        }

        public void PlayEffectGold(int gainedGold)
        {
            if(gainedGold > 0)
            {
                PlayEffect(UIManager.Definition == UIDefinition.HD ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectGoldX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectGold, ModalTopStripDialog.GetGoldRootObject());
                incomeValueDistance = 0.0f;
                Vector3 goPos = GetScreenSpacePos(goEffectRoot.transform.position);
                uiTextBlockIncomeValue.Text = gainedGold.ToString();
                uiTextBlockIncomeValue.FontColour = incomeValueColourGold;
                uiTextBlockIncomeValue.Offset = new Vector2(goPos.x, goPos.y);
                uiTextBlockIncomeValue.gameObject.SetActive(true);

                Fabric.EventManager.Instance.PostEvent("Hud/CollectGold");
            }
        }   

        public void PlayEffectGoneBust()
        {
            PlayEffect(UIManager.Definition == UIDefinition.HD ? MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectBustX2 : MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectBust, ModalTopStripDialog.GetGoldRootObject());
            incomeValueDistance = 0.0f;
            Vector3 goPos = GetScreenSpacePos(goEffectRoot.transform.position);
            uiTextBlockIncomeValue.Text = TextManager.Msg("MAP_BankruptProperty_IncomeValue");
            uiTextBlockIncomeValue.FontColour = incomeValueColourBankrupt;
            uiTextBlockIncomeValue.Offset = new Vector2(goPos.x, goPos.y);
            uiTextBlockIncomeValue.gameObject.SetActive(true);

            Fabric.EventManager.Instance.PostEvent("Hud/Map_DemolishBuilding");
        }

        #endregion // EFFECTS

        #endregion // EMITTERS
      } // ResourceItem

      // Colour Logic, ensure strings match uxml colour list!

      private enum ColourTransState
      {
          None,
          AvailableToWhite,
          WhiteToFriendly,
          InaccessibleToAvailable
      }

      private sealed class ColourSet
      {
        public Color tint;
        public Color state;
        public Color roads;
        public Color edge;
 
        public ColourSet(Color tint, Color state, Color roads, Color edge)
        {
            this.tint = tint;
            this.state = state;
            this.roads = roads;
            this.edge = edge;
        }
      }

      public enum AccessType
      {
        Unknown,    // Kind of a special case...
        Home,
        Friendly,
        Available,
        Inaccessible
      }
    } // StateUIData

    private class CinemaUI
    {
        #region DATA

        DateTime timeUntilNextAvailableAdCheck = DateTime.Now;
        double adCheckFrequency = 10;
        bool inAvailableAdCheck;

        GameObject goHolder;    
        Camera mapCamera;

        public ResourceItemRaw resourceItem;
        GameObject goCinemaSparkles;
        bool isBound;

        #endregion

        public CinemaUI() { }

        #region EMITTERS

        public void Bind(GameObject go, Camera mapCamera, GameObject goCinemaSparkles)
        {
            isBound = true;

            goHolder = go;
            this.mapCamera = mapCamera;

            float definitionScalar = UIManager.DefinitionScalar;
            float size = 0.012f / definitionScalar;
            
            // Attach our 3D container to the Resource in uxml
            GameObject goResource = Helper.FindInChildren(go,"Resource");
            if(goResource != null)
            {
                resourceItem = new ResourceItemRaw(
                    specialStateCinema,
                    null,
                    null);

                resourceItem.go3DMapItem.transform.parent = goResource.transform;
                resourceItem.go3DMapItem.transform.localPosition = new Vector3(0,0.1f,0);
                resourceItem.go3DMapItem.transform.eulerAngles = new Vector3(0,180,0);
                resourceItem.go3DMapItem.transform.localScale = new Vector3(size, size, size);
                resourceItem.buildingModelScaleFactor = 2.0f;
                resourceItem.go3DMapItem.gameObject.SetActive(true);
                resourceItem.uiImageHasIncome.AtlasSprite = "TokensSmall_Icon";

                this.goCinemaSparkles = goCinemaSparkles;
                this.goCinemaSparkles.transform.parent = resourceItem.go3DMapItem.transform;
                this.goCinemaSparkles.transform.localPosition = new Vector3(0, 110, UIManager.DefinitionScalar * 40.0f);
                this.goCinemaSparkles.transform.eulerAngles = new Vector3(0, 180, 0);
                this.goCinemaSparkles.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                resourceItem.uiElementBankrupt.gameObject.SetActive(false);
                resourceItem.uiElementHasIncome.gameObject.SetActive(false);
                resourceItem.uiElementProgressRoot.gameObject.SetActive(false);
                resourceItem.uiIconImage.gameObject.SetActive(false);

                goCinemaSparkles.SetActive(false);

                // Prefab uses Timeline Controller
                GameObject dialogDrivein = Helper.FindInChildren(goHolder,"PF_MET_DriveIn_10(Clone)");
                if(dialogDrivein != null)
                {
                    TimelineController ani = dialogDrivein.GetComponent<TimelineController>();
                    ani.PlayRange("Cinema_OFF"); 
    
                } // dialogDrivein
            } // goResource
        }

        public void InstallUI()
        {
            if(isBound)
            {
                string strAssetName = "Assets/Interface/MetaGame_Heist/MapBuildingModels/1/Prefab/PF_MET_DriveIn_10.prefab";
                resourceItem.LoadMaterial(strAssetName);
            }
        }
        
        public void Update()
        {
            if(isBound)
            {
                isBound = false; // clear the bind flag, we are now updated
                return;
            }

            // Turn on/off UI depending on ad availability
            if(!inAvailableAdCheck && timeUntilNextAvailableAdCheck < DateTime.Now)
            {
                inAvailableAdCheck = true;
                bool adAvailable = MonoSingleton<MenuController>.Instance.VideoAdAvailable();
                bool lastAvailable = PlayerPrefsHelper.ReadBool("AdAvailable", false);

                // If ad availability changed flag for save and play sfx
                if(lastAvailable != adAvailable)
                {
                    PlayerPrefsHelper.WriteBool("AdAvailable",adAvailable);
                    if(resourceItem.go3DMapItem.activeInHierarchy && adAvailable && !resourceItem.uiElementHasIncome.gameObject.activeInHierarchy)
                        Fabric.EventManager.Instance.PostEvent("Hud/CinemaOpen", Fabric.EventAction.PlaySound);
                }

                // Flip 3d animation
                GameObject dialogDrivein = Helper.FindInChildren(goHolder,"PF_MET_DriveIn_10(Clone)");
                if(resourceItem.go3DMapItem.activeInHierarchy && adAvailable && dialogDrivein != null)
                {
                    
                    TimelineController ani = dialogDrivein.GetComponent<TimelineController>();
                    if(ani.ActiveRange == null)                                             // no active range? set us up with ON range
                        ani.PlayRange("Cinema_ON");                                        
                    else
                    {
                        if(ani.ActiveRange.identifier != "Cinema_ON")                       // Ani in progress toward OFF but adAvail, reverse it with ON range
                            ani.PlayRange("Cinema_ON");
                    }
                } // 3d UI

                resourceItem.uiElementHasIncome.gameObject.SetActive(adAvailable);
                goCinemaSparkles.SetActive(adAvailable);

                timeUntilNextAvailableAdCheck = DateTime.Now + TimeSpan.FromSeconds(adCheckFrequency);
                inAvailableAdCheck = false;

            }
        }

        public void Disable()
        {
            resourceItem.go3DMapItem.SetActive(false);
        }

        public void KillPlayingEffects()
        {
            if (resourceItem != null)
                resourceItem.KillPlayingEffects();
            if (goCinemaSparkles != null)
                goCinemaSparkles.SetActive(false);

        }

        #region POPUPS

        public void PlayAd()
        {

            MonoSingletonAuto<AnalyticsDataManager>.Instance.CinemaAdWanted();

            bool adAvailable = MonoSingleton<MenuController>.Instance.VideoAdAvailable();

            if(adAvailable)
            {
                MenuController.TransitionToMode(MenuController.MenuModes.cinema);
            }
            else
            {
                ModalDialog dialog = ModalDialog.FindDialogObject("UIRoot:Dialog");
                if(dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
                {
                    dialog.SetActionHandler(null,true);
                    dialog.SetCloseHandler(null,true);
                    dialog.InvokeDialogForText(TextManager.Msg("CINEMA_ClosedPrompt_Title"), TextManager.Msg("CINEMA_ClosedPrompt_Desc"),TextManager.Msg("CINEMA_ClosedPrompt_ButtonText"));   
                }
            }
        }

        #endregion
        #endregion
    }

    private class PrintFactoryUI
    {
        #region DATA

        GameObject goHolder;    
        Camera mapCamera;

        public ResourceItemRaw resourceItem;
        bool isBound;
        int currCombinedActive = -1;

        TimelineController timeline;

        #endregion

        public PrintFactoryUI() { }

        #region EMITTERS

        public void Bind(GameObject go, Camera mapCamera)
        {
            isBound = true;

            goHolder = go;
            this.mapCamera = mapCamera;

            float size = 0.006f / UIManager.DefinitionScalar;
            
            // Attach our 3D container to the Resource in uxml
            GameObject goResource = Helper.FindInChildren(go,"Resource");
            if(goResource != null)
            {
                resourceItem = new ResourceItemRaw(
                    specialStatePrintFactory,
                    null,
                    null);

                resourceItem.go3DMapItem.transform.parent = goResource.transform;
                resourceItem.go3DMapItem.transform.localPosition = new Vector3(0,0.1f,0);
                resourceItem.go3DMapItem.transform.eulerAngles = new Vector3(0,180,0);
                resourceItem.go3DMapItem.transform.localScale = new Vector3(size, size, size);
                resourceItem.buildingModelScaleFactor = 2.0f;
                resourceItem.go3DMapItem.gameObject.SetActive(true);
                resourceItem.uiImageHasIncome.AtlasSprite = "TokensSmall_Icon";

                resourceItem.uiElementBankrupt.gameObject.SetActive(false);
                resourceItem.uiElementHasIncome.gameObject.SetActive(false);
                resourceItem.uiElementProgressRoot.gameObject.SetActive(false);
                resourceItem.uiIconImage.gameObject.SetActive(false);

                timeline = null;
                currCombinedActive = -1;
            }
        }

        public void InstallUI()
        {
            if(isBound)
            {
                string strAssetName = "Assets/Interface/MetaGame_Heist/MapBuildingModels/1/Prefab/PF_MET_PrintFactory_01.prefab";
                resourceItem.LoadMaterial(strAssetName);
            }
        }
        
        public void Update()
        {
            if(timeline == null && resourceItem != null && resourceItem.go3DMapItem != null)
                timeline = resourceItem.go3DMapItem.GetComponentInChildren<TimelineController>();

            if(timeline != null)
            {
                int isDailyLoginActive = Convert.ToInt32(MonoSingletonAuto<DailyLoginManager>.Instance.IsActive());

                int potentialActiveRewards = 0;
                IList<DailyLoginDisplay> activeRewards = MonoSingletonAuto<DailyLoginManager>.Instance.GetActiveRewards();
                if(activeRewards.Count > 0 && activeRewards[0].startTime.IsInThePast() && !activeRewards[0].completed)
                    potentialActiveRewards = 1;
               
                int combinedActive = isDailyLoginActive * potentialActiveRewards;
                if (combinedActive != currCombinedActive)
                {
                    switch (combinedActive)
                    {
                        case 0: timeline.PlayRange("PrintFactory_OFF");
                            break;

                        case 1: timeline.PlayRange("PrintFactory_ON");
                            break;
                    }

                    currCombinedActive = combinedActive;
                }
            }

            if(isBound)
            {
                isBound = false; // clear the bind flag, we are now updated
                return;
            }
        }

        public void Disable()
        {
            resourceItem.go3DMapItem.SetActive(false);
        }

        public void KillPlayingEffects()
        {
            if (resourceItem != null)
                resourceItem.KillPlayingEffects();

            currCombinedActive = -1;
        }

        #endregion
    }

    private class PVPEnemyBaseUI
    {
        private enum PrefabType { unknown,baseLevel, realLevel, destroyed };

        GameObject goHolder;    
        Camera mapCamera;

        PrefabType prefabType;

        MetaPvPBase pvpEnemyBase;

        public ResourceItemRaw resourceItem;

        public PVPEnemyBaseUI() {}

        #region EMITTERS

        public void Bind(GameObject go, Camera mapCamera)
        {
            goHolder = go;
            this.mapCamera = mapCamera;

            float size = 0.011f / UIManager.DefinitionScalar;
            
            // Attach our 3D container to the Resource in uxml
            GameObject goResource = Helper.FindInChildren(go,"Resource");
            if(goResource != null)
            {
                string strName = go.name.Replace("pvpEnemyBase",string.Empty);
                int iIndex = int.Parse(strName) - 1;
                iIndex = specialStatePVPEnemyStart - iIndex;
                
                resourceItem = new ResourceItemRaw(
                    iIndex,
                    null,
                    null);

                resourceItem.go3DMapItem.transform.parent = goResource.transform;
                resourceItem.go3DMapItem.transform.localPosition = new Vector3(0,0.1f,0);
                resourceItem.go3DMapItem.transform.eulerAngles = new Vector3(0,180,0);
                resourceItem.go3DMapItem.transform.localScale = new Vector3(size, size, size);
                resourceItem.go3DMapItem.gameObject.SetActive(true);

                resourceItem.uiElementBankrupt.gameObject.SetActive(false);
                resourceItem.uiElementProgressRoot.gameObject.SetActive(false);
                resourceItem.uiIconImage.gameObject.SetActive(false);

                Helper.SetLayer(resourceItem.uiTextBlockHasIncome.gameObject,14,false);
                resourceItem.uiImageHasIncome.gameObject.SetActive(false);

                resourceItem.uiImageHasIncomeBackground.AtlasSprite = "MapIcons_ContainerLevel";
                resourceItem.uiImageHasIncomeBackground.Width = 42;
                resourceItem.uiImageHasIncomeBackground.Margin.bottom = -2;

            }
        }

        public void InstallUI(MetaPvPBase enemyBase)
        {
            if(!PlayerMapManager.GetMapIsSetup())
            {
                goHolder.SetActive(false);
                return;
            }
            
            if(enemyBase == null)
            {
                resourceItem.uiElementHasIncome.gameObject.SetActive(false);
                resourceItem.uiTextBlockHasIncome.gameObject.SetActive(false);
                if(!MonoSingletonAuto<PVPManager>.Instance.PVPIsShowing())
                {
                    return; 
                }

                goHolder.SetActive(true);

                if(prefabType != PrefabType.baseLevel)
                {
                    prefabType = PrefabType.baseLevel;
                    resourceItem.LoadMaterial("Assets/Interface/MetaGame_Heist/MapBuildingModels/1/Prefab/PF_MET_MexicanCartelMansionEnemy_01.prefab");
                }
            }
            else
            {
                pvpEnemyBase = enemyBase;

                if(enemyBase.State == MetaPvPBaseState.Hidden)
                {
                    if(prefabType != PrefabType.baseLevel)
                    {
                        prefabType = PrefabType.baseLevel;
                        resourceItem.LoadMaterial("Assets/Interface/MetaGame_Heist/MapBuildingModels/1/Prefab/PF_MET_MexicanCartelMansionEnemy_01.prefab");
                    }
                    
                    resourceItem.uiElementHasIncome.gameObject.SetActive(false);
                    resourceItem.uiTextBlockHasIncome.gameObject.SetActive(false);
                }
                else
                {
                    int level = PlayerPromotionData.GetLevel(enemyBase.XP);
                    int rank = MenuMode_Helpers.GetRank(level);
                    resourceItem.uiTextBlockHasIncome.Text = level.ToString();

                    int assetIndex = level - MetaConstsManager.metaConsts.pvpUnlockAtLevel;
                                    
                    resourceItem.uiImageLevelBar.Width = 41;
                    resourceItem.uiImageLevelBar.Margin.bottom = 3;
                    resourceItem.uiImageLevelBar.FillAmount = MenuMode_Helpers.GetNormalisedRankProgress(level);
                    resourceItem.uiImageLevelBar.TintColour = MenuMode_Helpers.GetRankColor(rank); ;
                    resourceItem.uiImageLevelBar.gameObject.SetActive(true);

                    int arrayCount = MetaConstsManager.metaConsts.pvpLevelToBaseAssetSuffix.Length;

                    int assetIndexMax = assetIndex;
                    if(assetIndexMax < 0)
                        assetIndexMax = 0;
                    if(assetIndexMax >= arrayCount)
                        assetIndexMax = arrayCount-1;

                    string strSuffix = MetaConstsManager.metaConsts.pvpLevelToBaseAssetSuffix[assetIndexMax];

                    if(enemyBase.State == MetaPvPBaseState.Destroyed)
                    {
                        if(prefabType != PrefabType.destroyed)
                        {
                            prefabType = PrefabType.destroyed;
                            resourceItem.LoadMaterial("Assets/Interface/MetaGame_Heist/MapBuildingModels/1/Prefab/PF_MET_MexicanCartelMansionEnemyDestroyed" + strSuffix + ".prefab");
                        }
                        
                        resourceItem.uiElementHasIncome.gameObject.SetActive(false);
                        resourceItem.uiTextBlockHasIncome.gameObject.SetActive(false);
                    }
                    else
                    {
                        if(prefabType != PrefabType.realLevel)
                        {
                            prefabType = PrefabType.realLevel;
                            resourceItem.LoadMaterial("Assets/Interface/MetaGame_Heist/MapBuildingModels/1/Prefab/PF_MET_MexicanCartelMansionEnemy" + strSuffix + ".prefab");
                        }
                                            
                        resourceItem.uiElementHasIncome.gameObject.SetActive(true);
                        resourceItem.uiTextBlockHasIncome.gameObject.SetActive(true);
                    }
                }
            }
        }

        public void Update()
        {

        }

        public void KillPlayingEffects()
        {
            if (resourceItem != null)
                resourceItem.KillPlayingEffects();
        }

        public MetaPvPBase PVPBase()
        {
            return pvpEnemyBase;
        }
 
        #endregion
    }

    private class PropertyOptionsUIBase
    {
        protected readonly Color colourCircleRed =    new Color32( 192, 67, 43, 255 );
        protected readonly Color colourCircleGreen =  new Color32(  48, 187, 85, 255 );
        
        protected bool isActive;

        protected GameObject goRoot;

        public float highlightTime = 0.0f;

        public bool GetIsActive()
        {
            return isActive;
        }

        #region EMITTERS

        public virtual void Bind(GameObject goRoot)
        {
            this.goRoot = goRoot;
        }

        public virtual void ShowUI()
        {
            goRoot.SetActive(true);

            if(!isActive)
                MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton);

            isActive = true;

        }

        public virtual void CloseUI()
        {
            if(!isActive)
                return;
            
            MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);
            goRoot.SetActive(false);
            isActive = false;
        }

        protected void OnAndroidBackButton()
        {
            CloseUI();
        }

        public virtual void Shutdown()
        {
        }

        public virtual void Update()
        {
        }

        protected void ShowButton(XUIButton button, string managedText, string image, Color colour, Action<UIControl> onClick)
        {
            button.SetManagedText(managedText);
            button.SetImageAtlasSprite(image);

            UIButton uiButton = button.GetUIButton();
            UIImage circle = Helper.FindInChildren<UIImage>(uiButton, "Image:Circle");

            circle.TintColour = colour;
            
            button.SetEventHandler(onClick);
            button.SetVisibility(UIElement.VisibilityType.Visible);
        }

        protected void HideButton(XUIButton button)
        {
            button.SetVisibility(UIElement.VisibilityType.Collapsed);
        }

        protected void UpdateHighlight(Material theMaterial, UIImage theImage)
        {
            float fPulseSpeed = 5.0f;

            float fHightlightAlpha = (-Mathf.Sin(highlightTime* fPulseSpeed)  * 0.5f) + 0.5f;

            float scaleY = highlightTime < 0.1f ? 0.7f : 1.0f;

            if(highlightTime == 0.0f)
                Fabric.EventManager.Instance.PostEvent("Hud/Highlight");

            float tintLevel = 0.5f + (fHightlightAlpha * 1.0f);
            theImage.TintColour = new Color(tintLevel, tintLevel, tintLevel, 1.0f);

            if(theMaterial != null)
            {
                theMaterial.SetColor("_TintColor", new Color(tintLevel, tintLevel, tintLevel, 1.0f));
                theMaterial.SetVector("_Scale", new Vector4(1.0f, scaleY, 1.0f, 1.0f));
            }

            highlightTime += Time.deltaTime;
        }

        protected void ResetHighlight(Material theMaterial, UIImage theImage)
        {
            theImage.TintColour = Color.white;

            if(theMaterial != null)
            {
                theMaterial.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 1.0f));
                theMaterial.SetVector("_Scale", new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            }

            highlightTime = 0.0f;
        }

        #endregion
    }

    #region PROPERTY OPTIONS UI

    private sealed partial class PropertyOptionsUI: PropertyOptionsUIBase
    {
        #region DATA
        XUIButton buttonOption1 = new XUIButton();
        XUIButton buttonOption2 = new XUIButton();
        XUIButton buttonOption3 = new XUIButton();
        XUIButton buttonOption4 = new XUIButton();

        UITextBlock uiTextBlockTitle;
        UITextBlock uiTextBlockLevel;

        private int stateIndex;

        public MapUI.StateUIData stateUIData;
        MetaPlot plotData;
        MapPlotBuildings.Info buildingInfo;
        MapPlotBuildings.Info upgradedBuildingInfo;

        private int cachedCostToSkipBuild = 0;
        private int onClickFinishBuild_GoldAmount = 0;

        #endregion

        #region EMITTERS

        public override void Bind(GameObject goRoot)
        {
            base.Bind(goRoot);

            uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: Info");
            uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(this.goRoot, "TextBlock: InfoLevel");
            buttonOption1.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption1"),null,XUIButton.StateType.AnimateBorderColours);
            buttonOption2.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption2"),null,XUIButton.StateType.AnimateBorderColours);
            buttonOption3.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption3"),null,XUIButton.StateType.AnimateBorderColours);
            buttonOption4.Bind(Helper.FindInChildren<UIButton>(this.goRoot, "Button: PropertyOption4"),null,XUIButton.StateType.AnimateBorderColours);
            buttonOption1.InstallEventHandlers();
            buttonOption2.InstallEventHandlers();
            buttonOption3.InstallEventHandlers();
            buttonOption4.InstallEventHandlers();

            this.goRoot.SetActive(false);
        }

        void ColourButtonCircle(XUIButton button, Color color)
        {
            UIButton uiButton = button.GetUIButton();
            UIImage circle = Helper.FindInChildren<UIImage>(uiButton, "Image:Circle");

            circle.TintColour = color;
        }
        #endregion // EMITTERS
    } // PropertyOptionsUI

    #endregion
    #endregion
 }
}
