// Scene partitions: one child of the SceneManager each, holding the objects spawned at run time by kind.
public enum PartitionID
{
	Cache,
	SceneGroups,
	Enemy,
	VFX,
	HUD,
	ScrollSections,
}
