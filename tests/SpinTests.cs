/*
 * Drives the spin panel shown before a run. Start saves a coin balance and the tutorial flag,
 * builds the UI, subscribes to analytic events, waits four seconds and navigates to FREE_RUN,
 * after which the panel spins by itself. Tests move scene time with Scene.Wait to check when each
 * bonus label appears, then tap buttons and check coins in the save data and in prefs, the panel
 * state, popups and the recorded events. Random is seeded before every build so the rolled bonuses
 * repeat on every run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welderix.Util;
using Xunit;

// The spin before a run: the automatic spin and its reveal, the spin tutorial, the paid
// re-spin, the coin counter, Play and the back button, the AD button.
public class SpinTests
{
	// Seeds of UnityEngine.Random: the first roll has no upgraded bonus / has one.
	const int PLAIN = 1, UPGRADED = 4;

	readonly StringWriter output = new StringWriter();
	/// <summary>
	/// Each event is joined as category/action/label/value/balance, so one with only a category and
	/// action reads like "Free_Run/Play///".
	/// </summary>
	readonly List<string> events = new List<string>();
	UIManager ui;
	PanelSpin spin;
	MessageRouter.Handler handler;

	public SpinTests()
	{
		Host.Reset();
		PersistentData.Opponent = null;
		PlayblazerManager.USER_LOGIN_ID = null;
		// Tests that want the upgraded roll seed again with UPGRADED before calling Start.
		UnityEngine.Random.InitState(PLAIN);
	}

	// The example's start: the splash, then a free run as the menu sends it.
	void Start(int coins = 1000, bool tutorial = false)
	{
		// Written before the build so the save data starts with this balance.
		PlayerPrefs.SetInt("Coins", coins);
		// A new player has the spin's tutorial to do.
		if (!tutorial)
			PlayerPrefs.SetInt("TutorialSpinMiniGame", 0);
		ui = Scene.Build(output);
		spin = ui._pnlSpin;
		handler = new MessageRouter.Handler();
		handler.AddHandler<AnalyticEventMessage>(m => events.Add(string.Join("/", m.Event.Category, m.Event.Action, m.Event.Label, m.Event.Value, m.Event.Balance)));
		Scene.Wait(4f);
		Scene.Command("nav FREE_RUN");
	}

	string Shown()
	{
		return string.Join("\n", Scene.Show());
	}

	/// <summary>
	/// The opening text of the controls shown only once the spin has stopped.
	/// </summary>
	static string[] Buttons = { "[SpinHead", "[SpinButton", "[ADButton", "[PlayButton" };

	[Fact]
	public void FreeRunSpinsByItselfAndRevealsTheBonusesOneAfterAnother()
	{
		Start();
		Assert.True(spin.OnScreen);
		foreach (string button in Buttons)
			Assert.DoesNotContain(button, Shown());

		// By 1.6 seconds the three bonuses are rolled and only the first label is visible; each
		// later label appears 0.5 seconds after the one before.
		Scene.Wait(1.6f);
		Assert.Equal(3, ScoreManager.ActiveBonus.Count);
		Assert.Equal(new[] { 1f, 0f, 0f }, new[] { spin.Bonus1.Label.alpha, spin.Bonus2.Label.alpha, spin.Bonus3.Label.alpha });
		Scene.Wait(0.5f);
		Assert.Equal(new[] { 1f, 1f, 0f }, new[] { spin.Bonus1.Label.alpha, spin.Bonus2.Label.alpha, spin.Bonus3.Label.alpha });
		Scene.Wait(0.5f);
		Assert.Equal(1f, spin.Bonus3.Label.alpha);
		Assert.DoesNotContain("[PlayButton", Shown());
		Assert.True(spin.isSpinning());
		// Back is ignored while the panel is still spinning, so the state stays FREE_RUN.
		Scene.Command("back");
		Assert.Equal(UIManager.PanelState.FREE_RUN, UIManager.CurrentPanelState);

		Scene.Wait(0.8f);
		string shown = Shown();
		foreach (ScoreBonus bonus in ScoreManager.ActiveBonus)
			Assert.Contains("\"" + bonus.Type + "\"", shown);
		foreach (string button in Buttons)
			Assert.Contains(button, shown);
		// A free run's re-spin costs 250; against an opponent it costs 150.
		Assert.Contains("[SpinButton \"250\"]", shown);
		Assert.False(spin.isSpinning());
	}

	[Fact]
	public void UpgradedBonusLeavesOnlyPlay()
	{
		// This seed rolls an upgraded bonus, shown with a " +" mark; then only Play is offered,
		// with no spin head, re-spin or AD button.
		UnityEngine.Random.InitState(UPGRADED);
		Start();
		Scene.Wait(4f);
		Assert.Contains(ScoreManager.ActiveBonus, b => b.Upgraded);
		string shown = Shown();
		Assert.Contains("[PlayButton", shown);
		Assert.Contains(" +\"", shown);
		Assert.DoesNotContain("[SpinHead", shown);
		Assert.DoesNotContain("[SpinButton", shown);
		Assert.DoesNotContain("[ADButton", shown);
	}

	[Fact]
	public void SpinTutorialStartsTheSpinAndHoldsPlayUntilItsEnd()
	{
		Start(tutorial: true);
		Scene.Wait(0.1f);
		Assert.Equal("FTUE_SpinMiniGame", ui.Popup.Title);
		Scene.Wait(4f);
		// While the first tutorial popup is open the spin doesn't start: after four seconds no
		// label is shown, and back does nothing.
		Assert.Equal(0f, spin.Bonus1.Label.alpha);
		Scene.Command("back");
		Assert.Equal(UIManager.PanelState.FREE_RUN, UIManager.CurrentPanelState);

		// Closing the popup starts the spin; 3.5 seconds later all three labels are shown and the
		// second popup opens.
		Scene.Command("popup 1");
		Assert.Null(ui.Popup);
		Scene.Wait(3.5f);
		Assert.Equal(1f, spin.Bonus3.Label.alpha);
		Assert.Equal("FTUE_SpinMiniGame2", ui.Popup.Title);
		Scene.Tap("PlayButton");
		// Play is refused while the second popup is open.
		Assert.Equal(UIManager.PanelState.FREE_RUN, UIManager.CurrentPanelState);

		Scene.Command("popup 1");
		Assert.False(GameManager.SaveData.TutorialSpinMiniGame);
		Scene.Tap("PlayButton");
		Assert.Equal(UIManager.PanelState.HUD_DEFAULT, UIManager.CurrentPanelState);
		Assert.Equal(new[] { "FTUE_Spin_Popup/Ok///", "FTUE_SpinComplete_Popup/Ok///", "Free_Run/Play///" }, events);
	}

	[Fact]
	public void TutorialWaitsWhileAnotherTutorialRuns()
	{
		// With another tutorial running, the spin tutorial shows no popup and the spin doesn't
		// start either.
		PlayerPrefs.SetInt("TutorialRunning", 1);
		Start(tutorial: true);
		Scene.Wait(4f);
		Assert.Null(ui.Popup);
		Assert.Equal(0f, spin.Bonus1.Label.alpha);
	}

	[Fact]
	public void RespinSpendsSavesAndRollsAgain()
	{
		Start();
		Scene.Wait(4f);
		List<ScoreBonus> first = ScoreManager.ActiveBonus;
		Scene.Tap("SpinButton");
		// The price is taken at once and written to prefs: 1000 - 250 = 750, and the event records
		// 1 as the label, 250 as the value and 750 as the balance.
		Assert.Equal(750, GameManager.SaveData.GetCoins());
		Assert.Equal(750, PlayerPrefs.GetInt("Coins"));
		Assert.NotSame(first, ScoreManager.ActiveBonus);
		Assert.Equal(new[] { "Free_Run/SpinAgain/1/250/750" }, events);
		Assert.DoesNotContain("[PlayButton", Shown());
		Assert.Equal(0f, spin.Bonus1.Label.alpha);
		Scene.Wait(3.5f);
		Assert.Equal(1f, spin.Bonus3.Label.alpha);
		Assert.Contains("[PlayButton", Shown());
	}

	[Theory]
	[InlineData("fb1", "u1", "fb1")]
	[InlineData(null, "u1", "u1")]
	public void RespinAgainstAnOpponentHasItsPriceAndNamesTheOpponent(string fbId, string userId, string named)
	{
		// The opponent is named by its fbId when set, otherwise by userId; the login id and that
		// name are joined with ';' into the action.
		PersistentData.Opponent = new PB_User { fbId = fbId, userId = userId };
		PlayblazerManager.USER_LOGIN_ID = "me";
		Start(coins: 200);
		Scene.Wait(4f);
		Assert.Contains("[SpinButton \"150\"]", Shown());
		Scene.Tap("SpinButton");
		// 200 - 150 = 50.
		Assert.Equal(50, GameManager.SaveData.GetCoins());
		Assert.Equal(new[] { "MP_MatchStart/SpinAgain;me;" + named + "/1/150/50" }, events);
	}

	[Fact]
	public void RespinShortOfCoinsOffersTheStore()
	{
		// One coin short of 250: nothing is spent, the bonus list is the same object and no event
		// fires until the popup's first button opens the coin store.
		Start(coins: 249);
		Scene.Wait(4f);
		List<ScoreBonus> first = ScoreManager.ActiveBonus;
		Scene.Tap("SpinButton");
		Assert.Equal(249, GameManager.SaveData.GetCoins());
		Assert.Same(first, ScoreManager.ActiveBonus);
		Assert.Same(PopupData.INSUFFICIENT_COINS, ui.Popup);
		Assert.Empty(events);

		Scene.Command("popup 1");
		Assert.Equal(UIManager.PanelState.COIN_STORE, UIManager.CurrentPanelState);
		Assert.Equal(new[] { "Not_Enough_Coins/Add_Coins///" }, events);
	}

	[Fact]
	public void CoinCounterCountsInStepsOfThirtyPercentOfTheGap()
	{
		Start(coins: 1234);
		Scene.Wait(4f);
		Assert.Contains("[CoinDisplay \"1,234\"]", Shown());
		GameManager.SaveData.SpendCoins(1000);
		List<string> counted = new List<string> { spin.CoinDisplay.text };
		for (int i = 0; i < 4; i++)
		{
			Scene.Wait(0.02f);
			counted.Add(spin.CoinDisplay.text);
		}
		// The first step happens as soon as the coins are spent: the gap from 1,234 to 234 is
		// 1,000, so each frame moves by 300 (934, 634, 334), and the last step stops at 234
		// instead of going past it.
		Assert.Equal(new[] { "934", "634", "334", "234", "234" }, counted);
	}

	[Theory]
	[InlineData("CoinDisplay")]
	[InlineData("CoinAddLink")]
	public void CoinCounterOpensTheStoreButNotWhileSpinning(string name)
	{
		Start();
		Scene.Wait(1f);
		// After one second the spin is still going, so the tap leaves the panel on FREE_RUN; three
		// seconds later it opens the store.
		Scene.Tap(name);
		Assert.Equal(UIManager.PanelState.FREE_RUN, UIManager.CurrentPanelState);
		Scene.Wait(3f);
		Scene.Tap(name);
		Assert.Equal(UIManager.PanelState.COIN_STORE, UIManager.CurrentPanelState);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PlayAndBackStartTheRun(bool back)
	{
		Start();
		Scene.Wait(4f);
		GameManager.SaveData.SpendCoins(100);
		if (back)
			Scene.Command("back");
		else
			Scene.Tap("PlayButton");
		Assert.Equal(UIManager.PanelState.HUD_DEFAULT, UIManager.CurrentPanelState);
		// Play saves the 900 left after spending 100, whether started by the button or by back.
		Assert.Equal(900, PlayerPrefs.GetInt("Coins"));
		Assert.Equal("actionBonus", AudioManager.Instance.Playing(AudioManager.SourceType.USERINTERFACEINGAME));
		Assert.Equal(new[] { "Free_Run/Play///" }, events);
		Assert.Contains("nav HUD_DEFAULT", output.ToString());
	}

	[Fact]
	public void PlaySavesOnlyWhenCoinsWereSpentAndNamesTheMatch()
	{
		PersistentData.Opponent = new PB_User { userId = "u1" };
		Start();
		// Written after the build, so prefs and save data differ; Play leaves prefs at 5 because
		// no coins were spent.
		PlayerPrefs.SetInt("Coins", 5);
		Scene.Wait(4f);
		Scene.Tap("PlayButton");
		Assert.Equal(UIManager.PanelState.HUD_DEFAULT, UIManager.CurrentPanelState);
		Assert.Equal(5, PlayerPrefs.GetInt("Coins"));
		Assert.Equal(new[] { "MP_MatchStart/Play///" }, events);
	}

	[Fact]
	public void PlayIsRefusedWhenTheLevelIsAlreadyInGame()
	{
		Start();
		Scene.Wait(4f);
		// With the level already in GAME, Play is refused: the panel stays and no event is sent.
		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME);
		Scene.Tap("PlayButton");
		Assert.Equal(UIManager.PanelState.FREE_RUN, UIManager.CurrentPanelState);
		Assert.Empty(events);
	}

	[Fact]
	public void AdButtonAsksTheAdService()
	{
		Start();
		Scene.Wait(4f);
		TextWriter console = Console.Out;
		StringWriter said = new StringWriter();
		Console.SetOut(said);
		try
		{
			Scene.Tap("ADButton");
		}
		finally
		{
			// Restored in finally, as in the settings tests, so a throwing tap doesn't keep the
			// capture in place.
			Console.SetOut(console);
		}
		Assert.Contains("FreeRewardVideoAdHandler: no ad service here", said.ToString());
	}
}
