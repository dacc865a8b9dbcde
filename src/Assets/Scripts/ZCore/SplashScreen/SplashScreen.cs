using UnityEngine;
using System;
using System.Collections.Generic;
using ZALVATIA;

namespace ZALVATIA 
{
	// SplashScreen
	// 
	// Displays a sequence of splash (or attribution) screens.
	// Animates a progress bar during start up.
	// Access the singleton instance through MonoSingleton<SplashScreen>.
	public sealed class SplashScreen : MonoSingleton<SplashScreen>
	{
		// - Splash - //

		// Black image used to cover the splash screens.
		[UIField("Images")]
		UIImage uiImage_blackImage;

		// Number of splash images.
		int splashImageMax = 1;
		int splashImageIndex;

		// Default time in seconds to display an individual splash screen.
		float timePerScreen = 4.0f;	

		// The current time in seconds since the start of displaying the current individual splash screen.
		float currentTime;

		// True if splash screen finished.
		bool finalStage;

		// Splash screen atlas sprites.
		string [] splashAtlasSprites = {
			"Splash_ZALVATIA"
		};

		// - Console - //
		[UIField("LS")]
		UIElement uiElement_consoleDebug;

		[UIField("LS")]
		UIElement uiElement_consoleTime;

		// - Progress Bar - //
		[UIField("LS")]
		UIElement uiGrid_spinnerBG;

		Camera uiCamera;
		
		[UIField("LS")]
		UIElement uiTextBlock_debugBootError;

		[UIField("LS")]
		UIElement uiGrid_progressBar;

		[UIField("LS")]
		UIGrid uiGrid_valueScalar;

		[UIField("LS")]
		UITextBlock uiTextBlock_progressText;

		UITextBlock uiLegalText;

		// Loading bar is delayed by this amount to give the game 
		// a chance to initialise before touching request counters, 
		// otherwise initial progres can get stuck.
		float progressBarTimer;

		// Loading bar is animated from its last value over time.
		// Splits the progress bar into two stages, data download and image pre-cache.
		float progressBarCurrent = 0f;
		int progressBarStage;

		DateTime startTime;

		TimelineController faderTimeline;
		TimelineRange faderTimelineRange;
		bool faderComplete = false;

        // Use this for initialization
		void Start()
		{
			UIFieldAttribute.BindGroupElements("Images", GameObject.Find("SplashScreen"), this);
			uiCamera = GameObject.Find("uiCamera").GetComponent<Camera>();

			bool consoleDebugState = true;
			bool timerState = true;
#if UNITY_FLASH
			consoleDebugState = false;
			timerState = false;
#endif
#if UNITY_IOS
			consoleDebugState = false;
			timerState = false;
#endif
			UIFieldAttribute.BindGroupElements("LS",gameObject,this);
			uiElement_consoleDebug.gameObject.SetActive(consoleDebugState);
			uiElement_consoleTime.gameObject.SetActive(timerState);
			uiGrid_spinnerBG.gameObject.SetActive(false);
			uiGrid_progressBar.gameObject.SetActive(false);

			progressBarTimer = 15f;

			SpinnerState = false;
			finalStage = false;

			uiLegalText = Helper.FindInChildren<UITextBlock>(uiGrid_spinnerBG.gameObject.transform.parent.gameObject, "TextBlock: Legal");
			uiLegalText.Text = string.Empty;

			faderTimeline = Helper.FindInChildren<TimelineController>(gameObject, "ZALVATIALogo");
			faderTimelineRange = Helper.FindInChildren<TimelineRange>(faderTimeline.gameObject, "ZALVATIALogo");
		}


        // Update is called once per frame
        void Update()
        {
			currentTime -= Time.deltaTime;

			if( uiLegalText && TextManager.GetHasMessage("LEGAL_BootText") )
				{
                uiLegalText.Text = TextManager.Msg("LEGAL_BootText");
                uiLegalText = null;
				}

			UpdateProgressBar();
			UpdateFader();

			finalStage = true;
        }

		public override void OnDestroy()
		{
			base.OnDestroy();
			ActivityIndicatorView.StopActivityIndicator();
		}

		void UpdateSplashImage()
        {
			currentTime = timePerScreen;
			
			if( splashImageIndex < splashImageMax )
			{
				uiCamera.backgroundColor = Color.white;
			}
			else
			{
				finalStage = true;
				uiGrid_spinnerBG.gameObject.SetActive(false);

				// move camera back to black
				uiCamera.backgroundColor = Color.black;
			}
        }

		public void SetProgressBarStage( int stage )
		{
			progressBarStage = stage;
			progressBarCurrent = 0f;

			SetProgressBarText( stage );
		}

		public void ShowProgressBar( bool state )
		{
			uiGrid_progressBar.gameObject.SetActive( state );
		}

