/*
 * Keeps the navigation bar in step with the current UI panel and with the player's coin and arrow
 * totals. OnAwake subscribes to save-data change events. Each Intro caches the UI state, panel
 * state and layout, which the menu and back-button logic then read. Each of the four counters
 * keeps a real value from save data and a displayed value. A named coroutine moves the displayed
 * value toward the real one by one step per frame and calls a set method that redraws the label.
 * Click handlers on the back button, coin link and arrow links play a sound, route a navigation
 * request and log an analytics event.
 */
using UnityEngine;
using System.Collections;
using Welderix.Util;

public class PanelNavbar : RGUIPanel
{
    /// <summary>
    /// Horizontal offsets for the counters: COIN_OFFSET_X is extra width added to the coin link
    /// beyond the coin text, and the other three are the fixed left positions applied to each arrow
    /// counter.
    /// </summary>
    private const float COIN_OFFSET_X = 72.0f;
    private const float RUE_OFFSET_X = 0.0f;
    private const float PRIMROSE_OFFSET_X = 206.0f;
    private const float KATNISS_OFFSET_X = 412.0f;

    public PopupList NavMenu;
    public InboxList InboxMenu;

    public RGUIButton BackButton;

    public RGUIButton CoinDisplay;
    public RGUIButton CoinStoreLink;

    public RGUIButton FreeCoins;

    public UISprite Nameplate;
    public UISprite Backboard;
    public UISprite Baseboard;
    public UISprite Pinstripe;

    public RGUIButton RueArrowDisplay;
    public RGUIButton RueArrowDisplayLink;

    public RGUIButton PrimroseArrowDisplay;
    public RGUIButton PrimroseArrowDisplayLink;

    public RGUIButton KatnissArrowDisplay;
    public RGUIButton KatnissArrowDisplayLink;

    // point to all async features in the frontend UI
    public GameObject[] HideInFreeMode;

    /// <summary>
    /// Cached by Intro and read by UpdateMenuOptions, updateNavMenu, UpdateBackButton and
    /// OnClickRueArrows, so those only see meaningful values after the first Intro.
    /// </summary>
    private UIManager.UIState _uistate;
    private UIManager.PanelState _state;
    private UILayout _layout;
    private Vector2 _screen;

    /// <summary>
    /// Each counter has a step (units moved per frame while animating), a displayed value shown in
    /// the label and the real value read from save data; the step is recomputed on every animated
    /// update.
    /// </summary>
    private int _coinStep = 1;
    private int _dispCoins;
    private int _realCoins;

    private int _rueStep = 1;
    private int _dispRue;
    private int _realRue;

    private int _primroseStep = 1;
    private int _dispPrimrose;
    private int _realPrimrose;

    private int _katnissStep = 1;
    private int _dispKatniss;
    private int _realKatniss;

    protected override void OnAwake()
    {
        base.OnAwake();

        // The handlers are attached to static save-data events, so OnDestroy must remove them or
        // the events would keep calling into a destroyed panel.
        PlayerSaveData.CoinsUpdatedEvent += UpdateCoinDisplay;
        PlayerSaveData.RueArrowsUpdatedEvent += UpdateRueArrowDisplay;
        PlayerSaveData.PrimroseArrowsUpdatedEvent += UpdatePrimroseArrowDisplay;
        PlayerSaveData.KatnissArrowsUpdatedEvent += UpdateKatnissArrowDisplay;
    }

