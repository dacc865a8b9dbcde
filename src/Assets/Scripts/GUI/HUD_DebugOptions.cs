using System.Collections.Generic;
using UnityEngine;

public sealed class HUD_DebugOptions : HUD_ElementBase
{
    // Singleton management
    static private HUD_DebugOptions instance = null;

    /// <summary>
    /// While unset, this searches Resources.FindObjectsOfTypeAll, which also returns inactive
    /// objects and assets such as prefabs. Only objects with a parent are taken; the last one found
    /// wins, and each extra one logs an error. The result is cached, but a destroyed instance
    /// compares equal to null under Unity's operator, so the search then runs again.
    /// </summary>
    static public HUD_DebugOptions Instance
    {
        get
        {
            if (null == instance)
            {
                HUD_DebugOptions[] objects = Resources.FindObjectsOfTypeAll(typeof(HUD_DebugOptions)) as HUD_DebugOptions[];
                foreach (HUD_DebugOptions hudObject in objects)
                {
                    if (null != hudObject.transform.parent)
                    {
                        if (null != instance)
                        {
                            Debug.LogError("HUD singleton " + objects.GetType().Name + " has " + objects.Length + " items. more than 1 in scene!!!");
                        }

                        instance = hudObject;
                    }
                }
            }

            return instance;
        }
    }

    public bool hudFree = false;
    public bool enemyManagerDisplay = false;

    public bool autoPlay = false;
    public bool useManualReload = false;
    public bool displayReloadTime = false;

    public bool pauseGame = false;
    /// <summary>
    /// Not serialized, so it is never saved with the scene or shown in the inspector, and every
    /// load starts from false.
    /// </summary>
    [System.NonSerialized]
    public bool singleKillCoverPoint = false;
    public bool infiniteKillCoverPoint = false;
    public bool theThreeIs = false;         // This is to switch on all the cheats!
    public bool allowFiringAtCoverPointSelect = false;
    public bool infiniteAmmo = false;
    public bool noDamageWeapons = false;
    public bool invulnerable = false;
    public bool accurateEnemies = false;

    public bool dwSimultaneous = false;
    public bool testLootDrop = false;

    public bool damageDisplayALL = false;       // Display damage for player + enemies
    public bool displayLogWindow = false;
    public bool forceAimMode = false;

    public bool debugProjectiles = false;
    public bool debugDrawSplashDamage = false;

    public bool weaponSkillDebug = false;
    public bool characterSkillDebug = false;
    /// <summary>
    /// 0 means no override. The panel slider sets it between 0 and 1 and shows it as a percentage.
    /// </summary>
    public float aiSkillOverride = 0.0f;

    public bool forceSpecialEnemiesOn = false;

    /// <summary>
    /// The panel slider rounds this to 0 or 1.
    /// </summary>
    public float sniperFireMode = 0;

    /// <summary>
    /// Milliseconds; the panel slider sets it between 0 and 750.
    /// </summary>
    public float tapPressCoverDelay = 500.0f;
    
    #region Numeric Values
    /// <summary>
    /// Not serialized, so it starts true on every load. ToggleThreeIs and the panel both write it
    /// and pass it on to the level timer.
    /// </summary>
    [System.NonSerialized]
    public bool useCountDownTimer = true;
    #endregion

    #region RepLinks Aiming
    public bool useFootClamping = true;
    public bool ikEnabled = true;
    public bool ikRotEnabled = true;
    public bool ikPropBoneOffset = true;
    public float aimRaycastSpread = 0.005f;
    public bool strictBottomRowAiming = true;

    public bool useGunAdjust = true; 
    public float aimDistMult = 50.0f;
    #endregion
    
    /// <summary>
    /// Copied to OnGUIManager's debugEnable on every OnGUI pass while the panel shows.
    /// </summary>
    public bool debugGUI = true;

    public void OnDestroy()
    {

    }

