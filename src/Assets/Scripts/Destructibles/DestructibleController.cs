// Names of the child objects a destructible scene keeps its parts under.
public static class DestructibleController
{
	public static readonly string staticRootName = "StaticRoot";
	public static readonly string transformRootName = "TransformRoot";
}
