using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

// The game language: stored in PlayerPrefs, the languages the game offers come with the boot data
// files (LoadData1), the game language's text with the next ones (LoadData2).
public sealed class LanguageManager : MonoSingletonAuto<LanguageManager>
{
	public sealed class LanguageInfo
	{
		public string languageType;
		public bool isSupported;
	}

	public static readonly string LanguagesFileName = "HeistLanguages.JSON";
	const string gameLanguagePrefsKey = "GameLanguage";

	Dictionary<string, LanguageInfo> languageDic = new Dictionary<string, LanguageInfo>();
	string gameLanguage = ProjectGlobals.defaultLanguage;

	public Dictionary<string, LanguageInfo> LanguageDic
	{
		get { return languageDic; }
	}

	public string GameLanguage
	{
		get { return gameLanguage; }
	}

	public override void OnCreate()
	{
		LanguageInfo defaultInfo = new LanguageInfo();
		defaultInfo.languageType = ProjectGlobals.defaultLanguage;
		defaultInfo.isSupported = true;
		languageDic[defaultInfo.languageType] = defaultInfo;

		gameLanguage = PlayerPrefs.GetString(gameLanguagePrefsKey, ProjectGlobals.defaultLanguage);
	}

	public void LoadData1()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(LanguagesFileName, (string data) =>
		{
			try
			{
				foreach (LanguageInfo info in JsonMapper.ToObject<List<LanguageInfo>>(data))
				{
					languageDic[info.languageType] = info;
				}
			}
			catch (Exception)
			{
				return false;
			}

			LanguageInfo gameInfo;
			if (!languageDic.TryGetValue(gameLanguage, out gameInfo) || !gameInfo.isSupported)
			{
				SetLanguageAndStore(ProjectGlobals.defaultLanguage, false);
			}
			return true;
		});
	}

	public void LoadData2()
	{
		if (gameLanguage == ProjectGlobals.defaultLanguage)
		{
			return;
		}
		string language = gameLanguage;
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(ProjectGlobals.TextDBName + "_" + language + ".JSON", (string data) =>
		{
			return TextManager.LoadText(language, data);
		});
	}

	public void SetLanguageAndStore(string language, bool store)
	{
		gameLanguage = language;
		if (store)
		{
			PlayerPrefs.SetString(gameLanguagePrefsKey, language);
			PlayerPrefs.Save();
		}
		TextManager.SetLanguage(language);
	}
}
