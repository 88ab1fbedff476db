/*
 * Builds the example's scene with Scene.Build, which writes its navigations to a StringWriter,
 * then moves the clock with Scene.Wait and checks the splash label, its alpha and UIManager's
 * panel state. PlayerPrefs are set before Start, so the scene sees them when it is built. Taken
 * together the timings read: the fade has not begun 0.9 s after the build, is under way by 1.4 s
 * and is done by 2.0 s; the splash is still up at 3.2 s and has moved on by 3.4 s.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The splash: the start as the example does it, the fade, the timeout, the tap and the
// cached login.
public class GameSplashTests
{
	readonly StringWriter output = new StringWriter();

	public GameSplashTests()
	{
		Host.Reset();
	}

	UIManager Start()
	{
		UIManager ui = Scene.Build(output);
		// Every timing below counts from this 0.1 s after the build.
		Scene.Wait(0.1f);
		return ui;
	}

	[Fact]
	public void SplashFadesInThenMovesToGenderChoice()
	{
		UIManager ui = Start();
		Assert.Equal(UIManager.PanelState.SPLASH, UIManager.CurrentPanelState);
		Assert.True(ui._pnlSplash.OnScreen);
		Assert.Equal("© 2014 Example Studio. All rights reserved.", ui._pnlSplash.Label.text);
		Assert.Equal(0f, ui._pnlSplash.Label.alpha);

		Scene.Wait(1.9f);
		Assert.Equal(1f, ui._pnlSplash.Label.alpha);
		Assert.Equal(1f, ui._pnlSplash.Nameplate.alpha);
		Assert.Contains("\"© 2014 Example Studio. All rights reserved.\"", string.Join("\n", Scene.Show()));

		Scene.Wait(1.2f);
		Assert.Equal(UIManager.PanelState.SPLASH, UIManager.CurrentPanelState);
		Scene.Wait(0.2f);
		Assert.Equal(UIManager.PanelState.SELECT_GENDER, UIManager.CurrentPanelState);
		Assert.False(ui._pnlSplash.OnScreen);
		// Exactly two navigations are logged; the carriage returns are stripped so the match holds
		// with either line ending.
		Assert.Equal("nav SPLASH\nnav SELECT_GENDER\n", output.ToString().Replace("\r", ""));
	}

	[Fact]
	public void CopyrightIsInTheSavedLanguage()
	{
		PlayerPrefs.SetString("Language", "de_DE");
		UIManager ui = Start();
		Assert.Equal("© 2014 Example Studio. Alle Rechte vorbehalten.", ui._pnlSplash.Label.text);
	}

	[Fact]
	public void FadeWaitsOneSecondAfterTheUIIsReady()
	{
		UIManager ui = Start();
		Scene.Wait(0.8f);
		Assert.True(ui.AtlasInitialized);
		Assert.Equal(0f, ui._pnlSplash.Label.alpha);
		Scene.Wait(0.5f);
		Assert.InRange(ui._pnlSplash.Label.alpha, 0.1f, 0.9f);
	}

	[Fact]
	public void TapOnBackgroundNavigatesOnlyOnceTheFadeBegins()
	{
		Start();
		Scene.Tap("Background");
		// At 0.1 s the fade has not begun, so this tap is ignored; the tap made 1 s later
		// navigates.
		Assert.Equal(UIManager.PanelState.SPLASH, UIManager.CurrentPanelState);

		Scene.Wait(1f);
		Scene.Tap("Background");
		Assert.Equal(UIManager.PanelState.SELECT_GENDER, UIManager.CurrentPanelState);
	}

	[Theory]
	[InlineData("PB_userId", "u1")]
	[InlineData("PB_mode", "guest")]
	public void StoredLoginMarksGenderDoneAndGoesToMainMenu(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		Start();
		// 3.6 s after the build the splash has finished, and the stored login has also set
		// GenderSelected to 1.
		Scene.Wait(3.5f);
		Assert.Equal(1, PlayerPrefs.GetInt("GenderSelected"));
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
	}

	[Fact]
	public void GenderAlreadyChosenGoesToMainMenu()
	{
		PlayerPrefs.SetInt("GenderSelected", 1);
		Start();
		Scene.Wait(3.5f);
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
	}
}