    protected override void OnStart()
    {
        base.OnStart();

        FitToScreen();

        UIEventListener.Get(BackButton.gameObject).onClick = OnClickBack;

        UIEventListener.Get(CoinStoreLink.gameObject).onClick = OnClickCoins;
        UIEventListener.Get(RueArrowDisplayLink.gameObject).onClick = OnClickRueArrows;
        UIEventListener.Get(PrimroseArrowDisplayLink.gameObject).onClick = OnClickPrimroseArrows;
        UIEventListener.Get(KatnissArrowDisplayLink.gameObject).onClick = OnClickKatnissArrows;

        // HideAsyncControls runs on every start, so the objects listed in HideInFreeMode are
        // deactivated whatever the mode.
        HideAsyncControls();

        // Draws the three arrow counters with their initial displayed value of zero, so each
        // starts red until Intro loads the real counts.
        setRue();
        setPrimrose();
        setKatniss();
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        PlayerSaveData.CoinsUpdatedEvent -= UpdateCoinDisplay;
        PlayerSaveData.RueArrowsUpdatedEvent -= UpdateRueArrowDisplay;
        PlayerSaveData.PrimroseArrowsUpdatedEvent -= UpdatePrimroseArrowDisplay;
        PlayerSaveData.KatnissArrowsUpdatedEvent -= UpdateKatnissArrowDisplay;
    }

    public override void Intro(bool instant)
    {
        // State must be cached before the update calls below, which all read _uistate, _state or
        // _layout.
        _uistate = UIManager.State;
        _state = UIManager.CurrentPanelState;
        _layout = UILayout.Lookup[_state];

        UpdateMenuOptions();
        UpdateBackButton();

        // Instant updates snap each displayed value to save data on entry rather than animating
        // from stale values.
        UpdateCoinDisplay(true);
        UpdateRueArrowDisplay(true);
        UpdatePrimroseArrowDisplay(true);
        UpdateKatnissArrowDisplay(true);

        drawFreeCoins();

        base.Intro(instant);
    }

    public override void Localize()
    {
        // Refreshes the localized free-coins label when the language changes.
        drawFreeCoins();
    }

    public void UpdateMenuOptions()
    {
        // Outside the frontend both menus are hidden; inside it they are only touched when this
        // panel's layout has the navbar template, otherwise they keep their current visibility.
        if (_uistate != UIManager.UIState.FRONTEND)
        {
            InboxMenu.Hide();
            NavMenu.Hide();
        }
        else if (_layout.HasAttribute(UILayout.Template.Navbar))
        {
            // Hiding both first ensures the inbox list is closed whenever the nav menu is shown
            // and repopulated for the new panel.
            InboxMenu.Hide();
            NavMenu.Hide();
            NavMenu.Show();

            updateNavMenu();
        }
    }

    private void updateNavMenu()
    {
        int mask = 0;
        // Starts from the options offered on every panel, then removes entries for the current
        // panel and adds the coin store when the layout links to it.
        mask = (int)PopupList.Option.ARROW_CRAFT | (int)PopupList.Option.ATTRB_CRAFT | (int)PopupList.Option.SETTINGS | (int)PopupList.Option.REDEEM_CODE;

        int i = 0;
        int N = PopupList.Option.Index.Length;
        PopupList.Option option;
        for (; i < N; ++i)
        {
            option = PopupList.Option.Index[i];

            // An option is dropped when its State equals the current panel, so the menu does not
            // offer a jump to the panel already on screen.
            if (_state == option.State)
                mask &= ~(int)option;
        }

        // On the main menu the create-match and free-run bits are cleared as well.
        if (_state == UIManager.PanelState.MAIN_MENU)
        {
            mask &= ~(int)PopupList.Option.CREATE_MATCH;
            mask &= ~(int)PopupList.Option.FREE_RUN;
        }

        if (_layout.HasAttribute(UILayout.Template.CoinStoreLink))
        {
            mask |= (int)PopupList.Option.COIN_STORE;
        }

        NavMenu.Populate(mask);
    }

    public void UpdateBackButton()
    {
        // The back button and nameplate share space: with a back button the nameplate is made
        // fully transparent, otherwise it is fully visible.
        if (_layout.HasAttribute(UILayout.Template.BackButton))
        {
            BackButton.Show();
            Nameplate.alpha = 0;
        }
        else
        {
            BackButton.Hide();
            Nameplate.alpha = 1.0f;
        }
    }

    /// <summary>
    /// The parameterless overloads animate the change instead of snapping to it.
    /// </summary>
    public void UpdateCoinDisplay()
    {
        UpdateCoinDisplay(false);
    }

