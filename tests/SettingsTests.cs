/*
 * Drives the settings panel through the scene host. Each test resets the host, builds the UI,
 * waits two seconds of scene time and navigates to SETTINGS. It then taps buttons by name and
 * checks the panel's fields, the saved player prefs, the audio manager's volumes and the lines the
 * scene shows. Prefs are read when the UI is built, so a test of a saved state writes the pref
 * before Start, and a test of a change taps after it. Text the engine writes to the console is
 * caught by swapping Console.Out around the tapped action.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The settings screen: language, music and SFX toggles, achievements sign-in, social
// links, version and layout; then the rules they rest on.
public class SettingsTests
{
	/// <summary>
	/// Handed to Scene.Build on every build, so one writer collects the log even when a test builds
	/// twice.
	/// </summary>
	readonly StringWriter output = new StringWriter();
	UIManager ui;
	PanelSettings settings;

	public SettingsTests()
	{
		// xUnit makes a new instance for each test, so this reset runs before every one; the
		// language test's restart shows that it also clears saved prefs.
		Host.Reset();
	}

	// The game started as the example starts it, the UI on SETTINGS.
	void Start()
	{
		ui = Scene.Build(output);
		Scene.Wait(2f);
		// Navigation is sent only once the two seconds of scene time have passed after the build.
		Scene.Command("nav SETTINGS");
		// Captured after the navigation, from the UI just built; a second Start replaces it with
		// the new build's panel.
		settings = ui._pnlSettings;
	}

	// What the engine prints (OpenURL, the sign-in stand-in) while the action runs.
	static string Printed(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			action();
		}
		finally
		{
			// Restored in finally, so an action that throws doesn't leave later tests writing into
			// this capture.
			Console.SetOut(console);
		}
		return printed.ToString();
	}

	[Fact]
	public void LanguageTapLoadsSavesAndRelabels()
	{
		Start();
		Scene.Command("tap fr_FR");
		Assert.Equal("fr_FR", UILoc.Lang);
		Assert.Equal("fr_FR", PlayerPrefs.GetString("Language"));
		Assert.Contains("  [LanguageTab \"Langue\"]", Scene.Show());
		Assert.Contains("  [ArrowCraft \"Fabrique de flèches\"]", Scene.Show());
		Assert.Equal(UILoc.Localize("ON"), settings.ToggleMusic.text);
		Assert.Equal(UILoc.Localize("GetFreeCoins"), ui._pnlNavbar.FreeCoins.text);
		foreach (RGUIButton b in new[] { settings.OptionEN, settings.OptionFR, settings.OptionIT, settings.OptionDE, settings.OptionES })
		{
			// Only the current language's button is pressed and disabled, so it can't be tapped
			// again; the other four stay enabled and unpressed.
			Assert.Equal(b != settings.OptionFR, b.isEnabled);
			Assert.Equal(b == settings.OptionFR, b.pressed);
		}

		// The next start loads the saved language.
		string saved = PlayerPrefs.GetString("Language");
		// The reset wipes prefs, so the saved language is copied out first and written back before
		// the next build reads it.
		Host.Reset();
		PlayerPrefs.SetString("Language", saved);
		Start();
		Assert.Equal("fr_FR", UILoc.Lang);
		Assert.Equal("Langue", settings.LanguageTab.text);
		Assert.False(settings.OptionFR.isEnabled);
		Assert.True(settings.OptionEN.isEnabled);
	}

	[Fact]
	public void FirstStartIsEnglishWithItsButtonPressed()
	{
		Start();
		Assert.Equal("en_US", UILoc.Lang);
		Assert.True(settings.OptionEN.pressed);
		Assert.False(settings.OptionEN.isEnabled);
		Assert.True(settings.OptionES.isEnabled);
	}

	[Theory]
	[InlineData("ToggleMusic", "musicMuted", "music")]
	[InlineData("ToggleSFX", "SFXMuted", "sfx")]
	public void ToggleMutesAndUnmutes(string name, string flag, string icon)
	{
		Start();
		RGUIButton toggle = name == "ToggleMusic" ? settings.ToggleMusic : settings.ToggleSFX;
		Func<float> volume = () => name == "ToggleMusic" ? AudioManager.Instance.VolumeMusic : AudioManager.Instance.VolumeSFX;
		Assert.Equal("ON", toggle.text);

		Scene.Command("tap " + name);
		Assert.Equal(0f, volume());
		// Default -1 tells a key that was never written from a saved 0, so the check also proves
		// the flag was written.
		Assert.Equal(1, PlayerPrefs.GetInt(flag, -1));
		Assert.Contains("  [" + name + " \"OFF\"]", Scene.Show());
		// The off look is the disabled icon, the default base sprite, RG1 label and icon colours
		// and an unpressed button; turning it back on gives the default icon, the pressed2 sprite
		// and white.
		Assert.Equal("icon_XS_" + icon + "_disabled", toggle.iconName);
		Assert.Equal("button_small_default", toggle.BaseSprite.spriteName);
		Assert.Equal(Palette.RG1, toggle.Label.color);
		Assert.Equal(Palette.RG1, toggle.Icon.color);
		Assert.False(toggle.pressed);

		Scene.Command("tap " + name);
		// Unmuting restores 0.5, not the volume held before muting.
		Assert.Equal(0.5f, volume());
		Assert.Equal(0, PlayerPrefs.GetInt(flag, -1));
		Assert.Equal("ON", toggle.text);
		Assert.Equal("icon_XS_" + icon + "_default", toggle.iconName);
		Assert.Equal("button_small_pressed2", toggle.BaseSprite.spriteName);
		Assert.Equal(Palette.WHITE, toggle.Label.color);
		Assert.Equal(Palette.WHITE, toggle.Icon.color);
	}

	[Fact]
	public void SavedMuteHoldsAtTheNextStart()
	{
		// Written before Start, so the build reads the mute; the SFX toggle, with no flag, stays
		// on at 0.5.
		PlayerPrefs.SetInt("musicMuted", 1);
		Start();
		Assert.Equal("OFF", settings.ToggleMusic.text);
		Assert.Equal(0f, AudioManager.Instance.VolumeMusic);
		Assert.Equal("ON", settings.ToggleSFX.text);
		Assert.Equal(0.5f, AudioManager.Instance.VolumeSFX);
	}

	// ON when the volume is up or the flag is not saved as muted (no flag: on); the volume is
	// then set to match what is shown.
	[Theory]
	[InlineData(-1, 0f, "ON", 0.5f)]
	[InlineData(1, 0.2f, "ON", 0.5f)]
	[InlineData(1, 0f, "OFF", 0f)]
	public void ShownStateFollowsVolumeOrFlag(int flag, float volume, string text, float after)
	{
		Start();
		if (flag >= 0)
			PlayerPrefs.SetInt("SFXMuted", flag);
		AudioManager.Instance.VolumeSFX = volume;
		// Localize re-reads each toggle: a saved mute with the volume at 0.2 still shows ON, and
		// the volume is then set to 0.5; only a saved mute with volume 0 shows OFF and keeps 0.
		ui.Localize();
		Assert.Equal(text, settings.ToggleSFX.text);
		Assert.Equal(after, AudioManager.Instance.VolumeSFX);
	}

	[Fact]
	public void AchievementsSignInRefusedThenSignedInAndOut()
	{
		Start();
		Assert.Equal("icon_GooglePlusIcon", settings.ViewAchievements.iconName);
		Assert.Equal(UILoc.Localize("ViewAchievementsOff_Android"), settings.ViewAchievements.text);

		string printed = Printed(() => Scene.Command("tap ViewAchievements"));
		Assert.Contains("sign-in refused", printed);
		Assert.False(AchievementManager.IsUserAuthenticated());
		Assert.Equal("icon_GooglePlusIcon", settings.ViewAchievements.iconName);
		// A refused sign-in opens no popup and leaves the button in its signed-out look.
		Assert.Null(ui.Popup);

		// The button's icon and text change without another tap, so the panel follows sign-in and
		// sign-out as they happen.
		GPGManager.TestSignIn("player");
		Assert.Equal("icon_M_playgames", settings.ViewAchievements.iconName);
		Assert.Equal(UILoc.Localize("ViewAchievementsOn"), settings.ViewAchievements.text);
		printed = Printed(() => Scene.Command("tap ViewAchievements"));
		Assert.Contains("no achievements screen shown", printed);
		Assert.Null(ui.Popup);

		GPGManager.TestSignOut();
		Assert.Equal("icon_GooglePlusIcon", settings.ViewAchievements.iconName);
		Assert.Equal(UILoc.Localize("ViewAchievementsOff_Android"), settings.ViewAchievements.text);
	}

	[Fact]
	public void SocialButtonsOpenTheirAddresses()
	{
		Start();
		string printed = Printed(() =>
		{
			Scene.Command("tap SNSFacebook");
			Scene.Command("tap SNSTwitter");
			Scene.Command("tap SNSYouTube");
		});
		// Replace drops carriage returns, so the match doesn't depend on the platform's newline.
		Assert.Equal("OpenURL https://www.facebook.com/examplestudio\nOpenURL https://twitter.com/examplestudio\n" +
			"OpenURL http://www.youtube.com/user/ExampleStudio\n", printed.Replace("\r", ""));
	}

	[Fact]
	public void VersionAndLayoutFollowTheVirtualScreen()
	{
		Start();
		Assert.Contains("  \"" + GameManager.Version + "\"", Scene.Show());
		Assert.Equal(720f, UIManager.RelativeSize.x);
		float left = UIManager.RelativeBounds.x + 24f;
		// The virtual screen is 720 wide, so its left edge is -360 and the 24-unit margin puts the
		// tabs at -336.
		Assert.Equal(-336f, left);
		Assert.Equal(left, settings.LanguageTab.left);
		Assert.Equal(left, settings.AudioTab.left);

		foreach (RGUIButton b in new[] { settings.OptionEN, settings.OptionFR, settings.OptionIT, settings.OptionDE, settings.OptionES })
			Assert.Equal(624f, b.width);
		foreach (RGUIButton b in new[] { settings.ViewAchievements, settings.SNSFacebook, settings.SNSTwitter, settings.SNSYouTube })
			Assert.Equal(672f, b.width);
		Assert.Equal(300f, settings.ToggleMusic.width);
		Assert.Equal(300f, settings.ToggleSFX.width);
		Assert.Equal(12f, settings.ToggleMusic.left);
		Assert.Equal(-12f, settings.ToggleSFX.right);
		Assert.Equal(672f, settings.LanguageFrame.transform.localScale.x);
		Assert.Equal(new Vector4(0f, 0f, 672f, 1070f), settings.DragPanel.panel.clipRange);
		Assert.Equal(new Vector3(0f, -140f, -1f), settings.DragPanel.panel.transform.localPosition);

		// A tab sized by its text is placed again when its text changes length.
		Scene.Command("tap it_IT");
		Assert.NotEqual("Language", settings.LanguageTab.text);
		// The Italian label has a different length, yet both tabs keep the same left edge after
		// being placed again.
		Assert.Equal(left, settings.LanguageTab.left);
		Assert.Equal(left, settings.AudioTab.left);
	}
}
