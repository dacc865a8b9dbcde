using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// An enemy's AI: the actions set up from its spawn node (the AIAction components on the node and the action tokens of
// its aiActions string) run in order each frame. The heaviest action (EvaluateWeight) is the current one and runs its
// logic controller; hits, alerts, arrivals and animation events are handed to the actions in order.
public class AIBrain : MonoBehaviour
{
	public enum EnemyType
	{
		Grunt,
		Boss,
		CivilianMale,
		CivilianFemale,
		Crew,
		TankCrew,
	}

	// The behaviours that a "PRESET:name" token of a spawn node's aiActions stands for.
	public static List<AIBehaviourPresets> behaviourPresets = new List<AIBehaviourPresets>();

	static Dictionary<string, Type> actionTypesByToken;

	public List<AIAction> actions = new List<AIAction>();
	public AIAction currentAction;

	public GameObject ownerObject;
	public CharController ownerChar;
	public EnemyBaseController ownerEnemyController;
	public Animator ownerAnim;

	public CharBaseSpawn spawnNode;
	public EnemyCard enemyCard;
	public string archetypeName = string.Empty;
	public string animSetString = string.Empty;
	public bool debugBrainActions;
	public PVPEnemyTriggerMarker pvpTriggerMarker;
	public AIAlerter.AlertType alertTo = AIAlerter.AlertType.ALL;

	public bool okToShoot = true;
	public bool okToHitReact = true;
	public bool okToDieReact = true;

	public Vector3 vFireAtPos;
	public Vector3 vStandPos;
	public float standPosAngle;
	public int moveToPointIndex;
	public float currentMoveSpeed;
	public Vector3 vNormalisedScreen = new Vector3(0.5f, 0.5f, 1.0f);

	public bool updateClosestBrain;
	public AIBrain closestBrain;
	public float closestBrainProximity = float.MaxValue;

