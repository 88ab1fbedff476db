using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Welderix.Util;

/// <summary>
/// Owns the panels. It moves the UI between states on the NavRequest messages the panels send,
/// keeps the states before for BACK, shows one popup at a time and plays the UI sounds.
/// </summary>
public class UIManager : MonoBehaviour
{
	public enum PanelState
	{
		SPLASH,
		SELECT_GENDER,
		MAIN_MENU,
		SETTINGS,
		COIN_STORE,
		ARROW_CRAFT,
		ATTRB_CRAFT,
		REDEEM_CODE,
		CREATE_MATCH,
		FREE_RUN,
		HUD_DEFAULT,
		PAUSE,
		WAITING_FOR_SERVER,
		BACK
	}

	/// <summary>
	/// FRONTEND in the menus, INGAME from the spin before a run to its end.
	/// </summary>
	public enum UIState
	{
		FRONTEND,
		INGAME
	}

	public enum Audio
	{
		MENU,
		CONFIRM,
		ERROR,
		CRAFT
	}

	public class NavRequest : Message
	{
		public readonly PanelState State;

		public NavRequest(Message.Header header, PanelState state) : base(header)
		{
			State = state;
		}
	}

	/// <summary>
	/// A requested popup with the actions given for its buttons.
	/// </summary>
	private class PopupRequest
	{
		public PopupData Data;
		public Action[] Actions;
	}

	/// <summary>
	/// The UI's virtual screen: 720 wide, centred on 0.
	/// </summary>
	private static readonly Vector2 RELATIVE_SIZE = new Vector2(720f, 1280f);

	public static UIManager Instance { get; private set; }
	public static UIState State { get; private set; }
	public static PanelState CurrentPanelState { get; private set; }

	public static Vector2 RelativeSize
	{
		get { return RELATIVE_SIZE; }
	}

	/// <summary>
	/// Edges of the virtual screen: left, top, right, bottom.
	/// </summary>
	public static Vector4 RelativeBounds
	{
		get { return new Vector4(-RELATIVE_SIZE.x * 0.5f, RELATIVE_SIZE.y * 0.5f, RELATIVE_SIZE.x * 0.5f, -RELATIVE_SIZE.y * 0.5f); }
	}

	/// <summary>
	/// Raised with true when a run's level starts loading and with false once it is ready.
	/// </summary>
	public static event Action<bool> OnLoading;

	public PanelSplash _pnlSplash;
	public PanelNavbar _pnlNavbar;
	public PanelSettings _pnlSettings;
	public PanelSpin _pnlSpin;
	public PanelHUD _pnlHUD;
	public PanelPauseMenu _pnlPauseMenu;
	public PanelWaitingForServer _pnlWaitingForServer;
	/// <summary>
	/// The arrow craft screen; while null, the navbar's store and craft links do nothing.
	/// </summary>
	public RGUIPanel _pnlArrowCraft;

	public bool AtlasInitialized { get; private set; }

	/// <summary>
	/// The arrow the arrow craft screen opens on.
	/// </summary>
	public TargetManager.ArrowType ArrowFocus { get; private set; }

	private MessageRouter.Handler _handler = new MessageRouter.Handler();
	private Stack<PanelState> _history = new Stack<PanelState>();
	private bool _navigated;

	private List<PopupRequest> _popups = new List<PopupRequest>();
	private PopupRequest _popup;

	/// <summary>
	/// The popup on screen, or null.
	/// </summary>
	public PopupData Popup
	{
		get { return _popup != null ? _popup.Data : null; }
	}

	void Awake()
	{
		Instance = this;
		State = UIState.FRONTEND;
		CurrentPanelState = PanelState.SPLASH;

		_handler.AddHandler<NavRequest>(OnNavRequest);
	}

	void Start()
	{
		AtlasInitialized = true;
	}

