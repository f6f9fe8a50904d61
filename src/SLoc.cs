/*
 * Loads tab-separated localization files from StreamingAssets into a dictionary of sentences keyed
 * by id. When another language is chosen, English is loaded first, so the chosen file overwrites
 * matching ids and English remains for the rest. Sentences containing "{" are generated through
 * SResources.GetCachedTextLoc with optional string or float arguments. Lookups of unknown ids log
 * a warning and return "-".
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SLoc : SSingleton<SLoc>
{
	internal class CSentence
	{
		public string m_id;

		public string m_textStatic;

		public string m_textGenerated;

		public CSentence(string id, string text)
		{
			m_id = id;
			// Turns the two-character sequence backslash-n from the file into a real newline.
			m_textStatic = text.Replace("\\n", "\n");
			if (m_textStatic.IndexOf("{") >= 0)
			{
				// A non-null m_textGenerated marks the sentence as dynamic; plain sentences keep
				// it null, and the string overload then returns m_textStatic untouched.
				m_textGenerated = string.Empty;
				GetText(true);
			}
		}

		public string GetText(bool forceRegenDynamic, string arg1 = null, string arg2 = null, string arg3 = null, string arg4 = null)
		{
			if (m_textGenerated == null)
			{
				return m_textStatic;
			}
			m_textGenerated = SResources.GetCachedTextLoc(m_textStatic, arg1, arg2, arg3, arg4, forceRegenDynamic);
			// Leftover "{" after generation is logged as an invalid translation, except during
			// forced regeneration, which runs without arguments.
			if (m_textGenerated.Contains("{") && !forceRegenDynamic)
			{
				Debug.LogWarning("Translation invalid for id " + m_id + " [" + m_textStatic + "] arg1=" + arg1 + " arg2=" + arg2 + " arg3=" + arg3 + " (text generated=[" + m_textGenerated + "])\n");
			}
			return m_textGenerated;
		}

		public string GetText(bool forceRegenDynamic, float arg1, float arg2 = 0f, float arg3 = 0f, float arg4 = 0f)
		{
			// Unlike the string overload, this always goes through GetCachedTextLoc, even for
			// sentences without "{".
			m_textGenerated = SResources.GetCachedTextLoc(m_textStatic, arg1, arg2, arg3, arg4, forceRegenDynamic);
			if (m_textGenerated.Contains("{") && !forceRegenDynamic)
			{
				Debug.LogWarning("Translation invalid for id " + m_id + " [" + m_textStatic + "] arg1=" + arg1 + " arg2=" + arg2 + " arg3=" + arg3 + " (" + m_textGenerated + ")\n");
			}
			return m_textGenerated;
		}
	}

	/// <summary>
	/// Flat table of triples: the file name LoadLanguage uses, an English label and a native label;
	/// entry n's file name sits at index 3n.
	/// </summary>
	public static string[] m_supportedLanguageNames = new string[]
	{
		"english", "English", "English",
		"schinese", "Chinese (Simpl.)", "简体中文",
		"tchinese", "Chinese (Trad.)", "繁體中文",
		"dutch", "Dutch", "Nederlands",
		"french", "French", "Français",
		"german", "German", "Deutsch",
		"italian", "Italian", "Italiano",
		"koreana", "Korean", "한국어\t",
		"polish", "Polish", "Polski",
		"brazilian", "P.-Brazil", "Português-Brasil",
		"russian", "Russian", "Русский",
		"spanish", "Spanish", "Español",
		"japanese", "Japanese", "日本語"
	};

	private string m_language = "english";

	private Dictionary<string, CSentence> m_dico = new Dictionary<string, CSentence>();

	public static string GetText(string id, bool forceRegenDynamic = false, string arg1 = null, string arg2 = null, string arg3 = null, string arg4 = null)
	{
		CSentence sentence = null;
		Inst.m_dico.TryGetValue(id, out sentence);
		if (sentence != null)
		{
			return sentence.GetText(forceRegenDynamic, arg1, arg2, arg3, arg4);
		}
		Debug.LogWarning("Text '" + id + "' not found\n");
		return "-";
	}

	/// <summary>
	/// Float arguments left unspecified reach the sentence as float.MinValue, not the 0 defaults of
	/// CSentence.
	/// </summary>
	public static string GetText(string id, bool forceRegenDynamic, float arg1, float arg2 = float.MinValue, float arg3 = float.MinValue, float arg4 = float.MinValue)
	{
		CSentence sentence = null;
		Inst.m_dico.TryGetValue(id, out sentence);
		if (sentence != null)
		{
			return sentence.GetText(forceRegenDynamic, arg1, arg2, arg3, arg4);
		}
		Debug.LogWarning("Text '" + id + "' not found\n");
		return "-";
	}

	public static void ReloadLanguage()
	{
		Inst.ReloadLanguage_();
	}

	public static string GetLanguage()
	{
		return Inst.m_language;
	}

	public static void ReprocessTexts()
	{
		Inst.ReprocessTexts_();
	}

	internal Dictionary<string, CSentence> GetDico()
	{
		return m_dico;
	}

	protected override void OnInit()
	{
		ReloadLanguage();
	}

	private void ReprocessTexts_()
	{
		// Forced regeneration rebuilds every dynamic sentence from its static text, then items
		// rebuild their name and description, starting from index 1.
		foreach (KeyValuePair<string, CSentence> pair in m_dico)
		{
			pair.Value.GetText(true);
		}
		for (int i = 1; i < GItems.Items.Count; i++)
		{
			GItems.Items[i].RefreshNameDesc();
		}
	}

	private void ReloadLanguage_()
	{
		m_language = SDataOptions.LanguageSelectedInGame;
		// The in-game choice applies unless Steam's current language differs from the last one
		// recorded; both options then take the Steam value. G.m_languageForced overrides both.
		string steamLanguage = G.m_skipSteam ? null : Steamworks.SteamApps.GetCurrentGameLanguage();
		if (steamLanguage != null && steamLanguage != SDataOptions.LanguageSelectedInSteam)
		{
			Debug.Log("Steam language modified to " + steamLanguage);
			m_language = steamLanguage;
			SDataOptions.LanguageSelectedInSteam = steamLanguage;
			SDataOptions.LanguageSelectedInGame = steamLanguage;
		}
		if (G.m_languageForced != null)
		{
			m_language = G.m_languageForced;
		}
		// m_dico is never cleared, so entries from an earlier load stay for ids the new files
		// lack.
		if (m_language != "english")
		{
			Inst.LoadLanguage("english", true);
		}
		if (m_language != null && m_language != string.Empty)
		{
			Inst.LoadLanguage(m_language, false);
		}
		Debug.Log(SDebug.Tabs + "- Language loaded: " + m_language + (m_language != "english" ? " (default: english)" : string.Empty));
	}

	private void LoadLanguage(string language, bool isDefault)
	{
		string path = Application.streamingAssetsPath + "/localization/" + language + ".txt";
		if (!File.Exists(path))
		{
			Debug.LogError("- Localization file " + path + " not found.\n");
			return;
		}
		string[] lines = File.ReadAllLines(path);
		SMisc.Assert(lines.Length > 2);
		string report = string.Empty;
		int missingCount = 0;
		int reworkCount = 0;
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i].Trim();
			if (line == string.Empty || line.StartsWith("//"))
			{
				continue;
			}
			// Columns are id, a second column not read here, text and status. For example "TITLE",
			// "x", "Titre", "OK" stores "Titre" under "TITLE".
			string[] columns = line.Split('\t');
			for (int k = 0; k < columns.Length; k++)
			{
				columns[k] = columns[k].Trim();
			}
			// Rows with fewer than four columns or empty text are reported as missing and not
			// stored, so the English entry already present survives.
			if (columns.Length < 4 || columns[2].Length == 0)
			{
				report = report + language + " localization missing on l" + (i + 1) + " : [" + line + "]\n";
				missingCount++;
			}
			else
			{
				// A status other than "OK" is reported for rework only for non-default files, and
				// the sentence is still stored.
				if (columns[3] != "OK" && !isDefault)
				{
					report = report + language + " localization has to be reworked on l" + (i + 1) + " : [" + line + "]\n";
					reworkCount++;
				}
				m_dico[columns[0]] = new CSentence(columns[0], columns[2]);
			}
		}
		if (report != string.Empty)
		{
			Debug.LogWarning(SDebug.Tabs + "- " + missingCount + " sentences are missing and " + reworkCount + " are to be reworked (language=" + language + ").\n" + report);
		}
	}
}
