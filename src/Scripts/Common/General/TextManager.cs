using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// The localised text database: key -> text per language. The default language's text ships in
// Resources/<ProjectGlobals.TextDBName> (a JSON object of key -> text); other languages' text
// arrives as data files (LanguageManager.LoadData2). A key missing from the game language falls
// back to the default language, and a key missing from both gives the key itself.
public sealed class TextManager : MonoSingletonAuto<TextManager>
{
	public delegate string TokenDelegate(string token, string key);

	Dictionary<string, Dictionary<string, string>> languageTexts = new Dictionary<string, Dictionary<string, string>>();
	Dictionary<string, TokenDelegate> tokenDelegates = new Dictionary<string, TokenDelegate>();
	string language = ProjectGlobals.defaultLanguage;

	public override void OnCreate()
	{
		LoadTextResource(ProjectGlobals.TextDBName, ProjectGlobals.defaultLanguage);
		language = MonoSingletonAuto<LanguageManager>.Instance.GameLanguage;
	}

	public static string Msg(string key)
	{
		string text;
		if (Instance.TryGetText(key, out text))
		{
			return text;
		}
		return key ?? string.Empty;
	}

	public static bool GetHasMessage(string key)
	{
		string text;
		return Instance.TryGetText(key, out text);
	}

	public static string TokenisedMsg(string key)
	{
		string text = Msg(key);
		foreach (KeyValuePair<string, TokenDelegate> pair in Instance.tokenDelegates)
		{
			if (text.Contains(pair.Key))
			{
				text = text.Replace(pair.Key, pair.Value(pair.Key, key));
			}
		}
		return text;
	}

	public static void RegisterTokenDelegate(string token, TokenDelegate tokenDelegate)
	{
		Instance.tokenDelegates[token] = tokenDelegate;
	}

	public static string GetLanguage()
	{
		return Instance.language;
	}

	public static void SetLanguage(string language)
	{
		Instance.language = language;
	}

	// Makes sure there is text to show (e.g. for a server error before the text database could load).
	public static void ValidateGameText(string resourceName)
	{
		Dictionary<string, string> texts;
		if (!Instance.languageTexts.TryGetValue(ProjectGlobals.defaultLanguage, out texts) || texts.Count == 0)
		{
			Instance.LoadTextResource(resourceName, ProjectGlobals.defaultLanguage);
		}
	}

	// Adds the key -> text JSON object in json to language's text; false when json is not such an object.
	public static bool LoadText(string language, string json)
	{
		Dictionary<string, string> loaded;
		try
		{
			loaded = JsonMapper.ToObject<Dictionary<string, string>>(json);
		}
		catch (Exception)
		{
			return false;
		}
		if (loaded == null)
		{
			return false;
		}

		Dictionary<string, string> texts;
		if (!Instance.languageTexts.TryGetValue(language, out texts))
		{
			texts = new Dictionary<string, string>();
			Instance.languageTexts[language] = texts;
		}
		foreach (KeyValuePair<string, string> pair in loaded)
		{
			texts[pair.Key] = pair.Value;
		}
		return true;
	}

	bool LoadTextResource(string resourceName, string textLanguage)
	{
		TextAsset textAsset = Resources.Load(resourceName) as TextAsset;
		if (textAsset == null)
		{
			Debug.LogError("TextManager: text database '" + resourceName + "' not found");
			return false;
		}
		return LoadText(textLanguage, textAsset.text);
	}

	bool TryGetText(string key, out string text)
	{
		text = null;
		if (key == null)
		{
			return false;
		}
		Dictionary<string, string> texts;
		if (languageTexts.TryGetValue(language, out texts) && texts.TryGetValue(key, out text))
		{
			return true;
		}
		return languageTexts.TryGetValue(ProjectGlobals.defaultLanguage, out texts) && texts.TryGetValue(key, out text);
	}
}