	/// <summary>
	/// The device's back key goes to the panel on screen: the spin's Play once the reels stop,
	/// the pause menu's resume.
	/// </summary>
	void Update()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
			return;
		if (CurrentPanelState == PanelState.FREE_RUN && !_pnlSpin.isSpinning())
			_pnlSpin.triggerAndroidBackButton();
		else if (CurrentPanelState == PanelState.PAUSE)
			_pnlPauseMenu.triggerAndroidBackButton();
	}

	void OnDestroy()
	{
		if (MessageRouter.Instance != null)
			_handler.RemoveAll();
	}

	public static void PlayAudio(Audio audio)
	{
		if (AudioManager.Instance != null)
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "ui_" + audio.ToString().ToLower(), false, 1f);
	}

	public void Localize()
	{
		foreach (RGUIPanel panel in panels())
			if (panel != null)
				panel.Localize();
		_pnlNavbar.NavMenu.Localize();
	}

	public void navRequest(PanelState state, TargetManager.ArrowType arrow)
	{
		ArrowFocus = arrow;
		MessageRouter.Instance.SendMessage(new NavRequest(new Message.Header(), state));
	}

	public void changeArrowFocus(TargetManager.ArrowType arrow)
	{
		ArrowFocus = arrow;
	}

	private void OnNavRequest(NavRequest request)
	{
		PanelState state = request.State;
		if (state == PanelState.BACK)
		{
			if (_history.Count == 0)
				return;
			state = _history.Pop();
		}
		else if (_navigated && state != CurrentPanelState)
		{
			_history.Push(CurrentPanelState);
		}
		_navigated = true;

		RGUIPanel current = panelOf(CurrentPanelState);
		if (current != null && current.OnScreen)
			current.Outro(false);

		CurrentPanelState = state;
		State = (state == PanelState.FREE_RUN || state == PanelState.HUD_DEFAULT || state == PanelState.PAUSE) ? UIState.INGAME : UIState.FRONTEND;

		RGUIPanel next = panelOf(state);
		if (next != null)
			next.Intro(false);

		if (UILayout.Lookup[state].HasAttribute(UILayout.Template.Navbar))
			_pnlNavbar.Intro(false);
		else if (_pnlNavbar.OnScreen)
			_pnlNavbar.Outro(false);

		if (state == PanelState.FREE_RUN)
			StartCoroutine(loadLevel());
	}

	/// <summary>
	/// There is no level to load here: it is ready on the next frame.
	/// </summary>
	private IEnumerator loadLevel()
	{
		if (OnLoading != null)
			OnLoading(true);
		yield return null;
		if (OnLoading != null)
			OnLoading(false);
	}

	private RGUIPanel panelOf(PanelState state)
	{
		switch (state)
		{
			case PanelState.SPLASH: return _pnlSplash;
			case PanelState.SETTINGS: return _pnlSettings;
			case PanelState.ARROW_CRAFT: return _pnlArrowCraft;
			case PanelState.FREE_RUN: return _pnlSpin;
			case PanelState.HUD_DEFAULT: return _pnlHUD;
			case PanelState.PAUSE: return _pnlPauseMenu;
			case PanelState.WAITING_FOR_SERVER: return _pnlWaitingForServer;
		}
		return null;
	}

	private RGUIPanel[] panels()
	{
		return new RGUIPanel[] { _pnlSplash, _pnlNavbar, _pnlSettings, _pnlSpin, _pnlHUD, _pnlPauseMenu, _pnlWaitingForServer, _pnlArrowCraft };
	}

	public void RequestPopup(PopupData popup)
	{
		RequestPopup(popup, null, null, null);
	}

	/// <summary>
	/// The actions go to the popup's buttons in order; a null action leaves that button's own.
	/// </summary>
	public void RequestPopup(PopupData popup, Action first, Action second, Action third)
	{
		PopupRequest request = new PopupRequest();
		request.Data = popup;
		request.Actions = new Action[] { first, second, third };
		_popups.Add(request);

		if (_popup == null)
			showNextPopup();
	}

	/// <summary>
	/// Presses button index (from 0) of the popup on screen: it closes, the button's action runs
	/// and the next popup shows.
	/// </summary>
	public void PressPopupButton(int index)
	{
		if (_popup == null || index < 0 || index >= _popup.Data.Buttons.Length)
			return;

		PopupRequest pressed = _popup;
		_popup = null;

		Action action = index < pressed.Actions.Length && pressed.Actions[index] != null ? pressed.Actions[index] : pressed.Data.Buttons[index].Action;
		if (action != null)
			action();

		if (_popup == null)
			showNextPopup();
	}

	/// <summary>
	/// The first of the highest priority goes next.
	/// </summary>
	private void showNextPopup()
	{
		PopupRequest next = null;
		foreach (PopupRequest request in _popups)
			if (next == null || request.Data.PopupPriority > next.Data.PopupPriority)
				next = request;

		if (next != null)
		{
			_popups.Remove(next);
			_popup = next;
		}
	}
}
