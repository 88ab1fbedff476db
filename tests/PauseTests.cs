using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welderix.Util;
using Xunit;

// The pause screen of a run: the HUD's pause button pauses the level and shows the run's
// distance, score, district, bonuses and opponent; Resume (or the device's back key) returns to
// the run and the HUD counts on; Quit leaves a free run for the main menu.
public class PauseTests
{
	readonly StringWriter output = new StringWriter();
	readonly List<string> events = new List<string>();
	readonly MessageRouter.Handler analytics = new MessageRouter.Handler();
	UIManager ui;

	public PauseTests()
	{
		Host.Reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		UnityEngine.Random.InitState(8);
		PersistentData.Opponent = null;
		ScoreManager.Score = 0;
		// A player past the spin's tutorial.
		PlayerPrefs.SetInt("TutorialSpinMiniGame", 0);
	}

	// The game started as the example starts it, then a run from the spin's Play.
	void StartRun()
	{
		ui = Scene.Build(output);
		Scene.Wait(4f);
		analytics.AddHandler<AnalyticEventMessage>(m => events.Add(m.Event.Category + "/" + m.Event.Action));
		Scene.Command("nav MAIN_MENU");
		Scene.Command("nav FREE_RUN");
		Scene.Wait(5f);
		Scene.Tap("PlayButton");
		Assert.Equal(UIManager.PanelState.HUD_DEFAULT, UIManager.CurrentPanelState);
		events.Clear();
	}

	static ScoreBonus Bonus(ScoreBonus.BonusType type)
	{
		return new ScoreBonus(type, false);
	}

	string Shown()
	{
		return string.Join("\n", Scene.Show());
	}

	[Fact]
	public void PauseButtonPausesTheLevelAndShowsTheRun()
	{
		StartRun();
		ScoreManager.ActiveBonus = new List<ScoreBonus> { Bonus(ScoreBonus.BonusType.Coins), Bonus(ScoreBonus.BonusType.Shield) };
		PlayerController.Instance.playerPhysics.UnitDistance = 12345;
		ui._pnlHUD.setScoreTotal(1234567);

		Scene.Tap("PauseButton");

		Assert.True(LevelManager.Instance.isGamePaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioManager.Instance.MusicPaused);
		Assert.Equal(UIManager.PanelState.PAUSE, UIManager.CurrentPanelState);
		Assert.False(ui._pnlHUD.OnScreen);
		Assert.Equal("state PAUSE\nPanelPauseMenu\n  [PausedPane \"Game Paused\"]\n  [ResumeButton \"Resume\"]\n  [QuitButton \"Main Menu\"]\n"
			+ "  [AreaInfo \"Archery Range\"]\n  \"12,345\"\n  [SparkCount \"1,234,567\"]", Shown());
		PanelPauseMenu pause = ui._pnlPauseMenu;
		Assert.Equal("icon_S_archery", pause.AreaInfo.iconName);
		Assert.Equal(new[] { "icon_S_coins", "icon_S_shield" }, new[] { pause.BonusIcons[0].spriteName, pause.BonusIcons[1].spriteName });
		Assert.Equal(new[] { 1f, 1f, 0f }, new[] { pause.BonusIcons[0].alpha, pause.BonusIcons[1].alpha, pause.BonusIcons[2].alpha });
		Assert.False(pause.VersusInfo.gameObject.activeSelf);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ResumeReturnsToTheRunAndTheHUDCountsToTheScore(bool backButton)
	{
		StartRun();
		ui._pnlHUD.setScoreTotal(1000);
		Scene.Tap("PauseButton");
		ScoreManager.Score = 2000;

		if (backButton)
			Scene.Command("back");
		else
			Scene.Tap("ResumeButton");

		Assert.False(LevelManager.Instance.isGamePaused);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(AudioManager.Instance.MusicPaused);
		Assert.Equal(UIManager.PanelState.HUD_DEFAULT, UIManager.CurrentPanelState);
		Assert.True(ui._pnlHUD.OnScreen);
		Assert.False(ui._pnlPauseMenu.OnScreen);
		Assert.Equal(new[] { "Free_Run_Pause/Resume" }, events);
		// From the paused 1,000 by 8% of the way a frame, the first step at once; the back key is
		// read in a frame, which has made the second.
		int step = backButton ? 80 : 0;
		Assert.Equal(1080 + step, ui._pnlHUD.SendScoreTotal());
		Scene.Wait(0.02f);
		Assert.Equal(1160 + step, ui._pnlHUD.SendScoreTotal());
		Scene.Wait(1f);
		Assert.Equal("[ScoreDisplay \"2,000\"]", Scene.Show()[3].Trim());

		// The run goes on and pauses again, showing what it holds then.
		ScoreManager.ActiveBonus = new List<ScoreBonus> { Bonus(ScoreBonus.BonusType.Sparks), Bonus(ScoreBonus.BonusType.Distance), Bonus(ScoreBonus.BonusType.Arrows), Bonus(ScoreBonus.BonusType.Coins) };
		Scene.Tap("PauseButton");
		Assert.Equal(UIManager.PanelState.PAUSE, UIManager.CurrentPanelState);
		Assert.Equal("2,000", ui._pnlPauseMenu.SparkCount.text);
		UISprite[] icons = ui._pnlPauseMenu.BonusIcons;
		Assert.Equal(new[] { "icon_S_sparks", "icon_S_distance", "icon_S_arrows" }, new[] { icons[0].spriteName, icons[1].spriteName, icons[2].spriteName });
		Assert.Equal(1f, icons[2].alpha);
	}

	[Fact]
	public void QuitLeavesTheFreeRunForTheMainMenu()
	{
		StartRun();
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.PLAYER_STATE, "run", true, 1f);
		Scene.Tap("PauseButton");

		Scene.Tap("QuitButton");

		Assert.Null(AudioManager.Instance.Playing(AudioManager.SourceType.PLAYER_STATE));
		Assert.Equal(1f, Time.timeScale);
		Assert.False(LevelManager.Instance.isGamePaused);
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
		Assert.Equal(UIManager.UIState.FRONTEND, UIManager.State);
		Assert.False(ui._pnlPauseMenu.OnScreen);
		Assert.True(ui._pnlNavbar.OnScreen);
		Assert.Equal(new[] { "Free_Run_Pause/Quit" }, events);
	}

