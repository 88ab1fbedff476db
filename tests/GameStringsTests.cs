/*
 * Loads each language's string file through UILoc.Load and checks lookups with UILoc.Localize. A
 * key that is not found comes back as the code, a dash and the key, so a value containing the code
 * followed by a dash shows that a key is missing. Empty and null keys give "NULL", a missing file
 * leaves an empty table, and setting Lang loads that language.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The strings: each string file holds every key the code asks for; the lookup's rules.
public class GameStringsTests
{
	/// <summary>
	/// Every key checked in each language's file; a key added to the code but left out here is not
	/// covered.
	/// </summary>
	static readonly string[] Keys = { "COPYRIGHT", "GetFreeCoins", "GamePaused", "Resume", "MainMenu", "ON", "OFF",
		"Language", "Audio", "ViewAchievementsOff_Android", "ViewAchievementsOn", "Version", "SpinAgain", "Play",
		"NoInternet", "NoInternetDesc", "ServerError", "ServerErrorDesc", "InsufficientCoins", "InsufficientCoinsDesc",
		"OK", "AddCoins", "Cancel", "FTUE_SpinMiniGame", "FTUE_SpinMiniGameDesc", "FTUE_SpinMiniGame2",
		"FTUE_SpinMiniGameDesc2", "ArrowCraft", "AttributeCraft", "Settings", "RedeemCode", "CreateMatch", "FreeRun",
		"CoinStore", "archery", "district01" };

	public GameStringsTests()
	{
		Host.Reset();
	}

	[Theory]
	[InlineData("en_US", "Resume")]
	[InlineData("fr_FR", "Reprendre")]
	[InlineData("it_IT", "Riprendi")]
	[InlineData("de_DE", "Weiter")]
	[InlineData("es_ES", "Continuar")]
	public void EachFileHoldsEveryKey(string code, string resume)
	{
		UILoc.Load(code);
		Assert.Equal(code, UILoc.Lang);
		Assert.Equal(resume, UILoc.Localize("Resume"));
		foreach (string key in Keys)
			Assert.DoesNotContain(code + "-", UILoc.Localize(key));
	}

	[Fact]
	public void MissingAndEmptyKeys()
	{
		UILoc.Load("fr_FR");
		Assert.Equal("fr_FR-Key", UILoc.Localize("Key"));
		Assert.Equal("NULL", UILoc.Localize(""));
		Assert.Equal("NULL", UILoc.Localize(null));
	}

	[Fact]
	public void MissingFileLeavesAnEmptyTable()
	{
		UILoc.Load("en_US");
		// Lang still changes, and en_US's values do not remain once the file is missing.
		UILoc.Load("xx_XX");
		Assert.Equal("xx_XX", UILoc.Lang);
		Assert.Equal("xx_XX-Resume", UILoc.Localize("Resume"));
	}

	[Fact]
	public void SettingLangReloads()
	{
		UILoc.Load("en_US");
		// Assigning Lang is enough to load Italian; no Load call is needed.
		UILoc.Lang = "it_IT";
		Assert.Equal("Gioca", UILoc.Localize("Play"));
	}

	[Fact]
	public void LinesOfAFile()
	{
		// The folder the loader reads from, inferred from the file written there being found.
		string dir = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Localization");
		string file = Path.Combine(dir, "zz_ZZ.txt");
		// Trace: the "//" line is skipped, so A is missing; B keeps only "b"; an empty value such
		// as E's counts as missing; the line without "==" is ignored; G's second line wins with
		// g2; F and H load despite the bad lines around them.
		File.WriteAllText(file, "//A==comment\nB==b==c\n==d\nE==\nno delimiter\nF==f\nG==g\nG==g2\nH==h\n");
		try
		{
			UILoc.Load("zz_ZZ");
		}
		finally
		{
			// Deleted before the asserts, since Load has already read the file into the table.
			File.Delete(file);
		}
		Assert.Equal("zz_ZZ-A", UILoc.Localize("A"));
		Assert.Equal("b", UILoc.Localize("B"));
		Assert.Equal("zz_ZZ-E", UILoc.Localize("E"));
		Assert.Equal("f", UILoc.Localize("F"));
		Assert.Equal("g2", UILoc.Localize("G"));
		Assert.Equal("h", UILoc.Localize("H"));
	}

	[Theory]
	[InlineData("ja_JP", true)]
	[InlineData("ko_KR", true)]
	[InlineData("zh_CN", true)]
	[InlineData("zh_TW", true)]
	[InlineData("en_US", false)]
	public void SystemFontLanguages(string code, bool system)
	{
		UILoc.Load(code);
		Assert.Equal(system, UILoc.UsingSystemFont);
	}
}