    public void UpdateCoinDisplay(bool instant)
    {
        // StopCoroutine with a string only stops coroutines started with the same string, which is
        // why StartCoroutine below also uses the name; stopping first means a new change restarts
        // from the current displayed value instead of running two loops at once.
        StopCoroutine("incrCoins");

        _realCoins = GameManager.SaveData.GetCoins();

        if (instant)
        {
            _dispCoins = _realCoins;
            setCoins();
        }
        else
        {
            // The step is 5% of the gap, at least 1: a gap of 250 coins gives 12.5, truncated to
            // 12, finishing in 21 frames; a gap of 10 gives 0.5, truncated to 0 and raised to 1,
            // taking 10 frames.
            float diff = Mathf.Abs(_realCoins - _dispCoins);
            _coinStep = Mathf.Max(1, (int)(diff * 0.05f));

            StartCoroutine("incrCoins");
        }
    }

    public void UpdateRueArrowDisplay()
    {
        UpdateRueArrowDisplay(false);
    }

    public void UpdateRueArrowDisplay(bool instant)
    {
        // Same stop, fetch and step rule as the coin display, applied to the Rue arrow count.
        StopCoroutine("incrRue");

        _realRue = GameManager.SaveData.GetArrowCount(TargetManager.ArrowType.Rue);

        if (instant)
        {
            _dispRue = _realRue;
            setRue();
        }
        else
        {
            float diff = Mathf.Abs(_realRue - _dispRue);
            _rueStep = Mathf.Max(1, (int)(diff * 0.05f));

            StartCoroutine("incrRue");
        }
    }

    public void UpdatePrimroseArrowDisplay()
    {
        UpdatePrimroseArrowDisplay(false);
    }

    public void UpdatePrimroseArrowDisplay(bool instant)
    {
        // Same pattern for the Primrose arrow count.
        StopCoroutine("incrPrimrose");

        _realPrimrose = GameManager.SaveData.GetArrowCount(TargetManager.ArrowType.Primrose);

        if (instant)
        {
            _dispPrimrose = _realPrimrose;
            setPrimrose();
        }
        else
        {
            float diff = Mathf.Abs(_realPrimrose - _dispPrimrose);
            _primroseStep = Mathf.Max(1, (int)(diff * 0.05f));

            StartCoroutine("incrPrimrose");
        }
    }

    public void UpdateKatnissArrowDisplay()
    {
        UpdateKatnissArrowDisplay(false);
    }

    public void UpdateKatnissArrowDisplay(bool instant)
    {
        // Same pattern for the Katniss arrow count.
        StopCoroutine("incrKatniss");

        _realKatniss = GameManager.SaveData.GetArrowCount(TargetManager.ArrowType.Katniss);

        if (instant)
        {
            _dispKatniss = _realKatniss;
            setKatniss();
        }
        else
        {
            float diff = Mathf.Abs(_realKatniss - _dispKatniss);
            _katnissStep = Mathf.Max(1, (int)(diff * 0.05f));

            StartCoroutine("incrKatniss");
        }
    }

    private void drawFreeCoins()
    {

        // Runs on every Intro and Localize; assigning onClick replaces the previous handler rather
        // than adding another.
        FreeCoins.text = UILoc.Localize("GetFreeCoins");
        FreeCoins.right = 0;

        UIEventListener.Get(FreeCoins.gameObject).onClick = OnGetFreeCoins;
    }

    protected override void FitToScreen()
    {
        // Stretches the three horizontal strips to the relative screen width while keeping each
        // strip's vertical scale.
        _screen = UIManager.RelativeSize;

        Vector2 vector;

        vector = Backboard.transform.localScale;
        vector.x = _screen.x;
        Backboard.transform.localScale = vector;

        vector = Baseboard.transform.localScale;
        vector.x = _screen.x;
        Baseboard.transform.localScale = vector;

        vector = Pinstripe.transform.localScale;
        vector.x = _screen.x;
        Pinstripe.transform.localScale = vector;
    }