	[Fact]
	public void RefusedResumeOnlyResumesTheMusic()
	{
		StartRun();
		Scene.Tap("PauseButton");
		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME);

		Scene.Tap("ResumeButton");

		Assert.False(AudioManager.Instance.MusicPaused);
		Assert.Equal(UIManager.PanelState.PAUSE, UIManager.CurrentPanelState);
		Assert.True(ui._pnlPauseMenu.OnScreen);
		Assert.False(ui._pnlHUD.OnScreen);
		Assert.Equal(0f, Time.timeScale);
		Assert.Empty(events);
	}

	// A match shows the opponent and reports as one; a match and the tutorial have no Quit.
	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void MatchOrTutorialHidesQuit(bool match, bool tutorial)
	{
		if (match)
			PersistentData.Opponent = new PB_User { first_name = "Robin", userId = "u2" };
		PlayerPrefs.SetInt("TutorialRunning", tutorial ? 1 : 0);
		StartRun();
		ui._pnlHUD.DistrictCode = 3;

		Scene.Tap("PauseButton");

		string shown = Shown();
		Assert.DoesNotContain("QuitButton", shown);
		Assert.Contains("[AreaInfo \"District 3\"]", shown);
		Assert.Equal("icon_S_district03", ui._pnlPauseMenu.AreaInfo.iconName);
		Assert.Equal(match, ui._pnlPauseMenu.VersusInfo.gameObject.activeSelf);
		Assert.Equal(match ? "Robin" : "", ui._pnlPauseMenu.VersusInfo.OpponentName.text);
		Scene.Tap("ResumeButton");
		Assert.Equal(new[] { match ? "MP_Pause/Resume" : "Free_Run_Pause/Resume" }, events);
		PersistentData.Opponent = null;
	}

	[Theory]
	[InlineData(7, "district07")]
	[InlineData(12, "district12")]
	[InlineData(0, "archery")]
	[InlineData(-2, "archery")]
	public void DistrictNameFromCode(int code, string name)
	{
		Assert.Equal(name, PanelPauseMenu.GetDistrictName(code));
	}
}
