using UnityEngine;
using System.Collections;

using Welderix.Util;

/// <summary>
/// In-run overlay: the score total and the pause button. The pause menu finds it by the name
/// PanelHUD and reads its score and district from it.
/// </summary>
public class PanelHUD : RGUIPanel
{
    public RGUIButton PauseButton;
    public RGUIButton ScoreDisplay;

    /// <summary>
    /// Code of the level's district; 0 is the archery ground.
    /// </summary>
    public int DistrictCode;

    private int _dispScore;
    private int _realScore;
    /// <summary>
    /// Amount added to the shown score per frame during a tally; recomputed in tallyScoreTotal.
    /// </summary>
    private int _scoreStep = 1;

    protected override void OnStart()
    {
        base.OnStart();

        UIEventListener.Get(PauseButton.gameObject).onClick = OnClickPause;
        PauseButton.iconName = "icon_S_pause";

        setScoreTotal(ScoreManager.Score);

        FitToScreen();
    }

    protected override void FitToScreen()
    {
        PauseButton.left = 20f;
        PauseButton.top = -20f;
    }

    public int SendScoreTotal()
    {
        return _dispScore;
    }

    public string SendDistrictName()
    {
        return UILoc.Localize(PanelPauseMenu.GetDistrictName(DistrictCode));
    }

    public string SendDistrictIcon()
    {
        return PanelPauseMenu.AREA_ICON_PREFIX + PanelPauseMenu.GetDistrictName(DistrictCode);
    }

    public void setScoreTotal(int score)
    {
        StopCoroutine("incrScore");

        _dispScore = score;
        _realScore = score;
        drawScore();
    }

    public void tallyScoreTotal(int score)
    {
        StopCoroutine("incrScore");

        _realScore = score;
        float delta = Mathf.Abs(_realScore - _dispScore);
        _scoreStep = Mathf.Max(1, (int)(delta * PanelPauseMenu.SCORE_TALLY_PCT));
        StartCoroutine("incrScore");
    }

    IEnumerator incrScore()
    {
        while (_dispScore != _realScore)
        {
            _dispScore = (_realScore > _dispScore) ? Mathf.Min(_dispScore + _scoreStep, _realScore) : Mathf.Max(_dispScore - _scoreStep, _realScore);
            drawScore();
            yield return 0;
        }
    }

    private void drawScore()
    {
        ScoreDisplay.text = string.Format("{0:n0}", _dispScore);
        ScoreDisplay.right = -20f;
        ScoreDisplay.top = -20f;
    }

    void OnClickPause(GameObject g)
    {
        // The level pauses first; the pause menu opens only if it did.
        if (LevelManager.Instance != null && LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.PAUSE))
        {
            UIManager.PlayAudio(UIManager.Audio.MENU);
            MessageRouter.Instance.SendMessage(new UIManager.NavRequest(new Message.Header(), UIManager.PanelState.PAUSE));
        }
    }
}
