/*
 * Drives the main menu's 3D map view each frame: touch panning, pinch zoom and fling inertia move
 * a map camera whose height sets a zoom factor, and that factor then sets the pan bounds, the
 * camera tilt and the scale of every map icon. On release, a short tap is resolved by raycasts
 * into a state, resource, special icon or armoured car click, then sent to the matching click
 * handler. Plot ownership is sorted into home, owned, available and unavailable index sets, which
 * drive state colouring, purchase boards and the cap on how many buyable states are shown. Refresh
 * flags set elsewhere are consumed in LateUpdate, and resource icons are refreshed round-robin,
 * one plot per frame. The armoured truck shows and hides on a timed cycle kept in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed partial class MenuMode_MainMenu : MenuMode {
	public sealed partial class MapUI {
        /// <summary>
        /// Saves the camera's local position under three preference keys, then zeroes pan inertia
        /// so that no fling carries over when the map is shown again. It also closes the option
        /// lists, stops running effects and turns the map camera off.
        /// </summary>
        public void OnEnd()
        {
            PlayerPrefsHelper.WriteFloat(preferenceMapCamPosX, mapCamera.transform.localPosition.x);
            PlayerPrefsHelper.WriteFloat(preferenceMapCamPosY, mapCamera.transform.localPosition.y);
            PlayerPrefsHelper.WriteFloat(preferenceMapCamPosZ, mapCamera.transform.localPosition.z);

            panDeltaX = 0f;
            panDeltaY = 0f;
            // Closing the lists here means no property panel is left open when the menu returns.
            CloseLists();
            cinemaUI.KillPlayingEffects();
            printFactoryUI.KillPlayingEffects();
            foreach (StateUIData stateUI in stateUIData)
            {
                // Each state also clears its remembered resource states, so stale values are not
                // compared against on the next entry.
                stateUI.KillPlayingEffectsAndExtortion();
                stateUI.resourceItem.ResetLastGoodStates();
            }

            MenuController.EnableMapCamera(false);
        }

        /// <summary>
        /// Shuts down the three property option panels. CloseLists only hides them.
        /// </summary>
        public void OnShutdown()
        {
            propertyOptionsUI.Shutdown();
            pvpEnemyPropertyOptionsUI.Shutdown();
            pvpPlayerPropertyOptionsUI.Shutdown();
        }

        public void CloseLists()
        {
            propertyOptionsUI.CloseUI();
            pvpEnemyPropertyOptionsUI.CloseUI();
            pvpPlayerPropertyOptionsUI.CloseUI();
        }

        /// <summary>
        /// Finds the point on the map layer under a screen position, used as the pinch zoom anchor.
        /// If the ray hits nothing it returns Vector3.zero, so the zoom then lerps toward the world
        /// origin.
        /// </summary>
        Vector3 GetTouchWorldPosStart(Vector3 pos) {
            Vector3 touchWorldPos = Vector3.zero;

		    Ray ray = mapCamera.ScreenPointToRay(pos);
            // Layer 4 only, so icon and box colliders do not stop the ray.
            int kMapLayerMask = (1 << 4);	//map

            RaycastHit hit;
            if( Physics.Raycast(ray, out hit, 10000f, kMapLayerMask) && hit.transform!=null && hit.transform.gameObject!=null ) {
                touchWorldPos = hit.point;
                // The same +5 z offset is added to camera positions in FocusOnState and
                // FocusOnTransform.
                touchWorldPos.z += 5f;
            }
            return touchWorldPos;
		}

        /// <summary>
        /// Applies one frame of camera motion. Height comes from scaleDeltaX, and x/z come from the
        /// pan deltas, from the pinch lerp or from decaying inertia. Everything is then clamped to
        /// bounds that widen as the camera lowers, and the tilt is set.
        /// </summary>
        void UpdateMapCamera(Vector3 camPosition, Vector3 camRotation, bool doPan, bool doScale) {
            Vector2 camHeightRange = new Vector2(5f, 25f);

            // This runs on every frame, not only while pinching, so leftover scaleDeltaX keeps
            // changing height as zoom inertia. A 100 px finger spread with a scalar of 1 lowers
            // the camera by 4 units.
            camPosition.y -= 0.04f * (scaleDeltaX / UIManager.DefinitionScalar );
            camPosition.y = Mathf.Clamp(camPosition.y, camHeightRange.x, camHeightRange.y );

            // mapScale is 0 at height 25 and 1 at height 5. At height 15 it is 0.5.
            mapScale = 1f - ((camPosition.y - camHeightRange.x)/(camHeightRange.y - camHeightRange.x));	// reverse y and normalize

            if( doPan ) {
                // pan camera
                camPosition.x += (0.028f - (mapScale * 0.020f)) * (panDeltaX / UIManager.DefinitionScalar );
                // Pan speed per pixel falls from 0.028 at mapScale 0 to 0.008 at mapScale 1, so a
                // lower camera moves less per drag. z is subtracted because panDeltaY already
                // holds the negated screen y.
                camPosition.z -= (0.028f - (mapScale * 0.020f)) * (panDeltaY / UIManager.DefinitionScalar );

                panOrPinchZoomHasOccurred = true;
            } else if( doScale ) {
                // f is the fraction of the start height the camera has dropped. With a start
                // height of 20 and a current height of 10, f is 0.5, so x and z sit halfway along
                // zoomVector toward the touched map point.
                float f = 1f - camPosition.y/touchCameraPosStart.y;

                // lerp rather than pinch zooming (which moves us further away from the start point)
                camPosition.x = touchCameraPosStart.x + f*zoomVector.x;
                camPosition.z = touchCameraPosStart.z + f*zoomVector.z;

                panOrPinchZoomHasOccurred = true;
            } else {
                // While a finger is held but not moving past the drag threshold, pan inertia dies
                // quickly (×0.6 per frame). After release, pan and zoom decay more slowly (×0.9)
                // to give a fling.
                if( touchHasOccurred ) {
                    // panning
                    panDeltaX *= 0.6f;
                    panDeltaY *= 0.6f;
                } else {
                    // decelleration
                    scaleDeltaX *= 0.9f;
                    panDeltaX *= 0.9f;
                    panDeltaY *= 0.9f;
                }

                camPosition.x += 0.012f * (panDeltaX / UIManager.DefinitionScalar );
                camPosition.z -= 0.012f * (panDeltaY / UIManager.DefinitionScalar );
		    }

            // Bounds widen as the camera lowers. At mapScale 0, x is in [-16, 17] and z is in [2,
            // 7]. At mapScale 1, x is in [-23, 25] and z is in [-4, 15].
            Vector2 mapXRange = new Vector2( -16f - (mapScale * 7f), 17f + (mapScale * 8f) );
            Vector2 mapZRange = new Vector2( 2f - (mapScale * 6f), 7f + (mapScale * 8f) );

            camPosition.x = Mathf.Clamp(camPosition.x, mapXRange.x, mapXRange.y);
            camPosition.z = Mathf.Clamp(camPosition.z, mapZRange.x, mapZRange.y);

            // The fourth power keeps tilt almost unchanged until the camera is low. mapScale 0.5
            // gives mapRotation 0.0625 and a pitch of 78°, and mapScale 1 gives a pitch of 48°.
            // mapRotation is also read by PositionAndScaleMap.
            mapRotation = Mathf.Pow(mapScale, 4);
            camRotation.x = 80f - (mapRotation * 32f);

            mapCamera.transform.localPosition = camPosition;
            // Only the x angle is recomputed. The y and z angles pass through from the current
            // eulerAngles.
            mapCamera.transform.eulerAngles = camRotation;
            mapCamera.fieldOfView = 60f;
        }

        /// <summary>
        /// Resolves a tap into click flags written back through the ref parameters. Two raycasts
        /// are made: one on layer 31 (int.MinValue has only the top bit set) for map models and one
        /// on layer 14 for icon boxes. Checks run in order: the modelNameSafe model, then
        /// IconButton, then ResourceButton/HasIncomeButton, then ValueButton, then any other map
        /// hit.
        /// </summary>
        void HandleMapTouch(Vector3 mousePosition, ref bool doClickState, ref int clickedState, ref bool doClickResource, ref bool doClickArmouredCar ) {
            RaycastHit hit;
            RaycastHit hitBox;
            bool worked = false;
            bool workedBox = false;
            UIPlotProperties worldProp = null;
            bool doSelectState = true;

            Ray ray = mapCamera.ScreenPointToRay(mousePosition);

            int kMapLayerMask = int.MinValue;
            int kMapBoxLayerMask = (1 << 14);
            worked = Physics.Raycast(ray, out hit, 10000f, kMapLayerMask) && hit.transform != null && hit.transform.gameObject != null;
            workedBox = Physics.Raycast(ray, out hitBox, 10000f, kMapBoxLayerMask) && hitBox.transform != null && hitBox.transform.gameObject != null;

            // Before the map is set up, only home state picking is handled. The first two
            // characters of the hit object's name are parsed as the state index. Names shorter
            // than four characters make Substring throw, and non-numeric prefixes make int.Parse
            // throw.
            if( !PlayerMapManager.GetMapIsSetup() ) {
                if( worked && hit.transform.gameObject.name.Substring(0,4)!="0000" ) {
                    int stateSelected = int.Parse(hit.transform.gameObject.name.Substring(0,2) );
                    // The PvP plot cannot be picked as a home state, so the tap is dropped.
                    if( stateSelected == MetaConstsManager.metaConsts.pvpMexicoPlotID ) {
                        return;
                    }
                    clickedState = stateSelected;
                    doClickResource = true;

                    // Picking moves the tutorial to its next step and restores normal speed on the
                    // bounce animation.
                    UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseStateMapClicked;
                    UITutorialArrow.Remove();
                    ctrlTutorialBounce.GetTimeModifierComponent().TimeScale = 1f;
                }
                return;
            } 

            if( worked && hit.transform.gameObject.name.StartsWith("MET") ) {
                // The plot properties are looked up on the parent of a MET-prefixed object first,
                // then on the object itself.
                worldProp = hit.transform.gameObject.transform.parent.gameObject.GetComponent<UIPlotProperties>();
                if( worldProp==null ) {
                    worldProp = hit.transform.gameObject.GetComponent<UIPlotProperties>();
                }
            }

            if( worked && hit.transform.gameObject.name == modelNameSafe ) {
                if( worldProp !=null ) {
                    clickedState = worldProp.stateID;
                    doClickState = true;
                }
            } else if( workedBox && hitBox.transform.gameObject.name == "IconButton") {
                UIButton but = hitBox.transform.gameObject.GetComponent<UIButton>();
                if( but != null ) {
                    doClickState = true;
                    clickedState = but.UserData;
                }
            } else if( workedBox && (hitBox.transform.gameObject.name == "ResourceButton" || hitBox.transform.gameObject.name == "HasIncomeButton") ) {
                UIButton but = hitBox.transform.gameObject.GetComponent<UIButton>();
                if( but != null ) {
                    doClickResource = true;
                    // Resource buttons carry encoded user data, so the state index is extracted
                    // from it rather than used directly.
                    clickedState = ResourceItemRaw.ExtractStateIndex(but.UserData);
                }
            }  else if( workedBox && hitBox.transform.gameObject.name == "ValueButton") {
                UIButton but = hitBox.transform.gameObject.GetComponent<UIButton>();
                if( but != null ) {
                    doClickState = true;
                    clickedState = but.UserData;
                }
            } else if( worked ) {
                if( hit.transform.gameObject.name == modelNameArmouredCar ) {
                    doClickArmouredCar = true;
                } else {
                    if( worldProp !=null ) {
                        clickedState = worldProp.stateID;
                        doClickResource = true;
                    }
                }
			}

            // Tapping the already selected state leaves the selection and any extortion in
            // progress untouched.
            if( doClickResource || doClickState ) {
                if( selectedStateIndex == clickedState ) {
                    doSelectState = false;
                }
            }
            if( doSelectState ) {
                if( propertyOptionsUI.GetIsActive() ) {
                    StateUIData prevStateUIData = propertyOptionsUI.stateUIData;
                    if( prevStateUIData != null ) {
                        StateUIData.ResourceItem prevResourceItem = prevStateUIData.resourceItem;
                        if( prevResourceItem != null ) {
                            // If a different state is tapped while the open panel's resource is in
                            // any extortion state, the extortion is cancelled and this tap's click
                            // flags are cleared. The tap only dismisses the extortion and opens
                            // nothing.
                            if( prevResourceItem.extortionState != StateUIData.ResourceItem.ExtortionState.None ) {
                                // remove spendingBlocked flag
                                prevResourceItem.extortionState &= StateUIData.ResourceItem.ExtortionState.ReadyForExtortion;

                                prevResourceItem.UpdateExtortionUI(null, true);

                                InitializeEffectExtortion(false,null);
                                doClickResource = false;
                                doClickState = false;
                            }
                        }
                    }
                }
                // The selection takes clickedState even when nothing was hit, in which case it
                // holds whatever value the caller passed in.
                selectedStateIndex = clickedState;
            }

            CloseLists();
        }

        /// <summary>
        /// Runs once per frame. The steps are: consume refresh flags, update open panels and
        /// special UIs, read touches into pan, pinch or tap state, dispatch any click, then move
        /// the camera and rescale icons. Several early returns skip input and leave only camera
        /// inertia and icon scaling running.
        /// </summary>
        public void LateUpdate() {

            // While a modal is up (and no tutorial dialog), input is ignored but the camera keeps
            // drifting and icons keep tracking the tilt.
            if( !TutorialDialog.IsActiveCheap() && UIRoot.IsModalActive() ) {
                UpdateMapCamera(mapCamera.transform.localPosition, mapCamera.transform.eulerAngles, false, false);
                PositionAndScaleMap();
                if( PlayerMapManager.GetMapIsSetup() ) {
                    printFactoryUI.Update();
                }
                return;
            }

            // The tutorial step decides which map setup to show. The pick-home root is only
            // reshown if it has been hidden.
            if(MonoSingletonAuto<TutorialEventManager>.Instance.debugNewTutorial ) {
                switch (UITutorialArrowHelpers.tutorialType) {
                    case UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState:
                        if( goPickHomeStateRoot !=null && !goPickHomeStateRoot.activeSelf ) {
                            ShowForPickHomeState();
                        }
                        break;
                    case UITutorialArrowHelpers.TutorialType.BuildMobBank_UnlockState:
                    case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectPlot:
                    case UITutorialArrowHelpers.TutorialType.BuildMobBank_SelectMobBankBlueprint:
                        ModalBottomStripDialog.Disable();
                        ShowForBuildMobBank();
                        break;
                    case UITutorialArrowHelpers.TutorialType.SelectHomeState_SelectJob:
                        break;
                    default:
                        break;
                }
            }

            // A full refresh rebuilds every state icon. Otherwise only owned plots and available
            // plots have their state UI reinstalled each frame.
            if( refreshStateIcons ) {
                SetupAllStateIcons();
                refreshStateIcons = false;
            } else if( MonoSingletonAuto<ProfileManager>.Instance.Plots != null ) {
                foreach (MetaPlot plot in MonoSingletonAuto<ProfileManager>.Instance.Plots)
                {
                    stateUIData[plot.ID].InstallStateUI();
                }

                foreach (int plotIndexAvailable in plotIndicesAvailable)
                {
                    stateUIData[plotIndexAvailable].InstallStateUI();
                }
            }

            // A value of -1 means no pending request. The flag is consumed once.
            if ( flagResourceAsUpgrading >= 0 ) {
                stateUIData[flagResourceAsUpgrading].resourceItem.FlagAsUpgrading();
                flagResourceAsUpgrading = -1;
            }

            // Before the map is set up, all resource icons are rebuilt every frame, which keeps
            // the pick-home pulse tint animating.
            if( refreshResourceIcons || !PlayerMapManager.GetMapIsSetup() ) {
                SetupAllResourceIcons();
                refreshResourceIcons = false;
            } else if( MonoSingletonAuto<ProfileManager>.Instance.Plots != null ) {
                // only update one plotIndex per frame, rather than all of them at once
                
                bool currentCashFull = MonoSingletonAuto<ProfileManager>.Instance.Cash() >= MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();
                // Every owned plot's UI is installed, but only the plot whose position matches
                // plotIndexUpdateCount gets the full update. With 3 plots the counter goes 0, 1, 2
                // and is reset to 0 on the following frame.
                int index = 0;

                // The reset happens before the loop, so the counter also recovers when the plot
                // count shrinks.
                if( plotIndexUpdateCount >= MonoSingletonAuto<ProfileManager>.Instance.Plots.Count ) {
                    plotIndexUpdateCount = 0;
                }

                foreach (MetaPlot plot in MonoSingletonAuto<ProfileManager>.Instance.Plots)
                {
                    int plotID = plot.ID;

                    stateUIData[plotID].InstallResourceUI(plot, currentCashFull, Color.white, index==plotIndexUpdateCount );

                    index++;
                }
                plotIndexUpdateCount++;
            }

            if( propertyOptionsUI.GetIsActive() ) {
                propertyOptionsUI.Update();
            }

            if( pvpEnemyPropertyOptionsUI.GetIsActive() ) {
                pvpEnemyPropertyOptionsUI.Update();
            }

            if( pvpPlayerPropertyOptionsUI.GetIsActive() ) {
                pvpPlayerPropertyOptionsUI.Update();
            }

            if( refreshPVPEnemies ) {
                for (int i = 0; i < pvpEnemyBaseUI.Count; i++) {
                    pvpEnemyBaseUI[i].InstallUI( MonoSingletonAuto<PVPManager>.Instance.PVPEnemyBase( i ) );
                }
                if( selectedStateIndex != -1 ) {
                    // Special PvP ids count down from specialStatePVPEnemyStart, so the absolute
                    // difference gives the list index. For example, a start of -10 and a selected
                    // id of -12 give index 2.
                    int specialActualIndex = ZALVATIA.Math.Abs( selectedStateIndex - specialStatePVPEnemyStart );
                    pvpEnemyPropertyOptionsUI.Show( pvpEnemyBaseUI[ specialActualIndex ], true );
                }
                refreshPVPEnemies = false;
            }

            if( PlayerMapManager.GetMapIsSetup() ) {
				cinemaUI.Update();
            }

            if( PlayerMapManager.GetMapIsSetup() ) {
                printFactoryUI.Update();
            }

			// A tutorial dialog blocks map input, but the camera and icons still update.
			if( TutorialDialog.IsActiveCheap() ) {
                UpdateMapCamera(mapCamera.transform.localPosition, mapCamera.transform.eulerAngles, false, false);
                PositionAndScaleMap();
                return;
            }

            // A press on any option panel button is handled by that panel and must not also start
            // a map touch.
            if( propertyOptionsUI.IsButtonPressed() ||  pvpEnemyPropertyOptionsUI.IsButtonPressed() || pvpPlayerPropertyOptionsUI.IsButtonPressed() ) {
                return;
            }

            if( ModalBottomStripDialog.GetHasFocus() ) {
                return;
            }

            bool doClickState = false;
            bool doClickResource = false;
            bool doClickArmouredCar = false;
            bool doPan = false;
            bool doScale = false;
            int doClickState_stateID = 0;

            // A touch sequence begins only on a frame where touches exist and IsMapUnderTap is
            // true. Later frames count up touchHeldFrameCount and treat one finger as a pan and
            // two as a pinch.
            if (Input.touchCount > 0)
            {
                if( this.touchHasOccurred ) {
                    this.touchHeldFrameCount++;
                    if( Input.touchCount == 1) {
                        // pan
                        Touch t = Input.GetTouch(0);

                        // Tracking locks to the first finger's id. If a different finger becomes
                        // touch 0, tracking and the tap are dropped, and on the next frame the new
                        // finger starts a fresh pan.
                        if( !this.touchPanData.isActive ) {
                            this.touchPanData.isActive = true;
                            this.touchPanData.fingerID = t.fingerId;
                            this.touchPanData.initialPosition = t.position;
                            this.touchPanData.lastGoodPosition = t.position;
                        } else if( this.touchPanData.fingerID == t.fingerId ) {

                            float distFromStart = Vector2.Distance(t.position, this.touchPanData.initialPosition);
                            // The touch still counts as a tap while it stays within
                            // maxDeltaForClick of where it started, scaled for screen definition.
                            this.tapHasOccurred = (distFromStart < maxDeltaForClick * UIManager.DefinitionScalar);

                            this.touchPanData.deltaPosition = t.position - this.touchPanData.lastGoodPosition;

                            // Panning starts only after moving minDeltaForDrag from the start.
                            // Deltas are smoothed 60/40 with the previous frame, and y is negated
                            // because screen y grows upward.
                            if( distFromStart >= minDeltaForDrag * UIManager.DefinitionScalar ) {
                                doPan = true;
                                this.panDeltaX = this.panDeltaX*0.6f + 0.4f*this.touchPanData.deltaPosition.x;
                                this.panDeltaY = this.panDeltaY*0.6f + 0.4f*-this.touchPanData.deltaPosition.y;
                            }

                            this.touchPanData.lastGoodPosition = t.position;
                        } else {
                            this.touchPanData.isActive = false;
                            this.tapHasOccurred = false;														
                        }
                    }
                    else if (Input.touchCount == 2)
                    {
                        this.tapHasOccurred = false;
                        // pinch zoom
                        Touch tA = Input.GetTouch(0);
                        Touch tB = Input.GetTouch(1);

                        // On the first pinch frame, the camera position and the world point under
                        // the midpoint of the two fingers are stored. UpdateMapCamera lerps toward
                        // that point as height changes.
                        if( !this.touchPinchZoomData.isActive ) {
                            this.touchPinchZoomData.isActive = true;
                            this.touchPinchZoomData.fingerID_A = tA.fingerId;
                            this.touchPinchZoomData.fingerID_B = tB.fingerId;
                            this.touchPinchZoomData.lastGoodDistance = Vector2.Distance(tA.position, tB.position);

                            this.touchCameraPosStart = this.mapCamera.transform.position;

                            Vector3 centerTouchPos = Vector3.zero;
                            centerTouchPos.x = 0.5f*(tA.position.x + tB.position.x);
                            centerTouchPos.y = 0.5f*(tA.position.y + tB.position.y);

                            this.touchWorldPosStart = GetTouchWorldPosStart( centerTouchPos );
                            zoomVector = touchWorldPosStart - touchCameraPosStart;
                        } else if( (this.touchPinchZoomData.fingerID_A == tA.fingerId && this.touchPinchZoomData.fingerID_B == tB.fingerId) ||
                                   (this.touchPinchZoomData.fingerID_A == tB.fingerId && this.touchPinchZoomData.fingerID_B == tA.fingerId)) {

                            doScale = true;
                            // scaleDeltaX is this frame's change in finger spread. A positive
                            // value (spreading) lowers the camera.
                            this.scaleDeltaX  = Vector2.Distance(tA.position, tB.position) - this.touchPinchZoomData.lastGoodDistance;
                            this.touchPinchZoomData.lastGoodDistance = Vector2.Distance(tA.position, tB.position);
                        } else {
                            this.touchPinchZoomData.isActive = false;
                        }
                    } else {
                        this.touchPinchZoomData.isActive = false;
                    }
                } else if( IsMapUnderTap() ) {
                    this.touchHasOccurred = true;
                    this.tapHasOccurred = true;
                    this.panOrPinchZoomHasOccurred = false;
                    this.touchHeldFrameCount = 0;
                }
            } else {
                // On release, a fling slower than 5 scaled pixels per frame is cancelled so the
                // map does not creep.
                if( this.touchPanData.isActive ) {
                    float deltaDistance = new Vector2(panDeltaX, panDeltaY).magnitude;
                    if( deltaDistance < (5f * UIManager.DefinitionScalar) ) {
                        // delta is too small, so cancel fling
                        panDeltaX = 0f;
                        panDeltaY = 0f;
                    }
                }

                this.touchPanData.isActive = false;
                this.touchPinchZoomData.isActive = false;

                // A tap needs the touch to last at least one frame after the frame it began on. It
                // is resolved at Input.mousePosition rather than at the touch position.
                if( this.touchHasOccurred && this.tapHasOccurred && this.touchHeldFrameCount>0 ) {
                    HandleMapTouch(Input.mousePosition, ref doClickState, ref doClickState_stateID, ref doClickResource, ref doClickArmouredCar );
                }

                this.touchHasOccurred = false;
            }

            // Click handlers and the truck visibility check are skipped while a modal is active,
            // but the camera still moves.
            if( !UIRoot.IsModalActive() ) {
                if( doClickState ) {
                    OnClickStateIcon(doClickState_stateID);
                } else if( doClickResource ) {
                    // Non-negative ids are map plots. Negative ids are the special cinema, PvP
                    // enemy and print factory icons.
                    if( doClickState_stateID >= 0 ) {
                        OnClickResourceIcon( doClickState_stateID, 0f );
                    } else {
                        if( doClickState_stateID == specialStateCinema ) {
                            OnClickCinemaIcon();
                        } else if( doClickState_stateID <= specialStatePVPEnemyStart && doClickState_stateID >= specialStatePVPEnemyEnd ) {
                            OnClickPVPEnemyBaseIcon(doClickState_stateID);
                        } else if( doClickState_stateID == specialStatePrintFactory ) {
                            OnClickPrintFactoryIcon();
                        }
                    }
                } else if( doClickArmouredCar ) {
                    OnClickArmouredCar();
                }

                UpdateArmouredTruckVisibility();
            }
            UpdateMapCamera(mapCamera.transform.localPosition, mapCamera.transform.eulerAngles, doPan, doScale);

            PositionAndScaleMap();
        }

        /// <summary>
        /// PlayerPrefs has no long setter, so tick values are saved as strings. Each call also
        /// draws new wait and appear durations for the next cycle.
        /// </summary>
        void StoreArmouredTruckPlayerPrefs() {
            PlayerPrefs.SetString("armouredTruckTicksStored", armouredTruckTicksStored.ToString() );

            int minWaitHours = MetaConstsManager.metaConsts.armouredCarMinWaitTime;
            int maxWaitHours = MetaConstsManager.metaConsts.armouredCarMaxWaitTime;
            int minAppearHours = MetaConstsManager.metaConsts.armouredCarMinAppearTime;
            int maxAppearHours = MetaConstsManager.metaConsts.armouredCarMaxAppearTime;

            // Random.Range with int arguments excludes the maximum. Each unit of the meta constant
            // becomes 10,000,000 ticks, which is one second in DateTime ticks.
            armouredTruckWaitTime = UnityEngine.Random.Range( minWaitHours, maxWaitHours) * 10000000L;
            armouredTruckAppearTime = UnityEngine.Random.Range( minAppearHours, maxAppearHours) * 10000000L;

            PlayerPrefs.SetString("armouredTruckWaitTime", armouredTruckWaitTime.ToString() );
            PlayerPrefs.SetString("armouredTruckAppearTime", armouredTruckAppearTime.ToString() );
        }

        /// <summary>
        /// The truck runs on a repeating cycle measured from armouredTruckTicksStored: it is hidden
        /// during the wait span, shown once the wait has passed, and hidden again once wait plus
        /// appear has passed.
        /// </summary>
        void UpdateArmouredTruckVisibility() {
            // Below progression 5 the truck stays hidden and the cycle timer does not advance.
            if( MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityProgression") < 5 ) {
                goArmouredTruck.gameObject.SetActive(false);
                return;
            }

            long currentTicks = DateTime.Now.Ticks;
            long deltaTicks = currentTicks - armouredTruckTicksStored;
            if( deltaTicks > (armouredTruckWaitTime+armouredTruckAppearTime) ) {
                goArmouredTruck.gameObject.SetActive(false);

                // The remainder keeps the phase within the current cycle. With a period of 5 units
                // and 12 elapsed, stored becomes now minus 2, so the new cycle starts 2 units in.
                long cyclesComplete = deltaTicks % (armouredTruckWaitTime+armouredTruckAppearTime);

                armouredTruckTicksStored = currentTicks - cyclesComplete;
                StoreArmouredTruckPlayerPrefs();
                return;
            }

            // go from not-active to active
            if(  deltaTicks > (armouredTruckWaitTime) && !goArmouredTruck.gameObject.activeInHierarchy ) {
                goArmouredTruck.gameObject.SetActive(true);
                return;
            }
        }

		/// <summary>
		/// Shows or hides the extortion fist effect. When shown, it starts the first extortion
		/// tutorial if that tutorial is active, and it moves to the resource's effect root when one
		/// is given.
		/// </summary>
		public void InitializeEffectExtortion(bool state, StateUIData.ResourceItem resourceItem) {
            goExtortionFist.SetActive(state);

            if( state ) {
                if( MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstExtortion") ) {
                    TutorialDialog.DoFirstExtortion();
                }
			}

			if( resourceItem != null ) {
                goExtortionFist.transform.localPosition = resourceItem.goEffectRoot.transform.position;
			}
		}

		/// <summary>
		/// Plays a named range on the fist timeline at the resource's effect root. The resource
		/// must not be null, and the fist object must carry a TimelineController. The "Fist" and
		/// "FinalFist" ranges also advance their tutorials.
		/// </summary>
		void PlayEffectExtortion(StateUIData.ResourceItem resourceItem, string range) {

            if( range == "Fist" && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstExtortion") ) {
                TutorialDialog.DoFirstExtortionContinue();
            } else if( range == "FinalFist" && MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstExtortionBust") ) {
                TutorialDialog.DoFirstExtortionBust();
            }
			
			ZALVATIA.TimelineController timelineController = goExtortionFist.GetComponent<ZALVATIA.TimelineController>();
			goExtortionFist.transform.localPosition = resourceItem.goEffectRoot.transform.position;
			timelineController.PlayRange(range);
		}

		bool IsMapUnderTap() {
			Rect rectMap = UIUtility.CalculateRenderRect(uiBorderMapBackground);
			// The height is negated and the input y is flipped, so the rect and the pointer are
			// compared in the same vertical sense.
			rectMap.height = -rectMap.height;

			// compensate for flipped y in UICamera-Input (Input flips y)
            Vector3 inputCompensatedForFlippedY =  new Vector3(Input.mousePosition.x, Screen.height-Input.mousePosition.y,0f);
            if( rectMap.Contains( inputCompensatedForFlippedY ) ) {
				return true;
			} else {
				return false;
			}
		}

        /// <summary>
        /// Applies the current tilt factor to all map icons. PvP enemy icons use a 1.8 scale, and
        /// the cinema and print factory icons use 1.0.
        /// </summary>
        void PositionAndScaleMap() {
            foreach (StateUIData stateUI in stateUIData)
            {
                stateUI.ScaleAndRotateIcons(mapRotation);
            }

            foreach (PVPEnemyBaseUI pvPEnemyBaseUI in pvpEnemyBaseUI)
            {
                pvPEnemyBaseUI.resourceItem.ScaleAndRotateIcons(mapRotation, 1.8f);
            }

            cinemaUI.resourceItem.ScaleAndRotateIcons(mapRotation, 1.0f);
            printFactoryUI.resourceItem.ScaleAndRotateIcons(mapRotation, 1.0f);

            if( UITutorialArrow.Is3DArrow() ) {
                // The 3D tutorial arrow shrinks from 0.020 to 0.010 and tilts from 80° to 40° as
                // mapRotation goes from 0 to 1.
                float xyScale = 0.020f - mapRotation*0.010f;
                float xRotation = 80f - mapRotation*40f;
                UITutorialArrow.SetScale3D( new Vector2(xyScale, xyScale) );
                UITutorialArrow.SetRotation3D( new Vector3(xRotation, 0f, 0f) );
            } else {
                UITutorialArrow.SetRotation3D( Vector3.zero );
            }
        }

		/// <summary>
		/// Rebuilds the four plot index sets from the profile's plots. A plot with a mansion
		/// building is home, every owned plot is owned, and neighbours of owned plots are
		/// available. The sets are then made disjoint, and the available set is trimmed to the
		/// states nearest home.
		/// </summary>
		void CachePlotLists() {
			// reset
			plotIndicesHome.Clear();
			plotIndicesOwned.Clear();
			plotIndicesAvailable.Clear();
			plotIndicesUnavailable.Clear();

            // fill indicesUnavailable with all plots
            for (int i = 0; i < 48; i++) {
				plotIndicesUnavailable.Add(i);
            }

            if( MonoSingletonAuto<ProfileManager>.Instance.Plots != null ) {
				foreach (MetaPlot plot in MonoSingletonAuto<ProfileManager>.Instance.Plots) {
                    MapPlotBuildings.Info mapPlotBuilding = MapPlotBuildings.GetFromExternalID( plot.ExternalID );
                    if( mapPlotBuilding != null && mapPlotBuilding.bType == PlayerMapManager.mansionBuildingType ) {
                        plotIndicesHome.Add(plot.ID);
                    }
                    plotIndicesOwned.Add( plot.ID );

                    MapPlotData.Info mapPlotData = MapPlotData.Get(plot.ID);
					if( mapPlotData != null ) {
                        foreach (int adjacentStateIndex in mapPlotData.adjacents)
                        {
                            plotIndicesAvailable.Add( adjacentStateIndex );						
                        }
					}
                }
			}

            // deal with reduntant homes (shouldn't be but just in case)
            plotIndicesOwned.ExceptWith( plotIndicesHome );
            plotIndicesAvailable.ExceptWith( plotIndicesHome );
            plotIndicesAvailable.ExceptWith( plotIndicesOwned );
            plotIndicesUnavailable.ExceptWith( plotIndicesHome );
            plotIndicesUnavailable.ExceptWith( plotIndicesOwned );
            plotIndicesUnavailable.ExceptWith( plotIndicesAvailable );
            
            // With no home plot there is no distance origin, so the visible cap is not applied and
            // every adjacent state stays available.
            if( plotIndicesHome.Count == 0 ) {
                return;
            }

            // limit number of plots available
			activeUIStateValueItems.Clear();

            foreach (int plotIndex in plotIndicesAvailable)
            {
                activeUIStateValueItems.Add( stateUIData[ plotIndex ] );
            }

            StateUIData stateUIFirstHomeData = stateUIData[ plotIndicesHome.First() ];
            GameObject goFirstHouseState = stateUIFirstHomeData.goState;
			Vector3 pos_HomeState = goFirstHouseState.transform.position;

			foreach (StateUIData stateUI in stateUIData) {
				// The ×10000 scale keeps the int cast in the comparator from flattening small
				// gaps. Squared distances of 2.5 and 2.7 would compare as 0 unscaled but as -2000
				// scaled.
				stateUI.distanceToHomeState = 10000f * (pos_HomeState - stateUI.goState.transform.position).sqrMagnitude;
			}

            activeUIStateValueItems.Sort(
                delegate(StateUIData x, StateUIData y)
                {
                    return (int)(x.distanceToHomeState - y.distanceToHomeState);
                }
            );

			int maxVisibleStates = MetaConstsManager.metaConsts.maxVisibleBuyStates;
            int maxVisibleStatesCounter = 0;
            foreach( StateUIData stateUI in activeUIStateValueItems ) {
                maxVisibleStatesCounter++;
                // After sorting, states past the cap are dropped from the available set. With a
                // cap of 3 and 5 available, the 4th and 5th nearest are removed. They are then in
                // none of the four sets.
                if( maxVisibleStatesCounter > maxVisibleStates ) {
                    plotIndicesAvailable.Remove(stateUI.notificationItem.stateIndex);
                }
            }
        }

        /// <summary>
        /// Jumps the camera to a fixed height of 9.22 (mapScale about 0.79) just south of the
        /// state, at a 60° pitch. Inertia is zeroed so the next UpdateMapCamera does not move the
        /// camera off target.
        /// </summary>
        void FocusOnState(int stateIndex) {
            StateUIData stateUIData = this.stateUIData[stateIndex];
            Vector3 pos_state = stateUIData.goState.transform.position;
			
            scaleDeltaX = 0f;
            panDeltaX = 0f;
            panDeltaY = 0f;
            mapCamera.transform.localPosition = new Vector3(pos_state.x, 9.22f, pos_state.z + 5f);	
            mapCamera.transform.eulerAngles = new Vector3(60f,180f,0f);
        }

        void FocusOnTransform(Transform t) {
            Vector3 pos = t.position;
            scaleDeltaX = 0f;
            panDeltaX = 0f;
            panDeltaY = 0f;
            mapCamera.transform.localPosition = new Vector3(pos.x, 9.22f, pos.z + 5f);	
            mapCamera.transform.eulerAngles = new Vector3(60f,180f,0f);
        }

		/// <summary>
		/// A negative home index means there is no home yet, and the camera is left where it is.
		/// </summary>
		public void FocusOnHomeState() {
			int homeStateIndex = PlayerMapManager.GetHomeStateIndex();
            if( homeStateIndex > -1) {
                FocusOnState(homeStateIndex);
            }
        }

        /// <summary>
        /// The sets are disjoint, so no index gets two access types. Indices removed by the
        /// visibility cap are in no set and keep their previous colour.
        /// </summary>
        void ColourStates() {
			foreach (int plotIndex in plotIndicesHome) {
                this.stateUIData[plotIndex].SetAccessType(StateUIData.AccessType.Home);
			}

			foreach (int plotIndex in plotIndicesOwned) {
                this.stateUIData[plotIndex].SetAccessType(StateUIData.AccessType.Friendly);
			}

			foreach (int plotIndex in plotIndicesAvailable) {
                this.stateUIData[plotIndex].SetAccessType(StateUIData.AccessType.Available);
			}

			foreach (int plotIndex in plotIndicesUnavailable) {
                this.stateUIData[plotIndex].SetAccessType(StateUIData.AccessType.Inaccessible);
			}
        }

        void SetupAllStateIcons() {
            for(int i = 0; i<stateUIData.Length; i++) {
                SetupStateIcon(i);
            }
        }

        /// <summary>
        /// Available states get a purchase board priced for that state. Other states get the chest
        /// whose ID matches the state index, which is null when none matches.
        /// </summary>
        void SetupStateIcon(int stateIndex) {
            StateUIData stateDataPtr = stateUIData[stateIndex];
            StateUIData.NotificationItem notificationItemPtr = stateDataPtr.notificationItem;

            if( plotIndicesAvailable.Contains(stateIndex) ) {
                notificationItemPtr.InstallPurchaseBoard(PlayerMapManager.GetCostToPurchase(stateIndex));
            } else {
                MetaChest chestPtr = MonoSingletonAuto<ProfileManager>.Instance.Chests.Find(x => x.ID==stateIndex);
                notificationItemPtr.InstallChest(chestPtr);
            }
            stateDataPtr.InstallStateUI();
        }

        /// <summary>
        /// Each "Start" event of the bounce timeline moves the tutorial arrow to the next candidate
        /// home state, wrapping to the first after the last.
        /// </summary>
        ZALVATIA.TimelineEventCallbackData.ReturnType EventCallback_TutorialBounceLoop(ZALVATIA.TimelineEventCallbackData cbData) {
            TimelineEventData timelineEventData = cbData.TimelineEvent.GetComponent<TimelineEventData>();

            if (timelineEventData != null) {
                if( timelineEventData.eventID == "Start" ) {
                    ++tutorialPickStateIndex;

                    if( tutorialPickStateIndex >= tutorialPickStates.Count() ) {
                        tutorialPickStateIndex = 0;
                    }
                }
            }

            return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
        }

		/// <summary>
		/// Rebuilds every resource icon with a full update. In home state picking, the tutorial
		/// arrow tracks the current candidate state and the selected state's tint pulses with the
		/// arrow.
		/// </summary>
		void SetupAllResourceIcons( ) {
			bool currentCashFull = MonoSingletonAuto<ProfileManager>.Instance.Cash() >= MonoSingletonAuto<ProfileManager>.Instance.CalulateCashCap();

			if( !PlayerMapManager.GetMapIsSetup() && !TutorialDialog.IsActiveCheap() ) {
				if( UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SelectHomeState_ChooseState || UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.None ) {
                    UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
                    stateUIData[tutorialPickStates[tutorialPickStateIndex]].resourceItem.TrackWithTutorialArrow();
                    UITutorialArrow.color = new Color(1f, 1f, 1f, UITutorialArrow.GetAnimationHeight() );
				}

				for (int i = 0; i < stateUIData.Length; i++) {
                    if( i == selectedPickHomeStateIndex ) {
                        // The pulse runs from grey 0.5 at arrow height 0 up to white at height 1.
                        // Unselected icons use a fixed 0.7 grey.
                        float c = 0.5f + 0.5f*UITutorialArrow.GetAnimationHeight();
                        SetupResourceIcon(  i, currentCashFull, new Color(c, c, c, 1f ) );
                    } else {
                        SetupResourceIcon(  i, currentCashFull, new Color(0.7f, 0.7f, 0.7f, 1f ) );
                    }
                }
			} else {
                for (int i = 0; i < stateUIData.Length; i++) {
                    SetupResourceIcon(  i, currentCashFull, new Color(0.7f, 0.7f, 0.7f, 1f ) );
                }
            }
        }

        /// <summary>
        /// States without a resource item are skipped. The true argument forces the full update
        /// that LateUpdate otherwise gives only one plot per frame.
        /// </summary>
        void SetupResourceIcon(int stateIndex, bool currentCashFull, Color tint) {
            StateUIData stateUIPtr = stateUIData[stateIndex];
            if( stateUIPtr.resourceItem != null ) {
                MetaPlot metaPlot = PlayerMapManager.GetPlotData(stateIndex);
                stateUIPtr.InstallResourceUI( metaPlot, currentCashFull, tint, true );
            }
        }
    }
}
