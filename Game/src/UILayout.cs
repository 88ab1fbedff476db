using System;
using System.Collections.Generic;

/// <summary>
/// What the navbar shows on each panel state: the bar with its menu, the back button, the coin
/// store option.
/// </summary>
public class UILayout
{
	[Flags]
	public enum Template
	{
		None = 0,
		Navbar = 1 << 0,
		BackButton = 1 << 1,
		CoinStoreLink = 1 << 2
	}

	private readonly Template _attributes;

	public UILayout(Template attributes)
	{
		_attributes = attributes;
	}

	public bool HasAttribute(Template attribute)
	{
		return (_attributes & attribute) == attribute;
	}

	/// <summary>
	/// Every state has a layout; the splash, the gender choice, the run and the server wait have
	/// no navbar.
	/// </summary>
	public static readonly Dictionary<UIManager.PanelState, UILayout> Lookup = new Dictionary<UIManager.PanelState, UILayout>
	{
		{ UIManager.PanelState.SPLASH,				new UILayout(Template.None) },
		{ UIManager.PanelState.SELECT_GENDER,		new UILayout(Template.None) },
		{ UIManager.PanelState.MAIN_MENU,			new UILayout(Template.Navbar | Template.CoinStoreLink) },
		{ UIManager.PanelState.SETTINGS,			new UILayout(Template.Navbar | Template.BackButton | Template.CoinStoreLink) },
		{ UIManager.PanelState.COIN_STORE,			new UILayout(Template.Navbar | Template.BackButton) },
		{ UIManager.PanelState.ARROW_CRAFT,			new UILayout(Template.Navbar | Template.BackButton | Template.CoinStoreLink) },
		{ UIManager.PanelState.ATTRB_CRAFT,			new UILayout(Template.Navbar | Template.BackButton | Template.CoinStoreLink) },
		{ UIManager.PanelState.REDEEM_CODE,			new UILayout(Template.Navbar | Template.BackButton | Template.CoinStoreLink) },
		{ UIManager.PanelState.CREATE_MATCH,		new UILayout(Template.Navbar | Template.BackButton | Template.CoinStoreLink) },
		{ UIManager.PanelState.FREE_RUN,			new UILayout(Template.None) },
		{ UIManager.PanelState.HUD_DEFAULT,			new UILayout(Template.None) },
		{ UIManager.PanelState.PAUSE,				new UILayout(Template.None) },
		{ UIManager.PanelState.WAITING_FOR_SERVER,	new UILayout(Template.None) },
		{ UIManager.PanelState.BACK,				new UILayout(Template.None) }
	};
}
