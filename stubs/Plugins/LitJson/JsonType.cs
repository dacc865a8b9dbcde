// Stand-in for LitJson's LitJson.JsonType: what a JsonData holds.
namespace LitJson
{
	public enum JsonType
	{
		None,
		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}
}
