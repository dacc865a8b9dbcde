// Stand-in for LitJson's LitJson.JsonException: malformed JSON, or JSON that does not fit the type asked for.
using System;

namespace LitJson
{
	public class JsonException : ApplicationException
	{
		public JsonException(string message) : base(message)
		{
		}

		public JsonException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
