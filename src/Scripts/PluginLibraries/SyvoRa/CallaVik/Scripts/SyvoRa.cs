using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallaVik.Library
{
	// The SyvoRa client: Init finds the device's advertising id, asks the service for the player, its settings and any
	// active mission claim, then tracks play time (SyvoRaAnalytics) and the active mission through SyvoRaHelper's frames.
	public sealed class SyvoRa
	{
		const string ServiceInit = "player/init";

		static SyvoRa instance;

		readonly SyvoRaIO io = new SyvoRaIO();
		readonly SyvoRaPlayer player = new SyvoRaPlayer();
		SyvoRaAnalytics analytics;
		SyvoRaMission mission;
		SyvoRaState state = SyvoRaState.Idle;
		SyvoRaHelper helper;
		bool paused;

		public event EventHandler<SyvoRaInitEventArgs> InitEvent;
		public event EventHandler<SyvoRaChangedStateEventArgs> ChangedStateEvent;
		public event EventHandler<SyvoRaStartMissionEventArgs> StartMissionEvent;
		public event EventHandler<SyvoRaCompleteMissionEventArgs> CompleteMissionEvent;

		public static SyvoRa Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SyvoRa();
				}
				return instance;
			}
		}

		public SyvoRaIO IO
		{
			get { return io; }
		}

		public SyvoRaPlayer Player
		{
			get { return player; }
		}

		public SyvoRaState State
		{
			get { return state; }
		}

		// Test missions run for a minute instead of ten.
		public bool TestMode { get; set; }

		public void Init()
		{
			if (state != SyvoRaState.Idle)
			{
				return;
			}
			if (helper == null)
			{
				helper = new GameObject("SyvoRaHelper").AddComponent<SyvoRaHelper>();
				analytics = new SyvoRaAnalytics();
			}
			SetState(SyvoRaState.Initializing);
			SyvoRaDevice.Init(OnDeviceReady);
		}

		public void Update()
		{
			SyvoRaDevice.Update();
			if (analytics != null)
			{
				analytics.Update();
			}
			if (mission != null)
			{
				mission.Update();
			}
		}

		public void ApplicationFocus(bool aFocusStatus)
		{
			SetPaused(!aFocusStatus);
		}

		public void ApplicationPause(bool aPauseStatus)
		{
			SetPaused(aPauseStatus);
		}

		internal void MissionStarted()
		{
			SetState(SyvoRaState.MissionActive);
			StartMissionEvent?.Invoke(this, new SyvoRaStartMissionEventArgs(SyvoRaStartMissionResult.Success));
		}

		internal void MissionStartError(IDictionary<string, object> aServerResult)
		{
			Debug.LogWarning("SyvoRa: mission " + mission.ClaimId + " did not start: " + aServerResult["error"]);
			mission = null;
			SetState(SyvoRaState.Ready);
			StartMissionEvent?.Invoke(this, new SyvoRaStartMissionEventArgs(SyvoRaStartMissionResult.Error));
		}

		internal void MissionCompleting()
		{
			mission = null;
			SetState(SyvoRaState.MissionCompleting);
			CompleteMissionEvent?.Invoke(this, new SyvoRaCompleteMissionEventArgs(SyvoRaCompleteMissionResult.Success));
			SetState(SyvoRaState.Ready);
		}

		void OnDeviceReady()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["deviceUniqueIdentifier"] = SyvoRaDevice.DeviceId;
			data["testMode"] = TestMode;
			io.SendJson(ServiceInit, data, HandleInitResult);
		}

		void HandleInitResult(SyvoRaIO.ServiceType aType, string aService, string aContent, IDictionary<string, object> aResult)
		{
			if (aResult.ContainsKey("error"))
			{
				Debug.LogWarning("SyvoRa: init failed: " + aResult["error"]);
				SetState(SyvoRaState.Idle);
				InitEvent?.Invoke(this, new SyvoRaInitEventArgs(SyvoRaInitResult.Error));
				return;
			}

			player.Process(aResult, true);
			analytics.Process(aResult, true);
			SetState(SyvoRaState.Ready);
			InitEvent?.Invoke(this, new SyvoRaInitEventArgs(SyvoRaInitResult.Success));
			analytics.Start();

			if (aResult.ContainsKey("activeClaim"))
			{
				mission = new SyvoRaTenMinuteMission(aResult, false);
				mission.Start();
			}
		}

		void SetPaused(bool aPaused)
		{
			if (paused == aPaused)
			{
				return;
			}
			paused = aPaused;
			if (analytics != null)
			{
				if (aPaused)
				{
					analytics.Pause();
				}
				else
				{
					analytics.Resume();
				}
			}
			if (mission != null)
			{
				if (aPaused)
				{
					mission.Pause();
				}
				else
				{
					mission.Resume();
				}
			}
		}

		void SetState(SyvoRaState aState)
		{
			if (state == aState)
			{
				return;
			}
			state = aState;
			ChangedStateEvent?.Invoke(this, new SyvoRaChangedStateEventArgs(aState));
		}
	}
}
