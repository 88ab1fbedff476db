/*
 * Runs the in-game pause screen. Intro pauses the music and fills in the bonus icons, distance,
 * score and district, reading them from ScoreManager, the player's physics and the scene's
 * PanelHUD. Resume asks LevelManager to return to the GAME state. If that is accepted, it
 * navigates back to the HUD and hands it the score shown here to tally up to the live score. Quit
 * restores the time scale and returns to the main menu, and it is offered only when there is no
 * opponent and no tutorial running.
 */
using UnityEngine;

using System.Collections.Generic;
using System;

using Welderix.Util;

public class PanelPauseMenu : RGUIPanel
{
    /// <summary>
    /// Bonus icon sprite names are built from this prefix plus the lower-cased bonus type name.
    /// </summary>
    const string ICON_PREFIX = "icon_S_";
    const string LOGO_PATH = "Prefabs/UI/Textures/";
    /// <summary>
    /// Horizontal margin removed from the relative screen width when sizing the paused pane and
    /// resume button.
    /// </summary>
    const float PADDING_X = 96;

    public const string AREA_ICON_PREFIX = "icon_S_";
    public const string ICON_PREFIX_MONO = "icon_S_mono_";
    public const float ANIM_DELAY = 0.25f;
    public const float SCORE_UPDATE_DELAY = 1f;
    public const float SCORE_TALLY_PCT = 0.08f;
    public const float EVENT_FEED_DELAY = 2.5f;

    public HUDVersusInfo VersusInfo;

    public RGUIButton PausedPane;
    public RGUIButton ResumeButton;
    public RGUIButton QuitButton;

    public UISprite[] BonusIcons;

    public RGUIButton AreaInfo;
    public UILabel DistanceLabel;
    public RGUIButton SparkCount;

    public UITexture DistrictLogo;

    //Panel reference
    private PanelHUD panelHUD;

    // scoring
    private List<ScoreBonus> _activeBonus;

    private int _distance;
    private int _displayScore;

    public override void Localize()
    {
        PausedPane.text = UILoc.Localize("GamePaused");
        ResumeButton.text = UILoc.Localize("Resume");
        QuitButton.text = UILoc.Localize("MainMenu");
    }
    
    public override void Intro(bool instant)
    {
        showActiveBonus();
        AudioManager.Instance.PauseMusicAudio(true);

        setDistance(PlayerController.Instance.playerPhysics.UnitDistance);

        // The HUD is looked up by scene object name on every Intro, and the score and district
        // shown here come from it rather than from ScoreManager.
        panelHUD = GameObject.Find("PanelHUD").GetComponent<PanelHUD>();
        setScoreTotal(panelHUD.SendScoreTotal());

        AreaInfo.text = panelHUD.SendDistrictName();
        AreaInfo.iconName = panelHUD.SendDistrictIcon();

        VersusInfo.IntroPause();

        base.Intro(instant);
    }

    public static string GetDistrictName(int code)
    {
        // Codes above zero become a two-digit district key, e.g. 3 gives district03 and 12 gives
        // district12; zero and negatives give archery.
        string districtName = code > 0 ? "district" + code.ToString("d2") : "archery";
        return districtName;
    }

    protected override void OnStart()
    {
        base.OnStart();

        _activeBonus = new List<ScoreBonus>();

        UIEventListener.Get(ResumeButton.gameObject).onClick = OnClickResume;
        //only an option in the free run
        if(PersistentData.Opponent != null || GameManager.SaveData.TutorialRunning)
        {
            QuitButton.Hide();
        }
        else
        {
            QuitButton.Show();
            // The quit handler is only attached when the button is shown.
            UIEventListener.Get(QuitButton.gameObject).onClick = OnClickQuit;
        }
        
        Localize();
        FitToScreen();
    }

    protected override void FitToScreen()
    {
        // E.g. a relative width of 1024 gives 928 for both the pane and the resume button.
        float width = UIManager.RelativeSize.x - PADDING_X;
        PausedPane.width = width;
        ResumeButton.width = width;
    }

    private void showActiveBonus()
    {
        _activeBonus = ScoreManager.ActiveBonus;

        // Icons beyond the number of active bonuses are hidden with alpha 0, and bonuses beyond
        // the number of icons are not shown.
        for (int i = 0, N = BonusIcons.Length; i < N; ++i)
        {
            if (i < _activeBonus.Count)
            {
                string type = _activeBonus[i].Type.ToString();

                BonusIcons[i].spriteName = ICON_PREFIX + type.ToLower();
                BonusIcons[i].alpha = 1;
            }
            else
            {
                BonusIcons[i].alpha = 0;
            }
        }
    }

    void OnClickResume(GameObject go = null)
    {
        // Music is unpaused before the state check, so it resumes even if LevelManager is missing
        // or refuses the change.
        AudioManager.Instance.PauseMusicAudio(false);

        if (LevelManager.Instance != null && LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME))
        {
            MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.HUD_DEFAULT));

            PlayerController.Instance.playerPhysics.ContinueRunFromPause();
            UIManager.PlayAudio(UIManager.Audio.MENU);

            panelHUD = GameObject.Find("PanelHUD").GetComponent<PanelHUD>();
            // The HUD starts from the score shown on this screen and tallies toward
            // ScoreManager.Score.
            panelHUD.setScoreTotal(_displayScore);
            panelHUD.tallyScoreTotal(ScoreManager.Score);

            // The analytics category depends on whether an opponent is set.
            if(PersistentData.Opponent == null)
                MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Free_Run_Pause", "Resume", string.Empty, string.Empty, string.Empty)));
            else
                MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("MP_Pause", "Resume", string.Empty, string.Empty, string.Empty)));

        }
    }

    void OnClickQuit(GameObject go = null)
    {
        AudioManager.Instance.StopAudio(AudioManager.SourceType.PLAYER_STATE);
        // Time scale is reset to 1 and the pause flag cleared before leaving, so the main menu
        // runs at normal speed.
        Time.timeScale = 1f;
        LevelManager.Instance.isGamePaused = false;
        UIManager.PlayAudio(UIManager.Audio.CONFIRM);
        MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.MAIN_MENU));
        MessageRouter.Instance.SendMessage(new AnalyticEventMessage(new Message.Header(), new AnalyticEvent("Free_Run_Pause", "Quit", string.Empty, string.Empty, string.Empty)));
    }

    private void setDistance(int distance)
    {
        _distance = distance;
        DistanceLabel.text = string.Format("{0:n0}", _distance);
    }

    private void setScoreTotal(int score)
    {
        _displayScore = score;
        SparkCount.text = string.Format("{0:n0}", _displayScore);
        SparkCount.right = -20;
        SparkCount.top = -20;
    }

    public void triggerAndroidBackButton()
    {
        // The Android back button acts as resume, calling the handler with no GameObject.
        OnClickResume();
    }
}
