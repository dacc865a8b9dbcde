using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameplayTests : EngineTest
{
	// The level's managers a hit and a shot report to.
	static void MakeLevelManagers()
	{
		new GameObject("HUD").AddComponent<HUDManager_Crime>();
		new GameObject("AIAlertManager").AddComponent<AIAlertManager>();
		SceneManager.Create();
	}

	// An enemy with a head bone given its hit collider by the game's collider template: head hits do double damage.
	static EnemyBaseController MakeEnemy(float health, out Collider head)
	{
		GameObject enemy = new GameObject("Grunt");
		GameObject headBone = new GameObject("Head");
		headBone.transform.parent = enemy.transform;
		enemy.AddComponent<Animator>();
		enemy.AddComponent<Health>().health = health;
		EnemyBaseController controller = enemy.AddComponent<EnemyBaseController>();

		GameObject template = new GameObject("Colliders");
		template.AddComponent<ZALVATIA.CharacterColliderSetup>();
		GameObject headTemplate = new GameObject("Head");
		headTemplate.transform.parent = template.transform;
		headTemplate.AddComponent<BoxCollider>();
		headTemplate.AddComponent<DamageHandlerCarrier>().damageHandler.damageString = "BASE%200";
		EnemyManager.SetupCharacterColliders(enemy, template, 9, 0.0f, WeaponDatabase.WeaponType.Undefined, string.Empty, new DamageHandler());
		Object.DestroyImmediate(template);

		head = headBone.GetComponent<Collider>();
		return controller;
	}

	// A hit as a projectile sends it: the attacker's damage string in a DamageHandler.
	static HitInfo Shot(string attack)
	{
		HitInfo hit = new HitInfo();
		hit.attackDamageHandler = new DamageHandler();
		hit.attackDamageHandler.ParseAttacker(attack, null);
		return hit;
	}

	[Fact]
	public void HitThroughBoneColliderLowersHealthAndKillsAtZero()
	{
		MakeLevelManagers();
		Collider head;
		EnemyBaseController enemy = MakeEnemy(100.0f, out head);
		RunFrames(1);

		HitInfo first = Shot("BASE=30");
		head.SendMessage("Hit", first);
		Assert.Equal(40.0f, enemy.GetHealth());
		Assert.False(first.hitKill);
		Assert.False(enemy.IsDead());

		HitInfo second = Shot("BASE=30");
		head.SendMessage("Hit", second);
		Assert.True(enemy.IsDead());
		Assert.True(second.hitKill);
		Assert.Equal(0.0f, enemy.GetHealth());

		// The dead are not hit again.
		HitInfo third = Shot("BASE=30");
		head.SendMessage("Hit", third);
		Assert.True(third.ignoreHit);
	}

	[Fact]
	public void ArmourCutsDamageAndConditionsHoldOnlyOnTheirShots()
	{
		DamageHandler armoured = new DamageHandler();
		armoured.ParseReceiver("BASE#-20 armour_ON");
		Assert.True(armoured.hasArmour);

		DamageHandler rifle = new DamageHandler();
		rifle.ParseAttacker("BASE=100", null);
		Assert.Equal(80.0f, rifle.ApplyToReceiver(armoured));

		// An attacker's percent for one of the receiver's flags scales what it deals to it.
		DamageHandler piercing = new DamageHandler();
		piercing.ParseAttacker("BASE=100 armour%150", null);
		Assert.Equal(120.0f, piercing.ApplyToReceiver(armoured));

		// Conditions on the shot number add their tokens only while they hold.
		DamageHandler every3rd = new DamageHandler();
		every3rd.ParseAttacker("BASE=100", null);
		every3rd.AddCondition(DamageHandler.ConditionType.Shot, DamageHandler.ConditionComparison.Modulus, 3.0f, "BASE%150", 0);
		every3rd.ParseConditionStrings();
		every3rd.UpdateConditions(2);
		Assert.Equal(100.0f, every3rd.GetBaseDamage());
		every3rd.UpdateConditions(3);
		Assert.Equal(150.0f, every3rd.GetBaseDamage());
	}

	[Fact]
	public void BrainHandsControlFromHitReactionToDeath()
	{
		MakeLevelManagers();
		Collider head;
		EnemyBaseController enemy = MakeEnemy(100.0f, out head);
		EnemyBaseSpawn spawn = new GameObject("Spawn").AddComponent<EnemyBaseSpawn>();
		spawn.aiActions = "hit";
		spawn.respawnCount = 0.0f;
		EnemyManager.SetupCharacterControllers(enemy.transform, spawn, string.Empty, new EnemyCard());
		AIBrain brain = enemy.GetComponent<AIBrain>();
		Assert.Equal(new[] { typeof(AIAction_Hit), typeof(AIAction_Death) }, brain.actions.ConvertAll(x => x.GetType()));
		RunFrames(2);
		Assert.Null(brain.currentAction);

		// The hit reaction takes over while the animator plays the hit its trigger asked for.
		head.SendMessage("Hit", Shot("BASE=10"));
		Animator animator = enemy.GetComponent<Animator>();
		Assert.True(animator.GetBool(AIBrainManager.animID_HitTrigger));
		animator.Play("Base Layer.Hit");
		RunFrames(1);
		Assert.IsType<AIAction_Hit>(brain.currentAction);

		// Death outweighs it; once the body has faded out for the death time the character is removed.
		head.SendMessage("Hit", Shot("BASE=100"));
		RunFrames(1);
		Assert.IsType<AIAction_Death>(brain.currentAction);
		RunFrames(150);
		Assert.True(enemy != null);
		RunFrames(40);
		Assert.True(enemy == null);
	}

	// The weapon database entry and the projectile set a rifle fires from.
	static GameObject MakeRifleResources()
	{
		WeaponDatabase.LoadData();
		Assert.True(MetaDataTests.FeedDataFile("HeistWeapons.JSON", "[{'name':'Rifle','externalID':7,'fireType':0,'bulletsPerSecond':10,'blastCount':1,"
			+ "'bulletSpeed':60,'bulletLifetime':0.5,'clipCapacity':30,'bulletAttack':25,'projectileSet':'Set_AR','animType':'Regular',"
			+ "'soundShotPlayer':'','soundShotEnemy':'','soundCasing':''}]"));

		GameObject bullet = new GameObject("Bullet");
		bullet.SetActive(false);
		bullet.AddComponent<PoolObject>().poolSize = 1;
		bullet.AddComponent<Projectile>();
		GameObject set = new GameObject("Set_AR");
		ProjectileSet projectiles = set.AddComponent<ProjectileSet>();
		projectiles.enemyProjectiles.normalProjectile = bullet;
		projectiles.playerHumanProjectiles.normalProjectile = bullet;
		new GameObject("WeaponResources").AddComponent<WeaponResourceHolder>().weaponProjectileSets = new List<GameObject> { set };

		GameObject hud = new GameObject("HUD_3D");
		GameObject debug = new GameObject("DebugOptions");
		debug.transform.parent = hud.transform;
		debug.AddComponent<HUD_DebugOptions>();
		return bullet;
	}

	static WeaponProjectile MakeRifle(Weapon.OwnerType owner)
	{
		GameObject gun = new GameObject("Rifle");
		GameObject tip = new GameObject("Tip");
		tip.transform.parent = gun.transform;
		WeaponProjectile weapon = gun.AddComponent<WeaponProjectile>();
		weapon.ownerType = owner;
		weapon.weaponTipLocator = tip.transform;
		weapon.BindWeaponDB(new WeaponDatabase.WeaponInstance(WeaponDatabase.GetWeaponByID(7)));
		return weapon;
	}

	[Fact]
	public void WeaponFiresAProjectileThatReturnsToItsPool()
	{
		MakeLevelManagers();
		GameObject bullet = MakeRifleResources();
		WeaponProjectile weapon = MakeRifle(Weapon.OwnerType.Enemy);
		RunFrames(1);

		Assert.True(weapon.FireMultiple(new Vector3(0, 0, 10), 1));
		RunFrames(1);
		List<PoolObject> instances = SceneManager.ObjectPools.PoolInstances(bullet);
		Assert.Single(instances);
		GameObject shot = instances[0].gameObject;
		Assert.True(shot.activeSelf);
		Assert.Equal(29, weapon.GetCurrentClipAmmo());

		// Nothing in its way: the bullet flies its lifetime and goes back to the pool, to be fired again.
		RunFrames(35);
		Assert.True(shot.transform.position.z > 10.0f);
		Assert.False(shot.activeSelf);
		Assert.True(weapon.FireMultiple(new Vector3(0, 0, 10), 1));
		RunFrames(1);
		Assert.True(shot.activeSelf);
		Assert.Single(SceneManager.ObjectPools.PoolInstances(bullet));
	}

	[Fact]
	public void WeaponStatManagerCountsThePlayersShotsAndHits()
	{
		MakeLevelManagers();
		MakeRifleResources();
		WeaponStatManager.Instance.ResetWeaponStats();
		WeaponProjectile weapon = MakeRifle(Weapon.OwnerType.PlayerHuman);
		weapon.RegisterWeapon(weapon.gameObject);
		GameObject target = new GameObject("Target");
		target.layer = (int)Layers.User_Enemy;
		target.transform.position = new Vector3(0, 0, 5);
		target.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
		RunFrames(1);

		Assert.True(weapon.FireMultiple(new Vector3(0, 0, 5), 1));
		RunFrames(20);
		Assert.True(weapon.FireMultiple(new Vector3(0, 10, 5), 1));
		RunFrames(40);

		Assert.Equal(2, WeaponStatManager.GetShotsFired(Weapon.OwnerType.PlayerHuman));
		Assert.Equal(1, WeaponStatManager.Global_GetShotsHit(Weapon.OwnerType.PlayerHuman));
		Assert.Equal(50.0f, WeaponStatManager.GetShotHitPercentage(Weapon.OwnerType.PlayerHuman));
	}

	// A destructible: a scene with one part of two states, each state's collider sending its hits to the part.
	[Fact]
	public void DestructiblePartChangesStateOnEnoughDamage()
	{
		GameObject part = new GameObject("Window");
		GameObject intact = AddState(part, "0_Intact");
		GameObject broken = AddState(part, "1_Broken");
		broken.SetActive(false);
		GameObject scene = MakeDestructibleScene(part);

		// The states' colliders now live under the scene's static root.
		GameObject intactCollider = GameObject.Find("0_Intact_Collider");
		Assert.Same(scene.transform.Find("StaticRoot"), intactCollider.transform.parent);

		intactCollider.SendMessage("Hit", new HitInfo());
		Assert.True(intact.activeSelf);
		intactCollider.SendMessage("Hit", new HitInfo());
		Assert.False(intact.activeSelf);
		Assert.False(intactCollider.activeSelf);
		Assert.True(broken.activeSelf);

		// Destroying the last state destroys the part, and with its only part the scene spawns its debris.
		GameObject brokenCollider = GameObject.Find("1_Broken_Collider");
		brokenCollider.SendMessage("Hit", new HitInfo());
		brokenCollider.SendMessage("Hit", new HitInfo());
		Assert.True(broken.activeSelf);
		Assert.Contains(scene.GetComponentsInChildren<Transform>(true), x => x.name.StartsWith("Debris"));
	}

	// A part already destroyed counts once: more hits on it do not destroy a scene whose other part still stands.
	[Fact]
	public void DestroyedPartHitAgainDoesNotDestroyTheScene()
	{
		GameObject window = new GameObject("Window");
		AddState(window, "0_WindowIntact");
		AddState(window, "1_WindowBroken").SetActive(false);
		GameObject door = new GameObject("Door");
		AddState(door, "0_DoorIntact");
		GameObject scene = MakeDestructibleScene(window, door);

		GameObject intactCollider = GameObject.Find("0_WindowIntact_Collider");
		intactCollider.SendMessage("Hit", new HitInfo());
		intactCollider.SendMessage("Hit", new HitInfo());
		GameObject brokenCollider = GameObject.Find("1_WindowBroken_Collider");
		for (int i = 0; i < 4; i++)
			brokenCollider.SendMessage("Hit", new HitInfo());

		Assert.DoesNotContain(scene.GetComponentsInChildren<Transform>(true), x => x.name.StartsWith("Debris"));
	}

	// A scene of the given parts that spawns its debris once destroyed.
	static GameObject MakeDestructibleScene(params GameObject[] parts)
	{
		GameObject scene = new GameObject("Kiosk");
		new GameObject("StaticRoot").transform.parent = scene.transform;
		foreach (GameObject part in parts)
			part.transform.parent = scene.transform;
		GameObject wreck = new GameObject("Debris");
		wreck.SetActive(false);
		DestructibleAction action = scene.AddComponent<DestructibleAction>();
		action.condition = DestructibleAction.conditions.OnDestroy;
		action.action = DestructibleAction.actions.InstancePrefab;
		action.prefab = wreck;
		foreach (GameObject part in parts)
			part.AddComponent<DestructiblePart>();
		scene.AddComponent<DestructibleScene>();
		RunFrames(1);
		return scene;
	}

	static GameObject AddState(GameObject part, string name)
	{
		GameObject state = new GameObject(name);
		state.transform.parent = part.transform;
		GameObject collider = new GameObject(name + "_Collider");
		collider.transform.parent = state.transform;
		collider.AddComponent<BoxCollider>();
		collider.AddComponent<DestructibleColliderProxy>().redirectObject = part;
		return state;
	}

	[Fact]
	public void DyingEnemyDropsAWeaponThatIsNotAProjectileWeapon()
	{
		MakeLevelManagers();
		Collider head;
		EnemyBaseController enemy = MakeEnemy(100.0f, out head);
		GameObject knife = new GameObject("Knife");
		enemy.SetWeapon(knife.transform);
		RunFrames(1);

		enemy.DetachWeapon();
		Assert.NotNull(knife.GetComponent<Rigidbody>());
		Assert.NotNull(knife.GetComponent<CapsuleCollider>());
	}

	[Fact]
	public void EnemyStartsANewBurstAfterItsWeaponFiredMoreShotsThanWereLeft()
	{
		MakeLevelManagers();
		MakeRifleResources();
		Collider head;
		EnemyBaseController enemy = MakeEnemy(100.0f, out head);
		enemy.SetWeapon(MakeRifle(Weapon.OwnerType.Enemy).transform);
		RunFrames(1);

		enemy.UpdateAimFire(null);
		Assert.True(enemy.shotsToFire > 0);
		// the weapon reports a multi-shot that overshoots the burst
		enemy.shotsToFire = -1;
		enemy.UpdateAimFire(null);
		Assert.Equal(0, enemy.shotsToFire);
		for (int i = 0; i < 100 && enemy.shotsToFire <= 0; i++)
			enemy.UpdateAimFire(null);
		Assert.True(enemy.shotsToFire > 0);
	}

	static List<int> AwardedHiddenLootBoxes(int dropCount, int boxCap)
	{
		MissionInstance mission = new MissionInstance();
		mission.stageType = MetaMissionType.HiddenLoot;
		mission.proceedPlayStage = new MetaProceedPlayStage { CashCap = 1000, BoxCap = boxCap };
		typeof(MissionManager).GetField("activeMissionInstance", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(MonoSingletonAuto<MissionManager>.Instance, mission);
		List<LootDrop> drops = new List<LootDrop>();
		for (int i = 0; i < dropCount; i++)
			drops.Add(new GameObject("Drop" + i).AddComponent<LootDrop>());
		LootDropManager loot = MonoSingletonAuto<LootDropManager>.Instance;
		typeof(LootDropManager).GetMethod("ReleaseLootItems", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loot, null);
		typeof(LootDropManager).GetMethod("FixupLootItems_HiddenLoot", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loot, new object[] { drops });
		List<int> boxes = new List<int>();
		foreach (LootDrop drop in drops)
		{
			int baseBoxID, numDrops;
			loot.GetLootAward(drop, out baseBoxID, out numDrops);
			if (numDrops > 0)
				boxes.Add(baseBoxID);
		}
		boxes.Sort();
		return boxes;
	}

	// A hidden-loot mission hands out every box once, also when boxes outnumber the drops left for loot.
	[Fact]
	public void HiddenLootAwardsEveryBoxOnce()
	{
		for (int run = 0; run < 20; run++)
			Assert.Equal(new[] { 0, 1, 2, 3, 4 }, AwardedHiddenLootBoxes(5, 5));
		Assert.Equal(new[] { 0, 1, 2 }, AwardedHiddenLootBoxes(3, 4));
	}

	// A scope with its wobble off still turns the camera as the player aims through it.
	[Fact]
	public void ScopeWithoutWobbleTurnsTheCameraAsThePlayerAims()
	{
		GameObject player = new GameObject("Player");
		GameObject firePoint = new GameObject("BlendFromCoverFirePoint");
		firePoint.transform.parent = player.transform;
		firePoint.transform.position = new Vector3(0, 0, -10);
		GameObject scopeObject = new GameObject("Scope", typeof(Camera));
		scopeObject.SetActive(false);
		ScopeCamera scope = scopeObject.AddComponent<ScopeCamera>();
		scope.mainPlayer = player;
		scope.useWobble = false;
		scopeObject.SetActive(true);
		RunFrames(1);

		// mode 1 is Entering, as ActivateScopeCamera sets it once the player's camera is at its cover point
		scope.logicController.SetLogicMode(1);
		RunFrames(1);
		Quaternion entered = scopeObject.transform.rotation;
		scope.AdjustAiming(new Vector3(10, 0, 0));
		RunFrames(1);
		Assert.Equal(1.0f, Quaternion.Angle(entered, scopeObject.transform.rotation), 2);
	}

	// A grenade thrown from ground below the level's origin flies, and is not taken for one fallen out of the map.
	[Fact]
	public void GrenadeThrownFromLowGroundFliesToItsTarget()
	{
		GameObject grenade = new GameObject("Grenade", typeof(Rigidbody));
		grenade.transform.position = new Vector3(0, -30, 0);
		WeaponThrown thrown = grenade.AddComponent<WeaponThrown>();
		thrown.SetTargetPos(new Vector3(0, -30, 10));
		RunFrames(2);
		Assert.True(grenade != null && grenade.activeSelf);
		Assert.True(grenade.GetComponent<Rigidbody>().velocity.z > 0.0f);
	}
}
