using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welderix.Util;

/// <summary>
/// The host's part: builds the scene as the game's scene file would, and carries out the
/// commands of the example (wait, tap, show, popup, back, nav, send), printing each navigation and
/// each popup as it happens. The tests build and drive the game through it too.
/// </summary>
public static class Scene
{
	static TextWriter output;
	static MessageRouter.Handler navPrinter;
	static bool popupShown;

	/// <summary>MessageRouter first, then the managers, the UI with its panels, the backend and
	/// the GameManager, which starts the game on the first frame.</summary>
	public static UIManager Build(TextWriter writer)
	{
		output = writer;
		popupShown = false;
		Host.Create<MessageRouter>("MessageRouter");
		Host.Create<AudioManager>("AudioManager");
		Host.Create<AchievementManager>("AchievementManager");
		Host.Create<LevelManager>("LevelManager");
		Host.Create<PlayerController>("PlayerController");

		// The scene stand-in gives each panel field of UIManager its panel, the arrow craft screen a
		// blank one. Each panel's object is named after its class: the pause menu finds the HUD by
		// the name "PanelHUD".
		UIManager ui = Host.Create<UIManager>("UIManager");
		foreach (Transform t in ui.transform)
			t.name = t.GetComponent<RGUIPanel>().GetType().Name;
		ui._pnlArrowCraft.name = "PanelArrowCraft";

		// The pause menu's three bonus icons, an array the scene fills.
		UISprite[] icons = new UISprite[3];
		for (int i = 0; i < icons.Length; i++)
		{
			GameObject icon = new GameObject("BonusIcon" + (i + 1));
			icon.transform.parent = ui._pnlPauseMenu.transform;
			icons[i] = icon.AddComponent<UISprite>();
		}
		ui._pnlPauseMenu.BonusIcons = icons;

		// The navbar's async features, an array the scene fills: the inbox.
		ui._pnlNavbar.HideInFreeMode = new GameObject[] { ui._pnlNavbar.InboxMenu.gameObject };

		// The fixed labels the scene gives some buttons.
		PanelSettings settings = ui._pnlSettings;
		settings.OptionEN.text = "English";
		settings.OptionFR.text = "Français";
		settings.OptionIT.text = "Italiano";
		settings.OptionDE.text = "Deutsch";
		settings.OptionES.text = "Español";
		settings.SNSFacebook.text = "Facebook";
		settings.SNSTwitter.text = "Twitter";
		settings.SNSYouTube.text = "YouTube";

		// Subscribed after UIManager, so it runs once the UI has moved.
		navPrinter = new MessageRouter.Handler();
		navPrinter.AddHandler<UIManager.NavRequest>(m => output.WriteLine("nav " + (m.State == UIManager.PanelState.BACK ? "BACK: " : "") + UIManager.CurrentPanelState));

		Backend.Start();
		Host.Create<GameManager>("GameManager");
		return ui;
	}