    /// <summary>
    /// base.Start registers the object with HUDManager. Reading Instance here also fills the
    /// instance field that OnGUI and ToggleThreeIs use directly.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        Instance.useManualReload = false;
    }

    public override void Show(bool bShow)
    {
        base.Show(bShow);

    }

    // For UI
    public void OnGUI()
    {
        if (IsShowing)
        {
            // The panel covers 80% of the screen with a 10% margin on each side. At 1920x1080 that
            // gives left 192, top 108 and a row spacing of 864/20 = 43 pixels.
            float screenPercent = 0.8f;
            int leftBorder = (int)(Screen.width * ((1.0f - screenPercent) / 2.0f));
            int topBorder = (int)(Screen.height * ((1.0f - screenPercent) / 2.0f));

            // The backing box reaches 10 pixels beyond the content area on every side.
            GUI.Box(new Rect(leftBorder - 10, topBorder - 10, (int)(Screen.width * screenPercent) + 20, (int)(Screen.height * screenPercent) + 20), string.Empty);

            int spacing = (int)(Screen.height * screenPercent) / 20;

            // Title
            if (GUI.Button(new Rect(leftBorder - 10, topBorder - 40, (int)(Screen.width * screenPercent) + 20, 20), "Debug Options"))
            {
                // The title bar above the box also works as a close button.
                Show(false);
                Activate(false);
            }

            // The label shows whether the combined cheat mode is on.
            if (instance.theThreeIs)
            {
                GUI.Label(new Rect(leftBorder, topBorder, 100, spacing), "3iS");
            }
            else
            {
                GUI.Label(new Rect(leftBorder, topBorder, 100, spacing), "!3iS");
            }

            topBorder += spacing;

            instance.debugGUI = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.debugGUI, "GUIs ENABLED");
            // Passed on every pass, not only when the toggle changes.
            MonoSingletonAuto<OnGUIManager>.Instance.debugEnable = instance.debugGUI;

            topBorder += spacing;

            bool newHudFree = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.hudFree, "HUD FREE");
            topBorder += spacing;
            // The HUD camera is switched only when the toggle changes, and it is off while HUD
            // FREE is on.
            if (newHudFree != instance.hudFree)
            {
                instance.hudFree = newHudFree;
                if (HUDManager_Crime.Instance.hudCamera != null)
                {
                    HUDManager_Crime.Instance.hudCamera.SetActive(!newHudFree);
                }
            }
            instance.enemyManagerDisplay = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.enemyManagerDisplay, "Enemy Info");
            topBorder += spacing;

            instance.invulnerable = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.invulnerable, "Invulnerable");
            topBorder += spacing;

            instance.infiniteAmmo = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.infiniteAmmo, "InfiniteAmmo");
            topBorder += spacing;

            instance.noDamageWeapons = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.noDamageWeapons, "No Damage");
            topBorder += spacing;

            bool oldAutoPlay = instance.autoPlay;
            instance.autoPlay = GUI.Toggle(new Rect(leftBorder, topBorder, 100, spacing), instance.autoPlay, "Auto Play");
            topBorder += spacing;

            // A change in either direction reselects the main player, if there is one.
            if (oldAutoPlay != instance.autoPlay)
            {
                Player mainPlayer = EnemyManager.GetMainPlayer();
                if (mainPlayer)
                {
                    mainPlayer.SetPlayerSelectActive(true);
                }
            }

            instance.useCountDownTimer = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.useCountDownTimer, "Use Countdown Timer");
            // Passed to the timer on every pass. Nothing happens if there is no HUD_Timer object
            // or it has no HUD_LevelTimer.
            GameObject objectTimer = HUDManager.GetHUDElementObject("HUD_Timer");
            if (objectTimer)
            {
                HUD_LevelTimer levelTimer = objectTimer.GetComponent<HUD_LevelTimer>();
                if (levelTimer)
                {
                    levelTimer.SetCountdownActive(instance.useCountDownTimer);
                }
            }
            topBorder += spacing;

            instance.singleKillCoverPoint = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.singleKillCoverPoint, "Single Kill Cover Point");
            topBorder += spacing;

            instance.infiniteKillCoverPoint = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.infiniteKillCoverPoint, "Infinite Kill Cover Point");
            topBorder += spacing;

            bool newAllowFiringAtCoverPointSelect = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.allowFiringAtCoverPointSelect, "Fire @ Select Cover");
            instance.allowFiringAtCoverPointSelect = newAllowFiringAtCoverPointSelect;
            topBorder += spacing;

            instance.forceAimMode = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.forceAimMode, "force Aim");
            topBorder += spacing;

            instance.debugProjectiles = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.debugProjectiles, "debug projectiles");
            topBorder += spacing;

            instance.damageDisplayALL = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.damageDisplayALL, "Damage Display");
            topBorder += spacing;

            bool newDisplayLogWindow = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.displayLogWindow, "Log Window");
            topBorder += spacing;
            if(instance.displayLogWindow != newDisplayLogWindow)
            {
                instance.displayLogWindow = newDisplayLogWindow;

            }

            instance.accurateEnemies = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.accurateEnemies, "Accurate Enemies");
            topBorder += spacing;

            instance.debugDrawSplashDamage = GUI.Toggle(new Rect(leftBorder, topBorder, 140, spacing), instance.debugDrawSplashDamage, "Draw Splash Damage");
            topBorder += spacing;

            // Rows restart from the top for the fixed buttons: Exit goes 21 spacings down and Quit
            // Level 23, below the roughly 20 spacings that the box spans.
            topBorder = (int)(Screen.height * ((1.0f - screenPercent) / 2.0f));
            topBorder += spacing * 21;

            if (GUI.Button(new Rect(leftBorder - 10, topBorder, (int)(Screen.width * screenPercent) + 20, 20), "EXIT"))
            {
                Show(false);
                Activate(false);
            }

            topBorder = (int)(Screen.height * ((1.0f - screenPercent) / 2.0f));
            topBorder += spacing * 23;

            if (GUI.Button(new Rect(leftBorder - 10, topBorder, (int)(Screen.width * screenPercent) + 20, 20), "QUIT LEVEL"))
            {
                Show(false);
                Activate(false);

                // The panel is hidden and deactivated before the quit call.
                LevelController.QuitGame();
            }

            // The right column uses panes a third of the screen wide and a thirtieth of its
            // height, with the left edge at 80% of the width minus half a pane. At 1920x1080 that
            // is 640 wide and 36 high, starting at x 1216, and rows still step by spacing.
            int paneWidth = Screen.width / 3;
            int paneHeigt = (Screen.height) / 2 / 15;
            topBorder = (int)(Screen.height * ((1.0f - screenPercent) / 2.0f));
            leftBorder = (int)(Screen.width * screenPercent) - (paneWidth / 2);

            // 0 shows UNSET; any other value shows as a whole percentage, so 0.37 shows 37.
            if(this.aiSkillOverride == 0.0f)
            {
                GUI.Label(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "AI SKILL - UNSET");
            }
            else
            {
                GUI.Label(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "AI SKILL " + (int)(this.aiSkillOverride * 100.0f));
            }
            topBorder += spacing;

            this.aiSkillOverride = GUI.HorizontalSlider(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), this.aiSkillOverride, 0.0f, 1.0f);
            topBorder += spacing;

            GUI.Label(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "SNIPE MODE " + this.sniperFireMode);
            topBorder += spacing;

            this.sniperFireMode = GUI.HorizontalSlider(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), this.sniperFireMode, 0.0f, 1.0f);
            // Rounding snaps the slider to 0 or 1.
            this.sniperFireMode = Mathf.Round(this.sniperFireMode);
            topBorder += spacing;

            // Tap2Cover
            GUI.Label(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "TAP2COVER " + (int)this.tapPressCoverDelay + "ms");
            topBorder += spacing;

            this.tapPressCoverDelay = GUI.HorizontalSlider(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), this.tapPressCoverDelay, 0.0f, 750.0f);
            topBorder += spacing;

            // Mission Timer
            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "FINAL SECONDS"))
            {
                // Sets the level timer to 5 seconds.
                MissionManager.SetLevelTimer(5.0f);
            }
            topBorder += spacing;

            topBorder += spacing;
            // An aim-testing preset. It sets cover, timer, display and damage flags together and
            // deactivates every player whose name does not contain "Main".
            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "Aim Test"))
            {
                instance.allowFiringAtCoverPointSelect = true;
                instance.infiniteKillCoverPoint = true;

                instance.useCountDownTimer = false;

                instance.weaponSkillDebug = true;
                instance.accurateEnemies = true;
                instance.damageDisplayALL = true;

                instance.invulnerable = false;
                instance.infiniteAmmo = false;
                instance.noDamageWeapons = true;
                instance.autoPlay = true;

                List<Player> players = EnemyManager.GetPlayerList();
                foreach (Player player in players)
                {
                    if (player.name.Contains("Main") == false)
                    {
                        player.gameObject.SetActive(false);
                    }
                }
            }
            topBorder += spacing;

            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "Kill Sidekicks"))
            {
                List<Player> players = EnemyManager.GetPlayerList();
                foreach (Player player in players)
                {
                    // Sidekicks are found by name: any player whose name does not contain "Main".
                    if (player.name.Contains("Main") == false)
                    {
                        player.KillMe();
                    }
                }
            }
            topBorder += spacing;

            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "Half Health"))
            {
                List<Player> players = EnemyManager.GetPlayerList();
                foreach (Player player in players)
                {
                    // -0.5 is passed to every player in the list, the main player included.
                    player.ApplyHealthAdjustment(-0.5f);
                }
            }
            topBorder += spacing;

            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "1000 raid damage"))
            {
                HUD_HealthBarRaidBoss.AdjustHealth(-1000.0f);
                HUD_RaidCashBar.AdjustHealth(-1000.0f);
            }
            topBorder += spacing;
            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, paneHeigt), "10000 raid damage"))
            {
                HUD_HealthBarRaidBoss.AdjustHealth(-10000.0f);
                HUD_RaidCashBar.AdjustHealth(-10000.0f);
            }

            topBorder += spacing;
            topBorder += spacing;

            // -1 means no completion button was pressed on this pass. Any of the three buttons
            // leads to the same calls below.
            int selectedComplete = -1;

            for (int i = 0; i < 3; ++i)
            {
                if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, spacing), "Complete " + (i + 1) + "Star" + (i > 0 ? "s" : "")))
                {
                    selectedComplete = i;
                }
                topBorder += spacing;
            }

            if (selectedComplete != -1)
            {
                // Forces the completion criteria and enables debug enemy kills before the level
                // ends as complete.
                MissionManager.DebugForceCompletionCriteria = true;
                EnemyManager.EnableDebugKillEnemies();
                LevelController.EndLevel(LevelController.LevelExitReason.missionComplete);
            }

            topBorder += spacing;

            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, spacing), "Kill Main Player"))
            {
                Player mainPlayer = EnemyManager.GetMainPlayer();
                if (mainPlayer)
                {
                    mainPlayer.KillMe();
                }
            }
            topBorder += spacing;

            if (GUI.Button(new Rect(leftBorder, topBorder, paneWidth, spacing), "Fail mission"))
            {
                // Target missions end with their own failure reason.
                if( MissionManager.IsTargetMission() )
                {
                    LevelController.EndLevel(LevelController.LevelExitReason.missionFail_targets);
                }
                else
                {
                    LevelController.EndLevel(LevelController.LevelExitReason.missionFail);
                }
            }
            topBorder += spacing;
        }
    }

    /// <summary>
    /// Flips the combined cheat mode. Invulnerability, infinite ammo and infinite cover kills
    /// follow the new value, the countdown is off while the mode is on, and the timer is updated at
    /// once. It uses the instance field, so Instance must have been read first, which Start does.
    /// </summary>
    public void ToggleThreeIs()
    {
        instance.theThreeIs = !instance.theThreeIs;

        instance.invulnerable           = instance.theThreeIs;
        instance.infiniteAmmo           = instance.theThreeIs;
        instance.infiniteKillCoverPoint = instance.theThreeIs;

        instance.useCountDownTimer = !instance.theThreeIs;
        GameObject objectTimer = HUDManager.GetHUDElementObject("HUD_Timer");
        if(objectTimer)
        {
            HUD_LevelTimer levelTimer = objectTimer.GetComponent<HUD_LevelTimer>();
            if (levelTimer)
            {
                levelTimer.SetCountdownActive(instance.useCountDownTimer);
            }
        }
    }

    // For Input
    private void Update()
    {
        if ((Input.GetKey(KeyCode.LeftShift)) && (Input.GetKeyDown(KeyCode.I)))
        {
            ToggleThreeIs();            
        }
    }


    /// <summary>
    /// Read-only; Start sets the field to false.
    /// </summary>
    public bool UseManualReload
    {
        get
        {
            return useManualReload;
        }
    }

    public bool SingleKillCoverPoint
    {
        get
        {
            return singleKillCoverPoint;
        }
    }
}