        // Update loading/progress bar at the bottom of the screen.
		void SetProgressBarText( int stage )
		{
			if( stage == 0 )
			{
				uiTextBlock_progressText.Text = "loading data - please wait";
			}
			else if( stage == 1 )
			{
				uiTextBlock_progressText.Text = TextManager.Msg( "SPLASH_UpdatingContent" );
			}
			else
			{
				uiTextBlock_progressText.Text = "?";
			}
            
            uiTextBlock_progressText.ForceUpdate ();
		}

        void UpdateProgressBar()
        {
			// wait until fader is complete
			if( !faderComplete )
			{
				return;
			}

			// wait until ServerDataManager is initialised as this
			// can often come in after fader is complete
			if( !MonoSingletonAuto<ServerDataManager>.ValidInstance() )
			{
				return;
			}

			// wait for the loading bar to tick-in (allow engine to reset and settle down if we're laggy)
            TimeSpan elapsedTime = DateTime.UtcNow.Subtract (startTime);
			if( elapsedTime.TotalSeconds > progressBarTimer )
			{       
				// activate the grid and press on
				if(!uiGrid_progressBar.gameObject.activeInHierarchy)
				{
					// activate the grid
					uiGrid_progressBar.gameObject.SetActive(true);

					// setup the text
					SetProgressBarText( progressBarStage );
				}

                // current progress estimation
				float currentProgress = GetCurrentProgress( progressBarStage );

				// don't ever move backwards
                if( currentProgress < progressBarCurrent )
                {
                    currentProgress = progressBarCurrent;
                }

                // estimate loading bar
				progressBarCurrent += (currentProgress-progressBarCurrent)*0.1f;
				
				// build our new grid columns
				UIGridColumn column0 = new UIGridColumn();
				UIGridColumn column1 = new UIGridColumn();
				
				// apply new widths
				column0.Width = new UIGridLength( progressBarCurrent, UIGridUnitType.Star );
				column1.Width = new UIGridLength( 1f-progressBarCurrent, UIGridUnitType.Star );

				// apply
				List<UIGridColumn> columns = new List<UIGridColumn>(2);
				columns.Add(column0);
				columns.Add(column1);
				uiGrid_valueScalar.ColumnDefinitions = columns;
			}
		}

		float GetCurrentProgress( int stage )
		{
			// stage zero is the data file download
			if( stage == 0 )
			{
                float progress = MonoSingletonAuto<ServerDataManager>.Instance.DataFileStage();
                float requests = MonoSingletonAuto<ServerDataManager>.Instance.RequestedDataFiles();
                float loaded = MonoSingletonAuto<ServerDataManager>.Instance.LoadedDataFiles();
                
                const float gamePercent = 0.5f;
                float normProgress = progress * gamePercent;
                
                return (loaded / requests) * normProgress;
			}
			// second stage completes through asset manager's normalised content
			else
			{
				return MonoSingletonAuto<AssetManager>.Instance.NormalisedContentProgress();
			}
		}

		void UpdateFader()
		{
            int     width       = Screen.width;
            int     height      = Screen.height;
            float   camX        = uiCamera.transform.position.x;
            float   camY        = uiCamera.transform.position.y;
            float   ratioX      = (float)width / 640f;

			float scale = ratioX * 4f;

			faderTimeline.gameObject.transform.localPosition = new Vector3( camX, camY, 0f );
			faderTimeline.gameObject.transform.localScale = new Vector3( scale, scale, scale );

			float timerCheck = 1.78f;
			
			if( faderTimeline.Time >= timerCheck && !faderComplete )
			{
				startTime = DateTime.UtcNow;
				faderComplete = true;
			}
		}

		public void DEBUG_ShowBootError( bool show )
		{
			uiTextBlock_debugBootError.gameObject.SetActive(show);
		}

		// returns true if the whole fade timeline is done
		public bool FaderComplete()
		{
			return faderComplete;
		}


		void ShowSpinner( bool state )
		{
			if( SpinnerState != state )
			{
				SpinnerState = state;

				Vector2 p = new Vector2( 0.5f, 0.85f );

				// reposition spinner:
				if( state )
				{
					ActivityIndicatorView.StartActivityIndicator( p.x, p.y );
				}
				else
				{
					ActivityIndicatorView.StopActivityIndicator();
				}
			}
		}
		
		Vector2 CalculateSpinnerPosition()
        {
            return Vector2.zero;
		}

		public void Hide()
		{
			uiImage_blackImage.gameObject.SetActive(true);
		}

		public static bool FinalStage
		{
			get
			{
				if( MonoSingleton<SplashScreen>.ValidInstance(true) )
				{
					return MonoSingleton<SplashScreen>.Instance.finalStage;
				}
				return false;
			}
		}

		bool SpinnerState{get;set;}
	}
}
