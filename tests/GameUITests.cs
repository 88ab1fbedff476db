/*
 * Each test builds the example's scene with the network reachable, waits 4 s so the splash has
 * moved on, and then drives the UI by posting NavRequests through MessageRouter, by tapping, or by
 * calling UIManager's popup methods directly. The checks cover UIManager's static state, which
 * panels are on screen, the nav lines written to output, the popup queue, and PlayerSaveData's
 * coins and saving. Static events that get a subscription are unsubscribed in finally so the
 * handlers do not outlive the test.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welderix.Util;
using Xunit;

// Navigation and popups: NavRequests move the UI between states and back, relabelling,
// the server wait, loading a run; popups by priority with their buttons' actions; the save data
// the counters and the spin's price rest on.
public class GameUITests
{
	readonly StringWriter output = new StringWriter();
	readonly UIManager ui;

	public GameUITests()
	{
		Host.Reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		ui = Scene.Build(output);
		// Past the roughly 3.4 s the splash takes before it leaves.
		Scene.Wait(4f);
	}

	static void Nav(UIManager.PanelState state)
	{
		// An empty header is enough for the UI to act on the request.
		MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), state));
	}

	[Fact]
	public void NavRequestMovesTheUIAndBackReturns()
	{
		Nav(UIManager.PanelState.MAIN_MENU);
		Assert.True(ui._pnlNavbar.OnScreen);
		Scene.Tap("Settings");
		Nav(UIManager.PanelState.SETTINGS);	// the same state again is not one more step back
		Assert.Equal(UIManager.PanelState.SETTINGS, UIManager.CurrentPanelState);
		Assert.Equal(UIManager.UIState.FRONTEND, UIManager.State);
		Assert.True(ui._pnlSettings.OnScreen);

		Nav(UIManager.PanelState.FREE_RUN);
		Assert.Equal(UIManager.UIState.INGAME, UIManager.State);
		Assert.True(ui._pnlSpin.OnScreen);
		Assert.False(ui._pnlSettings.OnScreen);
		Assert.False(ui._pnlNavbar.OnScreen);

		// BACK returns to SETTINGS, the state before FREE_RUN, and brings its panel back while the
		// spin panel goes.
		Nav(UIManager.PanelState.BACK);
		Assert.Equal(UIManager.PanelState.SETTINGS, UIManager.CurrentPanelState);
		Assert.True(ui._pnlSettings.OnScreen);
		Assert.False(ui._pnlSpin.OnScreen);
		Scene.Tap("BackButton");
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
		Assert.False(ui._pnlSettings.OnScreen);
		// BACK lines name the state they resolved to.
		Assert.Contains("nav SETTINGS\nnav SETTINGS\nnav FREE_RUN\nnav BACK: SETTINGS\nnav BACK: MAIN_MENU\n", output.ToString().Replace("\r", ""));
	}

	[Fact]
	public void MenuLeavesOutTheCurrentStateAndAddsTheStoreByLayout()
	{
		Nav(UIManager.PanelState.MAIN_MENU);
		string menu = string.Join(" ", Scene.Show());
		// A trailing space after the name means the button carries a label; "[BackButton]" is
		// shown bare.
		Assert.Contains("[Settings ", menu);
		Assert.Contains("[CoinStore ", menu);
		Assert.DoesNotContain("[BackButton]", menu);

		Nav(UIManager.PanelState.SETTINGS);
		menu = string.Join(" ", Scene.Show());
		Assert.DoesNotContain("[Settings ", menu);
		Assert.Contains("[BackButton]", menu);

		Nav(UIManager.PanelState.COIN_STORE);
		menu = string.Join(" ", Scene.Show());
		Assert.DoesNotContain("[CoinStore ", menu);
		Assert.Contains("[Settings ", menu);
	}

	[Fact]
	public void ChosenLanguageRelabelsEveryPanel()
	{
		Nav(UIManager.PanelState.SETTINGS);
		// The tap saves the code and relabels every panel, including the splash and pause menu
		// that are not on screen.
		Scene.Tap("es_ES");
		Assert.Equal("es_ES", PlayerPrefs.GetString("Language"));
		Assert.Equal("Idioma", ui._pnlSettings.LanguageTab.text);
		Assert.Equal("Monedas gratis", ui._pnlNavbar.FreeCoins.text);
		Assert.Equal("© 2014 Example Studio. Todos los derechos reservados.", ui._pnlSplash.Label.text);
		Assert.Equal("Continuar", ui._pnlPauseMenu.ResumeButton.text);
		// The current language's option is disabled and the others stay enabled.
		Assert.False(ui._pnlSettings.OptionES.isEnabled);
		Assert.True(ui._pnlSettings.OptionEN.isEnabled);
	}

	[Fact]
	public void ServerWaitShowsOnItsState()
	{
		Nav(UIManager.PanelState.MAIN_MENU);
		Nav(UIManager.PanelState.WAITING_FOR_SERVER);
		Assert.True(ui._pnlWaitingForServer.OnScreen);
		// The waiting panel hides the navbar, and BACK from it returns to MAIN_MENU.
		Assert.False(ui._pnlNavbar.OnScreen);
		Nav(UIManager.PanelState.BACK);
		Assert.False(ui._pnlWaitingForServer.OnScreen);
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
	}

	[Fact]
	public void FreeRunLoadsThenReportsReady()
	{
		List<bool> loading = new List<bool>();
		UIManager.OnLoading += loading.Add;
		try
		{
			Nav(UIManager.PanelState.FREE_RUN);
			// True is raised on the navigation itself, and false after about one frame.
			Assert.Equal(new[] { true }, loading);
			Scene.Wait(0.02f);
			Assert.Equal(new[] { true, false }, loading);
		}
		finally
		{
			UIManager.OnLoading -= loading.Add;
		}
	}

	[Fact]
	public void RequestedPopupShowsAndItsButtonClosesIt()
	{
		Nav(UIManager.PanelState.MAIN_MENU);
		// The network is unreachable only for the tap, so the popup comes from that tap.
		Application.internetReachability = NetworkReachability.NotReachable;
		Scene.Command("tap FreeCoins");
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.Same(PopupData.NO_INTERNET, ui.Popup);
		Assert.Contains("popup No Connection: Check your internet connection and try again.  [1] OK", output.ToString());
		// The console numbers buttons from 1; PressPopupButton numbers them from 0.
		Scene.Command("popup 1");
		Assert.Null(ui.Popup);
	}

	[Fact]
	public void PopupsShowOneAtATimeByPriority()
	{
		int pressed = 0;
		ui.RequestPopup(PopupData.INSUFFICIENT_COINS, () => pressed++, null, null);
		ui.RequestPopup(PopupData.INSUFFICIENT_COINS);
		ui.RequestPopup(PopupData.SERVER_ERROR);
		Assert.Same(PopupData.INSUFFICIENT_COINS, ui.Popup);

		// Trace: the first popup's action runs once; SERVER_ERROR, queued after the duplicate,
		// shows next, so priority beats order; the duplicate has no action, so pressed stays 1.
		ui.PressPopupButton(0);
		Assert.Equal(1, pressed);
		Assert.Same(PopupData.SERVER_ERROR, ui.Popup);
		ui.PressPopupButton(0);
		Assert.Same(PopupData.INSUFFICIENT_COINS, ui.Popup);
		ui.PressPopupButton(0);
		Assert.Equal(1, pressed);
		Assert.Null(ui.Popup);
	}

	[Fact]
	public void SpendingIsRefusedWhenShortAndSaved()
	{
		PlayerSaveData data = GameManager.SaveData;
		int updates = 0;
		System.Action counted = () => updates++;
		PlayerSaveData.CoinsUpdatedEvent += counted;
		try
		{
			int coins = data.GetCoins();
			// A spend over the balance returns false and changes nothing, not even the event
			// count.
			Assert.False(data.SpendCoins(coins + 1));
			Assert.Equal(coins, data.GetCoins());
			Assert.Equal(0, updates);
			// Spending exactly the balance succeeds, empties it and raises the event once.
			Assert.True(data.SpendCoins(coins));
			Assert.Equal(0, data.GetCoins());
			Assert.Equal(1, updates);
		}
		finally
		{
			PlayerSaveData.CoinsUpdatedEvent -= counted;
		}
		data.TutorialSpinMiniGame = false;
		// Written and read back, so coins, the tutorial flag and the Rue arrow count all survive a
		// load.
		data.Save(true);
		PlayerSaveData loaded = PlayerSaveData.Load();
		Assert.Equal(0, loaded.GetCoins());
		Assert.False(loaded.TutorialSpinMiniGame);
		Assert.Equal(data.GetArrowCount(TargetManager.ArrowType.Rue), loaded.GetArrowCount(TargetManager.ArrowType.Rue));
	}
}
