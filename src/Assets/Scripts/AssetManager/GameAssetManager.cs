using System.Collections;
using ZALVATIA;

// The game's level and map asset loads on top of AssetManager: the front end's map buildings are loaded once
// at boot and kept; a level's characters load with the level and its characters and weapons are released when it exits.
public sealed class GameAssetManager : MonoSingletonAuto<GameAssetManager>
{
	const string MapBuildingFolder = "/MapBuildingModels/";

	AssetBlob mapBuildingAssets;

	public IEnumerator PreloadMapBuildings()
	{
		if (mapBuildingAssets != null)
		{
			yield break;
		}

		AssetBlob blob = new AssetBlob();
		foreach (AssetInfo info in AssetManager.FindAssetInfoByPartialPath(MapBuildingFolder))
		{
			blob.AddAsset(info.sourcePath);
		}
		yield return StartCoroutine(blob.LoadAndYield(false));
		mapBuildingAssets = blob;
	}

	public static IEnumerator LoadLevelCharactersAsync()
	{
		yield return Instance.StartCoroutine(MonoSingletonAuto<EnemyManager>.Instance.LoadEnemies_Async());
	}

	// Releases what the level loaded, through the managers that are still there, then lets the engine drop what nothing uses.
	public IEnumerator TryUnloadLevelAssets()
	{
		if (MonoSingletonAuto<EnemyManager>.ValidInstance())
		{
			yield return StartCoroutine(MonoSingletonAuto<EnemyManager>.Instance.UnloadEnemies_Async());
		}
		if (MonoSingletonAuto<WeaponManager>.ValidInstance())
		{
			yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.UnloadLevelWeapons_Async());
			yield return StartCoroutine(MonoSingletonAuto<WeaponManager>.Instance.UnloadPlayerMetaWeaponAssets());
		}
		yield return StartCoroutine(Core.UnloadUnusedAssets());
	}
}
