// Stand-in for Prime31's P31RestKit MiniJSON Json (namespace P31RestKit.MiniJSON, which also declares P31RestKit; their importers name none of its types): the class alone, no member of it is called.
namespace P31RestKit.MiniJSON
{
	public static class Json
	{
	}
}
