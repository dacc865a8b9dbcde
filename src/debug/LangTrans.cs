/*
 * Translates text through the Microsoft Translator HTTP API. LangTrans keeps a bearer header and
 * its expiry time and refreshes them through AdmAuthentication, which posts OAuth client
 * credentials and reads the JSON reply with MiniJSON. Each translation is a GET carrying that
 * header, and the text between the first "\">" and the following "</" in the response is returned.
 * Errors are swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

public class LangTrans
{
	/// <summary>
	/// A null header means no usable token and forces a refresh.
	/// </summary>
	private string headerValue;
	private DateTime tokenExpiry;
	public LangTrans()
	{}

	public string Translate(string msg, string srcLanguage, string dstLanguage)
	{
		string translatedMessage = string.Empty;
		try
		{
			// The token is refreshed only when missing or past its expiry.
			if (headerValue == null || DateTime.UtcNow >= tokenExpiry)
				RefreshToken();
			translatedMessage = TranslateMethod(msg, srcLanguage, dstLanguage, headerValue);
			// For a response of <string xmlns="...">Hola</string>, start lands just after "\">"
			// and stop at "</", giving "Hola". If a missing marker causes an exception, it is
			// caught and the unparsed (possibly empty) response is returned.
			int start = translatedMessage.IndexOf("\">") + 2;
			int stop = translatedMessage.IndexOf("</", start);
			return translatedMessage.Substring(start, stop - start);
		}
		catch { }
		return translatedMessage;
	}

	public void RefreshToken()
	{
		// Clearing first means a failed refresh leaves the header null, so the next Translate
		// tries again.
		headerValue = null;
		try
		{
			var admAuth = new AdmAuthentication("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET");
			// The issue time is taken before the request, so network delay does not push the
			// expiry later.
			DateTime issued = DateTime.UtcNow;
			var admToken = admAuth.GetAccessToken();
			int seconds;
			// A non-numeric expires_in leaves seconds at 0, so the token counts as expired and is
			// refreshed on the next call.
			int.TryParse(admToken.expires_in, out seconds);
			tokenExpiry = issued.AddSeconds(seconds);
			headerValue = "Bearer " + admToken.access_token;
		}
		catch { }
	}

	private static string TranslateMethod(string text, string from, string to, string authToken)
	{
		string translatedMessage = string.Empty;
		// Only the text is percent-escaped; the language codes are inserted as given.
		string uri = "https://api.microsofttranslator.com/v2/Http.svc/Translate?text=" + AdmAuthentication.UrlEncode(text) + "&from=" + from + "&to=" + to;

		var httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
		httpWebRequest.Headers.Add("Authorization", authToken);
		WebResponse response = null;
		try
		{
			// Any request or read failure is caught, leaving an empty result.
			response = httpWebRequest.GetResponse();
			using (Stream stream = response.GetResponseStream())
			{
				using (var reader = new StreamReader(stream, true))
				{
					translatedMessage = reader.ReadToEnd();
				}
			}
		}
		catch { }
		finally
		{
			// The response is closed in finally, so it is released whether reading succeeded or
			// not.
			if (response != null)
			{
				response.Close();
				response = null;
			}
		}
		return translatedMessage;
	}
}

public class AdmAuthentication
{
	private static readonly string DatamarketAccessUri = "https://datamarket.accesscontrol.windows.net/v2/OAuth2-13";
	private string clientId;
	private string clientSecret;
	private string request;

	public AdmAuthentication(string clientId, string clientSecret)
	{
		this.clientId = clientId;
		this.clientSecret = clientSecret;
		// The form body is built once, with the id and secret escaped by Uri.EscapeDataString.
		this.request = string.Format("grant_type=client_credentials&client_id={0}&client_secret={1}&scope=http://api.microsofttranslator.com", UrlEncode(clientId), UrlEncode(clientSecret));
	}

	public AdmAccessToken GetAccessToken()
	{
		return HttpPost(DatamarketAccessUri, this.request);
	}

	private AdmAccessToken HttpPost(string DatamarketAccessUri, string requestDetails)
	{
		//Prepare OAuth request 
		var token = new AdmAccessToken();
		WebRequest webRequest = WebRequest.Create(DatamarketAccessUri);
		webRequest.ContentType = "application/x-www-form-urlencoded";
		webRequest.Method = "POST";
		// ASCII encoding covers the body because every value in it was percent-escaped.
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes(requestDetails);
		webRequest.ContentLength = bytes.Length;
		using (Stream outputStream = webRequest.GetRequestStream())
		{
			outputStream.Write(bytes, 0, bytes.Length);
		}
		using (WebResponse webResponse = webRequest.GetResponse())
		{
			using (Stream stream = webResponse.GetResponseStream())
			{
				using (var reader = new StreamReader(stream, true))
				{
					string jsonResponse = reader.ReadToEnd();
					// Each field is cast to string, so a missing key or a non-string value throws.
					// That exception reaches RefreshToken's catch and leaves no token.
					Dictionary<string, object> dictionary = MiniJSON.Json.Deserialize(jsonResponse, true, true) as Dictionary<string, object>;

					token.access_token = (string)dictionary["access_token"];
					token.token_type = (string)dictionary["token_type"];
					token.expires_in = (string)dictionary["expires_in"];
					token.scope = (string)dictionary["scope"];

				}
			}
			return token;
		}
	}

	public static string UrlEncode(string value)
	{
		return Uri.EscapeDataString(value);
	}

	/// <summary>
	/// Holds the token fields as strings exactly as received; expires_in is parsed later by
	/// RefreshToken.
	/// </summary>
	public class AdmAccessToken
	{
		public string access_token { get; set; }
		public string token_type { get; set; }
		public string expires_in { get; set; }
		public string scope { get; set; }
	}
}