	public bool useMultiPartGlow;
	public Color glowAttackColor = Color.red;
	public Color glowInactiveColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);

	bool lateInitDone;
	bool removed;
	float fireWarningTime;
	Vector3 previousPosition;
	float trackWeight;
	float trackTargetWeight;
	float trackRate = 1.0f;
	Vector3 trackPosition;

	public EnemyType enemyType
	{
		get
		{
			int mask = (ownerChar != null ? ownerChar.CharMask : 0) | (enemyCard != null ? enemyCard.characterMask : 0);
			if ((mask & (int)CharController.CType.Boss) != 0 || (ownerChar != null && ownerChar.IsBoss()))
			{
				return EnemyType.Boss;
			}
			if ((mask & (int)CharController.CType.Civilian) != 0)
			{
				return (mask & (int)CharController.CType.Female) != 0 ? EnemyType.CivilianFemale : EnemyType.CivilianMale;
			}
			if ((mask & ((int)CharController.CType.Crew | (int)CharController.CType.EnemyCrew)) != 0)
			{
				return (mask & (int)CharController.CType.Armoured) != 0 ? EnemyType.TankCrew : EnemyType.Crew;
			}
			return EnemyType.Grunt;
		}
	}

	public static float EaseNormalised(float t, float power)
	{
		t = Mathf.Clamp01(t);
		if (t < 0.5f)
		{
			return 0.5f * Mathf.Pow(t * 2.0f, power);
		}
		return 1.0f - 0.5f * Mathf.Pow((1.0f - t) * 2.0f, power);
	}

	void OnEnable()
	{
		List<AIBrain> brainList = AIBrainManager.Instance.brainList;
		if (!brainList.Contains(this))
		{
			brainList.Add(this);
		}
	}

	void OnDisable()
	{
		if (AIBrainManager.ValidInstance())
		{
			AIBrainManager.Instance.brainList.Remove(this);
		}
	}

	void OnDestroy()
	{
		ClearActions();
	}

	// Back to a fresh brain (enemies are pooled).
	public void Reset()
	{
		ClearActions();
		currentAction = null;
		spawnNode = null;
		enemyCard = null;
		pvpTriggerMarker = null;
		archetypeName = string.Empty;
		alertTo = AIAlerter.AlertType.ALL;
		okToShoot = true;
		okToHitReact = true;
		okToDieReact = true;
		moveToPointIndex = 0;
		currentMoveSpeed = 0.0f;
		closestBrain = null;
		closestBrainProximity = float.MaxValue;
		updateClosestBrain = false;
		fireWarningTime = 0.0f;
		trackWeight = 0.0f;
		trackTargetWeight = 0.0f;
		lateInitDone = false;
		removed = false;
	}

	public void SetupOwnerInfo()
	{
		ownerObject = gameObject;
		ownerChar = GetComponent<CharController>();
		ownerEnemyController = ownerChar as EnemyBaseController;
		ownerAnim = GetComponent<Animator>();
		if (ownerAnim == null)
		{
			ownerAnim = GetComponentInChildren<Animator>();
		}
		previousPosition = transform.position;
	}

	public void SetAnimControllerWeaponType(string weaponType)
	{
		animSetString = weaponType ?? string.Empty;
	}

	// Switches the animator to the named controller of AIBrainManager, for the current weapon type when there is one.
	public void SetAnimController(string controllerName)
	{
		if (string.IsNullOrEmpty(controllerName) || ownerAnim == null)
		{
			return;
		}
		Dictionary<string, RuntimeAnimatorController> controllers = AIBrainManager.Instance.aiAnimControllers;
		RuntimeAnimatorController controller;
		if (!controllers.TryGetValue(controllerName + "_" + animSetString, out controller))
		{
			controllers.TryGetValue(controllerName, out controller);
		}
		if (controller != null)
		{
			ownerAnim.runtimeAnimatorController = controller;
		}
	}

	// Builds the actions: copies of the AIAction components on the spawn node, then one for each token of its
	// aiActions string ("token" or "token:param") not already there, then a death action; initialises them in order.
	public void SetAIActionFromSpawnNode()
	{
		ClearActions();
		if (spawnNode != null)
		{
			foreach (AIAction template in spawnNode.GetComponents<AIAction>())
			{
				actions.Add(CopyAction(template));
			}
			EnemyBaseSpawn enemySpawn = spawnNode as EnemyBaseSpawn;
			if (enemySpawn != null && !string.IsNullOrEmpty(enemySpawn.aiActions))
			{
				foreach (string entry in ExpandPresets(enemySpawn.aiActions).Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string token = entry.Split(':')[0].ToLower();
					if (FindAction(token) != null)
					{
						continue;
					}
					Type actionType = ActionTypeFromToken(token);
					if (actionType == null)
					{
						Debug.LogWarning("AIBrain " + name + ": no AI action for '" + entry + "'");
						continue;
					}
					actions.Add((AIAction)gameObject.AddComponent(actionType));
				}
			}
		}
		if (actions.Find(action => action is AIAction_Death) == null)
		{
			actions.Add(gameObject.AddComponent<AIAction_Death>());
		}

		foreach (AIAction action in actions.ToArray())
		{
			action.ownerBrain = this;
			action.InitialiseAction();
		}
		foreach (AIAction action in actions.FindAll(action => action.removeMeFromBrain))
		{
			actions.Remove(action);
			Destroy(action);
		}

		if (spawnNode != null && spawnNode.positionPoints.Count > 0 && spawnNode.positionPoints[0] != null)
		{
			SetStandPoint(spawnNode.positionPoints[0]);
		}
		else
		{
			vStandPos = transform.position;
			standPosAngle = transform.eulerAngles.y;
		}
		moveToPointIndex = 0;
		currentAction = null;
		lateInitDone = false;
	}

	static string ExpandPresets(string aiActions)
	{
		List<string> entries = new List<string>();
		foreach (string entry in aiActions.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			if (!entry.StartsWith("PRESET:", StringComparison.OrdinalIgnoreCase))
			{
				entries.Add(entry);
				continue;
			}
			string presetName = entry.Substring("PRESET:".Length);
			AIBehaviourPresets preset = behaviourPresets.Find(p => string.Equals(p.behaviourName, presetName, StringComparison.OrdinalIgnoreCase));
			if (preset != null)
			{
				entries.Add(preset.aiActionString);
			}
			else
			{
				Debug.LogWarning("AIBrain: no AI behaviour preset '" + presetName + "'");
			}
		}
		return string.Join(" ", entries.ToArray());
	}

	public AIAction FindAction(string token)
	{
		return actions.Find(action => action != null && action.ActionTokenName() == token);
	}

	static Type ActionTypeFromToken(string token)
	{
		if (actionTypesByToken == null)
		{
			actionTypesByToken = new Dictionary<string, Type>();
			foreach (Type type in typeof(AIAction).Assembly.GetTypes())
			{
				if (type.IsSubclassOf(typeof(AIAction)) && !type.IsAbstract)
				{
					// ActionTokenName only answers a constant, so it can be asked of an object whose constructor did not run.
					string typeToken = ((AIAction)RuntimeHelpers.GetUninitializedObject(type)).ActionTokenName();
					if (!string.IsNullOrEmpty(typeToken) && !actionTypesByToken.ContainsKey(typeToken))
					{
						actionTypesByToken[typeToken] = type;
					}
				}
			}
		}
		Type actionType;
		actionTypesByToken.TryGetValue(token, out actionType);
		return actionType;
	}

	AIAction CopyAction(AIAction template)
	{
		Type type = template.GetType();
		AIAction copy = (AIAction)gameObject.AddComponent(type);
		for (Type t = type; t != typeof(AIAction); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
				{
					field.SetValue(copy, field.GetValue(template));
				}
			}
		}
		copy.alertResponse = template.alertResponse;
		return copy;
	}

	void ClearActions()
	{
		foreach (AIAction action in actions)
		{
			if (action != null)
			{
				Destroy(action);
			}
		}
		actions.Clear();
		currentAction = null;
	}

	void SetStandPoint(Transform point)
	{
		vStandPos = point.position;
		standPosAngle = point.eulerAngles.y;
	}

	void Update()
	{
		if (actions.Count == 0 || removed)
		{
			return;
		}
		if (!lateInitDone)
		{
			lateInitDone = true;
			foreach (AIAction action in actions.ToArray())
			{
				action.LateInit();
			}
		}

		if (Time.deltaTime > 0.0f)
		{
			currentMoveSpeed = (transform.position - previousPosition).magnitude / Time.deltaTime;
		}
		previousPosition = transform.position;
		UpdateScreenPosition();
		if (updateClosestBrain)
		{
			UpdateClosestBrain();
		}
		if (fireWarningTime > 0.0f)
		{
			fireWarningTime -= Time.deltaTime;
			if (fireWarningTime <= 0.0f)
			{
				SetGlow(glowInactiveColor);
			}
		}

		AIAction best = null;
		int bestWeight = 0;
		foreach (AIAction action in actions.ToArray())
		{
			if (action == null)
			{
				continue;
			}
			action.BrainUpdate();
			if (gameObject.activeInHierarchy)
			{
				action.BrainAwakeUpdate();
			}
			int weight = action.UpdateWeight();
			if (weight > bestWeight)
			{
				best = action;
				bestWeight = weight;
			}
		}
		if (removed)
		{
			return;
		}
		if (best != currentAction)
		{
			if (debugBrainActions)
			{
				Debug.Log("AIBrain " + name + ": " + (currentAction != null ? currentAction.ActionName() : "none") + " -> " + (best != null ? best.ActionName() : "none"));
			}
			currentAction = best;
			if (best != null)
			{
				best.Activate();
			}
		}
		if (currentAction != null)
		{
			currentAction.logicController.UpdateController();
		}
	}

	void LateUpdate()
	{
		if (actions.Count == 0 || removed)
		{
			return;
		}
		foreach (AIAction action in actions.ToArray())
		{
			if (action != null)
			{
				action.LateUpdateFromBrain();
			}
		}
		if (currentAction != null)
		{
			currentAction.logicController.LateUpdateController();
		}

		trackWeight = Mathf.Lerp(trackWeight, trackTargetWeight, trackRate);
		trackTargetWeight = 0.0f;
	}

	void OnAnimatorIK(int layerIndex)
	{
		if (ownerAnim != null)
		{
			ownerAnim.SetLookAtWeight(trackWeight);
			ownerAnim.SetLookAtPosition(trackPosition);
		}
	}

	// Offers the hit to the actions in order until one deals with it; true if one did.
	public bool HitBrain(HitInfo hitInfo)
	{
		foreach (AIAction action in actions.ToArray())
		{
			if (action != null && action.ActionProcessHit(hitInfo))
			{
				return true;
			}
		}
		return false;
	}

	public void Message_AlertMe(AIAlerter alerter)
	{
		foreach (AIAction action in actions.ToArray())
		{
			if (action != null)
			{
				action.Message_AlertMe(alerter);
			}
		}
	}

	// The character reached its stand point: the actions are told, and the next of the spawn node's points becomes the stand point.
	public void Message_LocationReached()
	{
		int pointCount = spawnNode != null ? spawnNode.positionPoints.Count : 0;
		bool lastNode = moveToPointIndex >= pointCount - 1;
		if (moveToPointIndex < pointCount && spawnNode.positionPoints[moveToPointIndex] != null)
		{
			AIPathNode path = spawnNode.positionPoints[moveToPointIndex].GetComponent<AIPathNode>();
			if (path != null)
			{
				path.PathNodeReached(gameObject);
			}
		}
		foreach (AIAction action in actions.ToArray())
		{
			if (action != null)
			{
				action.Message_LocationReached(lastNode);
			}
		}
		if (!lastNode && spawnNode.positionPoints[moveToPointIndex + 1] != null)
		{
			moveToPointIndex++;
			SetStandPoint(spawnNode.positionPoints[moveToPointIndex]);
		}
	}

	// Animation events of the enemy's clips call this with an AIAction_AnimID.
	public void OnAnimEvent_AIBrainHandler(int i)
	{
		foreach (AIAction action in actions.ToArray())
		{
			if (action != null)
			{
				action.OnAnimEvent_AIBrainHandler(i);
			}
		}
	}

	public void PostWeaponAdd()
	{
		foreach (AIAction action in actions.ToArray())
		{
			if (action != null)
			{
				action.PostWeaponAdd();
			}
		}
	}

	public bool isDead()
	{
		return ownerChar != null && ownerChar.IsDead();
	}

	public bool isCivilian()
	{
		EnemyType type = enemyType;
		return type == EnemyType.CivilianMale || type == EnemyType.CivilianFemale;
	}

	// Flags the character for removal (its controller then tells the spawn node and destroys it); once.
	public void HandleRemoval()
	{
		if (removed)
		{
			return;
		}
		removed = true;
		if (ownerChar != null)
		{
			ownerChar.SetFlaggedForRemoval();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void UpdateScreenPosition()
	{
		Camera camera = Camera.main;
		if (camera != null)
		{
			vNormalisedScreen = camera.WorldToViewportPoint(transform.position);
		}
	}

	public bool isOnScreen(float marginX, float marginY)
	{
		UpdateScreenPosition();
		return vNormalisedScreen.z > 0.0f && vNormalisedScreen.x >= marginX && vNormalisedScreen.x <= 1.0f - marginX
			&& vNormalisedScreen.y >= marginY && vNormalisedScreen.y <= 1.0f - marginY;
	}

	public bool isOffScreen(float marginX, float marginY)
	{
		UpdateScreenPosition();
		return vNormalisedScreen.z <= 0.0f || vNormalisedScreen.x < -marginX || vNormalisedScreen.x > 1.0f + marginX
			|| vNormalisedScreen.y < -marginY || vNormalisedScreen.y > 1.0f + marginY;
	}

	void UpdateClosestBrain()
	{
		closestBrain = null;
		closestBrainProximity = float.MaxValue;
		foreach (AIBrain brain in AIBrainManager.Instance.brainList)
		{
			if (brain == this || brain == null)
			{
				continue;
			}
			float distanceSq = (brain.transform.position - transform.position).sqrMagnitude;
			if (distanceSq < closestBrainProximity)
			{
				closestBrain = brain;
				closestBrainProximity = distanceSq;
			}
		}
	}

	// Shows or hides the character's renderers (and its hit colliders when asked).
	public void SetRender(bool visible, bool includeColliders)
	{
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
		{
			renderer.enabled = visible;
		}
		if (includeColliders)
		{
			foreach (Collider collider in GetComponentsInChildren<Collider>(true))
			{
				if (!(collider is CharacterController))
				{
					collider.enabled = visible;
				}
			}
		}
	}

	// Glows the character in its attack colour for a moment: it is about to shoot.
	public void ActivateFireWarning()
	{
		fireWarningTime = 0.25f;
		SetGlow(glowAttackColor);
	}

	void SetGlow(Color color)
	{
		if (ownerChar == null)
		{
			return;
		}
		if (useMultiPartGlow)
		{
			ownerChar.SetGlowColourMulti(color);
		}
		else
		{
			ownerChar.SetGlowColour(color);
		}
	}

	public void SetMovementMode(AIAction_MoveTo.MovementMode mode)
	{
		if (ownerAnim != null)
		{
			ownerAnim.SetInteger(AIAction_MoveTo.animID_MoveMode, (int)mode);
		}
	}

	public void ForceFacingTarget()
	{
		Vector3 direction = vStandPos - transform.position;
		direction.y = 0.0f;
		if (direction.sqrMagnitude > 0.0001f)
		{
			transform.rotation = Quaternion.LookRotation(direction);
		}
	}

	// Puts the character where its spawn node is, facing the way it faces.
	public void SetInitialPositionFromPositioningBone()
	{
		if (spawnNode != null)
		{
			transform.position = spawnNode.transform.position;
			transform.rotation = spawnNode.transform.rotation;
		}
	}

	// Turns the character's look towards the main player's target point (plus offset); called each frame it should.
	public void TrackMe(float weight, Vector3 offset, float rate)
	{
		TrackWorld(weight, AIBrainManager.vPlayerPos_Target + offset, rate);
	}

	public void TrackWorld(float weight, Vector3 worldPosition, float rate = 1.0f)
	{
		trackTargetWeight = weight;
		trackPosition = worldPosition;
		trackRate = rate;
	}
}
