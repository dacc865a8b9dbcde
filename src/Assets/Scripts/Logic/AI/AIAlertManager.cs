/*
 * Keeps a singleton registry of AIAlerter objects. Every frame it passes each alerter to every AI
 * brain whose alertTo mask shares a bit with the alerter's type and that lies within the alerter's
 * radius. Alerters join and leave through AddAlert and RemoveAlert, while CreateNewAlerter spawns
 * and configures a pooled alerter and raises globalAlertLevel. The registry is emptied when the
 * "OnLevelExit" event fires.
 */
using System;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public sealed class AIAlertManager : MonoSingleton<AIAlertManager>
{
	public GameObject alerterPrefab;

	public bool debugDisplayAlertList;

	public int globalAlertLevel;

	public HashSet<AIAlerter> alertList = new HashSet<AIAlerter>();

		/// <summary>
		/// Unless forced, the level only rises: with the level at 80, a request of 50 leaves 80,
		/// while a forced request sets 50.
		/// </summary>
		public void SetGlobalAlertLevel(int alertLevel, bool bForceSetting = false)
		{
			this.globalAlertLevel = (bForceSetting ? alertLevel : Mathf.Max(this.globalAlertLevel, alertLevel));
		}

		private void Start()
		{
		}


		public void AddAlert(AIAlerter alerter)
		{
			if (!this.alertList.Contains(alerter))
			{
				this.alertList.Add(alerter);
			}
		}

		public void RemoveAlert(AIAlerter alerter)
		{
			this.alertList.Remove(alerter);
		}

		/// <summary>
		/// ALL returns the manager's own set, so changing it changes the registry; any other mask
		/// returns a new set of alerters whose type shares at least one bit with the mask.
		/// </summary>
		public static HashSet<AIAlerter> GetAIAlertList(AIAlerter.AlertType checkAlertType = AIAlerter.AlertType.ALL)
		{
			if (checkAlertType == AIAlerter.AlertType.ALL)
			{
				return MonoSingleton<AIAlertManager>.Instance.alertList;
			}
			HashSet<AIAlerter> hashSet = new HashSet<AIAlerter>();
			foreach (AIAlerter aialerter in MonoSingleton<AIAlertManager>.Instance.alertList)
			{
				if ((aialerter.alertType & checkAlertType) > 0)
				{
					hashSet.Add(aialerter);
				}
			}
			return hashSet;
		}

		public void Awake()
		{
			EventSet.EventDelegate eventDelegate = delegate(MonoBehaviour obj, EventArgs args)
			{
				this.OnLevelExit();
			};
			EventManager.AddListener("OnLevelExit", eventDelegate);
		}

		/// <summary>
		/// Each alerter's timeOut is zeroed before the set is cleared.
		/// </summary>
		private void OnLevelExit()
		{
			foreach (AIAlerter aialerter in MonoSingleton<AIAlertManager>.Instance.alertList)
			{
				aialerter.timeOut = 0f;
			}
			this.alertList.Clear();
		}

		private void Update()
		{
			// Brains are messaged on every frame they stay matched, not just once. A radius of -1
			// reaches every brain with a matching mask; otherwise squared distances are compared.
			foreach (AIAlerter aialerter in this.alertList)
			{
				foreach (AIBrain aibrain in AIBrainManager.Instance.brainList)
				{
					if ((aibrain.alertTo & aialerter.alertType) != 0 && (aialerter.radius == -1f || (aibrain.transform.position - aialerter.transform.position).sqrMagnitude < aialerter.radius * aialerter.radius))
					{
						aibrain.Message_AlertMe(aialerter);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a prefab. The global level is raised once an object is spawned,
		/// even if it has no AIAlerter component.
		/// </summary>
		public void CreateNewAlerter(string description, Vector3 vPosition, AIAlerter.AlertType type, float radius, float time = -1f, int alertLevel = 100)
		{
			if (this.alerterPrefab != null)
			{
				GameObject gameObject = SceneManager.ObjectPools.Instantiate(this.alerterPrefab, vPosition, Quaternion.identity, base.gameObject, false);
				if (gameObject)
				{
					AIAlerter component = gameObject.GetComponent<AIAlerter>();
					if (component != null)
					{
						component.alertType = type;
						component.radius = radius;
						component.timeOut = time;
						component.alertLevel = alertLevel;
						component.alertDescription = description;
					}
					this.SetGlobalAlertLevel(alertLevel, false);
				}
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		public enum AlertLevels
		{
			GLOBAL_NOTHING = 0,
			Weapon_ShotBase = 50,
			AI_DeadAI = 50,
			Weapon_ShotHit_Environment = 80,
			Weapon_ShotHit_Character = 100,
			PathAlertMessage = 100,
			AI_FullAlert = 100,
			IgnoreAlertMessages = 200
		}
}