    private IEnumerator incrCoins()
    {
        while (_dispCoins != _realCoins)
        {
            // Moves toward the real value by the step and clamps at it, so it cannot overshoot in
            // either direction; yield return 0 waits one frame between redraws, and the loop ends
            // once both values match.
            _dispCoins = (_realCoins > _dispCoins) ? Mathf.Min(_dispCoins + _coinStep, _realCoins) : Mathf.Max(_dispCoins - _coinStep, _realCoins);
            setCoins();
            yield return 0;
        }
    }

    private IEnumerator incrRue()
    {
        while (_dispRue != _realRue)
        {
            _dispRue = (_realRue > _dispRue) ? Mathf.Min(_dispRue + _rueStep, _realRue) : Mathf.Max(_dispRue - _rueStep, _realRue);
            setRue();
            yield return 0;
        }
    }

    private IEnumerator incrPrimrose()
    {
        while (_dispPrimrose != _realPrimrose)
        {
            _dispPrimrose = (_realPrimrose > _dispPrimrose) ? Mathf.Min(_dispPrimrose + _primroseStep, _realPrimrose) : Mathf.Max(_dispPrimrose - _primroseStep, _realPrimrose);
            setPrimrose();
            yield return 0;
        }
    }

    private IEnumerator incrKatniss()
    {
        while (_dispKatniss != _realKatniss)
        {
            _dispKatniss = (_realKatniss > _dispKatniss) ? Mathf.Min(_dispKatniss + _katnissStep, _realKatniss) : Mathf.Max(_dispKatniss - _katnissStep, _realKatniss);
            setKatniss();
            yield return 0;
        }
    }

    private void setCoins()
    {
        // n0 formats with group separators and no decimals, e.g. 12345 becomes 12,345 in an
        // English culture.
        CoinDisplay.text = string.Format("{0:n0}", _dispCoins);
        CoinDisplay.left = 0;

        // The store link is resized to cover the coin text plus COIN_OFFSET_X, e.g. text 100 wide
        // gives a link 172 wide.
        CoinStoreLink.width = CoinDisplay.width + COIN_OFFSET_X;
        CoinStoreLink.left = 0;
    }

    private void setRue()
    {
        // Colour signals stock: red at 0, orange from 1 to 9, and white at 10 or more; negative
        // values fall through to white.
        if (_dispRue == 0)
            RueArrowDisplay.Label.color = new Color32(255, 0, 0, 255);
        else if (_dispRue > 0 && _dispRue < 10)
            RueArrowDisplay.Label.color = new Color32(255, 75, 0, 255);
        else
            RueArrowDisplay.Label.color = new Color32(255, 255, 255, 255);

        // Counts above 9999 are capped in the text, so 10000 shows 9,999+ while 9999 shows 9,999.
        if (_dispRue > 9999)
            RueArrowDisplay.text = "9,999+";
        else
            RueArrowDisplay.text = string.Format("{0:n0}", _dispRue);

        RueArrowDisplay.left = RUE_OFFSET_X;
    }

    private void setPrimrose()
    {
        // Same colour and cap rules as setRue.
        if (_dispPrimrose == 0)
            PrimroseArrowDisplay.Label.color = new Color32(255, 0, 0, 255);
        else if (_dispPrimrose > 0 && _dispPrimrose < 10)
            PrimroseArrowDisplay.Label.color = new Color32(255, 75, 0, 255);
        else
            PrimroseArrowDisplay.Label.color = new Color32(255, 255, 255, 255);

        if (_dispPrimrose > 9999)
            PrimroseArrowDisplay.text = "9,999+";
        else
            PrimroseArrowDisplay.text = string.Format("{0:n0}", _dispPrimrose);

        PrimroseArrowDisplay.left = PRIMROSE_OFFSET_X;
    }

