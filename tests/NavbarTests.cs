/*
 * Covers the navbar in the example's scene. Start writes the saved values to PlayerPrefs, builds
 * the scene, waits past the splash, goes to MAIN_MENU and only then adds the handlers, so events
 * holds only what happens after the main menu is up. Scene.Command runs the console's text
 * commands ("tap X", "nav STATE"); Shown renders the scene's lines, and Menu lists the names of
 * the nav menu's children, or nothing when the menu is inactive. The checks cover counter text,
 * colour and widths, the coin tally frame by frame, menu contents, the back button, the links,
 * free coins and hidden controls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welderix.Util;
using Xunit;

// The navbar: its counters, the coin tally, the menu, the back button, the store and
// craft links, free coins, the async controls hidden at start.
public class NavbarTests
{
	readonly StringWriter output = new StringWriter();
	// The analytics actions and the navigations (state and arrow focus once the UI has moved), in order.
	readonly List<string> events = new List<string>();
	readonly MessageRouter.Handler handler = new MessageRouter.Handler();
	UIManager ui;
	PanelNavbar bar;

	public NavbarTests()
	{
		Host.Reset();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	// As the example: the saved coins and arrows (Rue, Primrose, Katniss) if given, the splash, then the main menu.
	void Start(params int[] saved)
	{
		// Values are matched to keys in order; with fewer values, the remaining keys are left
		// unset.
		string[] keys = { "Coins", "RueArrows", "PrimroseArrows", "KatnissArrows" };
		for (int i = 0; i < saved.Length; i++)
			PlayerPrefs.SetInt(keys[i], saved[i]);
		ui = Scene.Build(output);
		bar = ui._pnlNavbar;
		Scene.Wait(4f);
		Scene.Command("nav MAIN_MENU");
		handler.AddHandler<AnalyticEventMessage>(m => events.Add(m.Event.Category + "/" + m.Event.Action));
		handler.AddHandler<UIManager.NavRequest>(m => events.Add(m.State + " " + ui.ArrowFocus));
	}

	string Shown()
	{
		return string.Join("\n", Scene.Show());
	}

	string Menu()
	{
		List<string> names = new List<string>();
		if (bar.NavMenu.gameObject.activeSelf)
			foreach (Transform t in bar.NavMenu.transform)
				names.Add(t.name);
		// An inactive menu gives an empty string, not its children's names.
		return string.Join(" ", names);
	}

	static string Rgb(RGUIButton counter)
	{
		Color c = counter.Label.color;
		// Channels run from 0 to 1 and are scaled to 0 to 255 and rounded; a green near 0.294
		// reads as 75.
		return Math.Round(c.r * 255) + "," + Math.Round(c.g * 255) + "," + Math.Round(c.b * 255);
	}

	[Fact]
	public void CountersShowTheSavedValuesOnEachNavigation()
	{
		Start(12345, 10, 5, 0);
		Assert.Contains("[CoinDisplay \"12,345\"]\n  [CoinStoreLink]\n  [FreeCoins \"Free Coins\"]\n  [RueArrowDisplay \"10\"]\n  [RueArrowDisplayLink]\n  [PrimroseArrowDisplay \"5\"]\n  [PrimroseArrowDisplayLink]\n  [KatnissArrowDisplay \"0\"]", Shown());
		float link = bar.CoinStoreLink.width;
		// The store link is always the coin label's width plus 72.
		Assert.Equal(bar.CoinDisplay.width + 72f, link);

		// The spend starts a tally; the navigation shows the saved value at once, the link follows the shorter label.
		GameManager.SaveData.SpendCoins(12000);
		Scene.Command("tap Settings");
		Assert.Equal("345", bar.CoinDisplay.text);
		// After the spend the label is three digits, so the link shrinks with it.
		Assert.Equal(bar.CoinDisplay.width + 72f, bar.CoinStoreLink.width);
		Assert.True(bar.CoinStoreLink.width < link);
		Scene.Wait(0.1f);
		// A tenth of a second later the label still reads 345, so the tally does not resume from
		// the old value.
		Assert.Equal("345", bar.CoinDisplay.text);
	}

	[Theory]
	[InlineData(0, "0", "255,0,0")]
	[InlineData(1, "1", "255,75,0")]
	[InlineData(9, "9", "255,75,0")]
	[InlineData(10, "10", "255,255,255")]
	[InlineData(-1, "-1", "255,255,255")]
	[InlineData(9999, "9,999", "255,255,255")]
	[InlineData(10000, "9,999+", "255,255,255")]
	public void ArrowCountsAreColouredAndCapped(int count, string text, string rgb)
	{
		Start(1000, count, count, count);
		foreach (RGUIButton counter in new[] { bar.RueArrowDisplay, bar.PrimroseArrowDisplay, bar.KatnissArrowDisplay })
		{
			Assert.Equal(text, counter.text);
			Assert.Equal(rgb, Rgb(counter));
		}
	}

	// The first step comes with the spend, then one a frame: 5% of the gap, floored, at least 1, stopping on the value.
	[Theory]
	[InlineData(350, 17)]
	[InlineData(10, 1)]
	public void SpentCoinsTallyDownFrameByFrame(int spend, int step)
	{
		// Only the coins are saved, so the arrow keys stay unset.
		Start(1000);
		Assert.True(GameManager.SaveData.SpendCoins(spend));
		for (int frame = 0; frame < 25; frame++)
		{
			// Trace: a 350 spend steps 17 a frame, 983, 966 and so on down to 660, then stops at
			// 650; a 10 spend rounds 0.5 down to 0, is raised to 1, and stops at 990.
			Assert.Equal(string.Format("{0:n0}", Math.Max(1000 - step * (frame + 1), 1000 - spend)), bar.CoinDisplay.text);
			Scene.Wait(0.02f);
		}
	}

	[Fact]
	public void MenuHoldsTheOtherOptionsAndNavigates()
	{
		Start();
		// Settings leaves the menu while SETTINGS is the current state.
		Assert.Equal("ArrowCraft AttributeCraft Settings RedeemCode CoinStore", Menu());
		Assert.Contains("[Settings \"Settings\"]", Shown());
		Scene.Command("tap Settings");
		Assert.Equal(UIManager.PanelState.SETTINGS, UIManager.CurrentPanelState);
		Assert.Equal("ArrowCraft AttributeCraft RedeemCode CoinStore", Menu());

		// In the run the navbar, its menu and inbox are off screen.
		Scene.Command("nav FREE_RUN");
		Assert.False(bar.OnScreen);
		Assert.DoesNotContain("ArrowCraft", Shown());
	}

	[Theory]
	[InlineData(UIManager.PanelState.COIN_STORE, "ArrowCraft AttributeCraft Settings RedeemCode")]
	[InlineData(UIManager.PanelState.ARROW_CRAFT, "AttributeCraft Settings RedeemCode CoinStore")]
	[InlineData(UIManager.PanelState.REDEEM_CODE, "ArrowCraft AttributeCraft Settings CoinStore")]
	[InlineData(UIManager.PanelState.CREATE_MATCH, "ArrowCraft AttributeCraft Settings RedeemCode CoinStore")]
	public void MenuLeavesOutTheCurrentOptionAndAddsTheStoreByLayout(UIManager.PanelState state, string menu)
	{
		Start();
		Scene.Command("nav " + state);
		Assert.Equal(menu, Menu());
	}

	[Fact]
	public void BackButtonShowsByLayoutAndGoesBack()
	{
		Start();
		Assert.DoesNotContain("[BackButton]", Shown());
		Assert.Equal(1f, bar.Nameplate.alpha);
		Scene.Command("tap Settings");
		Assert.Contains("[BackButton]", Shown());
		// The nameplate is hidden while the back button shows and returns once it is gone.
		Assert.Equal(0f, bar.Nameplate.alpha);

		Scene.Command("tap BackButton");
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
		Assert.EndsWith("nav BACK: MAIN_MENU\n", output.ToString().Replace("\r", ""));
		Assert.False(bar.BackButton.gameObject.activeSelf);
		Assert.Equal(1f, bar.Nameplate.alpha);
	}

	[Fact]
	public void LinksGoToTheStoreAndToArrowCraftWithTheFocus()
	{
		Start();
		Scene.Command("tap CoinStoreLink");
		Scene.Command("tap BackButton");
		Scene.Command("tap PrimroseArrowDisplayLink");
		Scene.Command("tap RueArrowDisplayLink");
		Scene.Command("tap KatnissArrowDisplayLink");
		// The Katniss link sets the focus even though the screen was already ARROW_CRAFT.
		Assert.Equal(TargetManager.ArrowType.Katniss, ui.ArrowFocus);
		Scene.Command("nav MAIN_MENU");
		Scene.Command("tap RueArrowDisplayLink");
		Assert.Equal(UIManager.PanelState.ARROW_CRAFT, UIManager.CurrentPanelState);
		// Every link press logs Main_Menu/Store after any navigation it causes; CoinStoreLink
		// leaves the focus at Rue.
		Assert.Equal(new[] {
			"COIN_STORE Rue", "Main_Menu/Store", "BACK Rue",
			"ARROW_CRAFT Primrose", "Main_Menu/Store",
			"Main_Menu/Store",					// Rue on ARROW_CRAFT: the focus only
			"ARROW_CRAFT Rue", "Main_Menu/Store",	// Katniss: the nav, then the focus
			"MAIN_MENU Katniss", "ARROW_CRAFT Rue", "Main_Menu/Store" }, events);
	}

	[Fact]
	public void LinksDoNothingWithoutTheArrowCraftScreen()
	{
		Start();
		// With no arrow craft panel, none of the four links navigates or logs anything, the store
		// link included.
		ui._pnlArrowCraft = null;
		foreach (string link in new[] { "CoinStoreLink", "RueArrowDisplayLink", "PrimroseArrowDisplayLink", "KatnissArrowDisplayLink" })
			Scene.Command("tap " + link);
		Assert.Empty(events);
		Assert.Equal(UIManager.PanelState.MAIN_MENU, UIManager.CurrentPanelState);
	}

	[Fact]
	public void FreeCoinsFollowsTheLanguageAndAsksTheAdServiceOrShowsNoInternet()
	{
		Start();
		Scene.Command("tap Settings");
		// This tap records no event; only the later free coin taps do.
		Scene.Command("tap fr_FR");
		Assert.Contains("[FreeCoins \"Pièces gratuites\"]", Shown());

		TextWriter console = Console.Out;
		StringWriter ads = new StringWriter();
		Console.SetOut(ads);
		try
		{
			Scene.Command("tap FreeCoins");
			// With the network reachable the tap goes to the ad handler, which writes its message
			// here, and no popup shows.
			Assert.Contains("FreeRewardVideoAdHandler: no ad service here", ads.ToString());
			Assert.Null(ui.Popup);

			Application.internetReachability = NetworkReachability.NotReachable;
			ads.GetStringBuilder().Clear();
			Scene.Command("tap FreeCoins");
			// Unreachable, the ad handler is not reached at all; the NO_INTERNET popup shows
			// instead.
			Assert.Equal("", ads.ToString());
			Assert.Same(PopupData.NO_INTERNET, ui.Popup);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Equal(new[] { "SETTINGS Rue", "Main_Menu/FreeCoins", "Main_Menu/FreeCoins" }, events);
	}

	// The example's scene lists the inbox; a scene listing nothing leaves it active.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ListedAsyncControlsAreDeactivatedAtStart(bool listed)
	{
		// Built without Start: nothing is saved, no handler is added and no time has passed yet.
		ui = Scene.Build(output);
		GameObject inbox = ui._pnlNavbar.InboxMenu.gameObject;
		Assert.Equal(new[] { inbox }, ui._pnlNavbar.HideInFreeMode);
		if (!listed)
			ui._pnlNavbar.HideInFreeMode = null;
		Assert.True(inbox.activeSelf);
		Scene.Wait(0.02f);
		// After one frame a listed inbox has been deactivated; with the list cleared it stays
		// active.
		Assert.Equal(!listed, inbox.activeSelf);
	}
}