	/// <summary>Runs one command line; false on quit.</summary>
	public static bool Command(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		float seconds;
		int button;
		UIManager.PanelState state;
		switch (words[0])
		{
			case "quit":
				return false;
			case "wait":
				if (words.Length == 2 && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
				{
					Wait(seconds);
					return true;
				}
				break;
			case "tap":
				if (words.Length == 2)
				{
					Tap(words[1]);
					CheckPopup();
					return true;
				}
				break;
			case "show":
				foreach (string l in Show())
					output.WriteLine(l);
				return true;
			case "popup":
				if (words.Length == 2 && int.TryParse(words[1], out button))
				{
					if (UIManager.Instance.Popup == null)
						output.WriteLine("no popup");
					else
					{
						popupShown = false;
						UIManager.Instance.PressPopupButton(button - 1);
						CheckPopup();
					}
					return true;
				}
				break;
			case "back":
				Host.PressKey(KeyCode.Escape);
				Wait(Host.Step);
				return true;
			case "nav":
				if (words.Length == 2 && Enum.TryParse(words[1], out state))
				{
					MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), state));
					CheckPopup();
					return true;
				}
				break;
			case "send":
				if (words.Length == 3)
				{
					Backend.Send(words[1], words[2]);
					CheckPopup();
					return true;
				}
				break;
		}
		output.WriteLine("unknown command: " + line);
		return true;
	}

	/// <summary>Runs frames for the given game seconds.</summary>
	public static void Wait(float seconds)
	{
		int frames = Math.Max(1, (int)Math.Round(seconds / Host.Step));
		for (int i = 0; i < frames; i++)
		{
			Host.Frame();
			CheckPopup();
		}
	}

	/// <summary>Prints the popup on screen when it has just shown.</summary>
	static void CheckPopup()
	{
		PopupData popup = UIManager.Instance.Popup;
		if (popup == null || popupShown)
		{
			popupShown = popup != null;
			return;
		}
		popupShown = true;
		string text = "popup " + Text(popup.Title, popup.Localized) + ": " + Text(popup.Description, popup.Localized);
		for (int i = 0; i < popup.Buttons.Length; i++)
			text += "  [" + (i + 1) + "] " + Text(popup.Buttons[i].Label, popup.Buttons[i].Localized);
		output.WriteLine(text);
	}

	static string Text(string key, bool localized)
	{
		return localized ? UILoc.Localize(key) : key;
	}

	/// <summary>The panels on screen.</summary>
	public static List<RGUIPanel> OnScreen()
	{
		List<RGUIPanel> panels = new List<RGUIPanel>();
		foreach (Transform t in UIManager.Instance.transform)
		{
			RGUIPanel panel = t.GetComponent<RGUIPanel>();
			if (panel.OnScreen)
				panels.Add(panel);
		}
		return panels;
	}

	/// <summary>The state, then each on-screen panel with its visible labels ("text") and its buttons and other
	/// tappable objects ([NAME "text"]).</summary>
	public static List<string> Show()
	{
		List<string> lines = new List<string>();
		lines.Add("state " + UIManager.CurrentPanelState);
		foreach (RGUIPanel panel in OnScreen())
		{
			lines.Add(panel.name);
			foreach (Transform t in panel.transform)
				Describe(t.gameObject, lines);
		}
		return lines;
	}

	static void Describe(GameObject g, List<string> lines)
	{
		if (!g.activeInHierarchy)
			return;
		RGUIButton button = g.GetComponent<RGUIButton>();
		UILabel label = button != null ? button.Label : g.GetComponent<UILabel>();
		string text = label != null && label.gameObject.activeInHierarchy && label.alpha > 0 && !string.IsNullOrEmpty(label.text) ? "\"" + label.text + "\"" : null;
		UIEventListener listener = g.GetComponent<UIEventListener>();
		if (button != null || (listener != null && listener.onClick != null))
			lines.Add("  [" + g.name + (text != null ? " " + text : "") + (button != null && !button.isEnabled ? " disabled" : "") + "]");
		else if (text != null)
			lines.Add("  " + text);
		if (button != null)
			return;
		foreach (Transform t in g.transform)
			Describe(t.gameObject, lines);
	}

	/// <summary>A tap on the active object of that name on an on-screen panel (PANEL/NAME where
	/// two match): its UIEventListener's onClick runs, unless it is a disabled button.</summary>
	public static void Tap(string path)
	{
		string panelName = null, name = path;
		int slash = path.IndexOf('/');
		if (slash >= 0)
		{
			panelName = path.Substring(0, slash);
			name = path.Substring(slash + 1);
		}
		List<GameObject> found = new List<GameObject>();
		foreach (RGUIPanel panel in OnScreen())
			if (panelName == null || panel.name == panelName)
				Find(panel.transform, name, found);
		if (found.Count != 1)
		{
			output.WriteLine(found.Count == 0 ? "nothing named " + path + " on screen" : path + " matches " + found.Count + " objects: use PANEL/NAME");
			return;
		}
		GameObject g = found[0];
		RGUIButton button = g.GetComponent<RGUIButton>();
		UIEventListener listener = g.GetComponent<UIEventListener>();
		if (button != null && !button.isEnabled)
			output.WriteLine(path + " is disabled");
		else if (listener == null || listener.onClick == null)
			output.WriteLine(path + " does nothing");
		else
			listener.onClick(g);
	}

	static void Find(Transform parent, string name, List<GameObject> found)
	{
		foreach (Transform t in parent)
		{
			if (!t.gameObject.activeInHierarchy)
				continue;
			if (t.name == name)
				found.Add(t.gameObject);
			Find(t, name, found);
		}
	}
}