    private void setKatniss()
    {
        // Same colour and cap rules as setRue.
        if (_dispKatniss == 0)
            KatnissArrowDisplay.Label.color = new Color32(255, 0, 0, 255);
        else if (_dispKatniss > 0 && _dispKatniss < 10)
            KatnissArrowDisplay.Label.color = new Color32(255, 75, 0, 255);
        else
            KatnissArrowDisplay.Label.color = new Color32(255, 255, 255, 255);

        if (_dispKatniss > 9999)
            KatnissArrowDisplay.text = "9,999+";
        else
            KatnissArrowDisplay.text = string.Format("{0:n0}", _dispKatniss);

        KatnissArrowDisplay.left = KATNISS_OFFSET_X;
    }

    private void OnClickBack(GameObject g)
    {
        UIManager.PlayAudio(UIManager.Audio.MENU);
        MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.BACK));
    }

    private void OnClickCoins(GameObject g)
    {

        // Returns with no sound or analytics when UIManager has no arrow-craft panel reference;
        // the same check guards the three arrow links.
        if (UIManager.Instance._pnlArrowCraft == null)
            return;

        UIManager.PlayAudio(UIManager.Audio.MENU);
        MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.COIN_STORE));

        // Logged after navigation with category Main_Menu and action Store; the arrow links log
        // the same pair.
        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Main_Menu", "Store", string.Empty, string.Empty, string.Empty)));
    }

    private void OnGetFreeCoins(GameObject g)
    {
        UIManager.PlayAudio(UIManager.Audio.MENU);
        // Analytics is sent before the connectivity check, so the event is logged even when the
        // device is offline and only the no-internet popup appears.
        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Main_Menu", "FreeCoins", string.Empty, string.Empty, string.Empty)));

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIManager.Instance.RequestPopup(PopupData.NO_INTERNET);
        }
        else
        {
            FreeRewardVideoAdHandler.showVideoRewardAd();
        }

    }

    private void OnClickRueArrows(GameObject g)
    {

        if (UIManager.Instance._pnlArrowCraft == null)
            return;

        UIManager.PlayAudio(UIManager.Audio.MENU);
        // When already on the arrow-craft panel, only the focused arrow type changes rather than
        // navigating again.
        if (_state != UIManager.PanelState.ARROW_CRAFT)
            UIManager.Instance.navRequest(UIManager.PanelState.ARROW_CRAFT, TargetManager.ArrowType.Rue);
        else
            UIManager.Instance.changeArrowFocus(TargetManager.ArrowType.Rue);

        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Main_Menu", "Store", string.Empty, string.Empty, string.Empty)));
    }

    private void OnClickPrimroseArrows(GameObject g)
    {

        if (UIManager.Instance._pnlArrowCraft == null)
            return;

        UIManager.PlayAudio(UIManager.Audio.MENU);
        // Issues the navigation request with the arrow type whatever the current panel is.
        UIManager.Instance.navRequest(UIManager.PanelState.ARROW_CRAFT, TargetManager.ArrowType.Primrose);

        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Main_Menu", "Store", string.Empty, string.Empty, string.Empty)));
    }

    private void OnClickKatnissArrows(GameObject g)
    {

        if (UIManager.Instance._pnlArrowCraft == null)
            return;

        UIManager.PlayAudio(UIManager.Audio.MENU);
        // Navigation goes through the message router, and the focus is then set directly on
        // UIManager.
        MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.ARROW_CRAFT));
        UIManager.Instance.changeArrowFocus(TargetManager.ArrowType.Katniss);

        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Main_Menu", "Store", string.Empty, string.Empty, string.Empty)));
    }




    /**********************
     *    Async features
     * **********************/
    private void HideAsyncControls()
    {
        // A null or empty array leaves everything active; otherwise every listed object is
        // deactivated.
        if (HideInFreeMode != null && HideInFreeMode.Length > 0)
        {
            for (int i = 0; i < HideInFreeMode.Length; ++i)
            {
                HideInFreeMode[i].gameObject.SetActive(false);
            }
        }
    }

}
