/*
 * Runs the pre-run bonus slot screen: when loading finishes it rolls three score bonuses and
 * animates them as reels. The player can then pay coins to re-roll, watch an ad, or start the run.
 * Control flows from OnLoading or OnClickSpin into spin, which fetches ScoreManager.ActiveBonus,
 * fills the three items and starts the showBonusFields coroutine; that coroutine reveals the
 * bonuses and re-shows the buttons. A two-step first-time tutorial is driven by the
 * TutorialSpinMiniGame save flag: the first popup triggers the spin and the second clears the
 * flag. The coin counter animates toward the saved balance through incrCoins, and _coinMarker
 * records a balance that OnClickPlay compares against before saving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Welderix.Util;

public class PanelSpin : RGUIPanel
{
    public RGUIButton SpinHead;
    public RGUIButton SpinButton;
    public RGUIButton ADButton;
    public RGUIButton PlayButton;
    public RGUIButton CoinDisplay;
    public RGUIButton CoinAddLink;
    public SpinBonusItem Bonus1;
    public SpinBonusItem Bonus2;
    public SpinBonusItem Bonus3;

    /// <summary>
    /// _width is the screen width minus PADDING_X; FitToScreen sets it, and it sizes the head and
    /// the bonus items.
    /// </summary>
    Vector2 _screen;
    float _width;

    /// <summary>
    /// _dispCoins is the number currently shown, and _realCoins is the saved balance it counts
    /// toward.
    /// </summary>
    int _dispCoins;
    int _realCoins;
    /// <summary>
    /// True from spin until showBonusFields finishes; it blocks the coin store and is exposed
    /// through isSpinning.
    /// </summary>
    bool _spinning;

    List<ScoreBonus> _activeBonus = new List<ScoreBonus>();

    private const float PADDING_X = 48f;
    /// <summary>
    /// Per-frame counting step for incrCoins, recomputed in UpdateCoinDisplay.
    /// </summary>
    private int _coinStep = 1;
    /// <summary>
    /// Balance after the last Intro or paid re-roll; OnClickPlay saves only when coins have dropped
    /// below it.
    /// </summary>
    private int _coinMarker;
    /// <summary>
    /// Cleared by spin; until then, Intro hides every button and resets the reels.
    /// </summary>
    private bool _firstSpin = true;

    protected override void OnAwake()
    {
        base.OnAwake();

        UIManager.OnLoading += OnLoading;
        // Both are static events and are unsubscribed in OnDestroy. The parameterless overload is
        // the one bound, so balance changes animate rather than jump.
        PlayerSaveData.CoinsUpdatedEvent += UpdateCoinDisplay;
    }

    protected override void OnStart()
    {
        base.OnStart();

        UIEventListener.Get(PlayButton.gameObject).onClick = OnClickPlay;
        UIEventListener.Get(SpinButton.gameObject).onClick = OnClickSpin;
        UIEventListener.Get(CoinDisplay.gameObject).onClick = OnClickCoins;
        UIEventListener.Get(CoinAddLink.gameObject).onClick = OnClickCoins;
        UIEventListener.Get(ADButton.gameObject).onClick = OnClickAD;


        Localize();
        FitToScreen();
    }

    void Update()
    {
        // Checked every frame while on screen: once any bonus is upgraded, the re-roll head and
        // button are hidden again even if something else has shown them.
        if (OnScreen)
        {
            if (Bonus1.Upgraded || Bonus2.Upgraded || Bonus3.Upgraded)
            {
                SpinHead.Hide();
                SpinButton.Hide();
            }
        }
    }

    void OnDestroy()
    {
        UIManager.OnLoading -= OnLoading;
        PlayerSaveData.CoinsUpdatedEvent -= UpdateCoinDisplay;
    }

    public override void Intro(bool instant)
    {
        // The re-roll price differs for multiplayer, chosen by whether an opponent is set.
        if (PersistentData.Opponent == null)
        {
            SpinButton.text = string.Format("{0:n0}", LiveTuning.LT_COST_SPIN_RESPIN);
        }
        else
        {
            SpinButton.text = string.Format("{0:n0}", LiveTuning.LT_COST_SPIN_RESPIN_MP);
        }
        ADButton.text = "FREE";
        SpinButton.Icon.alpha = 1f;
        SpinButton.textPadding = new Vector4(140f, 20f, 64f, 20f);
        SpinHead.text = UILoc.Localize("SpinAgain");
        SpinHead.BaseSprite.color = Palette.RG2;
        SpinHead.Label.color = Palette.BLACK;

        // Before the first spin all controls stay hidden; showBonusFields shows them once the
        // reels stop.
        if (_firstSpin)
        {
            resetBonusFields();
            SpinButton.Hide();
            ADButton.Hide();
            SpinHead.Hide();
            PlayButton.Hide();
        }
        else
        {
            SpinButton.Pulse(1.0f, 0f);
            SpinButton.Pulse(1.075f, 0.2f);
            SpinButton.Show();
            ADButton.Show();
            SpinHead.Show();
            PlayButton.Show();
        }
        
        // Jumps the counter straight to the saved balance with no animation.
        UpdateCoinDisplay(true);
        base.Intro(false);

        // Reference balance for the save check in OnClickPlay.
        _coinMarker = GameManager.SaveData.GetCoins();
    }

    private void OnLoading(bool loading)
    {
        // When loading ends with the tutorial flag still set and no other tutorial running, the
        // first tutorial popup is queued, and its OK button starts the spin. Once the flag is
        // clear, the spin starts directly. If the flag is set while another tutorial is running,
        // neither happens.
        if (!loading && !GameManager.SaveData.TutorialRunning && GameManager.SaveData.TutorialSpinMiniGame)
        {
            UIManager.Instance.RequestPopup(new PopupData("FTUE_SpinMiniGame",
                                                          "FTUE_SpinMiniGameDesc",
                                                          true,
                                                          string.Empty,
                                                          new PopupData.Button[]{
                                                                new PopupData.Button("OK",
                                                                    true,
                                                                    null,
                                                                    null, dismissFirstSpinTutorial)},
                                                          PopupData.Priority.UI,
                                                          false));
        }
		
        if (!loading && !GameManager.SaveData.TutorialSpinMiniGame)
        {
            spin(true);
        }
    }

    private void dismissFirstSpinTutorial()
    {
        // Starts the spin with the one-second delay, then logs the dismissal.
        spin(true);
        MessageRouter.Instance.SendMessage(
            new AnalyticEventMessage(
            new Message.Header(),
            new AnalyticEvent("FTUE_Spin_Popup",
                                     "Ok",
                                     string.Empty,
                                     string.Empty,
                                     string.Empty)));
    }
    public override void Localize()
    {
        if (PersistentData.Opponent == null)
        {
            SpinButton.text = string.Format("{0:n0}", LiveTuning.LT_COST_SPIN_RESPIN);
        }
        else
        {
            SpinButton.text = string.Format("{0:n0}", LiveTuning.LT_COST_SPIN_RESPIN_MP);
        }
        
        SpinHead.text = UILoc.Localize("SpinAgain");
        PlayButton.text = UILoc.Localize("Play");

        // Has no effect until a spin has produced at least three bonuses.
        setBonusFields();
    }

    public void UpdateCoinDisplay()
    {
        UpdateCoinDisplay(false);
    }

    public void UpdateCoinDisplay(bool instant)
    {
        // Stops any count in progress so that two coroutines never step the same counter; stopping
        // by name works because incrCoins is also started by name.
        StopCoroutine("incrCoins");

        _realCoins = GameManager.SaveData.GetCoins();

        if (instant)
        {
            _dispCoins = _realCoins;
            CoinDisplay.text = string.Format("{0:n0}", _dispCoins);
            // Keeps the add-coins link 42 units inside the right edge of the counter as the width
            // of its text changes.
            CoinAddLink.x = CoinDisplay.right - 42f;
        }
        else
        {
            // The step is 30% of the gap, with a minimum of 1. Example: showing 100 with 1,100
            // saved gives a step of 300, and the frames show 400, 700, 1,000 and 1,100.
            float delta = Mathf.Abs(_realCoins - _dispCoins);
            _coinStep = Mathf.Max(1, (int)(delta * .3f));
            StartCoroutine("incrCoins");
        }
    }

    protected override void FitToScreen()
    {
        _screen = UIManager.RelativeSize;
        _width = _screen.x - PADDING_X;

        SpinHead.width = _width;

        ADButton.x = -180f;
        SpinButton.x = 190f;
    }

    IEnumerator incrCoins()
    {
        while (_dispCoins != _realCoins)
        {
            // Moves one step toward the target and clamps at it, so the count never overshoots in
            // either direction.
            _dispCoins = (_realCoins > _dispCoins) ? Mathf.Min(_dispCoins + _coinStep, _realCoins) : Mathf.Max(_dispCoins - _coinStep, _realCoins);
            CoinDisplay.text = string.Format("{0:n0}", _dispCoins);
            CoinAddLink.x = CoinDisplay.right - 42f;
            // Yields once per frame.
            yield return 0;
        }
    }

    void setBonusFields()
    {
        // Guard for the three fixed items; with fewer bonuses, the items are left unchanged.
        if (_activeBonus.Count < 3)
            return;

        Bonus1.width = _width;
        Bonus2.width = _width;
        Bonus3.width = _width;

        Bonus1.bonus = _activeBonus[0];
        Bonus2.bonus = _activeBonus[1];
        Bonus3.bonus = _activeBonus[2];
    }

    IEnumerator showBonusFields(bool delayedStart)
    {
        // A delayed start waits one second first; spin(true) uses this after loading or after the
        // first tutorial popup.
        if (delayedStart)
            yield return new WaitForSeconds(1f);

        AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACEINGAME, "reeldisplay", false, 1f);

        SpinButton.Pulse(1.0f, 0f);
        SpinButton.Pulse(1.075f, 0.2f);

        // The staggered start times make the three reels begin one after another.
        Bonus1.Spin(0.5f);
        Bonus2.Spin(1f);
        Bonus3.Spin(1.5f);

        // This wait covers the reel animations before the stop sound, followed by a short pause
        // before the controls return.
        yield return new WaitForSeconds(2.1f);

        AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACEINGAME, "reelstop", false, 1f);

        yield return new WaitForSeconds(.2f);

        // While the tutorial flag is still set, the second tutorial popup appears, and its OK
        // button clears the flag.
        if (GameManager.SaveData.TutorialSpinMiniGame)
        {
            UIManager.Instance.RequestPopup(new PopupData("FTUE_SpinMiniGame2",
                                                          "FTUE_SpinMiniGameDesc2",
                                                          true,
                                                          string.Empty,
                                                          new PopupData.Button[]{
                                                                new PopupData.Button("OK",
                                                                    true,
                                                                    null,
                                                                    null, dismissPostSpinTutorial)},
                                                          PopupData.Priority.UI,
                                                          false));
        }

        // The re-roll and ad controls come back only if no bonus was upgraded; Play always
        // returns, and _spinning is cleared last.
        if (!Bonus1.Upgraded && !Bonus2.Upgraded && !Bonus3.Upgraded)
        {
            SpinHead.Show();
            ADButton.Show();
            SpinButton.Show();
        }
        PlayButton.Show();
        _spinning = false;
    }

    void resetBonusFields()
    {
        Bonus1.Reset();
        Bonus2.Reset();
        Bonus3.Reset();
    }

    void spin()
    {
        spin(false);
    }

    void spin(bool delayedStart)
    {        
        // Cancels a reveal that is still running, so a new roll restarts the sequence from the
        // beginning.
        StopCoroutine("showBonusFields");

        // ScoreManager rolls the bonuses, and this panel keeps the resulting ActiveBonus list for
        // setBonusFields.
        ScoreManager.InitializeBonus();
        _activeBonus = ScoreManager.ActiveBonus;

        // Clearing _firstSpin here makes the next Intro show the controls.
        _firstSpin = false;
        _spinning = true;
        setBonusFields();
        StartCoroutine("showBonusFields", delayedStart);
    }

    void OnClickAD(GameObject g)
    {
        FreeRewardVideoAdHandler.showVideoRewardAd();       
    }

    void OnClickSpin(GameObject g)
    {
        bool success;
        
        if(PersistentData.Opponent == null)
        {
            // SpendCoins reports whether the charge succeeded; that result chooses between the
            // analytics-and-spin path and the insufficient-coins popup.
            success = GameManager.SaveData.SpendCoins(LiveTuning.LT_COST_SPIN_RESPIN);
        }
        else
        {
            success = GameManager.SaveData.SpendCoins(LiveTuning.LT_COST_SPIN_RESPIN_MP);
        }
        if (success)
        {
            if (PersistentData.Opponent == null)
            {
                int CoinsAfter = GameManager.SaveData.GetCoins();
                MessageRouter.Instance.SendMessage(
                    new AnalyticEventMessage(
                    new Message.Header(),
                    new AnalyticEvent("Free_Run",
                                      "SpinAgain",
                                      1.ToString(),
                                      LiveTuning.LT_COST_SPIN_RESPIN.ToString(),
                                      CoinsAfter.ToString())));
            }
            else
            {          
                string loginID = PlayblazerManager.USER_LOGIN_ID;

                string opponent;
                // The opponent identity for analytics prefers fbId and falls back to userId; the
                // label reads SpinAgain;<login>;<opponent>.
                if (PersistentData.Opponent.fbId != null)
                {
                    opponent = PersistentData.Opponent.fbId;
                }
                else
                {
                    opponent = PersistentData.Opponent.userId;
                }
                string label = "SpinAgain;" + loginID + ";" + opponent;
                int CoinsAfter = GameManager.SaveData.GetCoins();
                MessageRouter.Instance.SendMessage(
                    new AnalyticEventMessage(
                    new Message.Header(),
                    new AnalyticEvent("MP_MatchStart",
                                      label,
                                      1.ToString(),
                                      LiveTuning.LT_COST_SPIN_RESPIN_MP.ToString(),
                                      CoinsAfter.ToString())));
            }

            UIManager.PlayAudio(UIManager.Audio.CRAFT);
            // The controls hide right after spin starts; showBonusFields shows them again when the
            // reels stop.
            spin();
            SpinHead.Hide();
            SpinButton.Hide();
            PlayButton.Hide();
            ADButton.Hide();

            // The marker moves to the new balance, and the spend is saved immediately.
            _coinMarker = GameManager.SaveData.GetCoins();
            GameManager.SaveData.Save(true);
        }
        else
        {
            // On failure, the confirm path of the popup opens the coin store.
            UIManager.Instance.RequestPopup(PopupData.INSUFFICIENT_COINS,
                                            openCoinStore, null, null);
        }
    }

    private void dismissPostSpinTutorial()
    {
        GameManager.SaveData.TutorialSpinMiniGame = false;
        MessageRouter.Instance.SendMessage(
            new AnalyticEventMessage(
            new Message.Header(),
            new AnalyticEvent("FTUE_SpinComplete_Popup",
                                     "Ok",
                                     string.Empty,
                                     string.Empty,
                                     string.Empty)));
    }

    void OnClickPlay(GameObject g = null)
    {
        // Play proceeds only with a LevelManager present, the spin tutorial finished and an
        // accepted state change. AttemptStateChange is evaluated last, so it is only attempted
        // once the other two conditions hold.
        if (LevelManager.Instance != null && !GameManager.SaveData.TutorialSpinMiniGame
            && LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME))
        {
            // Saves only when the balance has fallen below the marker since it was last set.
            if (_coinMarker > GameManager.SaveData.GetCoins())
            {
                GameManager.SaveData.Save(true);
            }

            if (PersistentData.Opponent == null)
            {
                MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Free_Run",
                                                                                                                    "Play",
                                                                                                                    string.Empty,
                                                                                                                    string.Empty,
                                                                                                                    string.Empty)));
            }
            else
            {
                MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("MP_MatchStart",
                                                                                                                    "Play",
                                                                                                                    string.Empty,
                                                                                                                    string.Empty,
                                                                                                                    string.Empty)));
            }


            AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACEINGAME, "actionBonus", false, 1f);

            // Navigation to the in-game HUD happens only inside the guard.
            MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.HUD_DEFAULT));
        }
    }

    void OnClickCoins(GameObject g)
    {
        // The coin store stays closed while the reels are turning.
        if (_spinning)
            return;

        UIManager.PlayAudio(UIManager.Audio.MENU);
        openCoinStore();
    }

    void openCoinStore()
    {
        UIManager.PlayAudio(UIManager.Audio.CRAFT);
        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Not_Enough_Coins", "Add_Coins", string.Empty, string.Empty, string.Empty)));
        MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.COIN_STORE));
    }

    public void triggerAndroidBackButton()
    {
        // The back button follows the same guarded path as Play.
        OnClickPlay();
    }

    public bool isSpinning()
    {
        return _spinning;
    }
}
