/*
 * Loads the key-value string table of one language from a resource text file and looks keys up in
 * it; Language lists the supported codes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public sealed class Language
{
    /// <summary>
    /// The constructor is private, so the static fields are the only instances, and each converts
    /// implicitly to its code string.
    /// </summary>
    private Language(string value)
    {
        Value = value;
    }

    public string Value { get; private set; }

    public static readonly Language ENGLISH_US	= new Language("en_US");
	public static readonly Language GERMAN_DE	= new Language("de_DE");
	public static readonly Language SPANISH_ES	= new Language("es_ES");
	public static readonly Language FRENCH_FR	= new Language("fr_FR");
	public static readonly Language ITALIAN_IT	= new Language("it_IT");
	public static readonly Language JAPANESE_JP	= new Language("ja_JP");
    public static readonly Language KOREAN_KR = new Language("ko_KR");
    public static readonly Language CHINESE_CN = new Language("zh_CN");
    public static readonly Language CHINESE_TW = new Language("zh_TW");

    public static implicit operator string(Language lang)
    {
        return lang.Value;
    }
}

public static class UILoc
{ 
	private const string COMMENT_DELIMITER	= "//";
	private const string VALUE_DELIMITER		= "==";
	
	private static string _lang;
	public static string Lang
	{
		get { return _lang; }
		// Assigning Lang reloads the whole table through Load.
		set { Load(value); }
	}
	
	private static bool _usingSystemFont;
	public static bool UsingSystemFont
	{
		get { return _usingSystemFont; }
	}
	private static Dictionary<string, string> stringDictionary = new Dictionary<string, string> ();
	
	public static void Load (string file)
	{
		_lang = file;
		// Chinese, Japanese and Korean codes set the system-font flag.
		_usingSystemFont = (file == (string)Language.CHINESE_CN || file == (string)Language.CHINESE_TW || file == (string)Language.JAPANESE_JP || file == (string)Language.KOREAN_KR);
		
		// A fresh table replaces the old one before reading, so a failed load leaves only the
		// entries read up to the failure.
		stringDictionary = new Dictionary<string, string> ();
		
		try
		{
			int lines = 0;
			TextAsset asset = (TextAsset)Resources.Load("Localization/" + file, typeof(TextAsset));
			StringReader sr = new StringReader (asset.text);
			while (sr.Peek() >= 0)
			{
				string line = sr.ReadLine();
				
				// Lines starting with // are skipped, as are lines that contain no ==.
				if (!line.StartsWith (COMMENT_DELIMITER) && line.Contains(VALUE_DELIMITER))
				{
					// Empty pieces are dropped, so only the first two non-empty parts count. For
					// example, a==b gives key a and value b, and a==b==c also keeps only b. ==b
					// yields a single piece and is skipped. A repeated key keeps its last value.
					string[] keyValuePairArray = line.Split (new string[]{ VALUE_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
					if (keyValuePairArray.Length > 1 && keyValuePairArray [0].Length > 0 && keyValuePairArray [1].Length > 0)
						stringDictionary [keyValuePairArray [0]] = keyValuePairArray [1];
				}
				
				lines ++;
			}

			log(file + " Loaded OK. Read " + string.Format("{0:n0}", lines) + " lines, " + string.Format("{0:n0}", stringDictionary.Values.Count) + " entries found.");
			if (_usingSystemFont)
				log ("USING SYSTEM FONT");
		}
		catch (Exception ex)
		{ error ("FAILED TO LOAD " + file + ": " + ex.ToString()); }
	}
	
	public static string Localize (string key)
	{
		// A null or empty key returns "NULL". A missing key returns the language code joined to
		// the key, for example fr_FR-Play.
		string s = "NULL";
		
		if (!string.IsNullOrEmpty(key) && !stringDictionary.TryGetValue(key, out s))
		{
			s = _lang + "-" + key;
			warn ("'"+key+"' not found in string file");
		}
		
		return s;
	}
	
	static void log (string info)
	{
	}
	
	static void warn (string info)
	{
	}
	
	static void error (string info)
	{
	}
}
