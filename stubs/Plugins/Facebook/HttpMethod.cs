// Stand-in for the Facebook SDK's Facebook.HttpMethod: the HTTP method of an FB.API Graph call.
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST
	}
}
